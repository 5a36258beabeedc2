using System.Collections.Generic;

/// <summary>
/// The attacks of one path within a wave.
/// </summary>
public struct _StagePathAttack
{
	public int id;
	public List<_StageAttack> listAttacks;
}
