using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Picks the difficulty of a map and starts it. A difficulty opens with the stars the map has:
/// Challenge at 3, Hard at 4 and Hell at 5, as the loading scene checks again.
/// </summary>
public class PopupMapSelect : PopupBase
{
	public TextMeshProUGUI m_title;
	public Toggle[] m_toggleDifficulty;

	int m_mapID = 1;

	/// <summary>
	/// _fromList tells a pick in the mission list from a tap on the map's gate; both show the same.
	/// </summary>
	public void on_btn_show(int _mapID, bool _fromList)
	{
		m_mapID = _mapID;

		m_title.text = string.Format(LocalTextLoader.instance().get_string("ui_map_info_title"), _mapID, LocalTextLoader.instance().get_string("map_title_" + _mapID));

		int clearState = Globals.instance().get_clear_state_star(_mapID);
		// Each toggle is set, as the popup is still hidden and its group does not switch the others.
		for (int i = 0; i < m_toggleDifficulty.Length; i++)
		{
			m_toggleDifficulty[i].interactable = (i == 0 || clearState >= i + 2);
			m_toggleDifficulty[i].isOn = i == 0;
		}
	}

	/// <summary>
	/// Starts the map at the difficulty whose toggle is on.
	/// </summary>
	public void on_btn_start()
	{
		Globals.DIFFICULTY difficulty = Globals.DIFFICULTY.Story;
		for (int i = 0; i < m_toggleDifficulty.Length; i++)
		{
			if (m_toggleDifficulty[i].isOn && m_toggleDifficulty[i].interactable)
			{
				difficulty = (Globals.DIFFICULTY)i;
			}
		}

		Globals.instance().m_level = m_mapID;
		Globals.instance().m_eDifficulty = difficulty;
		Globals.instance().m_mode = string.Empty;
		LoadScene.instance().on_play_scene();
	}

	/// <summary>
	/// Starts the stage of a mode (such as the infinity mode) instead of a map.
	/// </summary>
	public void on_btn_start_mode(string _mode)
	{
		Globals.instance().m_level = 1;
		Globals.instance().m_mode = _mode;
		LoadScene.instance().on_play_scene();
	}

	public void on_btn_close()
	{
		PopupManager.instance().on_close_one_popup();
	}
}
