/*
 * Fills a map entry in a chapter list with its localized name, trophy, mode icon and lit gate
 * stones from the map's star clear state, and opens the map from the lobby when pressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class MenuMapInfo : MonoBehaviour
{

	public TextMeshProUGUI m_name;
	public GameObject m_trophy;
	public RawImage m_modeIcon;
	public GameObject[] m_gateStones;

	private int m_mapID;
	private MenuMission m_menuMission;

	private void Start() {}
	
	public void init_map_info( int _mapID, MenuMission _menuMission )
	{
		m_mapID = _mapID;
		m_menuMission = _menuMission;

		string text_fmt = LocalTextLoader.instance().get_string( "ui_map_info_title" );
		m_name.text = string.Format( text_fmt, _mapID, LocalTextLoader.instance().get_string( "map_title_" + _mapID ) );
		
		int clearState = Globals.instance().get_clear_state_star( _mapID );

		// The trophy shows only at exactly 5. States 0-3 use the scroll icon, 4 the sword, 5 and 6
		// the skull; above 6 the previous texture stays.
		m_trophy.SetActive( clearState == 5 );
		if( clearState <= 3 )
		{
			m_modeIcon.texture = BundleManager.instance().load_resource< Texture >( "image", "Icon_ModeScroll", "/03_Icon/" );
		}
		else if( clearState == 4 )
		{
			m_modeIcon.texture = BundleManager.instance().load_resource< Texture >( "image", "Icon_ModeSword", "/03_Icon/" );
		}
		else if( clearState == 5 )
		{
			m_modeIcon.texture = BundleManager.instance().load_resource< Texture >( "image", "Icon_ModeSkull", "/03_Icon/" );
		}
		else if( clearState == 6 )
		{
			m_modeIcon.texture = BundleManager.instance().load_resource< Texture >( "image", "Icon_ModeSkull", "/03_Icon/" );
		}

		for( int i = 0; i < m_gateStones.Length; ++i )
		{
			m_gateStones[ i ].SetActive( i < clearState );
		}
	}

	public void on_btn_go_map()
	{
		// Maps beyond get_next_map_id are not opened.
		if( Globals.instance().get_next_map_id() >= m_mapID ) {
			SceneLobby.instance().on_show_map_selected( m_mapID );
		}
	}
}
