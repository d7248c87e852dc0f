/*
 * Shows the directions of the selected route as a RecyclerView list, one card per road.
 * OnCreateView merges consecutive instructions that share a road description and hands the result
 * to DetailAdapter. It also subscribes to the view model's ItemUpdated event until OnDestroyView.
 * Each card binds a nested ListView of segments grouped by start point, and each segment row holds
 * a further ListView of its events; both lists are sized to fit all their rows. Tapping a card or
 * an event opens MapFragmentRoute centred on that point and pushes it onto the back stack.
 */
using AndroidX.Fragment.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using AndroidX.RecyclerView.Widget;
using AndroidX.CardView.Widget;
using System.Collections.ObjectModel;
using Traffic_Assistant.Model;
using System;
using GalaSoft.MvvmLight.Helpers;
using System.Collections.Generic;
using System.Linq;
using AndroidX.AppCompat.App;
using Android.Util;
using Android.Text;
using Traffic_Assistant.ViewModel;

namespace Traffic_Assistant.Fragments
{
    public class RouteDetailFragment : Fragment
    {
        RecyclerView myList;
        DetailAdapter adapter;

        /// <summary>
        /// Read from the shared locator on every access, so the fragment and its adapter work on
        /// the same view model state.
        /// </summary>
        public MainViewModel Vm => App.Locator.Main;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public static RouteDetailFragment NewInstance()
        {
            return new RouteDetailFragment { Arguments = new Bundle() };
        }

        /// <summary>
        /// Sets the action bar title to the selected route's name, or to the undefined string when
        /// the name is empty, then builds the merged list and its adapter.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {                    
            (Activity as AppCompatActivity).SupportActionBar.Title = string.IsNullOrEmpty(Vm.SelectedItem.Name) ?
                Resources.GetString(Resource.String.undefined) : Vm.SelectedItem?.Name;
            HasOptionsMenu = true;
            // Inflated with no root, so the view is not yet attached; the fragment manager adds it
            // to the container.
            View view = inflater.Inflate(Resource.Layout.my_list, null);

