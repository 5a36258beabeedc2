using UnityEngine;

/// <summary>
/// Asset bundles are served from Resources: an asset of bundle "image" named "Icon_Gem" under
/// "/03_Item/" is the resource "image/03_Item/Icon_Gem". Kept across scene loads.
/// </summary>
public class BundleManager : StaticObject
{
	static BundleManager s_instance = null;
	static bool s_appIsQuitting = false;

	[HideInInspector] public bool m_isLoaded = false;
	[HideInInspector] public string m_stagePath = string.Empty;

	public static BundleManager instance()
	{
		if (s_appIsQuitting)
			return null;

		if (s_instance == null)
		{
			GameObject go = new GameObject();
			go.name = "BundleManager";
			s_instance = go.AddComponent(typeof(BundleManager)) as BundleManager;
		}
		return s_instance;
	}

	void Awake()
	{
		_Awake();
	}

	void OnDestroy()
	{
		s_appIsQuitting = true;
	}

	/// <summary>
	/// A null middle part stands for "/".
	/// </summary>
	public T load_resource<T>(string _bundle, string _name, string _pathMid) where T : Object
	{
		return Resources.Load<T>(_bundle + (_pathMid ?? "/") + _name);
	}

	/// <summary>
	/// A GameObject is instantiated from its prefab; any other asset is returned as loaded.
	/// </summary>
	public T instantiate_resource<T>(string _bundle, string _name, string _pathMid) where T : Object
	{
		T res = load_resource<T>(_bundle, _name, _pathMid);
		if (res is GameObject)
		{
			return Instantiate(res);
		}
		return res;
	}

	/// <summary>
	/// Remembers the stage whose map the play scene builds.
	/// </summary>
	public void load_stage(string _path)
	{
		m_stagePath = _path;
	}

	/// <summary>
	/// Everything a scene needs is in Resources, so the scene is ready at once.
	/// </summary>
	public void load_scene(string _scene)
	{
		m_isLoaded = true;
	}
}
