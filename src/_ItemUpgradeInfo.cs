using System.Collections.Generic;

/// <summary>
/// The upgrade element of an item.
/// </summary>
public struct _ItemUpgradeInfo
{
	public int id;
	public string type;
	public int money;
	public int cash;
	public float percent;
	public List<_SubItem> subItem;
}
