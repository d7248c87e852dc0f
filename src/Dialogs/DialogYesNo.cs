/*
 * Dialog fragment asking for confirmation with OK and cancel buttons, then reporting the choice
 * through DialogClosed on dismissal. ReturnValue is true only after OK; cancel, the back key or
 * any other dismissal reports false.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Google.Android.Material.Dialog;

namespace Traffic_Assistant
{
    public class DialogYesNo : DialogFragment, IDialogInterfaceOnClickListener
    {
        TextView txtMain, txtTitle;
        bool accept;
        /// <summary>
        /// TextMain and TextTitle are copied into the layout once in OnCreateDialog, so both must
        /// be set before the dialog is shown.
        /// </summary>
        public string TextMain { get; set; }
        public string TextTitle { get; set; }
        public event EventHandler<DialogOkEventArgs> DialogClosed;

        public static DialogYesNo NewInstace(Bundle bundle)
        {
            return new DialogYesNo() { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            View view = Android.Views.LayoutInflater.From(Context).Inflate(Resource.Layout.dialog_gdpr, null);

            AndroidX.AppCompat.App.AlertDialog alert = new MaterialAlertDialogBuilder(Context, Resource.Style.MainDialog).SetView(view).SetPositiveButton(Resources.GetString(Resource.String.ok), this).SetNegativeButton(Resources.GetString(Resource.String.cancel), this).Create();

            txtMain = view.FindViewById<TextView>(Resource.Id.textMain);
            txtTitle = view.FindViewById<TextView>(Resource.Id.textTitle);

            txtMain.Text = TextMain;
            txtTitle.Text = TextTitle;

            // Touches outside do not close the dialog, so an answer normally comes from a button
            // or the back key.
            alert.SetCanceledOnTouchOutside(false);

            return alert;
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            DialogClosed?.Invoke(this, new DialogOkEventArgs() { ReturnValue = accept });
        }

        /// <summary>
        /// Both buttons use this listener; only Positive sets accept, and the negative button
        /// leaves it false. The dialog then closes itself and OnDismiss reports the flag.
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
            if (which == (int)DialogButtonType.Positive)
            {
                accept = true;
            }
        }
    }
}
