// Stand-in for Google's User Messaging Platform (Xamarin.Google.UserMesssagingPlatform): the consent form shows and closes.
using System.Collections.Generic;
using Android.Host;

namespace Xamarin.Google.UserMesssagingPlatform
{
    public class ConsentInformation
    {
        public static class ConsentStatus { public const int Required = 2, Obtained = 3; }
        public static ConsentInformation Instance { get; } = new ConsentInformation();
        public bool IsUserInEeaOrUnknown => true;
        public int CurrentConsentStatus { get; internal set; } = ConsentStatus.Required;
    }

    public static class ConsentForm
    {
        public static readonly List<string> Requests = new List<string>();
        public static void Show(global::Android.App.Activity activity)
        {
            lock (Requests) Requests.Add("consent form shown");
            Phone.Log("I", "UserMessagingPlatform", "consent form shown");
            // Consent is marked obtained as soon as the form shows. The real form waits for the
            // user's choice.
            ConsentInformation.Instance.CurrentConsentStatus = ConsentInformation.ConsentStatus.Obtained;
        }
    }
}
