using System.Collections.Generic;

/// <summary>
/// One level of an upgrade skill: its costs, buffs and needed items.
/// </summary>
public struct _UpgradeLevel
{
	public int level;
	public int money;
	public int cash;
	public int gateStone;
	public string value;
	public float prev;
	public List<_UpgradeBuff> buffs;
	public List<_UpgradeNeedItem> needItems;
}
