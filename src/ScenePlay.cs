using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The play scene's UI behind KgGameLogic.m_scenePlay: the gold, lives and wave labels, the build
/// menu of a site, a tower's upgrade ring, the spirit slots, the battle item bar, the battle's
/// popups (children of the PopupManager), the speed and the pause buttons.
/// </summary>
public class ScenePlay : MonoBehaviour
{
	public TextMeshProUGUI m_txtGold;
	public TextMeshProUGUI m_txtLife;
	public TextMeshProUGUI m_txtWave;
	public TextMeshProUGUI m_txtHonPoint;
	public Button m_btnCallWave;
	public Button m_btnCancelRally;

	public string[] m_buildIds;
	public Button[] m_btnBuild;
	public Text[] m_txtBuildPrice;
	public Button m_btnOpenSite;
	public Text m_txtOpenPrice;

	public HonSlot[] m_honSlots;
	public int[] m_itemIds;
	public Button[] m_btnItems;
	public Text[] m_txtItemCounts;

	Button m_selectedSite = null;
	bool m_isPausedByPopup = false;
	int m_escFrame = -1;

	/// <summary>
	/// The spirit slots and the item bar show unless the level disables them; slot i takes the
	/// spirit of the player's deck slot i, open while i is under the player's slot limit.
	/// </summary>
	public void init_ui()
	{
		_StageLevel level = KgGameLogic.instance().m_curLevelData;
		for (int i = 0; i < m_honSlots.Length; ++i)
		{
			m_honSlots[i].gameObject.SetActive(!level.disableHon);
			m_honSlots[i].init(Globals.instance().m_honSlotLimit, i);
		}
		m_txtHonPoint.gameObject.SetActive(!level.disableHon);
		for (int i = 0; i < m_btnItems.Length; ++i)
			m_btnItems[i].gameObject.SetActive(!level.disableItem);

		update_ui();
		refresh_item_ui();
	}

	public void update_ui()
	{
		KgGameLogic logic = KgGameLogic.instance();
		m_txtGold.text = logic.get_game_gold().ToString();
		m_txtLife.text = logic.m_curGameLife.ToString();
		m_txtWave.text = logic.m_idCurWave + "/" + logic.m_curLevelData.listWaves.Count;
		m_txtHonPoint.text = logic.m_honPoint.ToString();
		for (int i = 0; i < m_honSlots.Length; ++i)
			m_honSlots[i].update_cost(logic.m_honPoint);

		// After the wave call, the tutorial points to the first spirit the points can summon.
		if (TutorialProc.instance().getCurStep() == TutorialProc.STEP.PNT_CALL_WAVE && m_honSlots.Length > 0
			&& m_honSlots[0].gameObject.activeSelf && m_honSlots[0].m_button.interactable)
			TutorialProc.instance().point(m_honSlots[0].m_button.transform.position, TutorialProc.STEP.PNT_HON_SUMMON, false, false);
	}

	/// <summary>
	/// The count of each battle item the player holds.
	/// </summary>
	public void refresh_item_ui()
	{
		for (int i = 0; i < m_btnItems.Length; ++i)
		{
			ItemUserData item = DataManager.instance().get_item_user_data(m_itemIds[i], "InGame");
			m_txtItemCounts[i].text = (item != null ? (int)item.cnt : 0).ToString();
		}
	}

	/// <summary>
	/// A touch on a battle item: with some in stock the next touch on the map drops it there,
	/// with none the battle shop offers it.
	/// </summary>
	public void on_btn_item(int _id)
	{
		KgGameLogic logic = KgGameLogic.instance();
		if (KgGameLogic.s_isGameOver || logic.get_touch_mode() == KgGameLogic.E_WAIT_TOUCH.EWAIT_RESET_BARRACK_POS)
			return;

		ItemUserData item = DataManager.instance().get_item_user_data(_id, "InGame");
		if (item != null && item.cnt > 0)
		{
			logic.m_itemId = _id;
			logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_USE_ITEM);
			return;
		}

