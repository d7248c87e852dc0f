/*
 * Shows the current route segment's speed, delay, distance and address in a vertical panel bound
 * to the app-wide main view model. Initialize inflates the layout and creates one MvvmLight
 * binding per value, with units chosen by the "unitSelector" setting. It then subscribes to two
 * view-model events and sets the starting visibility of the address and value sections. The two
 * event handlers later slide those sections shut or open with a height animation. DetachBinding
 * undoes the subscriptions and bindings.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using Traffic_Assistant.Model;
using Traffic_Assistant.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using System.ComponentModel;
using System.Collections.Generic;
using Android.Animation;
using Android.Views;

namespace Traffic_Assistant
{
    public class MapMenuRoute : LinearLayout
    {
        /// <summary>
        /// Cached for the initial visibility check; the event handlers look the same views up again
        /// by id.
        /// </summary>
        LinearLayout baseLayout, valueLayout, addressLayout;
        
        /// <summary>
        /// Resolved through App.Locator.Main on every access, so it always refers to the shared
        /// view model, not a copy.
        /// </summary>
        public MainViewModel Vm => App.Locator.Main;
        /// <summary>
        /// Kept so DetachBinding can detach every binding created in Initialize.
        /// </summary>
        List<Binding> bindings = new List<Binding>();
        
        public MapMenuRoute(Context context) : base(context) { Initialize(); }
        public MapMenuRoute(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }
        public MapMenuRoute(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }
        
        private void Initialize()
        {
            this.Orientation = Orientation.Vertical;
            // Passing this as root attaches the inflated children to this view, which is what lets
            // the FindViewById calls below find them.
            Inflate(Context, Resource.Layout.MapMenuRoute, this);

            baseLayout = FindViewById<LinearLayout>(Resource.Id.baseLayout);
            valueLayout = FindViewById<LinearLayout>(Resource.Id.valueLayout);
            addressLayout = FindViewById<LinearLayout>(Resource.Id.addressLayout);

            TextView speedVal = FindViewById<TextView>(Resource.Id.speedVal);
            TextView speedValUnit = FindViewById<TextView>(Resource.Id.speedValUnit);
            // With "mi" the integer passes through ConvertKilometersToMiles and is rounded to a
            // whole number; otherwise it is shown unchanged. The setting is read on every update.
            var speedBind = this.SetBinding(() => Vm.ActualSegment.CurrentSpeed, speedVal, () => speedVal.Text).ConvertSourceToTarget((int Speed) =>
            {
                if (Settings.LoadValueString("unitSelector") == "mi")
                    return Math.Round(ConvertDistance.ConvertKilometersToMiles(Speed), 0).ToString();
                else
                    return Speed.ToString();
            });
            bindings.Add(speedBind);
            // The unit label is set once here, whereas the converters re-read the setting each
            // time a value changes.
            speedValUnit.Text = Settings.LoadValueString("unitSelector") == "mi" ? "mph" : "km/h";

            
            TextView delayValMin = FindViewById<TextView>(Resource.Id.delayValMin);
            // Delay is in seconds and is split over two fields: 125 gives "2" minutes here and "5"
            // seconds below, with no zero padding.
            var delayMinBind = this.SetBinding(() => Vm.ActualSegment.Delay, delayValMin, () => delayValMin.Text)
                                    .ConvertSourceToTarget((int Time_Sec) => (Time_Sec / 60).ToString());
            bindings.Add(delayMinBind);
            TextView delayValSec = FindViewById<TextView>(Resource.Id.delayValSec);
            var delaySecBind = this.SetBinding(() => Vm.ActualSegment.Delay, delayValSec, () => delayValSec.Text)
                                    .ConvertSourceToTarget((int Time_Sec) => (Time_Sec % 60).ToString());
            bindings.Add(delaySecBind);
            TextView distanceVal = FindViewById<TextView>(Resource.Id.distanceVal);
            // Rounded to one decimal in either unit, so 3.46 shows as "3.5".
            var distanceBind = this.SetBinding(() => Vm.ActualSegment.Distance, distanceVal, () => distanceVal.Text).ConvertSourceToTarget
                ((double Dist) =>
                {
                    if (Settings.LoadValueString("unitSelector") == "mi")
                        return Math.Round(ConvertDistance.ConvertKilometersToMiles(Dist), 1).ToString();
                    else
                        return Math.Round(Dist, 1).ToString();
                });
            bindings.Add(distanceBind);
            FindViewById<TextView>(Resource.Id.distanceValUnit).Text = Settings.LoadValueString("unitSelector") == "mi" ? "mi" : "km";
            TextView subLocalityVal = FindViewById<TextView>(Resource.Id.subLocalityVal);
            var subLocalityBind = this.SetBinding(() => Vm.ActualSegment.Address.AddressString, subLocalityVal, () => subLocalityVal.Text);
            bindings.Add(subLocalityBind);
            
            // The view model now holds references to this view through these handlers until
            // DetachBinding removes them.
            Vm.PropertyChanged += ActualSegment_PropertyChanged;
            Vm.SegmentAddressChanged += Main_SegmentAddressChanged;
            

            // The address row hides when there is no segment, no address or an empty address
            // string. The value row hides only when a segment exists and its speed, distance and
            // delay are all zero.
            if (Vm.ActualSegment != null && Vm.ActualSegment.Address != null)
            {
                if (String.IsNullOrEmpty(Vm.ActualSegment.Address.AddressString))
                    addressLayout.Visibility = ViewStates.Gone;

                if (Vm.ActualSegment.CurrentSpeed == 0 && Vm.ActualSegment.Distance == 0 && Vm.ActualSegment.Delay == 0)
                    valueLayout.Visibility = ViewStates.Gone;
            }
            else
                addressLayout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Reacts to address updates on the same segment. It dereferences ActualSegment without a
        /// check, so that segment must be non-null. Address may be null, which counts as empty.
        /// </summary>
        private void Main_SegmentAddressChanged(object sender, EventArgs e)
        {
            LinearLayout addressLayout = FindViewById<LinearLayout>(Resource.Id.addressLayout);
            if (String.IsNullOrEmpty(App.Locator.Main.ActualSegment.Address?.AddressString))
            {
                int initialHeight = addressLayout.Height;
                ValueAnimator animation = animateCollapse(initialHeight, 0, 100, addressLayout);
                animation.Start();
                // Gone is set only after the height reaches 0, so the row slides shut before it
                // drops out of layout.
                animation.AnimationEnd += delegate (object _sender, EventArgs arg) 
                {
                    addressLayout.Visibility = ViewStates.Gone;
                };
            }
            else
            {
                // The row expands only from Gone, so repeated non-empty updates don't restart the
                // animation on a row that is already visible.
                if (addressLayout.Visibility.Equals(ViewStates.Gone))
                {
                    addressLayout.Visibility = ViewStates.Visible;
                    // Measuring with UNSPECIFIED specs gives the content's natural height, which
                    // becomes the animation target. Height itself is unusable here because the row
                    // was collapsed to 0.
                    addressLayout.Measure(MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified),
                                          MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                    ValueAnimator animation = animateCollapse(0, addressLayout.MeasuredHeight, 100, addressLayout);
                    animation.Start();
                }
            }
        }

        /// <summary>
        /// Runs only when a new ActualSegment is assigned. The address test checks four separate
        /// fields rather than AddressString, and the values test mirrors the one in Initialize.
        /// </summary>
        private void ActualSegment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualSegment")
            {
                LinearLayout valueLayout = FindViewById<LinearLayout>(Resource.Id.valueLayout);
                LinearLayout addressLayout = FindViewById<LinearLayout>(Resource.Id.addressLayout);
                if (String.IsNullOrEmpty(App.Locator.Main.ActualSegment.Address?.Locality) &&
                    String.IsNullOrEmpty(App.Locator.Main.ActualSegment.Address?.SubLocality) &&
                    String.IsNullOrEmpty(App.Locator.Main.ActualSegment.Address?.Thoroughfare) &&
                    String.IsNullOrEmpty(App.Locator.Main.ActualSegment.Address?.PostalCode))
                {
                    int initialHeight = addressLayout.Height;
                    ValueAnimator animation = animateCollapse(initialHeight, 0, 100, addressLayout);
                    animation.Start();
                    animation.AnimationEnd += delegate (object _sender, EventArgs arg)
                    {
                        addressLayout.Visibility = ViewStates.Gone;
                    };
                }
                else
                {
                    if (addressLayout.Visibility.Equals(ViewStates.Gone))
                    {
                        addressLayout.Visibility = ViewStates.Visible;
                        addressLayout.Measure(MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified),
                                              MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                        ValueAnimator animation = animateCollapse(0, addressLayout.MeasuredHeight, 100, addressLayout);
                        animation.Start();
                    }
                }

                // All three zero means the segment has no data to show, so the value row collapses
                // the same way the address row does.
                if (App.Locator.Main.ActualSegment.CurrentSpeed == 0 && 
                    App.Locator.Main.ActualSegment.Distance == 0 && 
                    App.Locator.Main.ActualSegment.Delay == 0)
                {
                    int initialHeight = valueLayout.Height;
                    ValueAnimator animation = animateCollapse(initialHeight, 0, 100, valueLayout);
                    animation.Start();
                    animation.AnimationEnd += delegate (object _sender, EventArgs arg)
                    {
                        valueLayout.Visibility = ViewStates.Gone;
                    };
                }
                else
                {
                    if (valueLayout.Visibility.Equals(ViewStates.Gone))
                    {
                        valueLayout.Visibility = ViewStates.Visible;
                        valueLayout.Measure(MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified),
                                            MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                        ValueAnimator animation = animateCollapse(0, valueLayout.MeasuredHeight, 100, valueLayout);
                        animation.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Used for both collapsing and expanding. Each frame writes the current integer into
        /// LayoutParameters.Height and reassigns the params so Android lays the view out again; 120
        /// to 0 over 100 ms shrinks the view to nothing in 0.1 s. The last frame leaves Height
        /// fixed at the target pixel value.
        /// </summary>
        ValueAnimator animateCollapse(int from, int to, int duration, View animatedView)
        {
            ValueAnimator animator = ValueAnimator.OfInt(from, to);
            animator.SetDuration(duration);

            animator.Update += (sender, e) => 
            {
                int val = (int)animator.AnimatedValue;
                ViewGroup.LayoutParams layoutParams = animatedView.LayoutParameters;
                layoutParams.Height = val;
                animatedView.LayoutParameters = layoutParams;
            };
            return animator;
        }
        /// <summary>
        /// Must be called before this view is discarded. Until then, view-model events and binding
        /// updates keep reaching it.
        /// </summary>
        public void DetachBinding()
        {
            App.Locator.Main.PropertyChanged -= ActualSegment_PropertyChanged;
            App.Locator.Main.SegmentAddressChanged -= Main_SegmentAddressChanged;
            bindings.ForEach(x => x.Detach());
        }
    }
}
