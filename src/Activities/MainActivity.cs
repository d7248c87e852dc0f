/*
 * Sets up the launcher screen, counts launches, stores the consent region flag, starts a purchase
 * check, registers a background worker every 15 minutes and hosts fragments in one container. The
 * shared view model from App.Locator carries state across lifecycle calls. OnResume initializes it
 * unless told to skip once, OnStop saves its Items under UserData, and the permission result sets
 * its LocationPermission flag. The options menu swaps in the settings fragment on the back stack
 * or shows the help or about dialog.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Preference;
using AndroidX.Work;
using Traffic_Assistant.Fragments;
using Traffic_Assistant.ViewModel;
using Traffic_Assistant.Worker;
using Xamarin.Google.UserMesssagingPlatform;

namespace Traffic_Assistant
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", MainLauncher = true)]
    public class MainActivity : AppCompatActivity, IShowConsentForm
    {
        public MainViewModel Vm => App.Locator.Main;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // With readAgain false, defaults from the preferences XML are applied only once and do
            // not overwrite values the user has already set.
            PreferenceManager.SetDefaultValues(this, Resource.Xml.preferences, false);
            SetContentView(Resource.Layout.activity_main);
            SetSupportActionBar(FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar));
            // InAppReview launches its review flow on this static activity, so it has to be set
            // before any review is requested.
            InAppReview.Activity = this;

            Settings.SaveValue("LaunchCount", Settings.LoadValueInt("LaunchCount", 0) + 1);
            Settings.SaveValue("UserLocationInEeaOrUnknown", ConsentInformation.Instance.IsUserInEeaOrUnknown);
            // The returned task is discarded so OnCreate does not wait for the purchase check.
            _ = Vm.CheckPurchaseState();

            PeriodicWorkRequest request = new PeriodicWorkRequest.Builder(typeof(PeriodicGetTrafficWorker), TimeSpan.FromMinutes(15)).Build();
            // Keep leaves already enqueued work under this unique name in place, so repeated
            // launches neither restart nor duplicate the worker.
            WorkManager.GetInstance(this).EnqueueUniquePeriodicWork("PeriodicGetTrafficWorker", ExistingPeriodicWorkPolicy.Keep, request);

            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.parametrsFragment, Fragment1.NewInstance(), "Fragment1").Commit();
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // The flag skips exactly one resume and is then cleared, so the following resume
            // initializes again.
            if (Vm.SuppressInitialization)
            {
                Vm.SuppressInitialization = false;
                return;
            }
            await Vm.InitializeAsync(this);
            Settings.SaveValue("FirstLaunchPassed", true);
        }

        protected override async void OnStop()
        {
            base.OnStop();
            // Saves when initialized and either there are items or ClearConfigFlag is set, so an
            // emptied list still gets written once; the flag is then reset.
            if (Vm.Initialized && (Vm.Items.Count > 0 || Vm.ClearConfigFlag))
            {
                await Settings.SaveObject("UserData", Vm.Items);
                Vm.ClearConfigFlag = false;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // True only when there is at least one result and every result is granted; an empty
            // array, as from a cancelled request, gives false.
            Vm.LocationPermission = grantResults.Length > 0 && grantResults.All(x => x == Permission.Granted);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.main_menu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_settings)
            {
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.parametrsFragment, SettingsPage.NewInstance(), "SettingsPage").AddToBackStack("SettingsPage").Commit();
                return true;
            }
            if (item.ItemId == Resource.Id.menu_help)
            {
                new DialogHelp().Show(SupportFragmentManager, "dialog_fragment");
                return true;
            }
            if (item.ItemId == Resource.Id.menu_about)
            {
                new DialogAbout().Show(SupportFragmentManager, "dialog_fragment");
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public void ShowConsentForm()
        {
            ConsentForm.Show(this);
        }
    }
}
