/*
 * Loads fighter definitions from an XML text resource into a list held by a lazily created
 * singleton component, and looks them up by id. The first call to instance() creates the
 * GameObject, and Unity runs Awake during AddComponent, so load() has filled the list before
 * instance() returns. load() builds each _Fighter from its own attributes, from the unit and skill
 * data read by KgUnit, and from per-level growth arrays, and get_data() then searches the finished
 * list. Once the component is destroyed, instance() returns null for the rest of the run.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

public class FighterInfoLoader : StaticObject
{
    /// <summary>
    /// The single shared component, assigned only inside instance() when none exists yet.
    /// </summary>
    static private FighterInfoLoader s_instance;

    /// <summary>
    /// Public but hidden from the inspector; filled by load() in XML order and rebuilt from scratch
    /// on every load call.
    /// </summary>
    [HideInInspector]
    public List<_Fighter> m_fighters = new List<_Fighter>();

    public static FighterInfoLoader instance()
    {
        // Once OnDestroy has set the flag, no new component is created, so callers must handle a
        // null result during shutdown.
        if (s_appIsQuitting)
        {
            return null;
        }
        if (null == s_instance)
        {
            GameObject go = new GameObject();
            go.name = "FighterInfoLoader";
            s_instance = go.AddComponent(typeof(FighterInfoLoader)) as FighterInfoLoader;
        }
        return s_instance;
    }

    /// <summary>
    /// Data is loaded as soon as the component exists, using the default non-infinite mode.
    /// </summary>
    void Awake()
    {
        _Awake();

        load();
    }

    /// <summary>
    /// The flag is never cleared in this class, so any destruction of this component blocks
    /// instance() from then on.
    /// </summary>
    private void OnDestroy()
    {
        s_appIsQuitting = true;
    }

    // _infinity : 무한모드인지
    public void load(bool _infinity = false)
    {
        // Clearing first lets load be called again, for example with _infinity set, without
        // duplicating entries.
        m_fighters.Clear();
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(Helper.getTextFromEncryptedResource("common/Data/monsterData", "monsterData"));
        XmlNodeList fighterNodes = doc.GetElementsByTagName("fighter");
        for (int i = 0; i < fighterNodes.Count; ++i)
        {
            XmlNode node = fighterNodes[i];
            _Fighter _data = new _Fighter();
            // These defaults stand when the element has no matching attribute: open, not
            // collected, one life.
            _data.isOpen = true;
            _data.isCollected = false;
            _data.nLife = 1;
            XmlAttributeCollection attrColl = node.Attributes;
            for (int j = 0; j < attrColl.Count; ++j)
            {
                XmlAttribute attr = attrColl[j];
                // Unknown attributes are ignored; the numeric ones go through int.Parse and throw
                // on non-integer text.
                if (attr.Name == "id")
                {
                    _data.id = attr.InnerText;
                }
                else if (attr.Name == "name")
                {
                    _data.name = attr.InnerText;
                }
                else if (attr.Name == "life")
                {
                    _data.nLife = int.Parse(attr.InnerText);
                }
                else if (attr.Name == "reward_gold")
                {
                    _data.nRewardGold = int.Parse(attr.InnerText);
                }
                else if (attr.Name == "reward_mod")
                {
                    _data.nRewardMod = int.Parse(attr.InnerText);
                }
                else if (attr.Name == "max_opponent")
                {
                    _data.maxOpponent = int.Parse(attr.InnerText);
                }
                else if (attr.Name == "open")
                {
                    // Only the exact text "true" opens the fighter; any other value, including
                    // "True", closes it.
                    _data.isOpen = attr.InnerText == "true";
                }
            }

            // 유닛정보
            KgUnit.load_unit_info_xml(ref _data.info, ref _data.stat, node, _infinity);

            // 스킬정보
            KgUnit.load_skill_xml(ref _data.info, node);

            // 치명타 기본 데미지 100% 추가
            if (_data.stat.fCritical == null)
            {
                // The stat keeps whatever KgUnit filled in and gets this one-entry array only when
                // it is still null, so add_growth_data always has an entry to grow.
                _data.stat.fCritical = new float[] { 2.0f };
            }

            // 성장관련
            _data.growth = new Dictionary<string, float[]>();
            // Every growth child element is read; its attributes become keys, and a key repeated
            // in a later element replaces the earlier array.
            XmlNodeList growthList = node.SelectNodes("growth");
            for (int j = 0; j < growthList.Count; ++j)
            {
                XmlAttributeCollection growthAttr = growthList[j].Attributes;
                for (int k = 0; k < growthAttr.Count; ++k)
                {
                    XmlAttribute attr = growthAttr[k];
                    // Each value is a colon-separated list with one entry per growth level, which
                    // add_growth_data later indexes by level.
                    string[] arrValue = attr.InnerText.Split(':');
                    float[] arrfValue = new float[arrValue.Length];
                    // These stats are stored as fractions, so "5:10" becomes 0.05 and 0.1; the
                    // invariant culture keeps '.' as the decimal separator on any device locale.
                    if (attr.Name == "dp" || attr.Name == "mdp" || attr.Name == "accuracy")
                    {
                        for (int c = 0; c < arrValue.Length; ++c)
                        {
                            arrfValue[c] = float.Parse(arrValue[c], CultureInfo.InvariantCulture) * 0.01f;
                        }
                        _data.growth[attr.Name] = arrfValue;
                    }
                    else if (attr.Name == "cri_rate")
                    {
                        // cri_rate is scaled the other way, so "0.01" becomes 1.
                        for (int c = 0; c < arrValue.Length; ++c)
                        {
                            arrfValue[c] = float.Parse(arrValue[c], CultureInfo.InvariantCulture) * 100.0f;
                        }
                        _data.growth[attr.Name] = arrfValue;
                    }
                    else
                    {
                        for (int c = 0; c < arrValue.Length; ++c)
                        {
                            arrfValue[c] = float.Parse(arrValue[c], CultureInfo.InvariantCulture);
                        }
                        _data.growth[attr.Name] = arrfValue;
                    }
                }
            }

            m_fighters.Add(_data);
        }
    }

    /// <summary>
    /// Linear search that returns the first fighter whose id matches. When nothing matches it
    /// returns a blank _Fighter with an empty id, which callers can test instead of null. The
    /// result is a struct copy, but its dictionary and arrays are shared with the stored entry.
    /// </summary>
    public _Fighter get_data(string strId)
    {
        for (int i = 0; i < m_fighters.Count; ++i)
        {
            if (m_fighters[i].id.Equals(strId))
            {
                return m_fighters[i];
            }
        }
        return new _Fighter { id = string.Empty };
    }

    private static bool s_appIsQuitting = false;
}
