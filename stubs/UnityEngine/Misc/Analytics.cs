// Stand-in for UnityEngine.Analytics.Analytics: the analytics service is not reached; events are dropped.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void SetUserId(string userId) { }
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) { }
    }
}
