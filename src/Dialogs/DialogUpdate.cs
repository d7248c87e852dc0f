/*
 * Update prompt whose only label reads the UpdateNow resource string, a space, then the installed
 * package's version name. The dialog has no title bar and closes on an outside touch.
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
    public class DialogUpdate : AndroidX.Fragment.App.DialogFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.Dialog_UpdateApp, container, false);

            ((TextView)view.FindViewById(Resource.Id.dialog_updateApp_textView)).Text = Resources.GetString(Resource.String.UpdateNow) + " " +
                Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionName;

            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.SetCanceledOnTouchOutside(true);
            return view;
        }
    }
}
