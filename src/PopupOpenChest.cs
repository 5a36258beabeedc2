/*
 * Runs the chest-opening popup for a Gacha item index. on_start hides the popup for a negative
 * index; otherwise it resets the cards, sets the title and box skeleton by chest level and rolls
 * the rewards. co_start drops the box in, then opens it automatically for index 0, or enables the
 * box button and later shows a finger hint. Opening grants the rewards once, to user data or
 * through the caller's callback, and co_open_box deals one card per reward before the close button
 * returns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using Spine.Unity;
using Spine;

public class PopupOpenChest : PopupBase
{
    public TextMeshProUGUI m_title;
    public Transform m_body;
	public GameObject m_btnClose;
	public SkeletonGraphic m_spineBox;
    public Button m_btnBox;
	public SkeletonGraphic[] m_spineCard;
    public ItemCard[] m_itemCard;
    public GameObject m_spineFinger;
    /// <summary>
    /// Indexed by chest level 1 to 5, so entry 0 is never read, and entry 5 serves every index from
    /// 4 up.
    /// </summary>
    string[] m_names = new string[] { string.Empty, "box_lv1", "box_lv2", "box_lv3", "box_lv4-2", "box_lv4-3" };
    
    bool m_isOpened;
    List<ItemUserData> m_rewards;
    UnityEngine.Events.UnityAction<List<ItemUserData>> m_callback;

    [HideInInspector]
    public ObscuredInt m_itemIndex = -1;

    static PopupOpenChest s_instance = null;

    public static PopupOpenChest instance()
    {
        return s_instance;
    }

    void Awake()
    {
        s_instance = this;
    }

    // Use this for initialization
    void Start () 
	{
	
	}

    void OnEnable()
    {

    }

    void OnDisable()
    {
        // Resetting to -1 makes on_btn_open_box ignore presses after the popup closes.
        m_itemIndex = -1;
    }

    public void on_start(ObscuredInt _index, UnityEngine.Events.UnityAction<List<ItemUserData>> _callback)
    {
        if(_index < 0)
        {            
            gameObject.SetActive(false);
            return;
        }

        m_itemIndex = _index;
        m_callback = _callback;
        
        gameObject.SetActive(true);
        
        m_isOpened = false;
        m_spineFinger.SetActive(false);

        m_btnClose.SetActive(true);
        for(int i = 0; i < m_spineCard.Length; i++)
        {
            m_spineCard[i].transform.parent.localPosition = new Vector3(0, 80.0f);
            m_spineCard[i].transform.parent.gameObject.SetActive(false);
        }

        // Index 0 gives level 1, "chest_1" and "box_lv1"; index 6 is capped to level 5.
        int chestLevel = m_itemIndex + 1;
        if (chestLevel > 5) chestLevel = 5;
        m_title.text = LocalTextLoader.instance().get_string("chest_" + chestLevel);

        string sz_ani = m_names[chestLevel];
        m_spineBox.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("common", sz_ani, "/Ani_Spine/UI/");
        m_spineBox.Initialize(true);

        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["Gacha"][m_itemIndex];
        // Rewards are rolled here, before the player opens the box, and granted unchanged later.
        m_rewards = itemInfo.get_reward();


        m_btnBox.enabled = false;
        StartCoroutine(co_start());
    }

    IEnumerator co_start()
    {
        // The box starts at y 1400 and stays off for one frame before its enter animation; a frame
        // later it is moved to the origin.
        m_spineBox.transform.localPosition = new Vector3(-6, 1400.0f);
        m_spineBox.gameObject.SetActive(false);
        yield return null;
        m_spineBox.gameObject.SetActive(true);
        m_spineBox.AnimationState.SetAnimation(0, "enter", false);

        yield return null;
        m_spineBox.transform.localPosition = Vector3.zero;
        m_spineBox.AnimationState.AddAnimation(0, "idle", true, 0);

        yield return new WaitForSeconds(1.0f);

        //무료, 자동열기
        if(m_itemIndex == 0)
        {
            on_btn_open_box();
            yield break;
        }

        // Presses on the box work only from here on; the hint appears two seconds later if the box
        // is still closed.
        m_btnBox.enabled = true;

        yield return new WaitForSeconds(2.0f);
        if (m_isOpened == false)
        {
            m_spineFinger.SetActive(true);
        }
    }

    public void on_btn_open_box()
    {
        if (m_itemIndex < 0) return;
        
        m_btnBox.enabled = false;
        m_isOpened = true;
        m_spineFinger.SetActive(false);
        m_btnClose.SetActive(false);

        // Without a callback the rewards go straight into user data and are saved; a callback is
        // cleared after one call, so it cannot run twice.
        if (m_callback == null)
        {
            DataManager.instance().m_userData.add_item(m_rewards);
            DataManager.instance().save_etc();
        }
        else
        {
            m_callback(m_rewards);
            m_callback = null; 
        }

        // For the free chest (index 0), the lobby timer is saved when present and the FreeChest
        // entry is set to "0".
        if (m_itemIndex == 0)
        {
            if (SceneLobby.instance().m_freeChestTime)
            {
                SceneLobby.instance().m_freeChestTime.on_save();
            }
            //  무료 상자까기 무효화..다음 날 까질수 있게
            DataManager.instance().m_userData.m_seure["FreeChest"] = "0";
            DataManager.instance().save_etc_data3(true);
        }

        StartCoroutine(co_open_box());
    }

    IEnumerator co_open_box()
    {
        m_spineBox.AnimationState.SetAnimation(0, "open", false);
        SoundPool.instance().play_sound("UI_item_BOX_1-1");

        yield return new WaitForSeconds(0.5f);

        int count = m_rewards.Count;
        // Cards are centered on x 0: with 3 rewards the gap is 72 and fStart is -1, so nx is -172,
        // 0 and 172. One reward lands at 0. Both card arrays need at least as many entries as
        // there are rewards.
        int gap = (6 - count) * 24;
	    float fStart = -(count - 1) * 0.5f;

        for (int i = 0; i < count; i++)
        {
            ItemUserData itemData = m_rewards[i];
            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(itemData.id, itemData.type);
            // A reward with no known item is skipped, which leaves its slot hidden while later
            // cards keep their positions.
            if(itemInfo.id <= 0)
            {

            	continue;
            }


            m_spineBox.AnimationState.SetAnimation(0, "hit", false);

            m_itemCard[i].gameObject.SetActive(false);
            m_spineCard[i].transform.parent.gameObject.SetActive(true);
            m_spineCard[i].AnimationState.SetAnimation(0, "enter", false);
            SoundPool.instance().play_sound("UI_item_BOX_1-2");

            yield return null;
            m_itemCard[i].gameObject.SetActive(true);

            // Each card flies from (0, 80), where on_start placed it, up through half its target x
            // at y 240, and lands at (nx, 0) in 0.45 s.
            float nx = (100 + gap) * (fStart + i);
            Vector3[] aPath = new Vector3[3];
            
            aPath[0] = new Vector3(0.0f, 80.0f);
            aPath[1] = new Vector3(nx * 0.5f, 240.0f);
            aPath[2] = new Vector3(nx, 0.0f);
            m_spineCard[i].transform.parent.DOLocalPath(aPath, 0.45f, PathType.Linear);

            m_itemCard[i].init(itemData);

            yield return new WaitForSeconds(0.5f);
        }

        m_spineBox.AnimationState.SetAnimation(0, "open_idle", true);

        yield return new WaitForSeconds(0.5f);
        
        m_btnClose.SetActive(true);
    }
    
    public void on_btn_close()
    {
        // Closing the free chest clears the shop's open flag before the popup manager closes the
        // popup.
        if (m_itemIndex == 0)
        {
            PopupShop.m_isOpenFreeChest = false;
        }
        PopupManager.instance().on_close_one_popup();
    }
}
