// Stand-in for Android.App notifications and pending intents and AndroidX.Core.App's NotificationCompat: the manager
// keeps its channels and the posted notifications with all they were given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Host;
using AndroidX.Work;

namespace Android.App
{
    public enum NotificationImportance { High = 4 }
    public enum NotificationVisibility { Public = 1 }

    [Flags]
    public enum PendingIntentFlags
    {
        NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000,
        Immutable = 0x04000000, Mutable = 0x02000000
    }

    /// <summary>An intent to be sent later on the app's behalf: tokens are shared by equal intents, as on Android.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private enum Kind { Activity, Broadcast }
        private static readonly PerBoot<Dictionary<string, PendingIntent>> tokens = new PerBoot<Dictionary<string, PendingIntent>>(() => new Dictionary<string, PendingIntent>());
        private readonly Kind kind;
        private readonly Context context;
        private PendingIntentFlags flags;

        private PendingIntent(Kind kind, Context context, Intent intent, PendingIntentFlags flags) { this.kind = kind; this.context = context; Intent = intent; this.flags = flags; }
        internal Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Activity, context, requestCode, intent, flags);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Broadcast, context, requestCode, intent, flags);

        private static PendingIntent Get(Kind kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // A missing Immutable or Mutable flag only logs a warning here; on Android, an app
            // targeting API 31 or higher gets an IllegalArgumentException instead.
            if ((flags & (PendingIntentFlags.Immutable | PendingIntentFlags.Mutable)) == 0)
                Phone.Log("W", "PendingIntent", $"{Phone.PackageName}: Targeting S+ (version 31 and above) requires that one of FLAG_IMMUTABLE or FLAG_MUTABLE be specified when creating a PendingIntent ({intent})");
            var key = $"{kind}|{requestCode}|{intent.Action}|{intent.Data}|{intent.ComponentType}|{intent.Package}|{string.Join(",", intent.Categories)}";
            var all = tokens.Value;
            lock (all)
            {
                all.TryGetValue(key, out var existing);
                if ((flags & PendingIntentFlags.NoCreate) != 0) return existing;
                if (existing != null && (flags & PendingIntentFlags.CancelCurrent) == 0)
                {
                    if ((flags & PendingIntentFlags.UpdateCurrent) != 0) { existing.Intent = new Intent(intent); existing.flags = flags; }
                    return existing;
                }
                return all[key] = new PendingIntent(kind, context, new Intent(intent), flags);
            }
        }

        public void Send() => Send(null);

        /// <summary>Sends the intent, filled in from fillIn unless the pending intent is immutable; returns what was sent.</summary>
        internal Intent Send(Intent fillIn)
        {
            var intent = new Intent(Intent);
            if (fillIn != null && (flags & PendingIntentFlags.Immutable) == 0) intent.FillIn(fillIn, 0);
            void Deliver()
            {
                if (kind == Kind.Activity) Phone.StartActivity(context, intent);
                else if (kind == Kind.Broadcast) Phone.SendBroadcast(context, intent);
                else context.StartService(intent);
            }
            if (Thread.CurrentThread == Phone.Ui.Thread) Deliver(); else Phone.Ui.Post(_ => Deliver(), null);
            return intent;
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        private bool vibration, lights;
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; set; }
        public NotificationImportance Importance { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public void EnableVibration(bool vibration) => this.vibration = vibration;
        public void EnableLights(bool lights) => this.lights = lights;
    }

    public class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title", ExtraText = "android.text", ExtraBigText = "android.bigText";
        public Android.OS.Bundle Extras { get; } = new Android.OS.Bundle();
        public string ChannelId { get; internal set; }
        public int Icon { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public Action[] Actions { get; internal set; } = new Action[0];

        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent) { Icon = icon; Title = title; ActionIntent = intent; }
            public int Icon { get; }
            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        private static readonly PerBoot<NotificationManager> instance = new PerBoot<NotificationManager>(() => new NotificationManager());
        private readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        private readonly SortedDictionary<int, Notification> posted = new SortedDictionary<int, Notification>();
        internal static NotificationManager Instance => instance.Value;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // For a channel id that already exists, only the name is updated; Android also accepts
            // a changed description and a lowered importance, as long as the user has not changed
            // the channel.
            lock (this)
                if (channels.TryGetValue(channel.Id, out var existing)) existing.Name = channel.Name;
                else channels[channel.Id] = channel;
        }

        /// <summary>Posts (or replaces) notification id; without an existing channel the system drops it, as Android 8+ does.</summary>
        public void Notify(int id, Notification notification)
        {
            // Posting needs no notification permission here; on Android 13 and up, an app
            // targeting that level without the POST_NOTIFICATIONS grant has its notifications left
            // unshown.
            lock (this)
            {
                if (notification.ChannelId == null || !channels.ContainsKey(notification.ChannelId))
                    Phone.Log("E", "NotificationService", $"No Channel found for pkg={Phone.PackageName}, channelId={notification.ChannelId}, id={id}");
                else posted[id] = notification;
            }
        }

        public void Cancel(int id) { lock (this) posted.Remove(id); }

        internal string Describe()
        {
            lock (this)
            {
                if (posted.Count == 0) return "no notifications";
                string Quote(string s) => "\"" + s?.Replace("\r", "").Replace("\n", "\\n") + "\"";
                return string.Join(Environment.NewLine, posted.Select(p =>
                    $"id {p.Key} [{p.Value.ChannelId}] {Quote(p.Value.Extras.GetString(Notification.ExtraTitle))} {Quote(p.Value.Extras.GetString(Notification.ExtraText))}" +
                    (p.Value.Actions.Length > 0 ? " actions: " + string.Join(", ", p.Value.Actions.Select(a => $"{a.Title} -> {a.ActionIntent?.Intent}")) : "") +
                    (p.Value.ContentIntent != null ? " content: " + p.Value.ContentIntent.Intent : "")));
            }
        }
    }
}

