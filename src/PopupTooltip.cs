using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A short text shown next to what was touched; any touch on it closes it.
/// </summary>
public class PopupTooltip : PopupBase
{
	public Transform m_root;
	public Text m_text;
	public Transform m_arrow;

	[HideInInspector] public GameObject m_hand = null;

	/// <summary>
	/// Places the tip at _pos moved by _offset; _flip turns the arrow to point down at what it
	/// explains.
	/// </summary>
	public void set_key(string _text, Vector3 _pos, Vector3 _offset, bool _flip = false)
	{
		m_text.text = _text;
		m_root.position = _pos + _offset;
		m_arrow.localScale = new Vector3(1f, _flip ? -1f : 1f, 1f);
	}

	public void on_btn_close()
	{
		PopupManager.instance().on_close_one_popup();
	}

	void OnDisable()
	{
		if (m_hand)
		{
			m_hand.SetActive(false);
			m_hand = null;
		}
	}
}
