/*
 * Holds the user's saved list of segment groups and routes, refreshes their traffic data through
 * MyTomTom, and persists the list through Settings under the "UserData" key. UI commands add and
 * remove items and segments. Selecting an item resets ActualSegment to a blank segment of the
 * matching kind, and that segment's property changes are forwarded as SelectedSegmentUpdated and
 * SegmentAddressChanged. Newly probed segments wait in TmpSegments until AddSegment moves them
 * into the selected group and saves. InitializeAsync reloads the saved list and keeps the selected
 * position, while CheckPurchaseState turns the in-app billing state into Premium_noAds.
 */
using Android.Content;
using Android.Gms.Maps.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Traffic_Assistant.Model;

namespace Traffic_Assistant.ViewModel
{
	public class MainViewModel : ViewModelBase
	{
		#region Events

		/// <summary>
		/// One shared client used by every refresh and probe command below.
		/// </summary>
		public GetTomTomData MyTomTom = new GetTomTomData();

		public LocationHelper MyLocationHelper = new LocationHelper();

		public event EventHandler SelectedSegmentUpdated;

		public event EventHandler SegmentAddressChanged;

		public event EventHandler ItemUpdated;

		public event EventHandler PurchasedStateChanged;

		#region Loading
		public event EventHandler LoadingStarted;
		public event EventHandler LoadingFinished;

		#endregion Loading

		#endregion Events

		#region Fields

		/// <summary>
		/// Each network command replaces this with a new source that cancels after 15 seconds, so
		/// the field always refers to the most recently started operation.
		/// </summary>
		private CancellationTokenSource cancelationTokenSource;
		/// <summary>
		/// Three states: true or false once the purchase state is known, and null when billing
		/// could not be reached or threw.
		/// </summary>
		private bool? premium_noAds;
		private bool initialized;
		/// <summary>
		/// Set to true by RemoveItem when the last item is removed.
		/// </summary>
		private bool clearConfigFlag;
		private bool suppressInitialization;
		private ObservableCollectionEx<BaseItem> items;
		private BaseSegmentData actualSegment;
		private ObservableCollection<SegmentFlowData> tmpSegments;
		private BaseItem selectedItem;

		#endregion Fields

		#region Properties

		public bool? Premium_noAds
		{
			get => premium_noAds;
			// PurchasedStateChanged fires with a null sender on every assignment, even when the
			// value is unchanged.
			set
			{
				premium_noAds = value;
				RaisePropertyChanged("Premium_noAds");
				PurchasedStateChanged?.Invoke(null, new EventArgs());
			}
		}

		public bool Initialized
		{
			get => initialized;
			set
			{
				initialized = value;
				RaisePropertyChanged("Initialized");
			}
		}

		public bool ClearConfigFlag
		{
			get => clearConfigFlag;
			set
			{
				clearConfigFlag = value;
				RaisePropertyChanged("ClearConfigFlag");
			}
		}

		public bool SuppressInitialization
		{
			get => suppressInitialization;
			set
			{
				suppressInitialization = value;
				RaisePropertyChanged("SuppressInitialization");
			}
		}

		public ObservableCollectionEx<BaseItem> Items
		{
			get => items;
			set
			{
				items = value;
				RaisePropertyChanged("Items");
			}
		}

		/// <summary>
		/// Backed by Settings rather than a field, so the value survives restarts and defaults to
		/// false.
		/// </summary>
		public bool LocationPermission
		{
			get => Settings.LoadValueBool("LocationPermission", false);
			set
			{
				Settings.SaveValue("LocationPermission", value);
				RaisePropertyChanged("LocationPermission");
			}
		}

		public BaseSegmentData ActualSegment
		{
			get => actualSegment;
			// Unsubscribing from the outgoing segment first stops a replaced segment from raising
			// SelectedSegmentUpdated or SegmentAddressChanged.
			set
			{
				if (ActualSegment != null)
				{
					ActualSegment.PropertyChanged -= new PropertyChangedEventHandler(ActualSegment_PropertyChanged);
				}
				actualSegment = value;
				RaisePropertyChanged("ActualSegment");
				if (ActualSegment != null)
				{
					ActualSegment.PropertyChanged += new PropertyChangedEventHandler(ActualSegment_PropertyChanged);
				}
			}
		}

