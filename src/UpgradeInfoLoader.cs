/*
 * Parses upgrade data from an encrypted XML resource into two dictionaries keyed by each element's
 * type attribute: root/upgradeTower entries and root/upgradeUnit entries. Each entry holds skills,
 * each skill holds levels, and each level holds costs, buffs and required items. instance()
 * creates the singleton on first use, and Awake does the loading. The find methods take 1-based
 * skill and level numbers and return a newly constructed, empty value when nothing matches.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Globalization;

public class UpgradeInfoLoader : StaticObject
{
	static UpgradeInfoLoader s_instance;
	
	[HideInInspector]
	public Dictionary<string, _UpgradeInfo> m_upgradeTower = new Dictionary<string, _UpgradeInfo>();
	[HideInInspector]
	public Dictionary<string, _UpgradeInfo> m_upgradeUnit = new Dictionary<string, _UpgradeInfo>();
	
	/// <summary>
	/// After OnDestroy sets s_appIsQuitting, this returns null and never builds a new object.
	/// </summary>
	public static UpgradeInfoLoader instance()
	{
		if( true == s_appIsQuitting )
			return null;
		
		if(s_instance==null)
		{					
			GameObject singleton = new GameObject();
			singleton.name = "UpgradeInfoLoader";
			s_instance = singleton.AddComponent(typeof (UpgradeInfoLoader)) as UpgradeInfoLoader;
		}	

		return s_instance;
	}

	private static bool s_appIsQuitting = false;

	void Awake()
	{
		_Awake();
		
		// Clearing first means the dictionaries hold only what this parse reads.
		this.m_upgradeTower.Clear();
		this.m_upgradeUnit.Clear();

		XmlDocument xmlDoc = new XmlDocument();
		// LoadXml throws if the decrypted text is not well-formed XML, and then nothing is loaded.
		xmlDoc.LoadXml(Helper.getTextFromEncryptedResource("common/Data/upgradeInfo", "upgradeInfo"));
		
		this.load_xml(xmlDoc.SelectNodes("root/upgradeTower"), this.m_upgradeTower);
		this.load_xml(xmlDoc.SelectNodes("root/upgradeUnit"), this.m_upgradeUnit);
	}
	
	void OnDestroy()
	{
		s_appIsQuitting = true;		
	}

	/// <summary>
	/// Attributes not named here are ignored and missing ones keep their defaults; int.Parse throws
	/// on a value that is not an integer.
	/// </summary>
	void load_xml(XmlNodeList listUpgrade, Dictionary<string, _UpgradeInfo> _dicUpgrade)
	{
		for(int i=0; i<listUpgrade.Count; ++i)
		{
			XmlNode xNode = listUpgrade[i];
			
			_UpgradeInfo stUpgrade = new _UpgradeInfo();

			XmlAttributeCollection xAttCol = xNode.Attributes;
			for(int j=0; j<xAttCol.Count; ++j)
			{
				XmlAttribute xAtt = xAttCol[j];
				if(xAtt.Name == "id")				
					stUpgrade.id = int.Parse(xAtt.InnerText);									
				else if(xAtt.Name == "type")
					stUpgrade.type = xAtt.InnerText;				
				else if(xAtt.Name == "pic")						
					stUpgrade.icon = xAtt.InnerText;				
			}
						
			XmlNodeList listSkill = xNode.SelectNodes("skill");
			stUpgrade.skills = new List<_UpgradeSkill>();
			for(int j=0; j<listSkill.Count; ++j)
			{
				XmlNode xSkillNode = listSkill[j];
				
				_UpgradeSkill stSkill = new _UpgradeSkill();
				// A skill is unlocked unless lock is exactly "true"; the comparison is
				// case-sensitive.
				stSkill.isLocked = false;
				
				XmlAttributeCollection xSkillAttCol = xSkillNode.Attributes;
				for(int k=0; k<xSkillAttCol.Count; ++k)
				{
					XmlAttribute xAtt = xSkillAttCol[k];
					if(xAtt.Name == "id")				
						stSkill.id = int.Parse(xAtt.InnerText);
					else if(xAtt.Name == "pic")
						stSkill.icon = xAtt.InnerText;					
					else if(xAtt.Name == "lock")
						stSkill.isLocked = xAtt.InnerText == "true";
				}
				
				XmlNodeList levels = xSkillNode.SelectNodes("upgrade");
				stSkill.levels = new List<_UpgradeLevel>();
				for(int k=0; k<levels.Count; ++k)
				{
					XmlNode xLevel = levels[k];
					
					_UpgradeLevel stLv = new _UpgradeLevel();
					// Levels without acc or prev attributes keep an empty value and 0.
					stLv.value = string.Empty;
					stLv.prev = 0;
					
					XmlAttributeCollection xLevelAttCol = xLevel.Attributes;
					for(int m=0; m<xLevelAttCol.Count; ++m)
					{
						XmlAttribute xAtt = xLevelAttCol[m];
						if(xAtt.Name == "level")						
							stLv.level = int.Parse(xAtt.InnerText);					
						else if(xAtt.Name == "money")						
							stLv.money = int.Parse(xAtt.InnerText);						
						else if(xAtt.Name == "cash")						
							stLv.cash = int.Parse(xAtt.InnerText);						
						else if(xAtt.Name == "stone")						
							stLv.gateStone = int.Parse(xAtt.InnerText);
						else if(xAtt.Name == "acc")						
							stLv.value = xAtt.InnerText;
						else if(xAtt.Name == "prev")
							stLv.prev = float.Parse(xAtt.InnerText, CultureInfo.InvariantCulture);
					}
										
					XmlNodeList buffs = xLevel.SelectNodes("buff");
					stLv.buffs = new List<_UpgradeBuff>(); 
					for(int m=0; m<buffs.Count; ++m)
					{
						XmlNode xBuff = buffs[m];
						
						_UpgradeBuff stBuff = new _UpgradeBuff();				
						stBuff.dicStat = new Dictionary<string, string[]>();
						// A skill of -1 marks a buff without a skill attribute.
						stBuff.skill = -1;
						
						XmlAttributeCollection xBuffAttCol = xBuff.Attributes;
						for(int n=0; n<xBuffAttCol.Count; ++n)
						{
							XmlAttribute xAtt = xBuffAttCol[n];
							if(xAtt.Name == "target")						
								stBuff.target = xAtt.InnerText.Split(':');						
							else if(xAtt.Name == "id")						
								stBuff.id = xAtt.InnerText.Split(':');						
							else if(xAtt.Name == "skill")						
								stBuff.skill = int.Parse(xAtt.InnerText);						
							else
								stBuff.dicStat[xAtt.Name] = xAtt.InnerText.Split(':');
						}
						
						stLv.buffs.Add(stBuff);
					}
					
					XmlNodeList needItems = xLevel.SelectNodes("item");
					stLv.needItems = new List<_UpgradeNeedItem>();
					for(int m=0; m<needItems.Count; ++m)
					{
						XmlNode xItem = needItems[m];
						
						_UpgradeNeedItem stNeedItem = new _UpgradeNeedItem();
						
						XmlAttributeCollection xItemAttCol = xItem.Attributes;
						for(int n=0; n<xItemAttCol.Count; ++n)
						{
							XmlAttribute xAtt = xItemAttCol[n];
							if(xAtt.Name == "id")						
								stNeedItem.id = int.Parse(xAtt.InnerText);							
							else if(xAtt.Name == "type")						
								stNeedItem.type = xAtt.InnerText;							
							else if(xAtt.Name == "count")						
								stNeedItem.amount = int.Parse(xAtt.InnerText);	
						}
						
						stLv.needItems.Add(stNeedItem);
					}
					
					stSkill.levels.Add(stLv);
				}
				
				stUpgrade.skills.Add(stSkill);
			}
			
			// A later element with the same type replaces the earlier one.
			_dicUpgrade[stUpgrade.type] = stUpgrade;
		}
	}
	
	/// <summary>
	/// Skill numbers are 1-based: with 3 skills, _skill 3 returns skills[2], while _skill 4 returns
	/// a new empty skill.
	/// </summary>
	public _UpgradeSkill find_skill_by_id(int _skill, string _type)
	{
		if(this.m_upgradeTower.ContainsKey(_type))
		{
			_UpgradeInfo upInfo = this.m_upgradeTower[_type];
			if(upInfo.skills.Count >= _skill)
			{
				return upInfo.skills[_skill - 1];
			}
		}		
		return new _UpgradeSkill();
	}

	/// <summary>
	/// Both numbers are 1-based: with 2 levels, _level 2 returns levels[1], while _level 3 gives a
	/// new empty level.
	/// </summary>
	public _UpgradeLevel find_level_by_id(int _level, int _skill, string _type)
	{
		if(this.m_upgradeTower.ContainsKey(_type))
		{
			_UpgradeInfo upInfo = this.m_upgradeTower[_type];
			if(upInfo.skills.Count >= _skill)
			{
				_UpgradeSkill upSkill = upInfo.skills[_skill - 1];
				if(upSkill.levels.Count >= _level)
				{
					return upSkill.levels[_level - 1];
				}
			}
		}
		return new _UpgradeLevel();
	}
	
	/// <summary>
	/// Reads only the first skill's levels, so the entry must have at least one skill.
	/// </summary>
	public _UpgradeLevel find_level_by_id(int _level, string _type)
	{
		if(this.m_upgradeTower.ContainsKey(_type))
		{
			_UpgradeInfo upInfo = this.m_upgradeTower[_type];
			if(upInfo.skills[0].levels.Count >= _level)
			{
				return upInfo.skills[0].levels[_level - 1];
			}
		}
		return new _UpgradeLevel();
	}
	
	/// <summary>
	/// Same lookups as the tower ones, run against m_upgradeUnit.
	/// </summary>
	public _UpgradeSkill find_unit_skill_by_id(int _skill, string _type)
	{
		if(this.m_upgradeUnit.ContainsKey(_type))
		{
			_UpgradeInfo upInfo = this.m_upgradeUnit[_type];
			if(upInfo.skills.Count >= _skill)
			{
				return upInfo.skills[_skill - 1];
			}
		}		
		return new _UpgradeSkill();
	}
	
	public _UpgradeLevel find_unit_level_by_id(int _level, int _skill, string _type)
	{
		if(this.m_upgradeUnit.ContainsKey(_type))
		{
			_UpgradeInfo upInfo = this.m_upgradeUnit[_type];
			if(upInfo.skills.Count >= _skill)
			{
				_UpgradeSkill upSkill = upInfo.skills[_skill - 1];
				if(upSkill.levels.Count >= _level)
				{
					return upSkill.levels[_level - 1];
				}
			}
		}
		return new _UpgradeLevel();
	}
	
	public _UpgradeLevel find_unit_level_by_id(int _level, string _type)
	{
		if(this.m_upgradeUnit.ContainsKey(_type))
		{
			_UpgradeInfo upInfo = this.m_upgradeUnit[_type];
			if(upInfo.skills[0].levels.Count >= _level)
			{
				return upInfo.skills[0].levels[_level - 1];
			}
		}
		return new _UpgradeLevel();
	}
}
