using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Globalization;

/// <summary>
/// The play scene's controller. Its statics are the battle clock that units, bullets and pools
/// share: the game speed, the pause flag and the tween tags. It builds the stage that
/// BundleManager.load_stage named and plays the level StageInfoLoader loaded: lives, gold, the
/// waves on the map's paths, the projectiles' hits, and the end of the battle.
/// </summary>
public class KgGameLogic : MonoBehaviour
{
	/// <summary>
	/// What the next touch on the map is for.
	/// </summary>
	public enum E_WAIT_TOUCH
	{
		EWAIT_NONE,
		EWAIT_RESET_BARRACK_POS,
		EWAIT_USE_ITEM,
	}

	static KgGameLogic s_instance = null;
	static float s_gameSpeed = 1f;
	static bool s_isPaused = false;
	static int s_tweenTag = 0;

	public static bool s_isGameOver = false;
	/// <summary>
	/// Continues bought in this battle; the n-th continue costs n times s_continueFee gems.
	/// </summary>
	public static int s_continueCount = 0;
	public static int s_continueFee = 30;
	/// <summary>
	/// Damage and blast radius of the bomb items, by item id (BltBomb.EITEM_BOMB).
	/// </summary>
	static readonly float[] s_bombDamage = { 0f, 60f, 120f, 240f };
	static readonly float[] s_bombRadius = { 0f, 80f, 110f, 150f };

	public ScenePlay m_scenePlay;
	public NewMonList m_newMonList;
	public Transform m_map;
	public Transform m_units;

	[HideInInspector] public ObscuredInt m_idCurWave = UnitId.NONE;
	[HideInInspector] public _StageLevel m_curLevelData;
	[HideInInspector] public ObscuredInt m_curGameLife = 0;
	[HideInInspector] public ObscuredInt m_cntClearStar = 0;
	[HideInInspector] public List<ItemUserData> m_firstRewards = null;
	[HideInInspector] public List<ItemUserData> m_defaultRewards = null;
	[HideInInspector] public List<ItemUserData> m_randomRewards = null;
	[HideInInspector] public Dictionary<string, List<_UpgradeBuff>> m_dicUpgradeBuff = new Dictionary<string, List<_UpgradeBuff>>();
	[HideInInspector] public Vector2 m_mapPixelSize = new Vector2(1280f, 720f);
	[HideInInspector] public BarrackTower m_waitingBarrack = null;
	[HideInInspector] public int m_itemId = 0;
	/// <summary>
	/// Spirit points: each kill adds the monster's reward_mod; a summon spends its spirit's cost.
	/// </summary>
	[HideInInspector] public int m_honPoint = 0;

	ObscuredInt m_gold = 0;
	E_WAIT_TOUCH m_touchMode = E_WAIT_TOUCH.EWAIT_NONE;
	Dictionary<int, List<Vector3>> m_paths = new Dictionary<int, List<Vector3>>();
	List<Button> m_sites = new List<Button>();
	List<int> m_closedSites = new List<int>();
	bool m_callWave = false;
	bool m_isWaitingWave = false;
	int m_spawning = 0;

	public static KgGameLogic instance()
	{
		return s_instance;
	}

	void Awake()
	{
		s_instance = this;
		s_isPaused = false;
		s_isGameOver = false;
		s_continueCount = 0;
		s_gameSpeed = Mathf.Max(1, Globals.instance().gameSpeed);
		MonProc.s_listMonster.Clear();
		KgUnit.s_listBullet.Clear();

		// The play scene, like the loading scene, is laid out 1280 pixels wide.
		Globals.instance().m_newHeight = 1280 * Screen.height / Screen.width;
	}

	/// <summary>
	/// A battle left while paused (a loss goes to the lobby from its pause) leaves no pause behind.
	/// </summary>
	void OnDestroy()
	{
		if (s_instance == this) s_instance = null;
		s_isPaused = false;
	}

	public static float get_game_speed()
	{
		return s_gameSpeed;
	}

	public static bool is_game_paused()
	{
		return s_isPaused;
	}

	/// <summary>
	/// Runs the battle clock _speed times as fast; units, projectiles and pooled effects follow at
	/// once, or on resume while paused.
	/// </summary>
	public void set_game_speed(float _speed)
	{
		s_gameSpeed = _speed;
		if (s_isPaused)
			return;
		foreach (KgUnit unit in FindObjectsOfType<KgUnit>())
			unit.update_speed(1f);
		PrefabPool.instance().set_update_speed(s_gameSpeed);
	}