		public ObservableCollection<SegmentFlowData> TmpSegments
		{
			get => tmpSegments; 
			set
			{
				tmpSegments = value;
				RaisePropertyChanged("TmpSegments");
			}
		}

		/// <summary>
		/// Builds a new list on each call: the selected group's saved segments followed by the
		/// unsaved TmpSegments. For example, 3 saved and 1 temporary segment give 4 entries. For a
		/// route or no selection the list is empty.
		/// </summary>
		public List<SegmentFlowData> AllSegments
		{
			get
			{
				if (SelectedItem is ItemSegment)
				{
					List<SegmentFlowData> newSegments = new List<SegmentFlowData>();
					newSegments.AddRange((SelectedItem as ItemSegment).Items);
					newSegments.AddRange(TmpSegments);
					return newSegments;
				}
				return new List<SegmentFlowData>();
			}
		}

		/// <summary>
		/// True when ActualSegment has been probed but not yet added to the selected group, for
		/// example right after NewSegment and before AddSegment.
		/// </summary>
		public bool NewSegmentFlag
		{
			get
			{
				return SelectedItem is ItemSegment && !((SelectedItem as ItemSegment).Items.Contains(ActualSegment));
			}
		}

		public BaseItem SelectedItem
		{
			get => selectedItem;
			// A non-null selection discards the current ActualSegment and starts a blank one:
			// SegmentRoutingData for routes, SegmentFlowData otherwise. Setting null leaves
			// ActualSegment as it was.
			set
			{
				selectedItem = value;
				RaisePropertyChanged("SelectedItem");
				if (SelectedItem != null)
				{
					if (SelectedItem is ItemRoute)
					{
						ActualSegment = new SegmentRoutingData();
					}
					else
					{
						ActualSegment = new SegmentFlowData();
					}
				}
			}
		}

		/// <summary>
		/// Counts segments across all groups, and routes add nothing. Groups holding 2 and 5
		/// segments give 7.
		/// </summary>
		public int SegmentCount
		{
			get
			{
				int count = 0;
				foreach (BaseItem item in (from x in Items where x is ItemSegment select x))
				{
					count += (item as ItemSegment).Items.Count;
				}
				return count;
			}
		}

		#endregion Properties

		public MainViewModel()
		{
			Items = new ObservableCollectionEx<BaseItem>();
			// Every add, remove or clear on Items raises ItemUpdated with the view model as
			// sender, including each Add during InitializeAsync.
			Items.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs e)
			{
				ItemUpdated?.Invoke(this, new EventArgs());
			};
			TmpSegments = new ObservableCollectionEx<SegmentFlowData>();
		}

		private RelayCommand<DialogEventArgs> addItemCommand;
		/// <summary>
		/// Each command is created on first access and cached in its backing field.
		/// </summary>
		public RelayCommand<DialogEventArgs> AddItemCommand => addItemCommand ?? (addItemCommand = new RelayCommand<DialogEventArgs>((DialogEventArgs s) =>
		{
			AddItem(s);
		}));
		/// <summary>
		/// SegmentFlag picks a segment group or a route, named from the dialog's ReturnValue.
		/// Nothing is saved here.
		/// </summary>
		private void AddItem(DialogEventArgs s)
		{
			if (s.SegmentFlag)
			{
				Items.Add(new ItemSegment() { Name = s.ReturnValue });
			}
			else
			{
				Items.Add(new ItemRoute() { Name = s.ReturnValue });
			}
		}

		private RelayCommand<SegmentFlowData> addSegmentCommand;
		public RelayCommand<SegmentFlowData> AddSegmentCommand => addSegmentCommand ?? (addSegmentCommand = new RelayCommand<SegmentFlowData>((SegmentFlowData item) =>
		{
			AddSegment(item);
		}));
		/// <summary>
		/// Moves a probed segment out of TmpSegments into the selected group, then saves the whole
		/// Items list. This is async void because a RelayCommand runs it.
		/// </summary>
		private async void AddSegment(SegmentFlowData item)
		{
			if (TmpSegments.Contains(item))
			{
				TmpSegments.Remove(item);
			}
			if (SelectedItem is ItemSegment)
			{
				(SelectedItem as ItemSegment).Items.Add(item);
			}
			await Settings.SaveObject("UserData", Items);
		}

