using UnityEngine;

/// <summary>
/// The play scene's UI behind KgGameLogic.m_scenePlay.
/// </summary>
public class ScenePlay : MonoBehaviour
{
	public Transform show_popup(string _name, bool _pause, bool _blocker, bool _single, GameObject _parent)
	{
		return null;
	}

	public void hide_popup(bool _esc)
	{
	}

	public void refresh_item_ui()
	{
	}

	public void clear_selected()
	{
	}
}