namespace AndroidX.Core.App
{
    using Android.App;

    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly List<Notification.Action> actions = new List<Notification.Action>();
            private string channelId, title, text;
            private int icon;
            private Style style;
            private PendingIntent contentIntent;

            public Builder(Context context, string channelId) { this.channelId = channelId; }
            public Builder(Context context) : this(context, null) { }
            public Builder SetSmallIcon(int icon) { this.icon = icon; return this; }
            public Builder SetContentTitle(string title) { this.title = title; return this; }
            public Builder SetContentText(string text) { this.text = text; return this; }
            public Builder SetStyle(Style style) { this.style = style; return this; }
            public Builder SetContentIntent(PendingIntent intent) { contentIntent = intent; return this; }
            public Builder AddAction(Action action) { actions.Add(action); return this; }
            public Builder SetChannelId(string channelId) { this.channelId = channelId; return this; }

            public Notification Build()
            {
                var n = new Notification { ChannelId = channelId, Icon = icon, ContentIntent = contentIntent, Actions = actions.ToArray() };
                n.Extras.PutString(Notification.ExtraTitle, title);
                n.Extras.PutString(Notification.ExtraText, text);
                // The big text is the content text here, since this BigTextStyle takes no text of
                // its own; in AndroidX the big text is whatever text was given to BigText.
                if (style is BigTextStyle) n.Extras.PutString(Notification.ExtraBigText, text);
                return n;
            }
        }

        public abstract class Style : Java.Lang.Object { }

        public class BigTextStyle : Style { }

        public class Action : Notification.Action
        {
            public Action(int icon, string title, PendingIntent intent) : base(icon, title, intent) { }

            public class Builder : Java.Lang.Object
            {
                private readonly Action action;
                public Builder(int icon, string title, PendingIntent intent) { action = new Action(icon, title, intent); }
                public Action Build() => action;
            }
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        private NotificationManagerCompat() { }
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
        public void CreateNotificationChannel(NotificationChannel channel) => NotificationManager.Instance.CreateNotificationChannel(channel);
        public void Notify(int id, Notification notification) => NotificationManager.Instance.Notify(id, notification);
        public void Cancel(int id) => NotificationManager.Instance.Cancel(id);
    }
}
