using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The battle: from the lobby's map select through the loading scene to the play scene, as a
/// player gets there, then the player's buttons and taps.
/// </summary>
public class BattleTests
{
	static KgGameLogic Logic => KgGameLogic.instance();
	static int Gold => Logic.get_game_gold();

	/// <summary>Map gate 1, then Start (or the infinity mode); the first start's story is skipped
	/// unless asked for.</summary>
	static void Play(string _button = "Btn_Start", bool _skipStory = true, string _save = null)
	{
		Phone.StartInLobby(_save);
		Phone.Click("Gate1/Body");
		Phone.Click(_button);
		Assert.True(Phone.WaitFor(() => Logic != null && Engine.currentScene == "play", 20), "no battle");
		Phone.Wait(0.2f);
		if (_skipStory && StoryTelling.instance().m_main.activeSelf)
			Phone.Click("Btn_Skip");
	}

	static Agent Build(int _site, string _tower)
	{
		Phone.Click("site" + _site);
		Phone.Click("Btn_" + _tower);
		return Tower(_site);
	}

	static Agent Tower(int _site) => GameObject.Find("tower" + _site)?.GetComponent<Agent>();

	/// <summary>Both taps of a two-tap button of the tower ring.</summary>
	static void Confirm(string _button)
	{
		Phone.Click(_button);
		Phone.Click(_button);
	}

	static void WaitWave(int _wave) => Assert.True(Phone.WaitFor(() => Logic.m_idCurWave >= _wave, 30));

	[Fact]
	public void J30_stage_1_starts_with_its_level_data_and_map()
	{
		Play();
		Assert.Equal(20, (int)Logic.m_curGameLife);
		Assert.Equal(400, Gold);
		Assert.Equal(2, Logic.m_curLevelData.listWaves.Count);
		Assert.Equal(100, (int)Logic.m_curLevelData.firstReward.subItem[0].count);
		Assert.Contains("txtGold (-560, 320) text \"400\"", Phone.Show());
		Assert.Contains("txtWave (-320, 320) text \"0/2\"", Phone.Show());
		Assert.Equal(new Vector2(1600, 900), Logic.m_mapPixelSize);
		Assert.All(new[] { "site1", "site2", "site3", "site4" }, s => Assert.NotNull(GameObject.Find(s).GetComponent<UnityEngine.UI.Button>()));
		Assert.Equal(new Vector3(0, -120), Logic.get_nearest_path_pos(new Vector3(0, -30)));
		Phone.NoErrors();
	}

	[Fact]
	public void J38_waves_send_monsters_down_the_path_and_leaks_cost_lives()
	{
		Play();
		Phone.Wait(4.5f);
		Assert.Empty(MonProc.s_listMonster);
		WaitWave(1);
		Phone.Wait(0.5f);
		MonProc first = MonProc.s_listMonster[0];
		Assert.Equal(120, first.transform.localPosition.y, 1);
		Assert.InRange(first.transform.localPosition.x, -640 + 80 * 0.4f, -640 + 80 * 0.7f);
		Assert.Equal(Vector3.right, first.get_direction());

		Assert.True(Phone.WaitFor(() => Logic.m_curGameLife < 20, 30));
		Assert.Equal(new Vector3(640, 120), first.transform.localPosition);
		Phone.Wait(3.5f);
		Assert.Equal(17, (int)Logic.m_curGameLife);
		Assert.Contains("txtLife (-440, 320) text \"17\"", Phone.Show());
		Phone.NoErrors();
	}

	[Fact]
	public void J31_a_site_offers_the_allowed_base_towers_and_builds_what_the_gold_covers()
	{
		Play();
		Phone.Click("site1");
		Assert.Equal(new[] { "70", "70", "120", "100" }, new[] { "AT_1", "BT_1", "CT_1", "MT_1" }.Select(t => Phone.Text("Btn_" + t + "/price")));
		Phone.Click("Btn_CT_1");
		Assert.IsType<CannonTower>(Tower(1));
		Assert.False(GameObject.Find("site1").GetComponent<UnityEngine.UI.Button>().enabled);
		Build(2, "CT_1");
		Assert.Equal(160, Gold);

		// A closed site first has to be bought; then the 110 gold left does not cover a cannon.
		Phone.Click("site4");
		Assert.Null(GameObject.Find("Btn_AT_1"));
		Phone.Click("Btn_Open");
		Assert.Equal(110, Gold);
		Assert.False(GameObject.Find("Btn_CT_1").GetComponent<UnityEngine.UI.Button>().interactable);
		Logic.m_scenePlay.on_btn_build("CT_1");
		Assert.Null(Tower(4));
		Assert.Equal(110, Gold);
		Phone.NoErrors();
	}
}
