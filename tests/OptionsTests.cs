/*
 * Drives the options popup through Phone clicks and checks both the live state (LocalTextLoader,
 * Globals, audio sources) and what survives a restart. The save folder returned by the first
 * Phone.StartInLobby is passed back in to restart on the same profile. The language tests cover
 * the loaded text table and the entry marked in the language list, and the audio test covers the
 * saved switches and whether the music and click sources really play.
 */
using UnityEngine;
using Xunit;

public class OptionsTests
{
	[Fact]
	public void J5_a_language_chosen_in_options_reloads_the_texts_and_is_kept_across_starts()
	{
		string save = Phone.StartInLobby();
		Phone.OpenOptions();
		Phone.Click("Btn_Language");
		Phone.Click("German");
		Assert.Equal("de", LocalTextLoader.instance().m_language);
		Assert.Equal("Optionen", Phone.Text("popupOption/Root/Title"));
		Phone.Click("Korean");
		Assert.Equal("옵션", Phone.Text("popupOption/Root/Title"));
		// German is picked again last, so the language saved before the restart is German and not
		// Korean.
		Phone.Click("German");

		Phone.StartInLobby(save);
		Assert.Equal("de", LocalTextLoader.instance().m_language);
		Assert.Equal("Baue Türme neben die Straße.", LocalTextLoader.instance().get_string("loading_ment_1"));
		Phone.OpenOptions();
		Phone.Click("Btn_Language");
		// Phone.Show lists the shown objects with their toggle state, so this checks that the list
		// reopens with German on.
		Assert.Contains("popupLanguage/German (0, 0) toggle on", Phone.Show());
		Phone.NoErrors();
	}

	[Fact]
	public void A_language_without_its_own_texts_falls_back_to_English_a_toggle_turning_off_changes_nothing_and_the_list_reopens_on_the_choice()
	{
		string save = Phone.StartInLobby();
		Phone.OpenOptions();
		Phone.Click("Btn_Language");
		Phone.Click("German");
		// French has no text table of its own, so selectedLanguage records French while m_language
		// stays "en" and the title reads in English. The same click turns German's toggle off, and
		// that must not reload German.
		Phone.Click("French");
		Assert.Equal((int)SystemLanguage.French, Globals.instance().selectedLanguage);
		Assert.Equal("en", LocalTextLoader.instance().m_language);
		Assert.Equal("Options", Phone.Text("popupOption/Root/Title"));

		// Chinese is chosen just before the restart, so the reopened list must mark Chinese and
		// not French.
		Phone.Click("Chinese");
		Phone.StartInLobby(save);
		Phone.OpenOptions();
		Phone.Click("Btn_Language");
		Assert.Contains("popupLanguage/Chinese (0, 0) toggle on", Phone.Show());
	}

	[Fact]
	public void J6_sound_and_music_switches_are_saved_with_the_profile()
	{
		string save = Phone.StartInLobby();
		Assert.True(Camera.main.GetComponent<AudioSource>().isPlaying);
		Phone.OpenOptions();
		Phone.Click("Tgl_Music");
		Phone.Wait(1.1f);
		Phone.Click("Tgl_Sound");
		Assert.False(Globals.instance().musicOn);
		Assert.False(Globals.instance().soundOn);
		Assert.False(Camera.main.GetComponent<AudioSource>().isPlaying);
		// The Tgl_Sound click itself must not play the 2D click source once sound is off.
		Assert.False(SoundPool.instance().m_source2D.isPlaying, "a click sound played with the sound off");

		Phone.StartInLobby(save);
		Assert.False(Globals.instance().musicOn);
		Assert.False(Globals.instance().soundOn);
		Assert.False(Camera.main.GetComponent<AudioSource>().isPlaying);
		Phone.OpenOptions();
		Assert.Contains("popupOption/Root/Tgl_Music (0, 0) toggle off", Phone.Show());
		Phone.Click("Tgl_Music");
		Assert.True(Globals.instance().musicOn);
		Assert.True(Camera.main.GetComponent<AudioSource>().isPlaying);
		Phone.Click("Tgl_Sound");
		// With sound back on, the same toggle click does play the click source.
		Assert.True(SoundPool.instance().m_source2D.isPlaying);
		Assert.Equal(Color.white, GameObject.Find("Tgl_Music/Icon_Music").GetComponent<UnityEngine.UI.RawImage>().color);
		Phone.NoErrors();
	}
}
