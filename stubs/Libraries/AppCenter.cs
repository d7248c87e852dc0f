// Stand-in for App Center crash reports (Microsoft.AppCenter.Crashes): each error goes to the phone's log.
using System;
using Android.Host;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception) => Phone.Log("E", "AppCenterCrashes", exception.ToString());
    }
}
