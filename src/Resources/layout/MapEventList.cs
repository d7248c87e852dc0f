/*
 * Shows the traffic event of one selected segment in an inflated template row. Setting
 * SelectedSegment fills the icon, description and formatted delay and makes the view visible, or
 * hides it; the view starts hidden until a segment with an event is set.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Traffic_Assistant.Resources.layout
{
    public class MapEventList : LinearLayout
    {
        private ImageView eventIcon;
        private TextView description;
        private TextView delay;
        private SegmentRoutingData selectedSegment;

        public MapEventList(Context context) : base(context) { Initialize(); }
        public MapEventList(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }

        private void Initialize()
        {
            Inflate(Context, Resource.Layout.TASK_Template, this);
            eventIcon = FindViewById<ImageView>(Resource.Id.eventIcon);
            description = FindViewById<TextView>(Resource.Id.txtTaskUserCommented);
            delay = FindViewById<TextView>(Resource.Id.txtDateAdded);
            Visibility = ViewStates.Gone;
        }

        public SegmentRoutingData SelectedSegment
        {
            get => selectedSegment;
            set
            {
                selectedSegment = value;
                // A null segment, NoEvent or missing coordinates hides the view; the icon and
                // texts keep whatever the previous segment put there.
                if (selectedSegment == null || selectedSegment.TrafficEvent == Model.enumTrafficEvents.NoEvent || selectedSegment.Coordinates == null)
                {
                    Visibility = ViewStates.Gone;
                    return;
                }
                eventIcon.SetImageResource(EventCategoryToResource.GetResource(selectedSegment.TrafficEvent));
                description.Text = selectedSegment.EventDescription;
                delay.Text = $"{Context.GetString(Resource.String.delay)} {Settings.GetUserTimeFormat(selectedSegment.Delay)}";
                Visibility = ViewStates.Visible;
            }
        }
    }
}