	/// <summary>
	/// Each call gives a new id for a unit's tweens, so their time scale can be set together.
	/// </summary>
	public static int generate_tween_tag()
	{
		return ++s_tweenTag;
	}

	/// <summary>
	/// Waits _time seconds of battle time: paused time does not count and the game speed does.
	/// </summary>
	public static IEnumerator co_wait_for_time(float _time)
	{
		while (_time > 0f)
		{
			yield return null;
			if (!s_isPaused) _time -= Time.deltaTime * s_gameSpeed;
		}
	}

	/// <summary>
	/// Sets the battle up from the loaded level, plays the stage's story the first time (the
	/// tutorial's first step), then sends the waves.
	/// </summary>
	IEnumerator Start()
	{
		m_curLevelData = StageInfoLoader.instance().m_stage;
		m_curGameLife = m_curLevelData.nLife;
		m_gold = m_curLevelData.nGold;
		if (m_curLevelData.closedSite != null)
		{
			for (int i = 0; i < m_curLevelData.closedSite.Count; ++i)
				m_closedSites.Add(m_curLevelData.closedSite[i].id);
		}
		Globals.instance().m_isBattle = true;
		Globals.instance().m_isWinBattle = false;

		load_map();
		load_upgrade_buff();
		foreach (string monster in StageInfoLoader.instance().m_dicName.Keys)
			PrefabPool.instance().init_pool(monster, 3, 3, "avatar", "/Monster/");
		m_scenePlay.init_ui();
		InvokeRepeating("check_game_end", 1f, 1f);

		yield return null;
		if (Globals.instance().m_mode == string.Empty && Globals.instance().m_level == 1 && TutorialProc.instance().getCurStep() < TutorialProc.STEP.STORY_1)
		{
			StoryTelling.instance().init(1);
			while (StoryTelling.instance().m_main.activeSelf)
				yield return null;
			TutorialProc.instance().next(TutorialProc.STEP.STORY_1);
		}
		if (m_sites.Count > 0 && TutorialProc.instance().getCurStep() == TutorialProc.STEP.STORY_1)
			TutorialProc.instance().point(m_sites[0].transform.position, TutorialProc.STEP.BUILD_TOWER, false, false);

		StartCoroutine(co_wave());
	}

