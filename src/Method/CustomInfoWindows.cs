/*
 * Provides the Google Maps info window shown for a marker, and sets which of its play and stop
 * buttons is visible from the main view model's NewSegmentFlag.
 */
using System;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Traffic_Assistant
{
    public class CustomInfoWindows : Java.Lang.Object, GoogleMap.IInfoWindowAdapter
    {
        LayoutInflater layoutInflater;
        public CustomInfoWindows(LayoutInflater _layoutInflater)
        {
            layoutInflater = _layoutInflater;
        }
        public View GetInfoContents(Marker p0) { return null; }
        public View GetInfoWindow(Marker p0) 
        {
            View view = layoutInflater.Inflate(Resource.Layout.mapMarker, null);
            // Only one of the two buttons is ever visible: stop when NewSegmentFlag is true, play
            // otherwise. The flag is read once, each time this method builds a window.
            view.FindViewById<ImageButton>(Resource.Id.mapMarkerInfoWindowPlayImageButton).Visibility = App.Locator.Main.NewSegmentFlag ? ViewStates.Gone : ViewStates.Visible;
            view.FindViewById<ImageButton>(Resource.Id.mapMarkerInfoWindowStopImageButton).Visibility = App.Locator.Main.NewSegmentFlag ? ViewStates.Visible : ViewStates.Gone;
            return view;
        }
    }
}
