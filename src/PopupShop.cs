/*
 * Runs the shop popup: its chest, gem, gold, in-game item and package tabs, plus a hero detail
 * panel. Each time the popup is enabled, a coroutine rebuilds every list from the ItemInfoLoader
 * catalog one frame apart. The same coroutine resets the daily silver chest counter when the
 * stored day changes and sets the new-content markers. Purchase handlers check gems or gold in
 * Globals, then do one of three things: charge and grant through DataManager and save, open a
 * chest popup that charges in its completion callback, or pass a product id to IapManager. Static
 * helpers reach the popup through PopupManager's current popup to switch tabs, and Update polls
 * the free chest cooldown and advances the item tutorial kept in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using Spine.Unity;
using I2;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Analytics;

public class PopupShop : PopupBase
{
    /// <summary>
    /// Stored under the "new_package" PlayerPrefs key once the package marker has been seen.
    /// co_on_enable shows the marker whenever the stored value differs from this constant, so with
    /// the default of 0 the marker is shown until update_ui writes it.
    /// </summary>
    public const int NEW_PACKAGE = 11;

    // Chest
    public TextMeshProUGUI m_txtFreeChestTime = null;
    public Button m_btnFreeChest = null;
    public GameObject m_freeChestCover = null;
    public Button m_btnFreeBomb;
    public GameObject m_freeBombCover;
    public GameObject m_freeBombTimeBG;
    public TextMeshProUGUI m_txtSilverChestLimit = null;
    public Button m_btnSilverChest = null;
    public TextMeshProUGUI m_txtSilverChestPrice = null;
    public GameObject m_silverChestCover = null;
    public ScrollRect m_scrollRectChest = null;
    public ScrollRect m_scrollRectPackage = null;

    // Item
    public DynamicScrollView m_gemList = null;
    public DynamicScrollView m_goldList = null;
    public DynamicScrollView m_itemList = null;

    // Menu
    public Toggle m_tglViewChest;
    public Toggle m_tglViewGem;
    public Toggle m_tglViewGold;
    public Toggle m_toggleInGame;
    public Toggle m_togglePackage;
    public GameObject m_newChest;
    public GameObject m_newInGame;
    public GameObject m_newPackage;

    // Hero
    public GameObject m_heroInfo;
    public RawImage m_rawAvatarBG;
    public SkeletonGraphic m_avatar;
    public SkeletonGraphic m_shadow;
    public Text m_name;
    public Text m_description;
    public TextMeshProUGUI m_hp;
    public Slider m_sliderHP;
    public TextMeshProUGUI m_attack;
    public Slider m_sliderAttack;
    public GameObject m_bow;
    public TextMeshProUGUI m_attackBow;
    public Slider m_sliderBow;
    public TextMeshProUGUI m_defence;
    public Slider m_sliderDefence;
    public TextMeshProUGUI m_magicDefence;
    public Slider m_sliderMagicDefence;
    public TextMeshProUGUI m_mobility;
    public Slider m_sliderMobility;
    public RawImage m_skillIcon1;
    public Text m_skillName1;
    public Text m_skillDesc1;
    public Text m_skillType1;
    public Text m_skillOpen1;
    public RawImage m_skillIcon2;
    public Text m_skillName2;
    public Text m_skillDesc2;
    public Text m_skillType2;
    public Text m_skillOpen2;
    public RawImage m_skillIcon3;
    public Text m_skillName3;
    public Text m_skillDesc3;
    public Text m_skillType3;
    public Text m_skillOpen3;

    /// <summary>
    /// Set at runtime by refresh_chest_list to the free chest entry's "Image_TimeBG" child and
    /// toggled by Update. It stays null until that refresh has found a free chest, which is why
    /// Update checks it before use.
    /// </summary>
    [HideInInspector]
    public GameObject m_freeChestTimeBG;

    /// <summary>
    /// Set by Awake, so instance() returns the most recently awakened shop, or null before any has
    /// woken.
    /// </summary>
    private static PopupShop s_instance = null;

    /// <summary>
    /// Gold price of the next silver chest, indexed by today's purchase count. There are four
    /// entries although the limit is three: once the count reaches 3, the price label still reads
    /// index 3 without going out of range.
    /// </summary>
    private static ObscuredInt[] s_silverChestPrice =
    {
        1000, 2000, 3000, 3000
    };

    /// <summary>
    /// Catalog index of the gem entry last clicked. on_btn_shop_gem_list sets it and on_iap_success
    /// reads it back.
    /// </summary>
    private int m_idxCurSelectedGem;
    /// <summary>
    /// Shared between on_btn_shop_item_list, which sets it, and cb_ask_buy_item, which charges and
    /// grants from it. Start seeds it with the first InGameShop entry.
    /// </summary>
    private _ItemInfo m_selectedItemInfo;

    /// <summary>
    /// Armed by co_on_enable while the item tutorial step is below 3, and cleared on disable or
    /// once Update or update_ui has advanced the step.
    /// </summary>
    private bool m_checkGetItem;

    /// <summary>
    /// Animation names update_hero collects from the loaded skeleton, minus idle, death and revive.
    /// on_btn_hero_clicked picks from this list.
    /// </summary>
    private List<string> m_listHeroMotion = new List<string>();

    /// <summary>
    /// Static flags raised when a free chest or free bomb is being taken. While m_isOpenFreeChest
    /// is true, Update stops recomputing the free chest button from the cooldown, so the disabled
    /// state set on click is kept.
    /// </summary>
    public static bool m_isOpenFreeChest = false;
    public static bool m_isOpenFreeBomb = false;

    public static PopupShop instance()
    {
        return s_instance;
    }

    private void Awake()
    {
        s_instance = this;
    }

    void Start()
    {
        // Gives m_selectedItemInfo a non-null default before any item has been clicked.
        m_selectedItemInfo = ItemInfoLoader.instance().m_items["InGameShop"][0];
    }

    void Update()
    {
        // The cooldown check only runs when free chests have a cooldown time, the button and the
        // lobby timer both exist, and no free chest is being opened.
        if (Globals.instance().m_timeFreeChest > 0 && m_btnFreeChest != null && SceneLobby.instance().m_freeChestTime != null && !m_isOpenFreeChest)
        {
            float coolLeft = SceneLobby.instance().m_freeChestTime.get_left_time();

            // With time left the button is disabled and the cover and time background are shown;
            // at zero or below they are reversed. For example, 12.5 seconds left gives a disabled
            // button with the cover visible.
            m_btnFreeChest.interactable = (coolLeft <= 0.0f);
            m_freeChestCover.SetActive(coolLeft > 0.0f);
            if(m_freeChestTimeBG)
            {
                m_freeChestTimeBG.SetActive(coolLeft > 0.0f);
            }
        }

        if(m_checkGetItem)
        {
            // Only tutorial steps 1 and 2 are advanced here. Writing 3 makes this run once, and
            // the check on curPopup waits until the shop is the top popup so the pointer is not
            // shown over another popup.
            if(PlayerPrefs.GetInt("tuto_get_item") == 1 || PlayerPrefs.GetInt("tuto_get_item") == 2)
            {
                if(PopupManager.instance().curPopup == gameObject)
                {
                    m_checkGetItem = false;
                    PlayerPrefs.SetInt("tuto_get_item", 3);
                    PlayerPrefs.Save();
                    // Points the tutorial at the in-game item tab toggle as the next step.
                    TutorialProc.instance().point2(m_toggleInGame.transform.position, TutorialProc.TUTO.PNT_GO_INVENTORY, false, false, 3.0f);
                }
            }
        }
    }

    void OnEnable()
    {
        StartCoroutine(co_on_enable());
    }

    /// <summary>
    /// Each refresh is followed by a yield, so the rebuilds are spread over separate frames rather
    /// than all run in the frame the popup is enabled.
    /// </summary>
    IEnumerator co_on_enable()
    {
        // Hides any tutorial pointer left from before, since the lists under it are about to be
        // rebuilt.
        TutorialProc.instance().hide();

        refresh_chest_list();
        yield return null;

        refresh_gem_list();
        yield return null;

        refresh_gold_list();
        yield return null;

        refresh_item_list(true);
        yield return null;

        refresh_hero_list();
        yield return null;

        // 환불
        Transform withdrawal = transform.Find("Root/Scroll_Gem/Withdrawal");
        if (withdrawal)
        {
            // The "Withdrawal" child exists only in some layouts. When found, it is shown only
            // while selectedLanguage equals Globals.LANGUAGE.kor.
            withdrawal.gameObject.SetActive(Globals.instance().selectedLanguage == (int)Globals.LANGUAGE.kor);
        }
        yield return null;

        // 상자
        m_scrollRectChest.horizontalNormalizedPosition = 0.0f;
        m_scrollRectPackage.horizontalNormalizedPosition = 0.0f;


        // Defaults to "0" so that a missing "silverCount" key parses to a count of zero.
        ObscuredString count = "0";
        if (DataManager.instance().m_userData.m_seure.ContainsKey("silverCount"))
            count = DataManager.instance().m_userData.m_seure["silverCount"];
        SceneLobby.instance().m_silverChestCount = int.Parse(count);

        DateTime curTime = DateTime.Now;

        string strSilverTime = string.Empty;
        if (DataManager.instance().m_userData.m_seure.ContainsKey("silverTime"))
        {
            strSilverTime = (string)DataManager.instance().m_userData.m_seure["silverTime"];
        }

        // The day is compared as a local yyyyMMdd string. Any change of calendar day stores today,
        // zeroes the saved count and saves, so the limit of three counts per local day.
        if (strSilverTime != curTime.ToString("yyyyMMdd"))
        {
            DataManager.instance().m_userData.m_seure["silverTime"] = curTime.ToString("yyyyMMdd");
            DataManager.instance().m_userData.m_seure["silverCount"] = "0";
            DataManager.instance().save_etc_data3(true);

            SceneLobby.instance().m_silverChestCount = 0;
        }

        // The limit text gets the current count and the fixed limit of 3 as its format arguments.
        m_txtSilverChestLimit.text
            = string.Format(LocalTextLoader.instance().get_string("chest_limit"), SceneLobby.instance().m_silverChestCount, 3);

        m_btnSilverChest.interactable = SceneLobby.instance().m_silverChestCount < 3;
        m_silverChestCover.SetActive(SceneLobby.instance().m_silverChestCount >= 3);
        // The price index equals the count, from 0 to 3. For example, a count of 1 shows 2000 with
        // group separators ("n0").
        m_txtSilverChestPrice.text = s_silverChestPrice[SceneLobby.instance().m_silverChestCount].ToString("n0");
        // The one-second wait delays arming the tutorial check and setting the markers until after
        // the lists have settled.
        yield return new WaitForSeconds(1.0f);

        m_checkGetItem = PlayerPrefs.GetInt("tuto_get_item") < 3;

        int newPackage = PlayerPrefs.GetInt("new_package", 0);
        // The marker stays visible until update_ui stores NEW_PACKAGE under "new_package".
        m_newPackage.SetActive((newPackage != NEW_PACKAGE));

        // The in-game and chest markers follow counters kept in Globals, which update_ui clears
        // through on_open_ingame and on_open_chest.
        m_newInGame.SetActive(Globals.instance().newCountInGame > 0);
        m_newChest.SetActive(Globals.instance().newCountChest > 0);
    }

    void OnDisable()
    {
        // Stops Update from advancing the tutorial while the shop is hidden.
        m_checkGetItem = false;
    }

    public void on_btn_store()
    {
        gameObject.SetActive(true);
    }

    public void on_btn_close_store()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Called with a tab index. Index 1 is the chest tab and clears its marker, 4 is the in-game
    /// item tab, and 2 and 3 do nothing. Any other index clears the package marker once, only while
    /// that marker is visible.
    /// </summary>
    public void update_ui(int index)
    {
        if (index == 1)        
        {
            Globals.instance().on_open_chest();
            m_newChest.SetActive((Globals.instance().newCountChest > 0));
        }
        else if (index == 2)
        {
        }
        else if (index == 3)
        {
        }
        else if (index == 4)
        {
            // Rebuilds the item list while keeping its scroll position, because refresh_item_list
            // is called with _first left false.
            refresh_item_list();
            TutorialProc.instance().hide();

            // 추기 뽑기 상품 획득 튜토리얼.
            Globals.instance().on_open_ingame();
            m_newInGame.SetActive((Globals.instance().newCountInGame > 0));
            // Tutorial steps 1 to 3 jump straight to 4 here, so step 0 (not started) and steps of
            // 4 or more skip the pointer. m_checkGetItem is cleared so Update does not point at
            // the tab again.
            if (PlayerPrefs.GetInt("tuto_get_item") > 0 && PlayerPrefs.GetInt("tuto_get_item") < 4)
            {
                m_checkGetItem = false;
                PlayerPrefs.SetInt("tuto_get_item", 4);
                PlayerPrefs.Save();

                // Id of the item the tutorial is about, saved elsewhere under "tuto_get_item_id".
                int itemId = PlayerPrefs.GetInt("tuto_get_item_id");

                int itemIndex = 0;
                Transform itemList = m_itemList.m_scrollContent.transform;
                // Falls back to the first child, with index 0, when no entry matches the saved id.
                Transform tutoItem = itemList.GetChild(0);
                for (int i = 0; i < itemList.childCount; i++)
                {
                    ScrollViewItem scroll = itemList.GetChild(i).GetComponent<ScrollViewItem>();
                    if (null == scroll)
                        continue;

                    // Compares the entry's fValue, which is the 1-based InGame item number, with
                    // the tutorial id. Child i is taken to show catalog entry i, matching how
                    // refresh_item_list fills children by the same index.
                    if (ItemInfoLoader.instance().m_items["InGameShop"][i].fValue == itemId)
                    {
                        tutoItem = scroll.transform;
                        itemIndex = i;
                        break;
                    }
                }

                // Converts the child index to a normalized scroll position. For example, index 3
                // among 7 children gives 3 / 6 = 0.5.
                StartCoroutine(co_tutorial_have_count((float)itemIndex / (float)(itemList.childCount - 1), tutoItem));
            }
        }
        else if (m_newPackage.activeSelf)
        {
            // Saving the constant makes co_on_enable keep the marker hidden on later openings.
            PlayerPrefs.SetInt("new_package", NEW_PACKAGE);
            PlayerPrefs.Save();
            m_newPackage.SetActive(false);
            Globals.instance().show_new_shop();
        }
    }

    /// <summary>
    /// Scrolls the item list to pos and waits half a second for it to settle. If the item still
    /// exists, it then points the tutorial at the item's "Image_HaveCount" child.
    /// </summary>
    IEnumerator co_tutorial_have_count(float pos, Transform item)
    {
        m_itemList.set_position(pos);

        yield return new WaitForSeconds(0.5f);
        if (item)
        {
            TutorialProc.instance().point2(item.Find("Image_HaveCount").position, TutorialProc.TUTO.PNT_SHOW_INVENTORY, false, false, 2.0f);
        }
    }

    ////////////////////////////////////////////////////////////////////
    // Buttn Clicked

    public static void on_btn_s_go_shop_gold()
    {
        // Static entry point for the gold tab. In the lobby it turns on the lobby's shop menu
        // toggle; elsewhere it pushes "popupStore" through PopupManager. Either way, it then takes
        // the current popup as the shop.
        if (SceneLobby.instance())
        {
            SceneLobby.instance().m_menuShop.GetComponent<Toggle>().isOn = true;
        }
        else
        {
            PopupManager.instance().on_popnadd_popup("popupStore");
        }

        // curPopup is read after the shop has been opened, and its PopupShop component is used to
        // switch tabs.
        GameObject obj = PopupManager.instance().curPopup;
        if (obj)
        {
            PopupShop shop = obj.GetComponent<PopupShop>();
            shop.m_tglViewGold.isOn = true;
        }
    }

    /// <summary>
    /// Same flow as on_btn_s_go_shop_gold, ending on the gem tab.
    /// </summary>
    public static void on_btn_s_go_shop_gems()
    {
        if (SceneLobby.instance())
        {
            SceneLobby.instance().m_menuShop.GetComponent<Toggle>().isOn = true;
        }
        else
        {
            PopupManager.instance().on_popnadd_popup("popupStore");
        }

        GameObject obj = PopupManager.instance().curPopup;
        if (obj)
        {
            PopupShop shop = obj.GetComponent<PopupShop>();
            shop.m_tglViewGem.isOn = true;
        }
    }

    /// <summary>
    /// Same flow as on_btn_s_go_shop_gold, ending on the in-game item tab.
    /// </summary>
    public static void on_btn_s_go_shop_in_game()
    {
        if (SceneLobby.instance())
        {
            SceneLobby.instance().m_menuShop.GetComponent<Toggle>().isOn = true;
        }
        else
        {
            PopupManager.instance().on_popnadd_popup("popupStore");
        }

        GameObject obj = PopupManager.instance().curPopup;
        if (obj)
        {
            PopupShop shop = obj.GetComponent<PopupShop>();
            shop.m_toggleInGame.isOn = true;
        }
    }

    /// <summary>
    /// Instance handler for the package tab that acts on PopupManager's current popup rather than
    /// on this object, following the same open-then-switch flow as the static helpers.
    /// </summary>
    public void on_btn_go_shop_package()
    {
        if (SceneLobby.instance())
        {
            SceneLobby.instance().m_menuShop.GetComponent<Toggle>().isOn = true;
        }
        else
        {
            PopupManager.instance().on_popnadd_popup("popupStore");
        }

        GameObject obj = PopupManager.instance().curPopup;
        if (obj)
        {
            PopupShop shop = obj.GetComponent<PopupShop>();
            shop.m_togglePackage.isOn = true;
        }
    }

    /// <summary>
    /// Instance version of the gold tab switch, with the same flow as on_btn_s_go_shop_gold.
    /// </summary>
    public void on_btn_go_shop_gold()
    {
        if (SceneLobby.instance())
        {
            SceneLobby.instance().m_menuShop.GetComponent<Toggle>().isOn = true;
        }
        else
        {
            PopupManager.instance().on_popnadd_popup("popupStore");
        }

        GameObject obj = PopupManager.instance().curPopup;
        if (obj)
        {
            PopupShop shop = obj.GetComponent<PopupShop>();
            shop.m_tglViewGold.isOn = true;
        }
    }

    /// <summary>
    /// Instance version of the gem tab switch, with the same flow as on_btn_s_go_shop_gems.
    /// </summary>
    public void on_btn_go_shop_gem()
    {
        if (SceneLobby.instance())
        {
            SceneLobby.instance().m_menuShop.GetComponent<Toggle>().isOn = true;
        }
        else
        {
            PopupManager.instance().on_popnadd_popup("popupStore");
        }

        GameObject obj = PopupManager.instance().curPopup;
        if (obj)
        {
            PopupShop shop = obj.GetComponent<PopupShop>();
            shop.m_tglViewGem.isOn = true;
        }
    }

    /// <summary>
    /// Adds the chest info popup on top without removing the shop, then passes it the localized
    /// text of _key.
    /// </summary>
    public void on_btn_chest_info(string _key)
    {
        PopupManager.instance().on_add_popup("popupChestInfo");
        GameObject obj = PopupManager.instance().curPopup;
        if (obj)
        {
            PopupChestInfo pop = obj.GetComponent<PopupChestInfo>();
            pop.set_key(LocalTextLoader.instance().get_string(_key));
        }
    }

    /// <summary>
    /// Sets the static flag before disabling the button, so Update does not re-enable the button
    /// from the cooldown while the lobby handles the free chest.
    /// </summary>
    public void on_btn_free_chest()
    {
        m_isOpenFreeChest = true;
        m_btnFreeChest.interactable = false;
        SceneLobby.instance().on_btn_free_chest();
    }

    /// <summary>
    /// Buys one silver chest for gold, with at most three purchases per local day.
    /// </summary>
    public void on_btn_silver_chest()
    {
        // The day's limit is three; at that count the click does nothing.
        if (SceneLobby.instance().m_silverChestCount >= 3)
            return;

        // The price is read before the popup opens and captured by the callback, so the amount
        // charged is the one for the count at click time.
        ObscuredInt price = s_silverChestPrice[SceneLobby.instance().m_silverChestCount];
        // With too little gold, a message offers to switch to the gold tab instead of opening the
        // chest.
        if (price > Globals.instance().curGold)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_gold"), gameObject, true, "moreGold", () =>
             {
                 m_tglViewGold.isOn = true;
             }
             );
            return;
        }

        PopupManager.instance().on_add_popup("popupOpenChest");
        PopupOpenChest open = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
        if (open)
        {
            // Opens chest type 1. Gold is charged only inside the completion callback, together
            // with granting the rewards, so nothing is charged if the popup has no PopupOpenChest.
            open.on_start(1, (List<ItemUserData> _rewards) =>
                {
                    Globals.instance().curGold -= price;
                    DataManager.instance().m_userData.add_item(_rewards);
                    DataManager.instance().save_etc();

                    // Stores the new count as a string under "silverCount", the key co_on_enable
                    // reads back, and saves it with save_etc_data3.
                    SceneLobby.instance().m_silverChestCount++;
                    DataManager.instance().m_userData.m_seure["silverCount"] = SceneLobby.instance().m_silverChestCount.ToString();
                    DataManager.instance().save_etc_data3(true);

                    FacebookManager.instance().ReportSpentGolds("buy_silver_chest", price);

                    // After the third purchase the count is 3: the label reads the fourth price
                    // entry, the button is disabled and the cover is shown.
                    m_txtSilverChestPrice.text = s_silverChestPrice[SceneLobby.instance().m_silverChestCount].ToString("n0");
                    m_txtSilverChestLimit.text
                        = string.Format(LocalTextLoader.instance().get_string("chest_limit"), SceneLobby.instance().m_silverChestCount, 3);

                    m_btnSilverChest.interactable = SceneLobby.instance().m_silverChestCount < 3;
                    m_silverChestCover.SetActive(SceneLobby.instance().m_silverChestCount >= 3);
                }
            );
        }
    }

    /// <summary>
    /// Buys the chest at Gacha index 2 for its nSale in gems and opens it as type 2.
    /// </summary>
    public void on_btn_gold_chest()
    {
        _ItemInfo chest = ItemInfoLoader.instance().m_items["Gacha"][2];
        if (chest.nSale > Globals.instance().curGems)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", () =>
             {
                 m_tglViewGem.isOn = true;
             }
             );
            return;
        }

        PopupManager.instance().on_add_popup("popupOpenChest");
        PopupOpenChest open = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
        if (open)
        {
            open.on_start(2, (List<ItemUserData> _rewards) =>
                {
                    // Gems are charged in the completion callback, at the same moment the rewards
                    // are added and saved.
                    Globals.instance().curGems -= chest.nSale;
                    DataManager.instance().m_userData.add_item(_rewards);
                    DataManager.instance().save_etc();

                    FacebookManager.instance().ReportSpentCredits("gold_chest", chest.nSale);
                }
            );
        }
    }

    /// <summary>
    /// Buys the chest at Gacha index 3 for its nSale in gems and opens it as type 3, with the
    /// charge made in the callback as for the gold chest.
    /// </summary>
    public void on_btn_ghost_chest()
    {
        _ItemInfo chest = ItemInfoLoader.instance().m_items["Gacha"][3];
        if (chest.nSale > Globals.instance().curGems)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", () =>
             {
                 m_tglViewGem.isOn = true;
             }
             );
            return;
        }

        PopupManager.instance().on_add_popup("popupOpenChest");
        PopupOpenChest open = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
        if (open)
        {
            open.on_start(3, (List<ItemUserData> _rewards) =>
                {
                    Globals.instance().curGems -= chest.nSale;
                    DataManager.instance().m_userData.add_item(_rewards);
                    DataManager.instance().save_etc();

                    FacebookManager.instance().ReportSpentCredits("ghost_chest", chest.nSale);
                }
            );
        }
    }

    public void on_btn_free_bomb()
    {
        // The flag and the disabled button are set before the coroutine starts, so a second click
        // cannot start another run.
        m_isOpenFreeBomb = true;
        m_btnFreeBomb.interactable = false;

        StartCoroutine(co_show_ads_free_bomb());
    }

    IEnumerator co_show_ads_free_bomb()
    {
        // Calls on_save on the lobby's free bomb timer before granting anything.
        SceneLobby.instance().m_freeBombTime.on_save();

        // Grants one InGame item with id 7 and saves it before any ad is shown, so the item is
        // kept whatever the ad does.
        DataManager.instance().m_userData.add_item(new ItemUserData(7, "InGame", 1, 0));
        DataManager.instance().save_etc_data1(true);
        refresh_item_list();

        PopupOkCancel.instance().show_msg_popup("\"" + LocalTextLoader.instance().get_string("InGame.name7") + "\"\n" + LocalTextLoader.instance().get_string("get_item"), this.gameObject, false, "popupGetItem");
        // Waits each frame while the top popup is the "popupGetItem" message, which is until the
        // player closes it.
        while (PopupManager.instance().curPopup && PopupManager.instance().curPopup.name == "popupGetItem")
        {
            yield return null;
        }

        // Requests an interstitial only when no request is already pending.
        if (!GoogleAdMob.instance().HasRequestInterstitial)
        {
            GoogleAdMob.instance().RequestInterstitial(true);
        }

        // Polls each frame until the ad has loaded. On an error it shows a ticker message, clears
        // the flag and stops; the button's interactable state is not restored here.
        while (!GoogleAdMob.instance().IsLoadedInterstitial)
        {
            yield return null;
            if (GoogleAdMob.instance().HasError)
            {
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ads_failed"));
                m_isOpenFreeBomb = false;

                yield break;
            }
        }

        GoogleAdMob.instance().ShowInterstitial();

        // Waits while the ad is showing. HasCanceled is only logged, since the reward was granted
        // earlier.
        while (GoogleAdMob.instance().showInterstitial)
        {
            yield return null;
        }

        Debug.Log("co_show_ads_free_bomb :" + GoogleAdMob.instance().HasCanceled);

        m_isOpenFreeBomb = false;
    }

    // In Game Shop
    public void on_btn_shop_item_list(Component caller)
    {
        // The clicked row's m_index is its InGameShop catalog index. The entry is kept in
        // m_selectedItemInfo so that cb_ask_buy_item charges for the same row.
        ScrollViewItem scroll = caller.GetComponent<ScrollViewItem>();
        if (null == scroll)
            return;
        m_selectedItemInfo = ItemInfoLoader.instance().m_items["InGameShop"][scroll.m_index];
        // With too few gems, a message offers to switch to the gem tab and nothing is bought.
        if (Globals.instance().curGems < m_selectedItemInfo.nSale)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", () =>
            {
                 m_tglViewGem.isOn = true;
            }
             );
            return;
        }

        // fValue is a 1-based index into the InGame list, so 2 selects InGame[1]. Here the entry
        // is used only for the item name in the message.
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["InGame"][(int)m_selectedItemInfo.fValue - 1];

        SoundPool.instance().play_sound("ui_memu_click2");

        // The purchase runs at once with no confirmation step; the message shown afterwards
        // reports the result with the row's count, as in "name" + "x" + 5.
        cb_ask_buy_item();
        PopupOkCancel.instance().show_msg_popup("\"" + LocalTextLoader.instance().get_string(itemInfo.type + ".name" + itemInfo.id) + "x" + scroll.m_count + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupItemBuy");
    }

    /// <summary>
    /// Completes an in-game item purchase for m_selectedItemInfo: it takes nSale gems, grants
    /// fValue2 units of the InGame item it points to, saves, and reports the spend. It then
    /// rebuilds the list at the same scroll position and sends a BuyItem analytics event with the
    /// entry's name.
    /// </summary>
    void cb_ask_buy_item()
    {
        Globals.instance().curGems -= m_selectedItemInfo.nSale;

        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["InGame"][(int)m_selectedItemInfo.fValue - 1];

        // The quantity granted is the shop entry's fValue2; an entry with fValue2 of 5 adds five
        // of the item.
        DataManager.instance().m_userData.add_item(itemInfo.id, itemInfo.type, (int)m_selectedItemInfo.fValue2, 0);
        DataManager.instance().save_etc();

        FacebookManager.instance().ReportSpentCredits(m_selectedItemInfo.type + "_" + m_selectedItemInfo.id, m_selectedItemInfo.nSale);

        refresh_item_list();

        Analytics.CustomEvent("BuyItem", new Dictionary<string, object>
        {
            { "name", m_selectedItemInfo.strName }
        });
    }

    // Gold List
    public void on_btn_shop_gold_list(Component caller)
    {
        // Converts gems into gold for the clicked row in the Gold catalog, without any IAP step.
        ScrollViewItem scroll = caller.GetComponent<ScrollViewItem>();
        if (null == scroll)
            return;
        int index = scroll.m_index;

        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Gold"][index];
        // Entries with an id of zero or below are ignored.
        if (itemInfo.id <= 0)
            return;

        if (Globals.instance().curGems < itemInfo.nSale)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", () =>
            {
                 m_tglViewGem.isOn = true;
            }
             );
            return;
        }

        Analytics.CustomEvent("BuyGold", new Dictionary<string, object>
        {
            { "amount", itemInfo.fValue + itemInfo.fValue2 }
        });

        // The gold gained is the base plus bonus. For example, fValue 1000 and fValue2 100 give
        // 1100 gold for nSale gems.
        ObscuredInt sale = itemInfo.nSale;
        ObscuredInt value = (int)(itemInfo.fValue + itemInfo.fValue2);

        Globals.instance().curGems -= sale;
        Globals.instance().curGold += value;

        FacebookManager.instance().ReportSpentCredits(itemInfo.type + "_" + itemInfo.id, itemInfo.nSale);

        PopupOkCancel.instance().show_msg_popup("\"" + LocalTextLoader.instance().get_string(itemInfo.type + ".name" + itemInfo.id) + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupGoldBuy");
    }

    // Gem List
    public void on_btn_shop_gem_list(Component caller)
    {
        // Remembers the clicked gem entry and starts its store purchase. This method does not
        // change any balance itself.
        ScrollViewItem scroll = caller.GetComponent<ScrollViewItem>();
        if (null == scroll)
            return;
        int index = scroll.m_index;
        m_idxCurSelectedGem = index;
        // An entry whose id is 0 does not start a purchase.
        if (ItemInfoLoader.instance().m_items["Gem"][m_idxCurSelectedGem].id == 0)
            return;

        on_iap_success();
    }

    /// <summary>
    /// Reads the entry again through the stored index. Only an entry with a "pid" stat starts a
    /// consumable purchase, using that pid as the product id.
    /// </summary>
    void on_iap_success()
    {
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Gem"][m_idxCurSelectedGem];
        if (itemInfo.dicStat.ContainsKey("pid"))
            IapManager.instance().BuyConsumable(itemInfo.dicStat["pid"]);
    }

    // Hero List
    public void on_btn_shop_hero_list(Component caller)
    {
        // Buys a hero for gems from the HeroShop row that was clicked.
        ScrollViewItem scroll = caller.GetComponent<ScrollViewItem>();
        if (null == scroll)
            return;
        int index = scroll.m_index;

        _ItemInfo heroShopInfo = ItemInfoLoader.instance().m_items["HeroShop"][index];
        // fValue is the 1-based hero number. For example, fValue 3 gives heroIndex 2, reads
        // Hero[2] and grants hero id 3.
        int heroIndex = (int)heroShopInfo.fValue - 1;
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Hero"][heroIndex];
        // Hero entries with an id of 0 cannot be bought.
        if (itemInfo.id == 0)
            return;

        if (Globals.instance().curGems < heroShopInfo.nSale)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", () =>
             {
                 m_tglViewGem.isOn = true;
             }
             );
            return;
        }

        // Three BuyHero events bracket the purchase: "begin" with the gem balance before, "buy",
        // and "end" with the balance after.
        Analytics.CustomEvent("BuyHero", new Dictionary<string, object>
        {
            { "begin", itemInfo.id },
            { "gems", Globals.instance().curGems }
        });

        Globals.instance().curGems -= heroShopInfo.nSale;
        DataManager.instance().m_userData.add_item(new ItemUserData(heroIndex + 1, "Hero", 1, 0));
        DataManager.instance().save_etc();

        FacebookManager.instance().ReportSpentCredits(itemInfo.type + "_" + itemInfo.id, heroShopInfo.nSale);

        Analytics.CustomEvent("BuyHero", new Dictionary<string, object>
        {
            { "buy", itemInfo.id }
        });

        // Rebuilds the package list so that packages for heroes now owned have their buy button
        // disabled and are moved to the end.
        refresh_hero_list();

        PopupOkCancel.instance().show_msg_popup("\"" + LocalTextLoader.instance().get_string("hero" + itemInfo.id + ".name") + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupHeroBuy");

        Analytics.CustomEvent("BuyHero", new Dictionary<string, object>
        {
            { "end", itemInfo.id },
            { "gems", Globals.instance().curGems }
        });
    }

    /// <summary>
    /// update_hero loads the avatar and fills m_listHeroMotion, then update_hero_info fills the
    /// stats and skills. Both take the same hero number.
    /// </summary>
    public void on_btn_show_hero_info(int _hero)
    {
        on_show_child(m_heroInfo);
        update_hero(_hero);
        update_hero_info(_hero);
    }

    public void on_btn_hero_clicked()
    {
        // Integer Random.Range excludes its upper bound, so the pick spans every index; a hero with
        // no motion plays nothing.
        if (m_listHeroMotion.Count == 0)
            return;
        int motion = UnityEngine.Random.Range(0, m_listHeroMotion.Count);
        // The chosen motion plays once on track 0, and idle is queued on the same track as a loop,
        // so the avatar goes back to idle afterwards.
        m_avatar.AnimationState.SetAnimation(0, m_listHeroMotion[motion], false);
        m_avatar.AnimationState.AddAnimation(0, "idle", true, 0.0f);
    }

    // Package
    public void on_btn_buy_package_1()
    {
        // Packages 1 to 7 and 9 to 12 follow one pattern: the button number minus one indexes the
        // Package catalog, and only an entry with a "pid" stat starts a consumable purchase.
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Package"][0];

        if (itemInfo.dicStat.ContainsKey("pid"))
        {
            IapManager.instance().BuyConsumable(itemInfo.dicStat["pid"]);
        }
    }
    /// <summary>
    /// Package 2 reads Package[1].
    /// </summary>
    public void on_btn_buy_package_2()
    {
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Package"][1];

        if (itemInfo.dicStat.ContainsKey("pid"))
        {
            IapManager.instance().BuyConsumable(itemInfo.dicStat["pid"]);
        }
    }
    /// <summary>
    /// Package 3 reads Package[2].
    /// </summary>
    public void on_btn_buy_package_3()
    {
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Package"][2];
        if (itemInfo.dicStat.ContainsKey("pid"))
        {
            IapManager.instance().BuyConsumable(itemInfo.dicStat["pid"]);
        }
    }
    public void on_btn_buy_package_4()
    {
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Package"][3];
        if (itemInfo.dicStat.ContainsKey("pid"))
        {
            IapManager.instance().BuyConsumable(itemInfo.dicStat["pid"]);
        }
    }
    public void on_btn_buy_package_5()
    {
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Package"][4];
        if (itemInfo.dicStat.ContainsKey("pid"))
        {
            IapManager.instance().BuyConsumable(itemInfo.dicStat["pid"]);
        }
    }
    public void on_btn_buy_package_6()
    {
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Package"][5];
        if (itemInfo.dicStat.ContainsKey("pid"))
        {
            IapManager.instance().BuyConsumable(itemInfo.dicStat["pid"]);
        }
    }
    public void on_btn_buy_package_7()
    {
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Package"][6];
        if (itemInfo.dicStat.ContainsKey("pid"))
        {
            IapManager.instance().BuyConsumable(itemInfo.dicStat["pid"]);
        }
    }
    /// <summary>
    /// Package 8 is paid in gems rather than through the store. It is checked against nPrice, not
    /// nSale, and is charged only when the entry carries a "pid" stat.
    /// </summary>
    public void on_btn_buy_package_8()
    {
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Package"][7];
        if (Globals.instance().curGems < itemInfo.nPrice)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade"), gameObject, true, "moreJade", () =>
             {
                 m_tglViewGem.isOn = true;
             }
             );
            return;
        }

        if (itemInfo.dicStat.ContainsKey("pid"))
        {
            ObscuredInt sale = itemInfo.nPrice;
            // Takes nPrice gems, adds fValue2 gold and grants Mercenary 8. refresh_hero_list's
            // case 7 then disables this package once that mercenary has a level above 0.
            Globals.instance().curGems -= sale;

            ObscuredInt value = (int)itemInfo.fValue2;
            Globals.instance().curGold += value;

            DataManager.instance().m_userData.add_item(new ItemUserData(8, "Mercenary", 1, 0));
            DataManager.instance().save_etc();

            string boughtWord = LocalTextLoader.instance().get_string("package_title_8");
            PopupOkCancel.instance().show_msg_popup("\"" + boughtWord + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupPackageBuy");
            // Rebuilds the package list so the new ownership is reflected straight away.
            refresh_hero_list();
        }
    }

    /// <summary>
    /// Package 9 reads Package[8] and goes through the store purchase.
    /// </summary>
    public void on_btn_buy_package_9()
    {
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Package"][8];
        if (itemInfo.dicStat.ContainsKey("pid"))
        {
            IapManager.instance().BuyConsumable(itemInfo.dicStat["pid"]);
        }
    }

    public void on_btn_buy_package_10()
    {
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Package"][9];
        if (itemInfo.dicStat.ContainsKey("pid"))
        {
            IapManager.instance().BuyConsumable(itemInfo.dicStat["pid"]);
        }
    }

    /// <summary>
    /// Package 11 reads Package[10].
    /// </summary>
    public void on_btn_buy_package_11()
    {
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Package"][10];
        if (itemInfo.dicStat.ContainsKey("pid"))
        {
            IapManager.instance().BuyConsumable(itemInfo.dicStat["pid"]);
        }
    }

    /// <summary>
    /// Package 12 reads Package[11], the last index that refresh_hero_list's switch handles.
    /// </summary>
    public void on_btn_buy_package_12()
    {
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Package"][11];
        if (itemInfo.dicStat.ContainsKey("pid"))
        {
            IapManager.instance().BuyConsumable(itemInfo.dicStat["pid"]);
        }
    }

    ////////////////////////////////////////////////////////////////////
    private void refresh_chest_list()
    {
        // Updates the fixed chest rows in place, since this list is not rebuilt through a
        // DynamicScrollView.
        Transform listContent = m_scrollRectChest.transform.Find("ScrollContent");

        // Only the first four Gacha entries are shown, and child i shows Gacha[i]. Closed entries
        // are skipped and their rows are left as they were.
        for (int i = 0; i < 4; i++)
        {
            _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Gacha"][i];

            if (!itemInfo.isOpen)
                continue;

            ScrollViewItem scroll = listContent.GetChild(i).GetComponent<ScrollViewItem>();

            Transform sale = scroll.transform.Find("Raw_Sale");
            if (sale)
            {
                if (itemInfo.nSale != itemInfo.nPrice)
                {
                    sale.gameObject.SetActive(true);
                    // The discount is the share of nPrice saved. For example, nSale 80 against
                    // nPrice 100 gives (1 − 0.8) × 100 = 20, shown as 20 through "ui_sale".
                    float per = (1.0f - (int)itemInfo.nSale / (float)(int)itemInfo.nPrice) * 100.0f;
                    TextMeshProUGUI tm = sale.Find("TMP_Value").GetComponent<TextMeshProUGUI>();
                    tm.text = string.Format(LocalTextLoader.instance().get_string("ui_sale"), (int)per);
                }
                else
                {
                    sale.gameObject.SetActive(false);
                }
            }

            Transform price = scroll.transform.Find("Image_PriceBG");
            if(price)
            {
                TextMeshProUGUI tp_price = price.Find("TMP_Price").GetComponent<TextMeshProUGUI>();
                // A chest whose nPrice is 0 is the free chest and shows the free label; any other
                // chest shows its nSale as a plain number.
                if (itemInfo.nPrice == 0)
                {
                    tp_price.text = LocalTextLoader.instance().get_string("ui_get_free"); 
                }
                else
                {
                    tp_price.text = itemInfo.nSale.ToString();
                }
            }

            if(itemInfo.nPrice == 0)
            {
                Transform bonus = scroll.transform.Find("Raw_Rate");
                if(bonus != null)
                {
                    // The multiplier badge appears only when the rate is above 1. For example, a
                    // rate of 2 shows "x2".
                    if(Globals.instance().m_freeChestRate > 1)
                    {
                        bonus.gameObject.SetActive(true);
                        Text tmp_bonus = bonus.Find("Text").GetComponent<Text>();
                        tmp_bonus.text = "x" + Globals.instance().m_freeChestRate;
                    }
                    else
                    {
                        bonus.gameObject.SetActive(false);
                    }
                }

                // Kept for Update, which toggles the same background while the cooldown runs.
                m_freeChestTimeBG = scroll.transform.Find("Image_TimeBG").gameObject;
                if (Globals.instance().m_timeFreeChest > 0 && SceneLobby.instance().m_freeChestTime)
                {
                    // Less than one second left counts as ready, so the time background is hidden.
                    if (SceneLobby.instance().m_freeChestTime.get_left_time() < 1.0f)
                    {
                        m_freeChestTimeBG.SetActive(false);
                    }
                    else
                    {
                        m_freeChestTimeBG.SetActive(true);
                    }
                }
                else
                {
                    m_freeChestTimeBG.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the gem list with one row per open Gem entry, then scrolls to _position.
    /// </summary>
    private void refresh_gem_list(int _position = 0)
    {
        if (null != m_gemList)
        {
            int closedCount = 0;

            for (int i = 0; i < ItemInfoLoader.instance().m_items["Gem"].Count; i++)
            {
                if (ItemInfoLoader.instance().m_items["Gem"][i].isOpen == false)
                    closedCount++;
            }
            // The row count excludes closed entries. For example, 6 entries with 1 closed give 5
            // rows.
            m_gemList.m_noOfItems = ItemInfoLoader.instance().m_items["Gem"].Count - closedCount;

            m_gemList.initialize_list(true);

            int j = -1;
            Transform scrollGem = m_gemList.m_scrollContent.transform;
            for (int i = 0; i < ItemInfoLoader.instance().m_items["Gem"].Count; i++)
            {
                _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Gem"][i];

                if (!itemInfo.isOpen)
                    continue;

                // j + 1 is the next unused row, because j only advances for open entries. For
                // entries [open, closed, open], rows 0 and 1 show catalog entries 0 and 2.
                ScrollViewItem scroll = scrollGem.GetChild(j + 1).GetComponent<ScrollViewItem>();
                if (null != scroll)
                {
                    // m_index stores the catalog index, not the row, so that on_btn_shop_gem_list
                    // reads the right entry after closed ones are skipped.
                    scroll.m_index = i;

                    RawImage icon = scroll.transform.Find("Image_ItemBG/Raw_Item").GetComponent<RawImage>();
                    if (null != icon)
                    {
                        icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
                        icon.SetNativeSize();
                    }

                    TextMeshProUGUI itemName = scroll.transform.Find("TMP_Name").GetComponent<TextMeshProUGUI>();
                    if (null != itemName)
                    {
                        itemName.text = LocalTextLoader.instance().get_string(itemInfo.type + ".name" + itemInfo.id);
                    }

                    Text desc = scroll.transform.Find("Text_Desc").GetComponent<Text>();
                    if (null != desc)
                    {
                        if (itemInfo.fValue2 > 0.0f)
                        {
                            string addValue = "<color=#00E1FF>" + string.Format(LocalTextLoader.instance().get_string("ui_bonus_1"), itemInfo.fValue2) + "</color>";
                            // With a bonus, the text gets total, base and bonus text. For example,
                            // fValue 200 with fValue2 20 passes 220, 200 and the colored bonus
                            // string.
                            desc.text = string.Format(LocalTextLoader.instance().get_string("Gem3"), itemInfo.fValue + itemInfo.fValue2, itemInfo.fValue, addValue, "");
                        }
                        else
                        {
                            desc.text = string.Format(LocalTextLoader.instance().get_string("Gem1"), itemInfo.fValue);
                        }
                    }

                    Transform bonus = scroll.transform.Find("Raw_Bonus");
                    if(bonus)
                    {
                        if(itemInfo.fValue2 <= 0.0f)
                        {
                            bonus.gameObject.SetActive(false);
                        }
                        else
                        {
                            bonus.gameObject.SetActive(true);

                            TextMeshProUGUI tm = bonus.Find("TMP_Value").GetComponent<TextMeshProUGUI>();
                            tm.text = string.Format(LocalTextLoader.instance().get_string("ui_bonus_1"), itemInfo.fValue2);
                            RawImage raw = bonus.Find("Raw_Eff").GetComponent<RawImage>();
                            // SetLoops(-1, Yoyo) fades the effect to 0 over 0.375 s and back,
                            // repeating without end.
                            raw.DOFade(0, 0.375f).SetLoops(-1, LoopType.Yoyo);
                        }
                    }

                    Transform sale = scroll.transform.Find("Raw_Sale");
                    if(sale)
                    {
                        if(itemInfo.nSale != itemInfo.nPrice)
                        {
                            sale.gameObject.SetActive(true);
                            float per = (1.0f - (int)itemInfo.nSale / (float)(int)itemInfo.nPrice) * 100.0f;
                            TextMeshProUGUI tm = sale.Find("TMP_Value").GetComponent<TextMeshProUGUI>();
                            tm.text = string.Format(LocalTextLoader.instance().get_string("ui_sale"), (int)per);
                        }
                        else
                        {
                            sale.gameObject.SetActive(false);
                        }
                    }

                    Transform price = scroll.transform.Find("Image_PriceBG");
                    if(price != null)
                    {
                        price.gameObject.SetActive(true);
                        Transform priceText = price.Find("Text");
                        if (priceText != null)
                        {
                            priceText.gameObject.SetActive(true);

                            Text tp_price = priceText.GetComponent<Text>();
                            if (null != itemName)
                            {
                                float money = 0.0f;
                                // The price label comes from a fixed table keyed on the exact gem
                                // amount in fValue. Any amount not listed shows 0.
                                if (itemInfo.fValue == 200.0f)
                                    money = 6;
                                else if (itemInfo.fValue == 800)
                                    money = 24;
                                else if (itemInfo.fValue == 2300)
                                    money = 68;
                                else if (itemInfo.fValue == 4700)
                                    money = 128;
                                else if (itemInfo.fValue == 12000)
                                    money = 328;
                                else if (itemInfo.fValue == 30000)
                                    money = 648;

                                tp_price.text = money.ToString() + " 元 ";
                            }
                        }
                    }
                }

                // j advances only here, after an open entry has used a row, because closed entries
                // skip it with continue.
                j++;
            }
            m_gemList.go_position(_position);
        }
    }

    /// <summary>
    /// Builds the gold list in the same way as the gem list: closed entries are left out and each
    /// row keeps its catalog index in m_index.
    /// </summary>
    private void refresh_gold_list(int _position = 0)
    {
        if (null == m_goldList)
            return;

        int closedCount = 0;

        for (int i = 0; i < ItemInfoLoader.instance().m_items["Gold"].Count; i++)
        {
            if (ItemInfoLoader.instance().m_items["Gold"][i].isOpen == false)
                closedCount++;
        }
        m_goldList.m_noOfItems = ItemInfoLoader.instance().m_items["Gold"].Count - closedCount;
        m_goldList.initialize_list(true);

        int listIndex = -1;
        Transform scrollGold = m_goldList.m_scrollContent.transform;
        for (int i = 0; i < ItemInfoLoader.instance().m_items["Gold"].Count; i++)
        {
            _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Gold"][i];

            if (!itemInfo.isOpen)
                continue;

            // listIndex advances before use, so the first open entry takes row 0 whatever catalog
            // index it has.
            listIndex++;
            ScrollViewItem scroll = scrollGold.GetChild(listIndex).GetComponent<ScrollViewItem>();
            if (null == scroll)
                continue;

            scroll.m_index = i;

            RawImage icon = scroll.transform.Find("Image_ItemBG/Raw_Item").GetComponent<RawImage>();
            if (null != icon)
            {
                icon.texture = BundleManager.instance().load_resource<Texture>("image", itemInfo.strPicFile, "/03_Item/");
                icon.SetNativeSize();
            }

            TextMeshProUGUI itemName = scroll.transform.Find("TMP_Name").GetComponent<TextMeshProUGUI>();
            if (null != itemName)
                itemName.text = LocalTextLoader.instance().get_string(itemInfo.type + ".name" + itemInfo.id);

            Text desc = scroll.transform.Find("Text_Desc").GetComponent<Text>();
            if (null != desc)
            {
                if (itemInfo.fValue2 > 0.0f)
                {
                    string addValue = "<color=#00E1FF>" + string.Format(LocalTextLoader.instance().get_string("ui_bonus_1"), itemInfo.fValue2) + "</color>";
                    // A row with a bonus passes total, base and bonus text to "Gold2". For
                    // example, 1000 + 100 gives 1100.
                    desc.text = string.Format(LocalTextLoader.instance().get_string("Gold2"), itemInfo.fValue + itemInfo.fValue2, itemInfo.fValue, addValue, "");
                }
                else
                {
                    desc.text = string.Format(LocalTextLoader.instance().get_string("Gold1"), itemInfo.fValue);
                }
            }

            Transform bonus = scroll.transform.Find("Raw_Bonus");
            if (bonus)
            {
                if (itemInfo.fValue2 > 0.0f)
                {
                    bonus.gameObject.SetActive(true);

                    TextMeshProUGUI tm = bonus.Find("TMP_Value").GetComponent<TextMeshProUGUI>();
                    tm.text = string.Format(LocalTextLoader.instance().get_string("ui_bonus_1"), itemInfo.fValue2);
                    RawImage raw = bonus.Find("Raw_Eff").GetComponent<RawImage>();
                    raw.DOFade(0, 0.375f).SetLoops(-1, LoopType.Yoyo);
                }
                else
                {
                    bonus.gameObject.SetActive(false);
                }
            }

            Transform sale = scroll.transform.Find("Raw_Sale");
            if (sale)
            {
                if (itemInfo.nSale != itemInfo.nPrice)
                {
                    sale.gameObject.SetActive(true);
                    float per = (1.0f - (int)itemInfo.nSale / (float)(int)itemInfo.nPrice) * 100.0f;
                    TextMeshProUGUI tm = sale.Find("TMP_Value").GetComponent<TextMeshProUGUI>();
                    tm.text = string.Format(LocalTextLoader.instance().get_string("ui_sale"), (int)per);
                }
                else
                {
                    sale.gameObject.SetActive(false);
                }
            }

            itemName = scroll.transform.Find("Image_PriceBG/TMP_Price").GetComponent<TextMeshProUGUI>();
            if (null != itemName)
            {
                // A row whose nSale is 0 shows the free label instead of a price.
                if (itemInfo.nSale == 0)
                {
                    itemName.text = LocalTextLoader.instance().get_string("ui_get_free");
                }
                else
                {
                    itemName.text = itemInfo.nSale.ToString();
                }
            }
        }

        m_goldList.go_position(_position);
    }

    /// <summary>
    /// Rebuilds the in-game item list. On the first build it scrolls to the start; later rebuilds
    /// restore the previous scroll position.
    /// </summary>
    private void refresh_item_list(bool _first = false)
    {
        if (null == m_itemList)
            return;

        // The position is read before initialize_list rebuilds the rows, so it can be put back at
        // the end.
        float curPos = m_itemList.get_position();

        // The row count includes closed entries and rows are filled by catalog index. Rows whose
        // InGame item is closed are not filled here.
        m_itemList.m_noOfItems = ItemInfoLoader.instance().m_items["InGameShop"].Count;
        m_itemList.initialize_list(true);

        Transform scrollItem = m_itemList.m_scrollContent.transform;
        for (int i = 0; i < ItemInfoLoader.instance().m_items["InGameShop"].Count; i++)
        {
            _ItemInfo itemShop = ItemInfoLoader.instance().m_items["InGameShop"][i];
            // fValue is the 1-based InGame number; for example, 4 reads InGame[3].
            int iiIndex = (int)itemShop.fValue - 1;
            _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["InGame"][iiIndex];

            if (!itemInfo.isOpen)
                continue;

            ScrollViewItem scroll = scrollItem.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == scroll)
                continue;

            scroll.m_index = i;
            // fValue2 is the bundle quantity shown as "x" + count and granted on purchase.
            scroll.m_count = (int)itemShop.fValue2;

            RawImage icon = scroll.transform.Find("Image_ItemBG/Raw_Item").GetComponent<RawImage>();
            if (null != icon)
            {
                icon.texture = BundleManager.instance().load_resource<Texture>("image", itemShop.strPicFile, "/03_Item/");
                icon.SetNativeSize();
            }

            TextMeshProUGUI itemName = scroll.transform.Find("TMP_Name").GetComponent<TextMeshProUGUI>();
            if(null != itemName)
                itemName.text = LocalTextLoader.instance().get_string(itemInfo.type + ".name" + itemInfo.id) + "x" + scroll.m_count;

            Text desc = scroll.transform.Find("Text_Desc").GetComponent<Text>();
            if (null != desc)
                desc.text = LocalTextLoader.instance().get_string(itemInfo.type + itemInfo.id);

            Text count = scroll.transform.Find("Image_Count/Text_Count").GetComponent<Text>();
            if (null != count)
                count.text = "x" + scroll.m_count;

            Transform countBG = scroll.transform.Find("Image_Count/RawImage");
            // The count badge background is shown only for bundles of exactly 5.
            countBG.gameObject.SetActive(scroll.m_count == 5);

            Text haveCount = scroll.transform.Find("Image_HaveCount/Text_Count").GetComponent<Text>();
            if (null != haveCount)
            {
                // Shows how many of the item the player owns, and 0 when DataManager has no record
                // of it.
                ItemUserData haveItem = DataManager.instance().m_userData.find_item(itemInfo.id, "InGame");
                if (haveItem != null)
                    haveCount.text = string.Format(LocalTextLoader.instance().get_string("ui_have_count"), (int)haveItem.cnt);
                else
                    haveCount.text = string.Format(LocalTextLoader.instance().get_string("ui_have_count"), 0);
            }

            Transform buyFree = scroll.transform.Find("Buy_Free");
            if(buyFree)
            {
                // An entry with nSale 0 shows the Buy_Free button and hides Buy and the price
                // block; any other entry shows Buy and its price.
                buyFree.gameObject.SetActive((int)itemShop.nSale == 0);
            }

            Transform buy = scroll.transform.Find("Buy");
            if (buy)
            {
                buy.gameObject.SetActive((int)itemShop.nSale != 0);
            }

            itemName = scroll.transform.Find("Image_PriceBG/TMP_Price").GetComponent<TextMeshProUGUI>();
            if (null != itemName)
            {
                itemName.transform.parent.gameObject.SetActive((int)itemShop.nSale != 0);
                itemName.text = string.Format("{0}", itemShop.nSale);
            }
        }

        if (_first)
            m_itemList.go_position(0);
        else
            m_itemList.set_position(curPos);
    }

    /// <summary>
    /// Shows or hides each package row by its catalog entry, sets its buy button from what the
    /// player owns, and lays out the visible rows: buyable ones first, owned ones after.
    /// </summary>
    public void refresh_hero_list(int _position = 0)
    {
        List<int> closeItem = new List<int>();
        List<int> openItem = new List<int>();
        Transform listContent = m_scrollRectPackage.transform.Find("ScrollContent");
        // The price block of the row named "7" is the template that gets copied onto the other
        // rows.
        Transform trPrice = m_scrollRectPackage.transform.Find("ScrollContent/7/Image_PriceBG");

        for (int i = 0; i < listContent.childCount; i++)
        {
            ScrollViewItem scroll = listContent.GetChild(i).GetComponent<ScrollViewItem>();
            // Each row's object name is parsed as its Package index, so row names must be
            // integers.
            int scrollIndex = int.Parse(scroll.name);
            _ItemInfo itemShop = ItemInfoLoader.instance().m_items["Package"][scrollIndex];

            // Closed packages are hidden and left out of both lists, so they take no slot in the
            // layout.
            if (!itemShop.isOpen)
            {
                scroll.gameObject.SetActive(false);
                continue;
            }

            scroll.gameObject.SetActive(true);

            // Every row except "7" gets a copy of the template price block placed at the
            // template's local transform.
            if (scroll.name != "7")
            {
                if (trPrice != null)
                {
                    GameObject goPrice = null;
                    // A copy made by an earlier refresh is reused, so an entry keeps one price block.
                    Transform made = scroll.transform.Find(trPrice.name + "(Clone)");
                    goPrice = made != null ? made.gameObject : GameObject.Instantiate(trPrice.gameObject);
                    goPrice.transform.SetParent(scroll.transform);
                    goPrice.transform.localPosition = trPrice.localPosition;
                    goPrice.transform.localScale = trPrice.localScale;
                    goPrice.transform.localRotation = trPrice.localRotation;
                    goPrice.SetActive(true);

                    TextMeshProUGUI tpPrice = goPrice.transform.Find("TMP_Price").GetComponent<TextMeshProUGUI>();

                    // The copied block has its icon hidden and shows a fixed text label instead of
                    // the template's price.
                    goPrice.transform.Find("Raw_Icon").gameObject.SetActive(false);

                    if (null != tpPrice)
                    {
                        tpPrice.gameObject.SetActive(true);
                        // One package pid gets the first label and every other pid gets the
                        // second.
                        if (itemShop.dicStat["pid"] == "wd.hdk.package3")
                        {
                            tpPrice.text = "14.9 元";
                        }
                        else
                        {
                            tpPrice.text = "29.8 元";
                        }
                    }

                }
            }

            Button btnBuy = scroll.transform.Find("Buy/Button_Buy").GetComponent<Button>();
            // Hero packages (cases 0, 1 and 9 for heroes 3, 4 and 5) are owned once the hero
            // record exists. Mercenary packages (cases 3, 4, 5, 7 and 8 for mercenaries 13, 14, 7,
            // 8 and 11) are owned only when the record's gLv is above 0. Cases 2, 6, 10 and 11
            // stay buyable.
            switch (scrollIndex)
            {
                case 0:
                    {
                        var parisian = DataManager.instance().get_unit_user_data(3, "Hero");
                        btnBuy.interactable = (parisian == null);
                        if (parisian == null)
                        {
                            closeItem.Add(i);
                        }
                        else
                        {
                            openItem.Add(i);
                        }
                    }
                    break;
                case 1:
                    {
                        var grandmaster = DataManager.instance().get_unit_user_data(4, "Hero");
                        btnBuy.interactable = (grandmaster == null);
                        if (grandmaster == null)
                        {
                            closeItem.Add(i);
                        }
                        else
                        {
                            openItem.Add(i);
                        }
                    }
                    break;
                case 2:
                    btnBuy.interactable = true;
                    closeItem.Add(i);
                    break;
                case 3:
                    {
                        var merc1 = DataManager.instance().get_unit_user_data(13, "Mercenary");
                        if (merc1 == null || merc1.gLv == 0)
                        {
                            btnBuy.interactable = true;
                            closeItem.Add(i);
                        }
                        else
                        {
                            btnBuy.interactable = false;
                            openItem.Add(i);
                        }
                    }
                    break;
                case 4:
                    {
                        var merc2 = DataManager.instance().get_unit_user_data(14, "Mercenary");
                        if (merc2 == null || merc2.gLv == 0)
                        {
                            btnBuy.interactable = true;
                            closeItem.Add(i);
                        }
                        else
                        {
                            btnBuy.interactable = false;
                            openItem.Add(i);
                        }
                    }
                    break;
                case 5:
                    {
                        var merc3 = DataManager.instance().get_unit_user_data(7, "Mercenary");
                        if (merc3 == null || merc3.gLv == 0)
                        {
                            btnBuy.interactable = true;
                            closeItem.Add(i);
                        }
                        else
                        {
                            btnBuy.interactable = false;
                            openItem.Add(i);
                        }
                    }
                    break;
                case 6:
                    btnBuy.interactable = true;
                    closeItem.Add(i);
                    break;
                case 7:
                    {
                        var merc4 = DataManager.instance().get_unit_user_data(8, "Mercenary");
                        if (merc4 == null || merc4.gLv == 0)
                        {
                            btnBuy.interactable = true;
                            closeItem.Add(i);
                        }
                        else
                        {
                            btnBuy.interactable = false;
                            openItem.Add(i);
                        }
                    }
                    break;
                case 8:
                    {
                        var merc5 = DataManager.instance().get_unit_user_data(11, "Mercenary");
                        if (merc5 == null || merc5.gLv == 0)
                        {
                            btnBuy.interactable = true;
                            closeItem.Add(i);
                        }
                        else
                        {
                            btnBuy.interactable = false;
                            openItem.Add(i);
                        }
                    }
                    break;
                case 9:
                    {
                        var amador = DataManager.instance().get_unit_user_data(5, "Hero");
                        btnBuy.interactable = (amador == null);
                        if (amador == null)
                        {
                            closeItem.Add(i);
                        }
                        else
                        {
                            openItem.Add(i);
                        }
                    }
                    break;
                case 10:
                    btnBuy.interactable = true;
                    closeItem.Add(i);
                    break;
                case 11:
                    btnBuy.interactable = true;
                    closeItem.Add(i);
                    break;
                default:
                    break;
            }
        }

        // The first slot's x for rows 450 apart centred on zero. For example, 12 children give
        // −(12 × 450) / 2 + 225 = −2475, and the last slot is at 2475.
        int halfSize = -(listContent.childCount * 450) / 2 + 225;

        int offset = 0;

        // Buyable rows take the first slots in child order, and owned rows continue from the same
        // offset after them.
        for (int i = 0; i < closeItem.Count; i++)
        {
            Vector3 pos = new Vector3(halfSize + (450 * offset), 0.0f);

            listContent.GetChild(closeItem[i]).localPosition = pos;

            offset++;
        }
        
        for (int i = 0; i < openItem.Count; i ++)
        {
            Vector3 pos = new Vector3(halfSize + (450 * offset), 0.0f);

            listContent.GetChild(openItem[i]).localPosition = pos;

            offset++;
        }
    }

    /// <summary>
    /// Loads the background, the Spine avatar and the name and description for one hero number, and
    /// refills m_listHeroMotion from the avatar's animations.
    /// </summary>
    private void update_hero(int heroIndex)
    {
        string heroName = "hero" + heroIndex;

        // Avatar BG
        m_rawAvatarBG.texture = BundleManager.instance().load_resource<Texture>("image", "HeroBG_" + heroIndex, "/Picture/");
        // The background is hidden when no texture is found for the hero.
        m_rawAvatarBG.gameObject.SetActive(m_rawAvatarBG.texture != null);

        // Avatar
        string avatarName = string.Format("H{0:D2}", heroIndex);
        // D2 pads the hero number to two digits, so hero 3 loads "H03" and hero 12 loads "H12".
        m_avatar.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", avatarName, "/Warrior/");
        // Initialize(true) rebuilds the skeleton from the new asset; SkeletonData is read only
        // after this call.
        m_avatar.Initialize(true);

        m_listHeroMotion.Clear();
        Spine.ExposedList<Spine.Animation> motionList = m_avatar.SkeletonData.Animations;
        for (int i = 0; i < motionList.Count; i++)
        {
            var data = motionList.Items[i];

            // idle, death and revive are left out, so a click never plays them.
            if (data.Name != "idle" && data.Name != "death" && data.Name != "revive")
                m_listHeroMotion.Add(data.Name);
        }

        // name
        m_name.text = LocalTextLoader.instance().get_string(heroName + ".name");

        // desc
        m_description.text = LocalTextLoader.instance().get_string(heroName + ".desc");
    }

    /// <summary>
    /// Shows the hero's level-0 stats, an optional bow attack and three skills. Each stat is scaled
    /// onto its slider by a fixed divisor.
    /// </summary>
    private void update_hero_info(int heroIndex)
    {
        string heroName = "hero" + heroIndex;
        _Fighter data = FighterInfoLoader.instance().get_data(heroName);

        _UnitStat status = data.stat;
        // Growth is applied at level 0 to a copy of the base stats held in status.
        data.add_growth_data(ref status, 0);

        // HP
        int heroLv = 0;
        // heroLv is fixed at 0; the check lowers it to the last index only when the array is
        // shorter than that.
        if (heroLv >= status.fHp.Length)
        {
            heroLv = status.fHp.Length - 1;
        }

        int hp = (int)status.fHp[heroLv];
        m_hp.text = hp.ToString();
        // HP is shown against 2000. For example, 1000 HP fills the slider halfway.
        m_sliderHP.value = hp / 2000.0f;

        // Attack
        if (status.fMapMax != null)
        {
            // When the stats have an fMapMax array, the attack range comes from fMap and fMapMax;
            // otherwise it comes from fAp and fApMax.
            heroLv = 0;
            if (heroLv >= status.fMap.Length)
            {
                heroLv = status.fMap.Length - 1;
            }

            int attackMin = (int)status.fMap[heroLv];
            int attackMax = (int)status.fMapMax[heroLv];
            m_attack.text = attackMin.ToString() + "~" + attackMax.ToString();
            // The slider uses the midpoint against 200. For example, a range of 40~60 gives 50 /
            // 200 = 0.25.
            m_sliderAttack.value = (attackMin + attackMax) * 0.5f / 200;
        }
        else
        {
            heroLv = 0;
            if (heroLv >= status.fAp.Length)
            {
                heroLv = status.fAp.Length - 1;
            }

            int attackMin = (int)status.fAp[heroLv];
            int attackMax = (int)status.fApMax[heroLv];
            m_attack.text = attackMin.ToString() + "~" + attackMax.ToString();
            m_sliderAttack.value = (attackMin + attackMax) * 0.5f / 200;
        }

        // Bow
        if(data.info.arrSkills.Length > 1)
        {
            // The bow row appears only when the second skill's weapon is "Arrow" and its funcs
            // hold an entry for its bullet; otherwise it is hidden.
            if(data.info.arrSkills[1].weapon == "Arrow")
            {
                if(data.info.arrSkills[1].funcs.ContainsKey(data.info.arrSkills[1].bullet))
                {
                    _FuncParam func = data.info.arrSkills[1].funcs[data.info.arrSkills[1].bullet];
                    int up = 0;
                    if (data.info.arrSkills[1].growth.ContainsKey("ap"))
                    {
                        // The growth index is capped at 0, so the bonus always comes from the
                        // first "ap" growth value.
                        int nSkillLv2 = data.info.arrSkills[1].growth["ap"].Length - 1;
                        if (nSkillLv2 > 0)
                            nSkillLv2 = 0;
                        up = (int)data.info.arrSkills[1].growth["ap"][nSkillLv2];
                    }

                    int bowMin = 0;
                    if (func.param.ContainsKey("aap"))
                    {
                        // The minimum uses "aap" when the bullet parameters have it, otherwise
                        // "ap"; the maximum always uses "ap_max". Both get the growth bonus.
                        bowMin = int.Parse(func.param["aap"][0]) + up;
                    }
                    else
                    {
                        bowMin = int.Parse(func.param["ap"][0]) + up;
                    }
                    int bowMax = int.Parse(func.param["ap_max"][0]) + up;
                    m_attackBow.text = bowMin.ToString() + "~" + bowMax.ToString();
                    m_sliderBow.value = (bowMin + bowMax) * 0.5f / 200;
                    m_bow.SetActive(true);
                }
                else
                {
                    m_bow.SetActive(false);
                }
            }
            else
            {
                m_bow.SetActive(false);
            }
        }
        else
        {
            m_bow.SetActive(false);
        }

        // DefencePion
        heroLv = 0;
        if (heroLv >= status.fDp.Length)
        {
            heroLv = status.fDp.Length - 1;
        }

        // Converts defence to damage reduction: 100 − 10000 / (100 + dp). For example, dp 100
        // gives 50% and dp 0 gives 0%.
        int percentage = (int)(100f - 10000f / (100f + status.fDp[heroLv]));
        m_defence.text = percentage + "%";
        m_sliderDefence.value = percentage / 100f;

        // MagicDefencePion
        heroLv = 0;

        if (heroLv >= status.fMdp.Length)
        {
            heroLv = status.fMdp.Length - 1;
        }

        // Magic defence uses the same formula, so an mdp of 25 gives 100 − 80 = 20%.
        percentage = (int)(100f - 10000f / (100f + status.fMdp[heroLv]));
        m_magicDefence.text = percentage + "%";
        m_sliderMagicDefence.value = percentage / 100f;

        // Move
        heroLv = 0;

        if (heroLv >= status.fSpeed.Length)
        {
            heroLv = status.fSpeed.Length - 1;
        }

        int nSpd = (int)status.fSpeed[heroLv];
        m_mobility.text = nSpd.ToString();
        // Speed is shown against 100, so a speed of 40 fills 0.4 of the slider.
        m_sliderMobility.value = nSpd / 100f;

        // Skill1
        m_skillIcon1.texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_" + heroName + "_1", "/03_Skill/");
        // Skill icon and text keys are built from the hero name and the skill number. For example,
        // hero 2's first skill uses "icon_skill_hero2_1" and "hero2.skill1".
        m_skillName1.text = LocalTextLoader.instance().get_string(heroName + ".skill1");
        m_skillType1.text = LocalTextLoader.instance().get_string(heroName + ".skill1_type");
        m_skillDesc1.text = LocalTextLoader.instance().get_string(heroName + ".skill1_detail");

        // Skill2
        m_skillIcon2.texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_" + heroName + "_2", "/03_Skill/");
        m_skillName2.text = LocalTextLoader.instance().get_string(heroName + ".skill2");
        m_skillType2.text = LocalTextLoader.instance().get_string(heroName + ".skill2_type");
        m_skillDesc2.text = LocalTextLoader.instance().get_string(heroName + ".skill2_detail");

        // Skill3
        m_skillIcon3.texture = BundleManager.instance().load_resource<Texture>("image", "icon_skill_" + heroName + "_3", "/03_Skill/");
        m_skillName3.text = LocalTextLoader.instance().get_string(heroName + ".skill3");
        m_skillType3.text = LocalTextLoader.instance().get_string(heroName + ".skill3_type");
        m_skillDesc3.text = LocalTextLoader.instance().get_string(heroName + ".skill3_detail");
    }
}
