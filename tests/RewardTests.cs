/*
 * Drives the daily reward popup and the story stages through Phone clicks. OpenRewards and Close
 * wrap each look at the popup. WinStage plays one stage to its end, goes back to the lobby and
 * reports whether the win carried the first-clear reward. Saved date fields such as first7Time and
 * daily_time are set back so that a later open sees days as passed, and restarts on the same save
 * folder show that claims are kept.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RewardTests
{
	static PopupDailyReward OpenRewards()
	{
		Phone.Click("Menu/popupDailyReward");
		// The wait gives the popup time to open before it is searched for.
		Phone.Wait(0.5f);
		return Phone.Find<PopupDailyReward>();
	}

	static void Close(PopupDailyReward popup)
	{
		while (PopupManager.instance().is_show_popup()) PopupManager.instance().on_close_one_popup();
		// Popups are closed one at a time until none shows, and the step lets the closing take
		// effect before the caller goes on.
		Engine.Step();
	}

	/// <summary>Plays a story stage from its gate and leaves its win for the lobby (the stages are
	/// won without towers); whether the win brought the first clear's reward.</summary>
	static bool WinStage(int _stage)
	{
		Phone.Click("Gate" + _stage + "/Body");
		BattleTests.Enter();
		Assert.True(Phone.WaitFor(() => KgGameLogic.s_isGameOver, 120), "stage " + _stage + " did not end");
		// This is read before the win popup is left, while the battle's KgGameLogic still exists.
		bool first = KgGameLogic.instance().m_firstRewards != null;
		Assert.True(Phone.WaitFor(() => Player.Click("Btn_Box"), 6));
		Assert.True(Phone.WaitFor(() => GameObject.Find("Btn_Quit").GetComponent<Button>().interactable, 6));
		// Stage 5 is the last map, so it offers no next stage.
		Assert.Equal(_stage < 5, GameObject.Find("Btn_Next").GetComponent<Button>().interactable);
		Phone.Click("popupWin/body/Btn_Quit");
		Assert.True(Phone.WaitFor(() => SceneLobby.instance() != null, 20));
		Phone.Wait(0.5f);
		return first;
	}

	[Fact]
	public void J24_one_first_week_gift_a_day()
	{
		string save = Phone.StartInLobby();
		PopupDailyReward popup = OpenRewards();
		Assert.False(Player.Click("First7/Day2/Btn_Get"));
		Phone.Click("First7/Day1/Btn_Get");
		Assert.Equal(500, (int)Globals.instance().curGold);
		Assert.Equal(1, (int)DataManager.instance().m_baseData.first7);
		Assert.Equal("popupItemInfo", PopupManager.instance().curPopup.name);
		Assert.False(Player.Click("First7/Day2/Btn_Get"));

		// The next day the second gift is ready.
		DataManager.instance().m_baseData.first7Time = int.Parse(DateTime.UtcNow.AddDays(-1).ToString("yyyyMMdd"));
		DataManager.instance().save_user_data1(true);
		Phone.StartInLobby(save);
		OpenRewards();
		Phone.Click("First7/Day2/Btn_Get");
		Assert.Equal(20, (int)Globals.instance().curGems);
		Phone.NoErrors();
	}

	[Fact]
	public void J25_daily_rewards_open_one_a_day_and_missed_days_can_be_taken()
	{
		string save = Phone.StartInLobby();
		PopupDailyReward popup = OpenRewards();
		Phone.Click("Tabs/Daily");
		Phone.Click("Daily/Day1/Btn_Get");
		Assert.Equal(6, (int)Globals.instance().curGems);
		Assert.Equal("1", (string)DataManager.instance().m_userData.m_seure["daily_reward_0"]);
		Assert.False(Player.Click("Daily/Day2/Btn_Get"));

		// Claimed, it stays claimed on a later start.
		Phone.StartInLobby(save);
		popup = OpenRewards();
		Phone.Click("Tabs/Daily");
		Assert.False(Player.Click("Daily/Day1/Btn_Get"));
		Close(popup);
		// With the date three days back, the days missed since Day1 open: Day2 to Day4 can be
		// taken and Day5 cannot.
		DataManager.instance().m_userData.m_seure["daily_time"] = DateTime.UtcNow.AddDays(-3).ToString("yyyyMMdd");
		OpenRewards();
		Assert.False(Player.Click("Daily/Day1/Btn_Get"));
		Phone.Click("Daily/Day2/Btn_Get");
		Phone.Click("Daily/Day3/Btn_Get");
		Phone.Click("Daily/Day4/Btn_Get");
		Assert.False(Player.Click("Daily/Day5/Btn_Get"));
		Assert.Equal(1, (int)DataManager.instance().m_userData.find_item(1, "InGame").cnt);
		// The three claims together bring 260 gold, 9 gems and one battle item 1.
		Assert.Equal(260, (int)Globals.instance().curGold);
		Assert.Equal(6 + 9, (int)Globals.instance().curGems);
		Phone.NoErrors();
	}

	[Fact]
	public void J26_a_stage_achievement_is_claimed_once_when_reached()
	{
		Phone.StartInLobby();
		// Stage 5 cleared twice, each gate opening the next.
		// The first clear's reward comes with the first win only.
		Assert.Equal(new[] { true, true, true, true, true, false }, new[] { 1, 2, 3, 4, 5, 5 }.Select(WinStage));
		Assert.Equal("2", (string)DataManager.instance().m_userData.m_coupon["Achieve_story_5"]);
		int gold = Globals.instance().curGold;
		PopupDailyReward popup = OpenRewards();
		Phone.Click("Tabs/Achieve");
		Transform story = popup.m_rewardAchieveStory.m_scrollContent;
		Assert.True(story.GetChild(0).Find("Button_Get").gameObject.activeSelf);
		// Only the first story achievement is ready, and the second has no visible Get button.
		Assert.False(story.GetChild(1).Find("Button_Get").gameObject.activeSelf);
		Phone.Click("Story/Content/StoryItem(Clone)/Button_Get");
		Assert.Equal(gold + 1000, (int)Globals.instance().curGold);
		Assert.Equal("2", (string)DataManager.instance().m_userData.m_coupon["Achieve_story_reward5"]);
		// Once the reward is claimed, the same button stays but can no longer be pressed.
		Assert.False(popup.m_rewardAchieveStory.m_scrollContent.GetChild(0).Find("Button_Get").GetComponent<Button>().interactable);
		Phone.NoErrors();
	}
}
