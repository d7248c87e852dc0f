// Stand-in for App Center (Microsoft.AppCenter): crash reports and analytics events go to the phone's log.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Host;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }
        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
            Phone.Log("I", "AppCenter", "started: " + string.Join(", ", services.Select(s => s.Name)));
        }
        internal static string Format(IDictionary<string, string> properties) =>
            properties == null || properties.Count == 0 ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            Phone.Log("E", "AppCenterCrashes", exception + AppCenter.Format(properties));
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Phone.Log("I", "AppCenterAnalytics", name + AppCenter.Format(properties));
    }
}
