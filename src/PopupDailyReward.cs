/*
 * Shows a reward popup with three areas: a seven-step first-login track, a 30-slot daily
 * attendance track, and stage-achievement lists for the story, challenge and hard modes. Each time
 * it is enabled, co_enable fills the achievement lists and fetches the current time from a web
 * server. If that fails it reads a second server's HTTP Date header, and if that also fails it
 * uses the device's UTC clock. It turns that time into yyyyMMdd integers and reconciles the saved
 * progress with it before the root is shown. Progress lives in DataManager: first7 and first7Time
 * in base data, daily_* keys in m_userData.m_seure, and Achieve_* keys in m_userData.m_coupon.
 * Each claim handler checks that the claim is allowed, writes the new progress and saves, adds the
 * items, and shows popupItemInfo with a localized summary. It then redraws its list so highlights
 * and buttons follow the new state.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// One row of an achievement table: the stage whose progress is read, the progress needed to unlock
/// it, and the item id, item type and amount granted. The fields are Obscured types, so the values
/// are held encrypted in memory and are read back by casting.
/// </summary>
[Serializable]
public class _AchieveReward
{
    public ObscuredInt  stage = 0; // 도달 스테이지
    public ObscuredInt  clear = 0; // 클리어 수
    public ObscuredInt  id = 0;
    public ObscuredString  type = "";
    public ObscuredInt  count = 0;
}

/// <summary>
/// Popup controller for the reward screens. Its fields cache the server day and the claim progress
/// read in co_enable, and the claim handlers and refresh methods read and update those fields.
/// </summary>
public class PopupDailyReward : PopupBase
{
    /// <summary>
    /// Hidden while co_enable waits for the server time, so no list is visible or pressable before
    /// the day and progress are known.
    /// </summary>
    public GameObject  m_root;
    public Toggle  m_tgFirst7;
    public Toggle  m_tgDialy;
    /// <summary>
    /// Containers for the item rows. Each refresh method reads child i for data entry i, so the
    /// child order must match the loader lists.
    /// </summary>
    public Transform  m_first7DaysItems;
    public Transform  m_dailyRewradItems;
    public Transform  m_dailyCRewradItems;
    /// <summary>
    /// Pointer objects that refresh_daily_c_list and refresh_first7_list move onto the slot that
    /// can be claimed next.
    /// </summary>
    public GameObject  m_spineFinger;
    public GameObject  m_spineFinger7;
    /// <summary>
    /// Shown only when neither time request succeeded, which is also the case that makes no daily
    /// slot claimable.
    /// </summary>
    public GameObject  m_noReward;
    /// <summary>
    /// "New" badges whose visibility follows the Globals counters for each tab.
    /// </summary>
    public GameObject  m_newFirst7;
    public GameObject  m_newDialy;
    public GameObject  m_newAchievement;
    /// <summary>
    /// Story-mode rewards, one every 5 stages up to 50. update_achieve_reward uses the array index
    /// as the row index and the stage as part of the save keys, so rows must keep this order and
    /// stages must stay unique within one table.
    /// </summary>
    public static _AchieveReward[] s_achieveStory = new _AchieveReward[] { new _AchieveReward { stage = 5, clear = 2, id = 1, type = "Money", count = 1000 }
                                            , new _AchieveReward { stage = 10, clear = 2,id = 14, type = "Food", count = 1}
                                            ,new _AchieveReward { stage = 15, clear = 2, id = 1, type = "Money", count = 2500 }
                                               ,new _AchieveReward { stage = 20, clear = 2, id = 1, type = "Money", count = 3500 }
                                            ,new _AchieveReward { stage = 25, clear = 2, id = 14, type = "Food", count = 3}
                                            ,new _AchieveReward { stage = 30, clear = 2, id = 1, type = "Money", count = 4000 }
                                            ,new _AchieveReward { stage = 35, clear = 2, id = 15,  type = "Food", count = 1}
                                            ,new _AchieveReward { stage = 40, clear = 2, id = 1, type = "Money", count = 7000 }
                                            ,new _AchieveReward { stage = 45, clear = 2, id = 15,  type = "Food", count = 3}
                                            ,new _AchieveReward { stage = 50, clear = 2, id = 1, type = "Money", count = 10000 }
                                        };
    /// <summary>
    /// Challenge-mode rewards, laid out like s_achieveStory. Its save keys use "challenge" in place
    /// of "story", so equal stage numbers in different tables do not collide.
    /// </summary>
    public static _AchieveReward[] s_achieveChallenge = new _AchieveReward[] { new _AchieveReward { stage = 5, clear = 2, id = 1, type = "Money", count = 2000 }
                                            , new _AchieveReward { stage = 10, clear = 2, id = 4, type = "InGame", count = 1}
                                            ,new _AchieveReward { stage = 15, clear = 2, id = 1, type = "Money", count = 4000 }
                                               ,new _AchieveReward { stage = 20, clear = 2, id = 1, type = "Money", count = 5000 }
                                            ,new _AchieveReward { stage = 25, clear = 2, id = 1, type = "InGame", count = 1}
                                           ,new _AchieveReward { stage = 30, clear = 2, id = 1, type = "Money", count = 5000 }
                                            ,new _AchieveReward { stage = 35, clear = 2, id = 3, type = "InGame", count = 1}
                                            ,new _AchieveReward { stage = 40, clear = 2, id = 1, type = "Money", count = 9000 }
                                            ,new _AchieveReward { stage = 45, clear = 2, id = 5, type = "InGame", count = 1}
                                            ,new _AchieveReward { stage = 50, clear = 2, id = 1, type = "Money", count = 13000 }
                                        };
    /// <summary>
    /// Hard-mode rewards. Same layout and key rules as the other two tables, with larger amounts.
    /// </summary>
    public static _AchieveReward[] s_achieveHard = new _AchieveReward[] { new _AchieveReward { stage = 5, clear = 2, id = 1, type = "Money", count = 2000 }
                                            , new _AchieveReward { stage = 10, clear = 2, id = 4, type = "InGame", count = 3}
                                            ,new _AchieveReward { stage = 15, clear = 2, id = 1, type = "Money", count = 4000 }
                                               ,new _AchieveReward { stage = 20, clear = 2, id = 1, type = "Money", count = 5000 }
                                            ,new _AchieveReward { stage = 25, clear = 2, id = 1, type = "InGame", count = 3}
                                           ,new _AchieveReward { stage = 30, clear = 2, id = 1, type = "Money", count = 6000 }
                                            ,new _AchieveReward { stage = 35, clear = 2, id = 3, type = "InGame", count = 3}
                                            ,new _AchieveReward { stage = 40, clear = 2, id = 1, type = "Money", count = 10000 }
                                            ,new _AchieveReward { stage = 45, clear = 2, id = 5, type = "InGame", count = 3}
                                            ,new _AchieveReward { stage = 50, clear = 2, id = 1, type = "Money", count = 15000 }
                                        };
    /// <summary>
    /// Scroll views rebuilt by update_achieve_reward, one for each table above.
    /// </summary>
    public DynamicScrollView  m_rewardAchieveStory;
    public DynamicScrollView  m_rewardAchieveChallenge;
    public DynamicScrollView  m_rewardAchieveHard;
    /// <summary>
    /// Number of first-seven rewards already claimed, from 0 to 7. It is also the index of the next
    /// slot that can be claimed.
    /// </summary>
    private ObscuredInt  m_first7DaysRewardCount;
    /// <summary>
    /// Day of the last first-seven claim as a yyyyMMdd integer. Such integers order the same way as
    /// the days they stand for, so &lt; and == comparisons work across month and year boundaries.
    /// </summary>
    private ObscuredInt  m_first7DaysTimeS;
    /// <summary>
    /// Server time parsed in co_enable, including the time of day. m_curTimeS is its yyyyMMdd form.
    /// </summary>
    private DateTime  m_curTime;
    private ObscuredInt  m_curTimeS;
    /// <summary>
    /// Days elapsed since the daily cycle's start day (m_dailyTime). Slots 0 through this value can
    /// be claimed, and -1 means no slot can be claimed.
    /// </summary>
    private ObscuredInt  m_dailyRewardCount;
    private DateTime  m_dailyTime;
    /// <summary>
    /// Count of consecutive-day rewards claimed. m_dailyCTimeNextS is the day the next one unlocks,
    /// computed as base day m_dailyCTime plus 1 plus this count.
    /// </summary>
    private ObscuredInt  m_dailyCRewardCount;    
    private ObscuredInt  m_dailyCTimeNextS;    
    private DateTime  m_dailyCTime;
    /// <summary>
    /// Becomes 1 after the first enable, so the default tab is chosen only once for each instance.
    /// </summary>
    private int m_first = 0; 
    /// <summary>
    /// Tab index last passed to update_ui. It is passed again on every enable so the shown tab is
    /// marked as opened.
    /// </summary>
    private int m_type = 0;
    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Runs co_enable on every enable, so the time and all saved progress are re-read each time the
    /// popup is shown.
    /// </summary>
    void OnEnable()
    {
        StartCoroutine(co_enable());
    }

    /// <summary>
    /// Loads the server day, reconciles saved progress with it, then builds the lists. Every claim
    /// handler depends on the fields set here, so buttons become usable only after this coroutine
    /// has re-enabled m_root.
    /// </summary>
    IEnumerator co_enable()
    {
        update_achieve_reward("story", s_achieveStory, m_rewardAchieveStory);
        update_achieve_reward("challenge", s_achieveChallenge, m_rewardAchieveChallenge);
        update_achieve_reward("hard", s_achieveHard, m_rewardAchieveHard);
        // Hide the content until the time is known. The achievement lists above do not depend on
        // the time and are filled first.
        m_root.SetActive(false);

        // 현재 시간 가져오기                    
        string url = "http://time.example/gettime.php";
        // Time request with the legacy WWW API, polled once per frame below.
        WWW www = new WWW(url);

        // Five-second timeout counted down with Time.deltaTime. Because deltaTime follows
        // Time.timeScale, the wait is measured in scaled game time.
        float timer = 5f;
        bool failed = false;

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

        string serverTime = string.Empty;
        // On a timeout or an error from the time server, a second request is made, and only its
        // HTTP Date response header is used.
        if (failed || !string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
            www.Dispose();
            int rand = UnityEngine.Random.Range(0, 1);
            if (rand == 0)
            {
                url = "http://download.example/download/Ver_a.txt";
            }
            else
            {
                url = "http://download.example/download/Ver_a.txt";
            }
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

            if (failed || !string.IsNullOrEmpty(www.error))
            {
                failed = true;
                Debug.Log(www.error);
                // Both requests failed: the device's UTC clock is used for display only, and
                // failed stays true, so the daily logic below is skipped.
                serverTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                // An HTTP Date header ends in "GMT". The string is cut right after those three
                // letters so any trailing text is dropped before DateTime.TryParse.
                serverTime = www.responseHeaders["Date"];
                int gmt = serverTime.IndexOf("GMT");
                if (gmt >= 0)
                {
                    serverTime = serverTime.Substring(0, gmt + 3);
                }
            }
        }
        else
        {
            // The time server's body text is taken as the time string as it stands.
            serverTime = www.text;
        }

        www.Dispose();

        // An unparseable time string falls back to the device's UTC time. TryParse uses the
        // current culture's formats.
        if (!DateTime.TryParse(serverTime, out m_curTime))
            m_curTime = DateTime.UtcNow;
        // Day key as an integer: year Y, month M, day D gives Y*10000 + M*100 + D. The same
        // conversion is used for every day comparison in this class.
        m_curTimeS = int.Parse(m_curTime.ToString("yyyyMMdd"));

        DateTime nextTime = m_curTime.AddDays(1);
        // Tomorrow's day key. It is used below to accept a consecutive-reward streak whose next
        // claim is already pushed to tomorrow.
        ObscuredInt nextTimeS = int.Parse(nextTime.ToString("yyyyMMdd"));

        // First-seven progress comes from base data and is written back only by
        // on_btn_get_first7_reward.
        m_first7DaysRewardCount = DataManager.instance().m_baseData.first7;
        m_first7DaysTimeS = DataManager.instance().m_baseData.first7Time;
        // A stored day of 0 means no first-seven claim has ever been made. Treating the last claim
        // as yesterday makes first7Time < today, so refresh_first7_list offers slot 0. This value
        // is not saved.
        if ((int)m_first7DaysTimeS == 0)
        {
            DateTime prevTime = m_curTime.AddDays(-1);
            m_first7DaysTimeS = int.Parse(prevTime.ToString("yyyyMMdd"));
        }

        m_noReward.SetActive(failed);
        // resetDaily starts true and stays true only when all 30 daily slots are already claimed.
        bool resetDaily = true;
        string dailyTime = string.Empty;
        // Daily progress is touched only with a server-confirmed day, so a wrong device clock
        // cannot advance or reset it.
        if (failed == false)
        {
            // 콤보 리셋
            for (int i = 0; i < 30; ++i)
            {
                // A missing daily_reward_i key counts as "0" (unclaimed). Any other value marks
                // the slot as claimed.
                ObscuredString isGet = "0";
                if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_reward_" + i))
                {
                    isGet = (string)DataManager.instance().m_userData.m_seure["daily_reward_" + i];
                }

                if (isGet == "0")
                {
                    resetDaily = false;
                    break;
                }
            }

            // 데일리 시간
            if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_time"))
            {
                dailyTime = (string)DataManager.instance().m_userData.m_seure["daily_time"];
            }

            // With no saved cycle start, the base-data dailyTime is used if it is nonzero,
            // otherwise today. The result is saved so later sessions count from the same day.
            if (dailyTime == string.Empty)
            {
                if ((int)DataManager.instance().m_baseData.dailyTime==0)
                {
                    dailyTime = m_curTime.ToString("yyyyMMdd");
                }
                else
                {
                    dailyTime = DataManager.instance().m_baseData.dailyTime.ToString();
                }
                DataManager.instance().m_userData.m_seure["daily_time"] = dailyTime;
                DataManager.instance().save_etc_data3(true);
            }

            // Parses the yyyyMMdd string by position: 4 digits of year, 2 of month, then the rest
            // as day. The string must be the 8-digit form written elsewhere in this class.
            m_dailyTime = new DateTime(int.Parse(dailyTime.Substring(0, 4)), int.Parse(dailyTime.Substring(4, 2)), int.Parse(dailyTime.Substring(6)));
            // Server time (with time of day) minus the start day at midnight. The cast truncates
            // TotalDays: 2 days and 15 hours gives 2, so slots 0 to 2 can be claimed. A start day
            // in the future gives a negative span, which becomes -1, so no slot can be claimed.
            TimeSpan span = m_curTime - m_dailyTime;
            if (span < TimeSpan.Zero)
            {
                m_dailyRewardCount = -1;
            }
            else
            {
                m_dailyRewardCount = (ObscuredInt)span.TotalDays;
            }

            // If every slot was already claimed, a new cycle starts tomorrow. All 30 slots are
            // cleared, and -1 keeps the list locked for the rest of today.
            if (resetDaily)
            {
                m_dailyTime = m_curTime.AddDays(1);
                m_dailyRewardCount = -1;
                for (int i = 0; i < 30; ++i)
                {
                    DataManager.instance().m_userData.m_seure["daily_reward_" + i] = "0";
                }
                DataManager.instance().m_userData.m_seure["daily_time"] = m_dailyTime.ToString("yyyyMMdd");
                DataManager.instance().save_etc_data3(true);
            }

            // Consecutive-reward count, taken as 0 when its key is missing.
            dailyTime = "0";
            if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_c"))
            {
                dailyTime = (string)DataManager.instance().m_userData.m_seure["daily_c"];
            }
            m_dailyCRewardCount = int.Parse(dailyTime);

            dailyTime = "0";
            if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_c_time"))
            {
                dailyTime = (string)DataManager.instance().m_userData.m_seure["daily_c_time"];
            }


            // daily_c_time is the streak's base day. An unset value becomes yesterday, so the next
            // claim day, base + 1 + 0, is today. Both keys are saved.
            var iCtime = (ObscuredInt)int.Parse(dailyTime);
            if ((int)iCtime == 0)
            {
                iCtime = int.Parse(m_curTime.AddDays(-1).ToString("yyyyMMdd"));
                DataManager.instance().m_userData.m_seure["daily_c_time"] = iCtime.ToString();
                DataManager.instance().m_userData.m_seure["daily_c"] = m_dailyCRewardCount.ToString();
                DataManager.instance().save_etc_data3(true);
            }
            dailyTime = iCtime.ToString();

            m_dailyCTime = new DateTime(int.Parse(dailyTime.Substring(0, 4)), int.Parse(dailyTime.Substring(4, 2)), int.Parse(dailyTime.Substring(6)));
            // Next claim day = base + 1 + count. With base day B and count 3 it is B + 4.
            nextTime = m_dailyCTime.AddDays(1 + m_dailyCRewardCount);
            m_dailyCTimeNextS = int.Parse(nextTime.ToString("yyyyMMdd"));
            // The streak stays valid only if the next claim day is today or tomorrow. Tomorrow is
            // accepted because claiming today already moved it forward by one. Otherwise the count
            // resets to 0 with base yesterday, so the next claim day becomes today again.
            if ((int)m_dailyCTimeNextS != (int)m_curTimeS && (int)m_dailyCTimeNextS != (int)nextTimeS)
            {
                m_dailyCRewardCount = 0;
                
                m_dailyCTime = m_curTime.AddDays(-1);
                iCtime = int.Parse(m_dailyCTime.ToString("yyyyMMdd"));

                DataManager.instance().m_userData.m_seure["daily_c_time"] = iCtime.ToString();
                DataManager.instance().m_userData.m_seure["daily_c"] = m_dailyCRewardCount.ToString();
                DataManager.instance().save_etc_data3(true);

                nextTime = m_dailyCTime.AddDays(1);
                m_dailyCTimeNextS = int.Parse(nextTime.ToString("yyyyMMdd"));
            }
        }
        else
        {
            // 실패
            m_dailyRewardCount = -1;
            m_dailyCRewardCount = 0;
        }

        // Show the content and build both lists from the fields set above. update_ui then re-marks
        // the last tab as opened.
        m_root.SetActive(true);
        refresh_first7_list();
        refresh_daily_list();
        update_ui(m_type);

        // On the first enable only, the first-seven tab is selected while fewer than 7 rewards are
        // claimed, otherwise the daily tab.
        if (m_first == 0)
        {
            m_first = 1;
            if ((int)m_first7DaysRewardCount < 7)
            {
                m_tgFirst7.isOn = true;
            }
            else
            {
                m_tgDialy.isOn = true;
            }
        }
        // Badges are refreshed last, after update_ui may have changed the Globals counters.
        m_newFirst7.SetActive(Globals.instance().newCountFirst7 > 0);
        m_newDialy.SetActive(Globals.instance().newCountDaily > 0);
        m_newAchievement.SetActive(Globals.instance().newCountAchievement > 0);
    }

    /// <summary>
    /// Records the tab and tells Globals it was opened: 1 is first-seven, 2 is daily, and any other
    /// value is achievements. Each branch then refreshes only that tab's badge from the updated
    /// counter.
    /// </summary>
    public void update_ui(int index)
    {
        m_type = index;
        if (index == 1)
        {
            Globals.instance().on_open_first7();
            m_newFirst7.SetActive(Globals.instance().newCountFirst7 > 0);
        }
        else if (index == 2)
        {
            Globals.instance().on_open_daily();
            m_newDialy.SetActive(Globals.instance().newCountDaily > 0);
        }
        else
        {
            Globals.instance().on_open_achievement();
            m_newAchievement.SetActive(Globals.instance().newCountAchievement > 0);
        }
    }

    /// <summary>
    /// Claims a first-seven slot. _index must equal the number already claimed, so slots can only
    /// be taken in order.
    /// </summary>
    public void on_btn_get_first7_reward(ObscuredInt _index)
    {
        if ((int)m_first7DaysRewardCount != (int)_index)
        {
            return;
        }

        // The count is raised before the day check. Progress is saved, and the reward granted,
        // only when the last claim day is earlier than today, which allows one claim per server
        // day.
        m_first7DaysRewardCount++;
        if ((int)m_first7DaysTimeS < (int)m_curTimeS)
        {
            DataManager.instance().m_baseData.first7Time = m_curTimeS;
            DataManager.instance().m_baseData.first7 = m_first7DaysRewardCount;
            DataManager.instance().save_user_data1(true);

            m_first7DaysTimeS = m_curTimeS;
        }
        else
        {
            return;
        }

        // The Gacha7 entry for the slot just claimed. The count has already been raised, so a
        // count that goes from 0 to 1 reads index 0.
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Gacha7"][(int)m_first7DaysRewardCount - 1];
        List<ItemUserData> rewards = itemInfo.get_reward();
        // Items are added to user data first, then saved with save_etc, after the progress itself
        // was saved above.
        DataManager.instance().m_userData.add_item(rewards);

        DataManager.instance().save_etc();

        // Builds the popup text: each reward formatted with ui_reward_desc and joined with ",\n",
        // with no separator after the last one. Two rewards give "A,\nB", which is then wrapped in
        // ui_first7day_received.
        string strTitle = string.Format(LocalTextLoader.instance().get_string("ui_first7day_name"), itemInfo.id);
        string strDesc = string.Empty;
        for (int i = 0; i < rewards.Count; ++i)
        {
            int count = rewards[i].cnt;
            string name = LocalTextLoader.instance().get_item_name(rewards[i].id.ToString(), rewards[i].type);
            if (i == rewards.Count - 1)
            {
                strDesc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, count);
            }
            else
            {
                strDesc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, count) + ",\n";
            }
        }
        strDesc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), strDesc);
        // on_add_popup is expected to make the new popup curPopup, which is then filled with the
        // title, text and item picture.
        PopupManager.instance().on_add_popup("popupItemInfo");
        PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(strTitle, strDesc, itemInfo.strPicFile, null, false);

        // Redraw so the claimed slot shows its check and the pointer leaves it.
        refresh_first7_list();
    }

    /// <summary>
    /// Claims daily slot _index. Any slot up to m_dailyRewardCount passes, in any order. The
    /// handler does not test the slot's saved flag itself, because refresh_daily_list binds buttons
    /// only to unclaimed slots.
    /// </summary>
    public void on_btn_get_daily_reward(ObscuredInt _index)
    {
        if ((int)m_dailyRewardCount < (int)_index)
        {
            return;
        }

        // Stores index + 1, so even slot 0 saves a non-"0" value ("1") and counts as claimed.
        DataManager.instance().m_userData.m_seure["daily_reward_" + _index] = ((int)_index + 1).ToString();
        DataManager.instance().save_etc_data3(true);

        // Checks whether this claim completed all 30 slots. A missing key counts as unclaimed.
        bool allClear = true;
        for (int i = 0; i < 30; ++i)
        {
            ObscuredString isGet = "0";
            if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_reward_" + i))
            {
                isGet = (string)DataManager.instance().m_userData.m_seure["daily_reward_" + i];
            }

            if (isGet == "0")
            {
                allClear = false;
                break;
            }
        }

        // On completion the cycle restarts tomorrow with every slot cleared. The reward for this
        // slot is still granted below.
        if (allClear)
        {
            m_dailyTime = m_curTime.AddDays(1);
            m_dailyRewardCount = -1;
            for (int i = 0; i < 30; ++i)
            {
                DataManager.instance().m_userData.m_seure["daily_reward_" + i] = "0";
            }
            DataManager.instance().m_userData.m_seure["daily_time"] = m_dailyTime.ToString("yyyyMMdd");
            DataManager.instance().save_etc_data3(true);
        }

        // Daily rewards are indexed directly by slot, unlike first-seven, which uses count - 1.
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["GachaDaily"][(int)_index];

        List<ItemUserData> rewards = itemInfo.get_reward();
        DataManager.instance().m_userData.add_item(rewards);

        DataManager.instance().save_etc();

        string strTitle = string.Format(LocalTextLoader.instance().get_string("ui_first7day_name"), itemInfo.id);
        string strDesc = string.Empty;
        for (int i = 0; i < rewards.Count; ++i)
        {
            int count = rewards[i].cnt;
            string name = LocalTextLoader.instance().get_item_name(rewards[i].id.ToString(), rewards[i].type);
            if (i == rewards.Count - 1)
            {
                strDesc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, count);
            }
            else
            {
                strDesc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, count) + ",\n";
            }
        }
        strDesc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), strDesc);
        PopupManager.instance().on_add_popup("popupItemInfo");
        PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(strTitle, strDesc, itemInfo.strPicFile, null, false);

        // Redraw so the slot shows its check, or so the whole list locks after a cycle reset.
        refresh_daily_list();
    }

    /// <summary>
    /// Claims the next consecutive-day reward. _index must equal the current count, so rewards are
    /// taken in order.
    /// </summary>
    public void on_btn_get_daily_c_reward(ObscuredInt _index)
    {
        if ((int)m_dailyCRewardCount != (int)_index)
        {
            return;
        }

        m_dailyCRewardCount += 1;

        // Progress is saved and the reward granted only when the next claim day is today. The next
        // day then becomes base + 1 + new count, which is tomorrow, the case co_enable accepts as
        // an unbroken streak.
        if (m_dailyCTimeNextS == m_curTimeS)
        {
             DataManager.instance().m_userData.m_seure["daily_c"] = m_dailyCRewardCount.ToString();
             DataManager.instance().save_etc_data3(true);

            DateTime nextTime = m_dailyCTime.AddDays(1 + m_dailyCRewardCount);
            m_dailyCTimeNextS = int.Parse(nextTime.ToString("yyyyMMdd"));
        }
        else
        {
            return;
        }

        // Entry for the slot just claimed: count - 1 after the increment above.
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["GachaDaily"][(int)m_dailyCRewardCount - 1];
        List<ItemUserData> rewards = itemInfo.get_reward();
        DataManager.instance().m_userData.add_item(rewards);

        DataManager.instance().save_etc();

        string strTitle = string.Format(LocalTextLoader.instance().get_string("ui_first7day_name"), itemInfo.id);
        string strDesc = string.Empty;
        for (int i = 0; i < rewards.Count; ++i)
        {
            int count = rewards[i].cnt;
            string name = LocalTextLoader.instance().get_item_name(rewards[i].id.ToString(), rewards[i].type);
            if (i == rewards.Count - 1)
            {
                strDesc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, count);
            }
            else
            {
                strDesc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, count) + ",\n";
            }
        }
        strDesc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), strDesc);
        PopupManager.instance().on_add_popup("popupItemInfo");
        PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(strTitle, strDesc, itemInfo.strPicFile, null, false);

        refresh_daily_list();
    }

    /// <summary>
    /// Claims a story achievement reward from its scroll row. caller must carry the ScrollViewItem
    /// whose m_index update_achieve_reward set to the table row.
    /// </summary>
    public void on_btn_get_reward_story(Component caller)
    {
        ScrollViewItem item = caller.GetComponent<ScrollViewItem>();
        if (null == item)
        {
            return;
        }
        var rewardInfo = PopupDailyReward.s_achieveStory[item.m_index];
        string str = string.Empty;
        // Claim marker key, for example "Achieve_story_reward10" for the stage-10 row. It matches
        // the "_reward" key that update_achieve_reward reads.
        string key = "Achieve_story_reward" + rewardInfo.stage;
        if (DataManager.instance().m_userData.m_coupon.ContainsKey(key))
        {
            str = (string)DataManager.instance().m_userData.m_coupon[key];
        }

        // An empty or missing marker means the reward is unclaimed. The clear value is stored as
        // the marker, and the handler itself does not compare progress with clear, relying on the
        // button being shown only once progress is met.
        if(str == string.Empty)
        {
            DataManager.instance().m_userData.m_coupon[key] = rewardInfo.clear.ToString();
            DataManager.instance().save_etc_data4(true);

            // Grants the row's item type, id and amount directly, with 0 as the last ItemUserData
            // argument.
            DataManager.instance().m_userData.add_item(new ItemUserData(rewardInfo.id, rewardInfo.type, rewardInfo.count, 0));
            DataManager.instance().save_etc();

            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(rewardInfo.id, rewardInfo.type);
            var title = LocalTextLoader.instance().get_string("ui_reward");
            var itemName = LocalTextLoader.instance().get_item_name(rewardInfo.id.ToString(), rewardInfo.type);
            // infinity_reward is formatted with the stage, the item name and the amount, in that
            // order.
            var desc = string.Format(LocalTextLoader.instance().get_string("infinity_reward"), rewardInfo.stage, itemName, rewardInfo.count);


            PopupManager.instance().on_add_popup("popupItemInfo");
            PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, desc, itemInfo.strPicFile, null, false);

            // Rebuild the list so this row shows its check and its button is disabled.
            update_achieve_reward("story", s_achieveStory, m_rewardAchieveStory);
        }
    }

    /// <summary>
    /// Challenge-table version of on_btn_get_reward_story. It uses the "Achieve_challenge_reward" +
    /// stage marker key and rebuilds only the challenge list.
    /// </summary>
    public void on_btn_get_reward_challenge(Component caller)
    {
        ScrollViewItem item = caller.GetComponent<ScrollViewItem>();
        if (null == item)
        {
            return;
        }
        var rewardInfo = PopupDailyReward.s_achieveChallenge[item.m_index];
        string str = string.Empty;
        // Must match the "Achieve_" + mode + "_reward" + stage key that update_achieve_reward
        // builds with mode "challenge".
        string key = "Achieve_challenge_reward" + rewardInfo.stage;
        if (DataManager.instance().m_userData.m_coupon.ContainsKey(key))
        {
            str = (string)DataManager.instance().m_userData.m_coupon[key];
        }

        if (str == string.Empty)
        {
            DataManager.instance().m_userData.m_coupon[key] = rewardInfo.clear.ToString();
            DataManager.instance().save_etc_data4(true);

            DataManager.instance().m_userData.add_item(new ItemUserData(rewardInfo.id, rewardInfo.type, rewardInfo.count, 0));
            DataManager.instance().save_etc();

            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(rewardInfo.id, rewardInfo.type);
            var title = LocalTextLoader.instance().get_string("ui_reward");
            var itemName = LocalTextLoader.instance().get_item_name(rewardInfo.id.ToString(), rewardInfo.type);
            var desc = string.Format(LocalTextLoader.instance().get_string("infinity_reward"), rewardInfo.stage, itemName, rewardInfo.count);

            PopupManager.instance().on_add_popup("popupItemInfo");
            PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, desc, itemInfo.strPicFile, null, false);

            update_achieve_reward("challenge", s_achieveChallenge, m_rewardAchieveChallenge);
        }
    }

    /// <summary>
    /// Hard-table version of on_btn_get_reward_story, using "Achieve_hard_reward" + stage as the
    /// marker key.
    /// </summary>
    public void on_btn_get_reward_hard(Component caller)
    {
        ScrollViewItem item = caller.GetComponent<ScrollViewItem>();
        if (null == item)
        {
            return;
        }
        var rewardInfo = PopupDailyReward.s_achieveHard[item.m_index];
        string str = string.Empty;
        string key = "Achieve_hard_reward" + rewardInfo.stage;
        if (DataManager.instance().m_userData.m_coupon.ContainsKey(key))
        {
            str = (string)DataManager.instance().m_userData.m_coupon[key];
        }

        if (str == string.Empty)
        {
            DataManager.instance().m_userData.m_coupon[key] = rewardInfo.clear.ToString();
            DataManager.instance().save_etc_data4(true);

            DataManager.instance().m_userData.add_item(new ItemUserData(rewardInfo.id, rewardInfo.type, rewardInfo.count, 0));
            DataManager.instance().save_etc();

            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(rewardInfo.id, rewardInfo.type);
            var title = LocalTextLoader.instance().get_string("ui_reward");
            var itemName = LocalTextLoader.instance().get_item_name(rewardInfo.id.ToString(), rewardInfo.type);
            var desc = string.Format(LocalTextLoader.instance().get_string("infinity_reward"), rewardInfo.stage, itemName, rewardInfo.count);

            PopupManager.instance().on_add_popup("popupItemInfo");
            PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, desc, itemInfo.strPicFile, null, false);
            update_achieve_reward("hard", s_achieveHard, m_rewardAchieveHard);
        }
    }

    /// <summary>
    /// Redraws the first-seven rows. Child i shows Gacha7 entry i, and entries with id 0 are
    /// skipped. Every row's button is first cleared and disabled, then at most one is re-bound, so
    /// old listeners never pile up across refreshes.
    /// </summary>
    void refresh_first7_list()
    {
        // The pointer is hidden first and shown again only if a claim is available.
        m_spineFinger7.SetActive(false);
        Transform trans = m_first7DaysItems;
        for (int i = 0; i < ItemInfoLoader.instance().m_items["Gacha7"].Count; ++i)
        {
            _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Gacha7"][i];
            if (itemInfo.id == 0)
            {
                continue;
            }

            Menu7DaysItem item = trans.GetChild(i).GetComponent<Menu7DaysItem>();
            if (null == item)
            {
                continue;
            }

            // The icon is looked up in the /03_Item/ folder first and in /Picture/ if not found.
            item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
            if (null == item.m_icon.texture)
            {
                item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/Picture/");
            }

            item.m_title.text = string.Format(LocalTextLoader.instance().get_string("ui_first7day_name"), itemInfo.id);
            int count = 1;
            var rewards = itemInfo.get_reward();
            // The description shows the first reward's amount, or 1 when the entry has no rewards.
            if (rewards.Count > 0) count = rewards[0].cnt;
            item.m_desc.text = string.Format(LocalTextLoader.instance().get_string("Gacha7" + itemInfo.id + ".desc"), count);

            Button btn = item.m_icon.transform.parent.GetComponent<Button>();
            if (btn)
            {
                btn.onClick.RemoveAllListeners();
                btn.interactable = false;
            }
            item.m_select.SetActive(false);

            // Already claimed today: the slot just claimed (count - 1) is highlighted and its
            // button is bound to that index.
            if ((int)m_first7DaysTimeS == (int)m_curTimeS)
            {
                if ((int)m_first7DaysRewardCount - 1 == i)
                {
                    item.m_select.SetActive(true);

                    if (btn)
                    {
                        btn.interactable = true;
                        int index = i;
                        btn.onClick.AddListener(delegate
                        {
                            on_btn_get_first7_reward(index);
                        });
                    }
                }
            }
            else if ((int)m_first7DaysTimeS < (int)m_curTimeS)
            {
                if ((int)m_first7DaysRewardCount == i)
                {
                    item.m_select.SetActive(true);

                    if (btn)
                    {
                        btn.interactable = true;
                        int index = i;
                        btn.onClick.AddListener(delegate
                        {
                            on_btn_get_first7_reward(index);
                        });
                    }
                }
            }

            // Cover and check: slots below count are covered and checked, while the current and
            // later slots stay uncovered. The pointer goes onto slot count only when a claim is
            // open today and the item container is active.
            if ((int)m_first7DaysRewardCount == i)
            {
                if ((int)m_first7DaysTimeS < (int)m_curTimeS)
                {
                    item.m_cover.SetActive(false);
                    item.m_check.SetActive(false);
                    if (m_first7DaysItems.gameObject.activeSelf)
                    {
                        m_spineFinger7.transform.position = item.m_icon.transform.position;
                        m_spineFinger7.SetActive(true);
                    }
                }
                else
                {
                    item.m_cover.SetActive(false);
                    item.m_check.SetActive(false);

                }
            }
            else if (i < (int)m_first7DaysRewardCount)
            {
                item.m_cover.SetActive(true);
                item.m_check.SetActive(true);
            }
            else
            {
                item.m_cover.SetActive(false);
                item.m_check.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Redraws the 30 daily rows from m_dailyRewardCount and each slot's saved flag. Every icon
    /// starts half-transparent and every button starts disabled with no listeners.
    /// </summary>
    void refresh_daily_list()
    {
        m_spineFinger.SetActive(false);
        Transform trans = m_dailyRewradItems;
        for (int i = 0; i < ItemInfoLoader.instance().m_items["GachaDaily"].Count; ++i)
        {
            _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["GachaDaily"][i];
            if (itemInfo.id == 0)
            {
                continue;
            }

            MenuDailyReward item = trans.GetChild(i).GetComponent<MenuDailyReward>();
            if (null == item)
            {
                continue;
            }

            item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
            if (null == item.m_icon.texture)
            {
                item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/Picture/");
            }
            var rewards = itemInfo.get_reward();
            item.m_title.text = string.Format(LocalTextLoader.instance().get_string("ui_daily_reward_name"), itemInfo.id);
            // Shows the first reward's amount, so each GachaDaily entry used here needs at least
            // one reward.
            item.m_count.text = "x" + rewards[0].cnt;

            Button btn = item.m_icon.transform.parent.GetComponent<Button>();
            if (btn)
            {
                btn.onClick.RemoveAllListeners();
                btn.interactable = false;
            }
            item.m_select.SetActive(false);
            item.m_get.SetActive(false);
            item.m_icon.color = new Color(1, 1, 1, 0.5f);

            // Slots up to the elapsed-day count are open. With -1 no slot enters this branch, so
            // the whole list shows no checks and no buttons.
            if (i <= (int)m_dailyRewardCount)
            {
                ObscuredString isGet = "0";
                if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_reward_" + i))
                {
                    isGet = (string)DataManager.instance().m_userData.m_seure["daily_reward_" + i];
                }

                // An open, unclaimed slot is highlighted at full opacity with its button bound. A
                // claimed slot keeps the half-transparent icon and gets a check.
                if (isGet == "0")
                {
                    item.m_select.SetActive(true);
                    item.m_get.SetActive(true);

                    if (btn)
                    {
                        btn.interactable = true;
                        int index = i;
                        btn.onClick.AddListener(delegate
                        {
                            on_btn_get_daily_reward(index);
                        });
                    }

                    item.m_check.SetActive(false);
                    item.m_icon.color = Color.white;
                }
                else
                {
                    item.m_check.SetActive(true);
                }
            }
            else
            {
                // Future slots are drawn at full opacity, without a check or a button.
                item.m_check.SetActive(false);
                item.m_icon.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Draws the consecutive-reward rows from m_dailyCRewardCount and m_dailyCTimeNextS, using the
    /// same GachaDaily entries as the daily list and the same icon and button reset.
    /// </summary>
    void refresh_daily_c_list()
    {
        m_spineFinger.SetActive(false);
        Transform trans = m_dailyCRewradItems;
        for (int i = 0; i < ItemInfoLoader.instance().m_items["GachaDaily"].Count; ++i)
        {
            var itemInfo = ItemInfoLoader.instance().m_items["GachaDaily"][i];
            if (itemInfo.id == 0)
            {
                continue;
            }

            MenuDailyReward item = trans.GetChild(i).GetComponent<MenuDailyReward>();
            if (null == item)
            {
                continue;
            }

            item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
            if (null == item.m_icon.texture)
            {
                item.m_icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/Picture/");
            }

            var rewards = itemInfo.get_reward();
            item.m_title.text = string.Format(LocalTextLoader.instance().get_string("ui_daily_reward_name"), itemInfo.id);
            item.m_count.text = "x" + rewards[0].cnt;

            Button btn = item.m_icon.transform.parent.GetComponent<Button>();
            if (btn)
            {
                btn.onClick.RemoveAllListeners();
                btn.interactable = false;
            }
            item.m_select.SetActive(false);
            item.m_get.SetActive(false);

            // When the next claim day is today, row count is highlighted. When it is later, the
            // row just claimed (count - 1) is highlighted instead.
            if (m_dailyCTimeNextS == m_curTimeS)
            {
                if (m_dailyCRewardCount == i)
                {
                    item.m_select.SetActive(true);
                    item.m_get.SetActive(true);
                    if (btn)
                    {
                        btn.interactable = true;
                        int index = i;
                        btn.onClick.AddListener(delegate
                        {
                            on_btn_get_daily_reward(index);
                        });
                    }
                }
            }
            else if (m_dailyCTimeNextS > m_curTimeS)
            {
                if (m_dailyCRewardCount - 1 == i)
                {
                    item.m_select.SetActive(true);
                    item.m_get.SetActive(true);
                    if (btn)
                    {
                        btn.interactable = true;
                        int index = i;
                        btn.onClick.AddListener(delegate
                        {
                            on_btn_get_daily_reward(index);
                        });
                    }
                }
            }

            // Rows start half-transparent. Row count is drawn at full opacity and receives the
            // pointer when it can be claimed today, rows below count get a check, and rows above
            // are drawn at full opacity.
            item.m_icon.color = new Color(1, 1, 1, 0.5f);
            if (m_dailyCRewardCount == i)
            {
                if (m_dailyCTimeNextS == m_curTimeS)
                {
                    item.m_icon.color = Color.white;
                    item.m_check.SetActive(false);
                    if (m_dailyCRewradItems.gameObject.activeSelf)
                    {
                        m_spineFinger.transform.position = item.m_icon.transform.position;
                        m_spineFinger.SetActive(true);
                    }
                }
                else
                {
                    item.m_check.SetActive(false);
                    item.m_icon.color = Color.white;

                }
            }
            else if (i < m_dailyCRewardCount)
            {
                item.m_check.SetActive(true);
            }
            else
            {
                item.m_check.SetActive(false);
                item.m_icon.color = Color.white;
            }
        }
    }
    /// <summary>
    /// Rebuilds one achievement scroll list. It sets the item count, lets DynamicScrollView create
    /// its rows, and then fills the content children in order, giving child i row i of rewards. The
    /// child count must not exceed rewards.Length, and each row must contain the named child paths
    /// used by Find.
    /// </summary>
    public void update_achieve_reward(string mode, _AchieveReward[] rewards, DynamicScrollView rewardView)
    {
        // 스크롤뷰 설정
        rewardView.m_noOfItems = rewards.Length;
        rewardView.initialize_list(true);

        Transform contentTrans = rewardView.m_scrollContent.transform;
        for (int i = 0; i < contentTrans.childCount; ++i)
        {
            ScrollViewItem tags = contentTrans.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == tags)
            {
                continue;
            }

            // m_index is how the claim handlers find their table row again.
            tags.m_index = i;
            tags.gameObject.SetActive(true);

            Transform item = tags.transform;
            Button btnGet = item.Find("Button_Get").GetComponent<Button>();
            Transform imageIcon = item.Find("Image_ItemBG/Image_Icon");
            Transform imageCash = item.Find("Image_ItemBG/Raw_Dia");
            GameObject goCheck = item.Find("Image_ItemBG/Raw_Check").gameObject;
            goCheck.SetActive(false);
            Text textDesc = item.Find("Text_Desc").GetComponent<Text>();
            TextMeshProUGUI  textReward = item.Find("Image_ItemBG/TMP_Reward").GetComponent<TextMeshProUGUI >();


            RawImage rawImage = null;
            var info = rewards[i];
            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(info.id, info.type);
            // Cash and Money rewards use the Raw_Dia image at native size. Other types use the
            // icon image, with the same /03_Item/ then /Picture/ lookup as the other lists.
            if(info.type == "Cash" || info.type == "Money")
            {
                imageCash.gameObject.SetActive(true);
                imageIcon.gameObject.SetActive(false);
                imageCash.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
                imageCash.GetComponent<RawImage>().SetNativeSize();
                imageCash.GetComponent<RawImage>().color = Color.white;
            }
            else
            {
                imageCash.gameObject.SetActive(false);
                imageIcon.gameObject.SetActive(true);
                rawImage = imageIcon.Find("Image/RawImage").GetComponent<RawImage>();
                rawImage.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
                if (null == rawImage.texture)
                {
                    rawImage.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/Picture/");
                }

            }

            // The row text is the stage line with progress appended, such as "...\n1/2" for a
            // stored progress of 1 against a clear of 2.
            textDesc.text = string.Format(LocalTextLoader.instance().get_string("stage_achievement"), info.stage);
            textReward.text = info.count.ToString();

            int stage = 0;
            // Progress is stored under "Achieve_" + mode + "_" + stage, for example
            // "Achieve_hard_35", and is taken as 0 when missing.
            if (DataManager.instance().m_userData.m_coupon.ContainsKey("Achieve_" + mode + "_" + info.stage))
            {
                stage = int.Parse((string)DataManager.instance().m_userData.m_coupon["Achieve_" + mode + "_" + info.stage]);
            }
            textDesc.text += "\n" + stage + "/" + info.clear;
            // The claim button is shown only when progress is positive and has reached the row's
            // clear value. Otherwise it is hidden, and the claim handlers cannot be reached from
            // this row.
            if (stage > 0 && stage >= (int)info.clear)
            {
                btnGet.gameObject.SetActive(true);
                var str = string.Empty;
                // Claim marker key, for example "Achieve_story_reward10", the same key the claim
                // handlers write.
                if (DataManager.instance().m_userData.m_coupon.ContainsKey("Achieve_" + mode + "_reward" + info.stage))
                {
                    str = (string)DataManager.instance().m_userData.m_coupon["Achieve_" + mode + "_reward" + info.stage];
                }

                // Already claimed rows are disabled, checked and grayed, with the gray applied to
                // whichever image this row type is using.
                if (str != string.Empty)
                {
                    btnGet.interactable = false;
                    goCheck.SetActive(true);
                    if (rawImage != null)
                    {
                        rawImage.color = Color.gray;
                    }
                    else
                    {
                        imageCash.GetComponent<RawImage>().color = Color.gray;
                    }
                    // For a claimed Mercenary reward, if the player has no such unit or its gLv is
                    // 0, a unit with level argument 1 is added and saved. This runs on every
                    // rebuild until that condition no longer holds.
                    if (itemInfo.type == "Mercenary")
                    {
                        var _unit = DataManager.instance().get_unit_user_data(itemInfo.id, "Mercenary", false);
                        if(_unit == null || (int)_unit.gLv == 0)
                        {
                            DataManager.instance().m_userData.add_unit(new UnitUserData(itemInfo.id, "Mercenary", 0, 1));
                            DataManager.instance().save_etc();
                        }
                    }
                }
                else
                {
                    btnGet.interactable = true;
                }
            }
            else
            {
                btnGet.gameObject.SetActive(false);
            }    
            
        }
    }
}
