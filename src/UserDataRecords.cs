/*
 * Holds serializable save-data records for a player: identity, currencies and settings, owned
 * units, items, upgrades, and small id/key pairs with a count or value. Many numbers and strings
 * use CodeStage ObscuredInt, ObscuredUInt or ObscuredString, so they are kept obscured in memory
 * while plain fields are not. ItemUserData and ItemUserDataV2 share a layout except that the count
 * field is named cnt in one and count in the other, and ItemUserDataV2.set_data copies the first
 * into the second. Classes with an init method repeat their constructor's assignments, so an
 * existing instance can be reset in place.
 */
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class UserSecureData
{
	public ObscuredInt version;					// 버전
	public ObscuredInt id;						// 유져 아이디
	public ObscuredString name;					// 유져 닉네임	
	public ObscuredString name2;					// 유져 닉네임2
	public ObscuredInt secureKey = 0;			// 보안키

	public ObscuredInt randomS;
	public ObscuredUInt randomM;
	public ObscuredUInt randomK;
}

[System.Serializable]
public class UserBaseData
{
	public ObscuredInt gem;					// 젬
	public ObscuredInt gold;					// 골드	
	public ObscuredInt star;					// 스타
	public ObscuredInt trophy;
	public ObscuredInt trophyOpen;
	public ObscuredInt daily;
	public ObscuredInt dailyTime;
	public ObscuredInt first7;
	public ObscuredInt first7Time;
	/// <summary>
	/// These sound and music flags and the hero, pet and Hon slot fields below are plain values,
	/// not obscured ones.
	/// </summary>
	public bool			soundOn			= true;
	public bool			musicOn			= true;

	public int			tutorialStep;

	public int			firstHero		= 1;
	public int			secondHero		= 0;
	public int			firstPet		= 1;
	public int			secondHon		= 0;
	public int			thirdHon		= 0;
	public int			fourthHon		= 0;

	public int			firstHon		= 13;
	public int			firstMercenary		= 1;
}

[System.Serializable]
public class UnitUserData
{
	public int id;								// id
	public string type;							// 유닛타입	"hero", "pet"
	public int	gExp = 0;							// 성장경험치
	/// <summary>
	/// The int growth level from the constructor or init is assigned through ObscuredInt's implicit
	/// conversion.
	/// </summary>
	public ObscuredInt gLv;							// 성장레벨

	public UnitUserData (int _id, string _type, int _growExp, int _growLevel)
	{
		id		= _id;
		type	= _type;
		gExp	= _growExp;	
		gLv		= _growLevel;
	}
	
	/// <summary>
	/// Copies only id and type from the item; its count, unique key and lck flag are dropped, and
	/// growth experience and level both start at 0.
	/// </summary>
	public UnitUserData (ItemUserData _item)
	{
		id		= _item.id;
		type	= _item.type;
		gExp	= 0;
		gLv		= 0;
	}
	
	public void init (int _id, string _type, int _growExp, int _growLevel)
	{
		id		= _id;
		type	= _type;
		gExp	= _growExp;
		gLv		= _growLevel;
	}
}

[System.Serializable]
public class ItemUserData {

	public int				id;				// id
	public string			type;			// 타입	"hon", "mercenary" ...
	public int				unique;			// 유니크키 (0부터 생성)
	public ObscuredInt		cnt;			// 갯수
	public bool				lck;			// HON 칸전투덱 적용 여부
	
	/// <summary>
	/// The unique key defaults to 0 when omitted, and lck always starts false here and in init.
	/// </summary>
	public ItemUserData (int _id, string _type, int _count, int _unique = 0)
	{
		id		= _id;
		type	= _type;
		unique	= _unique;
		cnt		= _count;
		lck		= false;// default
	}

	/// <summary>
	/// Reusing an instance through init also clears lck, so any deck flag set earlier is lost.
	/// </summary>
	public void init (int _id, string _type, int _count, int _unique = 0)
	{
		id		= _id;
		type	= _type;
		cnt		= _count;
		unique	= _unique;
		lck		= false;
	}	
}

[System.Serializable]
public class ItemUserDataV2 {

	public int				id;				// id
	public string			type;			// 타입	"hon", "mercenary" ...
	public int				unique;			// 유니크키 (0부터 생성)
	public ObscuredInt		count;			// 갯수
	public bool				lck;			// HON 칸전투덱 적용 여부
	
	public ItemUserDataV2 (int _id, string _type, int _count, int _unique = 0)
	{
		id		= _id;
		type	= _type;
		unique	= _unique;
		count	= _count;
		lck		= false;// default
	}

	public void init (int _id, string _type, int _count, int _unique = 0)
	{
		id		= _id;
		type	= _type;
		count	= _count;
		unique	= _unique;
		lck		= false;
	}	

	/// <summary>
	/// Unlike init, this copies lck from the source, and the ObscuredInt cnt goes straight into
	/// count.
	/// </summary>
	public void set_data(ItemUserData data)
	{
		id		= data.id;
		type	= data.type;
		count	= data.cnt;
		unique	= data.unique;
		lck		= data.lck;
	}
}



[System.Serializable]
public class UpgradeUserData
{
	public int id;								// id
	public string type;							// 업그레이드타입	"jat", "commonSkill", "fighterLite", "lightBarrier"
	public ObscuredInt lv;								// 레벨


	public UpgradeUserData (int _id, string _type, int _level)
	{
		id		= _id;
		type	= _type;
		lv		= _level;
	}

	public void init (int _id, string _type, int _level)
	{
		id		= _id;
		type	= _type;
		lv		= _level;
	}
}

/// <summary>
/// Pairs a numeric id with an obscured count; _DataKC below uses a string key instead, and _DataKV
/// stores an obscured string value.
/// </summary>
[System.Serializable]
public struct _DataIC
{
	public int id;										// id	
	public ObscuredInt cnt;

	public _DataIC (int _id, ObscuredInt _count) {
		id		= _id;
		cnt		= _count;
	}
}

[System.Serializable]
public struct _DataKC
{
	public string key;
	public ObscuredInt cnt;

	public _DataKC (string _key, ObscuredInt _count) {
		key		= _key;
		cnt		= _count;
	}
}

[System.Serializable]
public struct _DataKV
{
	public string key;
	public ObscuredString value;

	public _DataKV (string _key, ObscuredString _value) {
		key		= _key;
		value	= _value;
	}
}

/// <summary>
/// Save data version.
/// 오픈 전 정보 저장용 클래스
/// </summary>
[System.Serializable]
public class SaveDataVersion
{
	/// <summary>
	/// Both values are kept as raw strings; nothing in this class parses them.
	/// </summary>
	public string start;		// 최초시작	// 글로벌기준
	public string startTime;		// 최초 시작 시간

	public SaveDataVersion (string _start, string _startTime)
	{
		start			=	_start;
		startTime		= _startTime;
	}

	public void init(string _start, string _startTime)
	{
		start			=	_start;
		startTime		= _startTime;
	}
}
