using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// One tower of towerData; get_data returns an empty id when the tower is unknown.
/// </summary>
public struct _TowerData
{
	public string id;
	public ObscuredInt nBuyGold;
	public ObscuredInt nSellGold;
	public int nGrade;
	public int nTier;
	public float fBltGapTime;
	public string[] strNextTower;
	public string strIcon;
	public _UnitInfo info;
	public _UnitStat stat;
}
