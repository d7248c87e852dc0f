/*
 * Shows a two-button alert and returns a task that completes with the label of the button pressed,
 * so callers can await the choice and compare strings.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Traffic_Assistant
{
    public static class DialogHelper
    {
        public static Task<string> DisplayCustomDialog(Context context, string dialogTitle, string dialogMessage, string dialogPositiveBtnLabel, string dialogNegativeBtnLabel)
        {
            var tcs = new TaskCompletionSource<string>();
            var builder = new AlertDialog.Builder(context);
            builder.SetTitle(dialogTitle);
            builder.SetMessage(dialogMessage);
            builder.SetPositiveButton(dialogPositiveBtnLabel, delegate (object senderAlert, DialogClickEventArgs args) { tcs.SetResult(dialogPositiveBtnLabel); });
            builder.SetNegativeButton(dialogNegativeBtnLabel, delegate (object senderAlert, DialogClickEventArgs args) { tcs.SetResult(dialogNegativeBtnLabel); });
            var dialog = builder.Create();
            // Cancelling the dialog also yields the negative label, so the awaiting caller is
            // released even when no button is pressed.
            dialog.CancelEvent += delegate { tcs.SetResult(dialogNegativeBtnLabel); };
            dialog.Show();
            return tcs.Task;
        }
    }
}
