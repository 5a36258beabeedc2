/*
 * A persistent singleton that changes scenes in two steps. set_next_scene records the target and
 * an intermediate loading scene, then loads the loading scene after a delay. done() then starts
 * the asynchronous load of the recorded target. The named shortcuts fix the targets, and
 * on_play_scene first asks BundleManager to load a stage.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadScene : StaticObject
{
	private static bool s_appIsQuitting = false;
	private static LoadScene s_instance = null;
	public static string m_nextScene = "lobby";
	private static string m_loadingScene = "loading";

	
	public LoadScene()
    {
    }

	public static LoadScene instance() 
	{
		// Once any LoadScene is destroyed this flag stays set, so instance() returns null from
		// then on instead of creating a new object.
		if (s_appIsQuitting)
			return null;

		if (s_instance == null) {
			GameObject go = new GameObject();
			go.name = "LoadScene";
			s_instance = go.AddComponent(typeof(LoadScene)) as LoadScene;
		}
		return s_instance;
	}

	void OnDestroy()
	{	
		s_appIsQuitting = true ;
	}

	public void set_next_scene(string _scene, float delay, string _loading)
	{
		m_nextScene = _scene;
		m_loadingScene = _loading;

		// Invoke finds the method by its string name, so renaming _set_next_scene breaks the
		// delayed load without a compile error.
		Invoke("_set_next_scene", delay);
	}

	void _set_next_scene()
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene(m_loadingScene);
	}

	public AsyncOperation done()
	{
		// m_nextScene is static and starts as "lobby", so calling done() before any set_next_scene
		// loads that scene.
		return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(m_nextScene);
	}

	public void on_start_scene() 
	{
		set_next_scene ("start", 0.0f, "loading");
	}

	public void on_lobby_scene() 
	{
		set_next_scene ("lobbyVelrovo", 0.0f, "loading");
	}

	public void on_play_scene() 
	{
		// An empty mode picks a stage numbered by level, so level 3 gives "stage/stage3".
		// Otherwise the mode name is appended after "stage/stage_".
		if (Globals.instance ().m_mode == string.Empty) {
			BundleManager.instance ().load_stage ("stage/stage" + Globals.instance ().m_level);
		} else {
			BundleManager.instance ().load_stage ("stage/stage_" + Globals.instance ().m_mode);
		}

		set_next_scene ("play", 0.0f, "loading");
	}
}
