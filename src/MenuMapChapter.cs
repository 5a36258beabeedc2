/*
 * Fills a chapter panel with its localized title and description, then points each map slot at
 * consecutive map ids.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class MenuMapChapter : MonoBehaviour
{
	
	public TextMeshProUGUI m_title;
	public Text m_desc;
	public MenuMapInfo[] m_maps;

	private int m_id;
    
	private void Start() 
    {
    }
	
	public void init_map_group( int _groupID, MenuMission _menuMission )
	{
		m_id = _groupID;
		m_title.text = string.Format( LocalTextLoader.instance().get_string( "ui_mission_title" ), m_id );
		m_desc.text = LocalTextLoader.instance().get_string( "map_chapter_" + m_id );
		
		// With 5 maps per chapter, group 3 starts at map 11 and its slots get 11, 12 and so on.
		int mapStartID = (_groupID - 1) * _menuMission.MAX_MAP_COUNT_IN_CHAPTER + 1;
		for( int i = 0; i < m_maps.Length; ++i )
		{
			m_maps[ i ].init_map_info( mapStartID + i, _menuMission );
		}
	}
}
