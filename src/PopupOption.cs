using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PopupOption : PopupBase 
{
	public Transform m_root;

	public Toggle m_btnToggleSound;
	public Toggle m_btnToggleMusic;

	public Button m_btnCloudSave;
	public Button m_btnCloudLoad;
	public GameObject m_waiting;
	public GameObject m_cover;

	public Transform m_hand;
	public Transform m_handPos;

	public GameObject m_coupon;
	public GameObject m_btnGdpr;

	public Text m_id;
	public Text m_version;

	public GameObject m_popupLanguage;
	public GameObject m_popupHelp;

	public DynamicScrollView m_tipList;

	public RectTransform m_nativeExpressAdArea;

	private bool m_bSkip;

	private int m_curLanguage;
	
	void Start()
	{
		if(m_coupon)
		{
			m_coupon.SetActive(Globals.instance().m_showCouponMenu);
		}
	}
	
	void OnEnable()
	{
		if(SceneLobby.instance() && m_btnGdpr)
		{
			m_btnGdpr.SetActive(PlayerPrefs.GetInt("eu_gdpr", 0) != 0);
		}

		m_bSkip = true;
		
		m_btnToggleMusic.isOn = Globals.instance().musicOn;
		RawImage icon = m_btnToggleMusic.transform.Find("Icon_Music").GetComponent<RawImage>();
		if(m_btnToggleMusic.isOn)
		{
			icon.color = Color.white;
		}
		else
		{
			icon.color = Color.black;
		}

		m_btnToggleSound.isOn = Globals.instance().soundOn;
		icon = m_btnToggleSound.transform.Find("Icon_Sound").GetComponent<RawImage>();
		if(m_btnToggleSound.isOn)
		{
			icon.color = Color.white;
		}
		else
		{
			icon.color = Color.black;
		}

		m_bSkip = false;

		m_version.text = "";
		m_id.text = "ID: " + (string)DataManager.instance().m_secureData.name;

		StartCoroutine(co_enable());
		StartCoroutine(co_enable_2());
	}

	IEnumerator co_enable()
	{
		if(PopupUpdateApp.instance())
		{
			PopupUpdateApp.instance().check_update_reward(null);
		}
		
		while(PopupUpdateApp.m_try == true)
		{
			yield return null;
		}
		
		if(m_btnCloudSave != null && m_btnCloudLoad != null)
		{
			check_cloud_button();
		}
	}

	IEnumerator co_enable_2()
	{
		yield return null;

		m_curLanguage = Globals.instance().selectedLanguage;
		refresh_tip_list();
	}
	
	void check_cloud_button()
	{
		m_hand.position = m_handPos.position;
		
		bool enable = false;
		if(GpgsCloud.instance() != null)
		{
			enable = GpgsCloud.instance().Authenticated;
		}
		
		if(PopupUpdateApp.m_network == false)
		{
			enable = false;
		}
		
		if(DataManager.instance().isLoadCloudData == true || DataManager.instance().isSaveCloudData == true)
		{
			m_waiting.SetActive(true);
			m_cover.SetActive(true);
			StartCoroutine(co_check_cloud_working());
			
			enable = false;			
		}
		else
		{
			m_waiting.SetActive(false);
			m_cover.SetActive(false);
		}
		
		m_btnCloudSave.interactable = enable;
		m_btnCloudLoad.interactable = enable;
		RawImage icon = m_btnCloudSave.transform.Find("Raw_Icon").GetComponent<RawImage>();
		if(enable == true)
		{
			icon.color = Color.white;
		}
		else
		{
			icon.color = Color.black;
		}
		
		icon = m_btnCloudLoad.transform.Find("Raw_Icon").GetComponent<RawImage>();
		if(enable == true)
		{
			icon.color = Color.white;
		}
		else
		{
			icon.color = Color.black;
		}
		
		m_btnCloudSave.transform.Find("Button_Tooltip").gameObject.SetActive(!enable);
		m_btnCloudLoad.transform.Find("Button_Tooltip").gameObject.SetActive(!enable);
	}
	
	IEnumerator co_check_cloud_working()
	{
		bool bLoad = DataManager.instance().isLoadCloudData;
		while(DataManager.instance().isLoadCloudData == true || DataManager.instance().isSaveCloudData == true)
		{
			yield return null;
		}
		
		if(bLoad == true)
		{
			if(DataManager.instance().isCloudSuccess == true)
			{
				PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("loaded_data"), gameObject, false, "successLoad");
			}
			else
			{
				PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("no_saved"), gameObject, false, "failureLoad");
			}
		}
		else
		{
			if(DataManager.instance().isCloudSuccess == true)
			{
				PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("saved_data"), gameObject, false, "successSave");
			}
		}
		
		check_cloud_button();
		m_id.text = "ID: " + (string)DataManager.instance().m_secureData.name;
	}
	
	void OnDisable()
	{
	}
	
	public void on_btn_show_option()
	{		
		gameObject.SetActive(true);
	}
	
	public void on_btn_close_option()
	{
		gameObject.SetActive(false);
	}

	public void on_btn_toggle_music(bool _value)
	{
		if(m_bSkip == true)
		{
			return;
		}
		
		Globals.instance().musicOn = !Globals.instance().musicOn;
		RawImage rawToggle = m_btnToggleMusic.transform.Find("Icon_Music").GetComponent<RawImage>();
		if(m_btnToggleMusic.isOn)
		{
			rawToggle.color = Color.white;
		}
		else
		{
			rawToggle.color = Color.black;
		}
		
		if(Globals.instance().musicOn == true)
		{
			Camera.main.GetComponent<AudioSource>().Play();
		}
		else
		{
			Camera.main.GetComponent<AudioSource>().Stop();
		}
	}

	public void on_btn_toggle_sound(bool _value)
	{
		if(m_bSkip == true)
		{
			return;
		}
		
		Globals.instance().soundOn = !Globals.instance().soundOn;
		RawImage rawToggle = m_btnToggleSound.transform.Find("Icon_Sound").GetComponent<RawImage>();
		if(m_btnToggleSound.isOn)
		{
			rawToggle.color = Color.white;
		}
		else
		{
			rawToggle.color = Color.black;
		}
		
		if(SoundPool.instance())
		{
			SoundPool.instance().play_sound("ui_memu_click2", null);
		}			
	}
	
	public void on_btn_show_language()
	{
		on_show_child(m_popupLanguage);
	}
	
	public void on_btn_hide_language()
	{
		on_close_child();
	}
	
	public void on_btn_set_language()
	{
		on_close_child();
	}

	public void on_btn_help()
	{
		if(m_curLanguage != Globals.instance().selectedLanguage)
		{
			refresh_tip_list();
			m_curLanguage = Globals.instance().selectedLanguage;
		}
		on_show_child(m_popupHelp);
	}
		
	public void on_btn_gpgs_cloud_save()
	{
		PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("ui_warning_cloud_save"), gameObject, true, "waringLoad",
		delegate()
		{
			DataManager.instance().save_to_cloud();
			check_cloud_button();
		},
		delegate()
		{
			DataManager.instance().isSaveCloudData = false;
		}
		);
	}
	
	public void on_btn_gpgs_cloud_load()
	{
		PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("ui_warning_cloud_load"), gameObject, true, "waringLoad",
        delegate()
        {
			DataManager.instance().load_from_cloud();
			check_cloud_button();
        },
        delegate()
		{
			DataManager.instance().isLoadCloudData = false;
		}
        );
	}
	
	public void on_btn_tooltip_cloud(Transform _pos)
	{
		PopupManager.instance().on_add_popup("popupTooltip");
		PopupTooltip popup = PopupManager.instance().curPopup.GetComponent<PopupTooltip>();
		if(popup)
		{
			popup.set_key(LocalTextLoader.instance().get_string("need_login_for_cloud"), _pos.position, new Vector3(0,150));
			m_hand.gameObject.SetActive(true);
			popup.m_hand = m_hand.gameObject;
			m_hand.position = m_handPos.position;
		}
	}
	
	public void on_btn_google_achievement()
	{
		#if UNITY_ANDROID || UNITY_IOS
		Social.ShowAchievementsUI();
		#endif
	}
	
	public void on_btn_google_leaderboard()
	{
		#if UNITY_ANDROID || UNITY_IOS
		Social.ShowLeaderboardUI();
		#endif
	}

	public void on_btn_service_center()
	{
		if(Globals.instance().selectedLanguage == (int)Globals.LANGUAGE.kor)
		{
			Application.OpenURL("https://velrovo.zendesk.com/hc/ko");
		}
		else
		{
			Application.OpenURL("https://velrovo.zendesk.com/hc/en-us");
		}
	}

	public void on_btn_service_reward()
	{
		StartCoroutine(co_check_reward());
	}

	IEnumerator co_check_reward()
	{
		m_cover.SetActive(true);
		yield return null;
		
		WWWForm form = new WWWForm();
		string idx = DataManager.instance().m_secureData.name;
		form.AddField("idx", idx.Substring(4));
		form.AddField("gameid", "1301");
		UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post("https://reward-server.example:33364/VelrovoGameData/GameReward.aspx", form);
		www.timeout = 5;
		yield return www.Send();
		
		if(www.isError)
		{
			Debug.Log(www.error);
			www.Dispose();
			
			PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("ui_support_fail"), gameObject, false, "supportFail", m_root);
			while(PopupOkCancel.instance().isOn())
			{
				yield return null;
			}

			m_cover.SetActive(false);
			yield break;
		}
		
		Debug.Log(www.downloadHandler.text);
		
		int rewards;
		if(!int.TryParse(www.downloadHandler.text, out rewards))
		{
			rewards = 0;
		}
		www.Dispose();
		if(rewards > 0)
		{
			Globals.instance().curGems += rewards;

			string title = LocalTextLoader.instance().get_string("ui_success");
			string item = LocalTextLoader.instance().get_string("ui_gem");
			string desc = string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"),item, rewards);
			desc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"),desc);

			PopupManager.instance().on_add_popup("popupItemInfo");
			PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, desc, "Icon_Gem", m_root);
			while(PopupManager.instance().curPopup && PopupManager.instance().curPopup.name == "popupItemInfo")
			{
				yield return null;
			}
		}
		else
		{
			PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("ui_support_fail"), gameObject, false, "supportFail", m_root);
			while(PopupOkCancel.instance().isOn())
			{
				yield return null;
			}
		}
		
		m_cover.SetActive(false);
	}

	public void on_btn_facebook()
	{
		Application.OpenURL("https://www.facebook.com/velrovoplayen");
	}

	public void on_btn_coupon()
	{
	}

	public void on_btn_eu_gdpr()
	{
		PopupManager.instance().on_add_popup("popupGDPR2");
	}

	void refresh_tip_list(int _position = 0)
	{
		if(null == m_tipList)
			return;
		
		List<string> _strings = new List<string>();
		int index = 1;
		string localText = LocalTextLoader.instance().get_string("loading_ment_1");
		while(localText != string.Empty)
		{
			_strings.Add(localText);
			
			index++;
			localText = LocalTextLoader.instance().get_string("loading_ment_" + index);
		}
		
		m_tipList.m_noOfItems = _strings.Count;
		m_tipList.initialize_list(true);
		
		Transform _content = m_tipList.m_scrollContent.transform;
		for(int i=0; i<_strings.Count; ++i)
		{
			ScrollViewItem itemElm = _content.GetChild(i).GetComponent<ScrollViewItem>();
			if(null == itemElm)
				continue;
			
			itemElm.m_index = i;
			
			Text text = itemElm.transform.Find("Text").GetComponent<Text>();
			if(null != text)
			{
				text.text = _strings[i];
			}
		}
	}

	public void on_btn_show_ads()
	{
		SoundPool.instance().play_sound("ui_memu_click2", null);
		StartCoroutine(co_show_ads_test());
	}

	IEnumerator co_show_ads_test()
	{
		if(GoogleAdMob.instance().isShow() == true)
		{
			if(!GoogleAdMob.instance().IsLoadedInterstitial)
			{
				yield break;
			}
			yield return new WaitForSeconds(0.4f);
			
			GoogleAdMob.instance().ShowInterstitial();
			
			while(GoogleAdMob.instance().showInterstitial == true)
			{
				yield return null;
			}
		}
	}

	public void on_btn_hide_ads()
	{
		SoundPool.instance().play_sound("ui_memu_click2", null);
		GoogleAdMob.instance().DestroyInterstitial();
	}
}
