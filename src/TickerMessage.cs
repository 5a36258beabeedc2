/*
 * Shows short pop-up messages stacked in rows. Each add_text takes a pooled TMP_Ticker, puts it
 * one row below the previous one, plays the "error" sound and starts co_show_text. That coroutine
 * holds the text for two seconds, floats it up while fading it, then returns it to the pool. The
 * shared counters decide when rows start again from the top.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class TickerMessage : MonoBehaviour
{
	public Transform m_root = null;
	
	private static TickerMessage s_instance = null;
	public static TickerMessage instance()
	{
		return s_instance;
	}
	
	private void Awake()
	{
		s_instance = this;
	}
	
	/// <summary>
	/// Tickers still holding a row; m_last is the next row index and goes back to 0 only when no
	/// ticker holds a row.
	/// </summary>
	private int m_count = 0;
	private int m_last = 0;
	// 텍스트 쓰기
	public void add_text(string _message)
	{
		if (m_count == 0)
			m_last = 0;
		
		// Row 0 sits at -14, row 1 at -38, row 2 at -62.
		float posY = -14 + -24.0f * (float)m_last;
		GameObject objTicker = PrefabPool.instance().pop_unit("TMP_Ticker", "s_play");
		objTicker.transform.SetParent(m_root, false);
		objTicker.transform.localPosition = new Vector3(0, posY);
		objTicker.GetComponent<TMPro.TextMeshProUGUI>().color = new Color(1,0,0,1);
		objTicker.GetComponent<TMPro.TextMeshProUGUI>().text = _message;
		objTicker.SetActive(true);
		m_count++;
		m_last++;
		
		SoundPool.instance().play_sound("error");
		StartCoroutine(co_show_text(objTicker, posY));
	}
	
	// 텍스트 쓰기
	public void add_text(string _message, Color _color)
	{
		if (m_count == 0)
			m_last = 0;
		
		float posY = -14 + -24.0f * (float)m_last;
		GameObject objTicker = PrefabPool.instance().pop_unit("TMP_Ticker", "s_play");
		objTicker.transform.SetParent(m_root, false);
		objTicker.transform.localPosition = new Vector3(0, posY);
		objTicker.GetComponent<TMPro.TextMeshProUGUI>().color = _color;
		objTicker.GetComponent<TMPro.TextMeshProUGUI>().text = _message;
		objTicker.SetActive(true);
		m_count++;
		m_last++;
		
		SoundPool.instance().play_sound("error");
		StartCoroutine(co_show_text(objTicker, posY));
	}
	
	private IEnumerator co_show_text(GameObject _ticker, float _posY)
	{
		yield return new WaitForSeconds(2.0f);
		_ticker.transform.DOLocalMoveY(_posY + 200.0f, 2.0f);
		_ticker.GetComponent<TMPro.TextMeshProUGUI>().DOFade(0.0f, 2.0f);
		yield return new WaitForSeconds(0.25f);
		// The row is freed 0.25 seconds into the fade, so new text can reuse the top rows while
		// older text is still fading.
		m_count--;
		yield return new WaitForSeconds(1.75f);
		// Returned four seconds after it was added, once the fade has ended.
		PrefabPool.instance().return_to_pool("TMP_Ticker", _ticker, 0.125f);
	}
}
