// Stand-in for app widgets (Android.Appwidget, RemoteViews, RemoteViewsService), services and jobs: the manager plays
// the launcher's part, keeping placed widgets with their RemoteViews and the list factories bound to them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.Views;
using Android.Widget;
using AndroidX.Work;

namespace Android.App
{
    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
    }
}

namespace Android.App.Job
{
    public sealed class JobParameters : Java.Lang.Object
    {
        /// <summary>
        /// JobId has no setter and no constructor sets it, so in this stub it is always 0; on
        /// Android it returns the id the job was scheduled with.
        /// </summary>
        public int JobId { get; }
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);
        /// <summary>
        /// This stub only writes a log line, whereas Android's JobFinished tells the JobScheduler
        /// that the job is over, releases its wake lock and reschedules it when wantsReschedule is
        /// true.
        /// </summary>
        public void JobFinished(JobParameters @params, bool wantsReschedule) =>
            Phone.Log("I", "JobScheduler", $"job {@params.JobId} of {GetType().Name} finished{(wantsReschedule ? ", reschedule" : "")}");
    }
}

namespace Android.Widget
{
    /// <summary>What is set on each view of a layout, kept per view id, to be applied by the widget host.</summary>
    public class RemoteViews : Java.Lang.Object
    {
        internal readonly Dictionary<int, Dictionary<string, object>> Views = new Dictionary<int, Dictionary<string, object>>();
        public RemoteViews(string packageName, int layoutId) { Package = packageName; LayoutId = layoutId; }
        public string Package { get; }
        public int LayoutId { get; }

        private void Set(int viewId, string what, object value)
        {
            lock (Views)
            {
                if (!Views.TryGetValue(viewId, out var view)) Views[viewId] = view = new Dictionary<string, object>();
                view[what] = value;
            }
        }
        internal object Get(int viewId, string what) { lock (Views) return Views.TryGetValue(viewId, out var view) ? view.GetValueOrDefault(what) : null; }
        internal void Merge(RemoteViews other)
        {
            lock (other.Views) foreach (var view in other.Views) foreach (var set in view.Value) Set(view.Key, set.Key, set.Value);
        }

        public void SetTextViewText(int viewId, string text) => Set(viewId, "text", text);
        public void SetTextViewText(int viewId, Java.Lang.ICharSequence text) => Set(viewId, "text", text?.ToString());
        public void SetTextColor(int viewId, Color color) => Set(viewId, "color", color);
        public void SetImageViewResource(int viewId, int srcId) => Set(viewId, "image", srcId);
        public void SetImageViewBitmap(int viewId, Bitmap bitmap) => Set(viewId, "bitmap", bitmap);
        public void SetViewVisibility(int viewId, ViewStates visibility) => Set(viewId, "visibility", visibility);
        public void SetPendingIntentTemplate(int viewId, PendingIntent pendingIntentTemplate) => Set(viewId, "template", pendingIntentTemplate);
        public void SetOnClickFillInIntent(int viewId, Intent fillInIntent) => Set(viewId, "fill-in", new Intent(fillInIntent));
        public void SetRemoteAdapter(int viewId, Intent intent) => Set(viewId, "adapter", new Intent(intent));

        /// <summary>The view ids of the layout in tree order, each view's id following its ancestors'.</summary>
        internal List<int> LayoutIds(int viewId = 0)
        {
            var all = Phone.Resources.File("layout", LayoutId).Descendants().ToList();
            int IdOf(System.Xml.Linq.XElement e) => Phone.Resources.Resolve((string)e.Attribute(ResourceTable.AndroidNs + "id"));
            var self = all.FirstOrDefault(e => IdOf(e) == viewId);
            return (viewId == 0 ? all : self?.AncestorsAndSelf().ToList() ?? new List<System.Xml.Linq.XElement>()).Select(IdOf).Where(id => id != 0).ToList();
        }

        /// <summary>The innermost of the view and its layout ancestors on which `what` is set (a tap goes to the clickable parent).</summary>
        internal T Find<T>(int viewId, string what) where T : class =>
            LayoutIds(viewId).Prepend(viewId).Select(id => Get(id, what) as T).FirstOrDefault(v => v != null);

