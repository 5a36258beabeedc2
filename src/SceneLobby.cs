using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The lobby scene's controller: it hands the currency labels to Globals and keeps the lobby's
/// menus up to date.
/// </summary>
public class SceneLobby : MonoBehaviour
{
	static SceneLobby s_instance = null;

	public TextMeshProUGUI m_txtGem;
	public TextMeshProUGUI m_txtGold;
	public TextMeshProUGUI m_txtStar;
	public Text m_txtTrophy;

	public Transform m_menuHeroRoom;
	public Transform m_menuQuest;
	public Transform m_menuShop;

	public static SceneLobby instance()
	{
		return s_instance;
	}

	void Awake()
	{
		s_instance = this;

		Globals.instance().m_txtCurGem = m_txtGem;
		Globals.instance().m_txtCurGold = m_txtGold;
		Globals.instance().m_txtCurStar = m_txtStar;
		Globals.instance().m_txtCurTrophy = m_txtTrophy;
	}

	void Start()
	{
		update_ui(true);
	}

	void OnDestroy()
	{
		if (s_instance == this) s_instance = null;
	}

	/// <summary>
	/// Refreshes the badges; _all also rewrites the currency labels, as after a reload of the
	/// player's data.
	/// </summary>
	public void update_ui(bool _all)
	{
		if (_all)
		{
			Globals.instance().Set_curGems(Globals.instance().curGems);
			Globals.instance().Set_curGold(Globals.instance().curGold);
			Globals.instance().Set_curStar(Globals.instance().curStar);
			Globals.instance().Set_curTrophy(Globals.instance().curTrophy);
		}
	}
}