		show_popup("popupInGameShop", true, true, true, null).GetComponent<PopupInGameShop>().set_data(_id);
	}

	/// <summary>
	/// A spirit slot's button: summons its spirit when the spirit points cover its cost.
	/// </summary>
	public void on_btn_summon(int _slot)
	{
		HonSlot slot = m_honSlots[_slot];
		KgGameLogic logic = KgGameLogic.instance();
		if (logic.m_honPoint < slot.m_honCost || slot.m_summonCount >= 7)
			return;

		logic.m_honPoint -= slot.m_honCost;
		logic.summon_hon(slot.m_hon);
		slot.on_summon();
		if (TutorialProc.instance().getCurStep() == TutorialProc.STEP.PNT_HON_SUMMON)
		{
			TutorialProc.instance().hide();
			TutorialProc.instance().fin();
		}
		update_ui();
	}

	/// <summary>
	/// Shows the popup _name, a child of the PopupManager, and returns it. _single closes the others
	/// first; _blocker keeps the dark backdrop behind it; _pause freezes the battle until the popups
	/// are closed; a _parent puts the popup where that object is.
	/// </summary>
	public Transform show_popup(string _name, bool _pause, bool _blocker, bool _single, GameObject _parent)
	{
		PopupManager manager = PopupManager.instance();
		Transform popup = manager.transform.Find(_name);
		if (popup == null)
			return null;

		if (_single)
			manager.on_show_popup_single(_name);
		else
			manager.on_add_popup(_name);
		if (manager.m_blocker)
			manager.m_blocker.SetActive(_blocker);
		if (_parent != null)
			popup.position = _parent.transform.position;
		if (_pause && !KgGameLogic.is_game_paused())
		{
			KgGameLogic.instance().pause();
			m_isPausedByPopup = true;
		}
		return popup;
	}

	/// <summary>
	/// The last popup closed: the selection goes, and a battle the popups froze goes on. After a
	/// close by the back key (_esc) the same key press does not open the pause menu.
	/// </summary>
	public void hide_popup(bool _esc)
	{
		clear_selected();
		if (_esc)
			m_escFrame = Time.frameCount;
		if (m_isPausedByPopup)
		{
			m_isPausedByPopup = false;
			if (!KgGameLogic.s_isGameOver)
				KgGameLogic.instance().resume();
		}
	}

	/// <summary>
	/// Forgets the chosen site and calls off a touch the map was waiting for.
	/// </summary>
	public void clear_selected()
	{
		m_selectedSite = null;
		if (KgGameLogic.instance().get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
			KgGameLogic.instance().on_touch_cancel();
	}

	/// <summary>
	/// A touch on an empty build site opens its menu: the base towers the level allows, each
	/// greyed while the gold is short, or for a closed site the price to open it.
	/// </summary>
	public void on_btn_site(Button _site)
	{
		KgGameLogic logic = KgGameLogic.instance();
		if (logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
			return;

		show_popup("popupBuild", false, false, true, _site.gameObject);
		m_selectedSite = _site;

		int id = logic.get_site_id(_site);
		bool closed = logic.is_closed_site(id);
		string[] disabled = logic.m_curLevelData.disableTower;
		for (int i = 0; i < m_btnBuild.Length; ++i)
		{
			bool allowed = !closed && (disabled == null || System.Array.IndexOf(disabled, m_buildIds[i]) < 0);
			m_btnBuild[i].gameObject.SetActive(allowed);
			int price = logic.get_buy_price(m_buildIds[i]);
			m_txtBuildPrice[i].text = price.ToString();
			m_btnBuild[i].interactable = logic.get_game_gold() >= price;
		}

		m_btnOpenSite.gameObject.SetActive(closed);
		if (closed)
		{
			int price = logic.get_closed_site_price(id);
			m_txtOpenPrice.text = price.ToString();
			m_btnOpenSite.interactable = logic.get_game_gold() >= price;
		}
	}

	/// <summary>
	/// Builds the tower _id on the chosen site if the gold covers its price; a barracks' rally
	/// point starts on the nearest path.
	/// </summary>
	public void on_btn_build(string _id)
	{
		KgGameLogic logic = KgGameLogic.instance();
		Button site = m_selectedSite;
		int price = logic.get_buy_price(_id);
		if (site == null || logic.get_game_gold() < price)
			return;

		PopupManager.instance().on_close_one_popup();
		logic.update_gold(logic.get_game_gold() - price);
		Vector3 standBy = logic.get_nearest_path_pos(logic.local_position(site.transform.position));
		logic.build_tower(_id, site.transform.position, standBy, site, logic.get_site_id(site), null);
	}

	/// <summary>
	/// Buys the chosen closed site and shows its tower menu.
	/// </summary>
	public void on_btn_open_site()
	{
		Button site = m_selectedSite;
		if (site != null && KgGameLogic.instance().open_site(site))
			on_btn_site(site);
	}

	/// <summary>
	/// A touch on a tower opens its upgrade ring around it.
	/// </summary>
	public void on_btn_tower(Agent _tower)
	{
		if (KgGameLogic.instance().get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
			return;

		show_popup("popupTowerUpgrade", false, false, true, _tower.gameObject).GetComponent<PopupTowerUpgrade>().init(_tower);
	}

	/// <summary>
	/// Switches the battle between normal and double speed; the choice is kept for the next battle.
	/// </summary>
	public void on_btn_speed()
	{
		Globals.instance().gameSpeed = Globals.instance().gameSpeed == 2 ? 1 : 2;
		KgGameLogic.instance().set_game_speed(Globals.instance().gameSpeed);
	}

	public void on_btn_pause()
	{
		if (KgGameLogic.s_isGameOver)
			return;

		PopupManager.instance().on_close_all_popup();
		show_popup("popupPause", false, true, false, null);
	}

	/// <summary>
	/// The rally point's cancel button shows while the map waits for it. The back key closes the
	/// top popup, or opens the pause menu when none is up; once the battle is over, the win or
	/// lose popup's own buttons lead on.
	/// </summary>
	void Update()
	{
		m_btnCancelRally.gameObject.SetActive(KgGameLogic.instance().get_touch_mode() == KgGameLogic.E_WAIT_TOUCH.EWAIT_RESET_BARRACK_POS);
		if (!Input.GetKeyDown(KeyCode.Escape) || m_escFrame == Time.frameCount || KgGameLogic.s_isGameOver)
			return;

		if (PopupManager.instance().is_show_popup())
			PopupManager.instance().on_close_one_popup(true);
		else
			on_btn_pause();
	}
}
