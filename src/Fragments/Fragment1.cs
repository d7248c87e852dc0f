/*
 * Shows the user's saved routes and segments from the shared main view model as cards in a
 * scrolling list, and routes every user action on that list back to the view model. The fragment
 * builds the list, its swipe/drag controller and the add button when its view is created. It
 * subscribes to view-model and controller events there and removes them again when the view is
 * destroyed. The nested adapter fills each card with speed, distance, travel-time and delay
 * figures plus two-hour history charts. Taps, long-press menu choices and chart taps open detail
 * or map fragments, dialogs or a chart activity.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Android.Animation;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;
using AndroidX.CardView.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

using Google.Android.Material.FloatingActionButton;

using Newtonsoft.Json;

using Microcharts;
using Microcharts.Droid;

using SkiaSharp;

using Traffic_Assistant.Model;
using Traffic_Assistant.ViewModel;



namespace Traffic_Assistant.Fragments
{
    /// <summary>
    /// The Register attribute fixes the Java class name Android uses for this fragment, so the
    /// fragment manager can recreate it by that name.
    /// </summary>
    [Register("com.company.Traffic_Assistant.Fragment1")]
    public class Fragment1 : Fragment
    {

        /// <summary>
        /// Reads the view model from the app locator on every access, so the fragment and its
        /// adapter work on the same item collection.
        /// </summary>
        public Traffic_Assistant.ViewModel.MainViewModel Vm
        {
            get { return App.Locator.Main; }
        }

        #region [Widgets]
        /// <summary>
        /// Card asking the user to grant location permission; its visibility is recalculated on
        /// every resume.
        /// </summary>
        AndroidX.CardView.Widget.CardView infoBanner;
        AndroidX.RecyclerView.Widget.RecyclerView myList;
        Google.Android.Material.FloatingActionButton.FloatingActionButton addButton;
        /// <summary>
        /// Raises swipe, drag and drag-threshold events for the list; created in OnCreateView and
        /// unhooked in OnDestroyView.
        /// </summary>
        SwipeController swipeController;
        /// <summary>
        /// Built once per view over Vm.Items, so changes to that collection have to be followed by
        /// Notify calls on this adapter.
        /// </summary>
        ItemAdapter adapter;
        #endregion

        #region [Init]
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        #region [ViewHolder: ItemViewHolder]
        /// <summary>
        /// Caches the child views of one item_row card so that binding a recycled row does not
        /// search the layout again.
        /// </summary>
        public class ItemViewHolder : RecyclerView.ViewHolder
        {
            public ImageView eventIcon { get; private set; }
            public ImageView gpsIcon { get; private set; }
            public TextView itemName { get; private set; }
            public RouteProgressBar routeProgressBar { get; private set; }
            public LinearLayout routeProgressBarLayout { get; private set; }
            public LinearLayout distanceLayout { get; private set; }
            public LinearLayout speedLayout { get; private set; }
            public TextView distanceValue { get; private set; }
            public TextView distanceUnit { get; private set; }
            public TextView speedValue { get; private set; }
            public TextView speedUnit { get; private set; }
            public ChartView chartViewSpeed { get; private set; }
            public TextView timeValMin { get; private set; }
            public TextView timeValSec { get; private set; }
            public TextView delayValMin { get; private set; }
            public TextView delayValSec { get; private set; }
            public ChartView chartViewDelay { get; private set; }
            public LinearLayout delayChartLayout { get; private set; }
            public LinearLayout speedChartLayout { get; private set; }
            public TextView updateTime { get; private set; }
            public TextView autoUpdateTime { get; private set; }
            public TextView autoUpdateDesc { get; private set; }
            /// <summary>
            /// The whole row view; the adapter hangs tap and long-press handlers on it and reads
            /// its adapter position from it.
            /// </summary>
            public View baseLayout { get; private set; }
            public ItemViewHolder(View itemView) : base(itemView)
            {
                eventIcon = itemView.FindViewById<ImageView>(Resource.Id.eventIcon);
                gpsIcon = itemView.FindViewById<ImageView>(Resource.Id.gpsIcon);
                itemName = itemView.FindViewById<TextView>(Resource.Id.itemName);
                routeProgressBar = itemView.FindViewById<RouteProgressBar>(Resource.Id.routeProgressBar);
                routeProgressBarLayout = itemView.FindViewById<LinearLayout>(Resource.Id.routeProgressBarLayout);
                distanceLayout = itemView.FindViewById<LinearLayout>(Resource.Id.distanceLayout);
                speedLayout = itemView.FindViewById<LinearLayout>(Resource.Id.speedLayout);
                distanceValue = itemView.FindViewById<TextView>(Resource.Id.distanceValue);
                distanceUnit = itemView.FindViewById<TextView>(Resource.Id.distanceUnit);
                speedValue = itemView.FindViewById<TextView>(Resource.Id.speedValue);
                speedUnit = itemView.FindViewById<TextView>(Resource.Id.speedUnit);
                chartViewSpeed = itemView.FindViewById<ChartView>(Resource.Id.chartViewSpeed);
                speedChartLayout = itemView.FindViewById<LinearLayout>(Resource.Id.speedChartLayout);
                timeValMin = itemView.FindViewById<TextView>(Resource.Id.timeValMin);
                timeValSec = itemView.FindViewById<TextView>(Resource.Id.timeValSec);
                delayValMin = itemView.FindViewById<TextView>(Resource.Id.delayValMin);
                delayValSec = itemView.FindViewById<TextView>(Resource.Id.delayValSec);
                chartViewDelay = itemView.FindViewById<ChartView>(Resource.Id.chartViewDelay);
                delayChartLayout = itemView.FindViewById<LinearLayout>(Resource.Id.delayChartLayout);
                updateTime = itemView.FindViewById<TextView>(Resource.Id.updateTime);
                autoUpdateTime = itemView.FindViewById<TextView>(Resource.Id.autoUpdateTime);
                autoUpdateDesc = itemView.FindViewById<TextView>(Resource.Id.autoUpdateDesc);
                baseLayout = itemView;
            }
        }
        #endregion

        /// <summary>
        /// Starts with an empty Bundle so Arguments is never null for code that reads it later.
        /// </summary>
        public static Fragment1 NewInstance() =>
            new Fragment1 { Arguments = new Bundle() };

        /// <summary>
        /// Sets up the list, adapter, swipe controller and add button, and may ask for a rating.
        /// Every event subscribed here is removed in OnDestroyView, so the two methods must be
        /// changed together.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            (Activity as AndroidX.AppCompat.App.AppCompatActivity).SupportActionBar.Title = Resources.GetString(Resource.String.app_name);
            // Lets the fragment add items to the activity's options menu.
            HasOptionsMenu = true;
            // Inflated with a null root, so no parent layout parameters are applied to the
            // fragment's top view.
            View view = inflater.Inflate(Resource.Layout.fragment1, null);
            // The rating prompt appears only when it has not been completed, the launch count is a
            // positive multiple of 15 (15, 30, 45, and so on), and the stored "RatingDelayedTo"
            // day number is below the current number of days since 1970-01-01 UTC.
            int launchCount = Settings.LoadValueInt("LaunchCount", 0);
            if (!Settings.LoadValueBool("RatingPassed", false) && launchCount > 0 && launchCount % 15 == 0 && Settings.LoadValueInt("RatingDelayedTo", 0) < (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalDays)
            {
                // The in-app review is launched first; the Play Store page is then opened as well
                // if some activity can handle the market intent.
                InAppReview review = new InAppReview();
                review.LaunchReview();
                Android.Net.Uri uri = Android.Net.Uri.Parse("market://details?id=" + Context.ApplicationContext.PackageName);
                Intent goToMarket = new Intent(Intent.ActionView, uri);
                
                // Checking QueryIntentActivities first keeps StartActivity from throwing on
                // devices that have nothing to handle the market: scheme.
                if (Context.PackageManager.QueryIntentActivities(goToMarket, 0).Count > 0)
                {
                    StartActivity(goToMarket);
                }
            }
            infoBanner = view.FindViewById<AndroidX.CardView.Widget.CardView>(Resource.Id.infoBanner);
            myList = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.my_list);
            // A vertical, non-reversed list.
            myList.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false));
            adapter = new ItemAdapter(Activity, Vm.Items, myList);
            myList.SetAdapter(adapter);
            
            swipeController = new SwipeController();
            // Any popup menu still open is dismissed once a drag passes the controller's
            // threshold, so it cannot stay attached to a row that is moving.
            swipeController.DragTreshold += adapter.DestroyContextMenu;
            ItemTouchHelper itemTouchhelper = new ItemTouchHelper(swipeController);
            itemTouchhelper.AttachToRecyclerView(myList);
            addButton = view.FindViewById<Google.Android.Material.FloatingActionButton.FloatingActionButton>(Resource.Id.fab);
            addButton.Click += AddButton_Click;
            swipeController.SwipeActionEvent += SwipeController_SwipeActionEvent;
            swipeController.DragActionEvent += SwipeController_DragActionEvent;

            // The view-model events are unsubscribed in OnDestroyView; without that, a destroyed
            // view would keep getting updates through these handlers.
            Vm.ItemUpdated += Vm_ItemUpdated;
            Vm.LoadingFinished += Vm_LoadingFinished;
            return view;
        }

        /// <summary>
        /// Redraws every row after the view model finishes loading; the null check covers a call
        /// before the adapter exists.
        /// </summary>
        private void Vm_LoadingFinished(object sender, EventArgs e)
        {
            adapter?.NotifyDataSetChanged();
        }
        #endregion

        #region [Lifecycle]
        /// <summary>
        /// The banner click is hooked here and unhooked in OnPause, so it only reacts while the
        /// fragment is in the foreground.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            infoBanner.Click += InfoBanner_Click;
            // The banner shows only when location permission is missing and at least one route
            // starts from GPS. If Items is null, the null-conditional chain yields null, which is
            // not equal to true, so the banner is hidden.
            infoBanner.Visibility = (!Vm.LocationPermission && Vm.Items?.Where(x => x is ItemRoute)?.Any(o => ((o as ItemRoute).StartFromGPS)) == true) ? ViewStates.Visible : ViewStates.Gone;
        }

        public override void OnPause()
        {
            base.OnPause();           
            infoBanner.Click -= InfoBanner_Click;
        }
        #endregion

        #region [Events]
        /// <summary>
        /// Opens the system app-details settings screen for this package so the user can grant
        /// permissions; any failure is reported to App Center instead of crashing.
        /// </summary>
        private void InfoBanner_Click(object sender, EventArgs e)
        {
            try
            {
                Intent intent = new Intent();
                intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
                intent.SetData(Android.Net.Uri.Parse("package:" + Context.PackageName));
                StartActivity(intent);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The adapter is told about every intermediate move so the row animates while dragging.
        /// The view-model collection is reordered only when ended is true.
        /// </summary>
        private void SwipeController_DragActionEvent(int oldPosition, int newPosition, bool ended)
        {
            adapter.NotifyItemMoved(oldPosition, newPosition);
            if (ended)
            {
                Vm.Items.Move(oldPosition, newPosition);
            }
        }

        /// <summary>
        /// Positions outside 0..Count-1 are ignored. A left swipe refreshes the item at once; a
        /// right swipe asks for confirmation before removing it.
        /// </summary>
        private void SwipeController_SwipeActionEvent(int position, SwipeAction action)
        {
            if (position < 0 || position > Vm.Items.Count - 1)
                return;

            if (action == SwipeAction.LEFT) //Update
            {
                Vm.UpdateItemCommand.Execute(Vm.Items[position]);
            }

            if (action == SwipeAction.RIGHT) //Delete
            {
                DialogYesNo dialog = new DialogYesNo
                {
                    TextMain = Resources.GetString(Resource.String.deleteMessage),
                    TextTitle = Resources.GetString(Resource.String.deleteTitle)
                };
                dialog.Show(Activity.SupportFragmentManager, "dialog_fragment");
                // The handler is attached after Show, and the item is removed only if the user
                // confirms.
                dialog.DialogClosed += (object sender, DialogOkEventArgs e) =>
                {
                    if (e.ReturnValue)
                    {
                        Vm.RemoveItemCommand.Execute(Vm.Items[position]);
                    }
                };
            }
        }

        /// <summary>
        /// If the sender is a BaseItem that is still in the list, only its row is redrawn. Any
        /// other sender, including null or an item no longer present, redraws the whole list.
        /// </summary>
        private void Vm_ItemUpdated(object sender, EventArgs e)
        {
            if (sender != null && sender is BaseItem && Vm.Items.IndexOf(sender as BaseItem) > -1)
            {
                adapter?.NotifyItemChanged(Vm.Items.IndexOf(sender as BaseItem));
            }
            else
            {
                adapter?.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Undoes every subscription made in OnCreateView and closes any open popup menu. The
        /// adapter's method group given to DragTreshold -= matches the one added, so the removal
        /// takes effect.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();

            adapter?.DestroyContextMenu(null, EventArgs.Empty);
            addButton.Click -= AddButton_Click;
            Vm.ItemUpdated -= Vm_ItemUpdated;
            Vm.LoadingFinished -= Vm_LoadingFinished;
            swipeController.SwipeActionEvent -= SwipeController_SwipeActionEvent;
            swipeController.DragActionEvent -= SwipeController_DragActionEvent;
            swipeController.DragTreshold -= adapter.DestroyContextMenu;

        }

        #endregion

        #region [Button Events]
        /// <summary>
        /// Opens the add dialog. A non-empty result passes the whole DialogEventArgs, not just the
        /// text, to AddItemCommand.
        /// </summary>
        private void AddButton_Click(object sender, EventArgs e)
        {
            DialogAddItem dialog = new DialogAddItem();
            dialog.Show(Activity.SupportFragmentManager, "dialog_fragment");
            dialog.DialogClosed += (object _sender, DialogEventArgs _e) =>
            {
                if (_e.ReturnValue != string.Empty)
                {
                    Vm.AddItemCommand.Execute(_e);
                }
            };
        }


        #endregion

        #region [RecyclerAdapter]
        /// <summary>
        /// Binds the view model's item collection to item_row cards and handles taps, long presses
        /// and chart taps on them. It keeps a reference to the RecyclerView to turn a clicked view
        /// back into its adapter position.
        /// </summary>
        private class ItemAdapter : RecyclerView.Adapter
        {
            public Traffic_Assistant.ViewModel.MainViewModel Vm
            {
                get { return App.Locator.Main; }
            }
            /// <summary>
            /// False until the last position has been bound once; after that, charts are built
            /// without animation so rebinding does not replay it.
            /// </summary>
            private bool initialized = false;
            /// <summary>
            /// The popup opened by the most recent long press, kept so DestroyContextMenu can close
            /// it.
            /// </summary>
            private PopupMenu contextMenu;
            private Context context;
            private ObservableCollectionEx<BaseItem> items;
            private RecyclerView recyclerView;

            public ItemAdapter(Context context, ObservableCollectionEx<BaseItem> items, RecyclerView recyclerView)
            {
                this.context = context;
                this.items = items;
                this.recyclerView = recyclerView;
            }

            /// <summary>
            /// Has the EventHandler signature so it can be attached to the drag-threshold event and
            /// also called directly with null arguments.
            /// </summary>
            public void DestroyContextMenu(object sender, EventArgs e)
            {
                contextMenu?.Dismiss();
            }

            /// <summary>
            /// Only one row layout is used, so viewType is ignored.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                int layoutId = Resource.Layout.item_row;
                View itemView = LayoutInflater.From(parent.Context).Inflate(layoutId, parent, false);

                return new ItemViewHolder(itemView);
            }

            /// <summary>
            /// Fills one card. Segments always show speed; routes show distance when their delay is
            /// 0 and speed otherwise. Charts use only history from the last two hours.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
            {
                ItemViewHolder holder = viewHolder as ItemViewHolder;
                // The item is looked up by the holder's current BindingAdapterPosition, not by the
                // position argument.
                BaseItem item = items[holder.BindingAdapterPosition];

                holder.itemName.Text = item.Name;
                holder.updateTime.Text = (item.UpdateTime.Date < DateTime.Now.Date ? $"{item.UpdateTime.ToShortDateString()}" : "") + " " + item.UpdateTime.ToShortTimeString(); ;
                // Keeps only delay samples newer than two hours before now.
                List<HistoryItem> fullDelayHistory = item.HistoryDelay.Where(x => x.Timestamp > DateTime.Now.Subtract(TimeSpan.FromHours(2))).ToList();
                // Shows the icon matching the current traffic event, or hides it when there is no
                // event.
                if (item.TrafficEvent != enumTrafficEvents.NoEvent) //It's add information about traffic event
                {
                    holder.eventIcon.SetImageResource(EventCategoryToResource.GetResource(item.TrafficEvent));
                    holder.eventIcon.Visibility = ViewStates.Visible;
                }
                else
                {
                    holder.eventIcon.Visibility = ViewStates.Gone;
                }

                if (item is ItemSegment)
                {
                    holder.distanceLayout.Visibility = ViewStates.Gone;
                    holder.speedLayout.Visibility = ViewStates.Visible;
                    holder.routeProgressBarLayout.Visibility = ViewStates.Gone;
                    holder.gpsIcon.Visibility = ViewStates.Gone;
                }

                if (item is ItemRoute)
                {
                    // A route with no delay shows its length instead of a speed, because the two
                    // layouts are switched in opposite directions.
                    holder.speedLayout.Visibility = item.Delay == 0 ? ViewStates.Gone : ViewStates.Visible;
                    holder.distanceLayout.Visibility = item.Delay == 0 ? ViewStates.Visible : ViewStates.Gone;
                    // Distance is stored in metres. For example 12,400 m becomes 12.4 km and is
                    // shown as "12"; with the "mi" setting it is converted to miles first.
                    // Math.Round with 0 digits rounds halves to the nearest even number.
                    holder.distanceValue.Text = Settings.LoadValueString("unitSelector") == "mi" ? Math.Round(ConvertDistance.ConvertKilometersToMiles((item as ItemRoute).Distance / 1000.0), 0).ToString() : Math.Round((item as ItemRoute).Distance / 1000.0, 0).ToString();
                    holder.distanceUnit.Text = Settings.LoadValueString("unitSelector") == "mi" ? "mi" : "km";
                    holder.gpsIcon.Visibility = (item as ItemRoute).StartFromGPS ? ViewStates.Visible : ViewStates.Gone;
                    holder.routeProgressBar.RoutePoints = (item as ItemRoute).RoutePoints;
                    holder.routeProgressBar.Items = (item as ItemRoute).Items;
                    // The route progress bar appears only if at least one sub-item reports a
                    // traffic jam or road work.
                    holder.routeProgressBarLayout.Visibility = !(item as ItemRoute).Items.Any(x => x.TrafficEvent == enumTrafficEvents.TrafficJam || x.TrafficEvent == enumTrafficEvents.RoadWork)
                        ? ViewStates.Gone : ViewStates.Visible;
                }


                // Miles per hour are rounded to whole numbers; km/h values are shown unchanged.
                holder.speedValue.Text = Settings.LoadValueString("unitSelector") == "mi" ? Math.Round(ConvertDistance.ConvertKilometersToMiles(item.CurrentSpeed),0).ToString() : item.CurrentSpeed.ToString();
                holder.speedUnit.Text = Settings.LoadValueString("unitSelector") == "mi" ? "mph" : "km/h";
                List<HistoryItem> fullSpeedHistory = item.HistorySpeed.Where(x => x.Timestamp > DateTime.Now.Subtract(TimeSpan.FromHours(2))).ToList();

                // Routes that start from GPS never show a speed chart, whatever their history
                // contains.
                if (item is ItemRoute && (item as ItemRoute).StartFromGPS)
                {
                    holder.chartViewSpeed.Visibility = ViewStates.Gone;
                }
                else if (fullSpeedHistory.Count > 1 && fullSpeedHistory.Any(x => x.Value > 0))
                {
                    holder.chartViewSpeed.Visibility = ViewStates.Visible;
                    ChartEntry[] entriesSpeed = new ChartEntry[fullSpeedHistory.Count];
                    for (int i = 0; i < fullSpeedHistory.Count; i++)
                    {
                        // Samples from today are labelled with the time only; older samples get
                        // the date in front.
                        entriesSpeed[i] = new ChartEntry(fullSpeedHistory[i].Value)
                        {
                            Label = (DateTime.Now.Date == fullSpeedHistory[i].Timestamp.Date ? $"{fullSpeedHistory[i].Timestamp.ToShortTimeString()}" : $"{fullSpeedHistory[i].Timestamp.ToShortDateString()} {fullSpeedHistory[i].Timestamp.ToShortTimeString()}"),
                            Color = SKColor.Parse("#000000")
                        };
                    }
                    LineChart chartSpeed = new LineChart()
                    {
                        Entries = entriesSpeed,
                        LabelTextSize = (1),
                        Margin = 0,
                    };
                    // Only the first pass through the list is animated.
                    if (initialized)
                    {
                        chartSpeed.IsAnimated = false;
                        chartSpeed.AnimationDuration = TimeSpan.FromMilliseconds(0);
                    }
                    // Leaves 5% headroom on each side. For speeds 40 to 60 the axis runs from 38
                    // to 63.
                    chartSpeed.MaxValue = fullSpeedHistory.Max(x => x.Value) * 1.05f;
                    chartSpeed.MinValue = fullSpeedHistory.Min(x => x.Value) * 0.95f;
                    holder.chartViewSpeed.SetPadding(0, 0, 0, 0);
                    holder.chartViewSpeed.Chart = chartSpeed;
                }
                else
                {
                    holder.chartViewSpeed.Visibility = ViewStates.Gone;
                }

                // Splits the stored total into minutes (quotient by 60) and leftover seconds
                // (remainder); for a whole-number value of 135 this shows 2 and 15.
                holder.timeValMin.Text = ((item.CurrentTravelTime) / 60).ToString();
                holder.timeValSec.Text = ((item.CurrentTravelTime) % 60).ToString();
                holder.delayValMin.Text = ((item.Delay) / 60).ToString();
                holder.delayValSec.Text = ((item.Delay) % 60).ToString();

                // Routes that start from GPS never show a delay chart.
                if (item is ItemRoute && (item as ItemRoute).StartFromGPS)
                {
                    holder.chartViewDelay.Visibility = ViewStates.Gone;
                }
                else if (fullDelayHistory.Count > 1 && fullDelayHistory.Any(x => x.Value > 0))
                {
                    holder.chartViewDelay.Visibility = ViewStates.Visible;
                    ChartEntry[] entries = new ChartEntry[fullDelayHistory.Count];
                    for (int i = 0; i < fullDelayHistory.Count; i++)
                    {
                        entries[i] = new ChartEntry(fullDelayHistory[i].Value)
                        {
                            Label = (DateTime.Now.Date == fullDelayHistory[i].Timestamp.Date ? $"{fullDelayHistory[i].Timestamp.ToShortTimeString()}" : $"{fullDelayHistory[i].Timestamp.ToShortDateString()} {fullDelayHistory[i].Timestamp.ToShortTimeString()}"),
                            Color = SKColor.Parse("#000000")
                        };
                    }
                    LineChart chart = new LineChart()
                    {
                        Entries = entries,
                        LabelTextSize = (1),
                        Margin = 0,
                    };
                    if (initialized)
                    {
                        chart.IsAnimated = false;
                        chart.AnimationDuration = TimeSpan.FromMilliseconds(0);
                    }
                    // A maximum or minimum of 0 is replaced by 0.1 or -0.1 so that zero values
                    // still give a non-empty axis range. For delays 0 and 120 the axis runs from
                    // -0.1 to 126.
                    chart.MaxValue = fullDelayHistory.Max(x => x.Value) == 0 ? 0.1f : fullDelayHistory.Max(x => x.Value) * 1.05f;
                    chart.MinValue = fullDelayHistory.Min(x => x.Value) == 0 ? -0.1f : fullDelayHistory.Min(x => x.Value) * 0.95f;
                    holder.chartViewDelay.SetPadding(0, 0, 0, 0);
                    holder.chartViewDelay.Chart = chart;
                }
                else
                {
                    holder.chartViewDelay.Visibility = ViewStates.Gone;
                }

                // add charts onClick events
                if (!holder.chartViewDelay.HasOnClickListeners)
                {
                    // Added only to a holder that has no click listener yet, so recycled holders
                    // do not pile up handlers. The lambda reads BindingAdapterPosition at click
                    // time, so it always opens the row currently shown.
                    holder.chartViewDelay.Click += (object sender, EventArgs e) => { openDelayChart(items[holder.BindingAdapterPosition]); };
                }
                
                if (!holder.chartViewSpeed.HasOnClickListeners)
                {
                    holder.chartViewSpeed.Click += (object sender, EventArgs e) => { openSpeedChart(items[holder.BindingAdapterPosition]); };
                }
                // end add charts onClick events

                holder.updateTime.Text = item.UpdateTime.Equals(new DateTime()) ? "N/A" : $"{(item.UpdateTime.Date < DateTime.Now.Date ? $"{item.UpdateTime.ToShortDateString()}" : "")} {item.UpdateTime.ToShortTimeString()}";
                // When no day in RecurancyDay is set, the inactive message is shown; otherwise
                // CheckTime is shown as a time of day.
                holder.autoUpdateTime.Text = !item.RecurancyDay.Any(x => x == true) ? context.Resources.GetString(Resource.String.inactiveUpdateMessage) : DateTime.Today.Add(item.CheckTime).ToShortTimeString();

                // Removing and then re-adding the same method group keeps exactly one subscription
                // per view, however often the holder is rebound.
                holder.autoUpdateDesc.Click -= AutoUpdateDesc_Click;
                holder.autoUpdateDesc.Click += AutoUpdateDesc_Click;

                holder.baseLayout.Click -= BaseLayout_Click;
                holder.baseLayout.Click += BaseLayout_Click;

                holder.baseLayout.LongClick -= BaseLayout_LongClick;
                holder.baseLayout.LongClick += BaseLayout_LongClick;

                // With three items, binding position 2 sets the flag; every later bind skips chart
                // animation.
                if (items.Count - 1 == position)
                    initialized = true;
            }


            /// <summary>
            /// Opens the timed-update dialog for the tapped card after a short press animation, and
            /// redraws that row once the dialog closes.
            /// </summary>
            private void AutoUpdateDesc_Click(object sender, EventArgs e)
            {
                if (context != null)
                {
                    // Goes up five parents from the tapped text to reach the row view; this
                    // depends on how deeply item_row nests autoUpdateDesc. A negative result means
                    // the view is no longer bound to a position, and the click is ignored.
                    int position = this.recyclerView.GetChildAdapterPosition((sender as View).Parent.Parent.Parent.Parent.Parent as View);
                    if (position < 0)
                        return;

                    BaseItem item = items[position];
                    AnimatorSet animatorSet = buttonAnimation(sender as View);
                    // The row position is also passed in the dialog's arguments under "position".
                    TimedUpdateFragment timedUpdateFragment = new TimedUpdateFragment() { Item = item, Arguments = new Bundle() };
                    timedUpdateFragment.Arguments.PutInt("position", position);
                    animatorSet.Start();
                    animatorSet.AnimationEnd += (object _sender, EventArgs _e) =>
                    {
                        timedUpdateFragment.Show((context as FragmentActivity).SupportFragmentManager, "dialog_fragment");
                        timedUpdateFragment.DialogClosed += (object __sender, TimeDialogEventArgs __e) =>
                        {
                            NotifyItemChanged(position);
                        };
                    }; ;
                }
            }


            /// <summary>
            /// Selects the tapped item and opens either its detail screen or its map editor in the
            /// parametrsFragment container, adding the change to the back stack.
            /// </summary>
            private void BaseLayout_Click(object sender, EventArgs e)
            {
                if (context != null)
                {

                    int position = this.recyclerView.GetChildAdapterPosition((View)sender);
                    if (position < 0)
                        return;

                    BaseItem item = items[position];
                    Vm.SelectedItem = item;


                    Fragment fragment = null;
                    string classTag = string.Empty;
                    // Clears the view model's temporary segment list before any new screen is
                    // opened.
                    Vm.TmpSegments.Clear();
                    // The detail screen is chosen only when the "clickEventSelector" setting is
                    // "1" and the item has data to show: for a route, both a start and a finish
                    // waypoint; for other items, a Count above zero. In every other case the map
                    // editor opens.
                    if (Settings.LoadValueString("clickEventSelector") == "1" && (item is ItemRoute ? ((item as ItemRoute).Waypoints.Any(x => x.PointType == enumWaypoints.StartPoint) && (item as ItemRoute).Waypoints.Any(x => x.PointType == enumWaypoints.FinishPoint)) : item.Count > 0))
                    {
                        if (item is ItemRoute)
                        {
                            fragment = new RouteDetailFragment();
                            classTag = "RouteDetailFragment";
                        }
                        if (item is ItemSegment)
                        {
                            fragment = new SegmentDetailFragment();
                            classTag = "SegmentDetailFragment";
                        }
                    }
                    else
                    {
                        if (item is ItemRoute)
                        {
                            fragment = new MapFragmentRoute();
                            classTag = "MapFragmentRoute";

                        }
                        if (item is ItemSegment)
                        {
                            fragment = new MapFragmentSegment();
                            classTag = "MapFragmentSegment";
                        }
                    }

                    // The class name serves as both the fragment tag and the back-stack entry
                    // name.
                    var trans = (context as FragmentActivity).SupportFragmentManager.BeginTransaction();
                    trans.Replace(Resource.Id.parametrsFragment, fragment, classTag);
                    trans.AddToBackStack(classTag);
                    trans.Commit();
                }
             }

            /// <summary>
            /// Builds and shows a popup menu for the long-pressed card and dispatches each menu
            /// choice.
            /// </summary>
            private void BaseLayout_LongClick(object sender, View.LongClickEventArgs e)
            {
                int position = this.recyclerView.GetChildAdapterPosition((View)sender);
                BaseItem item = items[position];
                Vm.SelectedItem = item;
                contextMenu = new PopupMenu(context as FragmentActivity, (View)sender);
                contextMenu.MenuInflater.Inflate(Resource.Menu.popup_menu, contextMenu.Menu);
                // The traffic-jam (speed chart) entry is enabled only for non-route items; the
                // Waze entry only for routes; open-in-maps is disabled for routes that start from
                // GPS.
                contextMenu.Menu.FindItem(Resource.Id.trafficJam).SetEnabled(!(item is ItemRoute));
                if (item is ItemRoute && (item as ItemRoute).StartFromGPS)
                {
                    contextMenu.Menu.FindItem(Resource.Id.open_in_maps).SetEnabled(false);
                }
                contextMenu.Menu.FindItem(Resource.Id.open_in_waze).SetEnabled(item is ItemRoute);
                contextMenu.Show();
                // The item and position are captured when the menu opens, so each choice acts on
                // the card that was long-pressed.
                contextMenu.MenuItemClick += (s1, arg1) =>
                {
                    if (arg1.Item.ItemId == Resource.Id.delete)
                    {
                        DialogYesNo dialog = new DialogYesNo
                        {
                            TextMain = context.Resources.GetString(Resource.String.deleteMessage),
                            TextTitle = context.Resources.GetString(Resource.String.deleteTitle)
                        };
                        dialog.Show((context as FragmentActivity).SupportFragmentManager, "dialog_fragment");
                        dialog.DialogClosed += (object _sender, DialogOkEventArgs _e) =>
                         {
                             if (_e.ReturnValue)
                             {
                                 Vm.RemoveItemCommand.Execute(item);
                             }
                         };
                    }
                    if (arg1.Item.ItemId == Resource.Id.rename)
                    {
                        // The rename dialog starts with the current name and is told whether the
                        // item is a segment. A non-empty result renames the item and redraws its
                        // row.
                        DialogAddItem dialog = new DialogAddItem { DefaultText = item.Name, SegmentFlag = item is ItemSegment };
                        dialog.Show((context as FragmentActivity).SupportFragmentManager, "dialog_fragment");
                        dialog.DialogClosed += (object _sender, DialogEventArgs _e) =>
                        {
                            if (_e.ReturnValue != string.Empty)
                            {
                                item.Name = _e.ReturnValue;
                                NotifyItemChanged(position);
                            }
                        };
                    }
                    if (arg1.Item.ItemId == Resource.Id.update)
                    {
                        Vm.UpdateItemCommand.Execute(item);
                    }

                    if (arg1.Item.ItemId == Resource.Id.delay)
                    {
                        openDelayChart(item);
                    }
                    if (arg1.Item.ItemId == Resource.Id.open_in_waze)
                    {
                        try
                        {
                            // The launch intent is replaced on the next lines; the intent actually
                            // started is an ACTION_VIEW for the Waze URL.
                            Intent wazeIntent = context.PackageManager.GetLaunchIntentForPackage(context.PackageName);
                            wazeIntent.AddFlags(ActivityFlags.ClearTop);
                            // Targets the route's last point. The invariant culture keeps a dot as
                            // the decimal separator in any locale.
                            string strUri = "https://waze.com/ul?ll=" + (item as ItemRoute).RoutePoints.Last().latitude.ToString(CultureInfo.InvariantCulture) + "," + (item as ItemRoute).RoutePoints.Last().longitude.ToString(CultureInfo.InvariantCulture) + "&navigate=yes";
                            wazeIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(strUri));
                            if (wazeIntent != null)
                            {
                                context.StartActivity(wazeIntent);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure, such as a route with no points, is logged to App Center
                            // and shown as a generic error toast.
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                            Toast.MakeText(context, Resource.String.Err_Unknown, ToastLength.Long).Show();
                        }
                    }

                    if (arg1.Item.ItemId == Resource.Id.trafficJam)
                    {
                        openSpeedChart(item);
                    }


                    if (arg1.Item.ItemId == Resource.Id.details)
                    {
                        // The screen type depends on Vm.SelectedItem, which was set to this item
                        // when the menu was opened.
                        Fragment fragment = Vm.SelectedItem is ItemRoute ? new RouteDetailFragment() : (Fragment)new SegmentDetailFragment();
                        string classTag = Vm.SelectedItem is ItemRoute ? "RouteDetailFragment" : "SegmentDetailFragment";
                        var trans = (context as FragmentActivity).SupportFragmentManager.BeginTransaction();
                        trans.Replace(Resource.Id.parametrsFragment, fragment, classTag);
                        trans.AddToBackStack(classTag);
                        trans.Commit();
                    }

                    if (arg1.Item.ItemId == Resource.Id.editInMaps)
                    {
                        Fragment fragment = Vm.SelectedItem is ItemRoute ? new MapFragmentRoute() : (Fragment)new MapFragmentSegment();
                        string classTag = Vm.SelectedItem is ItemRoute ? "MapFragmentRoute" : "MapFragmentSegment";
                        var trans = (context as FragmentActivity).SupportFragmentManager.BeginTransaction();
                        trans.Replace(Resource.Id.parametrsFragment, fragment, classTag);
                        trans.AddToBackStack(classTag);
                        trans.Commit();
                    }

                };
                contextMenu.DismissEvent += (s2, arg2) =>
                {
                    System.Console.WriteLine("menu dismissed");
                };
                // Leaving Handled false lets the long press carry on to other handlers.
                e.Handled = false;
            }

            /// <summary>
            /// Opens the chart activity for delay history. Passes the free-flow travel time as the
            /// reference, TimeFlag true, and the history serialized to JSON because intent extras
            /// cannot carry the list itself.
            /// </summary>
            private void openDelayChart(BaseItem taskModel)
            {
                Intent intent = new Intent(context, typeof(ChartDialogActivity));
                intent.PutExtra("FreeTravelTime", taskModel.FreeTravelTime);
                intent.PutExtra("TimeFlag", true);
                intent.PutExtra("HistoryItems", JsonConvert.SerializeObject(taskModel.HistoryDelay));
                context.StartActivity(intent);
            }

            /// <summary>
            /// Same as openDelayChart but for speed, with the free-flow speed as the reference and
            /// TimeFlag false.
            /// </summary>
            private void openSpeedChart(BaseItem taskModel)
            {
                Intent intent = new Intent(context, typeof(ChartDialogActivity));
                intent.PutExtra("FreeFlowSpeed", taskModel.FreeFlowSpeed);
                intent.PutExtra("TimeFlag", false);
                intent.PutExtra("HistoryItems", JsonConvert.SerializeObject(taskModel.HistorySpeed));
                context.StartActivity(intent);
            }
            /// <summary>
            /// Builds, but does not start, a 100 ms animation that scales the view on both axes
            /// from 0.8 to 1 together. The caller starts it and acts on AnimationEnd.
            /// </summary>
            private AnimatorSet buttonAnimation(View view)
            {
                int duration = 100;
                ObjectAnimator scaleDownX = ObjectAnimator.OfFloat(view, "scaleX", 0.8f, 1f);
                scaleDownX.SetDuration(duration);
                ObjectAnimator scaleDownY = ObjectAnimator.OfFloat(view, "scaleY", 0.8f, 1f);
                scaleDownY.SetDuration(duration);
                AnimatorSet scaleDown = new AnimatorSet();
                scaleDown.PlayTogether(scaleDownX, scaleDownY);
                return scaleDown;
            }

            /// <summary>
            /// Always reflects the shared collection, so items added or removed in the view model
            /// appear after the next Notify call.
            /// </summary>
            public override int ItemCount
            {
                get { return items.Count; }
            }
        }
        #endregion

     
    }
}
