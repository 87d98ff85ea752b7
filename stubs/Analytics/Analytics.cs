// Stand-in for Unity Analytics (UnityEngine.Cloud.Analytics) and the crash reporting plugin (UnityEngine.CrashLog): they accept and log.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Cloud.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        NotInitialized
    }

    public static class UnityAnalytics
    {
        private static bool _started;

        public static AnalyticsResult StartSDK(string appId)
        {
            _started = true;
            Debug.Log("Analytics started for project " + appId);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (!_started)
            {
                return AnalyticsResult.NotInitialized;
            }
            // A null eventData is logged as an empty pair list, {}.
            IEnumerable<string> pairs = (eventData ?? new Dictionary<string, object>()).Select(pair => pair.Key + "=" + pair.Value);
            Debug.Log("Analytics event " + customEventName + " {" + string.Join(", ", pairs) + "}");
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.CrashLog
{
    public static class CrashReporting
    {
        public static void Init(string appId, string version, string userId)
        {
            Debug.Log("Crash reporting started for project " + appId + ", version " + version + ", user " + userId);
        }
    }
}
