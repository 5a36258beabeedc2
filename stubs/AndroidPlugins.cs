// Stand-in for the Android plug-in classes the game reaches through AndroidJavaClass: the ad plug-in
// ("Ads") shows nothing and answers through the "GoogleAdMob" object's callbacks, as the native side
// does with UnitySendMessage; the purchase plug-in ("MyIap") answers unpaid through OnIapFail.
// Only a test's own call to AndroidPlugins.AnswerPaid makes it answer paid (OnIapSuccess).
using System;

namespace UnityEngine
{
    public class AndroidJavaClass : IDisposable
    {
        readonly string m_class;
        public AndroidJavaClass(string className) { m_class = className.Substring(className.LastIndexOf('.') + 1); }
        public void CallStatic(string methodName, params object[] args) => AndroidPlugins.Call(m_class, methodName, args);
        public void Dispose() { }
    }

    public static class AndroidPlugins
    {
        static bool s_paid;
        /// <summary>For tests only: the purchase plug-in answers the next purchases as paid.</summary>
        public static void AnswerPaid(bool paid) => s_paid = paid;
        internal static void Reset() => s_paid = false;

        static void Send(float after, string method, string arg)
            => Engine.After(after, () =>
            {
                var target = GameObject.Find("GoogleAdMob");
                if (target) target.SendMessage(method, arg);
                else Debug.LogWarning("UnitySendMessage: no object GoogleAdMob for " + method);
            });

        internal static void Call(string cls, string method, object[] args)
        {
            Debug.Log("Android " + cls + "." + method + "(" + string.Join(", ", args) + ")");
            switch (cls + "." + method)
            {
                case "Ads.ShowFullScreenVideo":
                    Send(0f, "onFullScreenVideoStarted", "");
                    Send(1f, "onFullScreenVideoAdClosed", "");
                    break;
                case "Ads.ShowRewardVideo":
                    Send(0f, "onRewardedVideoAdStarted", "");
                    Send(1f, "onRewardedVideoAdRewarded", "");
                    Send(1f, "onRewardedVideoAdClosed", "");
                    break;
                case "MyIap.buy":
                    Send(0.5f, s_paid ? "OnIapSuccess" : "OnIapFail", args.Length > 0 ? Convert.ToString(args[0]) : "");
                    break;
            }
        }
    }
}
