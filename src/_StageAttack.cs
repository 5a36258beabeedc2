using System.Collections.Generic;

/// <summary>
/// One monster of a wave: its id and its delay from the start of its path group.
/// </summary>
public struct _StageAttack
{
	public string strMonName;
	public float fDelay;
	public bool isLastAttackInThisWave;
}
