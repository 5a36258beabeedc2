// Stand-in for the Google Mobile Ads plug-in: the game builds ad requests but shows its ads through
// the Android ad plug-in (see AndroidPlugins.cs), so these types only carry what they are given.
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public List<string> Keywords { get; } = new List<string>();
        public Dictionary<string, string> Extras { get; } = new Dictionary<string, string>();
        public bool ChildDirected { get; private set; }
        public class Builder
        {
            readonly AdRequest m_request = new AdRequest();
            public Builder AddKeyword(string keyword) { m_request.Keywords.Add(keyword); return this; }
            public Builder TagForChildDirectedTreatment(bool tag) { m_request.ChildDirected = tag; return this; }
            public Builder AddExtra(string key, string value) { m_request.Extras[key] = value; return this; }
            public AdRequest Build() => m_request;
        }
    }
    public class BannerView { }
    public class InterstitialAd { }
    public class RewardBasedVideoAd { }
}
