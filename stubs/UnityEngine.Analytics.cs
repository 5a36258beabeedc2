// Stand-in for Unity Analytics: events are accepted and recorded nowhere.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled }
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) => AnalyticsResult.Ok;
        public static AnalyticsResult CustomEvent(string customEventName) => AnalyticsResult.Ok;
    }
}
