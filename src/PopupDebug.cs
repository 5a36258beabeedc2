/*
 * An on-screen log that appends text to a scrolling label, reached through a static instance set
 * in Awake and cleared in OnDestroy. Each append scrolls back to the bottom half a second later.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupDebug : MonoBehaviour 
{
	public Text m_text = null;
	public ScrollRect m_scrollRect = null;
	static PopupDebug s_instance = null;

	public static PopupDebug instance() {
		return s_instance;
	}
	
	void Awake() 
	{
		s_instance = this;
	}

	void Start () 
	{
		m_text.text = string.Empty;
		// A normalized position of 0 is the bottom of the scroll area.
		m_scrollRect.verticalNormalizedPosition = 0.0f;
	}

	void OnDestroy() 
	{
		s_instance = null;
	}

	public void add_string(string _text, string _end = "\n") 
	{
		m_text.text += _text + _end;
		Invoke ("update_pos", 0.5f);
	}

	void update_pos() 
	{
		m_scrollRect.verticalNormalizedPosition = 0.0f;
	}
}
