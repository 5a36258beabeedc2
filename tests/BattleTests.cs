/*
 * Drives stage 1 of the battle the way a player would, through helper calls on a simulated phone,
 * and checks gold, lives, waves, towers, items, the pause menu, the win and lose screens, the
 * story, the tutorial and speed. Play starts in the lobby with an optional save and passes through
 * the map gate, then Enter taps a start button and waits for the play scene. The helpers Build,
 * Tower, Confirm and WaitWave all read the scene by object name. Each test starts its own battle.
 * Most tests end with Phone.NoErrors so that logged errors fail the test.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The battle: from the lobby's map select through the loading scene to the play scene, as a
/// player gets there, then the player's buttons and taps.
/// </summary>
public class BattleTests
{
	/// <summary>
	/// Read again on every use, so after a restart or a stage change it refers to the new logic
	/// object. The tests that keep the old one in a local compare the two to see the switch.
	/// </summary>
	static KgGameLogic Logic => KgGameLogic.instance();
	/// <summary>
	/// The battle's current gold; the price checks below are traced from the stage's starting 400.
	/// </summary>
	static int Gold => Logic.get_game_gold();

	/// <summary>Map gate 1, then Start (or the infinity mode) into the battle. _inLobby runs in the
	/// lobby first.</summary>
	internal static void Play(string _button = "popupMapSelect/Btn_Start", bool _skipStory = true, string _save = null, System.Action _inLobby = null)
	{
		// A null save is passed straight to StartInLobby; the tests that need state kept across
		// battles pass one from Phone.NewSave.
		Phone.StartInLobby(_save);
		// Runs before the gate is touched, so anything it changes (culture, research data) is
		// already in place when the stage data loads.
		_inLobby?.Invoke();
		Phone.Click("Gate1/Body");
		Enter(_button, _skipStory);
	}

	/// <summary>The open map select's start button, through the loading scene into the battle; the
	/// first start's story is skipped unless asked for.</summary>
	internal static void Enter(string _button = "popupMapSelect/Btn_Start", bool _skipStory = true)
	{
		Phone.Click(_button);
		// Waits up to 20 seconds for both a live logic instance and the play scene; either alone
		// is not taken as the battle having started.
		Assert.True(Phone.WaitFor(() => Logic != null && Engine.currentScene == "play", 20), "no battle");
		// Gives the story panel a moment to show before its active flag is read.
		Phone.Wait(0.2f);
		if (_skipStory && StoryTelling.instance().m_main.activeSelf)
			Phone.Click("Btn_Skip");
	}

	/// <summary>
	/// Returns the new tower, or null when the build did not happen (for example when gold is
	/// short), because Tower only finds objects named "tower" plus the site number.
	/// </summary>
	static Agent Build(int _site, string _tower)
	{
		Phone.Click("site" + _site);
		Phone.Click("Btn_" + _tower);
		// Looked up after the click, so it reflects whatever the build popup actually did.
		return Tower(_site);
	}

	/// <summary>
	/// The null-conditional gives null rather than throwing once a sold tower's object is gone.
	/// </summary>
	static Agent Tower(int _site) => GameObject.Find("tower" + _site)?.GetComponent<Agent>();

	/// <summary>Both taps of a two-tap button of the tower ring.</summary>
	static void Confirm(string _button)
	{
		// The first tap only arms the ring button; the second commits. J32 shows this: one tap on
		// Btn_Upgrade0 leaves the gold at 330, and the next tap takes the 110.
		Phone.Click(_button);
		Phone.Click(_button);
	}

	/// <summary>
	/// Waits up to 30 seconds for the current wave id to reach the given number; a later wave also
	/// passes.
	/// </summary>
	static void WaitWave(int _wave) => Assert.True(Phone.WaitFor(() => Logic.m_idCurWave >= _wave, 30));

	[Fact]
	public void J30_stage_1_starts_with_its_level_data_and_map()
	{
		Play();
		// Stage 1's level data: 20 lives, 400 gold, two waves and a first-clear reward of 100.
		Assert.Equal(20, (int)Logic.m_curGameLife);
		Assert.Equal(400, Gold);
		Assert.Equal(2, Logic.m_curLevelData.listWaves.Count);
		Assert.Equal(100, (int)Logic.m_curLevelData.firstReward.subItem[0].count);
		// Phone.Show lists UI objects as "name (x, y) kind content", and these lines check the
		// HUD's position and text.
		Assert.Contains("txtGold (-560, 320) text \"400\"", Phone.Show());
		Assert.Contains("txtWave (-320, 320) text \"0/2\"", Phone.Show());
		Assert.Equal(new Vector2(1500, 900), Logic.m_mapPixelSize);
		Assert.All(new[] { "site1", "site2", "site3", "site4" }, s => Assert.NotNull(GameObject.Find(s).GetComponent<UnityEngine.UI.Button>()));
		// A point 90 pixels above the path snaps down to the path at y = -120, the same spot the
		// barracks later stands by.
		Assert.Equal(new Vector3(0, -120), Logic.get_nearest_path_pos(new Vector3(0, -30)));
		Phone.NoErrors();

		// A phone whose locale writes 1,5 reads the data's 1.5 as one and a half all the same.
		var comma = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
		// The decimal and group separators are swapped against the invariant culture, so "1.5"
		// would be misread if parsing followed the current culture.
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		// The culture is set inside the lobby callback, before the stage data loads. The finally
		// restores the invariant culture even if Play throws, so later tests do not inherit the
		// comma culture.
		try { Play(_inLobby: () => System.Globalization.CultureInfo.CurrentCulture = comma); }
		finally { System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture; }
		// A wave delay and a tower's fire gap, both from the data, must still read as 1.5 after
		// loading under the comma culture.
		Assert.Equal(1.5f, Logic.m_curLevelData.listWaves[0].listPathAttacks[0].listAttacks[1].fDelay);
		Assert.Equal(1.5f, TowerInfoLoader.instance().get_data("MT_1").fBltGapTime);
	}

	[Fact]
	public void J38_waves_send_monsters_down_the_path_and_leaks_cost_lives()
	{
		Play();
		// The first wave has not started 4.5 seconds in, so no monsters exist yet.
		Phone.Wait(4.5f);
		Assert.Empty(MonProc.s_listMonster);
		WaitWave(1);
		Phone.Wait(0.5f);
		MonProc first = MonProc.s_listMonster[0];
		// Monsters enter along y = 120 from the left edge at -640.
		Assert.Equal(120, first.transform.localPosition.y, 1);
		// After 0.5 seconds at 80 pixels a second, a monster has moved about 40 pixels and sits
		// near x = -600. The window from -608 to -584 allows for frame timing.
		Assert.InRange(first.transform.localPosition.x, -640 + 80 * 0.4f, -640 + 80 * 0.7f);
		Assert.Equal(Vector3.right, first.get_direction());
		// At Story the monsters have three quarters of their hit points.
		Assert.Equal(30f, first.m_hp, 1);

		// The first leak happens when a monster reaches the right end of the path at (640, 120),
		// where the first one is asserted to stop.
		Assert.True(Phone.WaitFor(() => Logic.m_curGameLife < 20, 30));
		Assert.Equal(new Vector3(640, 120), first.transform.localPosition);
		Phone.Wait(3.5f);
		// Three leaks have happened by this point, one life each, which takes 20 lives down to 17.
		Assert.Equal(17, (int)Logic.m_curGameLife);
		Assert.Contains("txtLife (-440, 320) text \"17\"", Phone.Show());
		Phone.NoErrors();
	}

	[Fact]
	public void J31_a_site_offers_the_allowed_base_towers_and_builds_what_the_gold_covers()
	{
		Play();
		Phone.Click("site1");
		// The build popup shows the base price of every tower the level allows: archer 70,
		// barracks 70, cannon 120, magic 100.
		Assert.Equal(new[] { "70", "70", "120", "100" }, new[] { "AT_1", "BT_1", "CT_1", "MT_1" }.Select(t => Phone.Text("Btn_" + t + "/price")));
		Phone.Click("Btn_CT_1");
		Assert.IsType<CannonTower>(Tower(1));
		Assert.False(GameObject.Find("site1").GetComponent<UnityEngine.UI.Button>().enabled);
		// Two cannons at 120 each take 400 down to 160.
		Build(2, "CT_1");
		Assert.Equal(160, Gold);

		// A closed site first has to be bought; then the 110 gold left does not cover a cannon.
		Phone.Click("site4");
		Assert.Null(GameObject.Find("Btn_AT_1"));
		// Opening the closed site costs 50 (160 to 110), and only then are tower buttons offered
		// there.
		Phone.Click("Btn_Open");
		Assert.Equal(110, Gold);
		// The button is disabled, so the handler is called directly to check that the logic itself
		// also refuses.
		Assert.False(GameObject.Find("Btn_CT_1").GetComponent<UnityEngine.UI.Button>().interactable);
		Logic.m_scenePlay.on_btn_build("CT_1");
		Assert.Null(Tower(4));
		Assert.Equal(110, Gold);
		// Exactly its price is enough.
		Logic.update_gold(120);
		Logic.m_scenePlay.on_btn_build("CT_1");
		Assert.NotNull(Tower(4));
		// Gold stays at 110 after the refusal, then the gold is set to exactly the 120 price, and
		// the build leaves 0. This shows that update_gold sets the balance rather than adding to
		// it.
		Assert.Equal(0, Gold);
		Phone.NoErrors();
	}

	[Fact]
	public void J37_towers_shoot_arrows_shells_and_magic_and_kills_pay_gold()
	{
		Play();
		Build(1, "CT_1");
		Build(2, "MT_1");
		Phone.Click("site4");
		Phone.Click("Btn_Open");
		Build(4, "AT_1");
		// The spending adds up to 120 + 100 + 50 + 70 = 340, which leaves 60 of the 400.
		Assert.Equal(60, Gold);
		bool arrow = false, shell = false, magic = false, deadWalking = false;
		Assert.True(Phone.WaitFor(() =>
		{
			arrow |= Object.FindObjectsOfType<BltArrow>().Length > 0;
			shell |= Object.FindObjectsOfType<BltBomb>().Length > 0;
			magic |= Object.FindObjectsOfType<BltMagic>().Length > 0;
			// A monster back from the pool walks again, not in its death.
			deadWalking |= MonProc.s_listMonster.Any(m => !m.is_dead() && m.m_skeletonUnit.state.GetCurrent(0)?.ToString() == "death");
			return KgGameLogic.s_isGameOver;
		}, 60));
		Assert.True(arrow && shell && magic);
		Assert.False(deadWalking);
		int leaked = 20 - Logic.m_curGameLife;
		// The assertion holds when the stage sends six monsters in all and each kill pays 10. For
		// example, two leaks leave 60 + 40 = 100.
		Assert.Equal(60 + 10 * (6 - leaked), Gold);
		Phone.NoErrors();
	}

	[Fact]
	public void An_arrow_led_ahead_of_a_monster_that_stops_still_hits_it()
	{
		Play();
		Agent archer = Build(1, "AT_1");
		Assert.True(Phone.WaitFor(() => Object.FindObjectsOfType<BltArrow>().Length > 0, 30));
		BltArrow arrow = Object.FindObjectsOfType<BltArrow>()[0];
		// The arrow's target is cast to a monster, since in this battle arrows only hit monsters.
		MonProc target = (MonProc)arrow.m_target;
		float hp = target.m_hp;
		// Once the arrow has aimed ahead of it, the monster is blocked as a soldier blocks it.
		Phone.Wait(0.1f);
		// Adding an opponent to the monster is what blocks it, and that changes its course after
		// the arrow has already led its aim.
		target.m_opponents.Add(archer);
		Assert.True(Phone.WaitFor(() => !arrow.gameObject.activeSelf, 5));
		// Either outcome counts: the arrow did damage, or the monster was already killed.
		Assert.True(target.m_hp < hp || target.is_dead());
		Phone.NoErrors();
	}

	[Fact]
	public void Barracks_soldiers_block_a_monster_and_fight_it_and_a_fallen_one_comes_back_to_its_post()
	{
		Play();
		BarrackTower barracks = (BarrackTower)Build(2, "BT_1");
		Phone.Wait(2);
		Warrior[] soldiers = Object.FindObjectsOfType<Warrior>();
		// A barracks keeps three soldiers at first, and they stand by on the path point below the
		// site at (0, -120).
		Assert.Equal(3, soldiers.Length);
		Assert.Equal(new Vector3(0, -120), barracks.m_vStandByPos);
		float[] posts = soldiers.Select(w => w.m_vGuardPos.x).OrderBy(x => x).ToArray();
		// The soldier on the leftmost post is killed outright with a null attacker and 1000
		// damage.
		soldiers.First(w => w.m_vGuardPos.x == posts[0]).damage(null, 1000f);
		Phone.Wait(2);
		Assert.Equal(2, Object.FindObjectsOfType<Warrior>().Length);
		Phone.Wait(9);
		// About 11 seconds later a replacement is back, and the set of guard x positions matches
		// the original, so it took the fallen soldier's post.
		Assert.Equal(posts, Object.FindObjectsOfType<Warrior>().Select(w => w.m_vGuardPos.x).OrderBy(x => x));
		// A blocked monster is found by having exactly one opponent, which is the soldier fighting
		// it.
		Assert.True(Phone.WaitFor(() => MonProc.s_listMonster.Any(m => m.m_opponents.Count == 1), 30));
		MonProc blocked = MonProc.s_listMonster.First(m => m.m_opponents.Count == 1);
		Warrior soldier = (Warrior)blocked.m_opponents[0];
		Phone.Wait(3);
		// A blocked monster has a move speed of 0, and its soldier has taken damage.
		Assert.Equal(0f, blocked.get_move_speed());
		Assert.True(soldier.m_hp < 50);
		int gold = Gold;
		Assert.True(Phone.WaitFor(() => blocked.is_dead(), 10));
		// The kill pays at least 10; other kills made while waiting can add more.
		Assert.True(Gold >= gold + 10);
		Phone.NoErrors();
	}

	[Fact]
	public void J32_upgrade_then_pick_a_branch_the_level_allows()
	{
		Play();
		Build(1, "AT_1");
		Phone.Click("tower1");
		// Only the straight upgrade costs 110 at grade 1; no second branch button exists yet.
		Assert.Equal("110", Phone.Text("Btn_Upgrade0/price"));
		Assert.Null(GameObject.Find("Btn_Upgrade1"));
		Phone.Click("Btn_Upgrade0");
		// The first tap arms the upgrade and costs nothing, so the gold is still 330 (400 - 70).
		Assert.Equal(330, Gold);
		Phone.Click("Btn_Upgrade0");
		Assert.Equal("AT_2", Tower(1).m_strDataKey);
		// Upgrading to AT_2 costs 110, so 330 becomes 220.
		Assert.Equal(220, Gold);

		// The level leaves AT_4 out, so of the two branches only AT_3 can be bought.
		Phone.Click("tower1");
		Assert.True(GameObject.Find("Btn_Upgrade1/lock").activeSelf);
		Assert.False(GameObject.Find("Btn_Upgrade1").GetComponent<UnityEngine.UI.Button>().interactable);
		Confirm("Btn_Upgrade0");
		Assert.Equal("AT_3", Tower(1).m_strDataKey);
		Assert.Equal(3, Tower(1).m_grade);
		// AT_3 costs 160, so 220 becomes 60, and the tower reaches grade 3.
		Assert.Equal(60, Gold);
		Phone.NoErrors();
	}

	[Fact]
	public void J33_a_tower_skill_takes_its_price_and_stops_at_its_max_level()
	{
		Play();
		Build(1, "AT_1");
		Phone.Click("tower1");
		Confirm("Btn_Upgrade0");
		Phone.Click("tower1");
		Confirm("Btn_Upgrade0");
		Assert.Equal(60, Gold);

		// refresh_ui never shows the skill buttons, so their handlers are called as the button would.
		Phone.Click("tower1");
		PopupTowerUpgrade ring = Phone.Find<PopupTowerUpgrade>();
		// Each skill handler needs two calls, like the ring's two-tap buttons; the first only arms
		// it.
		ring.on_btn_skill_upgrade_1();
		ring.on_btn_skill_upgrade_1();
		// One skill level costs 50 (60 down to 10), and the level goes from -1 in AT_3's data to 0
		// on this tower, so the tower's info is its own copy.
		Assert.Equal(10, Gold);
		Assert.Equal(0, Tower(1).m_unitInfo.arrOpenSkillLevel[0]);
		Assert.Equal(-1, TowerInfoLoader.instance().get_data("AT_3").info.arrOpenSkillLevel[0]);
		// Gold short of the price buys no level.
		Phone.Click("tower1");
		ring.on_btn_skill_upgrade_1();
		ring.on_btn_skill_upgrade_1();
		Assert.Equal(10, Gold);
		Assert.Equal(0, Tower(1).m_unitInfo.arrOpenSkillLevel[0]);

		Logic.update_gold(1000);
		for (int i = 0; i < 4; i++)
		{
			Phone.Click("tower1");
			ring.on_btn_skill_upgrade_1();
			ring.on_btn_skill_upgrade_1();
		}
		// Levels 0 to 2, one for each of the skill's three values.
		Assert.Equal(2, Tower(1).m_unitInfo.arrOpenSkillLevel[0]);
		// The four rounds buy only levels 1 and 2, at 50 each, so 100 of the 1000 is spent and the
		// fourth round buys nothing.
		Assert.Equal(1000 - 2 * 50, Gold);
		Phone.NoErrors();
	}

	[Fact]
	public void J35_selling_refunds_the_price_before_the_first_wave_and_the_sell_price_after()
	{
		Play();
		Build(1, "AT_1");
		Phone.Click("tower1");
		Assert.Equal("+70", Phone.Text("Btn_Sell/price"));
		Confirm("Btn_Sell");
		Phone.Wait(0.1f);
		Assert.Null(Tower(1));
		// Before the first wave the full 70 comes back (330 + 70 = 400), and the site button is
		// enabled again.
		Assert.Equal(400, Gold);
		Assert.True(GameObject.Find("site1").GetComponent<UnityEngine.UI.Button>().enabled);

		Build(1, "AT_1");
		WaitWave(1);
		Phone.Click("tower1");
		Confirm("Btn_Sell");
		// After a wave has started, a sale gives back 50: 400 - 70 = 330, then 330 + 50 = 380.
		Assert.Equal(380, Gold);
		Phone.NoErrors();
	}

	[Fact]
	public void J36_the_rally_point_moves_where_the_map_is_touched_within_range()
	{
		Play();
		BarrackTower barracks = (BarrackTower)Build(2, "BT_1");
		Phone.Click("tower2");
		Phone.Click("Btn_Patrol");
		Phone.Wait(0.2f);
		Assert.Equal(KgGameLogic.E_WAIT_TOUCH.EWAIT_RESET_BARRACK_POS, Logic.get_touch_mode());
		Assert.True(barracks.m_area.activeSelf);
		// Screen coordinates have their origin at the bottom left of a 1280 by 720 screen, so a
		// tap at (740, 300) lands on the map's local point (100, -60).
		Input.Tap(640 + 100, 360 - 60);
		Phone.Wait(0.1f);
		Assert.Equal(new Vector3(100, -60), barracks.m_vStandByPos);
		Phone.Wait(3);
		// A soldier stands a little off the rally point, not on it, so the check looks for one at
		// (84, -52).
		Assert.Contains(Object.FindObjectsOfType<Warrior>(), w => w.transform.localPosition == new Vector3(84, -52));

		// A touch out of range calls the move off, as does the cancel button.
		Phone.Click("tower2");
		Phone.Click("Btn_Patrol");
		Phone.Wait(0.2f);
		// The tap maps to (500, -300) on the map, beyond the barracks' range, and it ends the
		// waiting touch mode without moving the rally point.
		Input.Tap(640 + 500, 360 + 300);
		Phone.Wait(0.1f);
		Assert.Equal(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE, Logic.get_touch_mode());
		Phone.Click("tower2");
		Phone.Click("Btn_Patrol");
		Phone.Wait(0.2f);
		Phone.Click("Btn_CancelRally");
		Assert.Equal(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE, Logic.get_touch_mode());
		Assert.Equal(new Vector3(100, -60), barracks.m_vStandByPos);
		Phone.NoErrors();
	}

	[Fact]
	public void J34_the_infinity_level_up_of_a_final_tower_costs_the_price_it_shows()
	{
		Play("Btn_Infinity");
		Assert.Equal("infinity", (string)Globals.instance().m_mode);
		// The infinity mode starts with 800 gold instead of the story mode's 400.
		Assert.Equal(800, Gold);
		Build(1, "MT_1");
		Phone.Click("tower1");
		Confirm("Btn_Upgrade0");
		// The magic tower's 100 and its upgrade's 150 take 800 down to 550.
		Assert.Equal(550, Gold);
		Phone.Click("tower1");
		Assert.Equal("150", Phone.Text("Btn_Infinity/price"));
		Logic.update_gold(150);
		Confirm("Btn_Infinity");
		Assert.Equal(0, Gold);
		Assert.Equal(1, (int)Tower(1).m_infinityLevel);
		Phone.Click("tower1");
		// After one infinity level the shown price grows from 150 to 160.
		Assert.Equal("160", Phone.Text("Btn_Infinity/price"));
		Phone.NoErrors();
	}

	[Fact]
	public void J39_a_new_monster_goes_to_the_list_and_its_info_pauses_the_battle()
	{
		Play();
		WaitWave(1);
		Phone.Wait(0.5f);
		// Tapping the HUD's new-monster entry (imgBG) opens the info popup and pauses the battle.
		// The popup shows the monster's full 40 hit points, not the reduced 30 a Story monster has
		// in the field.
		Phone.Click("imgBG");
		Assert.True(KgGameLogic.is_game_paused());
		Assert.Equal("Goblin", Phone.Text("popupMonInfo/name"));
		Assert.Equal("40", Phone.Text("popupMonInfo/hp"));
		Assert.Contains("popupMonInfo/spine (0, 0) spine idle", Phone.Show());
		Phone.Click("popupMonInfo/spine");
		Assert.DoesNotContain("popupMonInfo/spine (0, 0) spine idle", Phone.Show());
		// Every action motion of the skeleton (walk, attack, hit) comes up, the last one too.
		Random.InitState(1);
		var motions = new System.Collections.Generic.HashSet<string>();
		for (int i = 0; i < 20; i++)
		{
			Phone.Click("popupMonInfo/spine");
			// The motion name is the last word of the spine line in the Show output.
			motions.Add(Phone.Show().Split('\n').First(l => l.Contains("popupMonInfo/spine ")).Split(' ').Last());
		}
		Assert.Equal(3, motions.Count);
		Vector3 pos = MonProc.s_listMonster[0].transform.localPosition;
		Phone.Wait(1);
		// While paused, the first monster does not move.
		Assert.Equal(pos, MonProc.s_listMonster[0].transform.localPosition);
		Phone.Click("popupMonInfo/Btn_Close");
		Assert.False(KgGameLogic.is_game_paused());
		// Closing the popup clears the new-monster list.
		Assert.Empty(Logic.m_newMonList.m_curMonList);
		Phone.Wait(0.5f);
		Assert.NotEqual(pos, MonProc.s_listMonster[0].transform.localPosition);
		// A monster seen once is not new again.
		Phone.Wait(3);
		Assert.Empty(Logic.m_newMonList.m_curMonList);
		Phone.NoErrors();
	}

	[Fact]
	public void J40_kills_earn_spirit_points_that_summon_the_decks_spirit()
	{
		Play();
		Build(1, "AT_1");
		Build(2, "CT_1");
		Build(3, "MT_1");
		UnityEngine.UI.Button summon = GameObject.Find("Hon1/Btn_Summon").GetComponent<UnityEngine.UI.Button>();
		Assert.False(summon.interactable);
		// Spirit points come from kills, and the summon button turns on at 20 points.
		Assert.True(Phone.WaitFor(() => Logic.m_honPoint >= 20, 40));
		Assert.True(summon.interactable);
		// The tutorial's last pointer, then its end.
		Assert.Equal("Your kills earned spirit points: summon a spirit.", Phone.Text("Tutorial/ment/text"));
		int points = Logic.m_honPoint;
		Phone.Click("Hon1/Btn_Summon");
		// Summoning costs 20 points, and it also ends the tutorial, stored in PlayerPrefs under
		// TutStep.
		Assert.Equal(points - 20, Logic.m_honPoint);
		Assert.Equal((int)TutorialProc.STEP.FIN, PlayerPrefs.GetInt("TutStep"));
		Assert.Null(GameObject.Find("Tutorial/ment"));
		Warrior spirit = Object.FindObjectsOfType<Warrior>().Single();
		Assert.Equal("mon13", spirit.m_strDataKey);
		// The summoned spirit guards the path's end, where monsters leak.
		Assert.Equal(new Vector3(640, 120), spirit.m_vGuardPos);
		Assert.Equal("1", Phone.Text("Hon1/countBG/count"));

		// The second slot is past the player's slot limit.
		Phone.Click("Hon2/disable");
		Assert.Contains("text \"Upgrade the spirit slot first.\"", Phone.Show());
		Phone.NoErrors();
	}

	[Fact]
	public void J41_a_bomb_bought_in_the_battle_shop_falls_where_the_map_is_touched()
	{
		Play();
		// The gems are set directly; one bomb costs 10, so 15 becomes 5, and the buy button is
		// then disabled.
		Globals.instance().curGems = 15;
		Phone.Click("Btn_Item1");
		Assert.True(KgGameLogic.is_game_paused());
		Phone.Click("Btn_Buy1");
		Assert.Equal(5, (int)Globals.instance().curGems);
		Assert.Equal("1", Phone.Text("Btn_Item1/count"));
		Assert.False(GameObject.Find("Btn_Buy1").GetComponent<UnityEngine.UI.Button>().interactable);
		// Calling the handler past the disabled button shows that the logic also refuses, with a
		// message and no change to the gems.
		Phone.Find<PopupInGameShop>().on_btn_buy_1();
		Assert.Equal(5, (int)Globals.instance().curGems);
		Assert.Contains("text \"Not enough gems.\"", Phone.Show());
		Phone.Click("popupInGameShop/Btn_Close");
		Assert.False(KgGameLogic.is_game_paused());

		WaitWave(1);
		Phone.Wait(2);
		Phone.Click("Btn_Item1");
		Assert.Equal(KgGameLogic.E_WAIT_TOUCH.EWAIT_USE_ITEM, Logic.get_touch_mode());
		MonProc target = MonProc.s_listMonster[0];
		// The tap leads the monster by 0.55 seconds of its 80 pixels-a-second walk, 44 pixels
		// ahead, so the falling bomb meets it.
		Vector3 at = target.transform.localPosition + target.get_direction() * 80 * 0.55f;
		Input.Tap(640 + at.x, 360 + at.y);
		Assert.True(Phone.WaitFor(() => target.is_dead(), 2));
		// The kill pays 10 on top of the starting 400, and the one bomb is used up.
		Assert.Equal(410, Gold);
		Assert.Equal("0", Phone.Text("Btn_Item1/count"));

		// A blast that kills a monster still reaches the one behind it.
		DataManager.instance().m_userData.add_item(new ItemUserData(3, "InGame", 1, 0));
		Phone.Wait(1.5f);
		Phone.Click("Btn_Item3");
		// The tap between two living monsters must kill both.
		MonProc[] two = MonProc.s_listMonster.Where(m => !m.is_dead()).Take(2).ToArray();
		at = (two[0].transform.localPosition + two[1].transform.localPosition) / 2;
		Input.Tap(640 + at.x, 360 + at.y);
		Assert.True(Phone.WaitFor(() => two[0].is_dead() && two[1].is_dead(), 2));

		// With none left the button opens the shop again; its five-pack gives five.
		Globals.instance().curGems = 40;
		Phone.Click("Btn_Item1");
		Phone.Click("Btn_Buy5");
		// A five-pack costs 40 gems and adds five bombs to the button's count.
		Assert.Equal(0, (int)Globals.instance().curGems);
		Assert.Equal("5", Phone.Text("Btn_Item1/count"));
		Phone.Click("popupInGameShop/Btn_Close");

		// A bomb with no five-pack in the shop is offered singly.
		Phone.Click("Btn_Item2");
		Assert.Null(GameObject.Find("Btn_Buy5"));
		Phone.NoErrors();
	}

	[Fact]
	public void J42_a_gold_pile_pays_once()
	{
		Play();
		Phone.Click("farm1");
		// A gold pile pays 20 once, and then its object is gone.
		Assert.Equal(420, Gold);
		Assert.Null(GameObject.Find("farm1"));
		Phone.NoErrors();
	}

	[Fact]
	public void J43_the_map_zooms_with_the_buttons_and_pans_with_a_drag()
	{
		Play();
		Transform map = GameObject.Find("Map").transform;
		Phone.Click("Btn_ZoomMax");
		Assert.Equal(1.5f, map.localScale.x);
		Phone.Click("Btn_ZoomMin");
		// The smallest zoom fits the 1500-pixel map width into the 1280-pixel screen.
		Assert.Equal(1280f / 1500f, map.localScale.x, 3);
		Phone.Click("Btn_Zoom1");
		Assert.Equal(1f, map.localScale.x);

		Phone.Click("site1");
		Transform popup = GameObject.Find("popupBuild").transform;
		Vector3 popupPos = popup.localPosition;
		// The first 10 pixels of a drag only tell it from a tap.
		Assert.True(Player.Execute("drag 600 360 60 0", TextWriter.Null));
		// A 60-pixel drag moves the map 50, and an open popup moves with it.
		Assert.Equal(50, map.localPosition.x, 1);
		Assert.Equal(popupPos.x + 50, popup.localPosition.x, 1);
		// The map stops at the edge of its pan range (160 at this scale).
		Assert.True(Player.Execute("drag 660 360 300 0", TextWriter.Null));
		// The second drag would carry the map to 350, but it stops at the pan limit.
		Assert.InRange(map.localPosition.x, 150f, 160f);

		// A zoomed map still puts a tower on the site that was touched.
		Phone.Click("Btn_ZoomMax");
		Vector3 site = GameObject.Find("site2").transform.position;
		Vector3 tower = Build(2, "AT_1").transform.position;
		// The world positions of the site and the new tower match at 1.5 times zoom, so the touch
		// was turned into the right site.
		Assert.Equal(site.x, tower.x, 1);
		Assert.Equal(site.y, tower.y, 1);
		Phone.NoErrors();
	}

	[Fact]
	public void J44_pause_freezes_the_battle_resume_goes_on_restart_and_quit_leave_it()
	{
		Play();
		Build(1, "AT_1");
		Assert.True(Phone.WaitFor(() => Object.FindObjectsOfType<BltArrow>().Length > 0, 20));
		Phone.Click("Btn_Pause");
		// Pausing logs an interstitial ad call, read from Engine.Log.
		Assert.Contains("Android Ads.ShowInteractionAd()", Engine.Log);
		Vector3 pos = MonProc.s_listMonster[0].transform.localPosition;
		Transform arrow = Object.FindObjectsOfType<BltArrow>()[0].transform;
		Vector3 arrowPos = arrow.localPosition;
		Phone.Wait(1);
		Assert.Equal(pos, MonProc.s_listMonster[0].transform.localPosition);
		Assert.Equal(arrowPos, arrow.localPosition);
		Phone.Click("Btn_Resume");
		Phone.Wait(0.5f);
		Assert.NotEqual(pos, MonProc.s_listMonster[0].transform.localPosition);

		KgGameLogic before = Logic;
		Phone.Click("Btn_Pause");
		Phone.Click("Btn_Restart");
		// A restart makes a new logic instance, so the test waits for Logic to differ from the
		// saved one.
		Assert.True(Phone.WaitFor(() => Logic != null && Logic != before, 15));
		Phone.Wait(0.5f);
		// After a restart no wave has started, and the battle is not paused.
		Assert.Equal(UnitId.NONE, (int)Logic.m_idCurWave);
		Assert.False(KgGameLogic.is_game_paused());

		Phone.Click("Btn_Pause");
		Phone.Click("Btn_Quit");
		Assert.True(Phone.WaitFor(() => SceneLobby.instance() != null, 15));
		Phone.NoErrors();
	}

	/// <summary>
	/// Archer, cannon and magic towers on sites 1 to 3 cost 290 of the 400. The tests show this
	/// holds stage 1 for three stars from full lives, and for two when started late.
	/// </summary>
	internal static void DefendStage1()
	{
		Build(1, "AT_1");
		Build(2, "CT_1");
		Build(3, "MT_1");
	}

	[Fact]
	public void J45_a_win_grants_the_stars_and_rewards_and_next_opens_stage_2()
	{
		string save = Phone.NewSave();
		Play(_save: save);
		int lobbyGold = Globals.instance().curGold;
		DefendStage1();
		Assert.True(Phone.WaitFor(() => KgGameLogic.s_isGameOver, 60));
		Phone.Wait(0.1f);
		Assert.True(GameObject.Find("popupWin") != null);
		// No leaks before the win gives three stars, recorded in both the logic and the saved
		// cleared-stage list.
		Assert.Equal(3, (int)Logic.m_cntClearStar);
		Assert.Equal(3, (int)DataManager.instance().m_userData.m_listClearedStage[0].cnt);
		Assert.Equal("1", (string)DataManager.instance().m_userData.m_coupon["Achieve_story_1"]);
		// The win pays lobby gold in a range from 150 to 179 over the gold at the battle's start.
		Assert.InRange(Globals.instance().curGold - lobbyGold, 150, 179);

		ItemUserData random = Assert.Single(Logic.m_randomRewards);
		// A random reward is one item, or five when it is Cash.
		Assert.Equal(random.type == "Cash" ? 5 : 1, (int)random.cnt);
		// Btn_Box may not be tappable at first, so the tap is retried until it succeeds or 6
		// seconds pass.
		Assert.True(Phone.WaitFor(() => Player.Click("Btn_Box"), 6));
		Assert.Equal(3, Phone.Show().Split('\n').Count(l => l.Contains("sprite UI_Star")));
		Assert.True(Phone.WaitFor(() => GameObject.Find("Btn_Next").GetComponent<UnityEngine.UI.Button>().interactable, 5));
		Assert.Equal(3, GameObject.Find("popupWin/body").GetComponentsInChildren<ItemCard>().Length);
		Phone.Click("Btn_Next");
		// The Next button takes a single tap; a second one finds nothing to click.
		Assert.False(Player.Click("Btn_Next"), "a second tap on Next");
		Assert.True(Phone.WaitFor(() => Logic != null && Logic.m_curLevelData.idLevel == 2, 20));
		Phone.Wait(0.5f);
		// Stage 2 has 15 lives and does not offer the magic tower.
		Assert.Equal(15, (int)Logic.m_curGameLife);
		Phone.Click("site1");
		Assert.Null(GameObject.Find("Btn_MT_1"));
		Phone.NoErrors();

		// A fresh lobby start from the same save must still hold the clear and the achievement.
		Phone.StartInLobby(save);
		Assert.Equal("1", (string)DataManager.instance().m_userData.m_coupon["Achieve_story_1"]);
		Assert.Equal(3, (int)DataManager.instance().m_userData.m_listClearedStage[0].cnt);
	}

	[Fact]
	public void Stars_come_from_the_lives_left()
	{
		Play();
		// Three leaks happen before any tower is built, so the win cannot keep more than 17 lives.
		Assert.True(Phone.WaitFor(() => Logic.m_curGameLife == 17, 40));
		DefendStage1();
		Assert.True(Phone.WaitFor(() => KgGameLogic.s_isGameOver, 40));
		Assert.InRange((int)Logic.m_curGameLife, 10, 17);
		// Ending with 10 to 17 lives gives two stars.
		Assert.Equal(2, (int)Logic.m_cntClearStar);
		Assert.Equal(2, (int)DataManager.instance().m_userData.m_listClearedStage[0].cnt);
		Phone.NoErrors();
	}

	[Fact]
	public void J46_at_zero_lives_a_continue_for_gems_refills_them_and_needs_the_gems()
	{
		Play("Btn_Infinity");
		Assert.True(Phone.WaitFor(() => GameObject.Find("popupLose") != null, 60));
		Assert.True(KgGameLogic.is_game_paused());
		// A loss saves the wave reached in the infinity mode under wave_infinity, as text.
		Assert.Equal(Logic.m_idCurWave.ToString(), (string)DataManager.instance().m_userData.m_seure["wave_infinity"]);
		// The first continue costs 30 gems, and the back button does not close the lose popup.
		Assert.Equal("-30", Phone.Text("Btn_Continue/txtFee"));
		Phone.Back();
		Assert.NotNull(GameObject.Find("popupLose"));
		Globals.instance().curGems = 20;
		Phone.Click("Btn_Continue");
		// With 20 gems the continue is refused, and the gems and the popup both stay.
		Assert.Equal(20, (int)Globals.instance().curGems);
		Assert.Contains("text \"Not enough gems.\"", Phone.Show());
		Assert.NotNull(GameObject.Find("popupLose"));
		KgGameLogic lost = Logic;
		Phone.Click("popupLose/Btn_Retry");
		// A retry starts a new battle, and the test waits up to 80 seconds for it to be lost
		// again.
		Assert.True(Phone.WaitFor(() => Logic != null && Logic != lost && GameObject.Find("popupLose") != null, 80));

		Globals.instance().curGems = 30;
		Phone.Click("Btn_Continue");
		Assert.Equal(0, (int)Globals.instance().curGems);
		// A paid continue takes the 30 gems, refills to 5 lives, unpauses the battle and counts
		// one continue in a static.
		Assert.Equal(5, (int)Logic.m_curGameLife);
		Assert.False(KgGameLogic.is_game_paused());
		Assert.Null(GameObject.Find("popupLose"));
		Assert.Equal(1, KgGameLogic.s_continueCount);
		Phone.Wait(0.1f);
		Assert.Equal("5", Phone.Text("txtLife"));

		// Restarted, the battle's first continue costs the first fee again; a shorter run keeps the
		// best wave.
		KgGameLogic first = Logic;
		Phone.Click("Btn_Pause");
		Phone.Click("popupPause/Btn_Restart");
		Assert.True(Phone.WaitFor(() => Logic != null && Logic != first, 20));
		DataManager.instance().m_userData.m_seure["wave_infinity"] = "99";
		Assert.True(Phone.WaitFor(() => GameObject.Find("popupLose") != null, 60));
		Assert.Equal("-30", Phone.Text("Btn_Continue/txtFee"));
		// The restarted run is shorter than the saved best, so the 99 stays in the saved value.
		Assert.Equal("99", (string)DataManager.instance().m_userData.m_seure["wave_infinity"]);
		Phone.Click("popupLose/Btn_Quit");
		Assert.True(Phone.WaitFor(() => SceneLobby.instance() != null, 15));
		Assert.False(KgGameLogic.is_game_paused());
		Phone.NoErrors();
	}

	[Fact]
	public void J47_the_first_start_of_stage_1_plays_its_story()
	{
		Play(_skipStory: false);
		// The HUD is hidden while the story plays and shown once it ends.
		Assert.Null(GameObject.Find("txtGold"));
		Assert.Equal("Monsters are coming down the road!", Phone.Text("Story/main/box/ment"));
		Assert.Equal("Hero", Phone.Text("Story/main/box/name"));
		Phone.Click("Btn_Next");
		Phone.Wait(1);
		Assert.Equal("Build towers beside the road and hold them off.", Phone.Text("Story/main/box/ment"));
		Phone.Click("Btn_Next");
		Phone.Wait(0.2f);
		Assert.False(StoryTelling.instance().m_main.activeSelf);
		Assert.NotNull(GameObject.Find("txtGold"));
		WaitWave(1);
		Phone.NoErrors();
	}

	[Fact]
	public void J48_the_tutorial_points_to_a_site_then_to_the_wave_call_once()
	{
		string save = Phone.NewSave();
		Play("Btn_Infinity", _save: save);
		// A first battle in the infinity mode shows no tutorial, and it leaves the story-mode
		// tutorial for later.
		Assert.Null(GameObject.Find("Tutorial/ment"));

		Play(_skipStory: false, _save: save);
		Phone.Click("Btn_Skip");
		Assert.Equal("Touch a build site to build a tower.", Phone.Text("Tutorial/ment/text"));
		Build(1, "AT_1");
		Assert.Equal("Call the first wave when you are ready.", Phone.Text("Tutorial/ment/text"));
		WaitWave(1);
		Assert.Null(GameObject.Find("Tutorial/ment"));
		Phone.Click("Btn_CallWave");
		Phone.Wait(0.1f);
		// Calling the wave early moves the current wave from 1 to 2. The tutorial stays at its
		// call-wave step, which makes the third battle show no tutorial.
		Assert.Equal(2, (int)Logic.m_idCurWave);
		Assert.Equal((int)TutorialProc.STEP.PNT_CALL_WAVE, PlayerPrefs.GetInt("TutStep"));

		Play(_save: save);
		Assert.False(StoryTelling.instance().m_main.activeSelf);
		Assert.Null(GameObject.Find("Tutorial/ment"));
		Phone.NoErrors();
	}

	[Fact]
	public void The_speed_button_doubles_the_battle_clock_and_is_kept()
	{
		string save = Phone.NewSave();
		Play(_save: save);
		Phone.Click("Btn_Speed");
		Assert.Equal(2f, KgGameLogic.get_game_speed());
		// At double speed the first wave arrives within 2.6 seconds; at normal speed it had not
		// arrived 4.5 seconds in.
		Assert.True(Phone.WaitFor(() => Logic.m_idCurWave == 1, 2.6f));
		Phone.Wait(0.2f);
		Transform first = MonProc.s_listMonster[0].transform;
		float x = first.localPosition.x;
		Phone.Wait(1);
		// The monster covers 160 pixels in one real second at twice its 80 pixels a second.
		Assert.Equal(160, first.localPosition.x - x, 1);

		Play(_save: save);
		// A new battle from the same save starts at the kept speed.
		Assert.Equal(2f, KgGameLogic.get_game_speed());
		Phone.NoErrors();
	}

	[Fact]
	public void Tower_research_cuts_the_price_and_widens_the_range_in_battle_and_arms_the_soldiers()
	{
		Play(_inLobby: () =>
		{
			DataManager.instance().add_upgrade_user_data(1, "Archer", 2);
			DataManager.instance().add_upgrade_user_data(2, "Archer", 1);
			DataManager.instance().add_upgrade_user_data(3, "Barrack", 1);
		});
		Phone.Click("site1");
		// Archer research cuts the archer's price by a tenth, from 70 to 63, so building leaves
		// 337. The sell refund before the first wave is the reduced price, and the barracks price
		// is unchanged.
		Assert.Equal("63", Phone.Text("Btn_AT_1/price"));
		Assert.Equal("70", Phone.Text("Btn_BT_1/price"));
		Phone.Click("Btn_AT_1");
		Assert.Equal(337, Gold);
		Phone.Click("tower1");
		Assert.Equal("+63", Phone.Text("Btn_Sell/price"));
		Phone.Click("Btn_Upgrade0");
		// With range research, the range circle's scale is AT_2's 240 widened by a tenth, over
		// 200.
		Assert.Equal(240 * 1.1f / 200, GameObject.Find("range").transform.localScale.x, 3);

		// The barracks' attack research is its soldiers' attack.
		Build(2, "BT_1");
		// The soldiers' stat rate is a private field of Agent, so it is read by reflection.
		var statRate = typeof(Agent).GetField("m_statRate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		Assert.All(Object.FindObjectsOfType<Warrior>(), w => Assert.Equal(0.1f, ((_UnitCurStatRate)statRate.GetValue(w)).fAttackP, 3));
		Phone.NoErrors();
	}
}
