/*
 * Exercises the shop popup's tabs and goods through Phone clicks: chests, packages, battle items,
 * gold and heroes. Each test checks the currency taken, what is granted and what the buttons show
 * afterward. OpenShop waits for the popup and returns PopupShop.instance(), and OpenChestBox taps
 * the chest and closes it once its cards are dealt. Daily limits and timers live in
 * m_userData.m_seure under FreeChestTime, silverCount and silverTime. Restarts on the same save
 * folder show that purchases are kept.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class ShopTests
{
	static PopupShop OpenShop()
	{
		Phone.Click("Menu/popupStore");
		// Waiting 1.5 seconds lets the popup open before it is used.
		Phone.Wait(1.5f);
		return PopupShop.instance();
	}

	/// <summary>Taps the chest once it can be tapped and closes it once its cards are dealt.</summary>
	static void OpenChestBox()
	{
		Assert.True(Phone.WaitFor(() => Player.Click("popupOpenChest/Body/Box"), 3));
		Assert.True(Phone.WaitFor(() => Player.Click("popupOpenChest/Btn_Close"), 6));
		// The step applies the close before the caller checks the result.
		Engine.Step();
	}

	[Fact]
	public void J15_the_shop_badges_go_when_their_tab_is_seen()
	{
		Phone.StartInLobby();
		// A new profile starts with unseen chests, which lights the store's badge.
		Assert.True(Globals.instance().newCountChest > 0);
		Assert.Contains("Menu/popupStore/Raw_New", Phone.Show());
		PopupShop shop = OpenShop();
		string shown = Phone.Show();
		Assert.Contains("Tabs/Chest/Raw_New", shown);
		Assert.Contains("Tabs/Package/Raw_New", shown);
		Phone.Click("Tabs/Package");
		// Seeing the package tab stores NEW_PACKAGE under new_package, which turns its badge off.
		Assert.Equal(PopupShop.NEW_PACKAGE, PlayerPrefs.GetInt("new_package"));
		Assert.False(shop.m_newPackage.activeSelf);
		// Only the scroll of the shown tab exists.
		Assert.Null(GameObject.Find("Scroll_Chest"));
		Assert.NotNull(GameObject.Find("Scroll_Package"));
		Phone.Click("Tabs/Chest");
		Assert.DoesNotContain("Raw_New", Phone.Show());
		Phone.NoErrors();
	}

	[Fact]
	public void A_package_already_owned_cannot_be_bought_and_goes_to_the_end()
	{
		Phone.StartInLobby();
		// Owning hero 3 is enough to lock package 0, which grants hero 3.
		DataManager.instance().m_userData.add_item(new ItemUserData(3, "Hero", 1, 0));
		PopupShop shop = OpenShop();
		Transform list = shop.m_scrollRectPackage.transform.Find("ScrollContent");
		Assert.False(list.Find("0/Buy/Button_Buy").GetComponent<UnityEngine.UI.Button>().interactable);
		Assert.True(list.Find("1/Buy/Button_Buy").GetComponent<UnityEngine.UI.Button>().interactable);
		Assert.False(list.Find("10").gameObject.activeSelf);
		// Package 10 is hidden, and the owned package 0 moves to the right of package 9, to the
		// end of the list.
		Assert.True(list.Find("0").localPosition.x > list.Find("9").localPosition.x);

		// Opened again, a package still has one price block.
		PopupManager.instance().on_close_all_popup();
		OpenShop();
		Transform package = list.Find("1");
		// Reopening must not add a second price block to a package.
		Assert.Single(System.Linq.Enumerable.Range(0, package.childCount), i => package.GetChild(i).name == "Image_PriceBG(Clone)");
	}

	[Fact]
	public void J16_the_free_chest_opens_by_itself_and_then_waits_for_its_timer()
	{
		string save = Phone.StartInLobby();
		PopupShop shop = OpenShop();
		Assert.True(shop.m_btnFreeChest.interactable);
		// The back key before the chest opens leaves it as its close button does: still free.
		Phone.Click("ScrollContent/0/Btn_Open");
		// The back key acts like the chest's close button: the store is on top again and the chest
		// is still free.
		Phone.Back();
		Engine.Step();
		Assert.Equal("popupStore", PopupManager.instance().curPopup.name);
		Assert.True(shop.m_btnFreeChest.interactable);
		Phone.Click("ScrollContent/0/Btn_Open");
		Phone.Wait(1.5f);
		Assert.True(Phone.WaitFor(() => Player.Click("popupOpenChest/Btn_Close"), 6));
		Engine.Step();
		int rate = Globals.instance().m_freeChestRate;
		// The free chest adds 100 to 199 gold times m_freeChestRate. With the rate of 2 from the
		// notice, that is 200 to 398.
		Assert.InRange((int)Globals.instance().curGold, 100 * rate, 199 * rate);
		Assert.Equal(1, (int)DataManager.instance().m_userData.find_item(1, "InGame").cnt);
		// FreeChestTime in m_seure marks the taken chest, and while it is set the button is off
		// and the cover shown.
		Assert.True(DataManager.instance().m_userData.m_seure.ContainsKey("FreeChestTime"));
		Assert.False(shop.m_btnFreeChest.interactable);
		Assert.True(shop.m_freeChestCover.activeSelf);

		// After m_timeFreeChest seconds, 300 from the notice, the chest is free again.
		Phone.Wait(Globals.instance().m_timeFreeChest);
		Assert.True(shop.m_btnFreeChest.interactable);
		Phone.NoErrors();

		Phone.StartInLobby(save);
		Assert.Equal(1, (int)DataManager.instance().m_userData.find_item(1, "InGame").cnt);
	}

	[Fact]
	public void J17_a_silver_chest_costs_gold_rising_each_time_three_a_day()
	{
		string save = Phone.StartInLobby();
		PopupShop shop = OpenShop();
		// A second touch while the message is up shows it again, not twice.
		Phone.Click("ScrollContent/1/Btn_Open");
		Phone.Click("ScrollContent/1/Btn_Open");
		Phone.Click("moreGold/Btn_Ok");
		Assert.Equal("popupStore", PopupManager.instance().curPopup.name);
		// Ok on moreGold switches the store to the gold view.
		Assert.True(shop.m_tglViewGold.isOn);
		Phone.Click("Tabs/Chest");

		// Exactly the price of the first is enough.
		Globals.instance().curGold = 1000;
		int[] prices = { 1000, 2000, 3000 };
		int gold = 1000;
		foreach (int price in prices)
		{
			Assert.Equal(price.ToString("n0"), shop.m_txtSilverChestPrice.text);
			Phone.Click("ScrollContent/1/Btn_Open");
			OpenChestBox();
			gold -= price;
			Assert.InRange((int)Globals.instance().curGold, gold + 300, gold + 499);
			// gold holds the total after the top-up and is the base for the next pass.
			gold = Globals.instance().curGold += 10000;
		}
		// After three buys the limit reads 3/3 and the button stays off, even after the store is
		// reopened.
		Assert.Equal("Today 3/3", shop.m_txtSilverChestLimit.text);
		Assert.False(shop.m_btnSilverChest.interactable);
		Assert.Equal("3", (string)DataManager.instance().m_userData.m_seure["silverCount"]);
		Phone.Click("popupStore/Root/Btn_Close");
		shop = OpenShop();
		Assert.False(shop.m_btnSilverChest.interactable);

		// The count and the chests' gold are kept on a later start; a new day starts the count again.
		Phone.StartInLobby(save);
		Assert.Equal(gold, (int)Globals.instance().curGold);
		shop = OpenShop();
		Assert.False(shop.m_btnSilverChest.interactable);
		// With silverTime one day back, the next open counts a new day and shows 0 of 3.
		DataManager.instance().m_userData.m_seure["silverTime"] = DateTime.Now.AddDays(-1).ToString("yyyyMMdd");
		Phone.Click("popupStore/Root/Btn_Close");
		OpenShop();
		Assert.True(shop.m_btnSilverChest.interactable);
		Assert.Equal("Today 0/3", shop.m_txtSilverChestLimit.text);
		Phone.NoErrors();
	}

	[Fact]
	public void J17_gold_and_ghost_chests_cost_gems_and_the_info_tells_what_they_hold()
	{
		Phone.StartInLobby();
		PopupShop shop = OpenShop();
		Phone.Click("ScrollContent/2/Btn_Open");
		Phone.Click("moreJade/Btn_Ok");
		// Like moreGold, moreJade switches the store to the gem view.
		Assert.True(shop.m_tglViewGem.isOn);
		Phone.Click("Tabs/Chest");

		Globals.instance().curGems = 90;
		Phone.Click("ScrollContent/2/Btn_Open");
		OpenChestBox();
		// From 90 gems, the gold chest leaves between 20 and 39.
		Assert.InRange((int)Globals.instance().curGems, 20, 39);
		// The first of the two spirit pieces unlocks the spirit.
		Assert.Equal(1, (int)DataManager.instance().get_unit_user_data(14, "Hon").gLv);
		Assert.Equal(1, (int)DataManager.instance().m_userData.find_item(14, "HonPiece").cnt);
		int gems = Globals.instance().curGems += 300;
		Phone.Click("ScrollContent/3/Btn_Open");
		OpenChestBox();
		// The ghost chest takes exactly 300 gems and gives none back.
		Assert.Equal(gems - 300, (int)Globals.instance().curGems);

		Phone.Click("ScrollContent/2/Btn_Info");
		// Info on chest 2 shows the chest_info_3 text.
		Assert.Equal(LocalTextLoader.instance().get_string("chest_info_3"), Phone.Text("popupChestInfo/Text"));
		Phone.NoErrors();
	}

	[Fact]
	public void J18_the_free_bomb_is_given_then_an_ad_plays_and_the_button_waits()
	{
		string save = Phone.StartInLobby();
		PopupShop shop = OpenShop();
		Phone.Click("FreeBomb/Btn_Open");
		// The free bomb gives battle item 7 at once, before the ad plays.
		Assert.Equal(1, (int)DataManager.instance().m_userData.find_item(7, "InGame").cnt);
		Phone.Click("popupGetItem/Btn_Ok");
		Assert.True(Phone.WaitFor(() => GoogleAdMob.instance().showInterstitial, 1));
		// m_isOpenFreeBomb clears once the ad is done, and after a step the button is off with its
		// cover on.
		Assert.True(Phone.WaitFor(() => !PopupShop.m_isOpenFreeBomb, 3));
		Engine.Step();
		Assert.False(shop.m_btnFreeBomb.interactable);
		Assert.True(shop.m_freeBombCover.activeSelf);
		Phone.NoErrors();

		Phone.StartInLobby(save);
		Assert.Equal(1, (int)DataManager.instance().m_userData.find_item(7, "InGame").cnt);
	}

	[Fact]
	public void J19_battle_items_are_bought_with_gems()
	{
		string save = Phone.StartInLobby();
		PopupShop shop = OpenShop();
		Phone.Click("Tabs/InGame");
		Phone.Click("Scroll_Item/Content/InGameItem(Clone)/Buy");
		Phone.Click("moreJade/Btn_Ok");
		Assert.Null(DataManager.instance().m_userData.find_item(1, "InGame"));
		Phone.Click("Tabs/InGame");

		Globals.instance().curGems = 10;
		Phone.Click("Scroll_Item/Content/InGameItem(Clone)/Buy");
		// One battle item 1 costs exactly 10 gems.
		Assert.Equal(0, (int)Globals.instance().curGems);
		Assert.Equal(1, (int)DataManager.instance().m_userData.find_item(1, "InGame").cnt);
		// A confirmation popup follows, and the card's Owned count updates.
		Assert.Equal("popupItemBuy", PopupOkCancel.instance().curPopup().name);
		Assert.Equal("Owned: 1", Phone.Text("Scroll_Item/Content/InGameItem(Clone)/Image_HaveCount/Text_Count"));
		Phone.NoErrors();

		Phone.StartInLobby(save);
		Assert.Equal(1, (int)DataManager.instance().m_userData.find_item(1, "InGame").cnt);
	}

	[Fact]
	public void J20_gold_is_bought_with_gems()
	{
		Phone.StartInLobby();
		OpenShop();
		Phone.Click("Tabs/Gold");
		Phone.Click("Scroll_Gold/Content/GoldItem(Clone)/Buy");
		Phone.Click("moreJade/Btn_Ok");
		Assert.Equal(0, (int)Globals.instance().curGold);
		Phone.Click("Tabs/Gold");

		Globals.instance().curGems = 10;
		Phone.Click("Scroll_Gold/Content/GoldItem(Clone)/Buy");
		Assert.Equal(0, (int)Globals.instance().curGems);
		Assert.Equal(1000, (int)Globals.instance().curGold);
		// The second pack, as the player's click takes the second card of the same name.
		Globals.instance().curGems = 45;
		// "#2" in the player command picks the second card of that name. 45 gems buy 5500 gold,
		// for 6500 in all.
		Assert.True(Player.Execute("click Scroll_Gold/Content/GoldItem(Clone)/Buy#2", TextWriter.Null));
		Assert.Equal(0, (int)Globals.instance().curGems);
		Assert.Equal(6500, (int)Globals.instance().curGold);
		Phone.NoErrors();
	}

	[Fact]
	public void J23_a_hero_is_bought_with_gems_and_its_stats_shown()
	{
		Phone.StartInLobby();
		OpenShop();
		Phone.Click("HeroShop/Hero2/Buy");
		Phone.Click("moreJade/Btn_Ok");
		Assert.Null(DataManager.instance().get_unit_user_data(2, "Hero"));

		Globals.instance().curGems = 200;
		Phone.Click("HeroShop/Hero2/Buy");
		// Hero 2 costs exactly 200 gems.
		Assert.Equal(0, (int)Globals.instance().curGems);
		Assert.NotNull(DataManager.instance().get_unit_user_data(2, "Hero"));
		Assert.Equal("popupHeroBuy", PopupOkCancel.instance().curPopup().name);
		Phone.Click("popupHeroBuy/Btn_Ok");

		Phone.Click("HeroShop/Hero2/Info");
		// The info panel shows hero 2's name, hp, attack range, the bow attack of its second skill
		// and its defence as a percent.
		Assert.Equal("Ranger", Phone.Text("HeroInfo/m_name"));
		Assert.Equal("220", Phone.Text("HeroInfo/m_hp"));
		Assert.Equal("8~12", Phone.Text("HeroInfo/m_attack"));
		Assert.Equal("6~9", Phone.Text("HeroInfo/m_bow/m_attackBow"));
		Assert.Equal("9%", Phone.Text("HeroInfo/m_defence"));
		Phone.Click("HeroInfo/Avatar");
		// The stats are part of the info panel and go with it.
		Phone.Click("HeroInfo/Btn_Close");
		Assert.DoesNotContain("HeroInfo/m_hp", Phone.Show());
		// A hero whose second skill fires no arrows has no bow line.
		Phone.Click("HeroShop/Hero3/Info");
		Assert.Equal("Lancer", Phone.Text("HeroInfo/m_name"));
		Assert.DoesNotContain("HeroInfo/m_bow", Phone.Show());
		Phone.NoErrors();
	}
}
