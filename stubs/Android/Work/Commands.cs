// Stand-in glue for the Device: its work, notifications and widget commands, and the system services this assembly adds.
using System.Runtime.CompilerServices;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Host;

namespace AndroidX.Work
{
    public static class WorkCommands
    {
        /// <summary>Registers the notification and app widget services for Context.GetSystemService (also done on first use of this assembly).</summary>
#pragma warning disable CA2255 // registers the services as soon as anything of this assembly runs
        [ModuleInitializer]
        public static void Install()
        {
            // Android supplies these services itself; here they exist only once registered.
            Phone.Services[Context.NotificationService] = _ => NotificationManager.Instance;
            Phone.Services[Context.AppwidgetService] = _ => AppWidgetManager.Instance;
        }

        public static string Work() => WorkManager.Instance.RunEnqueued();
        public static string Notifications() => NotificationManager.Instance.Describe();
        public static string WidgetAdd() => AppWidgetManager.Instance.Place();
        public static string Widget() => AppWidgetManager.Instance.Describe();
        public static string WidgetTap(int row, string viewIdName) => AppWidgetManager.Instance.Tap(row, viewIdName);
    }
}
