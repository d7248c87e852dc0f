/*
 * Lets the user edit an item's check time and the weekdays it recurs on. OnCreate resolves the
 * item, and OnCreateDialog builds a Material alert dialog with a 24-hour time picker and seven day
 * toggles filled from it. Pressing OK writes the picker and toggles back into the same item
 * object, while Cancel leaves it unchanged. Each dismissal then raises DialogClosed with an empty
 * return value.
 */
using System;

using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Dialog;
using Traffic_Assistant.Model;

namespace Traffic_Assistant.Fragments
{
    public class TimedUpdateFragment : DialogFragment, IDialogInterfaceOnClickListener
    {
        #region Public Variables
        public event EventHandler<TimeDialogEventArgs> DialogClosed;
        public BaseItem Item;
        #endregion

        #region Private Variables
        private TimePicker myTimePicker;
        private ToggleButton mo;
        private ToggleButton tu;
        private ToggleButton we;
        private ToggleButton th;
        private ToggleButton fr;
        private ToggleButton sa;
        private ToggleButton su;
        #endregion

        #region Override
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // A caller may set Item before the dialog is shown; otherwise Arguments must exist and
            // should hold an int "position". Bundle.GetInt returns 0 for a missing key, so the
            // first item would be used.
            Item = Item ?? App.Locator.Main.Items[Arguments.GetInt("position")];
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // The root is null because the alert dialog becomes the view's parent through SetView.
            View dialogLayoutView = LayoutInflater.From(Context).Inflate(Resource.Layout.timed_update_dialog, null);
            AlertDialog alertDialog = new MaterialAlertDialogBuilder(Context, Resource.Style.ThemeOverlay_App_MaterialAlertDialog_Color).SetView(dialogLayoutView).SetPositiveButton(Resources.GetString(Resource.String.Ok), this).SetNegativeButton(Resources.GetString(Resource.String.Cancel), this).Create();

            myTimePicker = dialogLayoutView.FindViewById<TimePicker>(Resource.Id.min_retime_value);
            myTimePicker.SetIs24HourView(true);
            myTimePicker.SaveFromParentEnabled = false;
            myTimePicker.SaveEnabled = true;
            // Blocking focus on the picker's inner fields keeps them from taking keyboard focus.
            myTimePicker.DescendantFocusability = DescendantFocusability.BlockDescendants;

            // Hour and Minute exist only from API 23 (M), so older devices use CurrentHour and
            // CurrentMinute.
            if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                myTimePicker.CurrentHour = Item.CheckTime.Hours;
                myTimePicker.CurrentMinute = Item.CheckTime.Minutes;
            }
            else
            {
                myTimePicker.Hour = Item.CheckTime.Hours;
                myTimePicker.Minute = Item.CheckTime.Minutes;
            }

            var toggleView = dialogLayoutView.FindViewById<LinearLayout>(Resource.Id.toggles_group);
            mo = toggleView.FindViewById(Resource.Id.mo_button) as ToggleButton;
            tu = toggleView.FindViewById(Resource.Id.tu_button) as ToggleButton;
            we = toggleView.FindViewById(Resource.Id.we_button) as ToggleButton;
            th = toggleView.FindViewById(Resource.Id.th_button) as ToggleButton;
            fr = toggleView.FindViewById(Resource.Id.fr_button) as ToggleButton;
            sa = toggleView.FindViewById(Resource.Id.sa_button) as ToggleButton;
            su = toggleView.FindViewById(Resource.Id.su_button) as ToggleButton;

            // RecurancyDay is indexed 0 = Sunday through 6 = Saturday, the same order as
            // System.DayOfWeek, so the array needs at least seven entries.
            mo.Checked = Item.RecurancyDay[1];
            tu.Checked = Item.RecurancyDay[2];
            we.Checked = Item.RecurancyDay[3];
            th.Checked = Item.RecurancyDay[4];
            fr.Checked = Item.RecurancyDay[5];
            sa.Checked = Item.RecurancyDay[6];
            su.Checked = Item.RecurancyDay[0];

            // With this set, the dialog can only be closed by its buttons or by the back key.
            alertDialog.SetCanceledOnTouchOutside(false);

            // This handler runs on every global layout pass of the dialog view, not just the first
            // one.
            dialogLayoutView.ViewTreeObserver.GlobalLayout += ViewTreeObserver_GlobalLayout;

            return alertDialog;
        }
        public override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Makes each day toggle square by giving it a height equal to its measured width; for
        /// example, a width of 96 px gives a height of 96 px. The parent row is then laid out again
        /// so the new heights take effect.
        /// </summary>
        private void ViewTreeObserver_GlobalLayout(object sender, EventArgs e)
        {
            mo.LayoutParameters.Height = mo.MeasuredWidth;
            tu.LayoutParameters.Height = tu.MeasuredWidth;
            we.LayoutParameters.Height = we.MeasuredWidth;
            th.LayoutParameters.Height = th.MeasuredWidth;
            fr.LayoutParameters.Height = fr.MeasuredWidth;
            sa.LayoutParameters.Height = sa.MeasuredWidth;
            su.LayoutParameters.Height = su.MeasuredWidth;


            (mo.Parent as View).ForceLayout();
            (mo.Parent as View).RequestLayout();
        }

        #endregion

        /// <summary>
        /// The bundle becomes Arguments so that OnCreate can read "position" again after
        /// recreation.
        /// </summary>
        public static TimedUpdateFragment NewInstance(Bundle bundle)
        {
            TimedUpdateFragment fragment = new TimedUpdateFragment();
            fragment.Arguments = bundle;
            return fragment;
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // The null check avoids a NullReferenceException when nothing has subscribed;
            // ReturnValue is always empty, so listeners have to read Item for the result.
            if (DialogClosed != null)
                DialogClosed(this, new TimeDialogEventArgs() { ReturnValue = string.Empty });
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Both buttons call this method, but only Positive changes Item; Negative only closes the
        /// dialog.
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
            if (which == (int)DialogButtonType.Positive)
            {
                if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.M)
                {
                    // Seconds are always zero; a picker showing 07:30 gives 07:30:00.
                    Item.CheckTime = new TimeSpan((int)myTimePicker.CurrentHour, (int)myTimePicker.CurrentMinute, 0);
                }
                else
                {
                    Item.CheckTime = new TimeSpan(myTimePicker.Hour, myTimePicker.Minute, 0);
                }

                Item.RecurancyDay[1] = mo.Checked;
                Item.RecurancyDay[2] = tu.Checked;
                Item.RecurancyDay[3] = we.Checked;
                Item.RecurancyDay[4] = th.Checked;
                Item.RecurancyDay[5] = fr.Checked;
                Item.RecurancyDay[6] = sa.Checked;
                Item.RecurancyDay[0] = su.Checked;
            }
        }
    }

    /// <summary>
    /// Payload for DialogClosed; this fragment only ever sends an empty ReturnValue.
    /// </summary>
    public class TimeDialogEventArgs
    {
        public string ReturnValue { get; set; }
    }
}
