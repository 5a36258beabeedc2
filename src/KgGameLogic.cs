using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The play scene's controller. Its statics are the battle clock that units, bullets and pools
/// share: the game speed, the pause flag and the tween tags.
/// </summary>
public class KgGameLogic : MonoBehaviour
{
	static KgGameLogic s_instance = null;
	static float s_gameSpeed = 1f;
	static bool s_isPaused = false;
	static int s_tweenTag = 0;

	public ScenePlay m_scenePlay;

	[HideInInspector] public ObscuredInt m_idCurWave = 0;

	public static KgGameLogic instance()
	{
		return s_instance;
	}

	void Awake()
	{
		s_instance = this;
	}

	void OnDestroy()
	{
		if (s_instance == this) s_instance = null;
	}

	public static float get_game_speed()
	{
		return s_gameSpeed;
	}

	public static bool is_game_paused()
	{
		return s_isPaused;
	}

	/// <summary>
	/// Each call gives a new id for a unit's tweens, so their time scale can be set together.
	/// </summary>
	public static int generate_tween_tag()
	{
		return ++s_tweenTag;
	}

	/// <summary>
	/// Waits _time seconds of battle time: paused time does not count and the game speed does.
	/// </summary>
	public static IEnumerator co_wait_for_time(float _time)
	{
		while (_time > 0f)
		{
			yield return null;
			if (!s_isPaused) _time -= Time.deltaTime * s_gameSpeed;
		}
	}
}
