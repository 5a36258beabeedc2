using System.Collections.Generic;

/// <summary>
/// One upgradeTower or upgradeUnit entry of upgradeInfo.
/// </summary>
public struct _UpgradeInfo
{
	public int id;
	public string type;
	public string icon;
	public List<_UpgradeSkill> skills;
}
