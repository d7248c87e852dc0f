/*
 * Full-screen help dialog showing a tab strip over a pager of help pages supplied by
 * SectionPagerAdapter. The adapter uses the child fragment manager, so the pages belong to this
 * dialog fragment rather than to the host activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using AndroidX.Fragment.App;
using Android.Provider;
using Android.Graphics;
using Google.Android.Material.Tabs;
using AndroidX.ViewPager.Widget;

namespace Traffic_Assistant
{
    public class DialogHelp : AndroidX.Fragment.App.DialogFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.Dialog_Help, container, false);

            var tabLayout = (TabLayout)view.FindViewById(Resource.Id.dialogHelp_tabLayout);
            var viewPager = (ViewPager)view.FindViewById(Resource.Id.dialogHelp_viewPager);

            viewPager.Adapter = new SectionPagerAdapter(base.ChildFragmentManager);
            tabLayout.SetupWithViewPager(viewPager);

            // The title bar has to be removed before the dialog's content is shown, which is why
            // this happens in OnCreateView.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.SetCanceledOnTouchOutside(true);
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            Window window = Dialog.Window;

            // The window is stretched to fill the screen on every resume, once it exists.
            window.SetLayout(WindowManagerLayoutParams.MatchParent, WindowManagerLayoutParams.MatchParent);
            window.SetGravity(GravityFlags.Center);  
        }

    }
}
