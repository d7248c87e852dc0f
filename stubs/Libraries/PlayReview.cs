// Stand-in for Google Play's in-app review API (Xamarin.Google.Android.Play.Core.Review): records each request in
// ReviewManagerFactory.Requests; the flow completes at once.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Host;

namespace Xamarin.Google.Android.Play.Core.Review
{
    public class ReviewInfo : Java.Lang.Object { }

    public interface IReviewManager
    {
        Task<ReviewInfo> RequestReviewFlow();
        Task LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo);
    }

    public static class ReviewManagerFactory
    {
        public static readonly List<string> Requests = new List<string>();
        public static IReviewManager Create(Context context) => new ReviewManager();
        internal static void Record(string request) { lock (Requests) Requests.Add(request); Phone.Log("I", "PlayCore", request); }

        private sealed class ReviewManager : Java.Lang.Object, IReviewManager
        {
            public Task<ReviewInfo> RequestReviewFlow() { Record("review requested"); return Task.FromResult(new ReviewInfo()); }
            /// <summary>
            /// This completes at once and shows nothing. Play's real flow may or may not show a
            /// dialog, and it never reports which happened or whether a review was written.
            /// </summary>
            public Task LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo) { Record("review flow launched"); return Task.CompletedTask; }
        }
    }
}
