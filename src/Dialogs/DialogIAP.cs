/*
 * Purchase-confirmation dialog. The caller sets TextTitle and TextMain before the dialog is shown,
 * and DialogClosed reports whether the purchase button was pressed. Both buttons dismiss the
 * dialog, but only the purchase button first sets the accept flag. OnDismiss raises the event with
 * that flag, so any other way of closing reports false. Touches outside the window do not close
 * it.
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
    public class DialogIAP : AndroidX.Fragment.App.DialogFragment
    {
        ImageButton btnCancel;
        ImageButton btnPurchase;
        TextView txtIAP;
        TextView txtTitle;
        /// <summary>
        /// Stays false unless the purchase button is tapped; OnDismiss reads it.
        /// </summary>
        bool accept;

        public event EventHandler<DialogOkEventArgs> DialogClosed;

        /// <summary>
        /// Read once in OnCreateView, so changes made after the view is built are not shown.
        /// </summary>
        public string TextMain { get; set; }
        public string TextTitle { get; set; }

        /// <summary>
        /// Only attaches the bundle as Arguments; the text properties still have to be set on the
        /// returned instance.
        /// </summary>
        public static DialogIAP NewInstace(Bundle bundle)
        {
            var fragment = new DialogIAP();
            fragment.Arguments = bundle;
            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.Dialog_IAP, container, false);
            view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            btnCancel = view.FindViewById<ImageButton>(Resource.Id.dialog_IAP_btn_cancel);
            btnPurchase = view.FindViewById<ImageButton>(Resource.Id.dialog_IAP_btn_OK);

            txtIAP = view.FindViewById<TextView>(Resource.Id.dialog_IAP_text);
            txtTitle = view.FindViewById<TextView>(Resource.Id.dialog_IAP_title);

            txtIAP.Text = TextMain;
            txtTitle.Text = TextTitle;

            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.SetCanceledOnTouchOutside(false);

            btnPurchase.Click += (sender, e) =>
            {
                accept = true;
                this.Dismiss();
            };

            btnCancel.Click += (sender, e) =>
            {
                this.Dismiss();
            };

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            Window window = Dialog.Window;
            var size = new Point();

            Display display = window.WindowManager.DefaultDisplay;
            display.GetSize(size);

            var width = size.X;

            // The width is 90 percent of the display; for example, on a 1080-pixel display it is
            // (int)(1080 * 0.9) = 972 pixels, and the height fits the content.
            window.SetLayout((int)(width * 0.9), WindowManagerLayoutParams.WrapContent);
            window.SetGravity(GravityFlags.Center);
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // The event fires after the base dismissal and carries the flag's value at that
            // moment.
            DialogClosed?.Invoke(this, new DialogOkEventArgs { ReturnValue = accept });
        }
    }
}
