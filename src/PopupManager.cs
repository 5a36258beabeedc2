/*
 * Finds popup objects by name under this object and keeps the open ones on a stack whose top is
 * curPopup. Popups are opened by name, by object or from UI toggles, and closed one at a time or
 * all at once. While the stack is non-empty a shared blocker stays on. Closing a popup that shows
 * a child closes only the child and keeps the popup on the stack. Whenever the stack ends up
 * empty, the blocker is turned off, the current toggle is released, and the play scene or the
 * lobby tutorial is notified.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PopupManager : MonoBehaviour 
{
	static PopupManager s_instance = null;
	public GameObject m_blocker = null;
	/// <summary>
	/// Filled once in Start, so name lookups made before Start find nothing.
	/// </summary>
	Dictionary<string, GameObject> m_dicPopup = new Dictionary<string, GameObject>();
	public Toggle m_defalut;
	public Transform m_other;
	/// <summary>
	/// The toggle whose popup was opened last. It is used to ignore repeated clicks and is switched
	/// off when the stack empties.
	/// </summary>
	Toggle m_curToggle = null;
	/// <summary>
	/// Pushes are not checked for duplicates, so adding an already open popup stacks it again and
	/// it must be popped twice.
	/// </summary>
	Stack<GameObject> m_stackPopup = new Stack<GameObject>();

	public static PopupManager instance() {
		return s_instance;
	}
	
	void Awake() 
	{
		s_instance = this;
	}

	void Start () 
	{
		int count = transform.childCount;
		for( int i=0; i<count; ++i ) 
		{
			Transform t = transform.GetChild(i);
			// Any name containing "popup" (case-sensitive) is registered. A child whose name does
			// not match is searched one level deeper, while children of matching objects are not
			// searched. When names repeat, the last object found wins.
			if( t.name.IndexOf("popup", 0) >= 0 ) 
			{
				m_dicPopup[t.name] = t.gameObject;
			} 
			else 
			{
				for (int j=0; j<t.transform.childCount; ++j) 
				{
					Transform c = t.transform.GetChild(j);
					if( c.name.IndexOf("popup", 0) >= 0 ) 
					{
						m_dicPopup[c.name] = c.gameObject;
					}
				}
			}
		}

		// Direct children of m_other are added without the deeper search and can replace
		// same-named entries found above.
		if( m_other ) {
			count = m_other.childCount;
			for( int i=0; i<count; ++i ) 
			{
				Transform t = m_other.GetChild(i);
				if( t.name.IndexOf("popup", 0) >= 0 ) 
				{
					m_dicPopup[t.name] = t.gameObject;
				}
			}
		}
	}

	public GameObject curPopup {
		get {
			if (m_stackPopup.Count > 0) {
				return m_stackPopup.Peek();
			} else {
				return null;
			}
		}
	}

	// UI toggle event 함수
	public void on_popnadd_popup( string _name )
	{
		// close_one_popup may close only the top popup's child and leave the popup on the stack,
		// in which case the new popup is stacked above it.
		close_one_popup ();
		on_add_popup (_name);
	}

	// UI toggle event 함수
	public void on_add_popup( string _name )
	{
		// An unknown name pushes nothing, but the tutorial check at the end still runs.
		if (m_dicPopup.ContainsKey (_name)) 
		{
			GameObject go = m_dicPopup[_name];
			m_stackPopup.Push(go);
			go.SetActive(true);

			Transform blackBG = go.transform.Find("Black_BG");
			Transform uiRoot = go.transform.Find("Root");

			// The first popup on the stack relies on the blocker, so its own Black_BG is hidden.
			// Its Root is moved to a fixed offset unless it is popupOption, and it shows
			// Btn_Close0 instead of Btn_Close.
			if (1 == m_stackPopup.Count)
			{
				if (m_blocker) {
					m_blocker.SetActive(true);
				}
				if( blackBG ) {
					blackBG.gameObject.SetActive(false);
				}
				if( uiRoot ) {
					if( _name != "popupOption" )
					{
						uiRoot.localPosition = new Vector3(-58.0f, -52.0f);

						Transform ribbon = uiRoot.transform.Find("Raw_Root" + "/" + "Img_Ribbon");
						if( ribbon ) {
							ribbon.localPosition = new Vector3(-273.0f, 291.0f);
						}
					}
					Transform closeBtn = uiRoot.transform.Find("Raw_Root" + "/" + "Btn_Close");
					if( closeBtn ) {
						closeBtn.gameObject.SetActive(false);
					}

					Transform closeBtn0 = uiRoot.transform.Find("Raw_Root" + "/" + "Btn_Close0");
					if( closeBtn0 ) {
						closeBtn0.gameObject.SetActive(true);
					}
				}

			}
			else
			{
				// A popup stacked over another shows its own dark background and Btn_Close. Its
				// Root and ribbon keep whatever position they last had, and popups left below keep
				// the layout set when they were added.
				if( blackBG ) {
					blackBG.gameObject.SetActive(true);
				}
				if( uiRoot ) {
					Transform closeBtn = uiRoot.transform.Find("Raw_Root" + "/" + "Btn_Close");
					if( closeBtn ) {
						closeBtn.gameObject.SetActive(true);
					}
					Transform closeBtn0 = uiRoot.transform.Find("Raw_Root" + "/" + "Btn_Close0");
					if( closeBtn0 ) {
						closeBtn0.gameObject.SetActive(false);
					}
				}
			}
		}

		// Opening a popup hides the tutorial pointer while it is at the PNT_INFINITY step.
		if (TutorialProc.instance () && TutorialProc.instance ().getCurTuto () == TutorialProc.TUTO.PNT_INFINITY) {
			TutorialProc.instance().hide();
		}
	}

	public void on_add_popup( GameObject _popup )
	{
		// Adds an object that need not be in the map, with no blocker or layout changes. A null
		// popup returns before the tutorial check.
		if (null == _popup)
			return;

		m_stackPopup.Push(_popup);
		_popup.SetActive(true);

		if (TutorialProc.instance () && TutorialProc.instance ().getCurTuto () == TutorialProc.TUTO.PNT_INFINITY) {
			TutorialProc.instance().hide();
		}
	}

	public void on_show_popup( Toggle _toggle ) {
		// Toggle change events arrive for both on and off, so re-selecting the current toggle or
		// switching one off does nothing. The toggle's own name is the popup key.
		if (m_curToggle == _toggle)
			return;

		if (false == _toggle.isOn)
			return;

		on_popnadd_popup (_toggle.name);
		m_curToggle = _toggle;
	}

	public void on_show_popup_close_all( Toggle _toggle ) {

		if (m_curToggle == _toggle)
			return;
		
		if (false == _toggle.isOn)
			return;

		// 모든 창을 끄고
		on_close_all_popup ();

		// 한창만 켠다
		on_popnadd_popup (_toggle.name);

		m_curToggle = _toggle;
	}

	public void on_close_all_popup() {
		// Hides each popped object directly. PopupBase children are not closed and keep their
		// m_curChild.
		while (m_stackPopup.Count > 0) 
		{
            var go = m_stackPopup.Pop();

            // PopupOkCancel's current popup is hidden through its on_hide_popup when it is among
            // the popped objects.
            if (PopupOkCancel.instance () && (go == PopupOkCancel.instance ().curPopup())) {
                PopupOkCancel.instance ().on_hide_popup ();
            }

            if (go) 
			{
                go.SetActive(false);
			}
		}

		if (m_blocker) {
			m_blocker.SetActive(false);
		}

		if (m_curToggle) {
			// m_curToggle still holds this toggle while isOn is cleared, so an on_show_popup
			// raised by that change for the same toggle returns early.
			m_curToggle.isOn = false;
			m_curToggle = null;
		}

		// In the play scene only the scene is told. In the lobby, the first tutorial flag found at
		// 1 is moved to 2, saved and its pointer shown, so each call advances at most one
		// tutorial.
		if (KgGameLogic.instance ()) {
			KgGameLogic.instance().m_scenePlay.hide_popup( false );
		} 
		else if (SceneLobby.instance ()) 
		{
			if (PlayerPrefs.GetInt ("tuto_get_hero") == 1) {
				PlayerPrefs.SetInt ("tuto_get_hero", 2);
				PlayerPrefs.Save ();
				TutorialProc.instance ().point2 (SceneLobby.instance().m_menuHeroRoom.position, TutorialProc.TUTO.PNT_GET_HERO, false, false);
			} 
			else if (PlayerPrefs.GetInt ("tuto_get_mercenary") == 1) {
				PlayerPrefs.SetInt ("tuto_get_mercenary", 2);
				PlayerPrefs.Save ();
				TutorialProc.instance ().point2 (SceneLobby.instance().m_menuHeroRoom.position, TutorialProc.TUTO.PNT_GET_MERCENARY, false, false);
			} 
			else if (PlayerPrefs.GetInt ("tuto_get_item") == 1) {
				PlayerPrefs.SetInt ("tuto_get_item", 2);
				PlayerPrefs.Save ();
				TutorialProc.instance ().point2 (SceneLobby.instance().m_menuShop.position, TutorialProc.TUTO.PNT_GET_ITEM, false, false);
			} 

			else if (PlayerPrefs.GetInt ("tuto_get_hon") == 1) {
				PlayerPrefs.SetInt ("tuto_get_hon", 2);
				PlayerPrefs.Save ();
				TutorialProc.instance ().point2 (SceneLobby.instance().m_menuHeroRoom.position, TutorialProc.TUTO.PNT_GET_HON, false, false);
			}

		}
	}

	/// <summary>
	/// _esc only matters when the stack ends up empty, where it is passed on to hide_popup.
	/// </summary>
	public void on_close_one_popup(bool _esc = false) {
		if (m_stackPopup.Count > 0) 
		{
			GameObject go = m_stackPopup.Pop();
			if (go) 
			{
				if (PopupOkCancel.instance ()) {
					if (go == PopupOkCancel.instance ().curPopup ()) {
						PopupOkCancel.instance ().on_hide_popup ();
					}
				}

				PopupBase pb = go.GetComponent<PopupBase>(); // 각각 거의 다 다른 PopupBase를 상속 받는다
				if( pb ) {
					if( pb.m_curChild ) {
						// A popup with a visible child is popped, its child is closed, and the
						// popup is pushed back, so the stack keeps the same top and count.
						if( pb.m_curChild.activeSelf ) {
							// 일단 child부터 닫는다
							pb.on_close_child();
							// 다시 넣는다
							m_stackPopup.Push(go);
						} else {
							// A child that is already hidden is forgotten, and the popup closes.
							pb.m_curChild = null;
							go.SetActive(false);
						}
					} else {
						go.SetActive(false);
					}
				} else {
					go.SetActive(false);
				}
			}
		}

		// This also runs when the stack was already empty before the call, which repeats the
		// teardown and the tutorial checks.
		if (0 == m_stackPopup.Count) 
		{
			if (m_blocker) {
				m_blocker.SetActive(false);
			}

			if (m_curToggle) {
				m_curToggle.isOn = false;
				m_curToggle = null;
			}

			if (KgGameLogic.instance ()) {
				KgGameLogic.instance().m_scenePlay.hide_popup( _esc );
			} else if (SceneLobby.instance ()) 
			{
				if (PlayerPrefs.GetInt ("tuto_get_hero") == 1) {
					PlayerPrefs.SetInt ("tuto_get_hero", 2);
					PlayerPrefs.Save ();
					TutorialProc.instance ().point2 (SceneLobby.instance().m_menuHeroRoom.position, TutorialProc.TUTO.PNT_GET_HERO, false, false);
				} 
				else if (PlayerPrefs.GetInt ("tuto_get_mercenary") == 1) {
					PlayerPrefs.SetInt ("tuto_get_mercenary", 2);
					PlayerPrefs.Save ();
					TutorialProc.instance ().point2 (SceneLobby.instance().m_menuHeroRoom.position, TutorialProc.TUTO.PNT_GET_MERCENARY, false, false);
				} 
				else if (PlayerPrefs.GetInt ("tuto_get_item") == 1) {
					PlayerPrefs.SetInt ("tuto_get_item", 2);
					PlayerPrefs.Save ();
					TutorialProc.instance ().point2 (SceneLobby.instance().m_menuShop.position, TutorialProc.TUTO.PNT_GET_ITEM, false, false);
				} 
			}
		}
	}

    // on_close_one_popup 과 기능은 똑같은데 값을 return 값을 반환한다
    public GameObject close_one_popup()
    {
        GameObject go = null;
        if (m_stackPopup.Count > 0)
        {
            go = m_stackPopup.Pop();
            if (go)
            {
                if (PopupOkCancel.instance())
                {
                    if (go == PopupOkCancel.instance().curPopup())
                    {
                        PopupOkCancel.instance().on_hide_popup();
                    }
                }

                PopupBase pb = go.GetComponent<PopupBase>(); // 각각 거의 다 다른 PopupBase를 상속 받는다
                if (pb)
                {
                    if(pb.m_curChild)
                    {
                        if(pb.m_curChild.activeSelf)
                        {
                            // 일단 child부터 닫는다
                            pb.on_close_child();
                            // 다시 넣는다
                            m_stackPopup.Push(go);
                            // Only the child closed, so nothing is reported as hidden and the
                            // popup stays on top.
                            go = null;
                        }
                        else
                        {
                            pb.m_curChild = null;
                            go.SetActive(false);
                        }
                    }
                    else
                    {
                        go.SetActive(false);
                    }
                }
                else
                {
                    go.SetActive(false);
                }
            }
        }
        if (0 == m_stackPopup.Count)
        {
            if (m_blocker)
            {
                m_blocker.SetActive(false);
            }

            if (m_curToggle)
            {
                m_curToggle.isOn = false;
                m_curToggle = null;
            }

            if (KgGameLogic.instance())
            {
                KgGameLogic.instance().m_scenePlay.hide_popup(false);
            }
            else if (SceneLobby.instance())
            {
                if (PlayerPrefs.GetInt("tuto_get_hero") == 1)
                {
                    PlayerPrefs.SetInt("tuto_get_hero", 2);
                    PlayerPrefs.Save();
                    TutorialProc.instance().point2(SceneLobby.instance().m_menuHeroRoom.position, TutorialProc.TUTO.PNT_GET_HERO, false, false);
                }
                else if (PlayerPrefs.GetInt("tuto_get_mercenary") == 1)
                {
                    PlayerPrefs.SetInt("tuto_get_mercenary", 2);
                    PlayerPrefs.Save();
                    TutorialProc.instance().point2(SceneLobby.instance().m_menuHeroRoom.position, TutorialProc.TUTO.PNT_GET_MERCENARY, false, false);
                }
                else if (PlayerPrefs.GetInt("tuto_get_item") == 1)
                {
                    PlayerPrefs.SetInt("tuto_get_item", 2);
                    PlayerPrefs.Save();
                    TutorialProc.instance().point2(SceneLobby.instance().m_menuShop.position, TutorialProc.TUTO.PNT_GET_ITEM, false, false);
                }
            }
        }
        // Either the popup that was hidden or null, for example when the stack was empty.
        return go;
    }

	public void on_show_popup_single( string _name ) {
		// The whole stack is cleared first, including its empty-stack teardown, before one popup
		// is shown.
		on_close_all_popup ();

		if (m_dicPopup.ContainsKey (_name)) 
		{
			GameObject go = m_dicPopup[_name];
			m_stackPopup.Push(go);
			go.SetActive(true);

			Transform blackBG = go.transform.Find("Black_BG");
			if( blackBG ) {
				blackBG.gameObject.SetActive(true);
			}

			Transform uiRoot = go.transform.Find("Root");
			if( uiRoot ) {
				// A lone popup uses its own Black_BG and a Root at (0, -32) with ribbon x set to
				// 0, while the blocker is still turned on. Unlike on_add_popup, it sets no toggle
				// and leaves the tutorial pointer alone.
				uiRoot.localPosition = new Vector3(0.0f, -32.0f);

				Transform ribbon = uiRoot.transform.Find("Raw_Root" + "/" + "Img_Ribbon");
				if( ribbon ) {
					ribbon.localPosition = new Vector3(0.0f, 291.0f);
				}

				Transform closeBtn = uiRoot.transform.Find("Raw_Root" + "/" + "Btn_Close");
				if( closeBtn ) {
					closeBtn.gameObject.SetActive(true);
				}

				Transform closeBtn0 = uiRoot.transform.Find("Raw_Root" + "/" + "Btn_Close0");
				if( closeBtn0 ) {
					closeBtn0.gameObject.SetActive(false);
				}
			}

			if( m_blocker ) {
				m_blocker.SetActive(true);
			}
		}
	}

	public bool is_show_popup() {
		return (m_stackPopup.Count > 0);
	}
}
