// Stand-in for Unity Analytics (UnityEngine.Analytics.Analytics) and Unity Crash Reporting
// (UnityEngine.CrashLog.CrashReporting): only the calls the scripts make; they send nothing, only log.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData = null)
        {
            string data = "";
            if (eventData != null)
                foreach (KeyValuePair<string, object> kv in eventData) data += " " + kv.Key + "=" + kv.Value;
            Debug.Log("Analytics: " + customEventName + data);
        }
    }
}

namespace UnityEngine.CrashLog
{
    public static class CrashReporting
    {
        public static void Init(string appId, string appVersion, string userId)
        {
            Debug.Log("Crash reporting off (" + appVersion + ", " + userId + ")");
        }
    }
}
