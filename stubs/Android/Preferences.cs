// Stand-in for AndroidX.Preference: preference screens built from the app's preference XML, stored in the
// default shared preferences, with change and click events; the fragment shows each preference as a row.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;

namespace AndroidX.Preference
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => SharedPreferences.Get(Phone.PackageName + "_preferences");

        /// <summary>Stores each default value of the preference XML whose key holds no value yet.</summary>
        public static void SetDefaultValues(Context context, int resId, bool readAgain)
        {
            // readAgain is ignored, so every call stores the defaults of keys still unset, unlike
            // Android, where with readAgain false the defaults are applied only on the first call.
            foreach (var e in Phone.Resources.File("xml", resId).Root.Elements()) PreferenceFragmentCompat.Build(context, e);
        }
    }

    public class Preference : Java.Lang.Object
    {
        public Preference(Context context) { Context = context; }
        public Context Context { get; }
        public string Key { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        internal string DefaultValue { get; set; }
        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;
        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;
        protected ISharedPreferences Store => PreferenceManager.GetDefaultSharedPreferences(Context);

        /// <summary>The value shown for this preference on the screen.</summary>
        public virtual string ValueText => null;
        /// <summary>Turns the text a user enters into the preference's value.</summary>
        internal virtual Java.Lang.Object Parse(string text) => text;
        internal virtual void Persist(Java.Lang.Object value) { }
        /// <summary>Attached to a screen: a default value is stored when the key has none yet, as onSetInitialValue does.</summary>
        internal void SetInitialValue() { if (Key != null && DefaultValue != null && !Store.Contains(Key)) Persist(Parse(DefaultValue)); }

        public bool CallChangeListener(Java.Lang.Object newValue)
        {
            var args = new PreferenceChangeEventArgs(true, this, newValue);
            PreferenceChange?.Invoke(this, args);
            return args.Handled;
        }

        /// <summary>A user's change: listeners are asked, then the value is stored.</summary>
        public bool ChangeTo(string text)
        {
            if (!Enabled || !Visible) return false;
            var value = Parse(text);
            if (!CallChangeListener(value)) return false;
            Persist(value);
            return true;
        }

        public bool PerformClick()
        {
            if (!Enabled || !Visible) return false;
            var args = new PreferenceClickEventArgs(true, this);
            PreferenceClick?.Invoke(this, args);
            return true;
        }

        public class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue) { Handled = handled; Preference = preference; NewValue = newValue; }
            public bool Handled { get; set; }
            public Preference Preference { get; }
            public Java.Lang.Object NewValue { get; }
        }
        public class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled, Preference preference) { Handled = handled; Preference = preference; }
            public bool Handled { get; set; }
            public Preference Preference { get; }
        }
    }

    public class PreferenceGroup : Preference
    {
        public PreferenceGroup(Context context) : base(context) { }
        public List<Preference> Children { get; } = new List<Preference>();
        public void AddPreference(Preference preference) => Children.Add(preference);
        public IEnumerable<Preference> All => Children.SelectMany(c => new[] { c }.Concat(c is PreferenceGroup g ? g.All : Enumerable.Empty<Preference>()));
        public Preference FindPreference(string key) => All.FirstOrDefault(p => p.Key == key);
    }

    public class PreferenceScreen : PreferenceGroup { public PreferenceScreen(Context context) : base(context) { } }
    public class PreferenceCategory : PreferenceGroup { public PreferenceCategory(Context context) : base(context) { } }

    public class ListPreference : Preference
    {
        public ListPreference(Context context) : base(context) { }
        public string[] Entries { get; set; } = new string[0];
        public string[] EntryValues { get; set; } = new string[0];
        public string Value { get => Store.GetString(Key, DefaultValue); set => Store.Edit().PutString(Key, value).Commit(); }
        public override string ValueText => Value;
        internal override Java.Lang.Object Parse(string text) => EntryValues.Contains(text) ? text : throw new ArgumentException(Key + " takes one of: " + string.Join(", ", EntryValues));
        internal override void Persist(Java.Lang.Object value) => Value = value.ToString();
    }

    public class EditTextPreference : Preference
    {
        public EditTextPreference(Context context) : base(context) { }
        public string Text { get => Store.GetString(Key, DefaultValue); set => Store.Edit().PutString(Key, value).Commit(); }
        public override string ValueText => Text;
        internal override void Persist(Java.Lang.Object value) => Text = value.ToString();
    }

    public class TwoStatePreference : Preference
    {
        public TwoStatePreference(Context context) : base(context) { }
        public bool Checked { get => Store.GetBoolean(Key, DefaultValue == "true"); set => Store.Edit().PutBoolean(Key, value).Commit(); }
        public override string ValueText => Checked ? "on" : "off";
        internal override Java.Lang.Object Parse(string text) => bool.Parse(text);
        internal override void Persist(Java.Lang.Object value) => Checked = (bool)value;
    }
    public class SwitchPreference : TwoStatePreference { public SwitchPreference(Context context) : base(context) { } }
    public class SwitchPreferenceCompat : TwoStatePreference { public SwitchPreferenceCompat(Context context) : base(context) { } }
    public class CheckBoxPreference : TwoStatePreference { public CheckBoxPreference(Context context) : base(context) { } }

    public class SeekBarPreference : Preference
    {
        public SeekBarPreference(Context context) : base(context) { }
        public int Min { get; set; }
        public int Max { get; set; } = 100;
        /// <summary>
        /// The setter stores any number, unlike Android, where setValue clamps it into Min..Max;
        /// here only ChangeTo, through Parse, checks the range.
        /// </summary>
        public int Value { get => Store.GetInt(Key, int.TryParse(DefaultValue, out var d) ? d : 0); set => Store.Edit().PutInt(Key, value).Commit(); }
        public override string ValueText => Value.ToString();
        internal override Java.Lang.Object Parse(string text) { int v = int.Parse(text); return v < Min || v > Max ? throw new ArgumentException(Key + " takes " + Min + ".." + Max) : v; }
        internal override void Persist(Java.Lang.Object value) => Value = (int)value;
    }

    /// <summary>A row of the preference list, showing one preference.</summary>
    public sealed class PreferenceRow : View
    {
        public PreferenceRow(Context context, Preference preference) : base(context) { Preference = preference; }
        public Preference Preference { get; }
        public override ViewStates Visibility { get => Preference.Visible ? ViewStates.Visible : ViewStates.Gone; set { } }
        public override string Describe() => $"{Preference.Key} \"{Preference.Title}\"" + (Preference.ValueText != null ? " = " + Preference.ValueText : "") + (Preference.Summary != null ? $" ({Preference.Summary})" : "") + (Preference.Enabled ? "" : " disabled");
    }

    public abstract class PreferenceFragmentCompat : AndroidX.Fragment.App.Fragment
    {
        public PreferenceScreen PreferenceScreen { get; private set; }
        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            OnCreatePreferences(savedInstanceState, null);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var list = new Android.Widget.LinearLayout(Context) { Orientation = Android.Widget.Orientation.Vertical };
            foreach (var p in PreferenceScreen?.All ?? Enumerable.Empty<Preference>()) list.AddView(new PreferenceRow(Context, p));
            return list;
        }

        public void AddPreferencesFromResource(int preferencesResId) => SetPreferencesFromResource(preferencesResId, null);

        /// <summary>
        /// rootKey is ignored, and when a screen is already set its preferences are appended to,
        /// unlike Android, which replaces the screen and, given a rootKey, roots it at the nested
        /// screen with that key.
        /// </summary>
        public void SetPreferencesFromResource(int preferencesResId, string rootKey)
        {
            PreferenceScreen ??= new PreferenceScreen(Activity);
            foreach (var e in Phone.Resources.File("xml", preferencesResId).Root.Elements()) PreferenceScreen.AddPreference(Build(Activity, e));
        }

        public Preference FindPreference(string key) => PreferenceScreen?.FindPreference(key);

        internal static Preference Build(Context context, XElement e)
        {
            string Attr(string name) => (string)e.Attribute(Android.Host.ResourceTable.AndroidNs + name) ?? (string)e.Attribute(Android.Host.ResourceTable.AppNs + name);
            string[] Array(string name) => Attr(name) is string r ? Phone.Resources.Array(Phone.Resources.Resolve(r)) : new string[0];
            // An unknown tag becomes a plain Preference here, unlike Android, whose inflater
            // throws when it cannot find the class.
            Preference p = e.Name.LocalName.Split('.').Last() switch
            {
                "PreferenceCategory" => new PreferenceCategory(context),
                "PreferenceScreen" => new PreferenceScreen(context),
                "ListPreference" => new ListPreference(context) { Entries = Array("entries"), EntryValues = Array("entryValues") },
                "EditTextPreference" => new EditTextPreference(context),
                "SwitchPreference" => new SwitchPreference(context),
                "SwitchPreferenceCompat" => new SwitchPreferenceCompat(context),
                "CheckBoxPreference" => new CheckBoxPreference(context),
                "SeekBarPreference" => new SeekBarPreference(context) { Min = int.TryParse(Attr("min"), out var min) ? min : 0, Max = int.TryParse(Attr("max"), out var max) ? max : 100 },
                _ => new Preference(context),
            };
            p.Key = Attr("key");
            p.Title = Phone.Resources.Text(Attr("title"));
            p.Summary = Phone.Resources.Text(Attr("summary"));
            p.DefaultValue = Attr("defaultValue");
            p.Enabled = Attr("enabled") != "false";
            p.Visible = Attr("isPreferenceVisible") != "false";
            p.SetInitialValue();
            if (p is PreferenceGroup g) foreach (var c in e.Elements()) g.AddPreference(Build(context, c));
            return p;
        }
    }
}
