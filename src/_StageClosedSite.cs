using System.Collections.Generic;

/// <summary>
/// A build site that must be bought before building.
/// </summary>
public struct _StageClosedSite
{
	public int id;
	public int price;
}
