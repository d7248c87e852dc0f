/*
 * A vertical panel with one RecyclerView that lists the waypoints of the route currently selected
 * in the main view model. AttachBinding connects the list to that route's waypoint collection and
 * subscribes to its changes. DetachBinding removes that subscription. Each AttachBinding should be
 * matched by a DetachBinding before the next one, because += adds another handler every time. When
 * the collection changes, the whole list is redrawn, and the panel hides itself while no waypoints
 * remain.
 */
using System.Collections.Specialized;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Traffic_Assistant.Model;
using Traffic_Assistant.ViewModel;

namespace Traffic_Assistant.Resources.layout
{
    public class RouteMenu : LinearLayout
    {
        private RecyclerView waypointList;
        private ItemRoute route;

        public MainViewModel Vm => App.Locator.Main;

        public RouteMenu(Context context) : base(context) { Initialize(); }
        public RouteMenu(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }

        private void Initialize()
        {
            Orientation = Orientation.Vertical;
            waypointList = new RecyclerView(Context);
            waypointList.SetLayoutManager(new LinearLayoutManager(Context));
            AddView(waypointList);
        }

        public void AttachBinding()
        {
            // A selected item that is not an ItemRoute, or null, leaves the panel unbound and does
            // not change its visibility.
            route = Vm.SelectedItem as ItemRoute;
            if (route == null)
                return;
            waypointList.SetAdapter(new ItemAdapter(Context, route.Waypoints, waypointList));
            route.Waypoints.CollectionChanged += Waypoints_CollectionChanged;
            Visibility = route.Waypoints.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        public void DetachBinding()
        {
            if (route != null)
                route.Waypoints.CollectionChanged -= Waypoints_CollectionChanged;
            route = null;
        }

        public void HideMenu()
        {
            Visibility = ViewStates.Gone;
        }

        private void Waypoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            waypointList.GetAdapter()?.NotifyDataSetChanged();
            Visibility = route.Waypoints.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
