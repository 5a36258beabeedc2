/*
 * Keeps one lazily created DataManager that owns the player profile: a secure record holding the
 * per-profile key, a base record that is copied into Globals, and six UserData sections (items,
 * cleared stages, m_seure, coupons, units, upgrades). Start builds a fresh profile when the secure
 * record has no key, and otherwise calls load. The secure record is always read first, because
 * every other local section is encrypted with a string built around its secureKey. Each other
 * section is kept in two alternating files, with PlayerPrefs entries recording which copy was last
 * completed. Coroutines push the same data to cloud saved games or pull it back, bracketing the
 * write with start and end version records and alternating between two key sets.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.UI;

public class DataManager : StaticObject
{
	/// <summary>
	/// save_user_data stamps this into the secure record on every write, and load rewrites all
	/// files when the stored value differs from it.
	/// </summary>
	public static int SL_VERSION = 1;
	/// <summary>
	/// Set in OnDestroy so that instance() returns null during teardown instead of building a new
	/// object while the scene is being destroyed.
	/// </summary>
	static bool s_appIsQuitting = false;
	/// <summary>
	/// Filled only by instance(), which creates the object on first use.
	/// </summary>
	static DataManager s_instance = null;
		
	[HideInInspector]
	public RandomDewdney m_rand = null;
	[HideInInspector]
	public bool m_isLoaded = false;
	[HideInInspector]
	public bool m_isNeedLoad = false;
	
	[HideInInspector]
	public UserSecureData m_secureData = null;
	[HideInInspector]
	public UserBaseData m_baseData = null;
	[HideInInspector]
	public UserData m_userData = null;
	
	/// <summary>
	/// True while co_save_cloud_data runs; clearing it from outside ends each wait loop early.
	/// </summary>
	public bool isSaveCloudData = false;
	/// <summary>
	/// Cleared when either cloud coroutine starts and set only after that coroutine has run every
	/// step to the end, so a failed or cut-short load leaves it false.
	/// </summary>
	public bool isCloudSuccess = false;
	/// <summary>
	/// True while co_load_cloud_data runs; the coroutine also clears it itself when any cloud
	/// record comes back empty.
	/// </summary>
	public bool isLoadCloudData = false;
	
	/// <summary>
	/// Lazy singleton accessor: it creates a GameObject named DataManager with this component the
	/// first time, and returns the same instance afterwards.
	/// </summary>
	static public DataManager instance()
	{
		// After OnDestroy has run, callers get null and must check for it.
		if (s_appIsQuitting == true) return null;
		
		if (null == s_instance)
		{
			GameObject obj = new GameObject();
			obj.name = "DataManager"; 
			
			// AddComponent runs Awake immediately, so _Awake has already run when s_instance is
			// assigned, while Start runs later on the next frame.
			s_instance = obj.AddComponent(typeof(DataManager)) as DataManager;
		}
		
		return s_instance;
	}
	
	void Awake() {
		_Awake ();
	}
	
	// Use this for initialization
	void Start () 
    {
		// Assumes _Awake has already created m_userData and m_secureData; clear() empties the user
		// data before anything is read into it.
		m_isLoaded = false;
		m_userData.clear ();

		bool isMakeNew = false;

		load_user_data ();
		// A secureKey of zero, whether no userData.dat was found or the stored record holds zero,
		// is treated as no profile, and a new one is built.
		if (m_secureData.secureKey == 0)
		{
			isMakeNew = true;
		}

		if (isMakeNew == true)
		{
            // Wiping PlayerPrefs also resets every E and S swap entry to 0, so the first save of
            // the new profile writes the unprefixed file names.
            PlayerPrefs.DeleteAll();
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("versionDate", 20180520);

			// Seeds Unity's generator from the clock so each new install gets different values.
			// Range with int arguments excludes its upper bound, giving 1001..65534 for randomS
			// and randomK and 1001..32766 for randomM.
			UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
			m_secureData.randomS = UnityEngine.Random.Range(1001, 65535);
			m_secureData.randomM = (uint)UnityEngine.Random.Range(1001, 32767);
			m_secureData.randomK = (uint)UnityEngine.Random.Range(1001, 65535);
			// All three values are stored in the secure record, so the same generator state can be
			// rebuilt from a saved profile.
			m_rand.init ((int)instance ().m_secureData.randomS, (uint)instance ().m_secureData.randomM, (uint)instance ().m_secureData.randomK, 1000000u);
			// Zero is the no-profile marker tested above, and secureKey becomes part of the key
			// string for every local section file.
			m_secureData.secureKey = m_rand.rand () + 1;

			// create user name
			string _guid = System.Guid.NewGuid ().ToString();
			// A default GUID string has 36 characters; name takes characters 20..35 (16
			// characters) and name2 takes 0..19 (20 characters), so together they hold the whole
			// GUID.
			m_secureData.name = _guid.Substring(20);
			m_secureData.name2 = _guid.Substring(0, 20);

			// create giant
			m_userData.add_unit (new UnitUserData (1, "Hero", 0, 0));

			// create honnete
			m_userData.add_unit (new UnitUserData (1, "Hon", 0, 0));
			// Together with the lines around it, this adds one Hon entry for each id from 1
			// through 26, each built with the same trailing arguments.
			m_userData.add_unit (new UnitUserData (2, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (3, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (4, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (5, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (6, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (7, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (8, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (9, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (10, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (11, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (12, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (13, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (14, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (15, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (16, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (17, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (18, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (19, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (20, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (21, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (22, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (23, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (24, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (25, "Hon", 0, 0));
			m_userData.add_unit (new UnitUserData (26, "Hon", 0, 0));

			// create mercenary
			m_userData.add_unit (new UnitUserData (1, "Mercenary", 0, 1));

			// create item

			// honPiece : 13
			m_userData.add_item (new ItemUserData (13, "HonPiece", 1, 0));

			// Flushes the ObscuredPrefs entry written above, since PlayerPrefs was wiped just
			// before it.
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
			Globals.instance().init_data();

			// With _check false no S entries are compared or flipped, so the new profile is
			// written in place under the current E values, which are all 0 after DeleteAll.
			save (false);

			m_isLoaded = true;
		}
		else
		{
			// An existing profile goes through load, which reads userData.dat again before the
			// section files.
			load();
		}

		// A new profile starts from the values it saved, as a loaded one does, not from the ones
		// Globals is created with.
		apply_base_data();
    }

	/// <summary>
	/// Hands the profile's money, switches and deck to Globals without saving them again.
	/// </summary>
	void apply_base_data()
	{
		Globals.instance().Set_curGold(m_baseData.gold);
		Globals.instance().Set_curGems(m_baseData.gem);
		Globals.instance().Set_curStar(m_baseData.star);
		Globals.instance().Set_curTrophy(m_baseData.trophy);
		Globals.instance().Set_curTrophyOpenCount(m_baseData.trophyOpen);

		Globals.instance().Set_soundOn(m_baseData.soundOn);
		Globals.instance().Set_musicOn(m_baseData.musicOn);
		Globals.instance().Set_tutorialStep(m_baseData.tutorialStep);

		Globals.instance().Set_firstHeroIndex(m_baseData.firstHero);
		Globals.instance().Set_secondHeroIndex(m_baseData.secondHero);
		
		Globals.instance().Set_firstPetIndex(m_baseData.firstPet);

		Globals.instance().Set_firstHonIndex(m_baseData.firstHon);
		Globals.instance().Set_secondHonIndex(m_baseData.secondHon);
		Globals.instance().Set_thirdHonIndex(m_baseData.thirdHon);
		
		Globals.instance().Set_firstMercenaryIndex(m_baseData.firstMercenary);
	}
	
	void OnDestroy()
	{
		s_appIsQuitting = true;
	}
	
	void OnApplicationQuit()
	{
	}
	
	void OnApplicationPause(bool pause)
	{
	}
	
	/// <summary>
	/// Cleared stages are a list indexed by stage id minus one, so ids must arrive in order
	/// starting at 1. With Count 3: id 5 is ignored, id 4 is appended, and id 2 overwrites the
	/// entry at index 1.
	/// </summary>
	public void clear_stage(int _id, int _star, bool _save = true)
	{	
		// invalid id
		if (m_userData.m_listClearedStage.Count + 1 < _id)
		{
			// An id more than one past the end would leave a gap in the list, so it is dropped
			// without saving.
			return;
		}
		
		// new Data
		if (m_userData.m_listClearedStage.Count < _id)
		{
			// The new entry lands at index Count, which equals _id - 1 here, keeping the
			// id-to-index rule.
			m_userData.m_listClearedStage.Add (new _DataIC (_id, _star));

			if (_save)
			{
				save_etc_data2();
			}
		}
		else // existed data
		{
			// The entry is read out, changed and stored back at the same index. The new star count
			// replaces the old one even when it is lower.
			var _data = m_userData.m_listClearedStage [_id - 1];
			_data.cnt = _star;

			m_userData.m_listClearedStage [_id - 1] = _data;

			if (_save)
			{
				save_etc_data2();
			}
		}
	}
	
	public void connect_to_server () 
	{
	}
	
	public void send_chat (string _message)
	{
	}
	
	public void disconnect ()
	{
	}

	/// <summary>
	/// The secure record must be read first, because each section loader builds its decryption key
	/// from m_secureData.secureKey.
	/// </summary>
	public void load()
	{
		load_user_data();

		load_user_data1();
		load_etc_data1();
		load_etc_data2();
		load_etc_data3();
		load_etc_data4();
		load_etc_data5();
		load_etc_data6();
		
		// A profile saved under a different SL_VERSION is rewritten at once, and save_user_data
		// stamps the current version into it.
		if (m_secureData.version != SL_VERSION)
		{
			save();
		}

		// m_isLoaded is set even when some section files were missing, since each loader simply
		// returns and leaves its field as it was.
		m_isLoaded = true;
		m_isNeedLoad = false;
	}

	/// <summary>
	/// The secure record is stored in one file without the swap scheme and is read with
	/// BinaryFormatter.
	/// </summary>
	public void load_user_data()
	{
		// With no file, m_secureData keeps whatever it already held, which Start then checks for a
		// zero key.
		if(!File.Exists(Application.persistentDataPath + "/userData.dat"))
		{
			return;
		}
		
		BinaryFormatter bf = new BinaryFormatter();
		FileStream file = File.Open(Application.persistentDataPath + "/userData.dat", FileMode.Open);
		m_secureData = (UserSecureData)bf.Deserialize(file);
		file.Close();
	}

	/// <summary>
	/// The E entry records which of the two copies was last fully written: 0 means userData1.dat
	/// and 1 means BuserData1.dat. A missing file returns early and leaves m_baseData unchanged.
	/// </summary>
	public void load_user_data1()
	{
	    int swap = PlayerPrefs.GetInt("EuserData1", 0);
		string _fileName = "/userData1.dat";
		if (swap == 1)
		{
			_fileName = "/BuserData1.dat";
		}

		if(!File.Exists(Application.persistentDataPath + _fileName))
		{
			return;
		}
		
		FileStream file = File.Open(Application.persistentDataPath + _fileName, FileMode.Open);
		
		byte[] buffer = new byte[file.Length];
		file.Read(buffer, 0, (int)file.Length);
		
		if (buffer.Length > 0)
		{
			// An empty file, a decrypt result that is null or empty, or a deserialize returning
			// null each end in a fresh default UserBaseData rather than a null field.
			byte[] _dataArray = Helper.Decrypt(buffer, "SAVE_KEY_PREFIX.1" + m_secureData.secureKey + "SAVE_KEY_SUFFIX");
			
			if (_dataArray != null && _dataArray.Length > 0)
			{
				m_baseData = Helper.Deserialize<UserBaseData>(_dataArray);
				
				if (m_baseData == null)
				{
					m_baseData = new UserBaseData();
				}
			}
			else
			{
				m_baseData = new UserBaseData();
			}
		}
		else
		{
			m_baseData = new UserBaseData();
		}

		file.Close();
	}

	/// <summary>
	/// Loads items through the same pattern, choosing the file by the EuserEtcData1 entry. Its key
	/// digit is one higher than the file number and must match the one used in save_etc_data1.
	/// </summary>
	public void load_etc_data1()
	{
	    int swap = PlayerPrefs.GetInt("EuserEtcData1", 0);
		string _fileName = "/userEtcData1.dat";
		if (swap == 1)
		{
			_fileName = "/BuserEtcData1.dat";
		}

		if(!File.Exists(Application.persistentDataPath + _fileName))
		{
			return;
		}
		
		FileStream file = File.Open(Application.persistentDataPath + _fileName, FileMode.Open);
		
		byte[] buffer = new byte[file.Length];
		file.Read(buffer, 0, (int)file.Length);
		
		if (buffer.Length > 0)
		{
			byte[] _dataArray = Helper.Decrypt(buffer, "SAVE_KEY_PREFIX.2" + m_secureData.secureKey + "SAVE_KEY_SUFFIX");
			
			if (_dataArray != null && _dataArray.Length > 0)
			{
				m_userData.m_itemUserData = Helper.Deserialize<Dictionary<string, List<ItemUserData>>>(_dataArray);
				
				if (m_userData.m_itemUserData == null)
				{
					m_userData.m_itemUserData = new Dictionary<string, List<ItemUserData>>();
				}
			}
			else
			{
				m_userData.m_itemUserData = new Dictionary<string, List<ItemUserData>>();
			}
		}
		else
		{
			m_userData.m_itemUserData = new Dictionary<string, List<ItemUserData>>();
		}

		file.Close();
	}

	/// <summary>
	/// Loads the cleared-stage list that clear_stage indexes by id minus one; any unreadable case
	/// leaves an empty list.
	/// </summary>
	public void load_etc_data2()
	{
	    int swap = PlayerPrefs.GetInt("EuserEtcData2", 0);
		string _fileName = "/userEtcData2.dat";
		if (swap == 1)
		{
			_fileName = "/BuserEtcData2.dat";
		}

		if(!File.Exists(Application.persistentDataPath + _fileName))
		{
			return;
		}
		
		FileStream file = File.Open(Application.persistentDataPath + _fileName, FileMode.Open);
		
		byte[] buffer = new byte[file.Length];
		file.Read(buffer, 0, (int)file.Length);
		
		if (buffer.Length > 0)
		{
			byte[] _dataArray = Helper.Decrypt(buffer, "SAVE_KEY_PREFIX.3" + m_secureData.secureKey + "SAVE_KEY_SUFFIX");
			
			if (_dataArray != null && _dataArray.Length > 0)
			{
				m_userData.m_listClearedStage = Helper.Deserialize<List<_DataIC>>(_dataArray);
				
				if (m_userData.m_listClearedStage == null)
				{
					m_userData.m_listClearedStage = new List<_DataIC>();
				}
			}
			else
			{
				m_userData.m_listClearedStage = new List<_DataIC>();
			}
		}
		else
		{
			m_userData.m_listClearedStage = new List<_DataIC>();
		}

		file.Close();
	}

	/// <summary>
	/// Loads m_seure, a dictionary of ObscuredString values; its key string uses digit 4 to match
	/// save_etc_data3.
	/// </summary>
	public void load_etc_data3()
	{
	    int swap = PlayerPrefs.GetInt("EuserEtcData3", 0);
		string _fileName = "/userEtcData3.dat";
		if (swap == 1)
		{
			_fileName = "/BuserEtcData3.dat";
		}

		if(!File.Exists(Application.persistentDataPath + _fileName))
		{
			return;
		}
		
		FileStream file = File.Open(Application.persistentDataPath + _fileName, FileMode.Open);
		
		byte[] buffer = new byte[file.Length];
		file.Read(buffer, 0, (int)file.Length);
		
		if (buffer.Length > 0)
		{
			byte[] _dataArray = Helper.Decrypt(buffer, "SAVE_KEY_PREFIX.4" + m_secureData.secureKey + "SAVE_KEY_SUFFIX");
			
			if (_dataArray != null && _dataArray.Length > 0)
			{
				m_userData.m_seure = Helper.Deserialize<Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredString>>(_dataArray);
				
				if (m_userData.m_seure == null)
				{
					m_userData.m_seure = new Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredString>();
				}
			}
			else
			{
				m_userData.m_seure = new Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredString>();
			}
		}
		else
		{
			m_userData.m_seure = new Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredString>();
		}

		file.Close();
	}

	/// <summary>
	/// Loads the coupon dictionary; its key string uses digit 5 to match save_etc_data4.
	/// </summary>
	public void load_etc_data4()
	{
	    int swap = PlayerPrefs.GetInt("EuserEtcData4", 0);
		string _fileName = "/userEtcData4.dat";
		if (swap == 1)
		{
			_fileName = "/BuserEtcData4.dat";
		}

		if(!File.Exists(Application.persistentDataPath + _fileName))
		{
			return;
		}
		
		FileStream file = File.Open(Application.persistentDataPath + _fileName, FileMode.Open);
		
		byte[] buffer = new byte[file.Length];
		file.Read(buffer, 0, (int)file.Length);
		
		if (buffer.Length > 0)
		{
			byte[] _dataArray = Helper.Decrypt(buffer, "SAVE_KEY_PREFIX.5" + m_secureData.secureKey + "SAVE_KEY_SUFFIX");
			
			if (_dataArray != null && _dataArray.Length > 0)
			{
				m_userData.m_coupon = Helper.Deserialize<Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredString>>(_dataArray);
				
				if (m_userData.m_coupon == null)
				{
					m_userData.m_coupon = new Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredString>();
				}
			}
			else
			{
				m_userData.m_coupon = new Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredString>();
			}
		}
		else
		{
			m_userData.m_coupon = new Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredString>();
		}

		file.Close();
	}

	/// <summary>
	/// Loads the units dictionary, which for a new profile holds the entries built in Start; its
	/// key string uses digit 6.
	/// </summary>
	public void load_etc_data5()
	{
	    int swap = PlayerPrefs.GetInt("EuserEtcData5", 0);
		string _fileName = "/userEtcData5.dat";
		if (swap == 1)
		{
			_fileName = "/BuserEtcData5.dat";
		}

		if(!File.Exists(Application.persistentDataPath + _fileName))
		{
			return;
		}
		
		FileStream file = File.Open(Application.persistentDataPath + _fileName, FileMode.Open);
		
		byte[] buffer = new byte[file.Length];
		file.Read(buffer, 0, (int)file.Length);
		
		if (buffer.Length > 0)
		{
			byte[] _dataArray = Helper.Decrypt(buffer, "SAVE_KEY_PREFIX.6" + m_secureData.secureKey + "SAVE_KEY_SUFFIX");
			
			if (_dataArray != null && _dataArray.Length > 0)
			{
				m_userData.m_units = Helper.Deserialize<Dictionary<string, List<UnitUserData>>>(_dataArray);
				
				if (m_userData.m_units == null)
				{
					m_userData.m_units = new Dictionary<string, List<UnitUserData> >();
				}
			}
			else
			{
				m_userData.m_units = new Dictionary<string, List<UnitUserData> >();
			}
		}
		else
		{
			m_userData.m_units = new Dictionary<string, List<UnitUserData> >();
		}

		file.Close();
	}

	/// <summary>
	/// Loads the upgrade list; its key string uses digit 7 to match save_etc_data6.
	/// </summary>
	public void load_etc_data6()
	{
	    int swap = PlayerPrefs.GetInt("EuserEtcData6", 0);
		string _fileName = "/userEtcData6.dat";
		if (swap == 1)
		{
			_fileName = "/BuserEtcData6.dat";
		}
		
		if(!File.Exists(Application.persistentDataPath + _fileName))
		{
			return;
		}
		
		FileStream file = File.Open(Application.persistentDataPath + _fileName, FileMode.Open);
		
		byte[] buffer = new byte[file.Length];
		file.Read(buffer, 0, (int)file.Length);
		
		if (buffer.Length > 0)
		{
			byte[] _dataArray = Helper.Decrypt(buffer, "SAVE_KEY_PREFIX.7" + m_secureData.secureKey + "SAVE_KEY_SUFFIX");
			
			if (_dataArray != null && _dataArray.Length > 0)
			{
				m_userData.m_upgrades = Helper.Deserialize<List<UpgradeUserData>>(_dataArray);
				
				if (m_userData.m_upgrades == null)
				{
					m_userData.m_upgrades = new List<UpgradeUserData>();
				}
			}
			else
			{
				m_userData.m_upgrades = new List<UpgradeUserData>();
			}
		}
		else
		{
			m_userData.m_upgrades = new List<UpgradeUserData>();
		}
		
		file.Close();
	}

	/// <summary>
	/// Writes every section unconditionally and in the same order that load reads them. _check
	/// decides whether each section file flips to its other copy or overwrites the current one.
	/// </summary>
	public void save(bool _check = true)
	{
		// Always overwrites userData.dat directly, since the secure record has no alternate copy.
		save_user_data();
		
		save_user_data1(_check);
		save_etc_data1(_check);
		save_etc_data2(_check);
		save_etc_data3(_check);
		save_etc_data4(_check);
		save_etc_data5(_check);
		save_etc_data6(_check);
		
		Debug.Log (">>> data saved succssfully.");
	}

	/// <summary>
	/// Writes only the sections whose dirty flag is set; each save_etc_dataN clears its own flag,
	/// so a second call with no changes in between writes nothing.
	/// </summary>
	public void save_etc()
	{
		if (m_userData.m_dirty1)
		{
			save_etc_data1();
		}
		if (m_userData.m_dirty2)
		{
			save_etc_data2();
		}
		if (m_userData.m_dirty3)
		{
			save_etc_data3();
		}
		if (m_userData.m_dirty4)
		{
			save_etc_data4();
		}
		if (m_userData.m_dirty5)
		{
			save_etc_data5();
		}
		if (m_userData.m_dirty6)
		{
			save_etc_data6();
		}		
	}

	/// <summary>
	/// File.Create truncates any existing file, and the version is stamped into the record just
	/// before it is serialized.
	/// </summary>
	public void save_user_data()
	{
		BinaryFormatter bf = new BinaryFormatter();
		FileStream file = File.Create(Application.persistentDataPath + "/userData.dat");
		
		m_secureData.version = SL_VERSION;
		
		bf.Serialize(file, m_secureData);
		file.Close();
	}

	/// <summary>
	/// Write protocol with _check true: flip the slot, store it in the S entry, write the file,
	/// then store it in the E entry. Starting at E=0 and S=0, the data goes to BuserData1.dat and
	/// both entries end at 1.
	/// </summary>
	public void save_user_data1(bool _check = true)
	{
		int swap = PlayerPrefs.GetInt("EuserData1", 0);
		if (_check)
		{
			int swapCheck = PlayerPrefs.GetInt("SuserData1", 0);
			// S and E differ only when a previous save stored S but stopped before E, so the
			// failure is reported with the slot that was being written.
			if (swapCheck != swap)
			{
				FacebookManager.instance().ReportSaveFail("userData1", swapCheck);
			}
			
			// Writing to the other copy leaves the last complete file untouched until E is
			// updated, so load, which reads by E, never sees a half-written file.
			if (swap == 0)
				swap = 1;
			else
				swap = 0;
			
			PlayerPrefs.SetInt("SuserData1", swap);
			PlayerPrefs.Save();
		}

		string _fileName = "/userData1.dat";
		if (swap == 1)
		{
			_fileName = "/BuserData1.dat";
		}

		// With _check false the slot is not flipped, and the file that E already points to is
		// overwritten in place.
		FileStream file = File.Create(Application.persistentDataPath + _fileName);
		
		byte[] _dataArray = Helper.Encrypt(Helper.SerializeToByteArray(m_baseData), "SAVE_KEY_PREFIX.1"+m_secureData.secureKey+"SAVE_KEY_SUFFIX");
		
		file.Write(_dataArray, 0, _dataArray.Length);
		file.Close();

		// Setting E last is what makes the new copy the one that load_user_data1 will read.
		PlayerPrefs.SetInt("EuserData1", swap);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Same two-copy protocol as save_user_data1, for items under the EuserEtcData1 and
	/// SuserEtcData1 entries.
	/// </summary>
	public void save_etc_data1(bool _check = true)
	{
		// The dirty flag is cleared before the write, so it is already false if the write throws.
		m_userData.m_dirty1 = false;
		
		int swap = PlayerPrefs.GetInt("EuserEtcData1", 0);
		if (_check)
		{
			int swapCheck = PlayerPrefs.GetInt("SuserEtcData1", 0);
			if (swapCheck != swap)
			{
				FacebookManager.instance().ReportSaveFail("userEtcData1", swapCheck);
			}
			
			if (swap == 0)
				swap = 1;
			else
				swap = 0;
			
			PlayerPrefs.SetInt("SuserEtcData1", swap);
			PlayerPrefs.Save();
		}

		string _fileName = "/userEtcData1.dat";
		if (swap == 1)
		{
			_fileName = "/BuserEtcData1.dat";
		}

		FileStream file = File.Create(Application.persistentDataPath + _fileName);
		
		byte[] _dataArray = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_itemUserData), "SAVE_KEY_PREFIX.2"+m_secureData.secureKey+"SAVE_KEY_SUFFIX");
		
		file.Write(_dataArray, 0, _dataArray.Length);
		file.Close();

		PlayerPrefs.SetInt("EuserEtcData1", swap);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Stores cleared stages with the same protocol; clear_stage calls this directly after each
	/// change when its _save argument is true.
	/// </summary>
	public void save_etc_data2(bool _check = true)
	{
		m_userData.m_dirty2 = false;
		
		int swap = PlayerPrefs.GetInt("EuserEtcData2", 0);
		if (_check)
		{
			int swapCheck = PlayerPrefs.GetInt("SuserEtcData2", 0);
			if (swapCheck != swap)
			{
				FacebookManager.instance().ReportSaveFail("userEtcData2", swapCheck);
			}
			
			if (swap == 0)
				swap = 1;
			else
				swap = 0;
			
			PlayerPrefs.SetInt("SuserEtcData2", swap);
			PlayerPrefs.Save();
		}

		string _fileName = "/userEtcData2.dat";
		if (swap == 1)
		{
			_fileName = "/BuserEtcData2.dat";
		}

		FileStream file = File.Create(Application.persistentDataPath + _fileName);
		
		byte[] _dataArray = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_listClearedStage), "SAVE_KEY_PREFIX.3"+m_secureData.secureKey+"SAVE_KEY_SUFFIX");
		
		file.Write(_dataArray, 0, _dataArray.Length);
		file.Close();

		PlayerPrefs.SetInt("EuserEtcData2", swap);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Stores m_seure with the same protocol under the EuserEtcData3 and SuserEtcData3 entries.
	/// </summary>
	public void save_etc_data3(bool _check = true)
	{
		m_userData.m_dirty3 = false;
		
		int swap = PlayerPrefs.GetInt("EuserEtcData3", 0);
		if (_check)
		{
			int swapCheck = PlayerPrefs.GetInt("SuserEtcData3", 0);
			if (swapCheck != swap)
			{
				FacebookManager.instance().ReportSaveFail("userEtcData3", swapCheck);
			}
			
			if (swap == 0)
				swap = 1;
			else
				swap = 0;
			
			PlayerPrefs.SetInt("SuserEtcData3", swap);
			PlayerPrefs.Save();
		}

		string _fileName = "/userEtcData3.dat";
		if (swap == 1)
		{
			_fileName = "/BuserEtcData3.dat";
		}

		FileStream file = File.Create(Application.persistentDataPath + _fileName);
		
		byte[] _dataArray = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_seure), "SAVE_KEY_PREFIX.4"+m_secureData.secureKey+"SAVE_KEY_SUFFIX");
		
		file.Write(_dataArray, 0, _dataArray.Length);
		file.Close();

		PlayerPrefs.SetInt("EuserEtcData3", swap);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Stores coupons with the same protocol under the EuserEtcData4 and SuserEtcData4 entries.
	/// </summary>
	public void save_etc_data4(bool _check = true)
	{
		m_userData.m_dirty4 = false;
		
		int swap = PlayerPrefs.GetInt("EuserEtcData4", 0);
		if (_check)
		{
			int swapCheck = PlayerPrefs.GetInt("SuserEtcData4", 0);
			if (swapCheck != swap)
			{
				FacebookManager.instance().ReportSaveFail("userEtcData4", swapCheck);
			}
			
			if (swap == 0)
				swap = 1;
			else
				swap = 0;
			
			PlayerPrefs.SetInt("SuserEtcData4", swap);
			PlayerPrefs.Save();
		}

		string _fileName = "/userEtcData4.dat";
		if (swap == 1)
		{
			_fileName = "/BuserEtcData4.dat";
		}

		FileStream file = File.Create(Application.persistentDataPath + _fileName);
		
		byte[] _dataArray = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_coupon), "SAVE_KEY_PREFIX.5"+m_secureData.secureKey+"SAVE_KEY_SUFFIX");
		
		file.Write(_dataArray, 0, _dataArray.Length);
		file.Close();

		PlayerPrefs.SetInt("EuserEtcData4", swap);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Stores units with the same protocol under the EuserEtcData5 and SuserEtcData5 entries.
	/// </summary>
	public void save_etc_data5(bool _check = true)
	{
		m_userData.m_dirty5 = false;
		
		int swap = PlayerPrefs.GetInt("EuserEtcData5", 0);
		if (_check)
		{
			int swapCheck = PlayerPrefs.GetInt("SuserEtcData5", 0);
			if (swapCheck != swap)
			{
				FacebookManager.instance().ReportSaveFail("userEtcData5", swapCheck);
			}
			
			if (swap == 0)
				swap = 1;
			else
				swap = 0;
			
			PlayerPrefs.SetInt("SuserEtcData5", swap);
			PlayerPrefs.Save();
		}

		string _fileName = "/userEtcData5.dat";
		if (swap == 1)
		{
			_fileName = "/BuserEtcData5.dat";
		}

		FileStream file = File.Create(Application.persistentDataPath + _fileName);
		
		byte[] _dataArray = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_units), "SAVE_KEY_PREFIX.6"+m_secureData.secureKey+"SAVE_KEY_SUFFIX");
		
		file.Write(_dataArray, 0, _dataArray.Length);
		file.Close();

		PlayerPrefs.SetInt("EuserEtcData5", swap);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Stores upgrades with the same protocol under the EuserEtcData6 and SuserEtcData6 entries.
	/// </summary>
	public void save_etc_data6(bool _check = true)
	{		
		m_userData.m_dirty6 = false;
		
		int swap = PlayerPrefs.GetInt("EuserEtcData6", 0);
		if (_check)
		{
			int swapCheck = PlayerPrefs.GetInt("SuserEtcData6", 0);
			if (swapCheck != swap)
			{
				FacebookManager.instance().ReportSaveFail("userEtcData6", swapCheck);
			}
			
			if (swap == 0)
				swap = 1;
			else
				swap = 0;
			
			PlayerPrefs.SetInt("SuserEtcData6", swap);
			PlayerPrefs.Save();
		}

		string _fileName = "/userEtcData6.dat";
		if (swap == 1)
		{
			_fileName = "/BuserEtcData6.dat";
		}
		
		FileStream file = File.Create(Application.persistentDataPath + _fileName);

		byte[] _dataArray = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_upgrades), "SAVE_KEY_PREFIX.7"+m_secureData.secureKey+"SAVE_KEY_SUFFIX");

		file.Write(_dataArray, 0, _dataArray.Length);
		file.Close();

		PlayerPrefs.SetInt("EuserEtcData6", swap);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Starts the upload coroutine and returns at once; callers watch isSaveCloudData and
	/// isCloudSuccess for the result.
	/// </summary>
	public void save_to_cloud()
	{
		StartCoroutine(co_save_cloud_data());
	}
	
	/// <summary>
	/// Each step issues one GpgsCloud request and waits for it before the next one. The waits end
	/// when Working turns false or when isSaveCloudData is cleared from outside.
	/// </summary>
	IEnumerator co_save_cloud_data()
	{		
		isSaveCloudData = true;
		isCloudSuccess = false;
		
		// save version
		byte[] byteVersionE = null;
		// The result callback fills byteVersionE, and the wait loop below holds the coroutine
		// until the request is done.
		GpgsCloud.instance ().Load ("dataVersionE", (byte[] data) => {
			byteVersionE = data;
		});
		while(GpgsCloud.instance().Working && isSaveCloudData)
		{
			yield return null;
		}

		string	ver = "0";
		string pref = string.Empty;
		// Sets alternate between unprefixed keys and keys prefixed with B. If the stored end
		// record says "0", this save writes the B set and marks it "1"; with no end record or any
		// other value, it writes the unprefixed set and marks it "0".
		bool isSaveE = byteVersionE != null && byteVersionE.Length > 0;
		if (isSaveE)
		{
			SaveDataVersion _vs = Helper.Deserialize<SaveDataVersion> (byteVersionE);
			if (_vs.start == "0")
			{
				ver = "1";
				pref = "B";

				Debug.Log ("versionE == 0");
			}
		}

		Debug.Log ("prefix=" + pref + ", ver=" + ver);

		// The start record goes up first, and the matching end record only after all eight blobs,
		// so a load that finds the two differing knows a save stopped midway.
		SaveDataVersion version = new SaveDataVersion (ver, DateTime.Now.ToString ("yyyy-MM-dd HH:mm:ss"));
		_CloudSaveData dataVersion = new _CloudSaveData ("dataVersionS", Helper.SerializeToByteArray(version));
		GpgsCloud.instance ().Save (ref dataVersion);
		while (GpgsCloud.instance ().Working && isSaveCloudData) {
			yield return null;
		}
		
		// save datas
		_CloudSaveData datas = new _CloudSaveData(pref + "userDatas", Helper.SerializeToByteArray(m_secureData));
		// The secure record is uploaded without encryption, while the sections below are encrypted
		// with strings built from Globals.prefsKey2 instead of secureKey, because the secure
		// record carrying secureKey is itself replaced on load.
		GpgsCloud.instance().Save(ref datas);
		while (GpgsCloud.instance().Working && isSaveCloudData)
		{
			yield return null;
		}

		// save datab
		_CloudSaveData datab = new _CloudSaveData(pref + "userData",
			Helper.Encrypt(Helper.SerializeToByteArray(m_baseData), "1CLOUD_KEY_PREFIX"+(string)Globals.instance().prefsKey2+"CLOUD_KEY_SUFFIX"));
		GpgsCloud.instance().Save(ref datab);
		while (GpgsCloud.instance().Working && isSaveCloudData)
		{
			yield return null;
		}

		// save data1
		_CloudSaveData data1 = new _CloudSaveData(pref + "userData1",
			Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_itemUserData), "2CLOUD_KEY_PREFIX"+(string)Globals.instance().prefsKey2+"CLOUD_KEY_SUFFIX"));
		GpgsCloud.instance().Save(ref data1);
		while (GpgsCloud.instance().Working && isSaveCloudData)
		{
			yield return null;
		}
		
		// save data2
		_CloudSaveData data2 = new _CloudSaveData(pref + "userData2",
			Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_listClearedStage), "3CLOUD_KEY_PREFIX"+(string)Globals.instance().prefsKey2+"CLOUD_KEY_SUFFIX"));
		GpgsCloud.instance().Save(ref data2);
		while (GpgsCloud.instance().Working && isSaveCloudData)
		{
			yield return null;
		}
		
		// save data3
		_CloudSaveData data3 = new _CloudSaveData(pref + "userData3",
			Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_seure), "4CLOUD_KEY_PREFIX"+(string)Globals.instance().prefsKey2+"CLOUD_KEY_SUFFIX"));
		GpgsCloud.instance().Save(ref data3);
		while (GpgsCloud.instance().Working && isSaveCloudData)
		{
			yield return null;
		}
		
		// save data4
		_CloudSaveData data4 = new _CloudSaveData(pref + "userData4",
			Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_coupon), "5CLOUD_KEY_PREFIX"+(string)Globals.instance().prefsKey2+"CLOUD_KEY_SUFFIX"));
		GpgsCloud.instance().Save(ref data4);
		while (GpgsCloud.instance().Working && isSaveCloudData)
		{
			yield return null;
		}
		
		// save data5
		_CloudSaveData data5 = new _CloudSaveData(pref + "userData5",
			Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_units), "6CLOUD_KEY_PREFIX"+(string)Globals.instance().prefsKey2+"CLOUD_KEY_SUFFIX"));
		GpgsCloud.instance().Save(ref data5);
		while (GpgsCloud.instance().Working && isSaveCloudData)
		{
			yield return null;
		}
		
		// save data6
		_CloudSaveData data6 = new _CloudSaveData(pref + "userData6",
			Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_upgrades), "7CLOUD_KEY_PREFIX"+(string)Globals.instance().prefsKey2+"CLOUD_KEY_SUFFIX"));
		GpgsCloud.instance().Save(ref data6);
		while (GpgsCloud.instance().Working && isSaveCloudData)
		{
			yield return null;
		}
		
		// Writing the end record last moves loads over to the set just written. Until then,
		// co_load_cloud_data still follows the old end record to the previous complete set.
		version.init(ver, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
		dataVersion = new _CloudSaveData("dataVersionE", Helper.SerializeToByteArray(version));
		GpgsCloud.instance().Save(ref dataVersion);
		while (GpgsCloud.instance().Working && isSaveCloudData)
		{
			yield return null;
		}
			
		// Set only after all requests have been waited on.
		isCloudSuccess = true;
		isSaveCloudData = false;
	}
	
	/// <summary>
	/// Starts the download coroutine; progress is reported through isLoadCloudData and
	/// isCloudSuccess.
	/// </summary>
	public void load_from_cloud()
	{
		StartCoroutine(co_load_cloud_data());
	}
	
	/// <summary>
	/// Reads both version records, picks a key set from the end record, downloads all eight blobs,
	/// and applies them only when every one came back non-empty. The local profile is then
	/// rewritten and the UI refreshed.
	/// </summary>
	IEnumerator co_load_cloud_data()
	{
		isLoadCloudData = true;
		isCloudSuccess = false;
		
		// load versionS
		byte[] dataVersionS = null;
		GpgsCloud.instance().Load("dataVersionS", (byte[] data) => {
			dataVersionS = data;
		});
		while (GpgsCloud.instance().Working && isLoadCloudData)
		{
			yield return null;
		}
		
		// isLoadCloudData being false here means the load was cancelled from outside while it
		// waited, so nothing is applied.
		if (isLoadCloudData == false)
		{
			yield break;
		}

		// load versionE
		byte[] dataVersionE = null;
		GpgsCloud.instance().Load("dataVersionE", (byte[] data) => {
			dataVersionE = data;
		});
		while (GpgsCloud.instance().Working && isLoadCloudData)
		{
			yield return null;
		}
		
		if (isLoadCloudData == false)
		{
			yield break;
		}
		
		bool isSaveS = dataVersionS != null && dataVersionS.Length > 0;
		bool isSaveE = dataVersionE != null && dataVersionE.Length > 0;

		// Differing start and end records, or only one of them present, point to an interrupted
		// upload. The mismatch is reported but the load goes on with whatever set the end record
		// names.
		if (isSaveS && isSaveE)
		{
			SaveDataVersion sds = Helper.Deserialize<SaveDataVersion>(dataVersionS);
			SaveDataVersion sde = Helper.Deserialize<SaveDataVersion>(dataVersionE);
			if (sds.start != sde.start)
			{
				FacebookManager.instance().ReportSaveFailCloud ("google_both", m_secureData.name);
				Debug.Log ("versionS != versionE");
			}
		}
		else if (isSaveS || isSaveE)
		{
			FacebookManager.instance().ReportSaveFailCloud ("google_one", m_secureData.name);
			Debug.Log("isSaveS || isSaveE");
		}

		string pref = string.Empty;
		// Mirrors the save side: an end record marked "1" means the last finished upload used the
		// B-prefixed keys, and with no end record the unprefixed keys are used.
		if (isSaveE)
		{
			SaveDataVersion ver = Helper.Deserialize<SaveDataVersion>(dataVersionE);
			if (ver.start == "1") {
				pref = "B";
				Debug.Log ("versionE == 1");
			}
		}
		Debug.Log ("prefix=" + pref);

		// load datas
		byte[] userDatas = null;
		GpgsCloud.instance().Load(pref + "userDatas", (byte[] data) => {
			userDatas = data;
		});
		while (GpgsCloud.instance().Working && isLoadCloudData)
		{
			yield return null;
		}
		
		// Any missing or empty blob stops the load before anything is applied, leaving the
		// in-memory profile unchanged and isCloudSuccess false.
		if (userDatas == null || userDatas.Length <= 0)
		{
			isLoadCloudData = false;
			yield break;
		}
		
		// load datab
		byte[] userData = null;
		GpgsCloud.instance().Load(pref + "userData", (byte[] data) => {
			userData = data;
		});
		while (GpgsCloud.instance().Working && isLoadCloudData)
		{
			yield return null;
		}
		
		if (userData == null || userData.Length <= 0)
		{
			isLoadCloudData = false;
			yield break;
		}
		
		// load data1
		byte[] userData1 = null;
		GpgsCloud.instance().Load(pref + "userData1", (byte[] data) => {
			userData1 = data;
		});
		while (GpgsCloud.instance().Working && isLoadCloudData)
		{
			yield return null;
		}
		
		if (userData1 == null || userData1.Length <= 0)
		{
			isLoadCloudData = false;
			yield break;
		}
		
		// load data2
		byte[] userData2 = null;
		GpgsCloud.instance().Load(pref + "userData2", (byte[] data) => {
			userData2 = data;
		});
		while (GpgsCloud.instance().Working && isLoadCloudData)
		{
			yield return null;
		}
		
		if (userData2 == null || userData2.Length <= 0)
		{
			isLoadCloudData = false;
			yield break;
		}
		
		// load data3
		byte[] userData3 = null;
		GpgsCloud.instance().Load(pref + "userData3", (byte[] data) => {
			userData3 = data;
		});
		while (GpgsCloud.instance().Working && isLoadCloudData)
		{
			yield return null;
		}
		
		if (userData3 == null || userData3.Length <= 0)
		{
			isLoadCloudData = false;
			yield break;
		}
		
		// load data4
		byte[] userData4 = null;
		GpgsCloud.instance().Load(pref + "userData4", (byte[] data) => {
			userData4 = data;
		});
		while (GpgsCloud.instance().Working && isLoadCloudData)
		{
			yield return null;
		}
		
		if (userData4 == null || userData4.Length <= 0)
		{
			isLoadCloudData = false;
			yield break;
		}
		
		// load data5
		byte[] userData5 = null;
		GpgsCloud.instance().Load(pref + "userData5", (byte[] data) => {
			userData5 = data;
		});
		while (GpgsCloud.instance().Working && isLoadCloudData)
		{
			yield return null;
		}
		
		if (userData5 == null || userData5.Length <= 0)
		{
			isLoadCloudData = false;
			yield break;
		}
		
		// load data6
		byte[] userData6 = null;
		GpgsCloud.instance().Load(pref + "userData6", (byte[] data) => {
			userData6 = data;
		});
		while (GpgsCloud.instance().Working && isLoadCloudData)
		{
			yield return null;
		}
		
		if (userData6 == null || userData6.Length <= 0)
		{
			isLoadCloudData = false;
			yield break;
		}
		
		// The secure record is applied first, so the replaced secureKey is already in place when
		// save() below re-encrypts the local files.
		on_load_datas_from_cloud (userDatas);
		on_load_data_from_cloud (userData);
		on_load_data1_from_cloud (userData1);
		on_load_data2_from_cloud (userData2);
		on_load_data3_from_cloud (userData3);
		on_load_data4_from_cloud (userData4);
		on_load_data5_from_cloud (userData5);
		on_load_data6_from_cloud (userData6);
		
		// Waits one frame before writing the downloaded profile to the local files.
		yield return null;
		
		// With _check true, each section flips to its other copy, so the files from before the
		// load stay intact until their E entries move.
		DataManager.instance().save();

		LocalTextLoader.instance().set_language((SystemLanguage)Globals.instance().selectedLanguage);
		
		yield return null;
		
		// Every TranslateText in the scene is refreshed after the language has been set from
		// Globals, which on_load_data_from_cloud has already updated.
		TranslateText[] texts = FindObjectsOfType<TranslateText>();
		for (int ii = 0; ii < texts.Length; ii++)
		{
			texts[ii].update_ui();
		}
		
		SceneLobby.instance().update_ui(true);
		
		// Set only when every blob was present and applied.
		isCloudSuccess = true;
		isLoadCloudData = false;
	}
	
	/// <summary>
	/// A null array leaves m_secureData untouched. A non-empty array replaces it without
	/// decryption, and a null result falls back to a new default record.
	/// </summary>
	public void on_load_datas_from_cloud(byte[] byteArray)
	{
		Debug.Log ("on_load_datas_from_cloud");

		if (byteArray == null)
		{
			return;
		}
		
		Debug.Log ("data=" + byteArray.Length);
		
		// new
		if (byteArray.Length > 0)
		{
			m_secureData = Helper.Deserialize<UserSecureData>(byteArray);
		}
		
		if (m_secureData == null)
		{
			m_secureData = new UserSecureData();
		}
	}
	
	/// <summary>
	/// Decrypts the base record with the key string using digit 1, falls back to a default when the
	/// result is null, and then pushes the values into Globals through apply_base_data.
	/// </summary>
	public void on_load_data_from_cloud(byte[] byteArray)
	{
		Debug.Log ("on_load_data_from_cloud");
		
		if (byteArray == null)
		{
			return;
		}
		
		Debug.Log ("data=" + byteArray.Length);
		
		// new
		if (byteArray.Length > 0)
		{
			// Only a non-empty array replaces the record; an empty one keeps the current record,
			// which the null check below covers if it is missing.
			m_baseData = Helper.Deserialize<UserBaseData>(Helper.Decrypt(byteArray, "1CLOUD_KEY_PREFIX"+(string)Globals.instance().prefsKey2+"CLOUD_KEY_SUFFIX"));
		}
		
		if (m_baseData == null)
		{
			m_baseData = new UserBaseData();
		}
		
		// Unlike the local loader, this path also updates Globals right away, since the lobby UI
		// is refreshed afterwards.
		apply_base_data();
	}
	
	/// <summary>
	/// Items use the key string with digit 2, the same digit as the local items file.
	/// </summary>
	public void on_load_data1_from_cloud(byte[] byteArray)
	{
		Debug.Log ("on_load_data1_from_cloud");
		
		if (byteArray == null)
		{
			return;
		}
		
		Debug.Log ("data=" + byteArray.Length);
		
		// new
		if (byteArray.Length > 0)
		{
			m_userData.m_itemUserData = Helper.Deserialize<Dictionary<string, List<ItemUserData>>>(Helper.Decrypt(byteArray,  "2CLOUD_KEY_PREFIX"+(string)Globals.instance().prefsKey2+"CLOUD_KEY_SUFFIX"));
		}
		
		if (m_userData.m_itemUserData == null)
		{
			m_userData.m_itemUserData = new Dictionary<string, List<ItemUserData>> ();
		}
	}
	
	/// <summary>
	/// The cleared-stage list uses the key string with digit 3; a null result becomes an empty
	/// list, which clear_stage then treats as no stages cleared.
	/// </summary>
	public void on_load_data2_from_cloud(byte[] byteArray)
	{
		Debug.Log ("on_load_data2_from_cloud");
		
		if (byteArray == null)
		{
			return;
		}
		
		Debug.Log ("data=" + byteArray.Length);
		
		// new
		if (byteArray.Length > 0)
		{
			m_userData.m_listClearedStage = Helper.Deserialize<List<_DataIC>>(Helper.Decrypt(byteArray, "3CLOUD_KEY_PREFIX"+(string)Globals.instance().prefsKey2+"CLOUD_KEY_SUFFIX"));
		}
		
		if (m_userData.m_listClearedStage == null)
		{
			m_userData.m_listClearedStage = new List<_DataIC> ();
		}
	}
	
	/// <summary>
	/// m_seure uses the key string with digit 4, and a null result becomes an empty dictionary.
	/// </summary>
	public void on_load_data3_from_cloud(byte[] byteArray)
	{
		Debug.Log ("on_load_data3_from_cloud");
		
		if (byteArray == null)
		{
			return;
		}
		
		Debug.Log ("data=" + byteArray.Length);
		
		// new
		if (byteArray.Length > 0)
		{
			m_userData.m_seure = Helper.Deserialize<Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredString>>(Helper.Decrypt(byteArray, "4CLOUD_KEY_PREFIX"+(string)Globals.instance().prefsKey2+"CLOUD_KEY_SUFFIX"));
		}
		
		if (m_userData.m_seure == null)
		{
			m_userData.m_seure = new Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredString>();
		}
	}
	
	/// <summary>
	/// Coupons use the key string with digit 5, and a null result becomes an empty dictionary.
	/// </summary>
	public void on_load_data4_from_cloud(byte[] byteArray)
	{
		Debug.Log ("on_load_data4_from_cloud");
		
		if (byteArray == null)
		{
			return;
		}
		
		Debug.Log ("data=" + byteArray.Length);
		
		// new
		if (byteArray.Length > 0)
		{
			m_userData.m_coupon = Helper.Deserialize<Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredString>>(Helper.Decrypt(byteArray,  "5CLOUD_KEY_PREFIX"+(string)Globals.instance().prefsKey2+"CLOUD_KEY_SUFFIX"));
		}
		
		if (m_userData.m_coupon == null)
		{
			m_userData.m_coupon = new Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredString>();
		}
	}
	
	/// <summary>
	/// Units use the key string with digit 6, and a null result becomes an empty dictionary.
	/// </summary>
	public void on_load_data5_from_cloud(byte[] byteArray)
	{
		Debug.Log ("on_load_data5_from_cloud");
		
		if (byteArray == null)
		{
			return;
		}
		
		Debug.Log ("data=" + byteArray.Length);
		
		// new
		if (byteArray.Length > 0)
		{
			m_userData.m_units = Helper.Deserialize<Dictionary<string, List<UnitUserData> >>(Helper.Decrypt(byteArray, "6CLOUD_KEY_PREFIX"+(string)Globals.instance().prefsKey2+"CLOUD_KEY_SUFFIX"));
		}
		
		if (m_userData.m_units == null)
		{
			m_userData.m_units = new Dictionary<string, List<UnitUserData> > ();
		}
	}
	
	/// <summary>
	/// Upgrades use the key string with digit 7, and a null result becomes an empty list.
	/// </summary>
	public void on_load_data6_from_cloud(byte[] byteArray)
	{
		Debug.Log ("on_load_data6_from_cloud");

		if (byteArray == null)
		{
			return;
		}
		
		Debug.Log ("data=" + byteArray.Length);
		
		// new
		if (byteArray.Length > 0)
		{
			m_userData.m_upgrades = Helper.Deserialize<List<UpgradeUserData>>(Helper.Decrypt(byteArray,  "7CLOUD_KEY_PREFIX"+(string)Globals.instance().prefsKey2+"CLOUD_KEY_SUFFIX"));
		}
		
		if (m_userData.m_upgrades == null)
		{
			m_userData.m_upgrades = new List<UpgradeUserData>();
		}
	}

	/// <summary>
	/// Forwards to UserData unchanged, including _add; nothing is saved here, so callers save the
	/// changed section themselves.
	/// </summary>
	public UnitUserData get_unit_user_data(int _id, string _type, bool _add = false)
	{
		return m_userData.get_unit_user_data (_id, _type, _add);
	}
	
	public UpgradeUserData get_upgrade_user_data(int _id, string _type)
	{
		return m_userData.get_upgrade_user_data (_id, _type);
	}
	
	/// <summary>
	/// Forwards to UserData and writes nothing to disk; callers save the changed section
	/// themselves.
	/// </summary>
	public void add_upgrade_user_data(int _id, string _type, int _level)
	{
		m_userData.add_upgrade_user_data (_id, _type, _level);
	}

	public ItemUserData get_item_user_data(int _id, string _type, bool _add = false)
	{
		return m_userData.get_item_user_data (_id, _type, _add);
	}
}