		private RelayCommand removeSegmentCommand;
		public RelayCommand RemoveSegmentCommand => removeSegmentCommand ?? (removeSegmentCommand = new RelayCommand(() =>
		{
			RemoveSegment();
		}));
		/// <summary>
		/// Replacing ActualSegment after removal unhooks the removed segment's events. The change
		/// is not saved here.
		/// </summary>
		private void RemoveSegment()
		{
			if ((ActualSegment != null) && (SelectedItem != null) && (SelectedItem is ItemSegment) && (ActualSegment is SegmentFlowData))
			{
				(SelectedItem as ItemSegment).Items.Remove(ActualSegment as SegmentFlowData);
				ActualSegment = new SegmentFlowData();
			}
		}

		private RelayCommand<BaseItem> removeItemCommand;
		public RelayCommand<BaseItem> RemoveItemCommand => removeItemCommand ?? (removeItemCommand = new RelayCommand<BaseItem>((BaseItem item) =>
		{
			RemoveItem(item);
		}));
		/// <summary>
		/// Removal raises ItemUpdated through the constructor's handler.
		/// </summary>
		private void RemoveItem(BaseItem item)
		{
			Items.Remove(item);
			if (Items.Count == 0)
			{
				ClearConfigFlag = true;
			}
		}

		/// <summary>
		/// Returns null instead of throwing when the location request fails, after reporting the
		/// error to Crashes.
		/// </summary>
		public async Task<Android.Locations.Location> GetLocation()
		{
			Android.Locations.Location myLocation = null;
			try
			{
				myLocation = await MyLocationHelper.RequestLocation(Android.App.Application.Context);
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
			return myLocation;
		}

		private RelayCommand<BaseItem> updateItemCommand;
		public RelayCommand<BaseItem> UpdateItemCommand => updateItemCommand ?? (updateItemCommand = new RelayCommand<BaseItem>(async (BaseItem item) =>
		{
			await UpdateItem(item);
		}));

		/// <summary>
		/// Segment groups are refreshed in one GetSegmentsData call on a copy of their list. For a
		/// route with StartFromGPS, the start position is moved to the current location and the
		/// route is requested from its waypoints; otherwise the existing RoutePoints are passed
		/// along with the waypoints. The response is then mapped onto the route.
		/// </summary>
		private async Task UpdateItem(BaseItem item)
		{
			cancelationTokenSource = new CancellationTokenSource();
			// TimeSpan(0, 0, 15) is 15 seconds.
			cancelationTokenSource.CancelAfter(new TimeSpan(0, 0, 15));
			try
			{
				if (item is ItemSegment)
				{
					await MyTomTom.GetSegmentsData((item as ItemSegment).Items.ToList());
				}
				if (item is ItemRoute)
				{
					calculateRouteResponse newRouteData = null;
					try
					{
						if ((item as ItemRoute).StartFromGPS)
						{
							Android.Locations.Location myLocation = await GetLocation();
							// When no location is available, the route keeps its previous start
							// position.
							if (myLocation != null)
							{
								(item as ItemRoute).UpdateStartPosition(myLocation, true);
							}
							newRouteData = await MyTomTom.GetRoute((item as ItemRoute).Waypoints, cancelationTokenSource.Token);
						}
						else
						{
							newRouteData = await MyTomTom.GetRouteData((item as ItemRoute).RoutePoints, (item as ItemRoute).Waypoints, cancelationTokenSource.Token);
						}
					}
					catch (Exception ex)
					{
						Crashes.TrackError(ex);
						// The enum's name, "InternalServerError", is compared with the exception
						// message. On a match the route is retried from waypoints alone. A second
						// failure is ignored, leaving newRouteData null so the route is left
						// unchanged.
						if (ex.Message == HttpStatusCode.InternalServerError.ToString())
						{
							try
							{
								newRouteData = await MyTomTom.GetRoute((item as ItemRoute).Waypoints, cancelationTokenSource.Token);
							}
							catch 
							{
							}

						}
					}
					// Only the first route and its first summary are read. The three lists are
					// cleared so stale sections and instructions do not mix with the new ones.
					if (newRouteData != null)
					{
						(item as ItemRoute).Distance = newRouteData.route[0].summary[0].lengthInMeters;
						(item as ItemRoute).FreeTravelTime = newRouteData.route[0].summary[0].noTrafficTravelTimeInSeconds;
						(item as ItemRoute).CurrentTravelTime = newRouteData.route[0].summary[0].liveTrafficIncidentsTravelTimeInSeconds;
						(item as ItemRoute).Items.Clear();
						(item as ItemRoute).RoutePoints.Clear();
						(item as ItemRoute).Instructions.Clear();
						// Points of all legs are appended in order into RoutePoints, and the
						// section indexes below are looked up in this combined list, so it must be
						// filled first.
						foreach (Leg leg in newRouteData.route[0].leg)
						{
							foreach (TomTomPoint point in leg.points)
							{
								(item as ItemRoute).RoutePoints.Add(new point_impl()
								{
									latitude = point.latitude,
									longitude = point.longitude
								});
							}
						}
						if (newRouteData.route[0].sections != null)
						{
							foreach (Section section in newRouteData.route[0].sections)
							{
								SegmentRoutingData newRoutingData = new SegmentRoutingData()
								{
									CurrentSpeed = section.effectiveSpeedInKmh,
									IsValid = true,
									UpdateTime = DateTime.Now
								};
								List<point_impl> coords = new List<point_impl>();
								// Both ends are inclusive: startPointIndex 4 and endPointIndex 7
								// copy four points.
								for (int i = section.startPointIndex; i <= section.endPointIndex; i++)
								{
									coords.Add(new point_impl()
									{
										latitude = (item as ItemRoute).RoutePoints[i].latitude,
										longitude = (item as ItemRoute).RoutePoints[i].longitude
									});
								}
								newRoutingData.Coordinates = coords.ToArray();
								newRoutingData.StartPointIndex = section.startPointIndex;
								newRoutingData.EndPointIndex = section.endPointIndex;
								newRoutingData.Delay = section.delayInSeconds;
								newRoutingData.TrafficEvent = SimpleCategoryToEnum.GetEvent(section);
								try
								{
									// Convert.ToInt16 turns a null code into 0. An empty tec or
									// causes list throws, which is swallowed, leaving SubCauseCode
									// at its default.
									newRoutingData.SubCauseCode = Convert.ToInt16(section.tec[0]?.causes[0]?.subCauseCode);
								}
								catch { }

								(item as ItemRoute).Items.Add(newRoutingData);
							}
						}
						// Instructions are copied before FillInstructions runs over them.
						if (newRouteData.route[0].guidance[0]?.instructions != null)
						{
							foreach (Instruction instruction in newRouteData.route[0].guidance[0].instructions)
							{
								(item as ItemRoute).Instructions.Add(instruction);
							}
							(item as ItemRoute).FillInstructions();
						}
						(item as ItemRoute).AddHistoryValue();
						(item as ItemRoute).UpdateTime = DateTime.Now;
					}
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
			finally
			{
				// Raised whether or not the refresh succeeded, with the item as sender.
				ItemUpdated?.Invoke(item, new EventArgs());
			}
		}

		private RelayCommand<NewSegmentParam> newSegmentCommand;
		public RelayCommand<NewSegmentParam> NewSegmentCommand => newSegmentCommand ?? (newSegmentCommand = new RelayCommand<NewSegmentParam>(async (NewSegmentParam param) =>
		{
			await NewSegment(param);
		}));

		/// <summary>
		/// Probes the road at a tapped point with the zoom capped at 18, so zoom 20 is sent as 18.
		/// On success the result becomes ActualSegment and is added to TmpSegments, unsaved until
		/// AddSegment. ItemUpdated fires either way, with a blank segment as sender on failure.
		/// </summary>
		private async Task NewSegment(NewSegmentParam param)
		{
			cancelationTokenSource = new CancellationTokenSource();
			cancelationTokenSource.CancelAfter(new TimeSpan(0, 0, 15));

			flowSegmentData tmpSegment = null;
			try
			{
				tmpSegment = await MyTomTom.GetSegmentData(param.Point, param.MapZoom > 18 ? 18 : param.MapZoom, cancelationTokenSource.Token, true);
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
			SegmentFlowData newSegment = new SegmentFlowData();
			// A result without coordinates is treated as a failure, and the blank segment is
			// neither selected nor stored.
			if ((tmpSegment != null) && (tmpSegment.coordinates != null) && (tmpSegment.coordinates.Length > 0))
			{
				// OriginPoint and OriginZoom are kept so updateSegment can later query the same
				// spot at the same zoom.
				newSegment.OriginPoint = new point_impl()
				{
					latitude = (float)param.Point.Latitude,
					longitude = (float)param.Point.Longitude
				};
				newSegment.Coordinates = tmpSegment.coordinates;
				newSegment.CurrentSpeed = tmpSegment.currentSpeed;
				newSegment.CurrentTravelTime = tmpSegment.currentTravelTime;
				newSegment.FreeFlowSpeed = tmpSegment.freeFlowSpeed;
				newSegment.FreeFlowTravelTime = tmpSegment.freeFlowTravelTime;
				newSegment.OriginZoom = param.MapZoom > 18 ? 18 : param.MapZoom;
				// With no Address in the parameter, all five address fields become null.
				newSegment.Address.Locality = param.Address?.Locality;
				newSegment.Address.SubLocality = param.Address?.SubLocality;
				newSegment.Address.Thoroughfare = param.Address?.Thoroughfare;
				newSegment.Address.RoadNumber = param.Address?.RoadNumber;
				newSegment.Address.PostalCode = param.Address?.PostalCode;
				newSegment.UpdateTime = DateTime.Now;
				newSegment.AddHistoryValue();
				ActualSegment = newSegment;
				TmpSegments.Add(newSegment);
			}
			ItemUpdated?.Invoke(newSegment, new EventArgs());
		}

		private RelayCommand updateSegmentCommand;
		public RelayCommand UpdateSegmentCommand => updateSegmentCommand ?? (updateSegmentCommand = new RelayCommand(async () =>
		{
			await updateSegment();
		}));

		/// <summary>
		/// Only flow segments are refreshed, by querying again at their stored origin point and
		/// zoom. A null result marks the segment invalid and returns before ItemUpdated is raised.
		/// Routing segments are not fetched and only raise ItemUpdated.
		/// </summary>
		private async Task updateSegment()
		{
			if (ActualSegment is SegmentFlowData)
			{
				cancelationTokenSource = new CancellationTokenSource();
				cancelationTokenSource.CancelAfter(new TimeSpan(0, 0, 15));
				flowSegmentData tmpSegment = null;
				try
				{
					tmpSegment = await MyTomTom.GetSegmentData(new LatLng((ActualSegment as SegmentFlowData).OriginPoint.latitude, (ActualSegment as SegmentFlowData).OriginPoint.longitude), (ActualSegment as SegmentFlowData).OriginZoom, cancelationTokenSource.Token, true);
				}
				catch (Exception ex)
				{
					Crashes.TrackError(ex);
				}
				if (tmpSegment == null)
				{
					(ActualSegment as SegmentFlowData).IsValid = false;
					return;
				}
				ActualSegment.CurrentSpeed = tmpSegment.currentSpeed;
				(ActualSegment as SegmentFlowData).CurrentTravelTime = tmpSegment.currentTravelTime;
				(ActualSegment as SegmentFlowData).FreeFlowSpeed = tmpSegment.freeFlowSpeed;
				(ActualSegment as SegmentFlowData).FreeFlowTravelTime = tmpSegment.freeFlowTravelTime;
				// If the segment reports this change, ActualSegment_PropertyChanged forwards it as
				// SelectedSegmentUpdated.
				ActualSegment.UpdateTime = DateTime.Now;
				(ActualSegment as SegmentFlowData).AddHistoryValue();
				(ActualSegment as SegmentFlowData).IsValid = true;
			}
			ItemUpdated?.Invoke(null, new EventArgs());
		}

		private RelayCommand<NewRouteParam> updateRouteCommand;
		public RelayCommand<NewRouteParam> UpdateRouteCommand => updateRouteCommand ?? (updateRouteCommand = new RelayCommand<NewRouteParam>(async (NewRouteParam param) =>
		{
			await UpdateRoute(param);
		}));

		/// <summary>
		/// Recomputes the selected route from param.Points rather than the route's stored
		/// waypoints, and maps the response the same way UpdateItem does. Unlike UpdateItem, there
		/// is no InternalServerError retry and no RoutePoints-based request.
		/// </summary>
		private async Task UpdateRoute(NewRouteParam param)
		{
			cancelationTokenSource = new CancellationTokenSource();
			cancelationTokenSource.CancelAfter(new TimeSpan(0, 0, 15));

			calculateRouteResponse result = null;
			try
			{
				if ((SelectedItem as ItemRoute).StartFromGPS)
				{
					Android.Locations.Location myLocation = await GetLocation();
					(SelectedItem as ItemRoute).UpdateStartPosition(myLocation, true);
				}
				result = await MyTomTom.GetRoute(param.Points, cancelationTokenSource.Token);
			}
			catch (WebException exception)
			{
				Crashes.TrackError(exception);
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
			if (result != null)
			{
				(SelectedItem as ItemRoute).Items.Clear();
				(SelectedItem as ItemRoute).RoutePoints.Clear();
				(SelectedItem as ItemRoute).Instructions.Clear();

				(SelectedItem as ItemRoute).FreeTravelTime = result.route[0].summary[0].noTrafficTravelTimeInSeconds;
				(SelectedItem as ItemRoute).CurrentTravelTime = result.route[0].summary[0].liveTrafficIncidentsTravelTimeInSeconds;
				(SelectedItem as ItemRoute).Distance = result.route[0].summary[0].lengthInMeters;
				foreach (Leg leg in result.route[0].leg)
				{
					foreach (TomTomPoint point in leg.points)
					{
						(SelectedItem as ItemRoute).RoutePoints.Add(new point_impl()
						{
							latitude = point.latitude,
							longitude = point.longitude
						});
					}
				}

				if (result.route[0].sections != null)
				{
					foreach (Section section in result.route[0].sections)
					{
						SegmentRoutingData newRoutingData = new SegmentRoutingData()
						{
							CurrentSpeed = section.effectiveSpeedInKmh,
							IsValid = true,
							UpdateTime = DateTime.Now
						};
						List<point_impl> coords = new List<point_impl>();
						// Inclusive range, matching the section indexes in the freshly rebuilt
						// RoutePoints.
						for (int i = section.startPointIndex; i <= section.endPointIndex; i++)
						{
							coords.Add(new point_impl()
							{
								latitude = (SelectedItem as ItemRoute).RoutePoints[i].latitude,
								longitude = (SelectedItem as ItemRoute).RoutePoints[i].longitude
							});
						}
						newRoutingData.Coordinates = coords.ToArray();
						newRoutingData.Delay = section.delayInSeconds;
						newRoutingData.TrafficEvent = SimpleCategoryToEnum.GetEvent(section);
						newRoutingData.StartPointIndex = section.startPointIndex;
						newRoutingData.EndPointIndex = section.endPointIndex;
						try
						{
							newRoutingData.SubCauseCode = Convert.ToInt16(section.tec[0]?.causes[0]?.subCauseCode);
						}
						catch { }

						(SelectedItem as ItemRoute).Items.Add(newRoutingData);
					}
				}

				if (result.route[0].guidance[0]?.instructions != null)
				{
					foreach (Instruction instruction in result.route[0].guidance[0].instructions)
					{
						(SelectedItem as ItemRoute).Instructions.Add(instruction);
					}
					(SelectedItem as ItemRoute).FillInstructions();
				}
				(SelectedItem as ItemRoute).AddHistoryValue();
				(SelectedItem as ItemRoute).UpdateTime = DateTime.Now;
			}
			// Raised even when no route was returned.
			ItemUpdated?.Invoke(SelectedItem, new EventArgs());
		}

		/// <summary>
		/// Only clears MyLocationHelper's context and does not cancel cancelationTokenSource.
		/// </summary>
		public void CancelUpdate()
		{
			MyLocationHelper.ClearContext();
		}

		/// <summary>
		/// Connects to billing, finds the "premium_1" purchase, and acknowledges it if needed.
		/// Premium_noAds becomes true unless that purchase was refunded, false when there is no
		/// purchase or it was refunded, and null on any exception. The connection is closed in
		/// every case.
		/// </summary>
		public async Task CheckPurchaseState()
		{
			var billing = CrossInAppBilling.Current;
			try
			{
				var connected = await billing.ConnectAsync(true);
				// Execution continues after a failed connection; if the purchase query then
				// throws, the catch sets null again.
				if (!connected)
				{
					Premium_noAds = null;
				}

				//check purchases
				var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);

				//check for null just in case
				var purchase = purchases?.FirstOrDefault(x => x.ProductId == "premium_1");
				if (purchase != null)
				{
					try
					{
						// Only unacknowledged purchases in the Purchased state are acknowledged. A
						// failure here is reported but does not change the premium decision below.
						if (!purchase.IsAcknowledged)
						{
							if (purchase.State == PurchaseState.Purchased)
							{
								await billing.AcknowledgePurchaseAsync(purchase.PurchaseToken);
							}
						}
					}
					catch (Exception ex)
					{
						Crashes.TrackError(ex);
					}
					// Any state other than Refunded counts as premium.
					if (purchase.State != PurchaseState.Refunded)
					{
						Premium_noAds = true;
					}
					else
					{
						Premium_noAds = false;
					}
				}
				else
				{
					Premium_noAds = false;
				}

			}
			catch (InAppBillingPurchaseException purchaseEx)
			{
				Crashes.TrackError(purchaseEx);
				Premium_noAds = null;
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				Premium_noAds = null;
			}
			finally
			{
				// Runs after success and after both catch paths.
				await billing.DisconnectAsync();
			}
		}

		/// <summary>
		/// Raises LoadingStarted, then on a first launch copies the bundled "UserData" asset into
		/// the app data folder. It then replaces the contents of Items with the saved list and
		/// raises LoadingFinished.
		/// </summary>
		public async Task InitializeAsync(Context context) 
		{
			int selectedIndex = 0;
			Initialized = false;
			LoadingStarted?.Invoke(this, new EventArgs());
			// Treated as a first launch only when VersionNumber is 0 and FirstLaunchPassed is
			// false. Neither value is written here.
			if ((Settings.LoadValueInt("VersionNumber", 0) == 0) && (!Settings.LoadValueBool("FirstLaunchPassed", false)))
			{
				string userDataPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "UserData");
				try
				{
					using (Stream assetStream = context.Assets.Open("UserData"))
					{
						using (var fileStream = new FileStream(userDataPath, FileMode.OpenOrCreate))
						{
							// The asset is copied in 1024-byte chunks, and each write uses the
							// byte count actually read.
							byte[] buffer = new byte[1024];
							int count = buffer.Length;
							int result;
							while ((result = await assetStream.ReadAsync(buffer, 0, count)) > 0)
							{
								await fileStream.WriteAsync(buffer, 0, result);
							}
							fileStream.Flush();
							fileStream.Close();
							assetStream.Close();
						}
					}
				}
				catch (Exception ex)
				{
					Crashes.TrackError(ex);
				}
			}
			// A null result leaves the current Items untouched.
			ObservableCollectionEx<BaseItem> loadedItems = await Settings.LoadObject<ObservableCollectionEx<BaseItem>>("UserData");
			if (Items == null)
			{
				Items = new ObservableCollectionEx<BaseItem>();
			}
			if (loadedItems != null)
			{
				// The selection is remembered by position before clearing. If the item at index 2
				// was selected, the reloaded item at index 2 is selected, which also resets
				// ActualSegment. With no selection, IndexOf returns -1 and nothing is reselected.
				selectedIndex = Items.IndexOf(SelectedItem);
				Items.Clear();
				foreach (BaseItem item in loadedItems)
				{
					Items.Add(item);
				}

				// Items?.Count is a nullable int, and the comparison is false when it is null.
				if ((selectedIndex > -1) && (selectedIndex < Items?.Count))
				{
					SelectedItem = Items[selectedIndex];
				}
			}
			// Set and announced even when the copy failed or nothing was loaded.
			Initialized = true;
			LoadingFinished?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Forwards two property changes of the current segment, with ActualSegment as sender.
		/// </summary>
		private void ActualSegment_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "UpdateTime")
			{
				SelectedSegmentUpdated?.Invoke(ActualSegment, new EventArgs());
			}
			if (e.PropertyName == "Address")
			{
				SegmentAddressChanged?.Invoke(ActualSegment, new EventArgs());
			}
		}
	}
}
