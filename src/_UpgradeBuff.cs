using System.Collections.Generic;

/// <summary>
/// One buff element; skill -1 means a buff on the whole unit rather than on one skill.
/// </summary>
public struct _UpgradeBuff
{
	public string[] target;
	public string[] id;
	public int skill;
	public Dictionary<string, string[]> dicStat;
}
