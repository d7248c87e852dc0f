/*
 * Shows a Material alert dialog where the user types a name and picks route or segment, then
 * reports the result through an event when the dialog closes. The host sets DefaultText and
 * SegmentFlag before the dialog is built. A non-empty DefaultText prefills the field and locks the
 * radio choice. OnClick runs before OnDismiss, so when the cancel button clears the text,
 * subscribers receive an empty ReturnValue.
 */
using AndroidX.Fragment.App;
using System;


namespace Traffic_Assistant
{
    public class DialogAddItem : DialogFragment, Android.Content.IDialogInterfaceOnClickListener
    {
        private Android.Widget.EditText editText;
        private Android.Widget.RadioButton routeButton;
        private Android.Widget.RadioButton segmentButton;

        public string DefaultText { get; set; }
        public bool SegmentFlag { get; set; }

        /// <summary>
        /// The bundle is only stored as Arguments; nothing in this class reads it back.
        /// </summary>
        public static DialogAddItem NewInstace(Android.OS.Bundle bundle)
        {
            var dialog = new DialogAddItem()
            {
                Arguments = bundle
            };
            return dialog;
        }

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Android.App.Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            var view = Android.Views.LayoutInflater.From(Context).Inflate(Resource.Layout.content_add_item_dialog, null);

            var dialog = new Google.Android.Material.Dialog.MaterialAlertDialogBuilder(Context, Resource.Style.CustomMaterialAlertDialogTheme)
                .SetView(view)
                .SetPositiveButton(Resources.GetString(Resource.String.add_item_dialog_button), this)
                .SetNegativeButton(Resources.GetString(Resource.String.cancel), this)
                .Create();

            // These views are kept in fields because OnClick and OnDismiss read them after this
            // method returns.
            editText = view.FindViewById<Android.Widget.EditText>(Resource.Id.editText);
            routeButton = view.FindViewById<Android.Widget.RadioButton>(Resource.Id.radio_route);
            segmentButton = view.FindViewById<Android.Widget.RadioButton>(Resource.Id.radio_segment);

            // Edit mode: for example, DefaultText set with SegmentFlag true checks the segment
            // button and disables both buttons, so the type cannot be changed.
            if (!string.IsNullOrEmpty(DefaultText))
            {
                editText.Text = DefaultText;
                view.FindViewById<Android.Widget.TextView>(Resource.Id.textView1).Text = Resources.GetString(Resource.String.add_item_dialog_heading_tip);
                routeButton.Enabled = false;
                segmentButton.Enabled = false;
                routeButton.Checked = SegmentFlag ? false : true;
                segmentButton.Checked = SegmentFlag ? true : false;
            }
            else
            {
                routeButton.Checked = true;
            }

            // Touches outside the dialog no longer close it, so the user has to press a button.
            dialog.SetCanceledOnTouchOutside(false);

            return dialog;
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        public override void OnDismiss(Android.Content.IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // The event's SegmentFlag comes from the radio button's state, not from the
            // SegmentFlag property.
            DialogClosed?.Invoke(this, new DialogEventArgs() { ReturnValue = editText.Text, SegmentFlag = segmentButton.Checked });
        }

        public event EventHandler<DialogEventArgs> DialogClosed;

        public void OnClick(Android.Content.IDialogInterface dialog, int which)
        {
            // Only the cancel button clears the text; the positive button leaves it for OnDismiss
            // to report.
            if (which == (int)Android.Content.DialogButtonType.Negative)
            {
                editText.Text = string.Empty;
            }
        }
    }

    public class DialogEventArgs
    {
        public string ReturnValue { get; set; }
        public bool SegmentFlag { get; set; }
    }

    /// <summary>
    /// Bundles a map position, zoom level and address.
    /// </summary>
    public class NewSegmentParam
    {
        public Android.Gms.Maps.Model.LatLng Point { get; set; }
        public float MapZoom { get; set; }
        public Model.SegmentAddress Address { get; set; }
    }

    public class NewRouteParam
    {
        public System.Collections.ObjectModel.ObservableCollection<Model.Waypoint> Points { get; set; }
    }
}
