/*
 * A plain value holder with no logic. Assigning it copies every field, but disableTower and the
 * lists are references, so both copies share them and a change made through one shows in the
 * other.
 */
using System.Collections.Generic;

/// <summary>
/// One level file: lives, gold, star thresholds, locks, rewards, events and waves.
/// </summary>
public struct _StageLevel
{
	public int idLevel;
	public int nLife;
	public int nGold;
	public int star3;
	public int star2;
	public int star1;
	public int nMaxTowerGrade;
	public string[] disableTower;
	public bool disableSummon;
	public bool disableThunder;
	public bool disableHero1;
	public bool disableHero2;
	public bool disablePet;
	public bool disableHon;
	public bool disableItem;
	public _StageReward firstReward;
	public _StageReward randomReward;
	public _StageReward defaultReward;
	/// <summary>
	/// In a default _StageLevel these lists and disableTower are null, and nothing here creates
	/// them.
	/// </summary>
	public List<_StageClosedSite> closedSite;
	public List<_StageEvent> listEvents;
	public List<_StageWave> listWaves;
	public List<Dictionary<string, int>> listMonster;
}