            myList = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            myList.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false));

            // Runs of consecutive instructions with the same roadDescription collapse into one
            // entry. The first of a run is added through Clone, and later ones only add event
            // indexes not yet in its Events. For roads A, A, B, A the result has three entries (A,
            // B, A), since only neighbours merge.
            ObservableCollection<Instruction> resultCollection = new ObservableCollection<Instruction>();
            foreach(var item in (Vm.SelectedItem as ItemRoute).Instructions)
            {
                if(resultCollection.Count == 0)
                {
                    resultCollection.Add(item.Clone());
                }
                else if(resultCollection.Last().roadDescription == item.roadDescription)
                {
                    // Contains skips indexes already listed, so an event shared by two
                    // instructions on one road appears once.
                    resultCollection.Last().Events.AddRange(item.Events.Where(x => !resultCollection.Last().Events.Contains(x)));
                }
                else
                {
                    resultCollection.Add(item.Clone());
                }
            }

            // The adapter gets the merged list rather than the route's instructions, so card
            // positions index resultCollection.
            adapter = new DetailAdapter(Context, resultCollection, myList);

            myList.SetAdapter(adapter);

            // Paired with the removal in OnDestroyView, so a recreated view subscribes again
            // without stacking handlers.
            Vm.ItemUpdated += Vm_ItemUpdated;

            return view;
        }

        private void Vm_ItemUpdated(object sender, EventArgs e)
        {
            // A BaseItem found in Vm.Items that is not the selected route is ignored. Anything
            // else rebinds every card, including a null sender or an item outside the list.
            // Rebinding re-reads segment data by index but keeps the merged list built in
            // OnCreateView.
            if (sender != null && sender is BaseItem)
            {
                int index = Vm.Items.IndexOf(sender as BaseItem);
                if (index > -1 && sender != Vm.SelectedItem)
                {
                    return;
                }
            }

            adapter?.NotifyDataSetChanged();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Unsubscribing stops updates from reaching an adapter whose view is gone.
            Vm.ItemUpdated -= Vm_ItemUpdated;
        }

        /// <summary>
        /// Caches each card's views once per holder so binding skips FindViewById; baseLayout is
        /// the whole card and serves as the click target.
        /// </summary>
        public class ItemViewHolder : RecyclerView.ViewHolder
        {
            public TextView roadName { get; private set; }
            public TextView distanceFromStart { get; private set; }
            public ListView segmentListView { get; private set; }
            public View baseLayout { get; private set; }

            public ItemViewHolder(View itemView) : base(itemView)
            {
                roadName = itemView.FindViewById<TextView>(Resource.Id.roadName);
                distanceFromStart = itemView.FindViewById<TextView>(Resource.Id.distanceFromStart);
                segmentListView = itemView.FindViewById<ListView>(Resource.Id.segmentListView);
                baseLayout = itemView;
            }

        }

        /// <summary>
        /// Binds each merged instruction to a card and keeps the RecyclerView so a tapped card can
        /// be mapped back to its position.
        /// </summary>
        private class DetailAdapter : RecyclerView.Adapter
        {
            private Context context;
            private ObservableCollection<Instruction> items;
            private RecyclerView recyclerView;

            public MainViewModel Vm => App.Locator.Main;

            public DetailAdapter(Context context, ObservableCollection<Instruction> items, RecyclerView recyclerView)
            {
                this.context = context;
                this.items = items;
                this.recyclerView = recyclerView;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                int layoutIdentifier = Resource.Layout.detail_route_layout;

                return new ItemViewHolder(LayoutInflater.From(parent.Context).Inflate(layoutIdentifier, parent, false));
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
            {
                var holder = viewHolder as ItemViewHolder;
                var record = items[holder.BindingAdapterPosition];

                holder.roadName.Text = record.roadDescription;
                // The offset is in metres and is shown in kilometres with one decimal: 12340 m
                // gives 12.34 and then "12.3km". When the unitSelector setting is "mi" it is
                // converted to miles instead.
                holder.distanceFromStart.Text = Settings.LoadValueString("unitSelector") == "mi"
                        ? Math.Round(ConvertDistance.ConvertKilometersToMiles(record.routeOffsetInMeters / 1000d), 1).ToString("0.0") + "mi"
                        : Math.Round(record.routeOffsetInMeters / 1000d, 1).ToString("0.0") + "km";

                List<SegmentRoutingData> toRef = new List<SegmentRoutingData>();

                // Events holds indexes into the selected route's Items, so each index is resolved
                // to its segment data at bind time.
                foreach (var evIdx in record.Events)
                {
                    toRef.Add((Vm.SelectedItem as ItemRoute).Items[evIdx]);
                }

                // Segments sharing a StartPointIndex become one row that keeps the largest delay
                // and offset and the lowest current speed, plus every grouped segment in Events.
                // Two segments at start point 4 with delays 30 and 90 give one row with delay 90.
                var groupped = toRef.GroupBy(x => x.StartPointIndex).Select(grp => new SegmentDetailData
                {       
                    Delay = grp.Max(y => y.Delay), OffsetFromStart = grp.Max(y => y.OffsetFromStart), CurrentSpeed = grp.Min(y => y.CurrentSpeed), Events = grp.ToList()
                }).ToList();

                // GetAdapter wraps the grouped list in a ListView adapter that builds each row
                // through GetSegmentAdapter.
                holder.segmentListView.Adapter = groupped.GetAdapter(GetSegmentAdapter);
                // The nested ListView sits inside a RecyclerView card, so its height is fixed to
                // fit every row instead of scrolling.
                getTotalHeightofListView(holder.segmentListView);

                // Holders are reused across bindings; removing before adding leaves one handler
                // per card.
                holder.baseLayout.Click -= BaseLayout_Click;
                holder.baseLayout.Click += BaseLayout_Click;
            }

            /// <summary>
            /// Shows the list, or hides it with Gone when it has no rows. Otherwise each row is
            /// built and measured, and the sum of their heights plus one divider between each pair
            /// becomes the layout height. Three rows of 40 px with a 2 px divider give 120 + 2 × 2
            /// = 124 px.
            /// </summary>
            public static void getTotalHeightofListView(ListView listView)
            {
                listView.Visibility = ViewStates.Visible;
                int totalHeight = 0;
                if(listView.Adapter.Count == 0)
                {
                    listView.Visibility = ViewStates.Gone;
                    return;
                }

                for (int i = 0; i < listView.Adapter.Count; i++)
                {
                    View listItem = listView.Adapter.GetView(i, null, listView);
                    // Measure(0, 0) passes unspecified measure specs, so each row reports its
                    // natural height.
                    listItem.Measure(0, 0);
                    totalHeight += listItem.MeasuredHeight;
                }

                ViewGroup.LayoutParams par = listView.LayoutParameters;
                par.Height = totalHeight + (listView.DividerHeight * (listView.Adapter.Count - 1));
                listView.LayoutParameters = par;
                listView.RequestLayout();
            }

            /// <summary>
            /// Builds one event row with the description, the category icon and the distance. The
            /// distance is rounded to one decimal in kilometres, or converted to miles. A new row
            /// is inflated on every call and convertView is not reused.
            /// </summary>
            private View GetEventsAdapter(int position, SegmentRoutingData taskModel, View convertView)
            {
                convertView = (context.GetSystemService("layout_inflater") as LayoutInflater).Inflate(Resource.Layout.TASK_Template, null);
                LinearLayout _pnlComment = convertView.FindViewById<LinearLayout>(Resource.Id.pnlComment);
                TextView _txtTaskUserCommented = convertView.FindViewById<TextView>(Resource.Id.txtTaskUserCommented);
                TextView _txtDateAdded = convertView.FindViewById<TextView>(Resource.Id.txtDateAdded);
                ImageView _eventView = convertView.FindViewById<ImageView>(Resource.Id.eventIcon);

                _txtTaskUserCommented.Text = taskModel.EventDescription;
                _txtDateAdded.Text = $"{context.GetString(Resource.String.distance)} {(Settings.LoadValueString("unitSelector") == "mi" ? Math.Round(ConvertDistance.ConvertKilometersToMiles(taskModel.Distance), 1).ToString() + "mi" : Math.Round(taskModel.Distance, 1).ToString() + "km")}";
                
                _eventView.SetImageResource(EventCategoryToResource.GetResource(taskModel.TrafficEvent));
                // The distance line is hidden for accidents and broken-down vehicles and shown for
                // every other event type.
                _txtDateAdded.Visibility = (taskModel.TrafficEvent == enumTrafficEvents.Accident || taskModel.TrafficEvent == enumTrafficEvents.BrokenDownVehicles) ?
                    ViewStates.Gone : ViewStates.Visible;

                return convertView;
            }
            /// <summary>
            /// Builds one grouped-segment row with its offset, a delay or speed label and a nested
            /// ListView of the group's events, sized the same way as the outer list.
            /// </summary>
            private View GetSegmentAdapter(int position, SegmentDetailData taskModel, View convertView)
            {
                convertView = (context.GetSystemService("layout_inflater") as LayoutInflater).Inflate(Resource.Layout.TASK_DetailTemplate, null);
                ListView _eventView = convertView.FindViewById<ListView>(Resource.Id.listViewEvents);
                TextView _txtDistanceFromStart = convertView.FindViewById<TextView>(Resource.Id.txtDelayTime);
                TextView _txtDelayTime = convertView.FindViewById<TextView>(Resource.Id.txtDistanceFromStart);

                string delayTimeString = string.Empty;
                // Below 60 the label shows the current speed instead of a delay, rounded to whole
                // mph in miles mode.
                if(taskModel.Delay < 60)
                {
                    delayTimeString = Settings.LoadValueString("unitSelector") == "mi"
                        ? Math.Round(ConvertDistance.ConvertKilometersToMiles(taskModel.CurrentSpeed), 0).ToString() + "mph"
                        : taskModel.CurrentSpeed.ToString() + "km/h";
                }
                else
                {
                    // Shows minutes, adding one when the remainder exceeds 30: an integer delay of
                    // 150 gives "+2m ", and 151 gives "+3m ".
                    delayTimeString = $"+{(taskModel.Delay / 60 > 0 ? ((taskModel.Delay / 60) + ((taskModel.Delay % 60) > 30 ? 1 : 0)).ToString() + "m " : (taskModel.Delay % 60).ToString() + "s")}";
                    // Red bold styling is set only in this branch; every call inflates a fresh
                    // row, so no reset is needed for speed labels.
                    _txtDelayTime.SetTextColor(Color.Red);
                    _txtDelayTime.SetTypeface(null, TypefaceStyle.Bold);

                }

                _txtDistanceFromStart.Text = Settings.LoadValueString("unitSelector") == "mi"
                        ? Math.Round(ConvertDistance.ConvertKilometersToMiles(taskModel.OffsetFromStart / 1000d), 1).ToString() + "mi"
                        : Math.Round(taskModel.OffsetFromStart / 1000d, 1).ToString() + "km";
                _txtDelayTime.Text = delayTimeString;

                // Events holds the grouped SegmentRoutingData objects, and each gets a row from
                // GetEventsAdapter.
                _eventView.Adapter = taskModel.Events.GetAdapter(GetEventsAdapter);

                // Detaching before attaching keeps one click handler on the list.
                _eventView.ItemClick -= EventsListView_ItemClick;
                _eventView.ItemClick += EventsListView_ItemClick;

                getTotalHeightofListView(_eventView);

                return convertView;
            }

            /// <summary>
            /// Reads the tapped item's Instance property by reflection to get its
            /// SegmentRoutingData, then opens MapFragmentRoute at that segment's middle point, as a
            /// card tap does.
            /// </summary>
            private void EventsListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
            {
                var itemValue  = (sender as ListView).Adapter.GetItem(e.Position);
                var p = itemValue.GetType().GetProperty("Instance");

                SegmentRoutingData segmentTag = p == null ? null : p.GetValue(itemValue, null) as SegmentRoutingData;

                Fragment fragment = null;
                Bundle args = new Bundle();
                // Coordinates are passed as floats under MiddlePoint_lat and MiddlePoint_lon, the
                // same keys both click paths give the map fragment.
                args.PutFloat("MiddlePoint_lat", segmentTag.MiddlePoint.latitude);
                args.PutFloat("MiddlePoint_lon", segmentTag.MiddlePoint.longitude);

                // ActualSegment is replaced with an empty SegmentRoutingData before navigating, as
                // in BaseLayout_Click.
                Vm.ActualSegment = new SegmentRoutingData();

                fragment = new MapFragmentRoute();

                fragment.Arguments = args;

                // context is the host activity passed in by the fragment. The map replaces the
                // parametrsFragment container and goes on the back stack, so Back returns to this
                // list.
                FragmentTransaction transaction = (context as FragmentActivity).SupportFragmentManager.BeginTransaction();
                transaction.Replace(Resource.Id.parametrsFragment, fragment);
                transaction.AddToBackStack(null);
                transaction.Commit();
            }
            private void BaseLayout_Click(object sender, EventArgs e)
            {
                if (context != null)
                {
                    // A negative position means the card is not bound to an adapter position, so
                    // the tap is ignored.
                    int pos = recyclerView.GetChildAdapterPosition(sender as View);
                    if (pos < 0)
                    {
                        return;
                    }

                    // pos indexes the merged list, so it matches the card layout rather than the
                    // route's instruction order.
                    Instruction instruction = items[pos];

                    Fragment fragment = null;
                    Bundle args = new Bundle();
                    args.PutFloat("MiddlePoint_lat", instruction.point.latitude);
                    args.PutFloat("MiddlePoint_lon", instruction.point.longitude);

                    Vm.ActualSegment = new SegmentRoutingData();

                    fragment = new MapFragmentRoute();

                    fragment.Arguments = args;

                    FragmentTransaction transaction = (context as FragmentActivity).SupportFragmentManager.BeginTransaction();
                    transaction.Replace(Resource.Id.parametrsFragment, fragment);
                    transaction.AddToBackStack(null);
                    transaction.Commit();
                }
            }

            /// <summary>
            /// Counts merged entries, not the route's instructions.
            /// </summary>
            public override int ItemCount => items.Count;
        }
    }
}
