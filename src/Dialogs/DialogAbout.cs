/*
 * Dialog fragment showing the about layout, with its version text built from the installed
 * package's version name; it drops the title bar and closes on a tap outside.
 */
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using System;

namespace Traffic_Assistant
{
    public class DialogAbout : DialogFragment
    {
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.dialog_about, container, false);
            view.FindViewById<Android.Widget.TextView>(Resource.Id.txt_version).Text = "Version: " + Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionName;
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.SetCanceledOnTouchOutside(true);

            return view;
        }

    }
}
