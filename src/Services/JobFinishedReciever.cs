/*
 * Broadcast receiver registered through its intent filter for the job-finished action. Receiving
 * the broadcast does nothing.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Traffic_Assistant
{
    [IntentFilter(new[] { "com.company.Traffic_Assistant.JOB_FINISHED" })]
    class JobFinishedReciever : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
        }
    }
}
