using System.Collections.Generic;

/// <summary>
/// One level element of an item.
/// </summary>
public struct _ItemLevel
{
	public int level;
	public int money;
	public int cash;
	public Dictionary<string, string> dicInfo;
	public List<_UpgradeBuff> buff;
	public List<_UpgradeNeedItem> subItem;
}
