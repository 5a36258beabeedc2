/*
 * Base component for battle units, bullets and effects: it defines the unit classification enums,
 * parses fighter XML into `_UnitInfo` and `_UnitStat` structures, and manages each unit's time
 * scale, pausing, waiting and release. The loaders split colon-separated attributes into per-level
 * arrays and store unrecognised attributes in string dictionaries. The effective time scale is the
 * unit's base scale times the global game speed. Most speed changes push that value both to the
 * `_set_speed` override and to DOTween tweens tagged with `m_tagTween`, which `Awake` assigns.
 * `OnEnable` resets state so pooled objects can be reused, and `release` either hands the object
 * back to `PrefabPool` or destroys it after a delay measured in scaled time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Xml;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using System.Globalization;

public class KgUnit : MonoBehaviour {
	/// <summary>
	/// Values jump in ranges: NONE..HON are 0..4, MONSTER is 10 and BOSS 11, TOWER is 20, BULLET
	/// 21, EFFECT 22 and MAX 23.
	/// </summary>
	public enum E_UNIT_TYPE
	{
		NONE,
		HERO,
		WARRIOR,
		MERCENARY,
		HON,
		MONSTER = 10,
		BOSS,
		TOWER = 20,
		BULLET,
		EFFECT,
		MAX
	};

	public enum E_ELEMENT
	{
		NONE,
		LIGHT,
		DARK,
		FIRE,
		WATER,
		WIND,
		MAX
	}

	public enum E_WEAPON
	{
		NONE,
		FIST,
		SWORD,
		SPEAR,
		AX,
		WHIP,
		BOW,
		BOOMERANG,
		BOMB,
		GUN,
		ROD,
		MAX
	}

	public enum E_ATTACK_TYPE
	{
		NONE,
		PHYSICA,
		MAGIC,
		MAX
	}

	public enum E_SIDE
	{
		Ally,
		Enemy
	}

	public E_UNIT_TYPE m_unitType = E_UNIT_TYPE.NONE;
	public E_ELEMENT m_element = E_ELEMENT.NONE;

	/// <summary>
	/// Current level, used in `check_area` to pick a per-level radius.
	/// </summary>
	[HideInInspector]
	public ObscuredInt m_nLevel = 0;

	/// <summary>
	/// ARCHER through MAGIC are 1..4, and eNUM_TYPE is 5.
	/// </summary>
	public enum eTowerType
	{
		eTYPE_NONE,
		eTYPE_ARCHER = 1,
		eTYPE_BARRACK,
		eTYPE_CANNON,
		eTYPE_MAGIC,
		eNUM_TYPE
	};

	/// <summary>
	/// Reads the attributes of every `info` child and every `variable` child of `nodeFighter`. Each
	/// stat is a colon-separated list parsed into a float array, one entry per level. A stat with
	/// no attribute keeps whatever array `_stat` already held. Malformed numbers make `int.Parse`
	/// and `float.Parse` throw `FormatException`, which ends the load partway.
	/// </summary>
	public static void load_unit_info_xml(ref _UnitInfo _info, ref _UnitStat _stat, XmlNode nodeFighter, bool _infinity)
	{
		// Recreated on each call. When several `info` nodes repeat an unknown attribute, the later
		// value overwrites the earlier one.
		_info.dicInfo = new Dictionary<string, string>();
		XmlNodeList nodeList = nodeFighter.SelectNodes("info");
		for (int i=0; i<nodeList.Count; ++i)
		{
			XmlNode node = nodeList[i];
			XmlAttributeCollection att = node.Attributes;
			for (int j=0; j<att.Count; ++j)
			{
				XmlAttribute attr = att[j];
				if (attr.Name == "race") {
					_info.race = attr.InnerText;
				} else if (attr.Name == "element") {
					_info.element = attr.InnerText;
				} else if (attr.Name == "weapon") {
					_info.weapon = attr.InnerText;
				} else if (attr.Name == "fly") {
					// Only the exact text "true" sets the flag; "True" or "1" read as false.
					_info.isFlying = attr.InnerText == "true";
				} else if (attr.Name == "give_exp") {
					_info.giveExp = int.Parse(attr.InnerText);
				} else if (attr.Name == "enter_skill") {
					// For example, "3:7" yields `arrEnterSkill` = [3, 7].
					string[] arrStr = attr.InnerText.Split(':');
					_info.arrEnterSkill = new int[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_info.arrEnterSkill[k] = int.Parse(arrStr[k]);
					}
				} else if (attr.Name == "loop_skill") {
					string[] arrStr = attr.InnerText.Split(':');
					_info.arrLoopSkill = new int[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_info.arrLoopSkill[k] = int.Parse(arrStr[k]);
					}
				} else if (attr.Name == "passive_skill") {
					string[] arrStr = attr.InnerText.Split(':');
					_info.arrPassiveSkill = new int[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_info.arrPassiveSkill[k] = int.Parse(arrStr[k]);
					}
				} else if (attr.Name == "open_skill") {
					string[] arrStr = attr.InnerText.Split(':');
					_info.arrOpenSkill = new int[arrStr.Length];
					_info.arrOpenSkillLevel = new int[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_info.arrOpenSkill[k] = int.Parse(arrStr[k]);
						// Every open skill starts with level -1.
						_info.arrOpenSkillLevel[k] = -1;
					}
				} else {
					_info.dicInfo[attr.Name] = attr.InnerText;
				}
			}
		}

		nodeList = nodeFighter.SelectNodes("variable");
		for (int i=0; i<nodeList.Count; ++i)
		{
			XmlNode node = nodeList[i];
			XmlAttributeCollection att = node.Attributes;
			for (int j=0; j<att.Count; ++j)
			{
				XmlAttribute attr = att[j];
				if (attr.Name == "hp") {
					// In infinity mode, a node that also carries `hp_in` skips `hp`, so `hp_in`
					// wins whichever attribute comes first.
					if (_infinity == true && att["hp_in"] != null) continue;
					string[] arrStr = attr.InnerText.Split(':');
					_stat.fHp = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						// InvariantCulture makes "1.5" parse with a dot regardless of the device
						// locale.
						_stat.fHp[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
					}
				} else if (attr.Name == "hp_in") {
					// Outside infinity mode, `hp_in` is ignored.
					if (_infinity == true) {
						string[] arrStr = attr.InnerText.Split(':');
						_stat.fHp = new float[arrStr.Length];
						for (int k=0; k<arrStr.Length; ++k) {
							_stat.fHp[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
						}
					}
				} else if (attr.Name == "speed") {
					string[] arrStr = attr.InnerText.Split(':');
					_stat.fSpeed = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_stat.fSpeed[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
					}
				} else if (attr.Name == "range") {
					string[] arrStr = attr.InnerText.Split(':');
					_stat.fMoveRange = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_stat.fMoveRange[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
					}
				} else if (attr.Name == "heal") {
					string[] arrStr = attr.InnerText.Split(':');
					_stat.fHeal = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_stat.fHeal[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
					}
				} else if (attr.Name == "ap") {
					string[] arrStr = attr.InnerText.Split(':');
					_stat.fAp = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_stat.fAp[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
					}
				} else if (attr.Name == "ap_max") {
					string[] arrStr = attr.InnerText.Split(':');
					_stat.fApMax = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_stat.fApMax[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
					}
				} else if (attr.Name == "dp") {
					string[] arrStr = attr.InnerText.Split(':');
					_stat.fDp = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_stat.fDp[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
					}
				} else if (attr.Name == "map") {
					string[] arrStr = attr.InnerText.Split(':');
					_stat.fMap = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_stat.fMap[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
					}
				} else if (attr.Name == "map_max") {
					string[] arrStr = attr.InnerText.Split(':');
					_stat.fMapMax = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_stat.fMapMax[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
					}
				} else if (attr.Name == "mdp") {
					string[] arrStr = attr.InnerText.Split(':');
					_stat.fMdp = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_stat.fMdp[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
					}
				} else if (attr.Name == "accuracy") {
					string[] arrStr = attr.InnerText.Split(':');
					_stat.fAccuracy = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						// Accuracy is stored as a fraction: "85" becomes 0.85.
						_stat.fAccuracy[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture) * 0.01f;
					}
				} else if (attr.Name == "critical") {
					string[] arrStr = attr.InnerText.Split(':');
					_stat.fCritical = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_stat.fCritical[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
					}
				} else if (attr.Name == "cri_rate") {
					string[] arrStr = attr.InnerText.Split(':');
					_stat.fCriticalRate = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						// Critical rate is scaled up: "0.2" becomes 20.
						_stat.fCriticalRate[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture) * 100f;
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds `arrTrigger` from the `trigger` children, then `arrSkills` from the `skill` children.
	/// Each skill also gets growth tables, targets (with one main target) and funcs. Array sizes
	/// equal the node counts, so zero nodes give empty arrays, not null.
	/// </summary>
	public static void load_skill_xml(ref _UnitInfo _info, XmlNode nodeFighter)
	{
		XmlNodeList nodeList = nodeFighter.SelectNodes("trigger");
		_info.arrTrigger = new _TriggerParam[nodeList.Count];
		for (int i=0; i<nodeList.Count; ++i)
		{
			XmlNode node = nodeList[i];
			_info.arrTrigger[i] = new _TriggerParam();
			_info.arrTrigger[i].openLevel = 0;
			_info.arrTrigger[i].isLoop = false;
			_info.arrTrigger[i].isIdle = false;
			_info.arrTrigger[i].param = new Dictionary<string, string>();
			XmlAttributeCollection att = node.Attributes;
			for (int j=0; j<att.Count; ++j)
			{
				XmlAttribute attr = att[j];
				if (attr.Name == "id") {
					_info.arrTrigger[i].id = attr.InnerText;
				} else if (attr.Name == "type") {
					_info.arrTrigger[i].type = attr.InnerText;
				} else if (attr.Name == "op") {
					_info.arrTrigger[i].op = attr.InnerText;
				} else if (attr.Name == "value") {
					string[] arrStr = attr.InnerText.Split(':');
					_info.arrTrigger[i].value = new string[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_info.arrTrigger[i].value[k] = arrStr[k];
					}
				} else if (attr.Name == "count") {
					string[] arrStr = attr.InnerText.Split(':');
					_info.arrTrigger[i].fCount = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_info.arrTrigger[i].fCount[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
						// A count of -1 is replaced by 100000000. `fRemainCount` then starts at
						// the first level's count.
						if (_info.arrTrigger[i].fCount[k] == -1f) {
							_info.arrTrigger[i].fCount[k] = 100000000;
						}
					}
					_info.arrTrigger[i].fRemainCount = _info.arrTrigger[i].fCount[0];
				} else if (attr.Name == "delay") {
					_info.arrTrigger[i].fDelay = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);
				} else if (attr.Name == "duration") {
					_info.arrTrigger[i].fDuration = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);
				} else if (attr.Name == "coolTime") {
					string[] arrStr = attr.InnerText.Split(':');
					_info.arrTrigger[i].fCoolTime = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_info.arrTrigger[i].fCoolTime[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
					}
					// The current cooldown starts at the first level's value.
					_info.arrTrigger[i].fCurCoolTime = _info.arrTrigger[i].fCoolTime[0];
				} else if (attr.Name == "open_level") {
					// Trigger `open_level` is stored one lower than written ("1" becomes 0). Skill
					// `open_level` below is stored as written.
					_info.arrTrigger[i].openLevel = int.Parse(attr.InnerText)-1;
				} else if (attr.Name == "skill") {
					_info.arrTrigger[i].nSkill = int.Parse(attr.InnerText);
				} else if (attr.Name == "loop") {
					_info.arrTrigger[i].isLoop = bool.Parse(attr.InnerText);
				} else if (attr.Name == "idle") {
					_info.arrTrigger[i].isIdle = bool.Parse(attr.InnerText);
				} else if (attr.Name == "exec") {
					_info.arrTrigger[i].execute = attr.InnerText;
				} else {
					_info.arrTrigger[i].param[attr.Name] = attr.InnerText;
				}
			}
		}

		// `activeSkill` defaults to index 0. Each skill with active="true" overwrites it with its
		// own index, so the last one wins. Any skill's `touch` attribute likewise overwrites
		// `activeTouch`.
		_info.activeTouch = false;
		_info.activeSkill = 0;
		nodeList = nodeFighter.SelectNodes("skill");
		_info.arrSkills = new _AgentSkill[nodeList.Count];
		for (int i=0; i<nodeList.Count; ++i)
		{
			XmlNode node = nodeList[i];
			_info.arrSkills[i] = new _AgentSkill();
			_info.arrSkills[i].openLevel = 0;
			_info.arrSkills[i].fExecuteDelay = 0f;
			// A skill without an id gets "1".
			string strId = "1";
			XmlAttributeCollection att = node.Attributes;
			for (int j=0; j<att.Count; ++j)
			{
				XmlAttribute attr = att[j];
				if (attr.Name == "id") {
					strId = attr.InnerText;
				} else if (attr.Name == "coolTime") {
					_info.arrSkills[i].fCoolTime = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);
				} else if (attr.Name == "open_level") {
					_info.arrSkills[i].openLevel = int.Parse(attr.InnerText);
				} else if (attr.Name == "price") {
					_info.arrSkills[i].price = int.Parse(attr.InnerText);
				} else if (attr.Name == "max_level") {
					_info.arrSkills[i].maxLevel = int.Parse(attr.InnerText);
				} else if (attr.Name == "gain_exp") {
					_info.arrSkills[i].gainExp = int.Parse(attr.InnerText);
				} else if (attr.Name == "element") {
					_info.arrSkills[i].element = attr.InnerText;
				} else if (attr.Name == "weapon") {
					_info.arrSkills[i].weapon = attr.InnerText;
				} else if (attr.Name == "motion") {
					_info.arrSkills[i].motion = attr.InnerText.Split(':');
				} else if (attr.Name == "motion_rate") {
					string[] arrStr = attr.InnerText.Split(':');
					_info.arrSkills[i].motionRate = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_info.arrSkills[i].motionRate[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
					}
				} else if (attr.Name == "motion_delay") {
					string[] arrStr = attr.InnerText.Split(':');
					_info.arrSkills[i].motionDelay = new float[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_info.arrSkills[i].motionDelay[k] = float.Parse(arrStr[k], CultureInfo.InvariantCulture);
					}
				} else if (attr.Name == "motion_sound") {
					string[] arrStr = attr.InnerText.Split(':');
					_info.arrSkills[i].motionSound = new int[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_info.arrSkills[i].motionSound[k] = int.Parse(arrStr[k]);
					}
				} else if (attr.Name == "rate") {
					string[] arrStr = attr.InnerText.Split(':');
					_info.arrSkills[i].rate = new int[arrStr.Length];
					for (int k=0; k<arrStr.Length; ++k) {
						_info.arrSkills[i].rate[k] = int.Parse(arrStr[k]);
					}
				} else if (attr.Name == "no_rate") {
					_info.arrSkills[i].noRateSkill = int.Parse(attr.InnerText);
				} else if (attr.Name == "cri_effect") {
					_info.arrSkills[i].criEffect = attr.InnerText;
				} else if (attr.Name == "exec") {
					_info.arrSkills[i].execFunc = attr.InnerText;
				} else if (attr.Name == "launcher") {
					_info.arrSkills[i].launcher = attr.InnerText;
				} else if (attr.Name == "bullet") {
					_info.arrSkills[i].bullet = attr.InnerText;
				} else if (attr.Name == "exec_delay") {
					_info.arrSkills[i].fExecuteDelay = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);

				} else if (attr.Name == "no_target") {
					_info.arrSkills[i].skillForNoTarget = int.Parse(attr.InnerText);

				} else if (attr.Name == "active") {
					if (attr.InnerText == "true") {
						_info.activeSkill = i;
					}
				} else if (attr.Name == "touch") {
					_info.activeTouch = bool.Parse(attr.InnerText);
				} else if (attr.Name == "passive") {
					_info.arrSkills[i].isPassive = attr.InnerText == "true";
				}
			}
			_info.arrSkills[i].id = strId;
			_info.arrSkills[i].index = i;

			// Growth is selected from `nodeFighter`, not from the skill node, so every skill
			// receives the same growth values, each parsed into its own arrays.
			XmlNodeList nodeList2 = nodeFighter.SelectNodes("growth");
			_info.arrSkills[i].growth = new Dictionary<string, float[] >();
			for (int j=0; j<nodeList2.Count; ++j)
			{
				XmlNode node2 = nodeList2[j];
				XmlAttributeCollection att2 = node2.Attributes;
				for (int k=0; k<att2.Count; ++k)
				{
					XmlAttribute a2 = att2[k];
					{
						string[] arrStr = a2.InnerText.Split(':');
						float[] fArr = new float[arrStr.Length];
						// dp, mdp and accuracy are parsed unscaled. Only `cri_rate` is multiplied
						// by 100.
						if (a2.Name == "dp" || a2.Name == "mdp" || a2.Name == "accuracy") {
							for (int s=0; s<arrStr.Length; ++s) {
								fArr[s] = float.Parse(arrStr[s], CultureInfo.InvariantCulture);
							}
							_info.arrSkills[i].growth[a2.Name] = fArr;
						} else if (a2.Name == "cri_rate") {
							for (int s=0; s<arrStr.Length; ++s) {
								fArr[s] = float.Parse(arrStr[s], CultureInfo.InvariantCulture)*100f;
							}
							_info.arrSkills[i].growth[a2.Name] = fArr;
						} else {
							for (int s=0; s<arrStr.Length; ++s) {
								fArr[s] = float.Parse(arrStr[s], CultureInfo.InvariantCulture);
							}
							_info.arrSkills[i].growth[a2.Name] = fArr;
						}
					}
				}
			}

			XmlNodeList nodeList3 = node.SelectNodes("target");
			_info.arrSkills[i].targets = new Dictionary<string, _TargetParam>();
			for (int j=0; j<nodeList3.Count; ++j)
			{
				XmlNode node2 = nodeList3[j];
				// Defaults: the target hits ground units only, doesn't move, isn't kept, and is on
				// the opposing side.
				_TargetParam tp = new _TargetParam();
				tp.isFly = false;
				tp.isGround = true;
				tp.isMove = false;
				tp.mySide = false;
				tp.key = string.Empty;
				tp.param = new Dictionary<string, string[]>();
				tp.isKeepTarget = false;

				string strTargetId = "0";
				XmlAttributeCollection att2 = node2.Attributes;
				for (int k=0; k<att2.Count; ++k)
				{
					XmlAttribute attr = att2[k];
					if (attr.Name == "id") {
						strTargetId = attr.InnerText;
					} else if (attr.Name == "type") {
						tp.type = attr.InnerText.Split(':');
					} else if (attr.Name == "count") {
						string[] arrStr = attr.InnerText.Split(':');
						tp.nCount = new int[arrStr.Length];
						for (int l=0; l<arrStr.Length; ++l) {
							tp.nCount[l] = int.Parse(arrStr[l]);
							// A count of -1 becomes 1000.
							if (tp.nCount[l] == -1) {
								tp.nCount[l] = 1000;
							}
						}
					} else if (attr.Name == "fly") {
						tp.isFly = bool.Parse(attr.InnerText);
					} else if (attr.Name == "ground") {
						tp.isGround = bool.Parse(attr.InnerText);
					} else if (attr.Name == "move") {
						tp.isMove = bool.Parse(attr.InnerText);
					} else if (attr.Name == "keep") {
						tp.isKeepTarget = bool.Parse(attr.InnerText);
					} else if (attr.Name == "side") {
						// Any value other than "my" leaves `mySide` false.
						tp.mySide = attr.InnerText == "my";
					} else if (attr.Name == "rx") {
						string[] arrStr = attr.InnerText.Split(':');
						tp.fRx = new float[arrStr.Length];
						for (int l=0; l<arrStr.Length; ++l) {
							tp.fRx[l] = float.Parse(arrStr[l], CultureInfo.InvariantCulture);
						}
					} else if (attr.Name == "key") {
						tp.key = attr.InnerText;
					} else {
						tp.param[attr.Name] = attr.InnerText.Split(':');
					}
				}
				tp.id = strTargetId;
				// A target with id "0", or with no id, becomes `mainTarget`. Other ids key into
				// `targets`, and a repeated id overwrites the earlier entry.
				if (strTargetId == "0") {
					_info.arrSkills[i].mainTarget = tp;
				} else {
					_info.arrSkills[i].targets[strTargetId] = tp;
				}
				
			}

			XmlNodeList nodeList4 = node.SelectNodes("func");
			_info.arrSkills[i].funcs = new Dictionary<string, _FuncParam>();
			for (int j=0; j<nodeList4.Count; ++j)
			{
				XmlNode node2 = nodeList4[j];
				_FuncParam fp = new _FuncParam();
				fp.param = new Dictionary<string, string[]>();
				// Funcs without an id all get key "1", so only the last such func survives in the
				// dictionary.
				string strFuncId = "1";
				XmlAttributeCollection att2 = node2.Attributes;
				for (int k=0; k<att2.Count; ++k)
				{
					XmlAttribute attr = att2[k];
					if (attr.Name == "id") {
						strFuncId = attr.InnerText;
					} else if (attr.Name == "type") {
						fp.type = attr.InnerText;
					} else {
						fp.param[attr.Name] = attr.InnerText.Split(':');
					}
				}
				fp.id = strFuncId;
				_info.arrSkills[i].funcs[strFuncId] = fp;
			}

		}
	}

	/// <summary>
	/// Base scale times game speed: with base 1.25 and game speed 2, this gives 2.5. The setter
	/// stores the base and pushes the product to `_set_speed` and to the tagged tweens.
	/// </summary>
	public float timeScale
	{
		get{ return m_baseTimeScale*KgGameLogic.get_game_speed(); }
		protected set{
			m_baseTimeScale = value; 
			float f = timeScale;
			_set_speed(f);
			Helper.tween_time_scale(m_tagTween, f);
		}
	}

	/// <summary>
	/// DOTween id shared by this unit's tweens; it is used to rescale them and to kill them in
	/// `disable_unit`.
	/// </summary>
	[HideInInspector]
	public int m_tagTween = 0;
	protected bool m_isDied = false;
	protected bool m_isReleased = false;
	public bool m_isStoped = false;
	/// <summary>
	/// While set, `resume(true)` does nothing and non-priority waits in `co_wait_for_time` stall.
	/// </summary>
	protected bool m_isNeutralized = false;
	/// <summary>
	/// While above zero, `sub_speed` changes the base without applying it.
	/// </summary>
	protected int m_neutralizedCount = 0;

	/// <summary>
	/// Static list shared by all units; `set_game_pause_bullet` pauses or resumes every entry.
	/// </summary>
	public static List<KgUnit> s_listBullet = new List<KgUnit>();

	public float m_unitTimeScale = 1f;
	[HideInInspector]
	public float m_baseTimeScale = 1.25f;
	
	public bool is_dead() { return m_isDied; }

	/// <summary>
	/// Unity calls `Awake` once per object and `OnEnable`/`OnDisable` on each activation, so the
	/// tween tag persists across pool reuse.
	/// </summary>
	void Awake()
	{
		init_unit();
	}
	
	void OnEnable()
	{
		enable_unit();
	}
	
	void OnDisable()
	{
		disable_unit();
	}

	[HideInInspector]
	public string m_prefabType = string.Empty;

	protected void init_unit()
	{
		m_tagTween = KgGameLogic.generate_tween_tag();
	}

	/// <summary>
	/// Resets per-life state so a pooled object starts unreleased, alive and at base speed 1.
	/// Clearing `m_isReleased` lets `release` work again.
	/// </summary>
	protected void enable_unit()
	{
		timeScale = 1f;
		m_isDied = false;
		m_isNeutralized = false;
		m_neutralizedCount = 0;
		m_isReleased = false;
	}

	/// <summary>
	/// The first call kills tweens whose target is the transform; the second kills tweens with this
	/// unit's id. Passing false ends them without jumping to their end values.
	/// </summary>
	protected void disable_unit()
	{
		gameObject.transform.DOKill(false);
		DG.Tweening.DOTween.Kill(m_tagTween, false);
	}

	/// <summary>
	/// Raises the base scale and applies it immediately, even while neutralized.
	/// </summary>
	public void add_speed(float _timeScale)
	{
		m_baseTimeScale += _timeScale;
		float f = timeScale;
		_set_speed(f);
		Helper.tween_time_scale(m_tagTween, f);
	}
	
	/// <summary>
	/// Override hook that receives the effective scale, which is 0 while paused.
	/// </summary>
	protected virtual void _set_speed(float _timeScale)
	{
	}

	/// <summary>
	/// The base is always lowered, but while `m_neutralizedCount` is above zero the new speed isn't
	/// pushed; the next push from elsewhere applies the accumulated base.
	/// </summary>
	public void sub_speed(float _timeScale)
	{
		m_baseTimeScale -= _timeScale;
		if (m_neutralizedCount > 0) return;

		float f = timeScale;
		_set_speed(f);
		Helper.tween_time_scale(m_tagTween, f);
	}

	/// <summary>
	/// Scales the current effective speed by a factor without touching the base. `pause` passes 0
	/// to freeze; `resume` passes 1 to restore the effective speed.
	/// </summary>
	public void update_speed(float _timeScale)
	{
		_timeScale *= timeScale;
		_set_speed(_timeScale);
		Helper.tween_time_scale(m_tagTween, _timeScale);
	}

	public void pause()
	{
		_pause();
		update_speed(0f);
	}

	protected virtual void _pause()
	{
	}

	/// <summary>
	/// When `_system` is true (as in `set_game_pause_bullet`), a neutralized unit stays frozen.
	/// </summary>
	public void resume(bool _system)
	{
		if (_system && m_isNeutralized) return;
		_resume();
		update_speed(1f);
	}

	protected virtual void _resume()
	{
	}

	/// <summary>
	/// Runs once per enable, guarded by `m_isReleased`. With a prefab type but no pool instance,
	/// only the flag is set and the object stays alive.
	/// </summary>
	public void release(float _delay = 0f)
	{
		if (m_isReleased) return;
		m_isReleased = true;

		if (string.Empty != m_prefabType)
		{
			if (null != PrefabPool.instance())
				PrefabPool.instance().return_to_pool(m_prefabType, this.gameObject, _delay);
		}
		else
		{
			StartCoroutine(co_release(_delay));
		}
	}

	/// <summary>
	/// true pauses every listed bullet; false resumes each with `_system` true, so neutralized
	/// bullets stay paused.
	/// </summary>
	public static void set_game_pause_bullet(bool _pause)
	{
		if (_pause == true)
		{
			for (int i=0; i<KgUnit.s_listBullet.Count; ++i)
			{
				KgUnit.s_listBullet[i].pause();
			}
		}
		else
		{
			for (int i=0; i<KgUnit.s_listBullet.Count; ++i)
			{
				KgUnit.s_listBullet[i].resume(true);
			}
		}
	}

	/// <summary>
	/// `r2x` and `r2y` are squared radii, and the test is strict. Example: dx=3, dy=2, r2x=16,
	/// r2y=9 gives 0.5625+0.444 ≈ 1.007, so the result is false.
	/// </summary>
	protected bool check_area(Vector3 _posMy, Vector3 _posTarget, float r2x, float r2y)
	{
		float dx = _posMy.x - _posTarget.x;
		float dy = _posMy.y - _posTarget.y;
		
		float dtmp = dx * dx / r2x + dy * dy / r2y;
		if (dtmp < 1f)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Takes the radius for the current level, clamped to the last entry of `fRx`, and uses 0.75 of
	/// it as the vertical radius. Example: fRx=[2,3] at level 5 uses 3 and 2.25; dx=2, dy=1 gives
	/// 4/9+1/5.0625 ≈ 0.64, so the result is true.
	/// </summary>
	protected bool check_area(Vector3 _posTarget, ref _TargetParam target)
	{
		float dx = this.transform.localPosition.x - _posTarget.x;
		float dy = this.transform.localPosition.y - _posTarget.y;
		int index = target.fRx.Length - 1;
		if (index > m_nLevel)
		{
			index = m_nLevel;
		}
		float r2x = target.fRx[index];
		float r2y = r2x * 0.75f;
		
		float dtmp = dx * dx / (r2x * r2x) + dy * dy / (r2y * r2y);
		if (dtmp < 1f)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Like the first overload, but measured from this unit's local position; the radii are again
	/// squared.
	/// </summary>
	public bool check_area(Vector3 _posTarget, float r2x, float r2y)
	{
		float dx = this.transform.localPosition.x - _posTarget.x;
		float dy = this.transform.localPosition.y - _posTarget.y;

		float dtmp = dx * dx / r2x + dy * dy / r2y;
		if (dtmp < 1f)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Waits the delay in unit-scaled time, then destroys the object, for units released without a
	/// pool.
	/// </summary>
	IEnumerator co_release(float _delay)
	{
		yield return StartCoroutine(co_wait_for_time(_delay));

		Destroy(this.gameObject);
	}

	/// <summary>
	/// First waits while the game is paused or, for normal priority, while the unit is neutralized.
	/// Then it counts `_time` down each frame. High priority scales by game speed only; normal
	/// priority scales by `timeScale`, so 1 second at scale 2.5 lasts about 0.4 real seconds. A
	/// zero or negative time ends without counting.
	/// </summary>
	public IEnumerator co_wait_for_time(float _time = 0f, bool _isHighPriority = false)
	{
		while (KgGameLogic.is_game_paused() == true || (m_isNeutralized == true && _isHighPriority == false))
		{
			yield return null;
		}
		while (_time > 0f)
		{
			yield return null;
			if (_isHighPriority)
			{
				_time -= Time.deltaTime * KgGameLogic.get_game_speed();
			}
			else
			{
				_time -= Time.deltaTime * timeScale;
			}
			// Checked after each decrement, so frames spent paused or neutralized don't reduce the
			// remaining time.
			while (KgGameLogic.is_game_paused() == true || (m_isNeutralized == true && _isHighPriority == false))
			{
				yield return null;
			}
		}
	}
}
