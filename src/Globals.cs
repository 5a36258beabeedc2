/*
 * Globals is a lazily created singleton MonoBehaviour that holds the player's session state:
 * currencies, selected heroes, pets, mercenaries and hon slots, settings, the current stage and
 * difficulty, and the lobby "new" badge counters. Each state property's setter compares the old
 * and new value and, on change, copies it into DataManager.instance().m_baseData and calls
 * save_user_data1(true). The matching Set_ methods only assign the field and refresh any label, so
 * they can apply loaded values without saving again. Language, game speed and the two SaveDataTKV
 * tables go to PlayerPrefs, and the first-run and free-chest values go to ObscuredPrefs. Stage
 * progress lives in DataManager's m_listClearedStage, which the star and map-id methods index by
 * stage id minus one.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;


public class Globals : StaticObject
{
	/// <summary>
	/// NORMAL is an alias of Story (both 0), so a switch over this enum never sees NORMAL as a
	/// separate case.
	/// </summary>
	public enum DIFFICULTY
	{
		Story=0,
		Challenge,
		Hard,
		Hell,
		NORMAL=Story
	}

	// Stage ids the ad checks look at: both name the first stage.
	public static class STAGE_TYPE
	{
		public const int SIMPLE = 1;
		public const int NORMAL = 1;
	}

	/// <summary>
	/// kor takes the integer value of Unity's SystemLanguage.Korean, so it can be compared directly
	/// with selectedLanguage, whose default in init_data is (int)Application.systemLanguage.
	/// </summary>
	public enum LANGUAGE
	{
		kor = (int)SystemLanguage.Korean
	}

	static Globals s_instance = null;
	private static bool s_appIsQuitting = false;

	/// <summary>
	/// On first use this creates a GameObject named "Globals" and adds the component to it. Once
	/// any Globals has run OnDestroy, the static quitting flag stays set and every later call
	/// returns null, so callers during shutdown must handle a null result.
	/// </summary>
	public static Globals instance()
	{
		if (s_appIsQuitting)
			return null;
		
		if( null == s_instance )
		{
			GameObject gameObject = new GameObject ();
			gameObject.name = "Globals";
			s_instance = gameObject.AddComponent (typeof(Globals)) as Globals;
		}
		
		return s_instance;
	}

	bool CLEAR_ALL_USERDATA = false;

	/// <summary>
	/// prefsKey is assigned to ObscuredPrefs.CryptoKey in Awake and, while playing, in OnValidate,
	/// so changing it changes the key used for every later ObscuredPrefs read and write.
	/// </summary>
	[Header( "Other" )]
	public string prefsKey = "PREFS_CRYPTO_KEY";
	public ObscuredString prefsKey2 = "PREFS_CRYPTO_KEY_2";

	public int APP_FPS = 60;
	public int m_newHeight = 0;

	public int m_heroSlotLimit;
	public int m_heroLimit;
	public int m_heroMax;
	public int m_petLimit;
	public int m_petMax;
	public int m_mercenaryLimit;
	public int m_mercenaryMax;
	public int m_honSlotLimit;
	public int m_honLimit;
	public int m_honMax;

	/// <summary>
	/// m_stageMax is the highest stage id: the map-id methods cap their result at it, and the
	/// cleared_all checks need at least this many entries in m_listClearedStage.
	/// </summary>
	public int m_stageMax;

	[HideInInspector] public int m_buildNum = 0;
	[HideInInspector] public int m_firstLobby = 0;
	[HideInInspector] public bool m_showCouponMenu = false;

	[HideInInspector] public ObscuredInt m_timeFreeChest = 0;
	[HideInInspector] public ObscuredInt m_freeChestRate = 0;
	[HideInInspector] public ObscuredInt m_freeChestAmount = 0;

	/// <summary>
	/// m_eDifficulty only affects get_difficulty_rate and get_difficulty_string while m_mode is
	/// empty.
	/// </summary>
	[HideInInspector] public DIFFICULTY m_eDifficulty = DIFFICULTY.Challenge;
	[HideInInspector] public bool m_isBattle = false;
	[HideInInspector] public bool m_isWinBattle = false;

	/// <summary>
	/// A non-empty m_mode makes the difficulty rate depend on the current wave, and the difficulty
	/// string becomes the mode text itself.
	/// </summary>
	public ObscuredString m_mode = string.Empty;

	private bool m_firstRun = true;
	[HideInInspector] private string m_acceptDate = string.Empty;
	private int m_dw = 0;
	private int m_dh = 0;

	/// <summary>
	/// Both tables are loaded in init_data from PlayerPrefs key and value strings, and are written
	/// back whole on every set.
	/// </summary>
	private SaveDataTKV	m_showMonsterInfo = new SaveDataTKV();
	private SaveDataTKV	m_newHonInfo = new SaveDataTKV();


	/// <summary>
	/// m_level is the selected stage id, counted from 1. set_last_map_id writes it and save_star
	/// reads it to find the list entry at index m_level-1.
	/// </summary>
	public ObscuredInt m_level { set; get; }
	/// <summary>
	/// Any assignment clears the flag, whatever value is given. Only the first change from true
	/// writes firstRun=0 and the current local time as acceptDate to ObscuredPrefs and saves them.
	/// </summary>
	public bool firstRun
	{
		get { return m_firstRun; }
		set
		{
			bool prev = m_firstRun;
			m_firstRun = false;

			if (prev != m_firstRun)
			{
				ObscuredPrefs.SetInt ("firstRun", 0);
				ObscuredPrefs.SetString ("acceptDate", System.DateTime.Now.ToString ());

				ObscuredPrefs.Save ();
			}
		}
	}
	public int deviceWidth 	{ get { return m_dw; } }
	public int deviceHeight { get { return m_dh; } }

	
	
	public void init_showMonsterInfo()
	{
	}
	public string get_showMonsterInfo(string _key)
	{
		return m_showMonsterInfo.get_data (_key);
	}
	/// <summary>
	/// Updates one entry, then stores the table's whole key string and value string under monster_k
	/// and monster_v, the keys init_data reads them from on the next launch.
	/// </summary>
	public void set_showMonsterInfo(string _key, string _value)
	{
		m_showMonsterInfo.set_data (_key, _value);
		PlayerPrefs.SetString("monster_k", m_showMonsterInfo.get_key_string());
		PlayerPrefs.SetString("monster_v", m_showMonsterInfo.get_string());

		PlayerPrefs.Save ();
	}
	
	
	
	public string get_newHonInfo(string _key)
	{
		return m_newHonInfo.get_data (_key);
	}
	/// <summary>
	/// Same pattern as set_showMonsterInfo, using the hon_k and hon_v PlayerPrefs keys.
	/// </summary>
	public void set_newHonInfo(string _key, string _value)
	{
		m_newHonInfo.set_data (_key, _value);
		PlayerPrefs.SetString("hon_k", m_newHonInfo.get_key_string());
		PlayerPrefs.SetString("hon_v", m_newHonInfo.get_string());

		PlayerPrefs.Save ();
	}
	
	

	/// <summary>
	/// These label references may be null, and every currency setter checks them before updating
	/// text.
	/// </summary>
	[HideInInspector] public TextMeshProUGUI m_txtCurGem;
	[HideInInspector] public TextMeshProUGUI m_txtCurGold;
	[HideInInspector] public TextMeshProUGUI m_txtCurStar;
	[HideInInspector] public UnityEngine.UI.Text m_txtCurTrophy;

	private ObscuredInt m_curGems = 89900;
	private ObscuredInt m_curGold = 84419;
	private ObscuredInt m_curStar = 5000;
	private ObscuredInt m_curTrophy = 5;
	private ObscuredInt m_curTrophyOpenCount = 0;

	private int m_selectedLanguage = -1;
	private int m_gameSpeed = -1;

	private bool m_soundOn = true;
	private bool m_musicOn = true;
	private int m_tutorialStep = 0;

	private ObscuredInt m_firstHeroIndex = 1;
	private ObscuredInt m_secondHeroIndex = 2;

	private ObscuredInt m_firstPetIndex = 1;
	public ObscuredInt selectedPetIndex = 0;
	
	private ObscuredInt m_firstMercenaryIndex = 1;

	private ObscuredInt m_firstHonIndex = 0;
	private ObscuredInt m_secondHonIndex = 0;
	private ObscuredInt m_thirdHonIndex = 0;

	/// <summary>
	/// The label is tweened from the previous to the new amount over 0.3 seconds even when the
	/// value does not change, but DataManager is only updated and saved when it does. For example,
	/// going from 100 to 150 gems animates 100→150 and saves gem=150.
	/// </summary>
	public ObscuredInt curGems
	{
		get { return m_curGems; }
		set
		{
			int prev = m_curGems;
			m_curGems = value;

			if (m_txtCurGem)
			{
				Helper.tween_number( m_txtCurGem, prev, m_curGems, 0.3f );
			}

			if (prev != m_curGems)
			{
				DataManager.instance().m_baseData.gem = m_curGems;
				DataManager.instance().save_user_data1( true );
			}
		}
	}
	/// <summary>
	/// Sets the amount without a tween or a save, and writes the label with "n0" formatting, so
	/// 12345 shows as 12,345 (group separator per current culture).
	/// </summary>
	public void Set_curGems(int _value)
	{
		m_curGems = _value;
		if (m_txtCurGem)  m_txtCurGem.text = m_curGems.ToString("n0");
	}

	public ObscuredInt curGold
	{
		get { return m_curGold; }
		set
		{
			int prev = m_curGold;
			m_curGold = value;

			if (m_txtCurGold)
			{
				Helper.tween_number( m_txtCurGold, prev, m_curGold, 0.3f );
			}

			if (prev != m_curGold)
			{
				DataManager.instance().m_baseData.gold = m_curGold;
				DataManager.instance().save_user_data1( true );
			}
		}
	}
	public void Set_curGold(int _value)
	{
		m_curGold = _value;
		if (m_txtCurGold)  m_txtCurGold.text = m_curGold.ToString("n0");
	}

	public ObscuredInt curStar
	{
		get { return m_curStar; }
		set
		{
			int prev = m_curStar;
			m_curStar = value;
			
			if (m_txtCurStar)
			{
				Helper.tween_number( m_txtCurStar, prev, m_curStar, 0.3f );
			}

			if (prev != m_curStar)
			{
				DataManager.instance().m_baseData.star = m_curStar;
				DataManager.instance().save_user_data1( true );
			}
		}
	}
	public void Set_curStar(int _value)
	{
		m_curStar = _value;
		if (m_txtCurStar)  m_txtCurStar.text = m_curStar.ToString("n0");
	}

	/// <summary>
	/// The trophy label is set directly, without a tween, as the count over a fixed 5, for example
	/// "3/5".
	/// </summary>
	public ObscuredInt curTrophy
	{
		get { return m_curTrophy; }
		set
		{
			int prev = m_curTrophy;
			m_curTrophy = value;
			if (m_txtCurTrophy)  m_txtCurTrophy.text = m_curTrophy.ToString() + "/5";
			
			if (prev != m_curTrophy)
			{
				DataManager.instance().m_baseData.trophy = m_curTrophy;
				DataManager.instance().save_user_data1( true );
			}
		}
	}
	public void Set_curTrophy(int _value)
	{
		m_curTrophy = _value;
		if (m_txtCurTrophy)  m_txtCurTrophy.text = m_curTrophy.ToString() + "/5";
	}

	/// <summary>
	/// This value has no label, so only the change check and the save to trophyOpen apply.
	/// </summary>
	public ObscuredInt curTrophyOpenCount
	{
		get { return m_curTrophyOpenCount; }
		set
		{
			int prev = m_curTrophyOpenCount;
			m_curTrophyOpenCount = value;
			
			if (prev != m_curTrophyOpenCount)
			{
				DataManager.instance().m_baseData.trophyOpen = m_curTrophyOpenCount;
				DataManager.instance().save_user_data1( true );
			}
		}
	}
	public void Set_curTrophyOpenCount(int _value)
	{
		m_curTrophyOpenCount = _value;
	}


	/// <summary>
	/// Language and game speed are stored in PlayerPrefs under "language" and "gameSpeed", not in
	/// DataManager's base data.
	/// </summary>
	public int selectedLanguage
	{
		get { return m_selectedLanguage; }
		set
		{
			int prev = m_selectedLanguage;
			m_selectedLanguage = value;

			if (prev != m_selectedLanguage)
			{
				PlayerPrefs.SetInt("language", m_selectedLanguage);

				PlayerPrefs.Save ();
			}
		}
	}
	public int gameSpeed
	{
		get { return m_gameSpeed; }
		set
		{
			int prev = m_gameSpeed;
			m_gameSpeed = value;

			if (prev != m_gameSpeed)
			{
				PlayerPrefs.SetInt("gameSpeed", m_gameSpeed);

				PlayerPrefs.Save ();
			}
		}
	}

	/// <summary>
	/// Sound, music, tutorial step and the unit index properties below all follow the same rule:
	/// DataManager is written and saved only when the value actually changes.
	/// </summary>
	public bool soundOn
	{
		get { return m_soundOn; }
		set
		{
			bool prev = m_soundOn;
			m_soundOn = value;

			if (prev != m_soundOn)
			{
				DataManager.instance().m_baseData.soundOn = m_soundOn;
				DataManager.instance().save_user_data1( true );
			}
		}
	}
	public void Set_soundOn(bool _value)
	{
		m_soundOn = _value;
	}

	public bool musicOn
	{
		get { return m_musicOn; }
		set
		{
			bool prev = m_musicOn;
			m_musicOn = value;

			if (prev != m_musicOn)
			{
				DataManager.instance().m_baseData.musicOn = m_musicOn;
				DataManager.instance().save_user_data1( true );
			}
		}
	}
	public void Set_musicOn(bool _value)
	{
		m_musicOn = _value;
	}

	public int tutorialStep
	{
		get { return m_tutorialStep; }
		set
		{
			int prev = m_tutorialStep;
			m_tutorialStep = value;

			if (prev != m_tutorialStep)
			{
				DataManager.instance().m_baseData.tutorialStep = m_tutorialStep;
				DataManager.instance().save_user_data1( true );
			}
		}
	}
	public void Set_tutorialStep(int _value)
	{
		m_tutorialStep = _value;
	}

	
	public int firstHeroIndex
	{
		get { return m_firstHeroIndex; }
		set
		{
			int prev = m_firstHeroIndex;
			m_firstHeroIndex = value;

			if (prev != m_firstHeroIndex)
			{
				DataManager.instance().m_baseData.firstHero = m_firstHeroIndex;
				DataManager.instance().save_user_data1( true );
			}
		}
	}
	public void Set_firstHeroIndex(int _value)
	{
		m_firstHeroIndex = _value;
	}

	public int secondHeroIndex
	{
		get { return m_secondHeroIndex; }
		set
		{
			int prev = m_secondHeroIndex;
			m_secondHeroIndex = value;

			if (prev != m_secondHeroIndex)
			{
				DataManager.instance().m_baseData.secondHero = m_secondHeroIndex;
				DataManager.instance().save_user_data1( true );
			}
		}
	}
	public void Set_secondHeroIndex(int _value)
	{
		m_secondHeroIndex = _value;
	}

	
	public int firstPetIndex
	{
		get { return m_firstPetIndex; }
		set
		{
			int prev = m_firstPetIndex;
			m_firstPetIndex = value;

			if (prev != m_firstPetIndex)
			{
				DataManager.instance().m_baseData.firstPet = m_firstPetIndex;
				DataManager.instance().save_user_data1( true );
			}
		}
	}
	public void Set_firstPetIndex(int _value)
	{
		m_firstPetIndex = _value;
	}
	
	public int firstMercenaryIndex
	{
		get { return m_firstMercenaryIndex; }
		set
		{
			int prev = m_firstMercenaryIndex;
			m_firstMercenaryIndex = value;
			
			if (prev != m_firstMercenaryIndex)
			{
				DataManager.instance().m_baseData.firstMercenary = m_firstMercenaryIndex;
				DataManager.instance().save_user_data1( true );
			}
		}
	}
	public void Set_firstMercenaryIndex(int _value)
	{
		m_firstMercenaryIndex = _value;
	}
	


	public int firstHonIndex
	{
		get { return m_firstHonIndex; }
		set
		{
			int prev = m_firstHonIndex;
			m_firstHonIndex = value;
			
			if (prev != m_firstHonIndex)
			{
				DataManager.instance().m_baseData.firstHon = m_firstHonIndex;
				DataManager.instance().save_user_data1( true );
			}
		}
	}
	public void Set_firstHonIndex(int _value)
	{
		m_firstHonIndex = _value;
	}
	public int secondHonIndex
	{
		get { return m_secondHonIndex; }
		set
		{
			int prev = m_secondHonIndex;
			m_secondHonIndex = value;
			
			if (prev != m_secondHonIndex)
			{
				DataManager.instance().m_baseData.secondHon = m_secondHonIndex;
				DataManager.instance().save_user_data1( true );
			}
		}
	}
	public void Set_secondHonIndex(int _value)
	{
		m_secondHonIndex = _value;
	}
	public int thirdHonIndex
	{
		get { return m_thirdHonIndex; }
		set
		{
			int prev = m_thirdHonIndex;
			m_thirdHonIndex = value;
			
			if (prev != m_thirdHonIndex)
			{
				DataManager.instance().m_baseData.thirdHon = m_thirdHonIndex;
				DataManager.instance().save_user_data1( true );
			}
		}
	}
	public void Set_thirdHonIndex(int _value)
	{
		m_thirdHonIndex = _value;
	}

	/// <summary>
	/// Slots 2 and 1 return the stored third and second index as they are. Any other slot below 3,
	/// including negatives, reads the first slot, which is reported only when its index is positive
	/// and the "Hon" unit data for it exists with gLv above 0; otherwise the result is 0.
	/// </summary>
	public int get_hon_index(int _slot)
	{
		if (_slot >= 3) return 0;

		if (_slot == 2) return thirdHonIndex;
		else if (_slot == 1) return secondHonIndex;
		if (firstHonIndex > 0)
		{
			UnitUserData _data = DataManager.instance().get_unit_user_data(firstHonIndex, "Hon");
			if (_data != null && _data.gLv > 0) return firstHonIndex;
		}

		return 0;
	}

	/// <summary>
	/// After placing the index, this clears the same index from at most one other slot, checking
	/// the other slots in a fixed order. For example, with first=5, calling set_hon_index(2, 5)
	/// sets third=5 and clears first to 0. Each assignment goes through a property setter, so every
	/// slot that changes triggers its own save.
	/// </summary>
	public void set_hon_index(int _slot, int _index)
	{
		if (_slot >= 3) return;

		if (_slot == 2)
		{
			thirdHonIndex = _index;
			if (secondHonIndex == _index) secondHonIndex = 0;
			else if (firstHonIndex == _index) firstHonIndex = 0;
		}
		else if (_slot == 1)
		{
			secondHonIndex = _index;
			if (thirdHonIndex == _index) thirdHonIndex = 0;
			else if (firstHonIndex == _index) firstHonIndex = 0;
		}
		else
		{
			firstHonIndex = _index;
			if (thirdHonIndex == _index) thirdHonIndex = 0;
			else if (secondHonIndex == _index) secondHonIndex = 0;
		}
	}	
	
	public int m_showMenu = 0;
	[HideInInspector] public ObscuredLong m_infinityHighScore = 0;


	private int m_newCountHero = 0;
	private int m_newCountHon = 0;
	private int m_newCountMercenary = 0;

	private int m_newCountFirst7 = 0;
	private int m_newCountDaily = 0;
	private int m_newCountChest = 0;
	private int m_newCountInGame = 0;
	private int m_newCountAchievement = 0;

	private bool savesAlterationDetected = false;
	private bool foreignSavesDetected = false;
	private bool injectionDetected = false;
	private bool speedHackDetected = false;
	private bool timeCheatingDetected = false;
	private bool obscuredTypeCheatDetected = false;
	private bool wallHackCheatDetected = false;


	/// <summary>
	/// OnValidate runs when the component is edited in the inspector. Outside play mode the crypto
	/// key is left alone.
	/// </summary>
	void OnValidate()
	{
		if( Application.isPlaying )
		{
			ObscuredPrefs.CryptoKey = prefsKey;
		}
	}
	
	/// <summary>
	/// Screen size is captured once here, so deviceWidth and deviceHeight do not follow later
	/// resolution changes.
	/// </summary>
	void Awake()
	{
		_Awake ();
		m_dw = Screen.width;
		m_dh = Screen.height;
		// The crypto key and the alteration and foreign-save callbacks are set before init_data,
		// so its ObscuredPrefs reads use this key and any detection during those reads sets the
		// flags.
		ObscuredPrefs.CryptoKey = prefsKey;

		ObscuredPrefs.onAlterationDetected = SavesAlterationDetected;
		ObscuredPrefs.onPossibleForeignSavesDetected = ForeignSavesDetected;

		init_data ();
	}

	public void init_data()
	{
		// When nothing is stored, the defaults are firstRun=1 (true), no accept date, free-chest
		// rate 1 and free-chest time 600.
		m_firstRun = ObscuredPrefs.GetInt("firstRun", 1) == 1;
		m_acceptDate = ObscuredPrefs.GetString("acceptDate", string.Empty);
		m_freeChestRate = ObscuredPrefs.GetInt("freeCR", 1);
		m_timeFreeChest = ObscuredPrefs.GetInt("freeCT", 600);

		m_selectedLanguage = PlayerPrefs.GetInt("language", (int)Application.systemLanguage);
		m_gameSpeed = PlayerPrefs.GetInt("gameSpeed", 1);


		// Each table is initialised with a name, a stored key string and a stored value string
		// (defaulting to "mon1" and "0"), and "0" as the last argument.
		m_showMonsterInfo.init("monster", PlayerPrefs.GetString("monster_k", "mon1"), PlayerPrefs.GetString("monster_v", "0"), "0" );
		
		m_newHonInfo.init("hon", PlayerPrefs.GetString("hon_k", "mon1"), PlayerPrefs.GetString("hon_v", "0"), "0" );
	}

	void Start()
	{
		// DOTween is set up with recycling off, safe mode on and only errors logged, before any
		// Helper.tween_number call.
		DG.Tweening.DOTween.Init(false, true, DG.Tweening.LogBehaviour.ErrorsOnly);
	}
	
	void OnDestroy()
	{
		// This static flag is what makes instance() return null from now on.
		s_appIsQuitting = true;
	}
	
	/// <summary>
	/// Each detection handler only sets its flag and logs; nothing shown here reads the flags back.
	/// </summary>
	public void OnSpeedHackDetected()
	{
		speedHackDetected = true;
		Debug.Log ("Speed hack Detected!");
	}
	
	public void OnTimeCheatingDetected()
	{
		timeCheatingDetected = true;
		Debug.Log ("Time cheating Detected!");
	}
	
	void OnTimeCheatingError()
	{
		Debug.LogWarning ("Could not get online time at Time Cheating Detector!");
	}
	
	public void OnInjectionDetected()
	{
		injectionDetected = true;
		Debug.Log ("Injection Detected!");
	}
	
	public void OnInjectionDetectedWithCause(string cause)
	{
		injectionDetected = true;
		Debug.Log ("Injection Detected! Cause: " + cause);
	}
	
	public void OnObscuredTypeCheatingDetected()
	{
		obscuredTypeCheatDetected = true;
		Debug.Log ("Obscured Vars Cheating Detected!");
	}
	
	public void OnWallHackDetected()
	{
		wallHackCheatDetected = true;
		Debug.Log ("Wall hack Detected!");
	}
	
	/// <summary>
	/// This is assigned to ObscuredPrefs.onAlterationDetected in Awake.
	/// </summary>
	void SavesAlterationDetected()
	{
		savesAlterationDetected = true;
	}
	
	void ForeignSavesDetected()
	{
		foreignSavesDetected = true;
	}

	/// <summary>
	/// While m_mode is empty, the rate comes from the difficulty: 0.75, 1.0, 1.25 or 2.0. Otherwise
	/// it grows with the current wave.
	/// </summary>
	public float get_difficulty_rate()
	{
		float _rate = 1.0f;

		if (m_mode == string.Empty)
		{
			switch (m_eDifficulty)
			{
				case Globals.DIFFICULTY.Story 		: _rate = 0.75f; break;
				case Globals.DIFFICULTY.Challenge	: _rate = 1.0f; break;
				case Globals.DIFFICULTY.Hard 		: _rate = 1.25f; break;
				case Globals.DIFFICULTY.Hell 		: _rate = 2.0f; break;
			}
		}
		else
		{
			// Waves up to 30 give 0.75 + wave×0.01 (wave 20 gives 0.95, wave 30 gives 1.05). From
			// wave 31 the base jumps to 1.35, plus 0.02 for each wave past 31 (wave 40 gives 1.35
			// + 9×0.02 = 1.53).
			if (KgGameLogic.instance().m_idCurWave > 30) _rate = 1.35f + (((int)KgGameLogic.instance().m_idCurWave-31) * 0.02f);
			else													_rate = 0.75f + ((int)KgGameLogic.instance().m_idCurWave * 0.01f);
		}

		return _rate;
	}

	/// <summary>
	/// The difficulty name is lowercase; if m_mode is set, it is returned instead.
	/// </summary>
	public string get_difficulty_string()
	{
		string _str = string.Empty;

		if (m_mode == string.Empty)
		{
			switch (m_eDifficulty)
			{
				case Globals.DIFFICULTY.Story 		: _str = "story"; break;
				case Globals.DIFFICULTY.Challenge	: _str = "challenge"; break;
				case Globals.DIFFICULTY.Hard 		: _str = "hard"; break;
				case Globals.DIFFICULTY.Hell 		: _str = "hell"; break;
			}

		}
		else
		{
			_str = m_mode;
		}

		return _str;
	}
	
	/// <summary>
	/// Stage ids start at 1 and map to list index id-1. An id beyond the list, meaning a stage
	/// never cleared, gives 0.
	/// </summary>
	public int get_clear_state_star(int id)
	{
		if (id > DataManager.instance().m_userData.m_listClearedStage.Count)
			return 0;
		
		return DataManager.instance().m_userData.m_listClearedStage[id-1].cnt;
	}
	
	/// <summary>
	/// An id past the end of the list always counts as a first clear. Otherwise the stored count is
	/// compared with a threshold per difficulty: below 4 for 1, below 5 for 2, below 6 for 3, and
	/// exactly 0 for any other value.
	/// </summary>
	public bool is_first_clear_stage(int id, int difficulty)
	{
		if (id > DataManager.instance().m_userData.m_listClearedStage.Count)
			return true;
		
		if (difficulty == 1)
			return DataManager.instance().m_userData.m_listClearedStage[id-1].cnt < 4;
		else if (difficulty == 2)
			return DataManager.instance().m_userData.m_listClearedStage[id-1].cnt < 5;
		else if (difficulty == 3)
			return DataManager.instance().m_userData.m_listClearedStage[id-1].cnt < 6;
		
		return DataManager.instance().m_userData.m_listClearedStage[id-1].cnt == 0;
	}
	
	// 스테이지에 스타갯수 저장 및 다음스테이지 해제
	public void save_star(ObscuredInt cntStar)
	{
		// Only a stage already in the list, or the one directly after its end, can record stars.
		// Any later m_level is ignored.
		if (m_level > DataManager.instance().m_userData.m_listClearedStage.Count+1)		return;

		bool _isClear = false;

		// A stage just past the end is appended with the full star count. A three-star result
		// there also adds a trophy.
		if (m_level > DataManager.instance().m_userData.m_listClearedStage.Count)
		{
			_DataIC _newData = new _DataIC();
			_newData.id = m_level;
			_newData.cnt = cntStar;
			DataManager.instance().m_userData.m_listClearedStage.Add(_newData);
			_isClear = true;

			if (cntStar == 3) curTrophy++;

			curStar += cntStar;
		}
		else if (DataManager.instance().m_userData.m_listClearedStage[m_level-1].cnt < cntStar)
		{
			// For an improved result, only the difference is added to curStar: a stored 1 improved
			// to 3 adds 2 stars and, because the new count is 3 or more, a trophy. The edited copy
			// is written back into the list so the new count is kept.
			_DataIC _sd = DataManager.instance().m_userData.m_listClearedStage[m_level-1];
			int dis = (int)cntStar - (int)_sd.cnt;
			if (dis > 0) curStar += dis;
			_sd.cnt = cntStar;
			DataManager.instance().m_userData.m_listClearedStage[m_level-1] = _sd;
			_isClear = true;

			if (cntStar >= 3) curTrophy++;
		}

		// DataManager.clear_stage is told only about a first clear or an improved result. Equal or
		// lower results do nothing.
		if (_isClear) DataManager.instance().clear_stage(m_level, cntStar);
	}

	/// <summary>
	/// Returns the first listed stage still at count 0. If there is none, it returns the stage
	/// after the last listed one, capped at m_stageMax.
	/// </summary>
	public int get_last_map_id()
	{
		for (int i=0; i<DataManager.instance().m_userData.m_listClearedStage.Count; i++)
		{
			if (DataManager.instance().m_userData.m_listClearedStage[i].cnt == 0)
				return DataManager.instance().m_userData.m_listClearedStage[i].id;
		}

		if (DataManager.instance().m_userData.m_listClearedStage.Count >= m_stageMax)		return m_stageMax;
		return (DataManager.instance().m_userData.m_listClearedStage.Count+1);
	}

	/// <summary>
	/// Like get_last_map_id, except that once every stage up to m_stageMax is listed, it returns
	/// the first stage whose count is still below 6, falling back to m_stageMax.
	/// </summary>
	public int get_next_map_id()
	{
		for (int i=0; i<DataManager.instance().m_userData.m_listClearedStage.Count; i++)
		{
			if (DataManager.instance().m_userData.m_listClearedStage[i].cnt == 0)
				return DataManager.instance().m_userData.m_listClearedStage[i].id;
		}

		if (DataManager.instance().m_userData.m_listClearedStage.Count >= m_stageMax)
		{
			for (int i=0; i<DataManager.instance().m_userData.m_listClearedStage.Count; i++)
			{
				if (DataManager.instance().m_userData.m_listClearedStage[i].cnt < 6)
					return DataManager.instance().m_userData.m_listClearedStage[i].id;
			}

			return m_stageMax;
		}

		return (DataManager.instance().m_userData.m_listClearedStage.Count+1);
	}

	/// <summary>
	/// Uses the same choice as get_next_map_id but stores it in m_level. The final fallback is
	/// capped at m_stageMax, so m_level never exceeds it.
	/// </summary>
	public void set_last_map_id()
	{
		for (int i=0; i<DataManager.instance().m_userData.m_listClearedStage.Count; i++)
		{
			if (DataManager.instance().m_userData.m_listClearedStage[i].cnt == 0)
			{
				m_level = DataManager.instance().m_userData.m_listClearedStage[i].id;
				return;
			}
		}

		if (DataManager.instance().m_userData.m_listClearedStage.Count >= m_stageMax)
		{
			for (int i=0; i<DataManager.instance().m_userData.m_listClearedStage.Count; i++)
			{
				if (DataManager.instance().m_userData.m_listClearedStage[i].cnt < 6)
				{
					m_level = DataManager.instance().m_userData.m_listClearedStage[i].id;
					return;
				}
			}
		}

		m_level = (DataManager.instance().m_userData.m_listClearedStage.Count+1);
		if( m_level > m_stageMax )			m_level = m_stageMax;
	}

	public int newCountHero { get { return m_newCountHero; } }
	public int newCountHon { get { return m_newCountHon; } }
	public int newCountMercenary { get { return m_newCountMercenary; } }

	/// <summary>
	/// The add methods increase a counter and the open methods reset it to 0. Both then refresh the
	/// badge, so its state always matches the counters.
	/// </summary>
	public void on_add_hero()
	{
		m_newCountHero++;
		show_new_hero_room();
	}

	public void on_open_hero()
	{
		m_newCountHero = 0;
		show_new_hero_room();
	}

	public void on_add_hon()
	{
		m_newCountHon++;
		show_new_hero_room();
	}

	public void on_open_hon()
	{
		m_newCountHon = 0;
		show_new_hero_room();
	}
	
	public void on_add_mercenary()
	{
		m_newCountMercenary++;
		show_new_hero_room();
	}
	
	public void on_open_mercenary()
	{
		m_newCountMercenary = 0;
		show_new_hero_room();
	}

	/// <summary>
	/// The "Raw_New" child of the hero-room menu is shown while any of the three counters is
	/// nonzero. Without a lobby scene instance, nothing happens.
	/// </summary>
	void show_new_hero_room()
	{
		if (SceneLobby.instance() == null) return;

		if (m_newCountHero == 0 && m_newCountHon == 0 && m_newCountMercenary == 0)
		{
			Transform _newRaw = SceneLobby.instance().m_menuHeroRoom.transform.Find("Raw_New");
			if (_newRaw) _newRaw.gameObject.SetActive(false);
		}
		else
		{
			Transform _newRaw = SceneLobby.instance().m_menuHeroRoom.transform.Find("Raw_New");
			if (_newRaw) _newRaw.gameObject.SetActive(true);
		}
	}

	public int newCountFirst7 { get { return m_newCountFirst7; } }
	public int newCountDaily { get { return m_newCountDaily; } }
	public int newCountAchievement { get { return m_newCountAchievement; } }

	public void on_add_first7()
	{
		m_newCountFirst7++;
		show_new_quest();
	}
	
	public void on_open_first7()
	{
		m_newCountFirst7 = 0;
		show_new_quest();
	}

	public void on_add_daily()
	{
		m_newCountDaily++;
		show_new_quest();
	}
	
	public void on_open_daily()
	{
		m_newCountDaily = 0;
		show_new_quest();
	}

	public void on_add_achievement()
	{
		m_newCountAchievement++;
		show_new_quest();
	}
	
	public void on_open_achievement()
	{
		m_newCountAchievement = 0;
		show_new_quest();
	}

	/// <summary>
	/// Same badge rule for the quest menu, driven by the first7, daily and achievement counters.
	/// </summary>
	void show_new_quest()
	{
		if (SceneLobby.instance() == null) return;

		if (m_newCountFirst7 == 0 && m_newCountDaily == 0 && m_newCountAchievement == 0)
		{
			Transform _newRaw = SceneLobby.instance().m_menuQuest.transform.Find("Raw_New");
			if (_newRaw) _newRaw.gameObject.SetActive(false);
		}
		else
		{
			Transform _newRaw = SceneLobby.instance().m_menuQuest.transform.Find("Raw_New");
			if (_newRaw) _newRaw.gameObject.SetActive(true);
		}
	}

	public int newCountChest { get { return m_newCountChest; } }
	public int newCountInGame { get { return m_newCountInGame; } }

	public void on_add_shop_chest()
	{
		m_newCountChest++;
		show_new_shop();
	}
	
	public void on_open_chest()
	{
		m_newCountChest = 0;
		show_new_shop();
	}

	public void on_add_shop_ingame()
	{
		m_newCountInGame++;
		show_new_shop();
	}
	
	public void on_open_ingame()
	{
		m_newCountInGame = 0;
		show_new_shop();
	}

	/// <summary>
	/// This is public, unlike the other badge methods, and it also reads the "new_package" value
	/// from PlayerPrefs.
	/// </summary>
	public void show_new_shop()
	{
		if (SceneLobby.instance() == null) return;

		int _isNewPackage = PlayerPrefs.GetInt("new_package", 0);

		// The shop badge is hidden only when both counters are 0 and "new_package" equals 11. Any
		// other stored value, including the default 0, keeps it visible.
		if (m_newCountChest == 0 && m_newCountInGame == 0 && _isNewPackage == 11)
		{
			Transform _newRaw = SceneLobby.instance().m_menuShop.transform.Find("Raw_New");
			if (_newRaw) _newRaw.gameObject.SetActive(false);
		}
		else
		{
			Transform _newRaw = SceneLobby.instance().m_menuShop.transform.Find("Raw_New");
			if (_newRaw) _newRaw.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// True only when at least m_stageMax stages are listed and every listed count is 4 or more.
	/// This matches the challenge threshold in is_first_clear_stage.
	/// </summary>
	public bool cleared_all_challenge()
	{
		if (DataManager.instance().m_userData.m_listClearedStage.Count < m_stageMax) return false;

		for (int i=0; i<DataManager.instance().m_userData.m_listClearedStage.Count; i++)
		{
			if (DataManager.instance().m_userData.m_listClearedStage[i].cnt < 4)
				return false;
		}

		return true;
	}
	
	/// <summary>
	/// Same check as cleared_all_challenge with a threshold of 5, matching the hard threshold in
	/// is_first_clear_stage.
	/// </summary>
	public bool cleared_all_hard()
	{
		if (DataManager.instance().m_userData.m_listClearedStage.Count < m_stageMax) return false;

		for (int i=0; i<DataManager.instance().m_userData.m_listClearedStage.Count; i++)
		{
			if (DataManager.instance().m_userData.m_listClearedStage[i].cnt < 5)
				return false;
		}

		return true;
	}
}
