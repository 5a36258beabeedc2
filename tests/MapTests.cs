/*
 * Follows the path from the lobby map into a stage and checks how stars unlock content. An open
 * gate leads to the map select, which sets the level, difficulty, stage path and next scene. Stars
 * saved for a map open the next gate and the harder difficulties. A Challenge clear counts 4
 * stars, and the next stage falls back to Story. The mission list offers only maps up to the next
 * one. BattleTests supplies the battle steps.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MapTests
{
	[Fact]
	public void J14_an_open_gate_leads_through_the_map_select_to_the_stage()
	{
		Phone.StartInLobby();
		// The open gate shows its portal and select mark; the locked one neither.
		string shown = Phone.Show();
		Assert.Contains("Gate1/Portal", shown);
		Assert.Contains("Gate1/Raw_Select", shown);
		Assert.DoesNotContain("Gate2/Portal", shown);
		// The locked gate cannot be clicked at all.
		Assert.False(Player.Click("Gate2/Body"));
		Phone.Click("Gate1/Body");
		PopupMapSelect select = Phone.Find<PopupMapSelect>();
		Assert.Equal("1. Forest road", select.m_title.text);
		// With no stars yet, the Challenge toggle at index 1 stays locked.
		Assert.False(select.m_toggleDifficulty[1].interactable);
		Phone.Click("popupMapSelect/Btn_Start");
		Assert.Equal(1, (int)Globals.instance().m_level);
		Assert.Equal(Globals.DIFFICULTY.Story, Globals.instance().m_eDifficulty);
		Assert.Equal("stage/stage1", BundleManager.instance().m_stagePath);
		Assert.Equal("play", LoadScene.m_nextScene);
		// The loading scene must follow within one second of pressing start.
		Assert.True(Phone.WaitFor(() => Engine.currentScene == "loading", 1));
	}

	[Fact]
	public void Stars_on_a_map_open_the_next_gate_and_the_harder_difficulties()
	{
		Phone.StartInLobby();
		// m_level picks the map that save_star records, here map 1.
		Globals.instance().m_level = 1;
		Globals.instance().save_star(2);
		// Two stars give no trophy; a third raises the trophy count to 1, opens gate 2 and shows
		// three stones, not four.
		Assert.Equal(0, (int)Globals.instance().curTrophy);
		Globals.instance().save_star(3);
		SceneLobby.instance().update_ui(true);
		Assert.True(SceneLobby.instance().m_mapGates[1].m_btnBody.interactable);
		string shown = Phone.Show();
		Assert.Contains("Gate1/Stones/Stone3", shown);
		Assert.DoesNotContain("Gate1/Stones/Stone4", shown);
		Assert.Equal(1, (int)Globals.instance().curTrophy);

		Phone.Click("Gate1/Body");
		PopupMapSelect select = Phone.Find<PopupMapSelect>();
		// Three stars open Challenge at index 1 but not the next difficulty at index 2.
		Assert.True(select.m_toggleDifficulty[1].interactable);
		Assert.False(select.m_toggleDifficulty[2].interactable);
		Phone.Click("Difficulty/Challenge");
		// Reopened, the map select starts again at Story.
		Phone.Click("popupMapSelect/Btn_Close");
		Phone.Click("Gate1/Body");
		Assert.True(select.m_toggleDifficulty[0].isOn);
		Assert.False(select.m_toggleDifficulty[1].isOn);
		Phone.Click("Difficulty/Challenge");
		BattleTests.Enter();
		Assert.Equal(Globals.DIFFICULTY.Challenge, Globals.instance().m_eDifficulty);
		// A Challenge game starts with 10 lives.
		Assert.Equal(10, (int)KgGameLogic.instance().m_curGameLife);

		// Whatever lives are left, a Challenge clear counts 4 stars, which opens Hard.
		BattleTests.DefendStage1();
		Assert.True(Phone.WaitFor(() => KgGameLogic.s_isGameOver, 90));
		Assert.Equal(4, (int)DataManager.instance().m_userData.m_listClearedStage[0].cnt);

		// The next stage has no stars yet: the loading scene brings it back to Story.
		Assert.True(Phone.WaitFor(() => Player.Click("Btn_Box"), 6));
		Assert.True(Phone.WaitFor(() => Player.Click("Btn_Next"), 6));
		Assert.True(Phone.WaitFor(() => KgGameLogic.instance() != null && KgGameLogic.instance().m_curLevelData.idLevel == 2, 20));
		Assert.Equal(Globals.DIFFICULTY.Story, Globals.instance().m_eDifficulty);
		Phone.NoErrors();
	}

	[Fact]
	public void The_mission_list_opens_only_maps_up_to_the_next_one()
	{
		Phone.StartInLobby();
		// With no map cleared, Map2's Go leaves the mission list open, while Map1's opens the map
		// select.
		Phone.Click("Menu/popupMission");
		Assert.Equal("Chapter 1", Phone.Text("Chapter1/TMP_Title"));
		Assert.Equal("2. Old bridge", Phone.Text("Map2/TMP_Name"));
		Phone.Click("Map2/Btn_Go");
		Assert.Equal("popupMission", PopupManager.instance().curPopup.name);
		Phone.Click("Map1/Btn_Go");
		Assert.Equal("popupMapSelect", PopupManager.instance().curPopup.name);
		Phone.NoErrors();
	}
}
