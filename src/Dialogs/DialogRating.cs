/*
 * Rate-the-app prompt with three buttons that store the user's answer in Settings. Now opens the
 * store listing and marks the prompt done. Never marks it done and closes the dialog. Later stores
 * a day number one week ahead. The click handlers are attached when the view is built and detached
 * in OnDismiss.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using AndroidX.Fragment.App;
using Android.Provider;
using Android.Graphics;

namespace Traffic_Assistant
{
    public class DialogRating : AndroidX.Fragment.App.DialogFragment
    {
        private Button btnNow;
        private Button btnLater;
        private Button btnNever;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.Dialog_Rating, container, false);

            btnNow = (Button)view.FindViewById(Resource.Id.dialog_rating_btn_now);
            btnLater = (Button)view.FindViewById(Resource.Id.dialog_rating_btn_later);
            btnNever = (Button)view.FindViewById(Resource.Id.dialog_rating_btn_never);

            btnLater.Click += BtnLater_Click;
            btnNever.Click += BtnNever_Click;
            btnNow.Click += BtnNow_Click;

            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.SetCanceledOnTouchOutside(true);
            return view;
        }

        private void BtnNow_Click(object sender, System.EventArgs e)
        {
            var uri = Android.Net.Uri.Parse("market://details?id=" + Application.Context.ApplicationContext.PackageName);
            Intent intent = new Intent(Intent.ActionView, uri);

            // The prompt is marked done and the store opened only when some activity can handle
            // the store link. Otherwise the tap does nothing, and this handler never dismisses the
            // dialog.
            if (Application.Context.PackageManager.QueryIntentActivities(intent, 0).Count > 0)
            {
                Settings.SaveValue("RatingPassed", true);
                StartActivity(intent);
            }
        }

        private void BtnNever_Click(object sender, System.EventArgs e)
        {
            Settings.SaveValue("RatingPassed", true);
            this.Dismiss();
        }

        private void BtnLater_Click(object sender, System.EventArgs e)
        {
            var epoch = new System.DateTime(1970, 1, 1);
            // Whole days since the Unix epoch in UTC, truncated; for example, 19000.6 days becomes
            // 19000, and adding 7 stores 19007.
            var delay = (int)((DateTime.UtcNow - epoch).TotalDays);
            
            delay += 7;

            Settings.SaveValue("RatingDelayedTo", delay);
            this.Dismiss();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            // Detaching the handlers here pairs with attaching them in OnCreateView.
            btnLater.Click -= BtnLater_Click;
            btnNever.Click -= BtnNever_Click;
            btnNow.Click -= BtnNow_Click;

            base.OnDismiss(dialog);
        }

    }
}
