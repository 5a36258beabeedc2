using System.Collections.Generic;

/// <summary>
/// An item an upgrade level needs.
/// </summary>
public struct _UpgradeNeedItem
{
	public int id;
	public string type;
	public int amount;
}
