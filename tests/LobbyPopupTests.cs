/*
 * Opens lobby popups one by one and checks their effects. It covers the rewards and URLs from
 * rating, the quit popup reached by menu or back key, and the tutorial pointers that fire once
 * popups close. It also covers the item info popup's content and how menu tabs replace what is
 * open. Application.OpenedUrls and isQuitting record what the game asked the platform to do, so
 * the tests can check them without leaving.
 */
using UnityEngine;
using Xunit;

public class LobbyPopupTests
{
	[Fact]
	public void J12_rating_opens_the_store_page_and_gives_100_gems_and_cancel_gives_nothing()
	{
		Phone.StartInLobby();
		Phone.OpenOptions();
		Phone.Click("Btn_Rate");
		// Cancel must grant no gems and open no URL; only Ok does both.
		Phone.Click("popupStarRating/Btn_Cancel");
		Assert.Equal(0, (int)Globals.instance().curGems);
		Assert.Empty(Application.OpenedUrls);

		Phone.Click("Btn_Rate");
		Phone.Click("popupStarRating/Btn_Ok");
		Assert.Equal(100, (int)Globals.instance().curGems);
		Assert.StartsWith("market://details?id=", Application.OpenedUrls[0]);
		// After rating, control returns to the options popup, not to the lobby.
		Assert.Equal("popupOption", PopupManager.instance().curPopup.name);
		Phone.NoErrors();
	}

	[Fact]
	public void J13_the_quit_popup_opens_from_the_menu_or_the_back_key_and_quits()
	{
		Phone.StartInLobby();
		Phone.Back();
		Assert.Equal("popupQuit", PopupManager.instance().curPopup.name);
		// A second back press closes the quit popup instead of quitting.
		Phone.Back();
		Assert.False(PopupManager.instance().is_show_popup());

		Phone.Click("Menu/Btn_Quit");
		// More games opens exactly one URL and must not quit on its own.
		Phone.Click("Btn_MoreGame");
		Assert.Single(Application.OpenedUrls);
		Assert.False(Application.isQuitting);
		Phone.Click("popupQuit/Btn_Quit");
		Assert.True(Application.isQuitting);
	}

	[Fact]
	public void J48_new_spirit_pieces_and_heroes_point_at_the_hero_room_once_the_popups_close()
	{
		// A menu tab closes all that is open (the notice here), which points out the first spirit piece.
		Phone.StartInLobby(dismiss: false);
		Phone.OpenOptions();
		Assert.Equal(TutorialProc.TUTO.PNT_GET_HON, TutorialProc.instance().getCurTuto());
		Assert.Equal(LocalTextLoader.instance().get_string("tuto_12"), Phone.Text("TutorialProc/MentBG/Text"));
		Assert.Equal(2, PlayerPrefs.GetInt("tuto_get_hon"));
		Assert.Equal("popupOption", PopupManager.instance().curPopup.name);

		// The pointer is hidden before a hero is added, so closing the options popup can fire the
		// next pointer, PNT_GET_HERO.
		TutorialProc.instance().hide();
		DataManager.instance().m_userData.add_item(new ItemUserData(2, "Hero", 1, 0));
		Phone.Click("popupOption/Root/Btn_Close");
		Assert.Equal(TutorialProc.TUTO.PNT_GET_HERO, TutorialProc.instance().getCurTuto());
		Assert.Equal(2, PlayerPrefs.GetInt("tuto_get_hero"));
		Phone.NoErrors();
	}

	[Fact]
	public void J29_the_item_info_popup_shows_its_title_text_and_icon_and_closes()
	{
		Phone.StartInLobby();
		PopupManager.instance().on_add_popup("popupItemInfo");
		// set_key takes the title, body text and icon name in that order, as the checks on the
		// shown layout confirm.
		PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key("Reward", "Gems x5", "Icon_Gem");
		// Show returns a text dump of the visible UI, each entry as a path, a position, a kind and
		// a value.
		string shown = Phone.Show();
		Assert.Contains("popupItemInfo/Root/TMP_Title (0, 0) text \"Reward\"", shown);
		Assert.Contains("popupItemInfo/Root/Raw_Icon (0, 0) image Icon_Gem", shown);
		Assert.Contains("text \"Gems x5\"", shown);
		Phone.Click("popupItemInfo/Root/Btn_Close");
		Assert.False(PopupManager.instance().is_show_popup());
		Phone.NoErrors();
	}

	[Fact]
	public void A_menu_tab_closes_what_is_open_before_it_opens_and_every_tab_is_off_once_all_are_closed()
	{
		Phone.StartInLobby();
		Phone.Click("Menu/popupStore");
		Phone.Click("Hero2/Info");
		// The daily reward tab closes both the store and the hero info opened over it before it
		// opens.
		Phone.Click("Menu/popupDailyReward");
		Assert.Equal("popupDailyReward", PopupManager.instance().curPopup.name);
		Phone.Back();
		Assert.False(PopupManager.instance().is_show_popup());
		// No menu toggle may stay on once every popup is closed.
		Assert.DoesNotContain("toggle on", Phone.Show());
		Phone.NoErrors();
	}
}
