/*
 * Keeps a popup's language toggles in step with the chosen language. Start switches on the toggle
 * matching the language stored in Globals, with English for any language lacking its own toggle.
 * on_set_language maps a switched-on toggle back to a SystemLanguage, hands it to LocalTextLoader,
 * and then refreshes every TranslateText object in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupLanguage : MonoBehaviour
{
    public Toggle		m_toggleKorean;
    public Toggle		m_toggleChinese;
    public Toggle		m_toggleJapanese;
    public Toggle		m_toggleGerman;
    public Toggle		m_toggleItalian;
    public Toggle		m_toggleFrench;
    public Toggle		m_toggleSpanish;
    public Toggle		m_toggleRussian;
    public Toggle		m_toggleEnglish;

    /// <summary>
    /// m_lang is read only in Start; m_curLang holds the language most recently picked through a
    /// toggle.
    /// </summary>
    SystemLanguage		m_lang;
    SystemLanguage		m_curLang;
	// Use this for initialization
	void Start ()
    {
        // selectedLanguage is cast straight to SystemLanguage, so any value not named in a case
        // below ends in the default branch.
        m_lang = (SystemLanguage)Globals.instance().selectedLanguage;

        switch (m_lang)
        {
            case SystemLanguage.Korean:
            {
                m_toggleKorean.isOn = true;
                
            }
            break;
            
            case SystemLanguage.ChineseSimplified:
            {
                m_toggleChinese.isOn = true;
                
            }
            break;
            
            case SystemLanguage.Japanese:
            {
                m_toggleJapanese.isOn = true;
                
            }
            break;

            case SystemLanguage.German:
            {
                m_toggleGerman.isOn = true;
                
            }
            break;

            case SystemLanguage.Italian:
            {
                m_toggleItalian.isOn = true;
                
            }
            break;

            case SystemLanguage.French:
            {
                m_toggleFrench.isOn = true;
                
            }
            break;
            
            case SystemLanguage.Spanish:
            {
                m_toggleSpanish.isOn = true;
                
            }
            break;
            
            case SystemLanguage.Russian:
            {
                m_toggleRussian.isOn = true;
                
            }
            break;

            // Any other language, for example SystemLanguage.ChineseTraditional, switches on the
            // English toggle.
            default :
            {
                m_toggleEnglish.isOn = true;
            }
            break;
        }
    }

    public void on_set_language(Toggle _lang)
    {
        // Calls for a toggle that is off are ignored, so only a toggle that is switched on changes
        // the language.
        if (false == _lang.isOn)
            return;

        if (m_toggleKorean == _lang)
        {
            m_curLang = SystemLanguage.Korean;
        }
        else if (m_toggleChinese == _lang)
        {
            m_curLang = SystemLanguage.ChineseSimplified;
        }
        else if (m_toggleJapanese == _lang)
        {
            m_curLang = SystemLanguage.Japanese;
        }
        else if (m_toggleGerman == _lang)
        {
            m_curLang = SystemLanguage.German;
        }
        else if (m_toggleItalian == _lang)
        {
            m_curLang = SystemLanguage.Italian;
        }
        else if (m_toggleFrench == _lang)
        {
            m_curLang = SystemLanguage.French;
        }
        else if (m_toggleSpanish == _lang)
        {
            m_curLang = SystemLanguage.Spanish;
        }
        else if (m_toggleRussian == _lang)
        {
            m_curLang = SystemLanguage.Russian;
        }
        else
        {
            // Any toggle other than the eight compared above, m_toggleEnglish included, selects
            // English.
            m_curLang = SystemLanguage.English;
        }

        // The loader gets the new language before the loop below calls update_ui on each text.
        LocalTextLoader.instance().set_language(m_curLang);

        // FindObjectsOfType skips inactive objects by default, so texts on inactive objects are
        // not refreshed here.
        TranslateText[] pText = FindObjectsOfType<TranslateText>(); 
        for(int i = 0; i < pText.Length; i++)
        {
            pText[i].update_ui();
        }
    }
}
