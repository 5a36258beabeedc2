/*
 * Loads one stage's level definition from an encrypted XML resource into m_stage, and rolls item
 * rewards from the parsed reward tables. A caller starts co_load with either a name or a level
 * number and difficulty. Both build a file name, parse the text and hand the document to
 * co_load_xml. That coroutine yields frames while it fills a _StageLevel and assigns it to m_stage
 * only at the end. Reward entries parsed here become _StageReward values whose get_reward picks
 * items by percent, with set_reward expanding nested item groups.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Reward table parsed from one reward element; id and type come from its attributes, and subItem
/// holds its item children in document order.
/// </summary>
public struct _StageReward
{
	public int id;
	public string type;
	public List<_SubReward>	subItem;

	/// <summary>
	/// Returns null when subItem was never set. Items with percent 100 or more are always granted.
	/// Items below 100 share a single roll from 0 to 100: their percents are summed in order until
	/// the running total passes the roll, and only that first match is granted. Example: with
	/// percents 30 and 50, a roll of 62 gives totals 30 then 80, so the second item wins. A roll of
	/// 85 grants neither, because the group's total is under 100.
	/// </summary>
	public List<ItemUserData> get_reward()
	{
		if( subItem == null )
		{
			return null;
		}
		
		List<ItemUserData> rewards = new List<ItemUserData>();
		
		// percent 계산
		float ratio = Random.Range( 0, 100f );
		
		float check = 0f;
		bool isGet = false;
		for( int i=0; i<subItem.Count; ++i )
		{
			_SubReward item = subItem[i];
			
			if( item.percent < 100f )
			{
				// Once one chance item has won, later chance items are skipped, but guaranteed
				// items after it are still added.
				if( isGet )
					continue;
				
				check += item.percent;
				if( ratio < check )
				{
					isGet = true;
					set_reward( ref rewards, item );
				}					
			}
			else
			{
				set_reward( ref rewards, item );
			}
		}
		
		return rewards;
	}
	
	/// <summary>
	/// Appends the rewards for one entry to _rewards. The amount is count, or, when max is larger,
	/// a random integer from count up to max minus one, since Unity's integer Range excludes its
	/// upper bound.
	/// </summary>
	public void set_reward( ref List<ItemUserData> _rewards, _SubReward item )
	{
		int count = item.count;
		if( item.max > item.count )
		{
			count = Random.Range( item.count, item.max );
		}
		
		// An entry with nested items grants those instead of itself, each nested amount multiplied
		// by this entry's amount: count 3 over a nested cnt of 2 gives 6.
		if( item.subItem != null &&
		    item.subItem.Count > 0 )
		{
			List<ItemUserData> subRewards = item.get_reward();
			for( int s=0; s<subRewards.Count; ++s )
			{
				ItemUserData subReward = subRewards[s];
				subReward.cnt *= count;
				_rewards.Add( subReward );
			}
		}
		else
		{
			// 기본 아이템
			_rewards.Add( new ItemUserData( item.id, item.type, count ) );
		}		
	}
}

/// <summary>
/// Component singleton that holds the last loaded stage; the instance is created on first access.
/// </summary>
public class StageInfoLoader : StaticObject 
{
	private static StageInfoLoader	s_instance;

	/// <summary>
	/// Filled by co_load_xml only after parsing finishes, so during a load it still holds the
	/// previous stage.
	/// </summary>
	[HideInInspector]
	public _StageLevel	m_stage;	// 노멀
	/// <summary>
	/// Set of monster names from all waves of the last battle load; every value is 1, so only the
	/// keys carry meaning.
	/// </summary>
	[HideInInspector]
	public Dictionary<string, int> m_dicName = new Dictionary<string, int>();

	

	/// <summary>
	/// Creates a GameObject carrying the component on first use and returns the same instance
	/// afterwards. Once an instance has been destroyed it returns null, so callers running during
	/// shutdown must handle null.
	/// </summary>
	public static StageInfoLoader instance()
	{
		if( s_appIsQuitting )
		{
			return null;
		}	
		
		if((null == s_instance))
		{			
			GameObject inst = new GameObject();
			inst.name = "StageInfoLoader";
			
			s_instance = inst.AddComponent (typeof(StageInfoLoader)) as StageInfoLoader;
		}
		return s_instance;
	}
	
	void Awake()
	{
		_Awake();

		m_stage.idLevel = 0;
	}

	void OnDestroy()
	{
		// Stops instance() from building a new object after destruction, such as while the
		// application shuts down.
		s_appIsQuitting = true;
	}

	static private bool	s_appIsQuitting = false;

	/// <summary>
	/// Loads the file named levelData_ followed by _name from common/Data and parses it; it
	/// finishes only when co_load_xml does.
	/// </summary>
	public IEnumerator co_load( string _name, bool isBattle = true )
	{
		XmlDocument xmlDoc = new XmlDocument();
		string filename = string.Format("levelData_{0}", _name );
		xmlDoc.LoadXml(Helper.getTextFromEncryptedResource( "common/Data/" + filename, filename ) );

		yield return StartCoroutine( co_load_xml( xmlDoc, isBattle ) );
	}

	/// <summary>
	/// Builds the file name from the level number and a difficulty suffix: Hell adds HE, Hard adds
	/// H, Challenge adds C, and any other mode adds nothing. So level 12 on Hard reads
	/// levelData_12H.
	/// </summary>
	public IEnumerator co_load( int nLevel, Globals.DIFFICULTY _mode, bool isBattle = true )
	{
		Debug.Log( "stage load 1" );
		string mode = string.Empty;
		if( _mode == Globals.DIFFICULTY.Hell )
			mode = "HE";
		else if( _mode == Globals.DIFFICULTY.Hard )
			mode = "H";
		else if(  _mode == Globals.DIFFICULTY.Challenge )
			mode = "C";

		XmlDocument xmlDoc = new XmlDocument();
		string filename = string.Format("levelData_{0}{1}", nLevel, mode );
		xmlDoc.LoadXml(Helper.getTextFromEncryptedResource( "common/Data/" + filename, filename ) );

		yield return StartCoroutine( co_load_xml( xmlDoc, isBattle ) );

	}

	/// <summary>
	/// Parses only the first level element; with none, it stops before touching m_dicName or
	/// m_stage. It yields frames between sections and between child elements, so one load spans
	/// several frames.
	/// </summary>
	IEnumerator co_load_xml( XmlDocument xmlDoc, bool isBattle )
	{
		Debug.Log( "stage load 2" );

		XmlNodeList	listLevel = xmlDoc.GetElementsByTagName("level");
		if( listLevel.Count < 1 )
		{
			yield break;
		}

		Debug.Log( "stage load 3" );
		
		m_dicName.Clear();
		
		// 기본
		_StageLevel level = new _StageLevel();
		// Defaults apply when attributes are absent: the tower grade cap is 6 and nothing is
		// disabled.
		level.listWaves = new List<_StageWave>();
		level.listEvents = new List<_StageEvent>();
		
		level.listMonster = new List<Dictionary<string,int>>();
		
		level.nMaxTowerGrade = 6;	
		
		level.disableSummon = false;
		level.disableThunder = false;
		level.disableHero1 = false;
		level.disableHero2 = false;
		level.disablePet = false;
		level.disableHon = false;
		level.disableItem = false;

		XmlNode nodeLevel = listLevel[0];
		XmlAttributeCollection attr = nodeLevel.Attributes;
		// Unknown attributes are ignored; numeric ones go through int.Parse, which throws on text
		// that is not an integer.
		for( int i=0; i<attr.Count; ++i )
		{
			Debug.Log( "stage load 4" );
			XmlAttribute item = attr[i];
			if (item.Name == "id")
			{
				level.idLevel = int.Parse(item.InnerText);
			}			
			else if (item.Name == "life")
			{
				level.nLife = int.Parse (item.InnerText);
			}
			else if (item.Name == "gold")
			{
				level.nGold = int.Parse (item.InnerText);
			}
			else if (item.Name == "star3")
			{
				level.star3 = int.Parse (item.InnerText);
			}
			else if (item.Name == "star2")
			{
				level.star2 = int.Parse (item.InnerText);
			}
			else if (item.Name == "star1")
			{
				level.star1 = int.Parse (item.InnerText);
			}
			else if (item.Name == "max_tower_grade")
			{
				level.nMaxTowerGrade = int.Parse (item.InnerText);
			}
			else if (item.Name == "disable_tower")
			{
				// disable_tower lists tower ids separated by colons, so a:b becomes two entries.
				string[] splitArray = item.InnerText.Split(new char[] { ':' });
				level.disableTower = new string[ splitArray.Length ];
				for( int j=0; j<splitArray.Length; ++j )
				{					
					level.disableTower[j] = splitArray[j];
				}
			}
			else if (item.Name == "disable_summon")
			{
				// Only the exact lowercase text true disables; True or 1 leaves the flag off.
				level.disableSummon = ( item.InnerText == "true" );
			}
			else if (item.Name == "disable_thunder")
			{
				level.disableThunder = ( item.InnerText == "true" );
			}
			else if (item.Name == "disable_hero1")
			{
				level.disableHero1 = ( item.InnerText == "true" );
			}
			else if (item.Name == "disable_hero2")
			{
				level.disableHero2 = ( item.InnerText == "true" );
			}
			else if (item.Name == "disable_pet")
			{
				level.disablePet = ( item.InnerText == "true" );
			}
			else if (item.Name == "disable_hon")
			{
				level.disableHon = ( item.InnerText == "true" );
			}
			else if (item.Name == "disable_item")
			{
				level.disableItem = ( item.InnerText == "true" );
			}
		}
		yield return null;

		Debug.Log( "stage load 5" );
		//reward
		XmlNodeList listReward = xmlDoc.GetElementsByTagName("reward");
		for( int i=0; i<listReward.Count; ++i )
		{
			XmlNode item = listReward [i];	

			_StageReward	reward = new _StageReward();
			XmlAttributeCollection attrReward = item.Attributes;
			for( int ii=0; ii<attrReward.Count; ++ii )
			{
				XmlAttribute rewardAttr = attrReward[ii];
				
				if (rewardAttr.Name == "id")		reward.id = int.Parse(rewardAttr.InnerText);
				else if (rewardAttr.Name == "type") reward.type = rewardAttr.InnerText;
			}

			XmlNodeList listSubItem = item.SelectNodes("item");
			reward.subItem = new List<_SubReward>();
			for( int j=0; j<listSubItem.Count; ++j )
			{
				XmlNode itemSubItem = listSubItem [j];

				_SubReward subItem = new _SubReward();
				// An item without a percent attribute defaults to 100, so get_reward always grants
				// it.
				subItem.percent = 100f;
				XmlAttributeCollection attrSubItem = itemSubItem.Attributes;
				for( int jj=0; jj<attrSubItem.Count; ++jj )
				{
					XmlAttribute subAttr = attrSubItem[jj];
					
					if (subAttr.Name == "id")				subItem.id = int.Parse( subAttr.InnerText );
					else if (subAttr.Name == "type")		subItem.type = subAttr.InnerText;
					else if (subAttr.Name == "count")		subItem.count = int.Parse(subAttr.InnerText);
					else if (subAttr.Name == "max")			subItem.max = int.Parse(subAttr.InnerText);
					else if (subAttr.Name == "percent")		subItem.percent = float.Parse(subAttr.InnerText, CultureInfo.InvariantCulture);
				}

				// Reads this item's nested item children recursively.
				load_sub_item_xml( ref subItem, itemSubItem );

				reward.subItem.Add( subItem );
			}

			// Sorted by type: first and random fill their own slots, and any other type becomes
			// the default reward. A later reward of the same kind replaces an earlier one.
			if( reward.type == "first" )		level.firstReward = reward;
			else if ( reward.type == "random" ) level.randomReward = reward;
			else								level.defaultReward = reward;

		}

		//closed_site
		XmlNodeList listClosed = xmlDoc.GetElementsByTagName("closed_site");
		for (int j = 0; j < listClosed.Count; ++j)
		{
			XmlNode item = listClosed[j];
			XmlNodeList listSite = item.SelectNodes("site");
			// The list is rebuilt for each closed_site element, so only the sites of the last one
			// are kept.
			level.closedSite = new List<_StageClosedSite>();
			//전체
			for (int k = 0; k < listSite.Count; ++k)
			{
				XmlNode node = listSite[k];
				_StageClosedSite	closed = new _StageClosedSite();
				// Sites without a price attribute cost 100.
				closed.price = 100;
				XmlAttributeCollection attr2 = node.Attributes;
				for (int m = 0; m < attr2.Count; ++m)
				{
					XmlAttribute item2 = attr2[m];

					if (item2.Name == "id")
					{
						closed.id = int.Parse( item2.InnerText );
					}
					else if (item2.Name == "price")
					{
						closed.price = int.Parse( item2.InnerText );
					}
				}
				
				level.closedSite.Add( closed );
			}
		}

		// mode
		XmlNodeList listMode = nodeLevel.ChildNodes;
		// Walks the level's direct children in order, appending events and waves in that order and
		// skipping other names; one frame is yielded per child.
		for( int z=0; z<listMode.Count; ++z )
		{
			Debug.Log( "stage load 6" );

			yield return null;

			if( listMode[z].Name == "event" )		// 한번만 일어나는 이벤트 
			{					
				_StageEvent	eventNode = new _StageEvent();
				XmlNode nodeMode = listMode[z ];
				XmlAttributeCollection attrEvent = nodeMode.Attributes;
				for( int j=0; j<attrEvent.Count; ++j )
				{
					XmlAttribute item = attrEvent[j];
					if (item.Name == "src_path_id")	
					{
						eventNode.id_src_path = int.Parse (item.InnerText);
					}
					else if (item.Name == "dest_path_id")
					{
						eventNode.id_dest_path = int.Parse (item.InnerText);
					}
					else if (item.Name == "event_path_point_idx")
					{
						eventNode.idx_event_point = int.Parse (item.InnerText);
					}
					else if (item.Name == "dest_path_mon")
					{
						eventNode.strEventMonId = item.InnerText;
					}
				}

				level.listEvents.Add( eventNode );
			}
			else if( listMode[z].Name == "wave" )	// 웨이브
			{				
				// Each wave holds path elements whose children are attacks; dicPath groups the
				// attacks by path id.
				_StageWave 	wave = new _StageWave();
				wave.listPathAttacks = new List<_StagePathAttack>();		
				
				Dictionary<string, int> monster = new Dictionary<string, int>();		

				XmlNode nodeMode = listMode[z];
				XmlAttributeCollection attr2 = nodeMode.Attributes;
				for( int j=0; j<attr2.Count; ++j )
				{
					XmlAttribute item = attr2[j];
					if (item.Name == "delay")					
					{
						wave.fDelay = float.Parse (item.InnerText, CultureInfo.InvariantCulture);
					}
					else if (item.Name == "time_scale")
					{
						wave.fTimeScale= float.Parse (item.InnerText, CultureInfo.InvariantCulture);
					}
				}

				Debug.Log( "stage load 7" );


				float fFinalAttackTime = 0f;
				int idxLast = 0;

				Dictionary<int, List<_StageAttack>> dicPath = new Dictionary<int, List<_StageAttack>>();
				XmlNodeList listPath = nodeMode.ChildNodes;
				for( int j=0; j<listPath.Count; ++j )
				{						
					// A path element without an id attribute counts as path 1.
					int idxPath = 1;
					XmlNode nodePath = listPath[j];
					XmlAttributeCollection attrPath = nodePath.Attributes;
					for( int jj=0; jj<attrPath.Count; ++jj )
					{
						XmlAttribute item = attrPath[jj];
						if( item.Name == "id" )
						{
							idxPath = int.Parse (item.InnerText);
						}
					}

					if (!dicPath.ContainsKey(idxPath))
					{
						dicPath[idxPath] = new List<_StageAttack>();
					}

					// Attack delays add up within a path element, so each attack's fDelay is its
					// time from that path's start: delays 1, 2 and 0.5 give 1, 3 and 3.5.
					float fSum = 0f;
					XmlNodeList listSubItem = nodePath.ChildNodes;
					for( int k=0; k<listSubItem.Count; ++k )
					{
						_StageAttack	attack = new _StageAttack();

						int idxChild = idxPath;
						XmlNode nodeSubItem = listSubItem[k];
						XmlAttributeCollection attrSubItem = nodeSubItem.Attributes;
						for( int l=0; l<attrSubItem.Count; ++l )
						{
							XmlAttribute subItem = attrSubItem[l];
							if (subItem.Name == "id")
							{
								attack.strMonName = subItem.InnerText;
								// Records the name for the whole stage and counts it for this
								// wave.
								m_dicName[attack.strMonName] = 1;	// 넣어주겠음.
								
								if( monster.ContainsKey( attack.strMonName ) )
								{
									monster[attack.strMonName] = monster[attack.strMonName] + 1;
								}
								else
								{
									monster[attack.strMonName] = 1;
								}
							}
							else if (subItem.Name == "path")
							{
								// A path attribute moves the attack into another path's list, but
								// the attack keeps the timing summed along its own path element.
								idxChild = int.Parse (subItem.InnerText);
							}
							else if (subItem.Name == "delay")
							{
								fSum += float.Parse (subItem.InnerText, CultureInfo.InvariantCulture);
								attack.fDelay = fSum;
							}
						}

						if( k == listMode.Count - 1 )
						{
							if( attack.fDelay > fFinalAttackTime )
								fFinalAttackTime = attack.fDelay;
						}

						attack.isLastAttackInThisWave = false;
						// idxLast ends up as the path of the last attack parsed in the wave.
						if( idxPath != idxChild )
						{
							if (!dicPath.ContainsKey(idxChild))
							{
								dicPath[idxChild] = new List<_StageAttack>();
							}
							dicPath[idxChild].Add( attack );
							idxLast = idxChild;
						}
						else
						{
							dicPath[idxPath].Add( attack );
							idxLast = idxPath;
						}
					}
				}

				// Each path list becomes one _StagePathAttack, and the list that received the
				// wave's final attack has its last entry flagged.
				foreach( int key in dicPath.Keys )
				{
					_StagePathAttack pathAtt = new _StagePathAttack();
					pathAtt.id = key;
					pathAtt.listAttacks = dicPath[key];
					
					if( idxLast == key )
					{
						int last = pathAtt.listAttacks.Count - 1;
						if( last >= 0 )
						{
							_StageAttack lastAttack = pathAtt.listAttacks[last];
							lastAttack.isLastAttackInThisWave = true;
							// The changed copy is written back so the flag reaches the stored
							// list, even when the element is a value type.
							pathAtt.listAttacks[last] = lastAttack;
						}
					}
					
					wave.listPathAttacks.Add( pathAtt );


				}

				level.listWaves.Add( wave );
				// listMonster stays index-aligned with listWaves, holding one name-count map per
				// wave.
				level.listMonster.Add( monster );

				Debug.Log( "stage load 8" );
			}
		}
		
		m_stage = level;
		
		// Outside battle, the collected monster names are discarded.
		if( !isBattle )
		{
			m_dicName.Clear();
		}

		Debug.Log( "stage load 9" );
	}

	/// <summary>
	/// Fills _subItem.subItem from nodeItem's item children, using the same defaults as top-level
	/// items and recursing to any depth. An item with no children gets an empty list, which
	/// set_reward treats as a plain item.
	/// </summary>
	void load_sub_item_xml( ref _SubReward _subItem, XmlNode nodeItem )
	{
		XmlNodeList listSubItem = nodeItem.SelectNodes("item");
		_subItem.subItem = new List<_SubReward>();
		for( int j=0; j<listSubItem.Count; ++j )
		{
			XmlNode itemSubItem = listSubItem [j];
			
			_SubReward subItem = new _SubReward();
			subItem.percent = 100f;
			XmlAttributeCollection attrSubItem = itemSubItem.Attributes;
			for( int jj=0; jj<attrSubItem.Count; ++jj )
			{
				XmlAttribute subAttr = attrSubItem[jj];
				
				if (subAttr.Name == "id")				subItem.id = int.Parse( subAttr.InnerText );
				else if (subAttr.Name == "type")		subItem.type = subAttr.InnerText;
				else if (subAttr.Name == "count")		subItem.count = int.Parse(subAttr.InnerText);
				else if (subAttr.Name == "max")			subItem.max = int.Parse(subAttr.InnerText);
				else if (subAttr.Name == "percent")		subItem.percent = float.Parse(subAttr.InnerText, CultureInfo.InvariantCulture);
			}
	
			load_sub_item_xml( ref subItem, itemSubItem );
			_subItem.subItem.Add( subItem );
		}
	}
}
