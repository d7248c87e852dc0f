/*
 * Lists the flow segments of the selected segment item in a RecyclerView, one card per
 * SegmentFlowData. The adapter reads the view model's own Items collection. OnCreateView
 * subscribes to ItemUpdated so changed segments rebind, and OnDestroyView removes the handler.
 * Each card shows the event icon, road, free-flow and current speeds, and any delay of a minute or
 * more. Tapping a card opens MapFragmentSegment at that segment's middle point.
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
using Newtonsoft.Json;
using Traffic_Assistant.ViewModel;
using AndroidX.AppCompat.App;
using Traffic_Assistant.Model.GeocodingResponse;

namespace Traffic_Assistant.Fragments
{
    public class SegmentDetailFragment : Fragment
    {
        RecyclerView myList;
        DetailAdapter adapter;

        public MainViewModel Vm => App.Locator.Main;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public static SegmentDetailFragment NewInstance()
        {
            return new SegmentDetailFragment { Arguments = new Bundle() };
        }

        /// <summary>
        /// Sets the action bar title to the selected item's name, or to the undefined string when
        /// it is empty, and binds the adapter to the selected item's Items.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            (Activity as AppCompatActivity).SupportActionBar.Title = string.IsNullOrEmpty(Vm.SelectedItem.Name) ?
                Resources.GetString(Resource.String.undefined) : Vm.SelectedItem?.Name;
            HasOptionsMenu = true;
            View view = inflater.Inflate(Resource.Layout.my_list, null);

            myList = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            myList.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false));
            // The collection is passed by reference, so the adapter reads the same list the view
            // model holds.
            adapter = new DetailAdapter(Context, (Vm.SelectedItem as ItemSegment).Items, myList);

            myList.SetAdapter(adapter);

            Vm.ItemUpdated += Vm_ItemUpdated;

            return view;
        }

        private void Vm_ItemUpdated(object sender, EventArgs e)
        {
            // A SegmentFlowData found in the selected item's Items rebinds only its own row. A
            // null sender, another type or a segment outside the list rebinds everything.
            if (sender != null && sender is SegmentFlowData)
            {
                int index = (Vm.SelectedItem as ItemSegment).Items.IndexOf(sender as SegmentFlowData);
                if (index > -1)
                {
                    adapter?.NotifyItemChanged(index);
                    return;
                }
            }

            adapter?.NotifyDataSetChanged();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Matches the subscription in OnCreateView, so handlers do not stack up when the view
            // is recreated.
            Vm.ItemUpdated -= Vm_ItemUpdated;
        }

        /// <summary>
        /// Caches card views once per holder; baseLayout is the whole card and serves as the click
        /// target.
        /// </summary>
        public class ItemViewHolder : RecyclerView.ViewHolder
        {
            public ImageView eventIcon { get; private set; }
            public TextView address { get; private set; }
            public TextView freeFlowSpeed { get; private set; }
            public TextView currentFlowSpeed { get; private set; }
            public TextView delay { get; private set; }
            public LinearLayout delayLayout { get; private set; }
            public View baseLayout { get; private set; }

            public ItemViewHolder(View itemView) : base(itemView)
            {
                address = itemView.FindViewById<TextView>(Resource.Id.address);
                freeFlowSpeed = itemView.FindViewById<TextView>(Resource.Id.freeFlowSpeed);
                currentFlowSpeed = itemView.FindViewById<TextView>(Resource.Id.currentFlowSpeed);
                delay = itemView.FindViewById<TextView>(Resource.Id.delay);
                eventIcon = itemView.FindViewById<ImageView>(Resource.Id.eventIcon);
                delayLayout = itemView.FindViewById<LinearLayout>(Resource.Id.delayLayout);
                baseLayout = itemView;
            }

        }

        /// <summary>
        /// Adapter over the live SegmentFlowData collection; recyclerView is kept to map a tapped
        /// card to its position.
        /// </summary>
        private class DetailAdapter : RecyclerView.Adapter
        {
            private Context context;
            private ObservableCollection<SegmentFlowData> items;
            private RecyclerView recyclerView;

            public MainViewModel Vm => App.Locator.Main;

            public DetailAdapter(Context context, ObservableCollection<SegmentFlowData> items, RecyclerView recyclerView)
            {
                this.context = context;
                this.items = items;
                this.recyclerView = recyclerView;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                int layoutIdentifier = Resource.Layout.detail_segment_layout;

                return new ItemViewHolder(LayoutInflater.From(parent.Context).Inflate(layoutIdentifier, parent, false));
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
            {
                var holder = viewHolder as ItemViewHolder;
                var record = items[holder.BindingAdapterPosition];

                // Each branch sets the icon state both ways because holders are recycled;
                // Invisible keeps the icon's space in the layout.
                if(record.TrafficEvent != enumTrafficEvents.NoEvent)
                {
                    holder.eventIcon.SetImageResource(EventCategoryToResource.GetResource(record.TrafficEvent));
                    holder.eventIcon.Visibility = ViewStates.Visible;
                }
                else
                {
                    holder.eventIcon.Visibility = ViewStates.Invisible;
                }

                holder.address.Text = record.Address.RoadDescription;

                // Speeds are in km/h and shown as is, or converted and rounded to whole mph when
                // unitSelector is "mi".
                holder.freeFlowSpeed.Text = Settings.LoadValueString("unitSelector") == "mi"
                        ? Math.Round(ConvertDistance.ConvertKilometersToMiles(record.FreeFlowSpeed), 0).ToString() + "mph"
                        : record.FreeFlowSpeed.ToString() + "km/h";
                holder.currentFlowSpeed.Text = Settings.LoadValueString("unitSelector") == "mi"
                        ? Math.Round(ConvertDistance.ConvertKilometersToMiles(record.CurrentSpeed), 0).ToString() + "mph"
                        : record.CurrentSpeed.ToString() + "km/h";

                // A traffic jam turns the current speed red; otherwise it takes the free-flow text
                // colour, clearing any red left on a recycled holder.
                if (record.TrafficEvent == enumTrafficEvents.TrafficJam)
                {
                    holder.currentFlowSpeed.SetTextColor(Color.Red);
                }
                else
                {
                    holder.currentFlowSpeed.SetTextColor(new Color(holder.freeFlowSpeed.CurrentTextColor));
                }

                // A delay of 60 or more is shown in minutes, so an integer delay of 150 gives
                // "2min". Shorter delays hide the whole delay layout, which is why red is applied
                // only in this branch.
                if (record.Delay >= 60)
                {
                    holder.delay.Text = (record.Delay / 60).ToString() + "min";
                    holder.delay.SetTextColor(Color.Red);
                    holder.delay.SetTypeface(null, TypefaceStyle.Bold);
                    holder.delayLayout.Visibility = ViewStates.Visible;
                }
                else
                {
                    holder.delayLayout.Visibility = ViewStates.Gone;
                }

                // Detaching then attaching leaves a recycled card with one handler.
                holder.baseLayout.Click -= BaseLayout_Click;
                holder.baseLayout.Click += BaseLayout_Click;
            }

            private void BaseLayout_Click(object sender, EventArgs e)
            {
                // The tapped card's adapter position selects the segment whose middle point goes
                // to the map as float coordinates.
                int pos = recyclerView.GetChildAdapterPosition(sender as View);
                SegmentFlowData segment = items[pos];

                Fragment fragment = null;
                Bundle args = new Bundle();
                args.PutFloat("MiddlePoint_lat", segment.MiddlePoint.latitude);
                args.PutFloat("MiddlePoint_lon", segment.MiddlePoint.longitude);

                // ActualSegment is replaced with an empty SegmentFlowData before the map opens.
                Vm.ActualSegment = new SegmentFlowData();

                fragment = new MapFragmentSegment();

                fragment.Arguments = args;

                // The map replaces the parametrsFragment container and goes on the back stack, so
                // Back returns to this list.
                FragmentTransaction transaction = (context as FragmentActivity).SupportFragmentManager.BeginTransaction();
                transaction.Replace(Resource.Id.parametrsFragment, fragment);
                transaction.AddToBackStack(null);
                transaction.Commit();

            }

            /// <summary>
            /// One card per segment in the live collection.
            /// </summary>
            public override int ItemCount => items.Count;
        }
    }
}