	/// <summary>
	/// Builds the stage map under m_map from the prefab BundleManager.load_stage named. Its size is
	/// the map's pixel size, which sets how far the map zooms out. Each PathEnd's m_id names the
	/// path that leads to it, from a PathLink that no link points to, along each link's first m_to.
	/// A child named site&lt;N&gt; is build site N.
	/// </summary>
	void load_map()
	{
		string path = BundleManager.instance().m_stagePath;
		int slash = path.LastIndexOf('/');
		GameObject map = BundleManager.instance().instantiate_resource<GameObject>(path.Substring(0, slash), path.Substring(slash + 1), "/");
		map.transform.SetParent(m_map, false);
		m_mapPixelSize = ((RectTransform)map.transform).sizeDelta;
		m_map.GetComponent<PinchZoom>().on_update_min();

		PathLink[] links = map.GetComponentsInChildren<PathLink>(true);
		HashSet<Transform> linked = new HashSet<Transform>();
		foreach (PathLink link in links)
		{
			foreach (Transform to in link.m_to)
				linked.Add(to);
		}
		foreach (PathLink link in links)
		{
			if (linked.Contains(link.transform))
				continue;
			List<Vector3> points = new List<Vector3>();
			Transform cur = link.transform;
			while (cur != null)
			{
				points.Add(local_position(cur.position));
				PathEnd end = cur.GetComponent<PathEnd>();
				if (end != null)
				{
					m_paths[end.m_id] = points;
					break;
				}
				PathLink next = cur.GetComponent<PathLink>();
				cur = next != null && next.m_to.Length > 0 ? next.m_to[0] : null;
			}
		}

		foreach (Transform child in map.transform)
		{
			if (!child.name.StartsWith("site"))
				continue;
			Button site = child.GetComponent<Button>();
			site.onClick.AddListener(() => m_scenePlay.on_btn_site(site));
			m_sites.Add(site);
			if (is_closed_site(get_site_id(site)))
				site.transform.Find("Par_Site").gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The player's tower research: each upgrade's level buffs are listed under every target they
	/// name (a weapon, or a weapon plus "Cost" for a price cut). A player without research needs
	/// no upgrade table.
	/// </summary>
	void load_upgrade_buff()
	{
		m_dicUpgradeBuff.Clear();
		List<UpgradeUserData> upgrades = DataManager.instance().m_userData.m_upgrades;
		for (int i = 0; i < upgrades.Count; ++i)
		{
			_UpgradeLevel level = UpgradeInfoLoader.instance().find_level_by_id(upgrades[i].lv, upgrades[i].id, upgrades[i].type);
			if (level.buffs == null)
				continue;
			foreach (_UpgradeBuff buff in level.buffs)
			{
				if (buff.target == null)
					continue;
				foreach (string target in buff.target)
				{
					if (!m_dicUpgradeBuff.ContainsKey(target))
						m_dicUpgradeBuff[target] = new List<_UpgradeBuff>();
					m_dicUpgradeBuff[target].Add(buff);
				}
			}
		}
	}

	public int get_site_id(Button _site)
	{
		return int.Parse(_site.name.Substring(4));
	}

	public bool is_closed_site(int _id)
	{
		return m_closedSites.Contains(_id);
	}

	public int get_closed_site_price(int _id)
	{
		foreach (_StageClosedSite site in m_curLevelData.closedSite)
		{
			if (site.id == _id)
				return site.price;
		}
		return 0;
	}

	/// <summary>
	/// Buys a closed build site for its price; false when the gold is short.
	/// </summary>
	public bool open_site(Button _site)
	{
		int id = get_site_id(_site);
		if (!is_closed_site(id) || m_gold < get_closed_site_price(id))
			return false;

		update_gold(m_gold - get_closed_site_price(id));
		m_closedSites.Remove(id);
		_site.transform.Find("Par_Site").gameObject.SetActive(true);
		return true;
	}

	/// <summary>
	/// Converts a world position to map pixels, the space of every unit and projectile.
	/// </summary>
	public Vector3 local_position(Vector3 _pos)
	{
		return m_units.InverseTransformPoint(_pos);
	}

	/// <summary>
	/// The point of any path nearest to _pos (map pixels): a new barracks' rally point.
	/// </summary>
	public Vector3 get_nearest_path_pos(Vector3 _pos)
	{
		Vector3 best = _pos;
		float bestDist = float.MaxValue;
		foreach (List<Vector3> points in m_paths.Values)
		{
			for (int i = 1; i < points.Count; ++i)
			{
				Vector3 seg = points[i] - points[i - 1];
				float t = Mathf.Clamp01(Vector3.Dot(_pos - points[i - 1], seg) / Mathf.Max(seg.sqrMagnitude, 1f));
				Vector3 p = points[i - 1] + seg * t;
				float dist = Vector3.Distance(p, _pos);
				if (dist < bestDist)
				{
					bestDist = dist;
					best = p;
				}
			}
		}
		return best;
	}

	/// <summary>
	/// The price of a tower, less the research's price cut for its weapon: each "buy_p" adds its
	/// percentage, and the cut is rounded to the nearest gold.
	/// </summary>
	public int get_buy_price(string _id)
	{
		_TowerData data = TowerInfoLoader.instance().get_data(_id);
		int price = data.nBuyGold;
		float cut = 0f;
		List<_UpgradeBuff> buffs;
		if (m_dicUpgradeBuff.TryGetValue(data.info.weapon + "Cost", out buffs))
		{
			foreach (_UpgradeBuff buff in buffs)
			{
				if (buff.dicStat.ContainsKey("buy_p"))
					cut += float.Parse(buff.dicStat["buy_p"][0], CultureInfo.InvariantCulture) * 0.01f;
			}
		}
		return price - (int)(price * cut + 0.5f);
	}

	/// <summary>
	/// Puts the tower _id on its site at _pos (world); _standBy is a barracks' rally point. _old is
	/// the tower it replaces, if any: the caller pays and takes it away, and the new tower shows a
	/// level-up rather than a new build.
	/// </summary>
	public void build_tower(string _id, Vector3 _pos, Vector3 _standBy, Button _site, int _idSite, Agent _old)
	{
		GameObject go = PrefabPool.instance().pop_unit(_id, "tower", null);
		go.name = "tower" + _idSite;
		go.transform.position = _pos;
		go.SetActive(true);
		go.GetComponent<Agent>().init_tower(_id, _site, _idSite, _standBy);

		_site.enabled = false;
		Transform mark = _site.transform.Find("Par_Site");
		if (mark != null)
			mark.gameObject.SetActive(false);
		show_effect(_old != null ? "EFF_LvUP_02" : "Eff_Build", local_position(_pos), 1f);

		if (TutorialProc.instance().getCurStep() == TutorialProc.STEP.BUILD_TOWER && m_isWaitingWave)
		{
			TutorialProc.instance().hide();
			TutorialProc.instance().point(m_scenePlay.m_btnCallWave.transform.position, TutorialProc.STEP.PNT_CALL_WAVE, false, false);
		}
	}

	/// <summary>
	/// Shows a pooled effect at _pos (map pixels) for _time seconds.
	/// </summary>
	public void show_effect(string _name, Vector3 _pos, float _time)
	{
		GameObject fx = PrefabPool.instance().pop_unit(_name);
		fx.transform.localPosition = _pos;
		fx.SetActive(true);
		PrefabPool.instance().return_to_pool(_name, fx, _time);
	}

	/// <summary>
	/// Sends the waves in order, each after its delay (battle time, counted from the start of the
	/// one before), unless the player calls it early. Within a wave each path sends its monsters at
	/// their delays from the wave's start.
	/// </summary>
	IEnumerator co_wave()
	{
		List<_StageWave> waves = m_curLevelData.listWaves;
		for (int i = 0; i < waves.Count; ++i)
		{
			m_callWave = false;
			m_isWaitingWave = true;
			m_scenePlay.m_btnCallWave.gameObject.SetActive(true);
			float delay = waves[i].fDelay;
			while (delay > 0f && !m_callWave)
			{
				yield return null;
				if (!s_isPaused) delay -= Time.deltaTime * s_gameSpeed;
			}
			m_isWaitingWave = false;
			m_scenePlay.m_btnCallWave.gameObject.SetActive(false);
			if (TutorialProc.instance().getCurStep() == TutorialProc.STEP.PNT_CALL_WAVE)
				TutorialProc.instance().hide();

			m_idCurWave = i + 1;
			m_scenePlay.update_ui();
			foreach (_StagePathAttack attack in waves[i].listPathAttacks)
				StartCoroutine(co_spawn(attack, waves[i].fTimeScale));
		}
	}

	IEnumerator co_spawn(_StagePathAttack _attack, float _timeScale)
	{
		++m_spawning;
		float elapsed = 0f;
		foreach (_StageAttack one in _attack.listAttacks)
		{
			while (elapsed < one.fDelay)
			{
				yield return null;
				if (!s_isPaused) elapsed += Time.deltaTime * s_gameSpeed;
			}
			spawn_monster(one.strMonName, _attack.id, _timeScale);
		}
		--m_spawning;
	}

	/// <summary>
	/// A monster the player has never met goes to the new-monster list.
	/// </summary>
	void spawn_monster(string _id, int _idPath, float _timeScale)
	{
		GameObject go = PrefabPool.instance().pop_unit(_id, "avatar", "/Monster/");
		go.name = _id;
		go.SetActive(true);
		go.GetComponent<MonProc>().init(_id, m_paths[_idPath], _timeScale);

		if (Globals.instance().get_showMonsterInfo(_id) != "1")
		{
			Globals.instance().set_showMonsterInfo(_id, "1");
			m_newMonList.add_new_monster(_id);
		}
	}

	/// <summary>
	/// The call-wave button: the next wave starts now.
	/// </summary>
	public void on_call_wave()
	{
		if (!m_isWaitingWave)
			return;

		m_callWave = true;
	}

	public void on_monster_arrived(MonProc _monster)
	{
		m_curGameLife = Mathf.Max(0, m_curGameLife - _monster.m_fighter.nLife);
		m_scenePlay.update_ui();
		_monster.release(0f);
		if (m_curGameLife <= 0)
			check_game_end();
	}

	public void on_monster_killed(MonProc _monster)
	{
		m_honPoint += _monster.m_fighter.nRewardMod;
		update_gold(m_gold + _monster.m_fighter.nRewardGold);
	}

	public ObscuredInt get_game_gold()
	{
		return m_gold;
	}

	public void update_gold(ObscuredInt _gold)
	{
		m_gold = _gold;
		m_scenePlay.update_ui();
	}

	/// <summary>
	/// A gold pile of the map pays its reward once and goes.
	/// </summary>
	public void add_gold_from_farm(GameObject _farm)
	{
		FarmGold farm = _farm.GetComponent<FarmGold>();
		if (farm.m_received)
			return;

		farm.m_received = true;
		show_effect("sprGold", local_position(_farm.transform.position), 1f);
		update_gold(m_gold + farm.m_reward);
		_farm.SetActive(false);
	}

	/// <summary>
	/// Runs every second: lives at zero lose the battle (a mode stage keeps the wave it reached);
	/// all waves sent and no monster left wins it.
	/// </summary>
	void check_game_end()
	{
		if (s_isGameOver)
			return;

		if (m_curGameLife <= 0)
		{
			s_isGameOver = true;
			CancelInvoke("check_game_end");
			record_wave();
			pause();
			m_scenePlay.show_popup("popupLose", false, true, true, null);
			return;
		}

		if (m_idCurWave < m_curLevelData.listWaves.Count || m_spawning > 0 || MonProc.s_listMonster.Count > 0)
			return;

		s_isGameOver = true;
		CancelInvoke("check_game_end");
		win();
		m_scenePlay.show_popup("popupWin", false, true, true, null);
	}

	/// <summary>
	/// Stars by the lives left: star3 or more gives 3, star2 2, star1 1. A clear above Story stands
	/// for more stars (Challenge 4, Hard 5, Hell 6). The first reward comes only with the first
	/// clear at this difficulty; all rewards are granted here, and a story stage keeps its stars.
	/// </summary>
	void win()
	{
		Globals globals = Globals.instance();
		int life = m_curGameLife;
		int star = 0;
		if (life >= m_curLevelData.star3) star = 3;
		else if (life >= m_curLevelData.star2) star = 2;
		else if (life >= m_curLevelData.star1) star = 1;
		if (globals.m_mode == string.Empty && globals.m_eDifficulty != Globals.DIFFICULTY.Story)
			star = 3 + (int)globals.m_eDifficulty;
		m_cntClearStar = star;

		bool first = globals.m_mode == string.Empty && globals.is_first_clear_stage(globals.m_level, (int)globals.m_eDifficulty);
		m_firstRewards = first ? m_curLevelData.firstReward.get_reward() : null;
		m_defaultRewards = m_curLevelData.defaultReward.get_reward();
		m_randomRewards = m_curLevelData.randomReward.get_reward();
		DataManager.instance().m_userData.add_item(m_firstRewards);
		DataManager.instance().m_userData.add_item(m_defaultRewards);
		DataManager.instance().m_userData.add_item(m_randomRewards);

		if (globals.m_mode == string.Empty)
		{
			globals.save_star(m_cntClearStar);
			string key = "Achieve_" + globals.get_difficulty_string() + "_" + globals.m_level;
			ObscuredString count;
			int cleared = DataManager.instance().m_userData.m_coupon.TryGetValue(key, out count) ? int.Parse(count) : 0;
			DataManager.instance().m_userData.m_coupon[key] = (cleared + 1).ToString();
			DataManager.instance().m_userData.m_dirty4 = true;
		}
		globals.m_isWinBattle = true;
		DataManager.instance().save_etc();
	}

	/// <summary>
	/// After a continue: the lose popup closed itself, so the popup stack is emptied a frame later
	/// and the refilled lives are shown.
	/// </summary>
	public IEnumerator co_continue_game()
	{
		yield return null;
		PopupManager.instance().on_close_all_popup();
		m_scenePlay.update_ui();
	}

	/// <summary>
	/// In a mode stage, keeps the furthest wave reached there.
	/// </summary>
	public void record_wave()
	{
		string mode = Globals.instance().m_mode;
		if (mode == string.Empty)
			return;

		string key = "wave_" + mode;
		ObscuredString best;
		if (DataManager.instance().m_userData.m_seure.TryGetValue(key, out best) && int.Parse(best) >= m_idCurWave)
			return;
		DataManager.instance().m_userData.m_seure[key] = ((int)m_idCurWave).ToString();
		DataManager.instance().save_etc_data3(true);
	}

	/// <summary>
	/// Freezes the battle: units, projectiles and pooled effects stop with the clock.
	/// </summary>
	public void pause()
	{
		s_isPaused = true;
		foreach (Agent agent in FindObjectsOfType<Agent>())
			agent.pause();
		KgUnit.set_game_pause_bullet(true);
		PrefabPool.instance().set_update_speed(0f);
	}

	public void resume()
	{
		s_isPaused = false;
		foreach (Agent agent in FindObjectsOfType<Agent>())
			agent.resume(true);
		KgUnit.set_game_pause_bullet(false);
		PrefabPool.instance().set_update_speed(s_gameSpeed);
	}

	public void set_touch_mode(E_WAIT_TOUCH _mode)
	{
		m_touchMode = _mode;
	}

	public E_WAIT_TOUCH get_touch_mode()
	{
		return m_touchMode;
	}

	public void on_touch_cancel()
	{
		if (m_waitingBarrack)
			m_waitingBarrack.on_cancel_reset_stand_by_pos();
		m_touchMode = E_WAIT_TOUCH.EWAIT_NONE;
		m_scenePlay.refresh_item_ui();
	}

	/// <summary>
	/// A touch on the map while one is awaited: a barracks' new rally point (outside its range the
	/// move is called off), or where a battle item lands.
	/// </summary>
	void Update()
	{
		if (m_touchMode == E_WAIT_TOUCH.EWAIT_NONE || s_isPaused || Input.touchCount != 1 || Input.GetTouch(0).phase != TouchPhase.Began)
			return;

		Vector3 pos = local_position(Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position));
		pos.z = 0f;
		if (m_touchMode == E_WAIT_TOUCH.EWAIT_RESET_BARRACK_POS)
		{
			if (m_waitingBarrack && m_waitingBarrack.is_in_range(pos))
				m_waitingBarrack.set_stand_by_pos(pos);
			on_touch_cancel();
		}
		else
		{
			m_touchMode = E_WAIT_TOUCH.EWAIT_NONE;
			use_item(pos);
		}
	}

	/// <summary>
	/// Drops the chosen bomb on _pos from above the screen and takes one from the player's stock.
	/// Battle items 1 to 3 are the bombs BIG, SUPER and MEGA; their damage and blast radius grow
	/// with their kind.
	/// </summary>
	void use_item(Vector3 _pos)
	{
		ItemUserData item = DataManager.instance().get_item_user_data(m_itemId, "InGame");
		if (item == null || item.cnt < 1 || m_itemId >= s_bombDamage.Length)
			return;

		item.cnt -= 1;
		DataManager.instance().m_userData.m_dirty1 = true;
		DataManager.instance().save_etc();

		BltBomb bomb = PrefabPool.instance().pop_unit("blt_bomb_2", "prefab", "/Bullet/").GetComponent<BltBomb>();
		bomb.fire_direct(m_itemId, _pos + new Vector3(0f, 400f), _pos, s_bombDamage[m_itemId], s_bombRadius[m_itemId]);
		m_scenePlay.refresh_item_ui();
	}

	/// <summary>
	/// A spirit of the player's deck (data mon&lt;id&gt;, prefab hon) comes to guard the end of the first
	/// path.
	/// </summary>
	public void summon_hon(string _key)
	{
		List<Vector3> path = m_paths[1];
		Vector3 guard = path[path.Count - 1];
		_Fighter data = FighterInfoLoader.instance().get_data(_key);
		Warrior spirit = PrefabPool.instance().pop_unit("hon", "avatar", "/Warrior/").GetComponent<Warrior>();
		spirit.gameObject.SetActive(true);
		spirit.init(_key, guard, guard, data.info.arrSkills[0].mainTarget.fRx[0], null);
		show_effect("EFF_SummonMercenary", guard, 1f);
	}


	/// <summary>
	/// An arrow landed: it hits its target if the target is still there and can be hit, as the
	/// gun and big shots do; the bullet func of the skill decides how hard.
	/// </summary>
	public IEnumerator co_finalize_archer(BltArrow _arrow)
	{
		Agent target = _arrow.m_target;
		if (_arrow.m_parent && Agent.is_valid(target) && !target.m_isUnAttackable)
		{
			SoundPool.instance().play_sound(_arrow.m_audioHit, _arrow.transform, 1f);
			show_effect("Eff_Hit_Arrow", target.transform.localPosition + target.get_damage_pos(), 1f);
			_FuncParam func = _arrow.m_parent.get_func(ref _arrow.m_skill, _arrow.m_skill.bullet);
			_arrow.m_parent.calc_damage(ref func, target, false, _arrow.m_skill.growth, 1f, _arrow.m_skill.isCritical, KgUnit.eTowerType.eTYPE_ARCHER, null);
		}
		yield return StartCoroutine(co_wait_for_time(0.25f));
		_arrow.release(0f);
	}

	/// <summary>
	/// An arrow of the mass archer volley: it carries its own damage and hurts every monster
	/// within reach of where it lands.
	/// </summary>
	public IEnumerator co_finalize_mass_archer(BltArrow _arrow)
	{
		for (int i = MonProc.s_listMonster.Count - 1; i >= 0; --i)
		{
			MonProc monster = MonProc.s_listMonster[i];
			if (Agent.is_valid(monster) && !monster.m_isUnAttackable
				&& Vector3.Distance(_arrow.transform.localPosition, monster.transform.localPosition) <= Agent.c_reach)
				monster.damage(null, _arrow.get_damage(), KgUnit.eTowerType.eTYPE_ARCHER);
		}
		yield return StartCoroutine(co_wait_for_time(0.25f));
		_arrow.release(0f);
	}

	/// <summary>
	/// A shell landed (or its fire burns another tick): every monster on the ground within the
	/// bullet func's radius takes a hit that falls off from full at the centre to nothing at the
	/// edge. Flying monsters are out of a shell's reach.
	/// </summary>
	public void finalize_bomb(BltBomb _bomb)
	{
		if (!_bomb.m_parent)
			return;

		_FuncParam func = _bomb.m_parent.get_func(ref _bomb.m_skill, _bomb.m_skill.bullet);
		hit_around(_bomb.m_parent, ref func, ref _bomb.m_skill, _bomb.transform.localPosition, false, KgUnit.eTowerType.eTYPE_CANNON, null);
	}

	/// <summary>
	/// A magic ball or ray reached its target: it hits it, and with a radius in the bullet func
	/// every monster around it too, falling off to the edge as a shell's blast does.
	/// </summary>
	public void finalize_magic(BltMagic _magic)
	{
		Agent target = _magic.m_targetMon;
		if (!_magic.m_parent || !Agent.is_valid(target) || target.m_isUnAttackable)
			return;

		_FuncParam func = _magic.m_parent.get_func(ref _magic.m_skill, _magic.m_skill.bullet);
		if (func.param.ContainsKey("radius"))
			hit_around(_magic.m_parent, ref func, ref _magic.m_skill, target.transform.localPosition, true, KgUnit.eTowerType.eTYPE_MAGIC, _magic.gameObject);
		else
			_magic.m_parent.calc_damage(ref func, target, false, _magic.m_skill.growth, 1f, _magic.m_skill.isCritical, KgUnit.eTowerType.eTYPE_MAGIC, _magic.gameObject);
	}

	/// <summary>
	/// _owner's func hits every monster (flying ones too with _withFlying) within the func's
	/// radius of _center, from full at the centre to nothing at the edge.
	/// </summary>
	void hit_around(Agent _owner, ref _FuncParam _func, ref _AgentSkill _skill, Vector3 _center, bool _withFlying, KgUnit.eTowerType _type, GameObject _bullet)
	{
		// A func without a radius hits within 100 pixels.
		float radius = _owner.param_of(ref _func, "radius", 100f);
		for (int i = MonProc.s_listMonster.Count - 1; i >= 0; --i)
		{
			MonProc monster = MonProc.s_listMonster[i];
			if (!Agent.is_valid(monster) || monster.m_isUnAttackable || (monster.m_unitInfo.isFlying && !_withFlying))
				continue;
			float dist = Vector2.Distance(monster.transform.localPosition, _center);
			if (dist < radius)
				_owner.calc_damage(ref _func, monster, false, _skill.growth, (radius - dist) / radius, _skill.isCritical, _type, _bullet);
		}
	}
}
