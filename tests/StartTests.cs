/*
 * Checks a first launch from Phone.Start. The logo scene plays with a new profile already on disk,
 * then the loading scene shows a random tip, a background from its list and a gauge, and then the
 * lobby opens.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void J1_first_launch_makes_a_profile_plays_the_logo_and_opens_the_lobby()
	{
		string save = Phone.Start();
		Phone.Wait(0.1f);
		Assert.Equal("logo", Engine.currentScene);
		Assert.Contains("spine idle2_2", Phone.Show());
		Assert.True(File.Exists(Path.Combine(save, "userData.dat")));
		// The secure key is made on first launch and is nonzero.
		Assert.NotEqual(0, (int)DataManager.instance().m_secureData.secureKey);

		// Ten seconds take the logo and loading scenes through to the lobby.
		Phone.Wait(10);
		Assert.StartsWith("lobby", Engine.currentScene);
		Assert.NotNull(SceneLobby.instance());
		Phone.NoErrors();
	}

	[Fact]
	public void J2_a_scene_change_shows_a_tip_and_the_gauge_then_the_target_scene()
	{
		Phone.Start();
		Assert.True(Phone.WaitFor(() => Engine.currentScene == "loading", 5));
		// One step lets SceneLoading pick its tip and image.
		Engine.Step();
		string[] tips = Enumerable.Range(1, 3).Select(n => LocalTextLoader.instance().get_string("loading_ment_" + n)).ToArray();
		SceneLoading loading = Phone.Find<SceneLoading>();
		Assert.Contains(loading.m_text.text, tips);
		Assert.Contains(loading.m_loadingImage.texture.name, loading.m_imagePaths);

		Assert.Equal(0f, loading.m_loadingGauge.m_gauge.fillAmount);
		Assert.True(Phone.WaitFor(() => Engine.currentScene != "loading", 5));
		// The gauge reads 0.9, to three decimals, when the scene changes.
		Assert.Equal(0.9f, loading.m_loadingGauge.m_gauge.fillAmount, 3);
		Assert.StartsWith("lobby", Engine.currentScene);
		Phone.NoErrors();
	}
}
