/*
 * Drives a fresh game through the consent and terms flows and checks what each answer leaves
 * behind. The GDPR popup and its withdrawal path depend on the locale in LANG, so those tests run
 * inside WithLocale, which sets the variable before the game starts. The terms popup must show
 * only on a first run, which is checked by restarting from the returned save. The back key on the
 * terms must ask before quitting.
 */
using System;
using UnityEngine;
using Xunit;

public class ConsentTests
{
	/// <summary>
	/// Restores LANG in finally, so later tests see the old locale even when an assertion throws;
	/// if LANG was unset, old is null and setting null removes it again.
	/// </summary>
	static void WithLocale(string locale, Action run)
	{
		string old = Environment.GetEnvironmentVariable("LANG");
		Environment.SetEnvironmentVariable("LANG", locale);
		try { run(); }
		finally { Environment.SetEnvironmentVariable("LANG", old); }
	}

	[Fact]
	public void J9_an_EU_player_is_asked_for_consent_and_can_withdraw_it_which_quits()
	{
		WithLocale("de_DE@euro", () =>
		{
			Phone.StartInLobby();
			Assert.True(PopupGDPR1.instance().isShow);
			Phone.Click("popupGDPR1/Root/Btn_Accept");
			// The default 0 makes an unset key fail this check, just as the default 1 does for the
			// withdrawal check further down.
			Assert.Equal(1, PlayerPrefs.GetInt("eu_gdpr", 0));
			Assert.False(PopupGDPR1.instance().isShow);
			Phone.Wait(0.5f);

			Phone.OpenOptions();
			Phone.Click("Btn_Gdpr");
			Phone.Click("Btn_Disagree");
			// Answering No on the notice returns to popupGDPR2 without quitting; only Yes revokes
			// consent and quits.
			Phone.Click("popupGDPRNotice1/Btn_No");
			Assert.True(PopupManager.instance().curPopup.name == "popupGDPR2");
			Assert.False(Application.isQuitting);
			Phone.Click("Btn_Disagree");
			Phone.Click("popupGDPRNotice1/Btn_Yes");
			Assert.Equal(0, PlayerPrefs.GetInt("eu_gdpr", 1));
			Assert.True(Application.isQuitting);
		});
	}

	[Fact]
	public void Outside_the_EU_no_consent_is_asked_and_options_offer_no_withdrawal()
	{
		WithLocale("en_US.UTF-8", () =>
		{
			Phone.StartInLobby();
			Assert.False(PopupGDPR1.instance().isShow);
			Phone.OpenOptions();
			// A false result from Player.Click shows the withdrawal button cannot be pressed here.
			Assert.False(Player.Click("Btn_Gdpr"));
		});
	}

	[Fact]
	public void J10_terms_need_both_boxes_and_are_asked_only_on_the_first_run()
	{
		// The returned save is passed back to Start to restart on the same data, proving the
		// accepted terms persist.
		string save = Phone.Start();
		Assert.True(Phone.WaitFor(() => SceneLobby.instance() != null, 15));
		Phone.Wait(0.5f);
		PopupAcceptTerms terms = Phone.Find<PopupAcceptTerms>();
		Assert.True(terms.gameObject.activeSelf);
		// Each click flips a box: Privacy alone fails, then Terms on with Privacy off again fails,
		// so Accept works only once both are on.
		Phone.Click("Tgl_Privacy");
		Assert.False(Player.Click("Btn_Accept"));
		Phone.Click("Tgl_Terms");
		Phone.Click("Tgl_Privacy");
		Assert.False(Player.Click("Btn_Accept"));
		Phone.Click("Tgl_Privacy");
		Phone.Click("Btn_Accept");
		Phone.Wait(0.2f);
		Assert.False(terms.gameObject.activeSelf);
		Assert.False(Globals.instance().firstRun);

		Phone.Start(save);
		Assert.True(Phone.WaitFor(() => SceneLobby.instance() != null, 15));
		Phone.Wait(0.5f);
		Assert.False(Phone.Find<PopupAcceptTerms>().gameObject.activeSelf);
		Phone.NoErrors();
	}

	[Fact]
	public void The_back_key_on_the_terms_asks_before_quitting()
	{
		Phone.Start();
		Assert.True(Phone.WaitFor(() => SceneLobby.instance() != null, 15));
		Phone.Wait(0.5f);
		Phone.Back();
		// Cancel must leave the terms popup in place, so the back key cannot skip it.
		Phone.Click("QuitAsk/Btn_Cancel");
		Assert.False(Application.isQuitting);
		Assert.True(Phone.Find<PopupAcceptTerms>().gameObject.activeSelf);
		Phone.Back();
		Phone.Click("QuitAsk/Btn_Quit");
		Assert.True(Application.isQuitting);
	}
}
