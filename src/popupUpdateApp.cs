/*
 * Fetches a remote JSON notice, applies the settings and per-user rewards it carries, and then
 * either shows the update prompt or closes itself. check_update or check_update_reward places the
 * hidden m_root, registers the popup with PopupManager and starts co_start. co_start downloads the
 * notice, trying a second URL if the first fails, with each attempt capped at about five seconds,
 * and parses it with MiniJSON into the static m_dicInfo. It then handles keys in a fixed order
 * (coupon flag, encrypted etc settings, build, update code, encrypted rewards, event coupons), and
 * some keys end the run early. Every normal exit either closes the top popup through PopupManager
 * or leaves m_root visible.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;

public class PopupUpdateApp : PopupBase
{
    /// <summary>
    /// Panel holding the visible prompt; it stays inactive while the notice loads and is activated
    /// only when a newer build is announced or when co_load_build_info accepts its data.
    /// </summary>
    public Transform m_root;
    public Text m_desc;
    /// <summary>
    /// Set in Awake, so instance() returns null until this component has awoken.
    /// </summary>
    static PopupUpdateApp s_instance = null;
    /// <summary>
    /// Last parsed notice, kept in a static so it stays readable after the popup closes; a failed
    /// fetch leaves the previous value in place.
    /// </summary>
    public static Dictionary<string, object> m_dicInfo = new Dictionary<string, object>();
    /// <summary>
    /// Cleared only when both download attempts fail.
    /// </summary>
    public static bool m_network = true;
    /// <summary>
    /// True while the first download attempt is running; it is cleared as soon as that attempt
    /// ends, before any fallback.
    /// </summary>
    public static bool m_try = true;
    //==============================================
    public PopupUpdateApp()
    {
    }
    //==============================================
    public static PopupUpdateApp instance()
    {
        return s_instance;
    }
    //==============================================
    void Awake()
    {
        s_instance = this;
    }
    //==============================================
    IEnumerator co_start()
    {
        // Reset on every run so readers see this attempt's state, not the last one.
        m_network = true;
        m_try = true;
        yield return null;

        string url = "https://notice.example/HDKing/Noti_a.json";
        WWW www = new WWW(url);
        // The timeout is counted down by frame time, so at 60 fps about 300 frames pass before the
        // request is abandoned, even if it is partly done.
        float timer = 5f;
        bool failed = false;
        while ( !www.isDone )
        {
            if(timer <= 0f)
            {
                failed = true;
                break;
            }
            timer -= Time.deltaTime;
            yield return null;
        }

        m_try = false;

        // A timeout or a request error moves on to the fallback URL, with a fresh five-second
        // budget.
        if (failed || !string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
            www.Dispose();
            url = "https://docs.google.com/uc?id=10qGo7I47L9bgP-bcvbYsqeGsGOc8CJxh";
            www = new WWW(url);
            timer = 5f;
            failed = false;
            while (!www.isDone)
            {
                if (timer <= 0f)
                {
                    failed = true;
                    break;
                }
                timer -= Time.deltaTime;
                yield return null;
            }
            m_try = false;
            if (failed || !string.IsNullOrEmpty(www.error))
            {
                Debug.Log(www.error);
                www.Dispose();
                // Both sources failed: the lobby is refreshed and the close is scheduled through
                // Invoke rather than called in place.
                m_network = false;
                SceneLobby.instance().update_ui(false);
                Invoke("on_btn_close", 0f);
                yield break;
            }
            else
            {
                // If the body's root is not a JSON object, the cast yields null and the popup
                // closes.
                m_dicInfo = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;
                www.Dispose();
                if (m_dicInfo == null)
                {
                    SceneLobby.instance().update_ui(false);
                    Invoke("on_btn_close", 0f);
                    yield break;
                }
            }
        }
        else
        {
            // Same parse-or-close handling as the fallback branch, applied to the first source's
            // body.
            m_dicInfo = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;
            www.Dispose();

            if (m_dicInfo == null)
            {
                SceneLobby.instance().update_ui(false);
                Invoke("on_btn_close", 0f);
                yield break;
            }
        }

        // bool.Parse accepts only true/false text in any letter case and throws on any other
        // value.
        if(m_dicInfo.ContainsKey("coupon"))
        {
            Dictionary<string, object> dic = m_dicInfo["coupon"] as Dictionary<string, object>;
            if(dic != null)
            {
                if(dic.ContainsKey("show"))
                {
                    Globals.instance().m_showCouponMenu = bool.Parse(dic["show"].ToString());
                }
            }
        }

        // Each etc entry is Base64 text, decrypted with Globals.prefsKey2 plus a fixed suffix and
        // read as UTF-8 JSON. Entries that fail to decrypt or do not parse to an object are
        // skipped.
        if(m_dicInfo.ContainsKey("etc"))
        {
            IList listInfo = m_dicInfo["etc"] as IList;

            for (int i = 0; i < listInfo.Count; i++)
            {
                string info_data = listInfo[i].ToString();
                byte[] base64Data = Convert.FromBase64String (info_data);
		        byte[] data = Helper.Decrypt (base64Data, Globals.instance().prefsKey2 + "Happy~!");
                if (data != null)
                {
                    info_data = System.Text.Encoding.UTF8.GetString(data);

		            Dictionary<string, object> dicInfo = MiniJSON.Json.Deserialize(info_data) as Dictionary<string, object>;
                    if(dicInfo != null)
                    {
                        if(dicInfo.ContainsKey("free_chest_time"))
                        {
                            Globals.instance().m_timeFreeChest = int.Parse(dicInfo["free_chest_time"].ToString());
                            // Each value goes both to Globals and to ObscuredPrefs under a short
                            // key, and one Save after the loop writes them all.
                            ObscuredPrefs.SetInt("freeCT", Globals.instance().m_timeFreeChest);
                        }
                        if(dicInfo.ContainsKey("free_chest_rate"))
                        {
                            Globals.instance().m_freeChestRate = int.Parse(dicInfo["free_chest_rate"].ToString());
                            ObscuredPrefs.SetInt("freeCR", Globals.instance().m_freeChestRate);
                        }

                    }
                }
            }
            ObscuredPrefs.Save();
        }
        
        // The lobby refresh runs after the settings are applied and before any early exit below.
        SceneLobby.instance().update_ui(false);
        
        if (m_dicInfo.ContainsKey("build"))
        {
            //빌드정보
            int buildNum = int.Parse(m_dicInfo["build"].ToString());
            // The build must exceed both the bundled version and the last build already announced.
            // With bundle 40, m_buildNum 40 and notice build 42, the prompt is shown and
            // m_buildNum becomes 42. A second run with build 42 falls through.
            if (buildNum > CurrentBundleVersion.number && buildNum > Globals.instance().m_buildNum)
            {
                Globals.instance().m_buildNum = int.Parse(m_dicInfo["build"].ToString());
                m_root.gameObject.SetActive(true);
                // Resetting the stored update code means the next update notice is shown again
                // after the new build.
                PlayerPrefs.SetInt("WD_UpdateInfo", 0);
                PlayerPrefs.Save();
                // Stops with the prompt open, so the user can go to the store or close it; rewards
                // and coupons are not processed on this run.
                yield break;
            }
        }

        // Highest update code already handled on this device.
        int curUpdateCode = PlayerPrefs.GetInt("WD_UpdateInfo", 0);

        if (m_dicInfo.ContainsKey("update"))
        {
            //업데이트 정보
            int updateCode = int.Parse(m_dicInfo["update"].ToString());
            // With stored 5 and notice 5, the popup closes and the rest is skipped. With notice 6,
            // 6 is stored and processing goes on. A notice with no update key always goes on.
            if(updateCode <= curUpdateCode)
            {
                PopupManager.instance().on_close_one_popup(false);
                yield break;
            }

            PlayerPrefs.SetInt("WD_UpdateInfo", updateCode);
            PlayerPrefs.Save();
        }
        

        // Reward entries are decrypted with a key built from the user's secure name plus the fixed
        // suffix, so only entries made for this user decode. The uID check then confirms the
        // match.
        if (m_dicInfo.ContainsKey("reward"))
        {
            // -----------------------------------------------
            IList listReward = m_dicInfo["reward"] as IList;

            for (int i = 0; i < listReward.Count; i++)
            {
                string strReward = listReward[i].ToString();
                byte[] base64Data = Convert.FromBase64String(strReward);
                byte[] data = Helper.Decrypt(base64Data, DataManager.instance().m_secureData.name + "Happy~!");
                if (data != null)
                {
                    strReward = System.Text.Encoding.UTF8.GetString(data);

                    Dictionary<string, object> dicInfo = MiniJSON.Json.Deserialize(strReward) as Dictionary<string, object>;
                    if (dicInfo != null && (ObscuredString)dicInfo["uID"].ToString() == DataManager.instance().m_secureData.name)
                    {
                        int rewardID = int.Parse(dicInfo["rID"].ToString());
                        // m_coupon holds the claim date as yyyyMMdd. A reward is skipped if that
                        // value has fewer than four characters or its year is at least the current
                        // year. A reward claimed in 2023 is skipped during 2023 and can be claimed
                        // again in 2024.
                        if(DataManager.instance().m_userData.m_coupon.ContainsKey("Reward_" + rewardID))
                        {
                            string v = (string)DataManager.instance().m_userData.m_coupon["Reward_" + rewardID];
                            if (v.Length < 4 || int.Parse(System.DateTime.Now.ToString("yyyy")) <= int.Parse(v.Substring(0, 4)))
                            {
                                continue;
                            }
                        }

                        // Dates are compared as yyyyMMdd integers, so expireDay 20240131 is past
                        // on 20240201 and the entry is skipped.
                        if (int.Parse(dicInfo["expireDay"].ToString()) < int.Parse(System.DateTime.Now.ToString("yyyyMMdd")))
                        {
                            continue;
                        }

                        int count = int.Parse(dicInfo["count"].ToString());
                        _ItemInfo stItem = ItemInfoLoader.instance().find_item_by_id(int.Parse(dicInfo["id"].ToString()), dicInfo["type"].ToString());

                        // An item's bundled reward list takes precedence; count is used only when
                        // the item has no bundle.
                        List<ItemUserData> reward = stItem.get_reward();
                        if (reward != null && reward.Count > 0)
                        {
                            DataManager.instance().m_userData.add_item(reward);
                        }
                        else
                        {
                            DataManager.instance().m_userData.add_item(stItem, count);
                        }
                        // The items are saved first; the claim date is then recorded and saved
                        // separately.
                        DataManager.instance().save_etc();

                        DataManager.instance().m_userData.m_coupon["Reward_" + rewardID] = (ObscuredString)(System.DateTime.Now.ToString("yyyyMMdd"));
                        DataManager.instance().save_etc_data4(true);

                        string title = LocalTextLoader.instance().get_string("ui_reward");
                        string desc = string.Empty;
                        if (reward != null && reward.Count > 0)
                        {
                            // Each bundled item becomes one ui_reward_desc line with its name and
                            // count, and lines are joined by a comma and newline.
                            for (int k = 0; k < reward.Count; k++)
                            {
                                int cnt = reward[k].cnt;
                                string strName = LocalTextLoader.instance().get_item_name(reward[k].id.ToString(), reward[k].type);
                                if (k == reward.Count - 1)
                                {
                                    desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), strName, cnt);
                                }
                                else
                                {
                                    desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), strName, cnt) + ",\n";
                                }
                            }
                        }
                        else
                        {
                            string strName = LocalTextLoader.instance().get_item_name(stItem.id.ToString(), stItem.type);
                            desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), strName, count) + ",\n";
                        }
                        
                        // The item lines are wrapped in the ui_first7day_received text before
                        // display.
                        desc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), desc);

                        PopupManager.instance().on_add_popup("popupItemInfo");
                        PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, desc, stItem.strPicFile, m_root, false);

                        // Waits until the item popup is no longer on top, so rewards are shown one
                        // at a time and the loop resumes after the player closes each.
                        while( PopupManager.instance().curPopup && PopupManager.instance().curPopup.name == "popupItemInfo" )
                        {
                            yield return null;
                        }
                    }
                }
            }
            // -----------------------------------------------
        }

        if (m_dicInfo.ContainsKey("event"))
        {
            //이벤트 정보

        }

        // Event coupons use the same decryption as the etc entries. Each is stored in PopupCoupon
        // under its key, so a later entry with the same key replaces an earlier one.
        if (m_dicInfo.ContainsKey("event_coupon"))
        {
            //이벤트 쿠폰 정보
            IList listReward = m_dicInfo["event_coupon"] as IList;
            for (int i = 0; i < listReward.Count; i++)
            {
                string strReward = listReward[i].ToString();
                byte[] base64Data = Convert.FromBase64String(strReward);
                byte[] data = Helper.Decrypt(base64Data, Globals.instance().prefsKey2 + "Happy~!");
                if (data != null)
                {
                    strReward = System.Text.Encoding.UTF8.GetString(data);

                    Dictionary<string, object> dicInfo = MiniJSON.Json.Deserialize(strReward) as Dictionary<string, object>;
                    if (dicInfo != null && dicInfo.ContainsKey("key"))
                    {
                        PopupCoupon.instance().m_eventCoupon[dicInfo["key"].ToString()] = new CouponGroupM() { group = dicInfo["group"].ToString(), index = int.Parse(dicInfo["index"].ToString()) };
                    }
                }
            }
        }

        //------------------------------------------------------
        on_btn_close();
    }
    //----------------------------------------
    IEnumerator co_load_build_info(string link)
    {
        // Waits one frame, then fetches JSON from a fixed address with link appended, using the
        // same five-second timeout as co_start.
        yield return null;

        Dictionary<string, object> dicInfo = new Dictionary<string, object>();
        string url = "https://drive.google.com/open?id=" + link;
        WWW www = new WWW(url);
        float timer = 5f;
        bool failed = false;
        while (!www.isDone)
        {
            if(timer <= 0f)
            {
                failed = true;
                break;
            }
            timer -= Time.deltaTime;
            yield return null;
        }

        if (failed || !string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
            Invoke("on_btn_close", 0f);
            www.Dispose();
            yield break;
        }
        
        dicInfo = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;
        www.Dispose();

        if (dicInfo == null)
        {
            Invoke("on_btn_close", 0f);
            yield break;
        }

        // The prompt is shown only when the data has a version entry and an entry for the current
        // language; otherwise the popup closes.
        if (dicInfo.ContainsKey("version") && dicInfo.ContainsKey(LocalTextLoader.instance().m_language))
        {
            m_root.gameObject.SetActive(true);
            yield break;
        }
        on_btn_close();
    }

    //==============================================
    public void check_update(Transform _pos)
    {
        // Without an anchor, the panel is centred in its parent.
        if (_pos)
        {
            m_root.position = _pos.position;
        }
        else
        {
            m_root.localPosition = Vector3.zero;
        }
        // If a newer build is already recorded, nothing happens: no popup is added and no fetch
        // starts.
        if (Globals.instance().m_buildNum <= CurrentBundleVersion.number )
        {
            m_root.gameObject.SetActive(false);
            PopupManager.instance().on_add_popup("popupUpdateApp");
            StartCoroutine(co_start());
        }
    }

    /// <summary>
    /// Same as check_update but without the build check, so the fetch and reward handling always
    /// run.
    /// </summary>
    public void check_update_reward(Transform _pos)
    {
        if (_pos)
        {
            m_root.position = _pos.position;
        }
        else
        {
            m_root.localPosition = Vector3.zero;
        }
        m_root.gameObject.SetActive(false);
        PopupManager.instance().on_add_popup("popupUpdateApp");
        StartCoroutine(co_start());
    }
    //==============================================
    public void on_btn_close()
    {
        // Closes whichever popup PopupManager has on top.
        PopupManager.instance().on_close_one_popup(false);
    }
    //==============================================
    public void on_btn_go_market()
    {
        // Opens the app's store page and then closes the popup.
        string _url = "market://details?id=com.velrovo.hdking";

        Application.OpenURL(_url);

        PopupManager.instance().on_close_one_popup(false);
    }
}
