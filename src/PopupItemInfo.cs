/*
 * Shows a popup describing one item and decides what happens when it closes. set_key fills the
 * title, description and icon, then places the root at the caller's position or at the local
 * origin. The icon is loaded from the "/03_Item/" folder, and "/Picture/" is tried only when that
 * load returns null. Closing either shuts the popup at once or, if set_key asked for ads, goes
 * through an interstitial ad first.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PopupItemInfo : PopupBase
{
    public TextMeshProUGUI m_title;
    public Text m_description;
    public RawImage m_icon;
    public Transform m_root;

    private bool m_withAds = false;

    void Awake()
    {

    }

    IEnumerator Start()
    {
        yield return null;
    }

    public void OnEnable()
    {
    }

    public void OnDisable()
    {
    }

    public void set_key(string _title, string _desc, string _icon, Transform _caller = null, bool _withAds = false)
    {
        m_title.text = _title;
        m_description.text = _desc;
        // Unity's object truth test is used here, so a null or destroyed caller falls through to
        // centring the root.
        if(_caller)
        {
            m_root.position = _caller.position;
        }
        else
        {
            m_root.localPosition = Vector3.zero;
        }
        m_withAds = _withAds;

        m_icon.texture = BundleManager.instance().load_resource<Texture>("image", _icon, "/03_Item/");
        if(m_icon.texture == null)
            m_icon.texture = BundleManager.instance().load_resource<Texture>("image", _icon, "/Picture/");
    }

    public void on_btn_close()
    {
        if(m_withAds)
        {
            StartCoroutine(co_show_ads());
        }
        else
        {
            PopupManager.instance().on_close_one_popup(false);
        }
    }

    /// <summary>
    /// If no interstitial is loaded, this goes to the lobby scene instead of closing the popup.
    /// Otherwise it waits 0.4 seconds, shows the ad, and checks every frame until the ad stops
    /// showing before closing.
    /// </summary>
    private IEnumerator co_show_ads()
    {
        if(!GoogleAdMob.instance().IsLoadedInterstitial)
        {
            LoadScene.instance().on_lobby_scene();
            yield break;
        }
        yield return new WaitForSeconds(0.4f);
        GoogleAdMob.instance().ShowInterstitial();
        while(GoogleAdMob.instance().showInterstitial)
        {
            yield return null;
        }
        PopupManager.instance().on_close_one_popup(false);
    }
}
