/*
 * Fills any attached Text and TextMeshPro label with the localized string for m_key. m_value fills
 * {0}, m_value2 fills {1}, and m_add is appended. It refreshes on each enable, or when update_ui
 * is called.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TranslateText : MonoBehaviour
{
	public string m_key;
	public string m_value;
	public string m_value2;
	public string m_add = string.Empty;

	private Text m_text;
	private TextMeshProUGUI m_tmp;

	private void Awake ()
	{
		m_text = GetComponent<Text>();
		m_tmp = GetComponent<TextMeshProUGUI>();
	}

	private void OnEnable()
	{
		update_ui();
	}

	public void update_ui()
	{
		if (m_text)
		{
			m_text.text = string.Format(LocalTextLoader.instance().get_string(m_key), m_value, m_value2) + m_add;
		}
		if (m_tmp)
		{
			m_tmp.text = string.Format(LocalTextLoader.instance().get_string(m_key), m_value, m_value2) + m_add;
		}
	}
}
