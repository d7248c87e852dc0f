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
using System.Collections.Generic;

namespace Traffic_Assistant
{
    /// <summary>
    /// Picker dialog built on a spinner. The caller's Items are shown after a fixed first entry
    /// taken from a string resource. When the dialog closes, DialogClosed carries the selected
    /// entry, or an empty string if the clear button was used. Both buttons only dismiss the
    /// dialog, the clear button after setting its flag, and the selection is read in OnDismiss.
    /// Touches outside the window do not close it, and on resume the window takes 90 percent of the
    /// display width.
    /// </summary>
    public class DialogSelectItem : AndroidX.Fragment.App.DialogFragment
    {
        ImageButton clearButton;
        ImageButton okButton;

        Spinner itemSpiner;
        /// <summary>
        /// Set only by the clear button; it makes OnDismiss report string.Empty instead of the
        /// selection.
        /// </summary>
        bool cleared;

        public List<string> Items { get; set; }

        public event EventHandler<DialogEventArgs> DialogClosed;
         
        public static DialogSelectItem NewInstace(Bundle bundle)
        {
            var fragment = new DialogSelectItem();
            fragment.Arguments = bundle;
            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Works on a copy, so inserting the first entry leaves the caller's list unchanged. A
            // null Items gives a list holding only that entry.
            List<string> items = new List<string>(Items ?? new List<string>());
            items.Insert(0, Resources.GetString(Resource.String.TypeCurrentCity));

            var view = inflater.Inflate(Resource.Layout.Dialog_SelectCityNotification, container, false);

            clearButton = view.FindViewById<ImageButton>(Resource.Id.dialog_selectItem_clear);
            okButton = view.FindViewById<ImageButton>(Resource.Id.dialog_selectItem_OK);
            itemSpiner = view.FindViewById<Spinner>(Resource.Id.dialog_selectItem_spiner);

            var adapter = new ArrayAdapter<string>(Android.App.Application.Context, Resource.Layout.support_simple_spinner_dropdown_item);
            adapter.AddAll(items);

            itemSpiner.Adapter = adapter;
     
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.SetCanceledOnTouchOutside(false);

            okButton.Click += (sender, e) =>
            {
                this.Dismiss();
            };

            clearButton.Click += (sender, e) =>
            {
                cleared = true;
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

            window.SetLayout((int)(width * 0.9), WindowManagerLayoutParams.WrapContent);
            window.SetGravity(GravityFlags.Center);
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // Without a clear, this returns whatever the spinner shows, which is the resource
            // entry at position 0 unless the user picked another one.
            DialogClosed?.Invoke(this, new DialogEventArgs { ReturnValue = cleared ? string.Empty : (string) itemSpiner.SelectedItem });
        }
    }
}
