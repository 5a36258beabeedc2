/*
 * Runs the popup for a placed tower: it shows tier-upgrade, infinity-upgrade, skill and sell
 * buttons with their prices, and it charges game gold when a choice is confirmed. init stores the
 * Agent and calls refresh_ui. refresh_ui reads the tower's data by key from TowerInfoLoader, takes
 * discounts from KgGameLogic's upgrade buffs, and greys out or enables each button. Action buttons
 * share a two-tap pattern kept in m_selectedButton: the first tap marks the button through its
 * "rawCheck" child and shows a tip, and a second tap on the same button commits the action.
 * Committing actions close the popup through on_btn_close, which hands off to PopupManager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using Spine.Unity;
using I2.Loc;
using System.Globalization;

public class PopupTowerUpgrade : PopupBase {
	/// <summary>
	/// Slot positions for the tier-upgrade buttons: m_pos[0] holds the single upgrade button, and
	/// m_pos[1] and m_pos[2] hold the two buttons of a branching upgrade.
	/// </summary>
	public Transform[] m_pos;
	public Button[] m_btnUpgrade;
	public RawImage[] m_rawIcon;
	public RawImage[] m_rawLocked;
	public Text[] m_txtUpgradePrice;
	public Button[] m_btnSkill;
	public RawImage[] m_rawSkillIcon;
	public Text[] m_txtSkillPrice;
	public Text[] m_txtSkillUpgradeLevel;
	/// <summary>
	/// Shown only when the selected tower is a barrack.
	/// </summary>
	public GameObject m_changePatrolPos;

	/// <summary>
	/// Range indicator. on_btn_upgrade reparents it under the selected tower's m_back to preview
	/// range, and OnDisable moves it back under m_root.
	/// </summary>
	public GameObject m_towerRange;
	public Transform m_root;

	public Button m_btnSell;
	public Text m_txtSellPrice;

	public Button m_btnUpgradeInfinity;
	public RawImage m_rawIconInfinity;
	public Text m_txtUpgradePriceInfinity;




	/// <summary>
	/// Set by init and cleared by on_btn_close. Handlers that run after on_btn_close must copy it
	/// first.
	/// </summary>
	private Agent m_selectedTower;
	/// <summary>
	/// Refund computed by refresh_ui and paid out by on_btn_sell. ObscuredInt keeps the value
	/// masked in memory.
	/// </summary>
	private ObscuredInt m_sellMoney;
	/// <summary>
	/// Button tapped once and waiting for a confirming second tap, or null when no button is
	/// pending.
	/// </summary>
	private GameObject m_selectedButton;


	/// <summary>
	/// Escape behaves like the close button.
	/// </summary>
	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			on_btn_close();
		}
	}

    private void OnDisable()
    {
		// Undoes the reparenting done by on_btn_upgrade so the indicator is no longer under the
		// tower.
		m_towerRange.transform.SetParent(m_root, false);

		// Clears a pending first tap so the next opening starts with no button marked.
		if (m_selectedButton) {
			m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);
			m_selectedButton = null;
		}
	}

    /// <summary>
    /// Must run before refresh_ui or any button handler, because they all dereference
    /// m_selectedTower.
    /// </summary>
    public void init(Agent _tower) {
		m_selectedTower = _tower;
		m_selectedButton = null;

        refresh_ui();
	}

    public void refresh_ui() {
		// Hides or shows the barrack patrol button, tints the range indicator green and hides it
		// until a preview.
		m_changePatrolPos.SetActive(KgUnit.eTowerType.eTYPE_BARRACK == m_selectedTower.m_towerType);
		m_towerRange.transform.Find("spineArea").GetComponent<SkeletonAnimation>().skeleton.SetColor(new Color(0.0f, 0.75f, 0.0f, 1.0f));
		m_towerRange.SetActive(false);

		string tower_key = m_selectedTower.m_strDataKey;
		var curr = TowerInfoLoader.instance().get_data(tower_key);
		// A data entry with an empty id means the key was not found, so the rest of the UI is left
		// untouched.
		if (curr.id == string.Empty) {
			Debug.Log("Error : tower setting error..");
			return;
		}

		// Before any wave has started, a sale refunds the tower's discounted buy price. Once a
		// wave is running, nSellGold from the data is used as it is.
		if (KgGameLogic.instance().m_idCurWave == UnitId.NONE) {
			m_sellMoney = curr.nBuyGold;
			float buffTime = 0.0f;
			// Cost buffs are keyed by weapon name plus "Cost". Each "buy_p" value is a percent,
			// and the values add together. Example: values "10" and "5" give buffTime 0.15.
			var strBuff = curr.info.weapon + "Cost";
			if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey(strBuff)) {
				var upBuffs = KgGameLogic.instance().m_dicUpgradeBuff[strBuff];
				for (int i = 0; i < upBuffs.Count; i++) {
					if (upBuffs[i].dicStat.ContainsKey("buy_p"))
						buffTime += float.Parse(upBuffs[i].dicStat["buy_p"][0], CultureInfo.InvariantCulture) * 0.01f;
				}

				// Rounds the discount to nearest by adding 0.5 before truncating. With nBuyGold
				// 100 and buffTime 0.15, the discount is (int)15.5 = 15, so the refund is 85.
				m_sellMoney -= (ObscuredInt)((int)m_sellMoney * buffTime + 0.5f);
			}
		}
		else {
			m_sellMoney = curr.nSellGold;
		}
		m_txtSellPrice.text = $"+{m_sellMoney}";








		// Hidden by default. It is shown only for a final tier in a non-empty mode.
		m_btnUpgradeInfinity.gameObject.SetActive(false);
		// A null strNextTower marks a final tier, so no tier-upgrade or skill buttons are shown.
		if (curr.strNextTower == null) {
			m_btnUpgrade[0].gameObject.SetActive(false);
			m_btnUpgrade[1].gameObject.SetActive(false);

			for (int i = 0; i < m_btnSkill.Length; i++) {
				m_btnSkill[i].gameObject.SetActive(false);
			}

			// 무한모드
			if (Globals.instance().m_mode != string.Empty) {
				m_btnUpgradeInfinity.gameObject.SetActive(true);

				ObscuredInt price = 0;

				if (m_selectedTower.m_grade == 6) {
					// The start price is picked by tower type for grade 6 or other grades, then 10
					// is added per level up to the next one, the price on_btn_upgrade_infinity takes.
					price = s_infinityStartPrice6[(int)m_selectedTower.m_towerType] + ((int)m_selectedTower.m_infinityLevel + 1) * 10;
				}
				else {
					// The start price array is indexed by (int)m_towerType, so the type must fall
					// within its six entries. Example: grade 5, type index 1, infinity level 0
					// gives 115 + 10 = 125.
					price = s_infinityStartPrice5[(int)m_selectedTower.m_towerType] + ((int)m_selectedTower.m_infinityLevel + 1) * 10;
				}

				float buffTime = 0.0f;
				var strBuff = curr.info.weapon + "Cost";
				if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey(strBuff)) {
					var upBuffs = KgGameLogic.instance().m_dicUpgradeBuff[strBuff];
					for (int i = 0; i < upBuffs.Count; i++) {
						if (upBuffs[i].dicStat.ContainsKey("buy_p"))
							buffTime += float.Parse(upBuffs[i].dicStat["buy_p"][0], CultureInfo.InvariantCulture) * 0.01f;
					}

					// Same rounded percent discount as the sell price, here applied with the
					// current tower's weapon buff.
					price -= (ObscuredInt)((int)price * buffTime + 0.5f);
				}

				m_txtUpgradePriceInfinity.text = $"{price}";

				// Affordability only sets the look and interactivity here. on_btn_upgrade_infinity
				// checks gold again before charging.
				if (KgGameLogic.instance().get_game_gold() >= price) {
					m_btnUpgradeInfinity.interactable = true;
					m_rawIconInfinity.color = Color.white;
					m_btnUpgradeInfinity.transform.Find("imgPriceBG").GetComponent<RawImage>().color = Color.white;
					m_btnUpgradeInfinity.transform.Find("Raw_BG").GetComponent<RawImage>().color = Color.white;
				}
				else {
					m_btnUpgradeInfinity.interactable = false;
					m_rawIconInfinity.color = Color.gray;
					m_btnUpgradeInfinity.transform.Find("imgPriceBG").GetComponent<RawImage>().color = Color.gray;
					m_btnUpgradeInfinity.transform.Find("Raw_BG").GetComponent<RawImage>().color = Color.gray;
				}

				// Clears a check mark left over from an earlier tap.
				Transform tf = m_btnUpgradeInfinity.transform.Find("rawCheck");
				tf.gameObject.SetActive(false);
			}
		}
		else {
			// Two next towers form a branch choice. The two buttons use m_pos[1] and m_pos[2], and
			// the three skill buttons are hidden by fixed index.
			if (curr.strNextTower.Length == 2) {
				m_btnSkill[0].gameObject.SetActive(false);
				m_btnSkill[1].gameObject.SetActive(false);
				m_btnSkill[2].gameObject.SetActive(false);

				for (int i = 0; i < 2; i++) {
					var ex = TowerInfoLoader.instance().get_data(curr.strNextTower[i]);
					m_btnUpgrade[i].gameObject.SetActive(true);

					// The price comes from the next tower's own buy gold and its own weapon's Cost
					// buff, not the current tower's.
					ObscuredInt tierUpgradePrice = ex.nBuyGold;
					// 타워 업그레이드 가격 캡쳐
					m_btnUpgrade[i].transform.localPosition = m_pos[i + 1].localPosition;
					float buffTime = 0.0f;
					var strBuff = ex.info.weapon + "Cost";
					if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey(strBuff)) {
						var upBuffs = KgGameLogic.instance().m_dicUpgradeBuff[strBuff];
						for (int o = 0; o < upBuffs.Count; o++) {
							if (upBuffs[o].dicStat.ContainsKey("buy_p"))
								buffTime += float.Parse(upBuffs[o].dicStat["buy_p"][0], CultureInfo.InvariantCulture) * 0.01f;
						}
						tierUpgradePrice -= (ObscuredInt)((int)tierUpgradePrice * buffTime + 0.5f);
					}
					m_txtUpgradePrice[i].text = tierUpgradePrice.ToString();

					// An empty icon name falls back to the generic upgrade icon.
					if (ex.strIcon == string.Empty) {
						m_btnUpgrade[i].transform.Find("rawIcon").GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Upgrade", "/03_Icon/");
					}
					else {
						m_btnUpgrade[i].transform.Find("rawIcon").GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", ex.strIcon, "/03_Icon/");
					}

					// 타입 언락.
					bool is_unlock_tower_type = true;
					// disableTower lists tower keys banned on this stage. If the branch's key
					// appears there, the branch is locked.
					if (StageInfoLoader.instance().m_stage.disableTower != null) {
						for(int j = 0; j < StageInfoLoader.instance().m_stage.disableTower.Length; j++) {
							if(StageInfoLoader.instance().m_stage.disableTower[j] == curr.strNextTower[i]) {
								is_unlock_tower_type = false;
							}
						}
					}

					// A locked branch is greyed out, shows its lock icon and stays
					// non-interactable whatever the gold. Only unlocked branches are then coloured
					// by affordability.
					if (ex.nGrade > KgGameLogic.instance().m_curLevelData.nMaxTowerGrade 
						|| !is_unlock_tower_type) {
						m_btnUpgrade[i].interactable = false;
						m_rawIcon[i].color = Color.gray;
						m_btnUpgrade[i].transform.Find("imgPriceBG").GetComponent<RawImage>().color = Color.gray;
						m_btnUpgrade[i].transform.Find("Raw_BG").GetComponent<RawImage>().color = Color.gray;
						m_rawLocked[i].gameObject.SetActive(true);
					}
					else {
						m_rawLocked[i].gameObject.SetActive(false);

						if (KgGameLogic.instance().get_game_gold() >= tierUpgradePrice) {
							m_btnUpgrade[i].interactable = true;
							m_rawIcon[i].color = Color.white;
							m_btnUpgrade[i].transform.Find("imgPriceBG").GetComponent<RawImage>().color = Color.white;
							m_btnUpgrade[i].transform.Find("Raw_BG").GetComponent<RawImage>().color = Color.white;
						}
						else {
							m_btnUpgrade[i].interactable = false;
							m_rawIcon[i].color = Color.gray;
							m_btnUpgrade[i].transform.Find("imgPriceBG").GetComponent<RawImage>().color = Color.gray;
							m_btnUpgrade[i].transform.Find("Raw_BG").GetComponent<RawImage>().color = Color.gray;
						}
					}
				}
			}
			else {
				// Any other length uses only strNextTower[0]. A single button sits at m_pos[0] and
				// always shows the generic upgrade icon.
				var ex = TowerInfoLoader.instance().get_data(curr.strNextTower[0]);

				// 업그레이드 타워는 버튼이 밑에 있음.
				m_btnUpgrade[0].transform.Find("rawIcon").GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Upgrade", "/03_Icon/");
				m_btnUpgrade[1].gameObject.SetActive(false);
				m_btnUpgrade[0].gameObject.SetActive(true);
				m_btnUpgrade[0].transform.localPosition = m_pos[0].localPosition;


				ObscuredInt tierUpgradePrice = ex.nBuyGold;
				// 타워 업그레이드 가격 캡쳐
				float buffTime = 0.0f;
				var strBuff = ex.info.weapon + "Cost";
				if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey(strBuff)) {
					var upBuffs = KgGameLogic.instance().m_dicUpgradeBuff[strBuff];
					for (int o = 0; o < upBuffs.Count; o++) {
						if (upBuffs[o].dicStat.ContainsKey("buy_p"))
							buffTime += float.Parse(upBuffs[o].dicStat["buy_p"][0], CultureInfo.InvariantCulture) * 0.01f;
					}
					tierUpgradePrice -= (ObscuredInt)((int)tierUpgradePrice * buffTime + 0.5f);
				}

				m_txtUpgradePrice[0].text = tierUpgradePrice.ToString();


				// The lock icon is cleared first and shown again only in the locked branch below.
				m_rawLocked[0].gameObject.SetActive(false);

				// 타입 언락.
				bool is_unlock_tower_type = true;
				if (StageInfoLoader.instance().m_stage.disableTower != null) {
					for (int i = 0; i < StageInfoLoader.instance().m_stage.disableTower.Length; i++) {
						if (StageInfoLoader.instance().m_stage.disableTower[i] == curr.strNextTower[0]) {
							is_unlock_tower_type = false;
						}
					}
				}

				// Besides the grade cap and stage bans, a next tower with id "CT_3" is also locked
				// in this single-upgrade case.
				if (ex.nGrade > KgGameLogic.instance().m_curLevelData.nMaxTowerGrade 
					|| !is_unlock_tower_type
					|| ex.id == "CT_3") {
					m_btnUpgrade[0].interactable = false;
					m_rawIcon[0].color = Color.gray;
					m_btnUpgrade[0].transform.Find("imgPriceBG").GetComponent<RawImage>().color = Color.gray;
					m_btnUpgrade[0].transform.Find("Raw_BG").GetComponent<RawImage>().color = Color.gray;
					m_rawLocked[0].gameObject.SetActive(true);
				}
				else if (KgGameLogic.instance().get_game_gold() >= tierUpgradePrice) {
					m_btnUpgrade[0].interactable = true;
					m_rawIcon[0].color = Color.white;
					m_btnUpgrade[0].transform.Find("imgPriceBG").GetComponent<RawImage>().color = Color.white;
					m_btnUpgrade[0].transform.Find("Raw_BG").GetComponent<RawImage>().color = Color.white;
				}
				else {
					m_btnUpgrade[0].interactable = false;
					m_rawIcon[0].color = Color.gray;
					m_btnUpgrade[0].transform.Find("imgPriceBG").GetComponent<RawImage>().color = Color.gray;
					m_btnUpgrade[0].transform.Find("Raw_BG").GetComponent<RawImage>().color = Color.gray;
				}


				// Skill buttons are hidden in this branch as well, as they are in the other two.
				for (int i = 0;	i < m_btnSkill.Length; i++) {
					m_btnSkill[i].gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Clears the check mark, drops the tower reference and asks PopupManager to close the top
	/// popup.
	/// </summary>
	public void on_btn_close() {
		SoundPool.instance().play_sound("ui_memu_click2");

		if (m_selectedButton) {
			m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);
		}

		m_selectedTower = null;

		PopupManager.instance().on_close_one_popup();
	}

	/// <summary>
	/// _index selects both the button and the entry in strNextTower, so button 0 maps to the first
	/// next tower.
	/// </summary>
	public void on_btn_upgrade(int _index) {
		SoundPool.instance().play_sound("ui_memu_click2");

		GameObject btn = m_btnUpgrade[_index].gameObject;
		// A first tap on this button (or a switch from another one) only previews the upgrade and
		// returns.
		if (m_selectedButton != btn) {
			if (m_selectedButton) {
				m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);
			}

			m_selectedButton = btn;
			var rawCheck = m_selectedButton.transform.Find("rawCheck");
			rawCheck.gameObject.SetActive(true);

			var curr = TowerInfoLoader.instance().get_data(m_selectedTower.m_strDataKey);			// 현재 타워 정보
			if (curr.id.Length == 0) return;

			var nextKey = curr.strNextTower[_index];
			var next = TowerInfoLoader.instance().get_data(nextKey);								// 다음 타워 정보
			if (next.id.Length == 0) return;

			// Stat buffs are keyed by the bare weapon name. Entries with skill >= 0 are skipped,
			// so only entries with a negative skill feed the range preview.
			var buff = new _UnitCurStatRate();
			buff.clear();
			if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey(next.info.weapon)) {
				var upBuffs = KgGameLogic.instance().m_dicUpgradeBuff[next.info.weapon];
				for (int i = 0; i < upBuffs.Count; i++) {
					if (upBuffs[i].skill >= 0)
						continue;

					buff.update_buff(upBuffs[i], nextKey);
				}
			}

			// 업그레이드 버튼 팁
			float range = next.info.arrSkills[0].mainTarget.fRx[0];
			// Percent bonus first, then flat bonus. Example: base 200, fAttackRangeP 0.1 and
			// fAttackRange 20 give 200 + 20 + 20 = 240.
			range += range * buff.fAttackRangeP;
			range += buff.fAttackRange;

			var tip = LocalTextLoader.instance().get_string("tower_" + nextKey + ".info");
			// The first two characters of the next tower's id choose which values fill the
			// localized tip format. Ids with any other prefix leave the tip texts unchanged.
			var attr = next.id.Substring(0, 2);

			if (attr == "AT") {
				rawCheck.Find("Tower_Ex/TMP_Title").GetComponent<TextMeshProUGUI>().text = LocalTextLoader.instance().get_string("tower_" + nextKey + ".name");
				rawCheck.Find("Tower_Ex/Desc").GetComponent<Text>().text = LocalTextLoader.instance().get_string("tower_" + nextKey + ".desc");

				rawCheck.Find("Tower_Ex/TMP_Info").GetComponent<TextMeshProUGUI>().text = string.Format(tip, next.stat.fAp[0], next.info.arrSkills[0].fCoolTime);
			}
			else if (attr == "BT") {
				rawCheck.Find("Tower_Ex/TMP_Title").GetComponent<TextMeshProUGUI>().text = LocalTextLoader.instance().get_string("tower_" + nextKey + ".name");
				rawCheck.Find("Tower_Ex/Desc").GetComponent<Text>().text = LocalTextLoader.instance().get_string("tower_" + nextKey + ".desc");

				// Barrack tips show the stats of the fighter keyed "war" plus the next tower's
				// grade.
				_Fighter data = FighterInfoLoader.instance().get_data("war" + next.nGrade);
				rawCheck.Find("Tower_Ex/TMP_Info").GetComponent<TextMeshProUGUI>().text = string.Format(tip, data.stat.fHp[0], data.stat.fAp[0], data.stat.fDp[0]);
			}
			else if (attr == "CT") {
				rawCheck.Find("Tower_Ex/TMP_Title").GetComponent<TextMeshProUGUI>().text = LocalTextLoader.instance().get_string("tower_" + nextKey + ".name");
				rawCheck.Find("Tower_Ex/Desc").GetComponent<Text>().text = LocalTextLoader.instance().get_string("tower_" + nextKey + ".desc");

				string cantStr = "0";
				// The third tip value is the computed range when the skill has no bullet;
				// otherwise it is the bullet function's "radius" string.
				if (next.info.arrSkills[0].bullet == null) {
					cantStr = range.ToString();
				}
				else {
					cantStr = next.info.arrSkills[0].funcs[next.info.arrSkills[0].bullet].param["radius"][0];
				}

				rawCheck.Find("Tower_Ex/TMP_Info").GetComponent<TextMeshProUGUI>().text = string.Format(tip, next.stat.fAp[0], next.info.arrSkills[0].fCoolTime, cantStr);
			}
			else if (attr == "MT") {
				rawCheck.Find("Tower_Ex/TMP_Title").GetComponent<TextMeshProUGUI>().text = LocalTextLoader.instance().get_string("tower_" + nextKey + ".name");
				rawCheck.Find("Tower_Ex/Desc").GetComponent<Text>().text = LocalTextLoader.instance().get_string("tower_" + nextKey + ".desc");

				rawCheck.Find("Tower_Ex/TMP_Info").GetComponent<TextMeshProUGUI>().text = string.Format(tip, next.stat.fMap[0], next.info.arrSkills[0].fCoolTime);
			}


			// 사거리 표시
			m_towerRange.transform.SetParent(m_selectedTower.m_back, false);
			RectTransform rt = (RectTransform)m_towerRange.transform;
			// The indicator scales linearly at 200 units per scale step: range 200 gives scale 1,
			// and 240 gives 1.2.
			rt.localScale = new Vector3(range / 200, range / 200, 0);
			rt.position = m_selectedTower.transform.Find("imgArea").position;
			m_towerRange.SetActive(true);

			return;
		}
		// A second tap on the same button commits the upgrade.
		m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);

		// Copied because on_btn_close nulls m_selectedTower, and the popup is closed whether or
		// not the purchase succeeds.
		var me = m_selectedTower;

		on_btn_close();

		var curTower = TowerInfoLoader.instance().get_data(me.m_strDataKey);
		if (curTower.id.Length == 0) return;

		var nextTower = TowerInfoLoader.instance().get_data(curTower.strNextTower[_index]);
		if (nextTower.id.Length == 0) return;

		// Recomputed with the same formula as refresh_ui, so the amount charged matches the amount
		// shown.
		ObscuredInt tierUpgradePrice = nextTower.nBuyGold;
		// 타워 업그레이드 가격 캡쳐
		float buffTime = 0.0f;
		var strBuff = nextTower.info.weapon + "Cost";
		if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey(strBuff)) {
			var upBuffs = KgGameLogic.instance().m_dicUpgradeBuff[strBuff];
			for (int o = 0; o < upBuffs.Count; o++) {
				if (upBuffs[o].dicStat.ContainsKey("buy_p"))
					buffTime += float.Parse(upBuffs[o].dicStat["buy_p"][0], CultureInfo.InvariantCulture) * 0.01f;
			}
			tierUpgradePrice -= (ObscuredInt)((int)tierUpgradePrice * buffTime + 0.5f);
		}

		// If gold is short, nothing is charged and the tower stays as it is.
		if (KgGameLogic.instance().get_game_gold() >= tierUpgradePrice) {

			KgGameLogic.instance().update_gold(KgGameLogic.instance().get_game_gold() - tierUpgradePrice);

			// Site button, stand-by position, world position and site id are captured before the
			// old tower is destroyed, and then handed to build_tower together with the old tower.
			Button site = me.m_btnSite;
			Vector3 standBy = me.m_vStandByPos;
			Vector3 pos = me.transform.position;
			int site_id = me.get_id_site();

			// The old tower is deactivated before the new one is built, and destroyed only after
			// build_tower returns.
			me.gameObject.SetActive(false);
			KgGameLogic.instance().build_tower(nextTower.id, pos, standBy, site, site_id, me);
			me.StopAllCoroutines();
			Destroy(me.gameObject);
		}
	}

	public void on_btn_upgrade_infinity() {
		SoundPool.instance().play_sound("ui_memu_click2");

		// The infinity level the purchase would reach. It is used both for the tip numbers and for
		// the price.
		int next_level = (int)m_selectedTower.m_infinityLevel + 1;
		string tower_key = m_selectedTower.m_strDataKey;

		GameObject btn = m_btnUpgradeInfinity.gameObject;
		if (m_selectedButton != btn) {
			if (m_selectedButton) {
				m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);
			}

			m_selectedButton = btn;
			var rawCheck = m_selectedButton.transform.Find("rawCheck");
			rawCheck.gameObject.SetActive(true);

			string str = string.Empty;
			var tip = LocalTextLoader.instance().get_string("tower_" + tower_key + ".info");
			// The tip prefix here comes from the current tower's key, because an infinity upgrade
			// keeps the same tower.
			var attr = tower_key.Substring(0, 2);

			if (attr == "AT") {
				rawCheck.Find("Tower_Ex/TMP_Title").GetComponent<TextMeshProUGUI>().text = LocalTextLoader.instance().get_string("tower_" + tower_key + ".name");
			}
			else if (attr == "BT") {
				rawCheck.Find("Tower_Ex/TMP_Title").GetComponent<TextMeshProUGUI>().text = LocalTextLoader.instance().get_string("tower_" + tower_key + ".name");
				// Only barracks get the extra line that uses the next level.
				str = string.Format(LocalTextLoader.instance().get_string("Barrack_Skill3.buff"), next_level) + "\n";
			}
			else if (attr == "CT") {
				rawCheck.Find("Tower_Ex/TMP_Title").GetComponent<TextMeshProUGUI>().text = LocalTextLoader.instance().get_string("tower_" + tower_key + ".name");
			}
			else if (attr == "MT") {
				rawCheck.Find("Tower_Ex/TMP_Title").GetComponent<TextMeshProUGUI>().text = LocalTextLoader.instance().get_string("tower_" + tower_key + ".name");
			}

			// Every tower type gets this line with 2 × next_level. Example: infinity level 0 gives
			// next_level 1, so the line shows 2.
			str += string.Format(LocalTextLoader.instance().get_string("Archer_Skill0.buff"), 2 * next_level);

			rawCheck.Find("Tower_Ex/TMP_Info").GetComponent<TextMeshProUGUI>().text = str;

			SoundPool.instance().play_sound("ui_memu_click2");
			return;
		}
		m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(true);
		var curTower = TowerInfoLoader.instance().get_data(tower_key);


		
		// Same start price plus 10 per level as refresh_ui, so the charge matches the displayed
		// price.
		ObscuredInt price = 0;
		if (m_selectedTower.m_grade == 6) {
			price = s_infinityStartPrice6[(int)m_selectedTower.m_towerType] + next_level * 10;
		} else {
			price = s_infinityStartPrice5[(int)m_selectedTower.m_towerType] + next_level * 10;
		}

		float buffTime = 0.0f;
		var strBuff = curTower.info.weapon + "Cost";
		if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey(strBuff)) {
			var upBuffs = KgGameLogic.instance().m_dicUpgradeBuff[strBuff];
			for (int o = 0; o < upBuffs.Count; o++) {
				if (upBuffs[o].dicStat.ContainsKey("buy_p"))
					buffTime += float.Parse(upBuffs[o].dicStat["buy_p"][0], CultureInfo.InvariantCulture) * 0.01f;
			}
			price -= (ObscuredInt)((int)price * buffTime + 0.5f);
		}

		// When gold is short, the level stays the same but the stand-by reset and close below
		// still run.
		if (KgGameLogic.instance().get_game_gold() >= price) {
			KgGameLogic.instance().update_gold(KgGameLogic.instance().get_game_gold() - price);

			m_selectedTower.add_infinity_level();
		}
		// Cancels any pending stand-by repositioning before the popup closes.
		m_selectedTower.on_cancel_reset_stand_by_pos();
		on_btn_close();
	}

	/// <summary>
	/// First tap marks the sell button. The second tap sells the tower for the m_sellMoney computed
	/// by the last refresh_ui.
	/// </summary>
	public void on_btn_sell() {
		GameObject btn = m_btnSell.gameObject;
		if (m_selectedButton != btn) {
			if (m_selectedButton) {
				m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);
			}

			m_selectedButton = btn;
			m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(true);

			SoundPool.instance().play_sound("ui_memu_click2");
			return;
		}
		m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);

		SoundPool.instance().play_sound("ingame_tower_sell");

		// 타워 다시 설치 가능하도록
		m_selectedTower.m_btnSite.enabled = true;
		// The Par_Site child is optional, so it is looked up and shown only if present.
		var tr = m_selectedTower.m_btnSite.transform.Find("Par_Site");
		if (tr != null) {
			tr.gameObject.SetActive(true);
		}
		// Coroutines are stopped before Destroy so nothing keeps running on the tower during its
		// last frame.
		m_selectedTower.StopAllCoroutines();
		Destroy(m_selectedTower.gameObject);

		// 타워 판매로 인한 골드 증가
		KgGameLogic.instance().update_gold(KgGameLogic.instance().get_game_gold() + m_sellMoney);

		// 판매하면 팝업 닫기
		on_btn_close();
	}

	/// <summary>
	/// Closes the popup without calling on_btn_close, so m_selectedTower is still set when the
	/// delayed method runs.
	/// </summary>
	public void on_btn_reset_stand_by_pos() {
		SoundPool.instance().play_sound("ui_memu_click2");

		if (m_selectedButton) {
			m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);
		}

		PopupManager.instance().on_close_one_popup();
		// The method is named by string, so renaming wait_input_new_standbypos would silently stop
		// this call.
		Invoke("wait_input_new_standbypos", 0.1f);
	}

	/// <summary>
	/// Parameterless entry points for UI events. Skill ids 1 to 3 map to m_btnSkill indices 0 to 2.
	/// </summary>
	public void on_btn_skill_upgrade_3() {
		on_btn_skill_upgrade(3);
	}

	public void on_btn_skill_upgrade_2() {
		on_btn_skill_upgrade(2);
	}

	public void on_btn_skill_upgrade_1() {
		on_btn_skill_upgrade(1);
	}

	void on_btn_skill_upgrade(int skill_id) {
		SoundPool.instance().play_sound("ui_memu_click2");

		int index = skill_id - 1;
		GameObject btn = m_btnSkill[index].gameObject;
		if (m_selectedButton != btn) {
			if (m_selectedButton) {
				m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);
			}

			m_selectedButton = btn;
			var rawCheck = m_selectedButton.transform.Find("rawCheck");
			rawCheck.gameObject.SetActive(true);

			// The first tap only marks the button. No tip is filled in.
			var curr = TowerInfoLoader.instance().get_data(m_selectedTower.m_strDataKey);			// 현재 타워 정보
			if (curr.id.Length == 0) return;

			return;
		}
		m_selectedButton.transform.Find("rawCheck").gameObject.SetActive(false);

		var tower = m_selectedTower;

		var curTower = TowerInfoLoader.instance().get_data(tower.m_strDataKey);
		// A skill id beyond the opened-skill slots returns without charging anything.
		if (curTower.id.Length == 0 || tower.m_unitInfo.arrOpenSkillLevel.Length < skill_id) return;

		// arrOpenSkill maps the slot to an index in arrSkills, and arrOpenSkillLevel holds that
		// slot's current level.
		int root_index = tower.m_unitInfo.arrOpenSkill[index];
		int current_level = tower.m_unitInfo.arrOpenSkillLevel[index];
		// A skill already at maxLevel is left unchanged and nothing is charged.
		if (curTower.info.arrSkills[root_index].maxLevel <= current_level) return;

		int price = curTower.info.arrSkills[root_index].price;
		// Nor is one the player cannot pay for.
		if (KgGameLogic.instance().get_game_gold() < price) return;

		KgGameLogic.instance().update_gold(KgGameLogic.instance().get_game_gold() - price);

		// The slot level and the skill's own level are kept equal after the increment.
		tower.m_unitInfo.arrOpenSkillLevel[index] += 1;
		tower.m_unitInfo.arrSkills[root_index].level = tower.m_unitInfo.arrOpenSkillLevel[index];

		// Passes the same root_index that selected the skill and its price.
		tower.add_passive_skill(root_index);

		m_selectedTower.on_cancel_reset_stand_by_pos();

		// 스킬 레벨업 하면 팝업 닫기
		on_btn_close();
	}

	/// <summary>
	/// Puts touch input into barrack-position mode and lets the tower get ready for the next touch.
	/// </summary>
	void wait_input_new_standbypos() {
		KgGameLogic.instance().set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_RESET_BARRACK_POS);
		m_selectedTower.on_ready_reset_stand_by_pos();
	}

	/// <summary>
	/// Leaves touch mode and restores the tower's stand-by state.
	/// </summary>
	public void on_btn_cancel_reset_stand_by_pos() {
		SoundPool.instance().play_sound("ui_memu_click2");
		KgGameLogic.instance().set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
		m_selectedTower.on_cancel_reset_stand_by_pos();
	}

	/// <summary>
	/// Cancels any pending touch mode before releasing the tower. It does nothing when no tower is
	/// selected.
	/// </summary>
	public void release_selected_tower() {
		if (m_selectedTower) {
			if (KgGameLogic.instance().get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE) {
				KgGameLogic.instance().on_touch_cancel();
			}
			m_selectedTower.on_cancel_reset_stand_by_pos();
			m_selectedTower = null;
		}
	}

	/// <summary>
	/// Infinity start prices indexed by (int)m_towerType, used for towers whose grade is not 6.
	/// </summary>
	public ObscuredInt[] s_infinityStartPrice5 = new ObscuredInt[] { 1000, 115, 125, 160, 140, 1000 };

	/// <summary>
	/// Infinity start prices for grade 6 towers, with the same indexing.
	/// </summary>
	public ObscuredInt[] s_infinityStartPrice6 = new ObscuredInt[] { 1000, 130, 115, 180, 150, 1000 };
}