        internal IEnumerable<string> Describe()
        {
            List<KeyValuePair<int, Dictionary<string, object>>> views;
            lock (Views) views = Views.Select(v => new KeyValuePair<int, Dictionary<string, object>>(v.Key, v.Value.ToDictionary(s => s.Key, s => s.Value))).ToList();
            var order = LayoutIds();
            return views.OrderBy(v => order.IndexOf(v.Key) is int i && i >= 0 ? i : int.MaxValue).Select(v =>
                Phone.Resources.NameOf(v.Key) + " " + string.Join(" ", v.Value.Select(s => s.Key + "=" + s.Value switch
                {
                    string text => "\"" + text + "\"",
                    int res => Phone.Resources.NameOf(res),
                    Bitmap b => b + (b.Canvas == null ? "" : " [" + string.Join(", ", b.Canvas.Operations) + "]"),
                    PendingIntent p => p.Intent.ToString(),
                    Intent intent when s.Key == "adapter" => intent.ComponentType?.Name,
                    var other => other?.ToString()
                })));
        }
    }

    public abstract class RemoteViewsService : Service
    {
        public abstract IRemoteViewsFactory OnGetViewFactory(Intent intent);

        public interface IRemoteViewsFactory
        {
            int Count { get; }
            bool HasStableIds { get; }
            RemoteViews LoadingView { get; }
            int ViewTypeCount { get; }
            long GetItemId(int position);
            RemoteViews GetViewAt(int position);
            void OnCreate();
            void OnDataSetChanged();
            void OnDestroy();
        }
    }
}

