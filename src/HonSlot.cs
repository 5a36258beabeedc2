/*
 * Drives one summon slot button: its icon, cost, grade stars, lock and a per-slot summon counter
 * capped at 7. One of two init overloads fills the slot from item data and decides whether it is
 * disabled, and both leave the button off. update_cost is then called with the current cost pool
 * and turns the button on when the slot is enabled, affordable and under the cap. on_summon and
 * on_clear_summon move the counter that on_set_count shows, and tapping a disabled slot shows a
 * ticker message chosen by whether the lock is showing.
 */
using UnityEngine;
using UnityEngine.UI;

public class HonSlot : MonoBehaviour
{
    public RawImage m_rawIcon = null;
    public Text m_cost = null;
    public GameObject[] m_stars;
    public Image m_imgProg = null;
    public Image m_countBG = null;
    public Text m_count = null;
    public Button m_button = null;
    public GameObject m_disable = null;
    public GameObject m_lock = null;

    [HideInInspector]
    public string m_hon = string.Empty;
    [HideInInspector]
    public int m_honCost = 0;
    [HideInInspector]
    public int m_summonCount = 0;

    bool m_isDisabled = false;

    // Use this for initialization
    void Start()
    {

    }

    public void init(UnitUserData pet, int _level)
    {
        _ItemInfo info = ItemInfoLoader.instance().find_item_by_id(pet.id, pet.type);

        // A level past the item's level list leaves icon, cost and stars untouched, though the
        // enable state below is still set.
        if (info.levels.Count > _level)
        {
            _ItemLevel item_level = info.levels[_level];
            // The level's "Hon" entry is parsed as the item id of the Hon to show.
            UnitUserData userdata = DataManager.instance().get_unit_user_data(int.Parse(item_level.dicInfo["Hon"]), "Hon", true);
            _ItemInfo coreinfo = ItemInfoLoader.instance().find_item_by_id(userdata.id, userdata.type);

            // An id of 0 or less counts as no matching Hon, so nothing is drawn.
            if (coreinfo.id > 0)
            {
                // m_hon is the key for this Hon; e.g. id 12 gives "mon12".
                m_hon = "mon" + coreinfo.id;
                m_rawIcon.texture = BundleManager.instance().load_resource<Texture>("image", coreinfo.strPicFile, "/Picture/");
                m_cost.text = coreinfo.dicStat["cost"];
                m_honCost = int.Parse(coreinfo.dicStat["cost"]);
                // The first grade stars are shown; e.g. grade 3 with five star objects turns on
                // stars 0 to 2.
                for (int i = 0; i < m_stars.Length; i++)
                {
                    m_stars[i].gameObject.SetActive(i < coreinfo.grade);
                }
            }
        }

        // The slot is usable for levels up to the pet's gLv; e.g. gLv 2 enables levels 0, 1 and 2.
        if (pet.gLv + 1 > _level)
        {

            m_isDisabled = false;
            m_cost.color = Color.white;
        }
        else
        {
            m_isDisabled = true;
            m_cost.color = Color.gray;
        }
        // The button always starts off, and update_cost is what turns it on.
        m_button.interactable = false;
        m_disable.SetActive(true);
        m_lock.SetActive(false);
    }


    public void init(int _limit, int _level)
    {
        UnitUserData userdata = null;

        int honIndex = Globals.instance().get_hon_index(_level);
        // A honIndex of 0 or less means no Hon for this level: nothing is drawn and userdata stays
        // null, which keeps the slot disabled.
        if (honIndex > 0)
        {
            _ItemInfo coreinfo = ItemInfoLoader.instance().find_item_by_id(honIndex, "Hon");

            if (coreinfo.id > 0)
            {
                m_hon = "mon" + coreinfo.id;
                m_rawIcon.texture = BundleManager.instance().load_resource<Texture>("image", coreinfo.strPicFile, "/Picture/");
                m_cost.text = coreinfo.dicStat["cost"];
                m_honCost = int.Parse(coreinfo.dicStat["cost"]);
                for (int i = 0; i < m_stars.Length; i++)
                {
                    m_stars[i].gameObject.SetActive(i < coreinfo.grade);
                }
            }

            userdata = DataManager.instance().get_unit_user_data(honIndex, "Hon", true);
        }

        if (m_countBG)
        {
            m_countBG.gameObject.SetActive(false);
        }

        // Unlike the pet overload, this one resets the counter and hides the count badge.
        m_summonCount = 0;

        if (_limit > _level && userdata != null)
        {
            m_lock.SetActive(false);
            m_isDisabled = false;
            m_cost.color = Color.white;
        }
        else
        {
            // The lock shows only once the level has reached the limit; a slot below the limit
            // without user data is disabled but unlocked, which changes the message in
            // on_btn_disable.
            m_lock.SetActive(_limit <= _level);
            m_isDisabled = true;
            m_cost.color = Color.gray;
        }
        m_button.interactable = false;
        m_disable.SetActive(true);
    }

    public void update_cost(int _cost)
    {
        if (m_isDisabled)
            return;

        // E.g. a pool of 5 enables a slot costing 4 while fewer than 7 summons were made; at 7 the
        // button stays off whatever the pool.
        if (_cost >= m_honCost && m_summonCount < 7)
        {
            m_button.interactable = true;
            m_disable.SetActive(false);
        }
        else
        {
            m_button.interactable = false;
            m_disable.SetActive(true);
        }
    }

    public void on_btn_disable()
    {
        if (m_isDisabled)
        {
            if (m_lock.activeSelf)
            {
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_need_hon_slot_upgrade"));
            }
            else
            {
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_need_available_hon_change"));
            }
        }
    }

    public void on_set_count(int _count)
    {
        // The badge hides at a count of zero.
        m_countBG.gameObject.SetActive(_count != 0);
        m_count.text = _count.ToString();

        // Reaching 7 turns the button off at once, without waiting for the next update_cost.
        if (_count >= 7)
        {
            m_button.interactable = false;
            m_disable.SetActive(true);
            m_count.color = Color.red;
        }
        else
        {
            m_count.color = Color.white;
        }
    }

    public void on_summon()
    {
        // The counter is not capped here; past 7 the button simply stays off.
        ++m_summonCount;
        on_set_count(m_summonCount);
    }

    public void on_clear_summon()
    {
        m_summonCount = 0;
        on_set_count(m_summonCount);
    }
}
