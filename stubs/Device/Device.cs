// Stand-in phone and its user: boots the stand-in host, starts the stand-in servers, launches the app's
// launcher activity and carries out typed commands, printing what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Host;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using AndroidX.RecyclerView.Widget;

namespace Device
{
    public sealed class Device
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private Servers.TrafficServer server;

        public string DataDir { get; }
        public static string DefaultDataDir => Path.Combine(Path.GetTempPath(), "traffic-assistant-device");
        public static readonly (double Lat, double Lon) DefaultLocation = (48.1394, 11.5655);

        public Device(string dataDir = null) { DataDir = dataDir ?? DefaultDataDir; }

        /// <summary>Boots the phone, starts the servers, points the app at them and launches the app.</summary>
        public string Start()
        {
            // The culture is always en-GB here, whatever the host's locale, unlike a device, where
            // the user's locale applies.
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-GB");
            Phone.Boot(typeof(Traffic_Assistant.App).Assembly, AppContext.BaseDirectory, DataDir);
            // A start is a new process: a fresh view model, free of the handlers the last run's views hooked on it.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Unregister<Traffic_Assistant.ViewModel.MainViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<Traffic_Assistant.ViewModel.MainViewModel>();
            Xamarin.Google.Android.Play.Core.Review.ReviewManagerFactory.Requests.Clear();
            Xamarin.Google.UserMesssagingPlatform.ConsentForm.Requests.Clear();
            AndroidX.Work.WorkCommands.Install();
            server = Servers.TrafficServer.Start();
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Phone.Application).Edit();
            prefs.PutString("TomTomHost", server.BaseAddress).PutString("GoogleMapsHost", server.BaseAddress).Commit();
            // Reverse geocoding returns the server place nearest the point, with longitude
            // differences scaled by 0.67, unlike Android's Geocoder, which asks a platform
            // service; an empty place table gives null.
            Android.Locations.Geocoder.Lookup = (lat, lon) => Address(server.Table.Places.OrderBy(p => Math.Pow(p.Point[0] - lat, 2) + Math.Pow((p.Point[1] - lon) * 0.67, 2)).FirstOrDefault());
            Phone.StartActivity(Phone.Application, Phone.Application.PackageManager.GetLaunchIntentForPackage(Phone.PackageName));
            Settle(10);
            return "Traffic Assistant started on the stand-in device (data: " + DataDir + ", servers: " + server.BaseAddress + ")";
        }

        private static Android.Locations.Address Address(Servers.Place place) => place == null ? null : new Android.Locations.Address(Java.Util.Locale.Default)
        {
            Thoroughfare = place.Street, SubThoroughfare = place.Number, PostalCode = place.PostalCode, SubLocality = place.Sublocality,
            Locality = place.Locality, CountryName = place.Country, Latitude = place.Point[0], Longitude = place.Point[1]
        };

        private static void Settle(double seconds, int idleWorkers = -1) => Phone.Pump(seconds, idleWorkers);

        /// <summary>Carries out one command line and returns what it prints.</summary>
        public string Run(string line)
        {
            var args = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0) return "";
            Phone.Toasts.Clear();
            int idleWorkers = UiContext.BusyWorkers(); // the command's own work on the thread pool is waited for
            string output;
            try { output = Execute(args[0], args.Skip(1).ToArray()); }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is FormatException || ex is IndexOutOfRangeException)
            {
                output = "error: " + ex.Message;
            }
            if (args[0] != "quit") Settle(args[0] == "wait" ? 20 : 5, idleWorkers);
            var toasts = Phone.Toasts.Select(t => "toast: " + t);
            return string.Join("\n", new[] { output }.Concat(toasts).Where(s => !string.IsNullOrEmpty(s)));
        }

        private string Execute(string command, string[] a)
        {
            switch (command)
            {
                case "screen": return Screen();
                case "tap": return Tap(a[0]);
                case "longtap": Find(a[0]).PerformLongClick(); return "";
                case "row": return Row(a[0], int.Parse(a[1]), false);
                case "longrow": return Row(a[0], int.Parse(a[1]), true);
                case "set": return Set(a[0], string.Join(" ", a.Skip(1)));
                case "button": return Button(a[0]);
                case "menu": return Menu(a[0]);
                case "swipe": return Swipe(a[0], int.Parse(a[1]), a[2]);
                case "drag": return Drag(a[0], int.Parse(a[1]), int.Parse(a[2]));
                case "pref": return Pref(a[0], string.Join(" ", a.Skip(1)));
                case "map": return Map(a);
                case "gps": return Gps(a);
                case "work": return AndroidX.Work.WorkCommands.Work();
                case "notifications": return AndroidX.Work.WorkCommands.Notifications();
                case "widget": return Widget(a);
                case "intents": return Intents();
                case "back": return Back();
                case "wait": return "";
                case "quit": Quit(); return "";
                default: throw new ArgumentException("unknown command " + command);
            }
        }

        // --- The screen: windows from bottom to top ---

        private IEnumerable<View> Windows()
        {
            var activity = Phone.CurrentActivity;
            if (activity?.Content != null) yield return activity.Content;
            foreach (var d in Phone.Dialogs.Where(d => d.Context == activity || activity == null)) if (d.ContentView != null) yield return d.ContentView;
            foreach (var p in Phone.Popups) if (p.ContentView != null) yield return p.ContentView;
        }

        public string Screen()
        {
            var text = new StringBuilder();
            var activity = Phone.CurrentActivity;
            if (activity == null) return "no activity";
            text.AppendLine($"activity {activity.GetType().Name} \"{activity.Title}\"");
            if (activity.Content != null) Dump(activity.Content, 1, text);
            foreach (var dialog in Phone.Dialogs)
            {
                text.AppendLine("dialog" + (dialog.Title != null ? $" \"{dialog.Title}\"" : "") + (dialog is AndroidX.AppCompat.App.AlertDialog alert && alert.Message != null ? $" \"{alert.Message}\"" : ""));
                if (dialog.ContentView != null) Dump(dialog.ContentView, 1, text);
                if (dialog is AndroidX.AppCompat.App.AlertDialog ad)
                    foreach (var b in ad.Buttons) text.AppendLine($"  button {b.Key.ToString().ToLowerInvariant()} \"{b.Value.Text}\"");
            }
            foreach (var popup in Phone.Popups) { text.AppendLine("popup"); Dump(popup.ContentView, 1, text); }
            foreach (var menu in Phone.PopupMenus)
            {
                text.AppendLine("menu");
                foreach (var item in ((Android.Views.Menu)menu.Menu).Items.Where(i => i.IsVisible))
                    text.AppendLine($"  {Phone.Resources.NameOf(item.ItemId)} \"{item.TitleFormatted}\"" + (item.IsEnabled ? "" : " disabled"));
            }
            foreach (var line in StoreForms()) text.AppendLine(line);
            return text.ToString().TrimEnd();
        }

        private static void Dump(View view, int depth, StringBuilder text)
        {
            if (view.Visibility != ViewStates.Visible) return;
            string id = view.Id != 0 ? Phone.Resources.NameOf(view.Id) ?? "-" : "-";
            string description = view.Describe();
            if (!view.Enabled) description = (description == null ? "" : description + " ") + "disabled";
            if (view.Drawn?.Operations.Count > 0) description = (description == null ? "" : description + " ") + "drawn [" + string.Join("; ", view.Drawn.Operations) + "]";
            if (!(view is ViewGroup) || view.Id != 0 || description != null)
                text.AppendLine(new string(' ', depth * 2) + id + " " + view.GetType().Name + (description != null ? " " + description : ""));
            else depth--;
            if (view is RecyclerView || view is AbsListView)
            {
                int row = 0;
                foreach (var child in ((ViewGroup)view).Children)
                {
                    text.AppendLine(new string(' ', (depth + 1) * 2) + "row " + row++);
                    Dump(child, depth + 2, text);
                }
            }
            else if (view is ViewGroup group) foreach (var child in group.Children) Dump(child, depth + 1, text);
        }

        // --- Finding views: "ID" or "ID#K" (K-th in tree order), top window first ---

        private static IEnumerable<View> All(View root)
        {
            if (root.Visibility != ViewStates.Visible) yield break;
            yield return root;
            if (root is ViewGroup group) foreach (var child in group.Children) foreach (var v in All(child)) yield return v;
        }

        private View Find(string spec, bool required = true)
        {
            var parts = spec.Split('#');
            int id = Phone.Resources.IdOf("Id", parts[0]);
            int index = parts.Length > 1 ? int.Parse(parts[1]) : 0;
            foreach (var window in Windows().Reverse())
            {
                var matches = All(window).Where(v => v.Id == id && id != 0).ToList();
                if (matches.Count > index) return matches[index];
            }
            if (required) throw new ArgumentException("no visible view " + spec);
            return null;
        }

        private string Tap(string spec)
        {
            var view = Find(spec, false);
            if (view != null) return view.PerformClick() ? "" : "not clickable";
            var preference = Preferences()?.FindPreference(spec) ?? throw new ArgumentException("no visible view " + spec);
            return preference.PerformClick() ? "" : "not enabled";
        }

        private string Row(string spec, int n, bool longClick)
        {
            var view = Find(spec);
            if (view is RecyclerView recycler)
            {
                var holder = recycler.FindViewHolderForAdapterPosition(n) ?? throw new ArgumentException("no row " + n);
                if (longClick) holder.ItemView.PerformLongClick(); else holder.ItemView.PerformClick();
                return "";
            }
            if (view is AbsListView list)
            {
                if (n >= list.Count) throw new ArgumentException("no row " + n);
                return (longClick ? list.PerformItemLongClick(n) : list.PerformItemClick(n)) ? "" : "nothing happens";
            }
            throw new ArgumentException(spec + " is no list");
        }

        private string Set(string spec, string value)
        {
            var view = Find(spec);
            switch (view)
            {
                case TimePicker picker:
                    var time = TimeSpan.ParseExact(value, "h\\:mm", Invariant);
                    picker.Hour = time.Hours; picker.Minute = time.Minutes; break;
                case CompoundButton check: check.Checked = bool.Parse(value); break;
                case Spinner spinner: spinner.SetSelection(int.Parse(value)); break;
                case TextView textView: textView.Text = value; break;
                default: throw new ArgumentException(spec + " takes no value");
            }
            return "";
        }

        private string Button(string which)
        {
            var dialog = Phone.Dialogs.LastOrDefault() ?? throw new ArgumentException("no dialog");
            var type = which switch { "positive" => DialogButtonType.Positive, "negative" => DialogButtonType.Negative, "neutral" => DialogButtonType.Neutral, _ => throw new ArgumentException(which) };
            return dialog.PressButton(type) ? "" : "no such button";
        }

        private string Menu(string idName)
        {
            int id = Phone.Resources.IdOf("Id", idName);
            var popup = Phone.PopupMenus.LastOrDefault();
            if (popup != null)
            {
                var item = popup.Menu.FindItem(id) ?? throw new ArgumentException("no menu item " + idName);
                return popup.Pick(item) ? "" : "disabled";
            }
            var activity = Phone.CurrentActivity;
            var option = activity.GetOptionsMenu().FindItem(id) ?? throw new ArgumentException("no menu item " + idName);
            return activity.SelectOptionsItem(option) ? "" : "nothing happens";
        }

        private string Swipe(string spec, int n, string direction)
        {
            var recycler = Find(spec) as RecyclerView ?? throw new ArgumentException(spec + " is no list");
            // "right" reveals the row's right-hand action: the finger moves to the left.
            float offset = recycler.Width / 2f * (direction == "right" ? -1 : direction == "left" ? 1 : throw new ArgumentException("swipe takes left or right"));
            (recycler.TouchHelper ?? throw new ArgumentException(spec + " does not swipe")).Swipe(n, offset);
            return "";
        }

        private string Drag(string spec, int from, int to)
        {
            var recycler = Find(spec) as RecyclerView ?? throw new ArgumentException(spec + " is no list");
            (recycler.TouchHelper ?? throw new ArgumentException(spec + " does not drag")).Drag(from, to);
            return "";
        }

        private PreferenceFragmentCompat Preferences() =>
            (Phone.CurrentActivity as FragmentActivity)?.SupportFragmentManager.Fragments.OfType<PreferenceFragmentCompat>().LastOrDefault();

        private string Pref(string key, string value)
        {
            var preference = (Preferences() ?? throw new ArgumentException("no settings screen")).FindPreference(key) ?? throw new ArgumentException("no preference " + key);
            return preference.ChangeTo(value) ? "" : "not changed";
        }

        private string Map(string[] a)
        {
            var root = Windows().First();
            if (a.Length == 0) return Android.Gms.Maps.MapCommands.Show(root);
            double D(int i) => double.Parse(a[i], Invariant);
            switch (a[0])
            {
                case "click": return Android.Gms.Maps.MapCommands.Click(root, D(1), D(2)) ?? "";
                case "longclick": return Android.Gms.Maps.MapCommands.LongClick(root, D(1), D(2)) ?? "";
                case "marker": return Android.Gms.Maps.MapCommands.MarkerClick(root, int.Parse(a[1])) ?? "";
                case "polyline": return Android.Gms.Maps.MapCommands.PolylineClick(root, int.Parse(a[1])) ?? "";
                default: throw new ArgumentException("map takes click, longclick, marker or polyline");
            }
        }

        private string Gps(string[] a)
        {
            var (lat, lon) = a.Length >= 2 ? (double.Parse(a[0], Invariant), double.Parse(a[1], Invariant)) : DefaultLocation;
            // The fix is set directly and the maps are told at once, with no location provider,
            // permission or update interval involved as on Android.
            Phone.Location = new Android.Locations.Location("gps") { Latitude = lat, Longitude = lon };
            Android.Gms.Maps.MapsHost.LocationChanged();
            return "";
        }

        private string Widget(string[] a)
        {
            if (a.Length == 0) return AndroidX.Work.WorkCommands.Widget();
            if (a[0] == "add") return AndroidX.Work.WorkCommands.WidgetAdd();
            if (a[0] == "tap") return AndroidX.Work.WorkCommands.WidgetTap(int.Parse(a[1]), a[2]);
            throw new ArgumentException("widget takes add or tap");
        }

        private string Intents() => string.Join("\n", Phone.OutsideIntents.Select(i => "intent: " + i)
            .Concat(StoreForms()));

        /// <summary>The store's review requests and the ads-consent forms shown since the launch.</summary>
        private static IEnumerable<string> StoreForms() => Xamarin.Google.Android.Play.Core.Review.ReviewManagerFactory.Requests.Select(r => "review: " + r)
            .Concat(Xamarin.Google.UserMesssagingPlatform.ConsentForm.Requests.Select(r => "consent: " + r));

        private string Back()
        {
            if (Phone.PopupMenus.LastOrDefault() is PopupMenu menu) { menu.Dismiss(); return ""; }
            if (Phone.Popups.LastOrDefault() is PopupWindow popup) { popup.Dismiss(); return ""; }
            if (Phone.Dialogs.LastOrDefault() is Dialog dialog) { if (dialog.Cancelable) dialog.Cancel(); return ""; }
            Phone.CurrentActivity?.OnBackPressed();
            return "";
        }

        /// <summary>The user leaves: the activity pauses and stops, and its work finishes.</summary>
        public void Quit()
        {
            Phone.CurrentActivity?.PerformStop();
            Settle(10);
            server?.Stop();
            server = null;
        }
    }
}
