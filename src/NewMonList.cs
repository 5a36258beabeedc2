/*
 * Keeps a list of monster keys shown in a dynamic scroll view and rebuilds that view on every add
 * or remove. Each rebuild sets the item count and re-initializes the list. It then pairs each item
 * with the key at the same index to set its icon and a click handler that opens the monster info
 * popup.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

public class NewMonList : MonoBehaviour
{
    public DynamicScrollView m_newMonList = null;

    [HideInInspector]
    public List<string> m_curMonList = new List<string>();

    [HideInInspector]
    public string m_key = null;

    public void add_new_monster(string _key)
    {
        // Duplicates are allowed, and each one adds another item.
        m_curMonList.Add(_key);

        update_ui();
    }

    public void remove_new_monster(string _key)
    {
        // List.Remove drops only the first matching key and does nothing when the key is absent,
        // but the view is rebuilt either way.
        m_curMonList.Remove(_key);

        update_ui();
    }

    public void show_monster_info(string _key)
    {
        Transform popup = KgGameLogic.instance().m_scenePlay.show_popup("popupMonInfo", true, false, true, null);
        if (popup != null)
        {
            PopupOneMonInfo oneMon = popup.GetComponent<PopupOneMonInfo>();
            oneMon.set_key(_key);
        }
    }

    void update_ui()
    {
        m_newMonList.m_noOfItems = m_curMonList.Count;
        m_newMonList.initialize_list(true);

        Transform scroll = m_newMonList.m_scrollContent.transform;
        // Child i is matched to m_curMonList[i], so the content's item children must be in list
        // order.
        for (int i = 0; i < scroll.childCount; ++i)
        {
            ScrollViewItem scroll_item = scroll.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == scroll_item)
                continue;

            scroll_item.m_index = i;
            string key = m_curMonList[i];
            _Fighter data = FighterInfoLoader.instance().get_data(key);

            // A key whose loaded fighter data has a different id leaves that item showing whatever
            // it already had.
            if (data.id != key)
                continue;

            Image img_icon = scroll_item.transform.Find("imgIcon").GetComponent<Image>();
            if (null != img_icon)
            {
                img_icon.sprite = BundleManager.instance().load_resource<Sprite>("image", "Icon_" + key, "/Picture/");
            }

            Button bt = scroll_item.transform.Find("imgBG").GetComponent<Button>();
            if (null != bt)
            {
                string curKey = key;
                // Old listeners are cleared so a reused item does not keep handlers from earlier
                // rebuilds.
                bt.onClick.RemoveAllListeners();
                bt.onClick.AddListener(() => { show_monster_info(curKey); });
            }
        }
    }
}
