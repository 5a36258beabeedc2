/*
 * Provides a lazily created scene object that shows full-screen and rewarded video ads through
 * static calls into an Android Java class, and tracks their state through string-argument
 * callbacks on the same object. The request methods only set flags. The show methods set a
 * "showing" flag and call into Java. The on... callbacks clear those flags, set the error and
 * reward flags, and store in PlayerPrefs whether a rewarded video is cached. Interstitial requests
 * are gated on star progress, and purchase-success callbacks are forwarded to IapManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Runtime;
using GoogleMobileAds.Api;

/// <summary>
/// Derives from StaticObject, so Awake registers this component in the singleton slot of
/// MonoSingleton&lt;StaticObject&gt;.
/// </summary>
public class GoogleAdMob : StaticObject
{
    public bool HasError = false;
    public bool HasCanceled = false;

    /// <summary>
    /// Set by RequestInterstitial and cleared once the full-screen video reports that it has
    /// started.
    /// </summary>
    public bool HasRequestInterstitial = false;
    private bool m_showInterstitial = false;//表示しているか

    public bool HasErrorRewardVideo = false;

    /// <summary>
    /// Set by RequestRewardBasedVideo and cleared when the rewarded video starts or reports an
    /// error.
    /// </summary>
    public bool HasRequestRewardVideo = false;
    private bool m_showRewardVideo = false;//表示しているか
    /// <summary>
    /// Cleared by each ShowRewardBasedVideo and set only by the rewarded callback, so it tells
    /// whether the last shown video earned its reward.
    /// </summary>
    private bool m_enableReward = false;

    private BannerView bannerView;
    private InterstitialAd interstitial;
    private RewardBasedVideoAd rewardBasedVideo;

    /// <summary>
    /// Set in OnDestroy, after which instance() returns null instead of building a new object.
    /// </summary>
    private static bool s_appIsQuitting = false;
    private static GoogleAdMob s_instance = null;
    private static string outputMessage = string.Empty;

    public static GoogleAdMob instance()
    {
        if (true == s_appIsQuitting)
        {
            // already destroyed. 
            // so, unable get instance any more until restart application
            return null;
        }

        // AddComponent runs Awake straight away, so the new component is registered through _Awake
        // before it is returned.
        if (null == s_instance)
        {
            // generate new object
            GameObject objSelf = new GameObject();
            objSelf.name = "GoogleAdMob";
            s_instance = objSelf.AddComponent(typeof(GoogleAdMob)) as GoogleAdMob;
        }

        return (s_instance);
    }

    public bool IsLoadedInterstitial
    {
        get
        {
            return true;
        }
    }

    public bool showInterstitial
    {
        get { return m_showInterstitial; }       
    }

    public bool IsLoadedRewardVideo
    {
        get { 
            return true;
        }
    }

    public bool showRewardVideo
    {
        get { return m_showRewardVideo;}
    }

    public bool enableReward
    {
        get { return m_enableReward;}
    }

    public bool isStarted()
    {
        return true;
    }

    public static string OutputMessage
    {
        set { outputMessage = value; }
    }

    void Awake()
    {
        _Awake();
    }

    public void Start()
    {

    }

    public void Update()
    {

    }

    /// <summary>
    /// Leaves s_instance assigned, but instance() returns null from now on.
    /// </summary>
    void OnDestroy()
    {
        s_appIsQuitting = true;
    }

    

    AdRequest CreateAdRequest()
    {
        if (GpgsCloud.instance().Authenticated)
        {
            return new AdRequest.Builder()
                .AddKeyword("game")
                .TagForChildDirectedTreatment(false)
                    .AddExtra("color_bg", "9B30FF")
                    .Build();
        }

        return new AdRequest.Builder()
            .AddKeyword("game")
            .TagForChildDirectedTreatment(false)
            .AddExtra("color_bg", "9B30FF")
            .Build();
    }

    void RequestBanner()
    {
        
    }

    void DestroyBanner()
    {
        
    }

    /// <summary>
    /// Returns false until the gating stage type has a nonzero clear star value: SIMPLE under
    /// NORMAL difficulty, NORMAL under any other difficulty; e.g. NORMAL difficulty with
    /// get_clear_state_star(SIMPLE) == 0 gives false.
    /// </summary>
    public bool isShow()
    {
         if (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.NORMAL)
        {
            if (Globals.instance().get_clear_state_star(Globals.STAGE_TYPE.SIMPLE) == 0)
            {
                return false;
            }
        }
        else
        {
            if (Globals.instance().get_clear_state_star(Globals.STAGE_TYPE.NORMAL) == 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Applies the same star gate as isShow unless _shop is true; no ad is loaded here, it only
    /// resets the showing and error flags and marks a request as pending.
    /// </summary>
    public void RequestInterstitial(bool _shop = false)
    {
        if (_shop == false)
        {
            if (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.NORMAL)
            {
                if (Globals.instance().get_clear_state_star(Globals.STAGE_TYPE.SIMPLE) == 0)
                {
                    return;
                }
            }
            else
            {
                if (Globals.instance().get_clear_state_star(Globals.STAGE_TYPE.NORMAL) == 0)
                {
                    return;
                }
            }
        }
        
        m_showInterstitial = false;
        HasRequestInterstitial = true;
        HasError = false;
    }

    /// <summary>
    /// Marks the interstitial as showing before the Java call, and onFullScreenVideoAdClosed clears
    /// the mark; AndroidJavaClass only works in an Android player.
    /// </summary>
    public void ShowInterstitial()
    {
        m_showInterstitial = true;
        HasCanceled = false;
        AndroidJavaClass ads = new AndroidJavaClass("com.quararix.toutiaoads.Ads");
        ads.CallStatic("ShowFullScreenVideo");
    }

    public void DestroyInterstitial()
    {
    }

    public void RequestRewardBasedVideo()
    {
        m_showRewardVideo = false;
        HasRequestRewardVideo = true;

        HasErrorRewardVideo = false;
    }

    /// <summary>
    /// Clears the reward flag first so that a reward from an earlier video cannot carry over to
    /// this one.
    /// </summary>
    public void ShowRewardBasedVideo()
    {
        m_enableReward = false;

        m_showRewardVideo = true;
        AndroidJavaClass ads = new AndroidJavaClass("com.quararix.toutiaoads.Ads");
        ads.CallStatic("ShowRewardVideo");
    }

    /// <summary>
    /// The ad callbacks below all ignore para and only update flags or PlayerPrefs.
    /// </summary>
    public void onFullScreenVideoAdClosed(string para)
    {
        m_showInterstitial = false;
    }

    public void onFullScreenVideoStarted(string para)
    {
        m_showInterstitial = true;

        HasRequestInterstitial = false;
    }

    /// <summary>
    /// Stores 0 under RewardBasedVideo so the saved availability flag reads as not cached.
    /// </summary>
    public void onRewardAdsError(string para)
    {
        HasRequestRewardVideo = false;
        HasErrorRewardVideo = true;

        PlayerPrefs.SetInt("RewardBasedVideo", 0);
        PlayerPrefs.Save();
    }

    public void onRewardedVideoAdClosed(string para)
    {
        m_showRewardVideo = false;
    }

    public void onRewardedVideoAdRewarded(string para)
    {
        m_enableReward = true;
    }

    /// <summary>
    /// A started video uses up the cached one, so the stored flag drops back to 0.
    /// </summary>
    public void onRewardedVideoAdStarted(string para)
    {
        HasRequestRewardVideo = false;
        

        PlayerPrefs.SetInt("RewardBasedVideo", 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Save writes the flag to disk at once, so it survives a restart.
    /// </summary>
    public void onRewardVideoCached(string para)
    {
        PlayerPrefs.SetInt("RewardBasedVideo", 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Passes the payload string unchanged to IapManager.
    /// </summary>
    public void OnIapSuccess(string para)
    {
        IapManager.instance().OnIapSuccess(para);
    }
    public void OnIapFail(string para)
    {
        // Nothing to do
    }

    /// <summary>
    /// No flag and no star gate apply here, and nothing tracks the state of this ad.
    /// </summary>
    public void ShowInteractionAd()
    {
        AndroidJavaClass ads = new AndroidJavaClass("com.quararix.toutiaoads.Ads");
        ads.CallStatic("ShowInteractionAd");
    }
}
