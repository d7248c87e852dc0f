/*
 * Shows a Google map of traffic segments from the main view model and lets the user create,
 * update, select or remove segments through map gestures and a popup. Each segment is drawn as a
 * polyline colored by its speed, a speed label at its middle coordinate and a direction arrow at
 * its last coordinate. OnCreateView reads the arguments, OnStart asks for the map, and OnMapReady
 * wires the map events and picks the first camera position. OnResume and OnPause attach and detach
 * the view-model handlers, and each of those handlers redraws everything. The pending segment's
 * point, zoom and address are kept in newSegmentParam, which the long-press handler, location
 * updates and the popup's save button all write and read.
 */
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Location;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Gms.Maps.Utils.UI;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics.Drawable;
using AndroidX.Fragment.App;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Traffic_Assistant.Model;
using Traffic_Assistant.ViewModel;
using AndroidX.AppCompat.App;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TileOverlay = Android.Gms.Maps.Model.TileOverlay;

namespace Traffic_Assistant.Fragments
{
	/// <summary>
	/// Gives this managed type a fixed Java-side class name, so layouts and Java code can refer to
	/// it by that name.
	/// </summary>
	[Register("com.company.Traffic_Assistant.MapFragmentSegment")]
	public class MapFragmentSegment : AndroidX.Fragment.App.Fragment, IOnMapReadyCallback
	{
		const int zIndex_path = 0;
		const int zIndex_arrow = 0;
		/// <summary>
		/// Speed labels have a higher z-index than arrows, so where the two overlap the label is
		/// drawn on top.
		/// </summary>
		const int zIndex_marker = 1;
		private List<Polyline> actualPolylines = new List<Polyline>();
		private List<Marker> actualMarkers = new List<Marker>();
		private bool centerBasePosition = false;
		/// <summary>
		/// Request code sent with the location permission request; it keeps its default value of 0.
		/// </summary>
		int MY_PERMISSIONS_REQUEST_FINELOCATION;
		/// <summary>
		/// Holds the pending segment's point, zoom and address until a view-model command receives
		/// it.
		/// </summary>
		NewSegmentParam newSegmentParam = new NewSegmentParam();
		/// <summary>
		/// Temporary marker placed by a long press; a map click, a new long press or a redraw
		/// removes it.
		/// </summary>
		private Android.Gms.Maps.Model.Marker addMarker;
		private PopupWindow popupWindow = new PopupWindow();

		public MainViewModel Vm => App.Locator.Main;
		
		/// <summary>
		/// Stays null until OnMapReady runs, and is set back to null in OnDestroyView.
		/// </summary>
		private MapView _mapView;
		private GoogleMap _map;
		private MapMenu mapMenu;
		/// <summary>
		/// Holds the item whose Items collection carries our handler, so the handler can still be
		/// detached after SelectedItem changes.
		/// </summary>
		private ItemSegment subscribedItem;


		/// <summary>
		/// Update last item position by my position
		/// </summary>
		private bool updateMyPosition;
		/// <summary>
		/// When both coordinates are nonzero, OnMapReady centers the camera here at zoom 14 instead
		/// of fitting the segments.
		/// </summary>
		private float middlePoint_lat;
		private float middlePoint_lon;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			this.actualPolylines = new List<Polyline>();
			this.actualMarkers = new List<Marker>();
			// Initializes the Maps SDK before any BitmapDescriptorFactory or CameraUpdateFactory
			// call in this fragment.
			MapsInitializer.Initialize(this.Activity);

		}

