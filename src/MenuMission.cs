using UnityEngine;

/// <summary>
/// The mission list: chapters of maps, MAX_MAP_COUNT_IN_CHAPTER maps each.
/// </summary>
public class MenuMission : MonoBehaviour
{
	public int MAX_MAP_COUNT_IN_CHAPTER = 10;
	public MenuMapChapter[] m_chapters;

	void OnEnable()
	{
		init_mission();
	}

	public void init_mission()
	{
		for (int i = 0; i < m_chapters.Length; i++)
		{
			m_chapters[i].init_map_group(i + 1, this);
		}
	}
}
