/*
 * Collects GDPR consent through stacked popups that share one PlayerPrefs key, "eu_gdpr". Agreeing
 * in PopupGDPR2 stores 1 and closes it, while disagreeing stacks a confirmation notice on top. The
 * notice and removal popups store 0 and quit the app on yes, or close only themselves on no. Each
 * popup also has a learn-more button that opens a web page.
 */
using UnityEngine;
using System.Net.Sockets;

using GoogleMobileAds.Api;
using System;
using UnityEngine.SceneManagement;


using Random = UnityEngine.Random;


using UnityEngine.UI;
using TMPro;

using DG.Tweening;


using System.Security.Cryptography;

public class PopupGDPR2 : PopupBase
{
    /// <summary>
    /// Set in Awake, so it is null until an instance has awoken, and the latest one to wake
    /// replaces it.
    /// </summary>
    private static PopupGDPR2 s_instance = null;

    public Button m_btnClose;
    public static PopupGDPR2 instance()
    {
        return s_instance;
    }
    // Use this for initialization
    void Awake()
    {
        s_instance = this;
    }
    void Start()
    {        
        m_btnClose.gameObject.SetActive(true);
    }
    public void on_btn_agree()
    {        
        PlayerPrefs.SetInt("eu_gdpr", 1);
        // Saving at once writes the choice to disk, not only at a normal exit.
        PlayerPrefs.Save();
        PopupManager.instance().on_close_one_popup(false);        
    }

    public void on_btn_disagree()
    {        
        // Nothing is stored here, so the notice's no button drops back to this popup undecided.
        PopupManager.instance().on_add_popup("popupGDPRNotice1");
    }

    public void on_btn_learn_more()
    {
        Application.OpenURL("http://gdprinfo.example:33364/GdprServer/aosdesc.html");
    }
    
}
public class PopupGDPRNotice1 : PopupBase
{    
    public void on_btn_yes()
    {                
        PlayerPrefs.SetInt("eu_gdpr", 0);
        PlayerPrefs.Save();
        // The 0 is saved before quitting so the refusal is kept.
        Application.Quit();                
    }

    public void on_btn_no()
    {        
        PopupManager.instance().on_close_one_popup(false);
    }

    public void on_btn_learn_more()
    {
        Application.OpenURL("http://gdprinfo.example:33364/GdprServer/aosdesc.html");
    }
}
public class PopupGDPRNotice2 : PopupBase
{   
    public void on_btn_yes()
    {                
        PlayerPrefs.SetInt("eu_gdpr", 0);
        PlayerPrefs.Save();
        Application.Quit();        
    }

    public void on_btn_no()
    {        
        PopupManager.instance().on_close_one_popup(false);
    }

    public void on_btn_learn_more()
    {
        Application.OpenURL("http://gdprinfo.example:33364/GdprServer/aosdesc.html");
    }
    
}
public class PopupGDPRRemove : PopupBase
{    
    public void on_btn_yes()
    {                
        PlayerPrefs.SetInt("eu_gdpr", 0);
        PlayerPrefs.Save();
        Application.Quit();     
    }

    public void on_btn_no()
    {        
        PopupManager.instance().on_close_one_popup(false);
    }

    public void on_btn_learn_more()
    {
        Application.OpenURL("http://gdprinfo.example:33364/GdprServer/aosdesc.html");
    }
    
}
