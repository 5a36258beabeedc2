using System.Collections.Generic;

/// <summary>
/// Unit description read from a unit's info, trigger and skill elements (KgUnit.load_unit_info_xml).
/// </summary>
public struct _UnitInfo
{
	public Dictionary<string, string> dicInfo;
	public string race;
	public string element;
	public string weapon;
	public bool isFlying;
	public int giveExp;
	public int[] arrEnterSkill;
	public int[] arrLoopSkill;
	public int[] arrPassiveSkill;
	public int[] arrOpenSkill;
	public int[] arrOpenSkillLevel;
	public _TriggerParam[] arrTrigger;
	public bool activeTouch;
	public int activeSkill;
	public _AgentSkill[] arrSkills;
}
