/*
 * Android service for home-screen widget collections: each factory request is answered with a new
 * ListProvider built on the application context.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Android.Widget;
using Traffic_Assistant.Model;

namespace Traffic_Assistant
{
    [Service(Name ="com.company.Traffic_Assistant.WidgetService",
        Exported = false,
        Permission = "android.permission.BIND_REMOTEVIEWS")]
    public class WidgetService : RemoteViewsService
    {
        public override IRemoteViewsFactory OnGetViewFactory(Intent intent)
        {
            return new ListProvider(ApplicationContext);
        }
    }
}
