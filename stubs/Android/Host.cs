// Stand-in phone: the UI thread's queue, the app's package (resources, assets, data folder), running activities,
// open dialogs and popups, and what was started outside the app. The Device drives it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;

namespace Android.Host
{
    /// <summary>The one UI thread: work posted here runs when the Device pumps the queue.</summary>
    public sealed class UiContext : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private int pending;
        public Thread Thread { get; } = Thread.CurrentThread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) d(state);
            else { using var done = new ManualResetEventSlim(); Post(s => { d(s); done.Set(); }, state); done.Wait(); }
        }
        public override void OperationStarted() => Interlocked.Increment(ref pending);
        public override void OperationCompleted() => Interlocked.Decrement(ref pending);
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Runs what is queued; while requests are in flight it waits for their answers (up to timeout),
        /// and while work the app started on the thread pool (Task.Run) waits or runs (beyond the workers busy
        /// before, idleWorkers), and returns once the queue stays quiet for a moment (longer while awaits are pending).
        /// </summary>
        public void Pump(TimeSpan timeout, int idleWorkers = -1)
        {
            var end = DateTime.UtcNow + timeout;
            var quietSince = DateTime.UtcNow;
            if (idleWorkers < 0) idleWorkers = BusyWorkers();
            while (DateTime.UtcNow < end)
            {
                if (queue.TryTake(out var item, 10)) { Run(item); quietSince = DateTime.UtcNow; continue; }
                if (Phone.Busy > 0 || Phone.HttpInFlight > 0 || ThreadPool.PendingWorkItemCount > 0 || BusyWorkers() > idleWorkers) { quietSince = DateTime.UtcNow; continue; }
                if (DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(pending <= 0 ? 100 : 300)) return;
            }
        }

        public static int BusyWorkers()
        {
            ThreadPool.GetAvailableThreads(out int available, out _);
            ThreadPool.GetMaxThreads(out int max, out _);
            return max - available;
        }

        private static void Run((SendOrPostCallback, object) item)
        {
            try { item.Item1(item.Item2); }
            catch (Exception ex) { Phone.Log("E", "AndroidRuntime", ex.ToString()); }
        }
    }

    public static class Phone
    {
        public static UiContext Ui { get; private set; }
        public static string DataDir { get; private set; }
        public static string PackageDir { get; private set; }
        public static string PackageName { get; private set; } = "com.company.Traffic_Assistant";
        public static string VersionName { get; private set; } = "1.0";
        public static Assembly AppAssembly { get; private set; }
        public static ResourceTable Resources { get; private set; }
        public static Application Application { get; private set; }
        public static readonly List<Activity> Activities = new List<Activity>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly List<Widget.PopupWindow> Popups = new List<Widget.PopupWindow>();
        public static readonly List<Widget.PopupMenu> PopupMenus = new List<Widget.PopupMenu>();
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<Intent> OutsideIntents = new List<Intent>();
        public static readonly List<string> LogLines = new List<string>();
        public static Locations.Location Location { get; set; }
        /// <summary>Work outside the UI queue that the Device waits for.</summary>
        public static int Busy;
        private static int httpInFlight;
        /// <summary>HTTP requests the app has in flight, counted from the HTTP client's diagnostics.</summary>
        public static int HttpInFlight => httpInFlight;
        private static IDisposable httpWatch;

        private sealed class Watch<T> : IObserver<T>
        {
            private readonly Action<T> next;
            public Watch(Action<T> next) { this.next = next; }
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

        private static void WatchHttp()
        {
            httpWatch ??= System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new Watch<System.Diagnostics.DiagnosticListener>(listener =>
            {
                if (listener.Name != "HttpHandlerDiagnosticListener") return;
                listener.Subscribe(new Watch<KeyValuePair<string, object>>(e =>
                {
                    if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref httpInFlight);
                    if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref httpInFlight);
                }));
            }));
        }

        public static Activity CurrentActivity => Activities.LastOrDefault();

        /// <summary>System services by name (Context.GetSystemService).</summary>
        public static readonly Dictionary<string, Func<Context, Java.Lang.Object>> Services = new Dictionary<string, Func<Context, Java.Lang.Object>>();
        public static Java.Lang.Object SystemService(Context context, string name) => Services.TryGetValue(name, out var make) ? make(context) : null;

        /// <summary>Location permission is granted while the device has a location.</summary>
        public static Content.PM.Permission Permission(string permission) =>
            permission.Contains("LOCATION") && Location == null ? Content.PM.Permission.Denied : Content.PM.Permission.Granted;

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var results = permissions.Select(Permission).ToArray();
            // Answers at once from the device's location state with no prompt, while Android first
            // shows the user a permission dialog.
            Ui.Post(_ => activity.OnRequestPermissionsResult(requestCode, permissions, results), null);
        }

        /// <summary>Delivers a broadcast to the app's receivers whose class or intent filter matches.</summary>
        public static void SendBroadcast(Context context, Intent intent)
        {
            foreach (var type in AppAssembly.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract))
            {
                bool matches = intent.ComponentType == type || (intent.ComponentType == null && type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
                if (matches) ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(context, intent);
            }
        }

        /// <summary>Boots the phone for the app in appAssembly, whose files (Resources, Assets, manifest) lie in packageDir.</summary>
        public static void Boot(Assembly appAssembly, string packageDir, string dataDir)
        {
            WatchHttp();
            Ui = new UiContext();
            SynchronizationContext.SetSynchronizationContext(Ui);
            AppAssembly = appAssembly;
            PackageDir = packageDir;
            DataDir = dataDir;
            Directory.CreateDirectory(dataDir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dataDir);
            Activities.Clear(); Dialogs.Clear(); Popups.Clear(); PopupMenus.Clear(); Toasts.Clear(); OutsideIntents.Clear();
            Location = null;
            var manifest = Path.Combine(packageDir, "Properties", "AndroidManifest.xml");
            if (File.Exists(manifest))
            {
                var root = System.Xml.Linq.XDocument.Load(manifest).Root;
                PackageName = (string)root.Attribute("package") ?? PackageName;
                VersionName = (string)root.Attribute(ResourceTable.AndroidNs + "versionName") ?? VersionName;
            }
            Resources = new ResourceTable(appAssembly, Path.Combine(packageDir, "Resources"));
            Services["window"] = c => (Java.Lang.Object)Views.Window.Manager;
            Services["layout_inflater"] = c => Views.LayoutInflater.From(c);
            Application = new Application();
            Application.Context = Application;
        }

        public static void Log(string level, string tag, string message)
        {
            lock (LogLines) LogLines.Add($"{level}/{tag}: {message}");
        }

        public static void Pump(double seconds = 0.2, int idleWorkers = -1) => Ui.Pump(TimeSpan.FromSeconds(seconds), idleWorkers);

        /// <summary>Finds the activity class for an intent's component, or the launcher.</summary>
        public static Type FindActivity(Intent intent)
        {
            if (intent?.ComponentType != null) return intent.ComponentType;
            if (intent?.Action == Intent.ActionMain || intent?.Package == PackageName)
                return AppAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return null;
        }

        /// <summary>Starts an activity of the app, or records an intent that leaves the app.</summary>
        public static void StartActivity(Context from, Intent intent)
        {
            var type = FindActivity(intent);
            // An intent naming no activity of this app is only recorded; Android would resolve it
            // against other installed apps or throw ActivityNotFoundException.
            if (type == null) { OutsideIntents.Add(intent); return; }
            var existing = Activities.FirstOrDefault(a => a.GetType() == type);
            if (existing != null && (intent.Flags & (ActivityFlags.ClearTop | ActivityFlags.SingleTop | ActivityFlags.ReorderToFront)) != 0)
            {
                while (CurrentActivity != existing) CurrentActivity.FinishNow();
                if (!existing.IsResumed) existing.PerformResume();
                return;
            }
            if (existing != null && intent.Action == Intent.ActionMain)
            {
                if (!existing.IsResumed) existing.PerformResume();
                return;
            }
            // Stops the current activity, then creates, starts and resumes the new one
            // synchronously inside this call; Android schedules the start for later, pauses the
            // old activity first and stops it only once the new one is visible.
            CurrentActivity?.PerformStop();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Activities.Add(activity);
            activity.PerformCreate();
        }
    }
}
