/*
 * Returns the fused location provider's last known location, or null without fine location
 * permission. RequestLocation remembers its context, and GetSingleUpdate reuses it, or the
 * application context after ClearContext.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Location;
using Android.Locations;
using AndroidX.Core.Content;

namespace Traffic_Assistant
{
    public class LocationHelper
    {
        private Context context;

        public async Task<Location> RequestLocation(Context context)
        {
            this.context = context;
            if (ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
                return null;
            return await LocationServices.GetFusedLocationProviderClient(context).GetLastLocationAsync();
        }

        public async Task<Location> GetSingleUpdate(CancellationToken token, string tag)
        {
            Task<Location> request = RequestLocation(context ?? Android.App.Application.Context);
            // Cancelling the token ends only this wait, with OperationCanceledException; the
            // location request itself keeps running.
            return await request.WaitAsync(token);
        }

        public void ClearContext()
        {
            context = null;
        }
    }
}
