// Stand-in for Android.Content, Android.Content.Res, Android.Content.PM and Android.OS: contexts, intents, bundles,
// resources, assets and file-backed shared preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Host;
using Android.OS;
using Newtonsoft.Json.Linq;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string WindowService = "window";
        public const string NotificationService = "notification";
        public const string AppwidgetService = "appwidget";

        public virtual Res.Resources Resources => Res.Resources.Instance;
        public virtual Res.AssetManager Assets => Res.AssetManager.Instance;
        public virtual string PackageName => Phone.PackageName;
        public virtual Context ApplicationContext => Phone.Application;
        public virtual PM.PackageManager PackageManager => PM.PackageManager.Instance;
        public virtual void StartActivity(Intent intent) => Phone.StartActivity(this, intent);
        public virtual void SendBroadcast(Intent intent) => Phone.SendBroadcast(this, intent);
        /// <summary>
        /// Starts nothing and always returns null in this stub, whereas Android starts the service
        /// and returns its component name.
        /// </summary>
        public virtual ComponentName StartService(Intent intent) => null;
        public string GetString(int resId) => Resources.GetString(resId);
        public virtual Java.Lang.Object GetSystemService(string name) => Phone.SystemService(this, name);
    }

    public class ContextWrapper : Context
    {
        /// <summary>
        /// Takes no base context in this stub, unlike Android's ContextWrapper, which is built
        /// around a base context and delegates to it.
        /// </summary>
        public ContextWrapper() { }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000, SingleTop = 0x20000000,
        ReorderToFront = 0x00020000
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string package, string cls) { PackageName = package; ClassName = cls; }
        public ComponentName(Context context, string cls) : this(context?.PackageName, cls) { Type = Phone.AppAssembly.GetTypes().FirstOrDefault(t => t.FullName == cls || t.Name == cls); }
        public Type Type { get; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { ComponentType = type; Package = context?.PackageName; }
        /// <summary>
        /// Copies everything except the categories in this stub, whereas Android's copy constructor
        /// also copies them.
        /// </summary>
        public Intent(Intent other) { Action = other.Action; Data = other.Data; ComponentType = other.ComponentType; Package = other.Package; Flags = other.Flags; Extras = new Bundle(other.Extras); }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public Type ComponentType { get; set; }
        public string Package { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras { get; private set; } = new Bundle();
        public List<string> Categories { get; } = new List<string>();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri uri) { Data = uri; return this; }
        public Intent SetPackage(string package) { Package = package; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        public Intent PutExtra(string key, string value) { Extras.PutString(key, value); return this; }
        public Intent PutExtra(string key, int value) { Extras.PutInt(key, value); return this; }
        public Intent PutExtra(string key, bool value) { Extras.PutBoolean(key, value); return this; }
        /// <summary>The intent written as a URI (intent: scheme), so equal intents give equal URIs.</summary>
        public string ToUri(IntentUriType flags) => "intent:" + (Data?.ToString() ?? "") + "#Intent;" + (Action != null ? "action=" + Action + ";" : "") + (ComponentType != null ? "component=" + ComponentType.FullName + ";" : "") + string.Concat(Extras.KeySet().OrderBy(k => k).Select(k => "S." + k + "=" + Extras.Get(k) + ";")) + "end";
        public string GetStringExtra(string key) => Extras.GetString(key);
        public int GetIntExtra(string key, int defaultValue) => Extras.GetInt(key, defaultValue);
        public bool GetBooleanExtra(string key, bool defaultValue) => Extras.GetBoolean(key, defaultValue);

        /// <summary>Fills this intent's empty parts from another (the template filled in by a list row).</summary>
        public int FillIn(Intent other, int flags)
        {
            // In this stub the flags are ignored, the package and categories are not filled, and 0
            // is returned, while Android lets flags force overwrites and returns a mask of the
            // fields it changed.
            Action ??= other.Action; Data ??= other.Data; ComponentType ??= other.ComponentType;
            Extras.PutAll(other.Extras);
            return 0;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Package != null && ComponentType == null) parts.Add("pkg=" + Package);
            if (ComponentType != null) parts.Add("cmp=" + ComponentType.Name);
            if (Extras.Count > 0) parts.Add("extras=" + Extras);
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public enum IntentUriType { AndroidAppScheme = 2 }

    public interface IDialogInterface
    {
    }

    public interface IDialogInterfaceOnClickListener { void OnClick(IDialogInterface dialog, int which); }
    public interface IDialogInterfaceOnDismissListener { void OnDismiss(IDialogInterface dialog); }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        ICollection<string> GetStringSet(string key, ICollection<string> defValues);
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
    }


    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
        bool Commit();
    }

    /// <summary>Preferences kept in a JSON file under the data folder, as Android keeps them in shared_prefs/.</summary>
    public sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> opened = new Dictionary<string, SharedPreferences>();
        private readonly string path;
        private JObject values;

        public static SharedPreferences Get(string name)
        {
            var path = Path.Combine(Phone.DataDir, "shared_prefs", name + ".json");
            lock (opened)
            {
                if (!opened.TryGetValue(path, out var prefs)) opened[path] = prefs = new SharedPreferences(path);
                return prefs;
            }
        }

        private SharedPreferences(string path)
        {
            this.path = path;
            values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        private T Read<T>(string key, T defValue) { lock (this) return values.TryGetValue(key, out var v) && v.Type != JTokenType.Null ? v.ToObject<T>() : defValue; }
        public string GetString(string key, string defValue) => Read(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public long GetLong(string key, long defValue) => Read(key, defValue);
        public float GetFloat(string key, float defValue) => Read(key, defValue);
        public ICollection<string> GetStringSet(string key, ICollection<string> defValues) => Read<List<string>>(key, null) ?? defValues;
        public bool Contains(string key) { lock (this) return values.ContainsKey(key); }
        public ISharedPreferencesEditor Edit() => new Editor(this);

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences prefs;
            private readonly Dictionary<string, JToken> changes = new Dictionary<string, JToken>();
            public Editor(SharedPreferences prefs) { this.prefs = prefs; }
            private ISharedPreferencesEditor Put(string key, JToken value) { changes[key] = value; return this; }
            /// <summary>
            /// A null value is stored as a JSON null, so Contains still reports the key; in
            /// Android, putting a null string removes the key.
            /// </summary>
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value == null ? JValue.CreateNull() : new JValue(value));
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, new JValue(value));
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, new JValue(value));
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, new JValue(value));
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, new JValue(value));
            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Put(key, new JArray(values.ToArray()));
            /// <summary>
            /// Writes the file synchronously and always reports true, so a failed write throws here
            /// instead of returning false as Android's commit does.
            /// </summary>
            public bool Commit()
            {
                lock (prefs)
                {
                    foreach (var change in changes)
                        if (change.Value == null) prefs.values.Remove(change.Key); else prefs.values[change.Key] = change.Value;
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs.path));
                    File.WriteAllText(prefs.path, prefs.values.ToString());
                }
                return true;
            }
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static readonly Resources Instance = new Resources();
        private static ResourceTable Table => Phone.Resources;

        public string GetString(int id) => Table.String(id);
        public string[] GetStringArray(int id) => Table.Array(id);
        public float GetDimension(int id) => Table.Dimension(id) * DisplayMetrics.Density;
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public class NotFoundException : global::System.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        public static readonly AssetManager Instance = new AssetManager();
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Phone.PackageDir, "Assets", fileName));
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    [Flags]
    public enum PackageInfoFlags { }

    public class ResolveInfo : Java.Lang.Object { }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long LongVersionCode { get; set; }
        public string PackageName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public static readonly PackageManager Instance = new PackageManager();
        public class NameNotFoundException : Java.Lang.Exception { public NameNotFoundException(string message) : base(message) { } }

        /// <summary>The app itself and the store are installed: the store takes market: URIs, other apps' intents find no activity.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            Phone.FindActivity(intent) != null || intent.Data?.ToString().StartsWith("market:") == true ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();

        /// <summary>
        /// Only the app's own package gets an intent here, and it has no component set, whereas
        /// Android resolves the launcher activity of any installed package.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName) =>
            packageName == Phone.PackageName ? new Intent(Intent.ActionMain) { Package = packageName }.AddCategory(Intent.CategoryLauncher) : null;

        /// <summary>
        /// The version code is fixed at 1 in this stub.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) =>
            packageName == Phone.PackageName ? new PackageInfo { PackageName = packageName, VersionName = Phone.VersionName, VersionCode = 1, LongVersionCode = 1 } : throw new NameNotFoundException(packageName);
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> map = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) PutAll(other); }
        public int Count => map.Count;
        public ICollection<string> KeySet() => map.Keys;
        public void PutAll(Bundle other) { foreach (var kv in other.map) map[kv.Key] = kv.Value; }
        private T Get<T>(string key, T defaultValue) => map.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        public void PutString(string key, string value) => map[key] = value;
        public void PutInt(string key, int value) => map[key] = value;
        public void PutBoolean(string key, bool value) => map[key] = value;
        public void PutFloat(string key, float value) => map[key] = value;
        public object Get(string key) => map.TryGetValue(key, out var v) ? v : null;
        public string GetString(string key) => Get<string>(key, null);
        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key, defaultValue);
        public float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public override string ToString() => "{" + string.Join(", ", map.Select(kv => kv.Key + "=" + kv.Value)) + "}";
    }

    public enum BuildVersionCodes { M = 23, O = 26, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API 33 in this stub, whatever the device would report on Android.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;
        private Uri(string text) { this.text = text; }
        public static Uri Parse(string text) => new Uri(text);
        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        /// <summary>
        /// Always en-US in this stub, rather than the device's locale.
        /// </summary>
        public static Locale Default { get; } = new Locale("en", "US");
        public Locale(string language, string country) { Language = language; Country = country; }
        public string Language { get; }
        public string Country { get; }
    }
}

