/*
 * Shows a consent popup when the lowercased device country code from Helper.get_country_code
 * matches an entry in s_eu. Accepting stores a flag in PlayerPrefs and hides the popup, while the
 * quit button or Escape closes the app. Awake sets the static instance, so instance() returns null
 * until then.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PopupGDPR1 : PopupBase
{
	public static PopupGDPR1 instance()
	{
		return s_instance;
	}
	static PopupGDPR1 s_instance = null;

	public GameObject m_root;


	public Button m_btnClose;

	static readonly string[] s_eu =
	{
		"gr",
		"si",
		"nl",
		"ie",
		"dk",
		"ee",
		"de",
		"gb",
		"lv",
		"at",
		"ro",
		"it",
		"lu",
		"cz",
		"lt",
		"hr",
		"mt",
		"cy",
		"be",
		"pt",
		"bg",
		"pl",
		"se",
		"fr",
		"es",
		"fi",
		"sk",
		"hu",
		"is",
		"no",
		"li",
	};

	public bool isShow
	{
		get { return m_root.activeSelf; }
	}

	void Awake()
	{
		s_instance = this;
	}

	void Start()
	{
		m_btnClose.gameObject.SetActive(true);
	}

	void Update()
	{
		// Escape only acts while the popup is visible, and it quits rather than accepts.
		if (m_root.activeSelf && Input.GetKeyDown(KeyCode.Escape))
		{
			on_btn_quit();
		}
	}

	IEnumerator co_check_eu_gdpr()
	{
		bool isEU = false;

		string code = Helper.get_country_code();
		// An empty code never shows the popup.
		if (code == string.Empty)
		{
			isEU = false;
		}
		else
		{
			// Lowercasing lets "DE" match "de".
			code = code.ToLower(); // to lower case

			for (int i = 0; i < s_eu.Length; i++)
			{
				if (code == s_eu[i])
				{
					isEU = true;
					break;
				}
			}
		}

		if (isEU)
		{
			m_root.SetActive(true);
		}

		// The check finishes within the first frame, so this yield only ends the coroutine.
		yield return null;
	}

	public void on_check_eu_gdpr()
	{
		StartCoroutine(co_check_eu_gdpr());
	}

	public void on_btn_accept()
	{
		// Save writes the flag to storage right away rather than waiting for the app to exit.
		PlayerPrefs.SetInt("eu_gdpr", 1);
		PlayerPrefs.Save();
		m_root.SetActive(false);
	}

	public void on_btn_quit()
	{
		Application.Quit();
	}

	public void on_btn_learn_more()
	{
		Application.OpenURL("http://gdprinfo.example:33364/GdprServer/aosdesc.html");
	}
}
