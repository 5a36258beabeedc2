using System.Collections.Generic;

/// <summary>
/// One wave of a stage: the attacks per path, its delay and time scale.
/// </summary>
public struct _StageWave
{
	public float fDelay;
	public float fTimeScale;
	public List<_StagePathAttack> listPathAttacks;
}
