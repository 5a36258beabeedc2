/*
 * Loads localized strings from an encrypted XML resource for one language and serves them by key.
 * instance() creates the component lazily, and Awake maps the saved Globals.selectedLanguage to a
 * two-letter code, defaulting to en, before calling init. init keeps, for each text element, the
 * attribute whose name matches m_language, stored under its id. set_language saves the new choice
 * to Globals and reloads in place. The name and description lookups build keys from an item type
 * and id.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

public class LocalTextLoader : StaticObject
{
    private static LocalTextLoader s_instance;
    /// <summary>
    /// Set in OnDestroy, after which instance() returns null instead of creating a new loader.
    /// </summary>
    private static bool s_appIsQuitting = false;

    public string m_language
    {
        get;
        private set;
    }

    [HideInInspector]
	public Dictionary<string, string> m_localTexts = new Dictionary<string, string>();

	private static Dictionary<string, int> s_keyIndex;

	public static LocalTextLoader instance ()
	{
        if (s_appIsQuitting)
        {
            return null;
        }

        if (null == s_instance)
        {
            GameObject obj = new GameObject();
            obj.name = "LocalTextLoader";

            s_instance = obj.AddComponent(typeof(LocalTextLoader)) as LocalTextLoader;
        }

        return s_instance;
	}

	private void Awake() {
		_Awake ();
		m_localTexts.Clear();

        m_language = string.Empty;

        switch ((SystemLanguage)Globals.instance().selectedLanguage)
        {
            case SystemLanguage.Korean:
                m_language = "ko";
                break;
            case SystemLanguage.ChineseSimplified:
                m_language = "zh";
                break;
            case SystemLanguage.Japanese:
                m_language = "ja";
                break;
            case SystemLanguage.German:
                m_language = "de";
                break;
            case SystemLanguage.Italian:
                m_language = "it";
                break;
            case SystemLanguage.Spanish:
                m_language = "es";
                break;
            case SystemLanguage.Russian:
                m_language = "ru";
                break;
            default:
                m_language = "en";
                break;
        }

        // init reads m_language rather than its argument, so m_language must be set before the
        // call, as it is here and in set_language.
        init(m_language);
    }

    void OnDestroy()
    {
        s_appIsQuitting = true;
    }

    private void init(string _lang)
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.LoadXml(Helper.getTextFromEncryptedResource("common/Data/localText", "localText"));
		XmlNodeList texts = xml.GetElementsByTagName ("text");

        for (int i = 0; i < texts.Count; ++i)
        {
            string textValue = string.Empty;
            string textKey = string.Empty;

            XmlNode text = texts[i];
            XmlAttributeCollection atts = text.Attributes;
            for (int j = 0; j < atts.Count; ++j)
            {
				XmlAttribute att = atts[j];
                // An element without an attribute for the current language stores an empty string,
                // with no fallback to another language. Literal \n becomes a newline, and
                // double-escaped entities are decoded with &amp; last, so "&amp;lt;" becomes
                // "&lt;" and not "<".
                if (att.Name == m_language)
                    textValue = att.InnerText.Replace("\\n", "\n").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&amp;", "&");
                else if (att.Name == "id")
                    textKey = att.InnerText;
            }

            // The dictionary is not cleared here, so on a reload each key that is present is
            // overwritten with the new language's text.
            m_localTexts[textKey] = textValue;
        }
    }

    /// <summary>
    /// Saves the choice to Globals, repeats the mapping from Awake with languages outside the
    /// listed seven falling back to en, and reloads the texts.
    /// </summary>
    public void set_language(SystemLanguage _lang)
    {
        Globals.instance().selectedLanguage = (int)_lang;

        m_language = string.Empty;
        
        switch(_lang)
        {
            case SystemLanguage.Korean:
                m_language = "ko";
                break;
            case SystemLanguage.ChineseSimplified:
                m_language = "zh";
                break;
            case SystemLanguage.Japanese:
                m_language = "ja";
                break;
            case SystemLanguage.German:
                m_language = "de";
                break;
            case SystemLanguage.Italian:
                m_language = "it";
                break;
            case SystemLanguage.Spanish:
                m_language = "es";
                break;
            case SystemLanguage.Russian:
                m_language = "ru";
                break;
            default:
                m_language = "en";
                break;
        }

        init(m_language);
    }

	/// <summary>
	/// Returns an empty string for a missing key instead of throwing.
	/// </summary>
	public string get_string(string strKey)
	{
		if (!m_localTexts.ContainsKey (strKey)) {
			return string.Empty;
		}
		return m_localTexts[strKey];
    }

    public string get_item_name(string _id, string _type)
    {
        switch(_type)
        {
            // Keys follow a per-type pattern; for example, Hero with id "3" looks up "hero3.name",
            // while InGame puts the id after ".name", as in "InGame.name3".
            case "Hero": _type = "hero" + _id + ".name"; break;
            case "Mercenary": _type = "Mercenary" + _id + ".name"; break;
            case "Monster": _type = "mon" + _id + ".name"; break;
			case "Hon":
			case "HonPiece":
				// Hon and HonPiece reuse the monster name key and prefix it with the ui_hon text,
				// giving the ui_hon text, then ": ", then the monster name. The key ui_hon must
				// exist, or the indexer throws.
				_type = "mon" + _id + ".name"; 
				if (!m_localTexts.ContainsKey(_type))
					return m_localTexts["ui_hon"];
				return m_localTexts["ui_hon"] + ": " + m_localTexts[_type];
            case "Pet": _type = "pet" + _id + ".name"; break;
            case "Cash": _type = "ui_gem"; break;
            case "Gold": _type = "ui_gold"; break;
            case "InGame": _type = "InGame.name" + _id; break;
			default: 
				// For other types, the bare type plus id is tried first, for example "Gem5", and
				// then "Gem5.name"; an empty string is returned if neither exists.
				_type = _type + _id;
				if (m_localTexts.ContainsKey(_type)) {
					return m_localTexts[_type];
				}
				_type = _type + ".name"; 
				break;
        }
        if (!m_localTexts.ContainsKey(_type))
            return string.Empty;
        return m_localTexts[_type];
    }
	
	/// <summary>
	/// Mirrors get_item_name with ".desc" keys, but HonPiece, Cash, Gold and InGame have no case
	/// here and go through the default type-plus-id path.
	/// </summary>
	public string get_item_desc(string _id, string _type)
    {
        switch(_type)
        {
            case "Hero" : _type = "hero" + _id + ".desc"; break;
            case "Mercenary": _type = "Mercenary" + _id + ".desc"; break;
            case "Monster" : _type = "mon" + _id + ".desc"; break;
            case "Hon": _type = "mon" + _id + ".desc"; break;
            case "Pet" : _type = "pet" + _id + ".desc"; break;
			default: 
				_type = _type + _id;
				if (m_localTexts.ContainsKey(_type)) {
					return m_localTexts[_type];
				}
				_type = _type + ".desc"; 
				break;
        }
        if (!m_localTexts.ContainsKey(_type))
            return string.Empty;
        return m_localTexts[_type];
    }

}
