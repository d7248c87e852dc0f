/*
 * A vertical panel that shows the current map segment's speed, travel time, delay, distance and
 * address, kept in sync with App.Locator.Main.ActualSegment through MVVM Light bindings.
 * Initialize inflates the layout, binds each text view through converters that handle units and
 * the minute/second split, and subscribes to two view-model events. Those handlers collapse or
 * expand the address and value sections with a 100 ms height animation, depending on whether the
 * segment has data. DetachBinding undoes both the subscriptions and the bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Animation;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using System.ComponentModel;
using GalaSoft.MvvmLight;

namespace Traffic_Assistant
{
    public class MapMenu : LinearLayout
    {
        /// <summary>
        /// Cached section containers from the inflated layout; the event handlers look these views
        /// up again with FindViewById into locals of the same names.
        /// </summary>
        LinearLayout baseLayout;
        LinearLayout valueLayout;
        LinearLayout addressLayout;

        /// <summary>
        /// Every binding made in Initialize is stored here so DetachBinding can detach all of them.
        /// </summary>
        List<Binding> bindings = new List<Binding>();

        /// <summary>
        /// All three Android view constructors call Initialize, so the panel is built the same way
        /// whether it is created in code or inflated from XML.
        /// </summary>
        public MapMenu(Context context)
            : base(context)
        {
            Initialize();
        }

        public MapMenu(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public MapMenu(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
            Orientation = Orientation.Vertical;
            // Inflating with this as the root attaches map_menu's children to this LinearLayout,
            // so the FindViewById calls below search them.
            Inflate(Context, Resource.Layout.map_menu, this);

            baseLayout = FindViewById<LinearLayout>(Resource.Id.baseLayout);
            valueLayout = FindViewById<LinearLayout>(Resource.Id.valueLayout);
            addressLayout = FindViewById<LinearLayout>(Resource.Id.addressLayout);

            var speedVal = FindViewById<TextView>(Resource.Id.speedVal);

            // The unit setting is read on every conversion, so later speed updates follow a change
            // to it; the unit label at speedText is set only once, here in Initialize.
            var speedValBinding = this.SetBinding(() => App.Locator.Main.ActualSegment.CurrentSpeed, speedVal, () => speedVal.Text).ConvertSourceToTarget(Speed =>
            {
                if (Settings.LoadValueString("unitSelector") == "mi")
                {
                    // Miles are rounded to whole numbers, while the km/h branch prints the value
                    // as it comes.
                    return Math.Round(ConvertDistance.ConvertKilometersToMiles(Speed), 0).ToString();
                }
                else
                {
                    return Speed.ToString();
                }
            });
            bindings.Add(speedValBinding);

            var speedText = FindViewById<TextView>(Resource.Id.speedText);
            speedText.Text = Settings.LoadValueString("unitSelector") == "mi" ? "mph" : "km/h";

            var timeValMin = FindViewById<TextView>(Resource.Id.timeValMin);

            // Minutes are the quotient by 60 and seconds the remainder; when the value is an
            // integer, 135 shows as 2 and 15.
            var timeValMinBinding = this.SetBinding(() => App.Locator.Main.ActualSegment.CurrentTravelTime, timeValMin, () => timeValMin.Text).ConvertSourceToTarget(Time_Sec =>
            {
                return (Time_Sec / 60).ToString();
            });
            bindings.Add(timeValMinBinding);

            var timeValSec = FindViewById<TextView>(Resource.Id.timeValSec);

            var timeValSecBinding = this.SetBinding(() => App.Locator.Main.ActualSegment.CurrentTravelTime, timeValSec, () => timeValSec.Text).ConvertSourceToTarget(Time_Sec =>
            {
                return (Time_Sec % 60).ToString();
            });
            bindings.Add(timeValSecBinding);

            var delayValMin = FindViewById<TextView>(Resource.Id.delayValMin);

            // Delay is split into minutes and seconds the same way as travel time.
            var delayValMinBinding = this.SetBinding(() => App.Locator.Main.ActualSegment.Delay, delayValMin, () => delayValMin.Text).ConvertSourceToTarget(Time_Sec =>
            {
                return (Time_Sec / 60).ToString();
            });
            bindings.Add(delayValMinBinding);

            var delayValSec = FindViewById<TextView>(Resource.Id.delayValSec);

            var delayValSecBinding = this.SetBinding(() => App.Locator.Main.ActualSegment.Delay, delayValSec, () => delayValSec.Text).ConvertSourceToTarget(Time_Sec =>
            {
                return (Time_Sec % 60).ToString();
            });
            bindings.Add(delayValSecBinding);

            var distanceVal = FindViewById<TextView>(Resource.Id.distanceVal);

            // Both branches round to one decimal, so 12.345 km shows as 12.3.
            var distanceValBinding = this.SetBinding(() => App.Locator.Main.ActualSegment.Distance, distanceVal, () => distanceVal.Text).ConvertSourceToTarget(Dist =>
            {
                if (Settings.LoadValueString("unitSelector") == "mi")
                {
                    return Math.Round(ConvertDistance.ConvertKilometersToMiles(Dist), 1).ToString();
                }
                else
                {
                    return Math.Round(Dist, 1).ToString();
                }
            });
            bindings.Add(distanceValBinding);

            var distanceText = FindViewById<TextView>(Resource.Id.distanceText);
            // Uses the same setting check as the converters, so the label matches the chosen unit
            // when the panel is built.
            distanceText.Text = Settings.LoadValueString("unitSelector") == "mi" ? "mi" : "km";

            var subLocalityVal = FindViewById<TextView>(Resource.Id.subLocalityVal);

            // Bound without a converter; the source path passes through Address, which the code
            // elsewhere treats as possibly null.
            var subLocalityValBinding = this.SetBinding(() => App.Locator.Main.ActualSegment.Address.AddressString, subLocalityVal, () => subLocalityVal.Text);
            bindings.Add(subLocalityValBinding);

            // Main now holds delegates pointing at this view until DetachBinding removes them.
            App.Locator.Main.PropertyChanged += ActualSegment_PropertyChanged;
            App.Locator.Main.SegmentAddressChanged += Main_SegmentAddressChanged;

            // Sets the starting visibility without animation. With no segment or no address only
            // the address section is hidden, and the value section stays visible.
            if (App.Locator.Main.ActualSegment != null && App.Locator.Main.ActualSegment.Address != null)
            {
                if (string.IsNullOrEmpty(App.Locator.Main.ActualSegment.Address.AddressString))
                {
                    addressLayout.Visibility = ViewStates.Gone;
                }

                // Travel time is not part of this check.
                if (App.Locator.Main.ActualSegment.CurrentSpeed == 0 && App.Locator.Main.ActualSegment.Distance == 0 && App.Locator.Main.ActualSegment.Delay == 0)
                {
                    valueLayout.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                addressLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Collapses the address section when its string is empty or Address is null; otherwise it
        /// expands it, but only if it is currently hidden.
        /// </summary>
        void Main_SegmentAddressChanged(object sender, EventArgs e)
        {
            LinearLayout addressLayout = FindViewById<LinearLayout>(Resource.Id.addressLayout);

            if (string.IsNullOrEmpty(App.Locator.Main.ActualSegment.Address?.AddressString))
            {
                // The collapse starts from the current height. Visibility becomes Gone only when
                // the animation ends, so the shrink can be seen.
                var startHeight = addressLayout.Height;

                var heightAnimator = animateCollapse(startHeight, 0, 100, addressLayout);
                heightAnimator.Start();
                heightAnimator.AnimationEnd += (_sender, arg) =>
                {
                    addressLayout.Visibility = ViewStates.Gone;
                };
            }
            else if (addressLayout.Visibility.Equals(ViewStates.Gone))
            {
                // The view must be visible before it is measured. Unspecified specs give its
                // natural content height, which becomes the target of the expand animation.
                addressLayout.Visibility = ViewStates.Visible;

                int widthSpec = MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
                int heightSpec = MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
                addressLayout.Measure(widthSpec, heightSpec);

                var heightAnimator = animateCollapse(0, addressLayout.MeasuredHeight, 100, addressLayout);
                heightAnimator.Start();
            }
        }

        /// <summary>
        /// Acts only when the ActualSegment property itself is replaced, and re-evaluates both the
        /// address section and the value section.
        /// </summary>
        void ActualSegment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualSegment")
            {
                LinearLayout valueLayout = FindViewById<LinearLayout>(Resource.Id.valueLayout);
                LinearLayout addressLayout = FindViewById<LinearLayout>(Resource.Id.addressLayout);

                // Because && binds tighter than ||, this is true when Address is null, or when
                // locality, sublocality, thoroughfare and postal code are all empty.
                if (App.Locator.Main.ActualSegment.Address == null ||
                    (string.IsNullOrEmpty(App.Locator.Main.ActualSegment.Address?.Locality) &&
                    string.IsNullOrEmpty(App.Locator.Main.ActualSegment.Address?.SubLocality) &&
                    string.IsNullOrEmpty(App.Locator.Main.ActualSegment.Address?.Thoroughfare)) &&
                    string.IsNullOrEmpty(App.Locator.Main.ActualSegment.Address?.PostalCode))
                {
                    var startHeight = addressLayout.Height;

                    var heightAnimator = animateCollapse(startHeight, 0, 100, addressLayout);
                    heightAnimator.Start();
                    heightAnimator.AnimationEnd += (_sender, arg) =>
                    {
                        addressLayout.Visibility = ViewStates.Gone;
                    };
                }
                else if (addressLayout.Visibility.Equals(ViewStates.Gone))
                {
                    addressLayout.Visibility = ViewStates.Visible;

                    int widthSpec = MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
                    int heightSpec = MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
                    addressLayout.Measure(widthSpec, heightSpec);

                    var heightAnimator = animateCollapse(0, addressLayout.MeasuredHeight, 100, addressLayout);
                    heightAnimator.Start();
                }

                // Same all-zero rule as in Initialize: the values collapse only when speed,
                // distance and delay are all zero.
                if (App.Locator.Main.ActualSegment.CurrentSpeed == 0 && App.Locator.Main.ActualSegment.Distance == 0 && App.Locator.Main.ActualSegment.Delay == 0)
                {
                    var startHeight = valueLayout.Height;

                    var heightAnimator = animateCollapse(startHeight, 0, 100, valueLayout);
                    heightAnimator.Start();
                    heightAnimator.AnimationEnd += (_sender, arg) =>
                    {
                        valueLayout.Visibility = ViewStates.Gone;
                    };
                }
                else if (valueLayout.Visibility.Equals(ViewStates.Gone))
                {
                    valueLayout.Visibility = ViewStates.Visible;

                    int widthSpec = MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
                    int heightSpec = MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
                    valueLayout.Measure(widthSpec, heightSpec);

                    var heightAnimator = animateCollapse(0, valueLayout.MeasuredHeight, 100, valueLayout);
                    heightAnimator.Start();
                }
            }
        }

        /// <summary>
        /// Used for both collapsing and expanding. It returns the animator unstarted, and the
        /// duration is in milliseconds. After the last frame the view keeps a fixed pixel height
        /// equal to to.
        /// </summary>
        ValueAnimator animateCollapse(int from, int to, int duration, View animatedView)
        {
            var animator = ValueAnimator.OfInt(from, to);
            animator.SetDuration(duration);
            animator.Update += (object sender, ValueAnimator.AnimatorUpdateEventArgs e) =>
            {
                var value = (int)animator.AnimatedValue;
                // Each frame writes the animated integer into the height of the view's layout
                // parameters.
                var layoutParams = animatedView.LayoutParameters;
                layoutParams.Height = value;
                // Assigning the parameters back requests a new layout; changing the Height field
                // alone would not.
                animatedView.LayoutParameters = layoutParams;
            };
            return animator;
        }

        /// <summary>
        /// Reverses Initialize. Without this call, Main keeps references to this view through its
        /// event delegates, and the bindings keep writing to its text views.
        /// </summary>
        public void DetachBinding()
        {
            App.Locator.Main.PropertyChanged -= ActualSegment_PropertyChanged;
            App.Locator.Main.SegmentAddressChanged -= Main_SegmentAddressChanged;
            bindings.ForEach(x => x.Detach());
        }
    }
}
