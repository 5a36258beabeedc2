using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// The lobby scene's controller: it hands the currency labels to Globals, runs the start-up checks
/// (terms on the first run, EU consent, the notice), owns the free chest and free bomb timers and the
/// daily silver chest count, and opens the map select.
/// </summary>
public class SceneLobby : MonoBehaviour
{
	static SceneLobby s_instance = null;

	public TextMeshProUGUI m_txtGem;
	public TextMeshProUGUI m_txtGold;
	public TextMeshProUGUI m_txtStar;
	public Text m_txtTrophy;

	public Transform m_menuHeroRoom;
	public Transform m_menuQuest;
	public Transform m_menuShop;
	public GameObject m_menuCoupon;

	public MenuMapGate[] m_mapGates;
	public MenuMission m_menuMission;
	public PopupMapSelect m_popupMapSelect;
	public PopupShop m_popupShop;
	public PopupUpdateApp m_popupUpdateApp;
	public PopupAcceptTerms m_popupAcceptTerms;

	/// <summary>
	/// Seconds between two free bombs.
	/// </summary>
	public float m_freeBombPeriod = 3600f;
	/// <summary>
	/// Spirit slots open in the battle deck.
	/// </summary>
	public int m_honSlotLimit = 0;

	[HideInInspector] public EventPeriodTime m_freeChestTime;
	[HideInInspector] public EventPeriodTime m_freeBombTime;
	[HideInInspector] public int m_silverChestCount = 0;

	int m_freeChestPeriod = 0;
	bool m_freeChestReady = false;

	public static SceneLobby instance()
	{
		return s_instance;
	}

	void Awake()
	{
		s_instance = this;

		Globals.instance().m_txtCurGem = m_txtGem;
		Globals.instance().m_txtCurGold = m_txtGold;
		Globals.instance().m_txtCurStar = m_txtStar;
		Globals.instance().m_txtCurTrophy = m_txtTrophy;
		// The lobby's map has a gate for every stage.
		Globals.instance().m_stageMax = m_mapGates.Length;
		Globals.instance().m_honSlotLimit = m_honSlotLimit;

		// The ad and purchase plug-ins answer through this object, so it must exist before they are
		// used.
		GoogleAdMob.instance();

		m_freeChestTime = gameObject.AddComponent<EventPeriodTime>();
		m_freeBombTime = gameObject.AddComponent<EventPeriodTime>();
	}

	void Start()
	{
		init_free_chest_time();
		m_freeBombTime.init(m_freeBombPeriod, "FreeBombTime");

		Globals.instance().m_isBattle = false;
		Globals.instance().set_last_map_id();

		update_ui(true);
		StartCoroutine(co_start());
	}

	/// <summary>
	/// First run: the terms must be accepted before anything else; then the EU consent check and
	/// the notice.
	/// </summary>
	IEnumerator co_start()
	{
		// The popups are known to PopupManager once every Start of the scene has run.
		yield return null;

		if (Globals.instance().firstRun && m_popupAcceptTerms)
		{
			PopupManager.instance().on_add_popup(m_popupAcceptTerms.gameObject);
			while (!m_popupAcceptTerms.accepted)
			{
				yield return null;
			}
			Globals.instance().firstRun = false;
			PopupManager.instance().on_close_one_popup();
		}

		if (PlayerPrefs.GetInt("eu_gdpr", 0) == 0 && PopupGDPR1.instance())
		{
			PopupGDPR1.instance().on_check_eu_gdpr();
			while (PopupGDPR1.instance().isShow)
			{
				yield return null;
			}
		}

		if (m_popupUpdateApp)
		{
			m_popupUpdateApp.check_update(null);
		}
	}

	void Update()
	{
		// The back key closes the top popup, or asks to quit when none is open. The terms popup takes
		// the key itself; a chest is left only through its own close button, while that shows.
		if (Input.GetKeyDown(KeyCode.Escape) && !m_popupAcceptTerms.gameObject.activeSelf)
		{
			PopupOpenChest chest = PopupManager.instance().curPopup ? PopupManager.instance().curPopup.GetComponent<PopupOpenChest>() : null;
			if (chest)
			{
				if (chest.m_btnClose.activeSelf)
					chest.on_btn_close();
			}
			else if (PopupManager.instance().is_show_popup())
			{
				PopupManager.instance().on_close_one_popup(true);
			}
			else
			{
				PopupManager.instance().on_add_popup("popupQuit");
			}
		}

		// A free chest coming ready is news for the shop's chest tab.
		bool chestReady = m_freeChestTime.get_left_time() <= 0f;
		if (chestReady && !m_freeChestReady)
		{
			Globals.instance().on_add_shop_chest();
		}
		m_freeChestReady = chestReady;

		// The free bomb waits for its own timer; the shop only locks the button while it runs.
		if (m_popupShop && !PopupShop.m_isOpenFreeBomb)
		{
			bool ready = m_freeBombTime.get_left_time() <= 0f;
			m_popupShop.m_btnFreeBomb.interactable = ready;
			m_popupShop.m_freeBombCover.SetActive(!ready);
			m_popupShop.m_freeBombTimeBG.SetActive(!ready);
		}
	}

	void OnDestroy()
	{
		if (s_instance == this) s_instance = null;
	}

	/// <summary>
	/// Counts the free chest's period, from the time saved when it was last opened.
	/// </summary>
	void init_free_chest_time()
	{
		m_freeChestPeriod = Globals.instance().m_timeFreeChest;
		m_freeChestTime.init(m_freeChestPeriod, "FreeChestTime", m_popupShop.m_txtFreeChestTime, LocalTextLoader.instance().get_string("ui_get_free"));
	}

	/// <summary>
	/// Opens the free chest; its rewards are multiplied by the free chest rate of the notice.
	/// </summary>
	public void on_btn_free_chest()
	{
		PopupManager.instance().on_add_popup("popupOpenChest");
		PopupOpenChest open = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
		if (open)
		{
			open.on_start(0, (List<ItemUserData> _rewards) =>
			{
				DataManager.instance().m_userData.add_item(_rewards, Globals.instance().m_freeChestRate);
				DataManager.instance().save_etc();
			});
		}
	}

	/// <summary>
	/// A map picked in the mission list opens the same map select as its gate.
	/// </summary>
	public void on_show_map_selected(int _mapID)
	{
		m_popupMapSelect.on_btn_show(_mapID, true);
		PopupManager.instance().on_add_popup(m_popupMapSelect.gameObject);
	}

	/// <summary>
	/// Refreshes the menus and badges; _all also rewrites the currency labels and the map, as after
	/// a reload of the player's data.
	/// </summary>
	public void update_ui(bool _all)
	{
		if (m_menuCoupon)
		{
			m_menuCoupon.SetActive(Globals.instance().m_showCouponMenu);
		}

		// A new free chest period from the notice restarts the countdown from the saved time.
		if (m_freeChestPeriod != Globals.instance().m_timeFreeChest)
		{
			init_free_chest_time();
		}

		Globals.instance().show_new_shop();

		if (_all)
		{
			Globals.instance().Set_curGems(Globals.instance().curGems);
			Globals.instance().Set_curGold(Globals.instance().curGold);
			Globals.instance().Set_curStar(Globals.instance().curStar);
			Globals.instance().Set_curTrophy(Globals.instance().curTrophy);

			for (int i = 0; i < m_mapGates.Length; i++)
			{
				m_mapGates[i].init_map_gate(i + 1);
			}
			if (m_menuMission)
			{
				m_menuMission.init_mission();
			}
		}
	}
}
