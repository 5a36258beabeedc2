/*
 * Draws one map gate from its star clear state read from Globals: whether it is unlocked, which
 * frame and mode icon it shows, and how many gate stones are lit. Pressing it opens the lobby's
 * map select popup for this map.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class MenuMapGate : MonoBehaviour
{
	public Text m_textMapID;
	public Button m_btnBody;
	public GameObject m_portal;
	public RawImage m_rawBottom;
	public RawImage m_rawTop;
	public GameObject m_fireLeft;
	public GameObject m_fireRight;
	public RawImage m_rawMode;
	public RawImage m_rawHell;
	public GameObject[] m_gateStones;
	public GameObject m_trophy;
	public Animation m_aniGatestone;
	public RawImage m_select;
	
	private int m_mapID;
	private bool m_isLocked = true;
    
	private void Start() 
    {
    }
	
	public void init_map_gate( int _mapID )
	{
		m_mapID = _mapID;
		m_textMapID.text = m_mapID.ToString();
		
		int clearState = Globals.instance().get_clear_state_star( _mapID );
		
		m_portal.SetActive( false );
		m_isLocked = true;
		
		// Map 1 and below is always open; a later map opens once the previous map has at least one
		// star. An unlocked gate shows its portal until the clear state reaches 6.
		if( _mapID <= 1 || Globals.instance().get_clear_state_star( _mapID - 1 ) > 0 )
		{
			m_isLocked = false;
			m_portal.SetActive( clearState < 6 );
		}
		
		m_btnBody.interactable = !m_isLocked;
		
		// Reset to defaults first so a reused gate does not keep the trophy, fires or highlight
		// from an earlier state.
		m_rawMode.gameObject.SetActive( true );
		m_rawHell.gameObject.SetActive( false );
		m_fireLeft.SetActive( false );
		m_fireRight.SetActive( false );
		m_trophy.SetActive( false );
		m_select.gameObject.SetActive( false );
		
		// State 0: a locked gate shows the lock icon, an unlocked one hides the mode icon and
		// shows the highlight. States 1-2, 3, 4 and 5 each get their own frame and icon, and 6 or
		// more shows the trophy and fires.
		if( clearState == 0 )
		{		
			m_rawBottom.texture = BundleManager.instance().load_resource< Texture >( "image", "UI_MapGate_Bottom_4", "/04_UI/" );
			m_rawTop.texture = BundleManager.instance().load_resource< Texture >( "image", "UI_MapGate_Top_4", "/04_UI/" );
			if( m_isLocked )
			{
				m_rawMode.texture = BundleManager.instance().load_resource< Texture >( "image", "Icon_Lock_Alpha", "/03_Icon/" );
			}
			else
			{
				m_rawMode.gameObject.SetActive( false );
				m_select.gameObject.SetActive( true );
			}
		}
		else if( clearState < 3 )
		{
			m_rawBottom.texture = BundleManager.instance().load_resource< Texture >( "image", "UI_MapGate_Bottom_3", "/04_UI/" );
			m_rawTop.texture = BundleManager.instance().load_resource< Texture >( "image", "UI_MapGate_Top_3", "/04_UI/" );
			m_rawMode.texture = BundleManager.instance().load_resource< Texture >( "image", "Icon_ModeScroll", "/03_Icon/" );
		}
		else if( clearState < 4 )
		{
			m_rawBottom.texture = BundleManager.instance().load_resource< Texture >( "image", "UI_MapGate_Bottom_2", "/04_UI/" );
			m_rawTop.texture = BundleManager.instance().load_resource< Texture >( "image", "UI_MapGate_Top_2", "/04_UI/" );
			m_rawMode.texture = BundleManager.instance().load_resource< Texture >( "image", "Icon_ModeSword", "/03_Icon/" );
		}
		else if( clearState < 5 )
		{
			m_rawBottom.texture = BundleManager.instance().load_resource< Texture >( "image", "UI_MapGate_Bottom_1", "/04_UI/" );
			m_rawTop.texture = BundleManager.instance().load_resource< Texture >( "image", "UI_MapGate_Top_1", "/04_UI/" );
			m_rawMode.texture = BundleManager.instance().load_resource< Texture >( "image", "Icon_ModeSkull", "/03_Icon/" );
			m_rawMode.gameObject.SetActive( true );
		}
		else if( clearState < 6 )
		{
			m_rawBottom.texture = BundleManager.instance().load_resource< Texture >( "image", "UI_MapGate_Bottom_1", "/04_UI/" );
			m_rawTop.texture = BundleManager.instance().load_resource< Texture >( "image", "UI_MapGate_Top_1", "/04_UI/" );
			m_rawMode.gameObject.SetActive( false );
			m_rawHell.gameObject.SetActive( true );
		}
		else
		{
			m_rawBottom.texture = BundleManager.instance().load_resource< Texture >( "image", "UI_MapGate_Bottom_1", "/04_UI/" );
			m_rawTop.texture = BundleManager.instance().load_resource< Texture >( "image", "UI_MapGate_Top_1", "/04_UI/" );
			m_rawMode.gameObject.SetActive( false );
			m_trophy.SetActive( true );
			m_fireLeft.SetActive( true );
			m_fireRight.SetActive( true );
		}

		// The stone animation object is active only for states 1 to 5; at 0 and at 6 or more it is
		// hidden.
		m_aniGatestone.gameObject.SetActive( clearState > 0 && clearState < 6 );
		m_aniGatestone.Play();
		for( int i = 0; i < m_gateStones.Length; ++i )
		{
			// One stone per cleared star: a state of 3 lights stones 0, 1 and 2.
			m_gateStones[ i ].SetActive( i < clearState );
		}
	}
	
	public void on_btn_show_map_select()
	{
		// The popup is set to this map before PopupManager adds it.
		SceneLobby.instance().m_popupMapSelect.on_btn_show( m_mapID, false );
		PopupManager.instance().on_add_popup( SceneLobby.instance().m_popupMapSelect.gameObject );
	}
}
