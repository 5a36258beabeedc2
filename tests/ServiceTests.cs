/*
 * Covers the services in the options popup and the paid store buys. These are cloud save and load,
 * the help, link, achievement and leaderboard buttons, the reward server, the notice read at
 * start, and gem and package purchases. Results are seen through the cloud directory under the
 * save folder, Application.OpenedUrls and Engine.Log. A store purchase grants anything only after
 * AndroidPlugins.AnswerPaid(true). Each test starts its own lobby, and the persistence checks
 * restart on the same save folder.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ServiceTests
{
	const string NoticeUser = "1234-567890abcdef";

	static void CloseAll()
	{
		// All popups are closed, then a step lets them go before the next click.
		PopupManager.instance().on_close_all_popup();
		Engine.Step();
	}

	[Fact]
	public void J4_a_cloud_save_then_a_load_brings_the_profile_back()
	{
		string save = Phone.StartInLobby();
		// 777 gold and item 7 with a count of 2 are the state the cloud save must bring back.
		Globals.instance().curGold = 777;
		DataManager.instance().m_userData.add_item(new ItemUserData(7, "InGame", 2, 0));
		DataManager.instance().save_etc();
		Phone.OpenOptions();
		Phone.Click("Btn_CloudSave");
		// The same waringLoad confirmation asks before a save as before a load.
		Phone.Click("waringLoad/Btn_Ok");
		Assert.True(Phone.WaitFor(() => Player.Click("successSave/Btn_Ok"), 5));
		Assert.True(File.Exists(Path.Combine(save, "cloud", "userData1")));

		Globals.instance().curGold = 5;
		// These changes come after the cloud save, so the load has something to undo.
		DataManager.instance().m_userData.add_item(new ItemUserData(7, "InGame", 1, 0));
		Phone.Click("Btn_CloudLoad");
		Phone.Click("waringLoad/Btn_Ok");
		Assert.True(Phone.WaitFor(() => Player.Click("successLoad/Btn_Ok"), 5));
		// Gold and the item count return to the saved values, not the local changes.
		Assert.Equal(777, (int)Globals.instance().curGold);
		Assert.Equal(2, (int)DataManager.instance().m_userData.find_item(7, "InGame").cnt);
		Phone.NoErrors();

		// The loaded profile is the one saved on the phone.
		Phone.StartInLobby(save);
		// The cloud load also wrote the save on the phone, so a restart keeps 777.
		Assert.Equal(777, (int)Globals.instance().curGold);
	}

	[Fact]
	public void A_cloud_load_with_nothing_saved_says_so_and_a_cancelled_save_writes_nothing()
	{
		string save = Phone.StartInLobby();
		Phone.OpenOptions();
		Phone.Click("Btn_CloudSave");
		Phone.Click("waringLoad/Btn_Cancel");
		// The wait gives any write time to happen before the test checks that none did.
		Phone.Wait(1);
		Assert.False(File.Exists(Path.Combine(save, "cloud", "userData1")));

		Phone.Click("Btn_CloudLoad");
		Phone.Click("waringLoad/Btn_Ok");
		// With nothing saved in the cloud, the load ends on the failure popup.
		Assert.True(Phone.WaitFor(() => Player.Click("failureLoad/Btn_Ok"), 5));
	}

	[Fact]
	public void J7_the_options_extras_open_their_pages_and_the_play_games_screens()
	{
		Phone.StartInLobby();
		Phone.OpenOptions();
		Phone.Click("Btn_Help");
		Assert.Equal(LocalTextLoader.instance().get_string("loading_ment_1"), Phone.Text("Tips/Content/TipItem(Clone)/Text"));
		Assert.Equal(3, Phone.Find<PopupOption>().m_tipList.m_scrollContent.childCount);
		Phone.Click("popupHelp/Btn_Close");
		Phone.Click("Btn_Service");
		Phone.Click("Btn_Facebook");
		// OpenedUrls records each opened link in order. Index 0 is the service page for English,
		// and the next button adds the second entry.
		Assert.EndsWith("/en-us", Application.OpenedUrls[0]);
		Assert.Equal(2, Application.OpenedUrls.Count);
		Phone.Click("Btn_Achievement");
		Phone.Click("Btn_Leaderboard");
		Assert.Contains("Play Games: achievements UI", Engine.Log);
		Assert.Contains("Play Games: leaderboards UI", Engine.Log);
		Assert.Equal("ID: " + (string)DataManager.instance().m_secureData.name, Phone.Text("popupOption/Root/Text_ID"));

		Globals.instance().selectedLanguage = (int)SystemLanguage.Korean;
		Phone.Click("Btn_Service");
		// With Korean selected, the third opened link ends in "/ko" instead.
		Assert.EndsWith("/ko", Application.OpenedUrls[2]);
		Phone.NoErrors();
	}

	[Fact]
	public void J8_support_gems_come_from_the_reward_server()
	{
		Phone.StartInLobby();
		Phone.OpenOptions();
		Phone.Click("Btn_Reward");
		// The gems arrive after a delay, so the test waits for 30 rather than checking at once.
		Assert.True(Phone.WaitFor(() => Globals.instance().curGems == 30, 2));
		Phone.Click("popupItemInfo/Root/Btn_Close");
		CloseAll();

		Phone.Click("Menu/Btn_Support");
		Phone.Click("popupReward/Btn_Ok");
		// The support menu's reward adds another 30.
		Assert.True(Phone.WaitFor(() => Globals.instance().curGems == 60, 2));
		Phone.NoErrors();
	}

	[Fact]
	public void J11_the_notice_sets_the_chest_timer_asks_for_the_update_and_hands_out_rewards_once()
	{
		// With dismiss false, the update popup shown at start is still there to click.
		Phone.StartInLobby(dismiss: false);
		// The notice sets a 300-second free chest timer and a chest rate of 2, and it shows the
		// coupon menu.
		Assert.Equal(300, (int)Globals.instance().m_timeFreeChest);
		Assert.Equal(2, (int)Globals.instance().m_freeChestRate);
		Assert.True(Globals.instance().m_showCouponMenu);
		Assert.NotNull(GameObject.Find("Menu/Coupon"));
		Phone.Click("popupUpdateApp/Root/Btn_Market");
		Assert.StartsWith("market://details?id=", Application.OpenedUrls[0]);

		// Under the NoticeUser name, the next notice read hands out 50 gems and records Reward_7
		// in m_coupon.
		DataManager.instance().m_secureData.name = NoticeUser;
		Phone.OpenOptions();
		Assert.Equal(50, (int)Globals.instance().curGems);
		Assert.Equal(0, (int)Globals.instance().curGold);
		Assert.True(DataManager.instance().m_userData.m_coupon.ContainsKey("Reward_7"));
		Phone.Click("popupItemInfo/Root/Btn_Close");
		Assert.Equal("A", PopupCoupon.instance().m_eventCoupon["WELCOME"].group);
		CloseAll();

		// Read again (as after a newer update code), the notice gives no reward twice.
		PlayerPrefs.SetInt("WD_UpdateInfo", 0);
		// Reset to 0, WD_UpdateInfo makes opening options read the notice again, yet the gems stay
		// at 50.
		Phone.OpenOptions();
		Assert.Equal(50, (int)Globals.instance().curGems);
		Phone.NoErrors();
	}

	[Fact]
	public void J21_gems_for_money_are_granted_only_when_the_store_answers_paid()
	{
		Phone.StartInLobby();
		Phone.Click("Menu/popupStore");
		Phone.Wait(1.5f);
		Phone.Click("Tabs/Gem");
		Phone.Click("Scroll_Gem/Content/GemItem(Clone)/Buy");
		Phone.Wait(1);
		// Without a paid answer the buy grants nothing.
		Assert.Equal(0, (int)Globals.instance().curGems);

		AndroidPlugins.AnswerPaid(true);
		Phone.Click("Scroll_Gem/Content/GemItem(Clone)/Buy");
		Phone.Wait(1);
		Assert.Equal(200, (int)Globals.instance().curGems);
		Assert.Contains("Purchase complete.", Phone.Show());
		Phone.Click("popupGemBuy/Btn_Ok");
		// The second pack gives its gems and its bonus.
		GameObject.Find("Scroll_Gem/Content").transform.GetChild(1).Find("Buy").GetComponent<UnityEngine.UI.Button>().Press();
		Phone.Wait(1);
		Assert.Equal(200 + 1050, (int)Globals.instance().curGems);
		Phone.NoErrors();
	}

	[Fact]
	public void J22_a_paid_package_grants_its_contents_and_the_gem_package_costs_gems()
	{
		Phone.StartInLobby();
		Phone.Click("Menu/popupStore");
		Phone.Wait(1.5f);
		Phone.Click("Tabs/Package");
		Assert.Equal("14.9 元", Phone.Text("ScrollContent/2/Image_PriceBG(Clone)/TMP_Price"));
		AndroidPlugins.AnswerPaid(true);
		Phone.Click("ScrollContent/0/Buy/Button_Buy");
		Phone.Wait(1);
		Assert.Equal(300, (int)Globals.instance().curGems);
		// Package 0 grants 300 gems, 10000 gold, three of food 15 and hero 3 together.
		Assert.Equal(10000, (int)Globals.instance().curGold);
		Assert.Equal(3, (int)DataManager.instance().m_userData.find_item(15, "Food").cnt);
		Assert.NotNull(DataManager.instance().get_unit_user_data(3, "Hero"));

		Phone.Click("ScrollContent/7/Buy/Button_Buy");
		// Package 7 costs gems, so with none the moreJade message shows and nothing is granted.
		Phone.Click("moreJade/Btn_Ok");
		Assert.Null(DataManager.instance().get_unit_user_data(8, "Mercenary"));
		Phone.Click("Tabs/Package");
		Globals.instance().curGems = 500;
		Phone.Click("ScrollContent/7/Buy/Button_Buy");
		Assert.Equal(0, (int)Globals.instance().curGems);
		// 500 gems buy it exactly, and its 20000 gold adds to the 10000 from package 0.
		Assert.Equal(30000, (int)Globals.instance().curGold);
		Assert.NotNull(DataManager.instance().get_unit_user_data(8, "Mercenary"));
		Phone.Click("ScrollContent/9/Buy/Button_Buy");
		Phone.Wait(1);
		Assert.NotNull(DataManager.instance().get_unit_user_data(5, "Hero"));
		// Once hero 5 is owned, package 9's buy button no longer responds.
		Assert.False(Player.Click("ScrollContent/9/Buy/Button_Buy"), "an owned hero's package is locked");
		Phone.NoErrors();
	}

	[Fact]
	public void J49_once_stage_1_has_a_star_a_video_plays_before_the_battle_restarts()
	{
		BattleTests.Play();
		Assert.False(GoogleAdMob.instance().isShow());
		BattleTests.DefendStage1();
		Assert.True(Phone.WaitFor(() => KgGameLogic.s_isGameOver, 60));
		Assert.True(Phone.WaitFor(() => Player.Click("Btn_Box"), 6));
		Assert.True(Phone.WaitFor(() => Player.Click("popupWin/body/Btn_Retry"), 5));
		KgGameLogic won = KgGameLogic.instance();
		// The interstitial shows while the won battle's KgGameLogic is still the same instance. A
		// new one appears only after that, and the flag is then cleared.
		Assert.True(Phone.WaitFor(() => GoogleAdMob.instance().showInterstitial, 1));
		Assert.Same(won, KgGameLogic.instance());
		Assert.True(Phone.WaitFor(() => KgGameLogic.instance() != null && KgGameLogic.instance() != won, 20));
		Assert.False(GoogleAdMob.instance().showInterstitial);
		Phone.NoErrors();
	}
}