namespace Android.Appwidget
{
    public class AppWidgetProvider : BroadcastReceiver
    {
        /// <summary>Android dispatches APPWIDGET_UPDATE with an int[] of ids here; the stand-in's host calls OnUpdate itself (see AppWidgetManager.Place).</summary>
        public override void OnReceive(Context context, Intent intent) { }
        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds) { }
    }

    public class AppWidgetManager : Java.Lang.Object
    {
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        public const string MetaDataAppwidgetProvider = "android.appwidget.provider";

        private sealed class Placed { public int Id; public Type Provider; public RemoteViews Views; }
        private static readonly PerBoot<AppWidgetManager> instance = new PerBoot<AppWidgetManager>(() => new AppWidgetManager());
        private readonly List<Placed> widgets = new List<Placed>();
        private readonly Dictionary<string, RemoteViewsService.IRemoteViewsFactory> factories = new Dictionary<string, RemoteViewsService.IRemoteViewsFactory>();
        internal static AppWidgetManager Instance => instance.Value;
        public static AppWidgetManager GetInstance(Context context) => Instance;

        private Placed Widget(int id) { lock (widgets) return widgets.Find(w => w.Id == id); }

        public int[] GetAppWidgetIds(ComponentName provider)
        {
            lock (widgets)
                return widgets.Where(w => w.Provider == provider.Type || w.Provider.FullName == provider.ClassName || w.Provider.GetCustomAttribute<BroadcastReceiverAttribute>()?.Name == provider.ClassName)
                    .Select(w => w.Id).ToArray();
        }

        public void UpdateAppWidget(int appWidgetId, RemoteViews views) => Update(appWidgetId, views, false);
        public void PartiallyUpdateAppWidget(int appWidgetId, RemoteViews views) => Update(appWidgetId, views, true);

        private void Update(int appWidgetId, RemoteViews views, bool partially)
        {
            var widget = Widget(appWidgetId);
            if (widget == null || views == null) return;
            var applied = partially ? widget.Views : new RemoteViews(views.Package, views.LayoutId);
            applied.Merge(views);
            widget.Views = applied;
            Lists(widget); // binds the lists set on the views
        }

        public void NotifyAppWidgetViewDataChanged(int appWidgetId, int viewId) => NotifyAppWidgetViewDataChanged(new[] { appWidgetId }, viewId);

        /// <summary>The list bound at viewId of each widget reloads its data (nothing when no widget is placed or nothing is bound there).</summary>
        public void NotifyAppWidgetViewDataChanged(int[] appWidgetIds, int viewId)
        {
            foreach (var id in appWidgetIds ?? new int[0])
                if (Widget(id) is Placed widget && Bound(widget, viewId) is var factory && factory != null)
                    lock (factory) factory.OnDataSetChanged();
        }

        /// <summary>The factory of the list at viewId: made once per adapter intent, as RemoteViewsService keeps them.</summary>
        private RemoteViewsService.IRemoteViewsFactory Bound(Placed widget, int viewId)
        {
            if (widget.Views.Get(viewId, "adapter") is not Intent intent || intent.ComponentType == null) return null;
            // The key covers only the component, action and data, whereas RemoteViewsService keys
            // factories by Intent.filterEquals, which also compares the MIME type, categories and
            // package. So two intents that differ only in those get one factory here but two on
            // Android.
            var key = $"{intent.ComponentType}|{intent.Action}|{intent.Data}";
            lock (factories)
            {
                if (factories.TryGetValue(key, out var factory)) return factory;
                // Every new key gets its own service instance here, and neither the service's nor
                // the factory's OnDestroy is ever called. On Android one bound service serves the
                // factories and is destroyed when it is unbound.
                var service = (RemoteViewsService)Activator.CreateInstance(intent.ComponentType);
                service.OnCreate();
                factory = service.OnGetViewFactory(intent);
                lock (factory) { factory.OnCreate(); factory.OnDataSetChanged(); }
                return factories[key] = factory;
            }
        }

        /// <summary>Places the app's widget as a launcher does: the provider named by its manifest attributes gets an id and OnUpdate.</summary>
        internal string Place()
        {
            var provider = Phone.AppAssembly.GetTypes().FirstOrDefault(t => typeof(AppWidgetProvider).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(ActionAppwidgetUpdate)));
            var info = provider?.GetCustomAttributes<MetaDataAttribute>().FirstOrDefault(m => m.Name == MetaDataAppwidgetProvider)?.Resource;
            if (info == null) return "the app has no app widget provider";
            var initialLayout = (string)Phone.Resources.File("xml", Phone.Resources.Resolve(info)).Root.Attribute(ResourceTable.AndroidNs + "initialLayout");
            Placed widget;
            lock (widgets) widgets.Add(widget = new Placed { Id = widgets.Select(w => w.Id).DefaultIfEmpty(0).Max() + 1, Provider = provider, Views = new RemoteViews(Phone.PackageName, Phone.Resources.Resolve(initialLayout)) });
            ((AppWidgetProvider)Activator.CreateInstance(provider)).OnUpdate(Phone.Application, this, new[] { widget.Id });
            return $"widget {widget.Id} placed: {provider.Name}";
        }

        private IEnumerable<(int ListId, RemoteViewsService.IRemoteViewsFactory Factory)> Lists(Placed widget)
        {
            List<int> ids;
            lock (widget.Views.Views) ids = widget.Views.Views.Keys.ToList();
            return ids.Select(id => (id, Bound(widget, id))).Where(l => l.Item2 != null).ToList();
        }

        private static RemoteViews Row(RemoteViewsService.IRemoteViewsFactory factory, int position)
        {
            lock (factory) return position < factory.Count ? factory.GetViewAt(position) : null;
        }

        internal string Describe()
        {
            List<Placed> placed;
            lock (widgets) placed = widgets.ToList();
            if (placed.Count == 0) return "no widget placed";
            var lines = new List<string>();
            foreach (var widget in placed)
            {
                lines.Add($"widget {widget.Id} {widget.Provider.Name} ({Phone.Resources.NameOf(widget.Views.LayoutId)})");
                lines.AddRange(widget.Views.Describe().Select(l => "  " + l));
                foreach (var (listId, factory) in Lists(widget))
                {
                    int count;
                    lock (factory) count = factory.Count;
                    lines.Add($"  {Phone.Resources.NameOf(listId)}: {count} rows");
                    for (int i = 0; i < count; i++)
                    {
                        var row = Row(factory, i);
                        lines.Add($"    row {i}" + (row == null ? " loading" : ""));
                        if (row != null) lines.AddRange(row.Describe().Select(l => "      " + l));
                    }
                }
            }
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>A tap on view viewIdName of list row `row` of the first widget, or of the widget's own views (row -1 or a view only they have).</summary>
        internal string Tap(int row, string viewIdName)
        {
            int viewId = Phone.Resources.IdOf("Id", viewIdName);
            Placed widget;
            lock (widgets) widget = widgets.FirstOrDefault();
            if (widget == null) return "no widget placed";
            if (viewId == 0) return "no view id " + viewIdName;
            var list = Lists(widget).FirstOrDefault();
            var rowViews = row >= 0 && list.Factory != null ? Row(list.Factory, row) : null;
            bool own = rowViews == null || (widget.Views.LayoutIds().Contains(viewId) && !rowViews.LayoutIds().Contains(viewId));
            if (own)
            {
                if (row >= 0 && rowViews == null && !widget.Views.LayoutIds().Contains(viewId)) return $"no row {row}";
                return $"{viewIdName}: nothing happens";
            }
            var fillIn = rowViews.Find<Intent>(viewId, "fill-in");
            if (fillIn == null) return $"row {row} {viewIdName}: nothing happens";
            var template = widget.Views.Get(list.ListId, "template") as PendingIntent;
            if (template == null)
            {
                Phone.Log("W", "RemoteViews", "setOnClickFillInIntent without a pending intent template on the list");
                return $"row {row} {viewIdName}: nothing happens (no template)";
            }
            return "sent " + template.Send(fillIn);
        }
    }
}
