/*
 * Counts down a period and shows the remaining time in up to two TextMeshPro labels, then shows a
 * done message once it hits zero. Given a name, init starts co_init. That coroutine fetches the
 * current time from a time server, falling back to an alternate source's HTTP Date header and
 * finally to the local clock. It subtracts the time since the timestamp stored under that name in
 * DataManager's user data. save_time and on_save store a new timestamp and restart the full
 * period, and is_done reports expiry unless set_done has latched it.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class EventPeriodTime : MonoBehaviour
{
	string m_name = string.Empty;
	ObscuredFloat m_period = 0.0f;
	ObscuredFloat m_leftTime = 0.0f;
	/// <summary>
	/// Example: 12.9 and 12.3 both truncate to 12, so the label is not rewritten.
	/// </summary>
	int m_prevTime = 0;		// text update 방지용.

	TextMeshProUGUI m_text;
	TextMeshProUGUI m_text2;

	string m_doneMessage = string.Empty;

	bool m_done = false;
	/// <summary>
	/// Latch set by set_done that makes is_done return false until the next save.
	/// </summary>
	bool m_set = false;

	/// <summary>
	/// True only after co_save has written a timestamp; callers can poll it.
	/// </summary>
	public bool m_saved = false;

	void Update()
	{
		if ( m_leftTime > 0.0f )
		{
			m_leftTime -= Time.deltaTime;

			if (m_text != null && (int)m_leftTime != m_prevTime)
			{
				m_prevTime = (int)m_leftTime;

				m_text.text = left_time_string();

				if (m_text2)
					m_text2.text = m_text.text;
			}
		}
		else if ( m_done )
		{
			// Cleared so the done message is written once, not every frame.
			m_done = false;

			if (m_text)
				m_text.text = m_doneMessage;

			if (m_text2)
				m_text2.text = m_doneMessage;
		}
	}

	/// <summary>
	/// Without a name the full period counts down at once and nothing stored is read. With a name,
	/// the full period shows until co_init replaces it.
	/// </summary>
	public void init(ObscuredFloat _period, string _name = "", TextMeshProUGUI _text = null, string _message = "")
	{
		m_doneMessage = _message;
		m_text = _text;
		m_text2 = null;

		m_name = _name;
		if (_name != string.Empty)
		{
			m_period = _period;
			m_leftTime = m_period;
			StartCoroutine(co_init());
			return;
		}

		m_period = _period;
		m_leftTime = _period;
		m_done = true;
	}

	IEnumerator co_init()
	{
		string url = "http://time-server.example/game/gettime.php";
		WWW www = new WWW(url);

		// Each request gets about 5 seconds of frame time before it counts as failed.
		float timer = 5.0f;
		bool failed = false;

		while (!www.isDone)
		{
			if (timer <= 0)
			{
				failed = true;
				break;
			}

			timer -= Time.deltaTime;
			yield return null;
		}

		string serverTime = string.Empty;

		if (failed || !string.IsNullOrEmpty(www.error))
		{
			Debug.Log(www.error);
			www.Dispose();

			int rand = UnityEngine.Random.Range(0, 2);
			if (rand == 0)
				url = "https://docs.google.com/uc?id=TIME_FILE_ID_1";
			else
				url = "https://docs.google.com/uc?id=TIME_FILE_ID_2";

			www = new WWW(url);

			timer = 5.0f;
			failed = false;
			while (!www.isDone)
			{
				if (timer <= 0)
				{
					failed = true;
					break;
				}

				timer -= Time.deltaTime;
				yield return null;
			}

			if (failed || !string.IsNullOrEmpty(www.error))
			{
				failed = true;
				Debug.Log(www.error);
				// The last resort is the device's own UTC clock.
				serverTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
			}
			else
			{
				// Uses the response's HTTP Date header as the time. Text after "GMT" is cut so
				// DateTime.TryParse can read it.
				serverTime = www.responseHeaders["Date"];

				int i = serverTime.IndexOf("GMT");
				if (i >= 0)
				{
					serverTime = serverTime.Substring(0, i + 3);
				}
			}
		}
		else
		{
			serverTime = www.text;
		}
				
		www.Dispose();


		DateTime curTime;
		if (!DateTime.TryParse(serverTime, out curTime))
			curTime = DateTime.UtcNow;

		DateTime savedTime = curTime;
		string data = string.Empty;

		if (DataManager.instance().m_userData.m_seure.ContainsKey(m_name))
		{
			data = DataManager.instance().m_userData.m_seure[m_name];
		}
		// If no entry exists, data is empty and TryParse leaves savedTime at DateTime.MinValue.
		// The huge difference then clamps the remaining time to 0, so an unsaved name is done at
		// once.
		DateTime.TryParse(data, out savedTime);
		Debug.Log("Time : cur =" + curTime.ToString() + ", saved=" + savedTime.ToString());
		
		System.TimeSpan diffTime = curTime - savedTime;
		Debug.Log("diff : " + diffTime.ToString() + ", sec=" + diffTime.TotalSeconds);

		// Example: a period of 3600 with 1000 s elapsed leaves 2600; anything negative becomes 0.
		m_leftTime = m_period - (float)diffTime.TotalSeconds;
		if (m_leftTime < 0.0f)
			m_leftTime = 0.0f;

		m_done = true;
	}

	public void set_text(TextMeshProUGUI _text)
	{
		m_text = _text;
	}

	public void set_text2(TextMeshProUGUI _text)
	{
		m_text2 = _text;
		if (m_text2 && m_text)
		{
			m_text2.text = m_text.text;
		}
	}

	/// <summary>
	/// Refuses while time remains and returns false. Otherwise it stamps the device's UTC clock and
	/// restarts the full period.
	/// </summary>
	public bool save_time()
	{
		if (m_leftTime > 0.0f)
			return false;

		// Clearing the latch lets is_done report again when this new period ends.
		m_set = false;

		DataManager.instance().m_userData.m_seure[m_name] = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
		DataManager.instance().save_etc_data3(true);

		m_leftTime = m_period;

		if (m_text != null)
		{
			m_text.text = left_time_string();

			if (m_text2)
				m_text2.text = m_text.text;
		}

		m_done = true;

		return true;
	}

	public void on_save()
	{
		StartCoroutine(co_save());
	}

	/// <summary>
	/// Uses the same fetch-and-fallback sequence as co_init, but stores the fetched time. m_saved
	/// stays false if the countdown is still running.
	/// </summary>
	IEnumerator co_save()
	{
		m_saved = false;

		if (m_leftTime > 0.0f)
			yield break;

		string url = "http://time-server.example/game/gettime.php";
		WWW www = new WWW(url);

		float timer = 5.0f;
		bool failed = false;

		while (!www.isDone)
		{
			if (timer <= 0)
			{
				failed = true;
				break;
			}

			timer -= Time.deltaTime;
			yield return null;
		}

		string serverTime = string.Empty;

		if ( failed ||  !string.IsNullOrEmpty(www.error))
		{
			Debug.Log(www.error);
			www.Dispose();

			int rand = UnityEngine.Random.Range(0, 2);
			if (rand == 0)
				url = "https://docs.google.com/uc?id=TIME_FILE_ID_1";
			else
				url = "https://docs.google.com/uc?id=TIME_FILE_ID_2";

			www = new WWW(url);

			timer = 5.0f;
			failed = false;
			while (!www.isDone)
			{
				if (timer <= 0)
				{
					failed = true;
					break;
				}

				timer -= Time.deltaTime;
				yield return null;
			}

			if (failed || !string.IsNullOrEmpty(www.error))
			{
				failed = true;
				Debug.Log(www.error);
				serverTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
			}
			else
			{
				serverTime = www.responseHeaders["Date"];

				int i = serverTime.IndexOf("GMT");
				if (i >= 0)
				{
					serverTime = serverTime.Substring(0, i + 3);
				}
			}
		}
		else
		{
			serverTime = www.text;
		}

		www.Dispose();


		DateTime curTime;
		if (!DateTime.TryParse(serverTime, out curTime))
			curTime = DateTime.UtcNow;

		m_set = false;

		// Stored in the same format save_time writes and co_init parses back.
		DataManager.instance().m_userData.m_seure[m_name] = curTime.ToString("yyyy-MM-dd HH:mm:ss");
		DataManager.instance().save_etc_data3(true);

		m_leftTime = m_period;

		if (m_text != null)
		{
			m_text.text = left_time_string();

			if(m_text2)
				m_text2.text = m_text.text;
		}

		m_done = true;
		m_saved = true;
	}

	public float get_left_time()
	{
		return m_leftTime;
	}

	public string left_time_string()
	{
		// Example: 93784 s gives 4 s, 3 min, 2 h and 1 day, shown as "1D 2:03:04".
		int seconds = (int)m_leftTime;

		int secs = seconds % 60;
		seconds /= 60;
		int mins = seconds % 60;
		seconds /= 60;
		int hours = seconds % 24;

		int days = seconds / 24;
		if (days > 0)
			return string.Format("{0:0}D {1:0}:{2:00}:{3:00}", days, hours, mins, secs);

		else if (hours > 0)
			return string.Format("{0:0}:{1:00}:{2:00}", hours, mins, secs);

		// Under an hour only minutes and seconds show: 65 s gives "1:05".
		return string.Format("{0:0}:{1:00}", mins, secs);
	}

	public bool is_done()
	{
		if (m_set)
			return false;

		return m_leftTime <= 0.0f;
	}

	public void set_done()
	{
		m_set = true;
	}
}
