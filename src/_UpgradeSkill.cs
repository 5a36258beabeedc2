using System.Collections.Generic;

/// <summary>
/// One skill of an upgrade entry with its levels.
/// </summary>
public struct _UpgradeSkill
{
	public int id;
	public string icon;
	public bool isLocked;
	public List<_UpgradeLevel> levels;
}