		public static MapFragmentSegment NewInstance()
		{
			// The empty Arguments bundle makes OnCreateView read defaults: false for
			// UpdateOnMyPosition and 0 for both coordinates.
			MapFragmentSegment mapFragment = new MapFragmentSegment
			{
				Arguments = new Bundle()
			};
			return mapFragment;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			if (!this.IsAdded)
			{
				// Flushes pending fragment transactions when this fragment is not yet attached.
				this.Activity.SupportFragmentManager.ExecutePendingTransactions();
			}
			
			(this.Activity as AppCompatActivity).SupportActionBar.Title = string.IsNullOrEmpty(Vm.SelectedItem.Name) ? Resources.GetString(Resource.String.app_name) : Vm.SelectedItem?.Name;

			View view = inflater.Inflate(Resource.Layout.Map, null);

			this._mapView = view.FindViewById<MapView>(Resource.Id.map);
			// MapView needs each fragment lifecycle call forwarded to it. This is the first; the
			// other lifecycle overrides forward the rest.
			_mapView.OnCreate(savedInstanceState);

			this.mapMenu = view.FindViewById<MapMenu>(Resource.Id.map_menu);

			if (this.Arguments != null)
			{
				// GetFloat returns 0 for a missing key, and OnMapReady reads 0 as "no middle
				// point".
				this.updateMyPosition = this.Arguments.GetBoolean("UpdateOnMyPosition", false);
				this.middlePoint_lat = this.Arguments.GetFloat("MiddlePoint_lat");
				this.middlePoint_lon = this.Arguments.GetFloat("MiddlePoint_lon");
			}

			return view;
		}

		private void Vm_SelectedSegmentChanged(object sender, EventArgs e)
		{
			this.drawAllSegment();
		}

