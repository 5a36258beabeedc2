/*
 * Reads tower definitions from the encrypted towerData resource into m_towers when the component
 * wakes, and looks them up by id. instance() lazily builds the singleton on a new GameObject, so
 * its first call triggers the load; after a destroy it returns null. Each tower element's
 * attributes fill a _TowerData, then KgUnit reads unit stats and skills from the same node.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

public class TowerInfoLoader : StaticObject 
{
	private static TowerInfoLoader	s_instance;

	public int			NUM_SKILL = 2;

	[HideInInspector]
	public List<_TowerData>		m_towers = new List<_TowerData>();

	public static TowerInfoLoader instance()
	{
		if( s_appIsQuitting )
		{
			return null;
		}	
		
		if((null == s_instance))
		{			
			GameObject inst = new GameObject();
			inst.name = "TowerInfoLoader";
			
			s_instance = inst.AddComponent (typeof(TowerInfoLoader)) as TowerInfoLoader;
		}
		return s_instance;
	}
	
	void Awake()
	{
		_Awake();
		load();
	}
	
	void OnDestroy()
	{
		s_appIsQuitting = true;
	}

	static private bool	s_appIsQuitting = false;
	
	// Xml 로딩
	public void load()
	{
		// Cleared first, so a repeated load replaces the list rather than appending to it.
		m_towers.Clear();
		
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(Helper.getTextFromEncryptedResource( "common/Data/towerData", "towerData" ) );
		
		XmlNodeList		myTowers = xmlDoc.GetElementsByTagName("tower");

		for (int i = 0; i < myTowers.Count; ++i)
		{
			_TowerData			info = new _TowerData();
			info.strIcon = string.Empty;
			XmlNode p = myTowers[i];			
			XmlAttributeCollection attr = p.Attributes;
			
			for( int ii=0; ii<attr.Count; ++ii )
			{
				XmlAttribute item = attr[ii];
				if( item.Name == "id" )
				{
					info.id	= item.InnerText;
				}
				else if ( item.Name == "blt_gap" )
				{
					info.fBltGapTime = float.Parse( item.InnerText, CultureInfo.InvariantCulture );
				}
				else if ( item.Name == "buy_price" )
				{
					info.nBuyGold = int.Parse( item.InnerText );
				}
				else if ( item.Name == "sell_price" )
				{
					info.nSellGold = int.Parse( item.InnerText );
				}
				else if ( item.Name == "grade" )
				{
					info.nGrade = int.Parse( item.InnerText );
				}
				else if ( item.Name == "tier" )
				{
					info.nTier = int.Parse( item.InnerText );
				}		
				else if ( item.Name == "next" )
				{
					// next holds the colon-separated ids of follow-up towers.
					string[]	nextTower = item.InnerText.Split( new char[] { ':' } );
					
					info.strNextTower = new string[ nextTower.Length ] ;
					for( int k=0; k<nextTower.Length; ++k )
					{
						info.strNextTower[k] = nextTower[k];
					}
				}
				else if( item.Name == "icon" )
				{
					info.strIcon = item.InnerText;
				}
			}
			
			KgUnit.load_unit_info_xml( ref info.info, ref info.stat, p, false );
			KgUnit.load_skill_xml( ref info.info, p );
			
			m_towers.Add( info );
		}
	}
	
	/// <summary>
	/// Linear search by exact id. When nothing matches, it returns a new entry whose id is empty,
	/// which callers can test for instead of null.
	/// </summary>
	public _TowerData get_data( string strId )
	{
		for( int i=0; i<m_towers.Count; ++i )
		{
			if( m_towers[i].id.Equals( strId ) )
				return m_towers[i];
				
		}
		
		return new _TowerData(){ id = string.Empty };
	}
}
