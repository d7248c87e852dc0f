/*
 * Requests and launches the Play in-app review flow on the static Activity, which must be set
 * before LaunchReview; any exception is reported to App Center Crashes instead of propagating.
 */
using Microsoft.AppCenter.Crashes;
using Xamarin.Google.Android.Play.Core.Review;

namespace Traffic_Assistant
{
    public class InAppReview
    {
        public static Android.App.Activity Activity { get; set; }

        public async void LaunchReview()
        {
            try
            {
                IReviewManager manager = ReviewManagerFactory.Create(Android.App.Application.Context);
                ReviewInfo reviewInfo = await manager.RequestReviewFlow();
                await manager.LaunchReviewFlow(Activity, reviewInfo);
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
