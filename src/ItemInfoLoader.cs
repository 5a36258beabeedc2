/*
 * Loads the item table from an encrypted XML resource into m_items, which maps each item's type
 * string to that type's items in file order, and answers lookups by id and counts by type. The
 * first call to instance() creates a GameObject carrying this component. Its Awake runs load_item,
 * then replaces fValue and fValue2 for Gem ids 3 to 7, then calls set_iap_info to publish Gem and
 * Package entries that have a pid stat into IapManager.s_productInfo. While parsing, level
 * attributes named Pet or Hon write a back-link into an item loaded earlier, so element order in
 * the file matters.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml;
using System.Globalization;

public class ItemInfoLoader : StaticObject
{
    private static ItemInfoLoader s_instance;
    /// <summary>
    /// Set by OnDestroy and never reset here, so once the component is destroyed, instance()
    /// returns null for the rest of the run instead of building a new loader.
    /// </summary>
    private static bool s_appIsQuitting = false;

	[HideInInspector]
	public Dictionary<string, List<_ItemInfo>> m_items = new Dictionary<string, List<_ItemInfo>>();


    /// <summary>
    /// Creates the loader lazily; AddComponent triggers Awake, so the table is loaded and the Gem
    /// overrides and IAP registration are done before the first caller gets the instance.
    /// </summary>
    public static ItemInfoLoader instance()
    {
        if (s_appIsQuitting)
        {
            return null;
        }

        if (null == s_instance)
        {
            GameObject obj = new GameObject();
            obj.name = "ItemInfoLoader";

            s_instance = obj.AddComponent(typeof(ItemInfoLoader)) as ItemInfoLoader;
        }

        return s_instance;
    }

	void Awake ()
	{
        _Awake();

        load_item();

        // Requires at least one item of type Gem in the data; otherwise the indexer throws
        // KeyNotFoundException and the rest of Awake, including set_iap_info, does not run.
        List<_ItemInfo> infos = m_items["Gem"];
        for (int i = 0; i < infos.Count; i++)
        {
            _ItemInfo one = infos[i];
            // Hard-coded values for Gem ids 3 to 7 replace whatever value and value2 attributes
            // the XML gave them; other Gem ids keep their loaded values.
            if (one.id == 3)
            {
                one.fValue = 800;
                one.fValue2 = 250;
            }
            if (one.id == 4)
            {
                one.fValue = 2300;
                one.fValue2 = 800;
            }
            if (one.id == 5)
            {
                one.fValue = 4700;
                one.fValue2 = 1800;
            }
            if (one.id == 6)
            {
                one.fValue = 12000;
                one.fValue2 = 8000;
            }
            if (one.id == 7)
            {
                one.fValue = 30000;
                one.fValue2 = 20000;
            }

            // Stores the edited entry back at its index, so the list holds the new values whether
            // _ItemInfo is a class or a struct.
            infos[i] = one;
        }

        // Runs after the Gem overrides, so the entries placed into IapManager.s_productInfo are
        // read from the list after it has been updated.
        set_iap_info();
    }

    void OnDestroy()
    {
        s_appIsQuitting = true;
    }

	/// <summary>
	/// Rebuilds m_items from scratch; each root/item element becomes one _ItemInfo that is appended
	/// to the list for its type attribute. A malformed number makes int.Parse or float.Parse throw,
	/// and that stops the whole load.
	/// </summary>
	public void load_item()
	{
		m_items.Clear ();

		XmlDocument xml = new XmlDocument();
        // A null resolver stops XmlDocument from fetching external DTDs or entities while parsing
        // the resource text.
        xml.XmlResolver = null;
        xml.LoadXml(Helper.getTextFromEncryptedResource("common/Data/itemData", "itemData"));
		XmlNodeList items = xml.SelectNodes ("root/item");

        for (int i = 0; i < items.Count; ++i)
        {
            _ItemInfo one;
            one = new _ItemInfo();
            // Defaults for attributes that may be absent: an item is open unless open is present
            // and not exactly "true", and the price, sale and value fields start at zero.
            // Unrecognised attribute names are ignored.
            one.isOpen = true;
            one.nPrice = 0;
            one.nSale = 0;
            one.fValue = 0;
            one.fValue2 = 0;

            XmlNode item = items[i];
            XmlAttributeCollection atts = item.Attributes;
            for (int j = 0; j < atts.Count; ++j)
            {
                XmlAttribute att = atts[j];
                if (att.Name == "id")
                    one.id = int.Parse(att.InnerText);
                else if (att.Name == "type")
                    one.type = att.InnerText;
                else if (att.Name == "name")
                    one.strName = att.InnerText;
                else if (att.Name == "open")
                    one.isOpen = att.InnerText == "true";
                else if (att.Name == "price")
                    one.nPrice = int.Parse(att.InnerText);
                else if (att.Name == "sale")
                    one.nSale = int.Parse(att.InnerText);
                else if (att.Name == "pic")
                    one.strPicFile = att.InnerText;
                else if (att.Name == "value")
                    one.fValue = float.Parse(att.InnerText, CultureInfo.InvariantCulture);
                else if (att.Name == "value2")
                    one.fValue2 = float.Parse(att.InnerText, CultureInfo.InvariantCulture);
            }

            // A missing or zero sale price falls back to the full price; for example, price="500"
            // with no sale attribute gives nSale 500.
            if (one.nSale == 0)
                one.nSale = one.nPrice;

            // All stat children are merged into one dicStat, with a later duplicate attribute
            // overwriting an earlier one. grade goes to its own field instead, and dicStat stays
            // null when the item has no stat element.
            XmlNodeList stats = item.SelectNodes("stat");
            if (stats.Count > 0)
            {
                one.dicStat = new Dictionary<string, string>();
                for (int j = 0; j < stats.Count; ++j)
                {
                    XmlNode stat = stats[j];

                    XmlAttributeCollection atts2 = stat.Attributes;
                    for (int k = 0; k < atts2.Count; ++k)
                    {
                        XmlAttribute att = atts2[k];
                        if (att.Name == "grade")
                            one.grade = int.Parse(att.InnerText);
                        else
                            one.dicStat[att.Name] = att.InnerText;
                    }
                }
            }

            XmlNodeList levels = item.SelectNodes("level");
            if (levels.Count > 0)
            {
                one.levels = new List<_ItemLevel>();
                for (int j = 0; j < levels.Count; ++j)
                {
                    XmlNode level = levels[j];

                    _ItemLevel _iLevel = new _ItemLevel();
                    _iLevel.dicInfo = new Dictionary<string, string>();

                    XmlAttributeCollection atts2 = level.Attributes;
                    for (int k = 0; k < atts2.Count; ++k)
                    {
                        XmlAttribute att = atts2[k];
                        if (att.Name == "level")
                            _iLevel.level = int.Parse(att.InnerText);
                        else if (att.Name == "money")
                            _iLevel.money = int.Parse(att.InnerText);
                        else if (att.Name == "cash")
                            _iLevel.cash = int.Parse(att.InnerText);
                        else
                        {
                            // Every attribute that is not level, money or cash is kept as text in
                            // dicInfo, including the Pet and Hon links handled below.
                            _iLevel.dicInfo[att.Name] = att.InnerText;

                            //  hon item -> mon item
                            if (att.Name == "Pet" || att.Name == "Hon")
                            {
                                // Only finds items that appear earlier in the file, because
                                // m_items is filled in document order; a link to a later item gets
                                // -1 and is silently skipped.
                                int index = find_item_index_by_id(int.Parse(att.InnerText), att.Name);
                                if (index >= 0)
                                {
                                    // Back-link: if an item of type T with id 12 has a level with
                                    // Pet="3", then Pet item 3 gets dicStat["T"] = "12". The
                                    // target needs dicStat, which exists only when it had at least
                                    // one stat element, and a later linking item of the same type
                                    // overwrites the earlier value.
                                    m_items[att.Name][index].dicStat[one.type] = one.id.ToString();
                                }
                            }
                        }
                    }

                    // Each level always gets its own buff and subItem lists, empty when there are
                    // no such children, so consumers can iterate them without null checks.
                    XmlNodeList buffs = level.SelectNodes("buff");
                    _iLevel.buff = new List<_UpgradeBuff>();
                    for (int k = 0; k < buffs.Count; ++k)
                    {
                        XmlNode buf = buffs[k];
                        _UpgradeBuff _buff = new _UpgradeBuff();
                        _buff.dicStat = new Dictionary<string, string[]>();
                        // skill stays -1 when the buff has no skill attribute. target, id and
                        // every other attribute are split on ':'; for example, atk="10:20" becomes
                        // ["10","20"].
                        _buff.skill = -1;

                        XmlAttributeCollection atts3 = buf.Attributes;
                        for (int l = 0; l < atts3.Count; ++l)
                        {
                            XmlAttribute att = atts3[l];
                            if (att.Name == "target")
                                _buff.target = att.InnerText.Split(':');
                            else if (att.Name == "id")
                                _buff.id = att.InnerText.Split(':');
                            else if (att.Name == "skill")
                                _buff.skill = int.Parse(att.InnerText);
                            else
                                _buff.dicStat[att.Name] = att.InnerText.Split(':');
                        }
                        _iLevel.buff.Add(_buff);
                    }

                    XmlNodeList items2 = level.SelectNodes("item");
                    _iLevel.subItem = new List<_UpgradeNeedItem>();
                    for (int k = 0; k < items2.Count; ++k)
                    {
                        XmlNode item2 = items2[k];
                        _UpgradeNeedItem _subItem = new _UpgradeNeedItem();
                        XmlAttributeCollection atts3 = item2.Attributes;
                        for (int l = 0; l < atts3.Count; ++l)
                        {
                            XmlAttribute att = atts3[l];
                            if (att.Name == "id")
                                _subItem.id = int.Parse(att.InnerText);
                            else if (att.Name == "type")
                                _subItem.type = att.InnerText;
                            else if (att.Name == "count")
                                _subItem.amount = int.Parse(att.InnerText);
                        }
                        _iLevel.subItem.Add(_subItem);
                    }

                    one.levels.Add(_iLevel);
                }
            }

            // If there are several upgrade elements, they fold into one upgradeInfo, with later
            // attribute values overwriting earlier ones.
            XmlNodeList up_list = item.SelectNodes("upgrade");
            if (up_list.Count > 0)
            {
                one.upgradeInfo = new _ItemUpgradeInfo();
                for (int j = 0; j < up_list.Count; ++j)
                {
                    XmlNode up = up_list[j];
                    XmlAttributeCollection atts2 = up.Attributes;
                    for (int k = 0; k < atts2.Count; ++k)
                    {
                        XmlAttribute att = atts2[k];
                        if (att.Name == "id")
                            one.upgradeInfo.id = int.Parse(att.InnerText);
                        else if (att.Name == "type")
                            one.upgradeInfo.type = att.InnerText;
                        else if (att.Name == "money")
                            one.upgradeInfo.money = int.Parse(att.InnerText);
                        else if (att.Name == "cash")
                            one.upgradeInfo.cash = int.Parse(att.InnerText);
                        else if (att.Name == "percent")
                            one.upgradeInfo.percent = float.Parse(att.InnerText, CultureInfo.InvariantCulture);
                    }
                }

                // Reads the item element's own direct item children, the same nodes that fill
                // one.subItem below, but only one level deep and without nested children.
                XmlNodeList items3 = item.SelectNodes("item");
                one.upgradeInfo.subItem = new List<_SubItem>();
                for (int j = 0; j < items3.Count; ++j)
                {
                    XmlNode item2 = items3[j];
                    _SubItem _subs = new _SubItem();
                    // percent defaults to 100 when the element does not give one; count and max
                    // stay at their defaults.
                    _subs.percent = 100;
                    XmlAttributeCollection atts3 = item2.Attributes;
                    for (int k = 0; k < atts3.Count; ++k)
                    {
                        XmlAttribute att = atts3[k];
                        if (att.Name == "id")
                            _subs.id = int.Parse(att.InnerText);
                        else if (att.Name == "type")
                            _subs.type = att.InnerText;
                        else if (att.Name == "count")
                            _subs.count = int.Parse(att.InnerText);
                        else if (att.Name == "max")
                            _subs.max = int.Parse(att.InnerText);
                        else if (att.Name == "percent")
                            _subs.percent = float.Parse(att.InnerText, CultureInfo.InvariantCulture);
                    }
                    one.upgradeInfo.subItem.Add(_subs);
                }
            }

            XmlNodeList items4 = item.SelectNodes("item");
            if (items4.Count > 0)
            {
                one.subItem = new List<_SubItem>();
                for (int j = 0; j < items4.Count; ++j)
                {
                    XmlNode item2 = items4[j];
                    _SubItem _subs = new _SubItem();
                    _subs.percent = 100;
                    XmlAttributeCollection atts3 = item2.Attributes;
                    for (int k = 0; k < atts3.Count; ++k)
                    {
                        XmlAttribute att = atts3[k];
                        if (att.Name == "id")
                            _subs.id = int.Parse(att.InnerText);
                        else if (att.Name == "type")
                            _subs.type = att.InnerText;
                        else if (att.Name == "count")
                            _subs.count = int.Parse(att.InnerText);
                        else if (att.Name == "max")
                            _subs.max = int.Parse(att.InnerText);
                        else if (att.Name == "percent")
                            _subs.percent = float.Parse(att.InnerText, CultureInfo.InvariantCulture);
                    }
                    // Descends into any item elements nested under this one, building a tree whose
                    // depth follows the XML nesting.
                    load_sub_item_xml(ref _subs, item2);
                    one.subItem.Add(_subs);
                }
            }

            // Groups the item by type; a type's list is created the first time an item of that
            // type appears.
            if (!m_items.ContainsKey(one.type))
            {
                m_items[one.type] = new List<_ItemInfo>();
            }
            m_items[one.type].Add(one);
        }
	}

    /// <summary>
    /// Recursively fills _subItem.subItem from the item children of nodeItem, using the same
    /// attribute rules and the default percent of 100. It leaves subItem unset on leaves. Because
    /// the parameter is passed by ref, the assignment reaches the caller's variable even when
    /// _SubItem is a value type.
    /// </summary>
    public void load_sub_item_xml(ref _SubItem _subItem, XmlNode nodeItem)
    {
        XmlNodeList subNodes = nodeItem.SelectNodes("item");
        if (subNodes.Count > 0)
        {
            _subItem.subItem = new List<_SubItem>();
            for (int i = 0; i < subNodes.Count; ++i)
            {
                XmlNode item2 = subNodes[i];
                _SubItem _subs = new _SubItem();
                _subs.percent = 100;
                XmlAttributeCollection atts3 = item2.Attributes;
                for (int k = 0; k < atts3.Count; ++k)
                {
                    XmlAttribute att = atts3[k];
                    if (att.Name == "id")
                        _subs.id = int.Parse(att.InnerText);
                    else if (att.Name == "type")
                        _subs.type = att.InnerText;
                    else if (att.Name == "count")
                        _subs.count = int.Parse(att.InnerText);
                    else if (att.Name == "max")
                        _subs.max = int.Parse(att.InnerText);
                    else if (att.Name == "percent")
                        _subs.percent = float.Parse(att.InnerText, CultureInfo.InvariantCulture);
                }
                load_sub_item_xml(ref _subs, item2);
                _subItem.subItem.Add(_subs);
            }
        }
    }

    /// <summary>
    /// Maps each Gem and Package entry that has a pid key in dicStat to IapManager.s_productInfo
    /// under that pid; if two entries share a pid, the later one wins. Both type keys must exist in
    /// m_items or the indexer throws.
    /// </summary>
    public void set_iap_info()
    {
        List<_ItemInfo> gems = null;
        _ItemInfo gem0;

        gems = m_items["Gem"];
        for(int i=0; i<gems.Count; i++)
        {
            gem0 = gems[i];
            if (gem0.dicStat != null)
            {
                if (gem0.dicStat.ContainsKey("pid"))
                {
                    IapManager.s_productInfo[gem0.dicStat["pid"]] = gem0;
                }
            }
        }

        gems = m_items["Package"];
        for (int i = 0; i < gems.Count; i++)
        {
            gem0 = gems[i];
            if (gem0.dicStat != null)
            {
                if (gem0.dicStat.ContainsKey("pid"))
                {
                    IapManager.s_productInfo[gem0.dicStat["pid"]] = gem0;
                }
            }
        }
    }


    /// <summary>
    /// Linear search for the first item with the given id within a type; returns -1 when the type
    /// is unknown or no item matches.
    /// </summary>
    int find_item_index_by_id(int _id, string _type)
    {
        if (m_items.ContainsKey(_type))
        {
            List<_ItemInfo> db = m_items[_type];
            for(int i=0; i<db.Count; i++)
            {
                if (db[i].id == _id)
                    return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns the first item of the given type with a matching id.
    /// </summary>
    public _ItemInfo find_item_by_id(int _id, string _type)
    {
        if (m_items.ContainsKey(_type))
        {
            List<_ItemInfo> db = m_items[_type];
            for (int i = 0; i < db.Count; i++)
            {
                _ItemInfo one = db[i];
                if (one.id == _id)
                    return one;
            }
        }
        // A miss returns a newly constructed _ItemInfo instead of null, so callers must detect a
        // miss from its fields.
        return new _ItemInfo();
    }

    /// <summary>
    /// Same search as the overload above, taking the id and type from the given item and returning
    /// the stored entry, not the argument.
    /// </summary>
    public _ItemInfo find_item_by_id(_ItemInfo _item)
    {
        if(m_items.ContainsKey(_item.type))
        {
            List<_ItemInfo> db = m_items[_item.type];
            for(int i=0; i<db.Count; i++)
            {
                _ItemInfo one = db[i];
                if(one.id == _item.id)
                    return one;
            }
        }
        return new _ItemInfo();
    }

    /// <summary>
    /// An unknown type counts as zero items rather than throwing.
    /// </summary>
    public int get_item_count(string _type)
    {
        if(m_items.ContainsKey(_type))
        {
            return m_items[_type].Count;
        }
        return 0;
    }

}