		private void TmpSegments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) 
		{
			// A change to the temporary segments redraws the whole map. On an Add it also zooms to
			// the first new segment's coordinates.
			this.drawAllSegment();
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				this.zoomToSegment((e.NewItems[0] as SegmentFlowData).Coordinates);
				return;
			}
		}

		private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			this.drawAllSegment();
		}

		public override void OnStart()
		{
			base.OnStart();
			this._mapView.OnStart();
			// Runs on every start, but SetUpMapIfNeeded only asks for the map while _map is still
			// null.
			this.InitializeMapAndHandlers();
		}

		void InitializeMapAndHandlers()
		{
			this.SetUpMapIfNeeded();
		}

		private void _map_MapLongClick(object sender, GoogleMap.MapLongClickEventArgs e)
		{
			if (this.addMarker != null)
			{
				this.addMarker.Remove();
				this.addMarker = null;
			}
			// A long press starts a new segment, so the current selection is replaced by an empty
			// SegmentFlowData.
			Vm.ActualSegment = new SegmentFlowData();
			var options = new MarkerOptions();
			options.SetPosition(e.Point);
			// Anchor (0.5, 1) puts the bottom-center of the marker icon on the pressed point.
			options.Anchor(0.5f, 1f);

			this.addMarker = this._map.AddMarker(options);
			Android.Locations.Geocoder geocoder = new Android.Locations.Geocoder(Context);

			// Reverse geocoding runs off the UI thread. If it fails, the segment keeps an empty
			// SegmentAddress.
			Task.Run(async () => 
			{
				var address = new Traffic_Assistant.Model.SegmentAddress();
				try
				{
					var cancelationTokenSource = new CancellationTokenSource();
					// Cancels the geocoding request if it takes more than 5 seconds; the catch
					// below then handles the cancellation.
					cancelationTokenSource.CancelAfter(new TimeSpan(0, 0, 5));

					var result = await Geocoding.GeocodingLatLng(new Android.Gms.Maps.Model.LatLng(e.Point.Latitude, e.Point.Longitude), cancelationTokenSource.Token);
					// The thoroughfare is the first component's long name. The road number is its
					// short name, but only when that differs from the long name; otherwise it is
					// empty.
					address = new Traffic_Assistant.Model.SegmentAddress
					{
						Thoroughfare = result?.result[0]?.address_component[0]?.long_name.Value,
						RoadNumber= result?.result[0]?.address_component[0]?.long_name.Value == result?.result[0]?.address_component[0]?.short_name.Value ? string.Empty : result?.result[0]?.address_component[0]?.short_name.Value,
					};
					
				}
				catch { }

				this.Activity.RunOnUiThread(() =>
				{
					// Point is assigned on the UI thread right after Task.Run, so it is set before
					// this callback runs. A later long press replaces it, and then this older
					// result is dropped.
					if (!newSegmentParam.Point.Equals(e.Point))
					{
						return;
					}
					newSegmentParam.Address = address;
					(this.Vm.ActualSegment as SegmentFlowData).Address = newSegmentParam.Address;
				});
			});

			newSegmentParam.MapZoom = this._map.CameraPosition.Zoom;
			newSegmentParam.Point = new Android.Gms.Maps.Model.LatLng(e.Point.Latitude, e.Point.Longitude);
			// Below zoom 14 the camera first moves to zoom 16, and the popup opens only when the
			// animation finishes. If the animation is cancelled, no popup appears.
			if (this._map.CameraPosition.Zoom < 14)
			{
				CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLngZoom(e.Point, 16);
				this._map.AnimateCamera(cameraUpdate, 300, new MyCancelableCallback(() => {}, () => _map_MarkerClick(this.addMarker, new GoogleMap.MarkerClickEventArgs(false, this.addMarker))));

			}
			else
			{
				// Opens the popup directly by sending the new marker through the marker-click
				// handler.
				_map_MarkerClick(this.addMarker, new GoogleMap.MarkerClickEventArgs(false, this.addMarker));
			}
		}

		private void drawAllSegment()
		{
			// Does nothing until the map is ready; OnMapReady draws once it is.
			if (_map == null)
			{
				return;
			}
			// Clear removes every overlay, including the temporary marker, so its reference is
			// also dropped below.
			_map.Clear();
			this.actualPolylines.Clear();
			this.actualMarkers.Clear();
			if (this.addMarker != null) 
			{
				this.addMarker.Remove();
				this.addMarker = null;
			}
			var tmpPoints = new List<point_impl>();
			// For each segment this adds up to three overlays: the polyline, the speed label and
			// the arrow. Each one is skipped when its generator returns null.
			foreach (SegmentFlowData flowSegment in Vm.AllSegments)
			{
				PolylineOptions polyOpt = this.generatPolyline(flowSegment, tmpPoints); 
				if (polyOpt != null)
				{
					_map.AddPolyline(polyOpt);
				}
				
				var markerOpt = this.generateMarker(flowSegment);
				if (markerOpt != null)
				{
					_map.AddMarker(markerOpt);
				}

				var segmentArrow = this.generateSegmentArrow(flowSegment);
				if (segmentArrow != null)
				{
					_map.AddMarker(segmentArrow);
				}
			}
		}

		private void zoomToSegment(point_impl[] coordinates)
		{
			// Fits the camera to the bounding box of the points with 130 px padding. The array
			// must not be empty, because Min and Max throw on an empty sequence.
			LatLng min_PointsRect = new LatLng(coordinates.Min(x => x.latitude), coordinates.Min(x => x.longitude));
			LatLng max_PointsRect = new LatLng(coordinates.Max(x => x.latitude), coordinates.Max(x => x.longitude));
			CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(min_PointsRect, max_PointsRect), 130);
			this._map.AnimateCamera(cameraUpdate, 300, new MyCancelableCallback(() => { }, () => { }));
		}

		private void zoomToItem()
		{
			// Gathers every point of the temporary segments and of the selected item's segments,
			// then fits them with 32 px padding. If there are no points, the camera stays where it
			// is.
			var tmpPoints = new List<point_impl>();
			Vm.TmpSegments.ToList().ForEach(segment =>
			{
				segment.Coordinates.ToList().ForEach(point =>{tmpPoints.Add(point); });
			});

			(Vm.SelectedItem as ItemSegment).Items.ToList().ForEach(segment =>
			{
				segment.Coordinates.ToList().ForEach(point =>{tmpPoints.Add(point);});
			});

			if (tmpPoints.Count > 0)
			{
				LatLng min_PointsRect = new LatLng(tmpPoints.Min(x => x.latitude), tmpPoints.Min(x => x.longitude));
				LatLng max_PointsRect = new LatLng(tmpPoints.Max(x => x.latitude), tmpPoints.Max(x => x.longitude));
				CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(min_PointsRect, max_PointsRect), 32);
				_map.AnimateCamera(cameraUpdate, 300, new MyCancelableCallback(() => { }, () => { }));
			}
		}

		private void zoomToIndex()
		{
			// Centers on the stored middle point at zoom 14 with no tilt and no bearing.
			CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition(
				new CameraPosition(new LatLng(this.middlePoint_lat, this.middlePoint_lon), 14, 0, 0)
			);

			this._map.AnimateCamera(cameraUpdate, 300, new MyCancelableCallback(() => { }, () => { }));
		}

		private PolylineOptions generatPolyline(SegmentFlowData flowSegment, List<point_impl> tmpPoints = null)
		{
			if (flowSegment.Coordinates == null)
			{
				return null;
			}
			var polyOpt = new PolylineOptions();
			polyOpt.Clickable(true);
			// The color comes from comparing free-flow speed with current speed, so the line and
			// its arrow share one traffic color.
			polyOpt.InvokeColor(Settings.SpeedColorHelper(flowSegment.FreeFlowSpeed, flowSegment.CurrentSpeed));
			polyOpt.InvokeWidth(10);
			if (flowSegment.Coordinates != null)
			{
				foreach (var coordinate in flowSegment.Coordinates)
				{
					polyOpt.Add(new LatLng(coordinate.latitude, coordinate.longitude));
					if (tmpPoints != null)
					{
						// Copies each coordinate into the caller's list when a list is given.
						tmpPoints.Add(coordinate);
					}

				}
			}

			polyOpt.InvokeZIndex(zIndex_path);
			return polyOpt;
		}

		private MarkerOptions generateMarker(SegmentFlowData flowSegment)
		{
			if (flowSegment.Coordinates == null)
			{
				return null;
			}
			var markerOpt = new MarkerOptions();

			if (flowSegment.Coordinates.Length > 0)
			{
				IconGenerator iconFactory = new IconGenerator(Context);

				// The label sits on coordinate Length/2, for example index 2 for both 4 and 5
				// points.
				markerOpt.SetPosition(new LatLng(flowSegment.Coordinates[flowSegment.Coordinates.Length / 2].latitude, flowSegment.Coordinates[flowSegment.Coordinates.Length / 2].longitude));
				if (flowSegment.TrafficEvent == enumTrafficEvents.TrafficJam)
				{
					iconFactory.SetBackground(AndroidX.Core.Content.ContextCompat.GetDrawable(Context, Resource.Drawable.marker));
					var padding = AndroidX.Core.Content.ContextCompat.GetDrawable(Context, Resource.Drawable.marker).IntrinsicWidth;
					// For a traffic jam the left padding equals the marker drawable's width, which
					// keeps the text clear of the icon part of the background.
					iconFactory.SetContentPadding(padding, 8, 8, 8);
				}
				else
				{
					iconFactory.SetBackground(AndroidX.Core.Content.ContextCompat.GetDrawable(Context, Resource.Drawable.marker_transparent));
					iconFactory.SetContentPadding(8, 8, 8, 8);
				}
				// With unitSelector set to "mi", the converted speed is rounded to whole numbers,
				// so 31.4 shows as "31mph". Otherwise the raw speed shows with "km/h".
				markerOpt.SetIcon(BitmapDescriptorFactory.FromBitmap(iconFactory.MakeIcon(Settings.LoadValueString("unitSelector") == "mi" ? Math.Round(ConvertDistance.ConvertKilometersToMiles(flowSegment.CurrentSpeed), 0).ToString() + "mph" : flowSegment.CurrentSpeed.ToString() + "km/h")));
				markerOpt.Anchor(0.5f, 0.5f);
				markerOpt.InvokeZIndex(zIndex_marker);
				return markerOpt;
			}

			return null;
		}

		private MarkerOptions generateSegmentArrow(SegmentFlowData flowSegment)
		{
			if (flowSegment.Coordinates == null)
			{
				return null;
			}
			var markerOpt = new MarkerOptions();

			// An arrow needs at least two points to get a direction, so a single-point segment has
			// no arrow.
			if (flowSegment.Coordinates.Length > 1)
			{
				IconGenerator iconFactory = new IconGenerator(Context);

				markerOpt.SetPosition(new LatLng(flowSegment.Coordinates[flowSegment.Coordinates.Count()-1].latitude, flowSegment.Coordinates[flowSegment.Coordinates.Count() -1].longitude));

				// The bearing is computed from the last point and the point before it. SetRotation
				// below turns the icon by that many degrees clockwise.
				double bearing = HaversineFormula.calculateBearing(flowSegment.Coordinates[flowSegment.Coordinates.Count() - 1].latitude, flowSegment.Coordinates[flowSegment.Coordinates.Count() - 1].longitude,
					flowSegment.Coordinates[flowSegment.Coordinates.Count() - 2].latitude, flowSegment.Coordinates[flowSegment.Coordinates.Count() - 2].longitude);
				var arrowIcon = AndroidX.Core.Content.ContextCompat.GetDrawable(Context, Resource.Drawable.ic_navigation_black);
				// Tints the arrow with the same speed color as the polyline.
				DrawableCompat.SetTint(arrowIcon, Settings.SpeedColorHelper(flowSegment.FreeFlowSpeed, flowSegment.CurrentSpeed));
				iconFactory.SetBackground(arrowIcon);

				markerOpt.SetIcon(BitmapDescriptorFactory.FromBitmap(iconFactory.MakeIcon()));
				markerOpt.SetRotation((float)bearing);

				markerOpt.InvokeZIndex(zIndex_arrow);
				markerOpt.Anchor(0.5f, 0.5f);
				return markerOpt;
			}

			return null;
		}

		private void _map_MarkerDragEnd(object sender, GoogleMap.MarkerDragEndEventArgs e)
		{

		}

		private void _map_MarkerDragStart(object sender, GoogleMap.MarkerDragStartEventArgs e)
		{
		}

		private async void _map_MyLocationChange(object sender, GoogleMap.MyLocationChangeEventArgs e)
		{
			// Acts only when both fine and coarse location permissions are granted.
			if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this.Activity, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted
					&& AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this.Activity, Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
			{
				// On the first fix with no selected item, centers on the user at zoom 13 once. The
				// flag stops later fixes from moving the camera.
				if (!this.centerBasePosition
					&& (App.Locator.Main.SelectedItem == null))
				{
					CameraUpdate cameraUpdateLatLng = CameraUpdateFactory.NewLatLng(new LatLng(e.Location.Latitude, e.Location.Longitude));
					CameraUpdate cameraUpdateZoom = CameraUpdateFactory.ZoomTo(13);
					_map.MoveCamera(cameraUpdateLatLng);
					_map.AnimateCamera(cameraUpdateZoom);

					this.centerBasePosition = true;
				}

				if (this.updateMyPosition)
				{
					// Location.Time is in epoch milliseconds, so the difference is the fix's age.
					// A fix older than 5000 ms or less accurate than 10 m is skipped; for example,
					// a fix 3 s old with 12 m accuracy is rejected.
					if (((long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds - e.Location.Time > 5000)
						|| e.Location.Accuracy > 10)
					{
						return;
					}
					try
					{
						Geocoder geocoder = new Geocoder(Context);

						IList<Address> addresses = null;
						// Asks for at most one address. Each field falls back to an empty string
						// when none is found.
						addresses = await geocoder.GetFromLocationAsync(e.Location.Latitude, e.Location.Longitude, 1);

						newSegmentParam.MapZoom = this._map.CameraPosition.Zoom;
						newSegmentParam.Point = new LatLng(e.Location.Latitude, e.Location.Longitude);
						newSegmentParam.Address = new Traffic_Assistant.Model.SegmentAddress
						{
							Locality = (addresses != null && addresses.Count > 0) ? addresses[0].Locality : string.Empty,
							SubLocality = (addresses != null && addresses.Count > 0) ? addresses[0].SubLocality : string.Empty,
							Thoroughfare = (addresses != null && addresses.Count > 0) ? addresses[0].Thoroughfare : string.Empty,
							PostalCode = (addresses != null && addresses.Count > 0) ? addresses[0].PostalCode : string.Empty
						};

						(Vm.ActualSegment as SegmentFlowData).Address = newSegmentParam.Address;
						Vm.NewSegmentCommand.Execute(newSegmentParam);
						// Cleared only after the command runs, so only one segment is created from
						// position. If an exception occurs the flag stays set, and the next fix
						// tries again.
						this.updateMyPosition = false;
					}
					catch (Exception ex)
					{
						Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
					}
				}

			}
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			// Handlers are detached before the reference is dropped, so the map no longer calls
			// into this fragment.
			if (this._map != null)
			{
				this._map.MapClick -= this._map_MapClick;
				this._map.MapLongClick -= this._map_MapLongClick;
				this._map.MyLocationChange -= this._map_MyLocationChange;
				this._map.MarkerDragStart -= this._map_MarkerDragStart;
				this._map.MarkerDragEnd -= this._map_MarkerDragEnd;
				this._map.MarkerClick -= this._map_MarkerClick;
			}
			this._map = null;
			this._mapView.OnDestroy();

			// Releases the map menu's binding together with the view.
			this.mapMenu.DetachBinding();
		}

		public override void OnResume()
		{
			base.OnResume();
			this._mapView.OnResume();
			Vm.PropertyChanged += Vm_PropertyChanged;
			// Assumes SelectedItem is an ItemSegment; the cast result is used without a null
			// check.
			subscribedItem = Vm.SelectedItem as ItemSegment;
			subscribedItem.Items.CollectionChanged += Items_CollectionChanged;
			Vm.TmpSegments.CollectionChanged += TmpSegments_CollectionChanged;
			Vm.SelectedSegmentUpdated += Vm_SelectedSegmentChanged;
			
		}

		/// <summary>
		/// When the selected item changes, moves the collection handler from the old item's
		/// segments to the new item's.
		/// </summary>
		private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Vm.SelectedItem))
			{
				subscribedItem.Items.CollectionChanged -= Items_CollectionChanged;
				subscribedItem = Vm.SelectedItem as ItemSegment;
				subscribedItem.Items.CollectionChanged += Items_CollectionChanged;
			}
		}

		public override void OnPause()
		{
			base.OnPause();
			this._mapView.OnPause();
			// Undoes exactly the subscriptions made in OnResume. If the two fall out of step,
			// handlers pile up and each change redraws more than once.
			Vm.PropertyChanged -= Vm_PropertyChanged;
			subscribedItem.Items.CollectionChanged -= Items_CollectionChanged;
			Vm.TmpSegments.CollectionChanged -= TmpSegments_CollectionChanged;
			Vm.SelectedSegmentUpdated -= Vm_SelectedSegmentChanged;
		}

		public override void OnStop()
		{
			base.OnStop();
			this._mapView.OnStop();
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			// Uses the null-conditional because state can be saved when the map view does not
			// exist.
			this._mapView?.OnSaveInstanceState(outState);
		}
		public override void OnLowMemory()
		{
			base.OnLowMemory();
			this._mapView.OnLowMemory();
		}

		private void SetUpMapIfNeeded()
		{
			if (this._map == null)
			{
				MapView view = this.View.FindViewById<MapView>(Resource.Id.map);
				// The map is delivered later through OnMapReady on the main thread.
				view.GetMapAsync(this);
			}
		}

		public async void OnMapReady(GoogleMap map)
		{
			this._map = map;

			if (this._map != null)
			{
				// The traffic layer starts off; a click on an empty part of the map turns it on.
				this._map.TrafficEnabled = false;
				this._map.MapClick += this._map_MapClick;
				this._map.MapLongClick += this._map_MapLongClick;

				if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this.Activity, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted
					&& AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this.Activity, Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
				{
					this._map.MyLocationEnabled = true;
					this._map.MyLocationChange += this._map_MyLocationChange;
				}
				else
				{
					// Without both location permissions, only fine location is requested, and the
					// my-location layer stays off.
					ActivityCompat.RequestPermissions(this.Activity, new string[] { Android.Manifest.Permission.AccessFineLocation }, MY_PERMISSIONS_REQUEST_FINELOCATION);
				}

				this._map.MarkerDragStart += this._map_MarkerDragStart;
				this._map.MarkerDragEnd += this._map_MarkerDragEnd;
				this._map.MarkerClick += this._map_MarkerClick;
				this._map.SetInfoWindowAdapter(new CustomInfoWindows(LayoutInflater.From(this.Context)));

			}

			// The first camera position is chosen in this order: the middle point from the
			// arguments (both coordinates must be nonzero, so 0,10 does not qualify), then the
			// selected item's segments, then the last known location at zoom 16, and otherwise a
			// permission request.
			if ((this.middlePoint_lat != 0) && (this.middlePoint_lon != 0))
			{
				this.drawAllSegment();
				this.zoomToIndex();
			}
			else if ((Vm.SelectedItem as ItemSegment).Items.Count > 0)
			{
				this.drawAllSegment();
				this.zoomToItem();
			}
			else if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this.Activity, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted
					&& AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this.Activity, Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
			{
				var location = await LocationServices.GetFusedLocationProviderClient(Activity).GetLastLocationAsync();
				if (location != null)
				{
					CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLngZoom(new LatLng(location.Latitude, location.Longitude), 16);
					_map.AnimateCamera(cameraUpdate, 300, new MyCancelableCallback(() => { }, () => { }));
				}

			}
			else
			{
				ActivityCompat.RequestPermissions(this.Activity, new string[] { Android.Manifest.Permission.AccessFineLocation }, MY_PERMISSIONS_REQUEST_FINELOCATION);
				// Flags the view model once location permission has been requested here.
				App.Locator.Main.SuppressInitialization = true;
			}

			// Shows the first-launch hint for as long as FirstLaunchPassed is false.
			if (!Settings.LoadValueBool("FirstLaunchPassed", false))
			{
				Toast.MakeText(this.Activity, Resource.String.msgFirstLaunch, ToastLength.Long).Show();
			}

		}

		private void _map_MapClick(object sender, GoogleMap.MapClickEventArgs e)
		{
			// A click on an empty part of the map shows traffic, clears the selection and removes
			// the temporary marker.
			this._map.TrafficEnabled = true;
			Vm.ActualSegment = new SegmentFlowData();
			if (this.addMarker != null)
			{
				this.addMarker.Remove();
				this.addMarker = null;
			}
		}

		/// <summary>
		/// Dims the screen behind a shown popup by updating its window layout params with DimBehind
		/// at 0.4. The window's root view sits one or two Parent levels above the content view,
		/// depending on whether a background is set and on the API level. The popup must already be
		/// showing.
		/// </summary>
		public static void dimBehind(PopupWindow popupWindow)
		{
			View container;
			if (popupWindow.Background == null) 
			{
				if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
				{
					container = (View)popupWindow.ContentView.Parent;
				}
				else
				{
					container = popupWindow.ContentView;
				}
			}
			else 
			{
				if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
				{
					container = (View)popupWindow.ContentView.Parent.Parent;
				}
				else
				{
					container = (View)popupWindow.ContentView.Parent;
				}
			}
			IWindowManager wm = popupWindow.ContentView.Context.GetSystemService("window").JavaCast<IWindowManager>();
			WindowManagerLayoutParams p = (WindowManagerLayoutParams)container.LayoutParameters;
			p.Flags |= WindowManagerFlags.DimBehind;
			p.DimAmount = 0.4f;
			wm.UpdateViewLayout(container, p);
		}

		private void _map_MarkerClick(object sender, GoogleMap.MarkerClickEventArgs e)
		{
			if (sender == null)
			{
				return;
			}

			// Any marker other than the temporary one hides the traffic layer.
			if (!sender.Equals(this.addMarker))
			{
				this._map.TrafficEnabled = false;
			}

			foreach(BaseSegmentData segment in Vm.AllSegments) 
			{
				// The first click on a segment's label, when that segment is not already the
				// current one, selects it and zooms to it without a popup. A click on the
				// temporary marker, or on the current segment, falls through and opens the popup.
				if (segment.MiddlePoint.latitude == e.Marker.Position.Latitude && segment.MiddlePoint.longitude == e.Marker.Position.Longitude
					&& Vm.ActualSegment != null && !Vm.ActualSegment.Equals(segment))
				{
					Vm.ActualSegment = segment;
					zoomToSegment(Vm.ActualSegment.Coordinates);
					return;
				}
			}

			// Converts the marker position to pixels inside the map view. The y value below adds
			// the action bar height.
			Point screenPosition = this._map.Projection.ToScreenLocation(e.Marker.Position);

			View popup = this.LayoutInflater.Inflate(Resource.Layout.popup_new_segment, null);
			this.popupWindow = new PopupWindow(popup, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
			{
				OutsideTouchable = true
			};
			// A 1x1 bitmap as background lets outside touches dismiss the popup, and it also
			// selects the two-level Parent branch in dimBehind.
			this.popupWindow.SetBackgroundDrawable(new BitmapDrawable(this.Context.Resources, Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888)));


			var _btnAddSegment = popup.FindViewById<RoundButton>(Resource.Id.btn_MapPopup_addSegment);
			// Add is shown only for a new segment that has coordinates. Remove is shown only for a
			// segment that already exists.
			_btnAddSegment.Visibility = (App.Locator.Main.NewSegmentFlag && ((App.Locator.Main.ActualSegment.Coordinates?.Count() ?? 0) > 0)) ? ViewStates.Visible : ViewStates.Gone;

			var _btnRemoveSegment = popup.FindViewById<RoundButton>(Resource.Id.btn_MapPopup_removeSegment);
			_btnRemoveSegment.Visibility = App.Locator.Main.NewSegmentFlag ? ViewStates.Gone : ViewStates.Visible;

			var _btnSaveSegment = popup.FindViewById<RoundButton>(Resource.Id.btn_MapPopup_saveSegment);

			this.popupWindow.ShowAtLocation(this._mapView, GravityFlags.NoGravity, screenPosition.X, screenPosition.Y + (this.Activity as AppCompatActivity).SupportActionBar.Height);
			MapFragmentSegment.dimBehind(this.popupWindow);

			_btnAddSegment.Click += (_sender, _e) =>
			{
				// Premium users are capped at 10 segments per item; when that cap is reached, the
				// return leaves the popup open. Other users are capped at 10 segments in total and
				// see a dialog whose result is not used.
				if ((Vm.SelectedItem as ItemSegment).Items.Count >= 10 && Vm.Premium_noAds == true)
				{
					Toast.MakeText(this.Activity, Resources.GetString(Resource.String.errorSegments), ToastLength.Long).Show();
					return;
				}
				else if (Vm.SegmentCount >= 10 && Vm.Premium_noAds == false)
				{
					DialogYesNo dialog = new DialogYesNo
					{
						TextMain = Resources.GetString(Resource.String.msgPremiumLimitReached),
						TextTitle = Resources.GetString(Resource.String.infoText)
					};

					dialog.DialogClosed += (s, ev) =>
					{
						bool? b = ev.ReturnValue;
					};

					dialog.Show(this.Activity.SupportFragmentManager, "dialog_fragment");
				}
				else
				{
					Vm.AddSegmentCommand.Execute(Vm.ActualSegment);
				}
				popupWindow.Dismiss();
			};

			_btnRemoveSegment.Click += (_sender, _e) =>
			{
				Vm.RemoveSegmentCommand.Execute(null);
				popupWindow.Dismiss();
			};

			_btnSaveSegment.Click += (_sender, _e) =>
			{
				popupWindow.Dismiss();
				newSegmentParam.MapZoom = this._map.CameraPosition.Zoom;
				// Updates the segment if it is already in the list, otherwise creates it, in both
				// cases with the current zoom.
				if (Vm.AllSegments.Contains(Vm.ActualSegment))
				{
					Vm.UpdateSegmentCommand.Execute(newSegmentParam);
				}
				else
				{
					Vm.NewSegmentCommand.Execute(newSegmentParam);
				}
				if (!Vm.ActualSegment.Equals(null))
				{
					this._map.TrafficEnabled = false;
				}
			};
		}

		/// <summary>
		/// Wraps two Actions as a Java camera-animation callback. It derives from Java.Lang.Object
		/// so it can be passed to the map, and a null handler is simply skipped.
		/// </summary>
		private class MyCancelableCallback : Java.Lang.Object, GoogleMap.ICancelableCallback
		{
			public MyCancelableCallback(Action cancelHandler, Action finishHandler)
			{
				this.CancelHandler = cancelHandler;
				this.FinishHandler = finishHandler;
			}

			public Action CancelHandler { get; private set; }

			public Action FinishHandler { get; private set; }

			public void OnCancel()
			{
				this.CancelHandler?.Invoke();
			}

			public void OnFinish()
			{
				this.FinishHandler?.Invoke();
			}
		}
	}
}
