/*
 * Shows the trip book: a vertical list of trip rows, newest first, with one date header per day,
 * built by inflating views into the tripsLayout container. Pages of ten track groups are requested
 * from BriverenRepositoryService and arrive through static events that feed AddOrUpdateItem, while
 * other repository and tracker events patch single rows in place. Only one fragment instance at a
 * time is subscribed to these static events, and it subscribes in OnResume. While paused, the
 * handlers only record affected ids in dirtyTrackGroups, and OnResume reloads each recorded id
 * from the repository. The items, groupedItems, itemViews and dateHeaderViews maps describe the
 * same rows and are changed together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Briveren.Client.Droid.Model;
using Briveren.Client.Droid.Services;
using Briveren.Client.Localization;
using Briveren.Client.Services.Communication.Modules;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Data.Tracking;
using Briveren.Client.Data.Model;
using Briveren.Client.Services;

namespace Briveren.Client.Droid.Fragments
{
	public class TripBookFragment : BriverenFragmentBase
	{
		/// <summary>
		/// Static, so it is shared by every instance; raised with the id of a tapped row.
		/// </summary>
		public static event OnTrackGroupTapHandler OnTrackGroupTap;

		/// <summary>
		/// Guards HookedInstance and the swap of subscriptions between instances.
		/// </summary>
		private static object eventHookLock = new object();

		/// <summary>
		/// The instance currently subscribed to the static repository, request and tracker events;
		/// set at the end of HookExternalEvents.
		/// </summary>
		internal static TripBookFragment HookedInstance
		{
			get;
			set;
		}

		/// <summary>
		/// Drives the load-more button: disabled with a loading text while true.
		/// </summary>
		bool isLoading = false;
		/// <summary>
		/// Set in OnPause and cleared in OnResume; while true, the handlers only mark ids dirty
		/// instead of touching views.
		/// </summary>
		bool isInBackground = false;
		private Button loadMoreButton;
		/// <summary>
		/// Ids whose rows may be stale; drained by OnResume, AddOrUpdateItem and RefreshTripFromDb.
		/// </summary>
		HashSet<Guid> dirtyTrackGroups = new HashSet<Guid>();
		/// <summary>
		/// Every displayed model, keyed by track group id.
		/// </summary>
		private Dictionary<Guid, TripPreviewModel> items = new Dictionary<Guid, TripPreviewModel>();
		/// <summary>
		/// The same models bucketed by the calendar day of StartedOn; a bucket is removed together
		/// with its header when it becomes empty.
		/// </summary>
		private Dictionary<DateTime, Dictionary<Guid, TripPreviewModel>> groupedItems = new Dictionary<DateTime,Dictionary<Guid, TripPreviewModel>>();
		private Dictionary<Guid, View> itemViews = new Dictionary<Guid,View>();
		private Dictionary<DateTime, View> dateHeaderViews = new Dictionary<DateTime, View>();
		/// <summary>
		/// Within this class it starts true and is only ever set to false, after the first row is
		/// inserted.
		/// </summary>
		private bool isEmpty = true;
		/// <summary>
		/// Held by AddOrUpdateItem while it changes the row maps and the layout.
		/// </summary>
		object itemsLock = new object();
		/// <summary>
		/// measurementSystem is the unit the rows were built with; currentMeasurementSystem is
		/// reread on each resume, and a difference forces every row to be rebuilt.
		/// </summary>
		MeasurementUnitsEnum measurementSystem;
		MeasurementUnitsEnum currentMeasurementSystem;
		/// <summary>
		/// True between request start and completion or failure; the failure handler touches the UI
		/// only while it is set.
		/// </summary>
		bool awaitingFromServer=false;

		public bool IsEmpty
		{
			get { return isEmpty;}
			set {isEmpty = value;}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Passing true here makes a tap on the button also ask the server, unlike the
			// automatic loads.
			View view = inflater.Inflate(Resource.Layout.fragment_tripbook, container, false);
			loadMoreButton = view.FindViewById<Button>(Resource.Id.loadMoreButton);
			loadMoreButton.Click += (e, sender) =>
			{
				LoadMoreItems(true);
			};
			measurementSystem = AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.MeasurementUnit;
			return view;
		}

		/// <summary>
		/// Events are hooked before LoadMoreItems because the request only starts an async load,
		/// and its rows arrive through OnTripBookRequestResponse.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();
			currentMeasurementSystem = AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.MeasurementUnit;
			HookExternalEvents();
			isInBackground = false;
			// The first page is requested only while no row has been inserted yet.
			if (IsEmpty)
			{
				LoadMoreItems();
			}

			// Update dirty track groups:
			if (measurementSystem != currentMeasurementSystem) // Special case: user has changed measurement system in settings.
			{
				// Marking every shown id makes the loop below rebuild each row with the new units.
				foreach (var guid in itemViews.Keys)
				{
					AddToDirtyTrackGroups(guid);
				}
				measurementSystem = currentMeasurementSystem;
			}
			if (dirtyTrackGroups != null && dirtyTrackGroups.Count > 0)
			{
				// Iterates over a copy so the set can change while it is being walked.
				foreach (var t in dirtyTrackGroups.ToList())
				{
					// An id that no longer loads is left as it is and stays in the set.
					var trackGroup = BriverenRepositoryService.GetTrackGroup(t, true, false);
					if (trackGroup != null)
					{
						if (trackGroup.IsInTrash)
						{
							// The trash handler ignores its timestamp argument, so 0 is passed.
							HandleOnTrackGroupMovedToTrash(t,0);
						}
						else
						{
							AddOrUpdateItem(new TripPreviewModel(trackGroup, currentMeasurementSystem));
						}
					}
				}
			}
		}

		public override void OnPause()
		{
			base.OnPause();
			isInBackground = true;
		}

		public override void OnDestroy()
		{
			UnhookExternalEvents();
			base.OnDestroy();
		}

		/// <summary>
		/// Returns null when the id has no row on screen.
		/// </summary>
		private View GetTripView(Guid trackGroupId)
		{
			return (itemViews.ContainsKey(trackGroupId)) ? itemViews[trackGroupId] : null;
		}

		private TripPreviewModel GetTripPreviewModel(Guid trackGroupId)
		{
			return (items.ContainsKey(trackGroupId)) ? items[trackGroupId] : null;
		}

		/// <summary>
		/// Subscribed to OnTrackGroupRenamed; updates the stored model, then shows its
		/// NameAndPurpose on the UI thread.
		/// </summary>
		private void UpdateName(Guid trackGroupId, string name, int updatedOnSutc)
		{
			if (!isInBackground)
			{
				var item = GetTripPreviewModel(trackGroupId);
				if (item != null)
				{
					item.Name = name;
				}
				View itemView = GetTripView(trackGroupId);
				if (itemView != null)
				{
					var tripNameView = itemView.FindViewById<TextView>(Resource.Id.tripNameTextView);
					this.Activity.RunOnUiThread(() =>
					{
						tripNameView.Text = item.NameAndPurpose;
					});
				}
			}
			else
			{
				// While paused, only ids that already have a row are marked.
				if (items.ContainsKey(trackGroupId))
				{
					AddToDirtyTrackGroups(trackGroupId);
				}
			}
		}

		public void UpdateTrackGroupPermission(Guid trackGroupId, Permission permission, int updatedOnSutc)
		{
		}

		/// <summary>
		/// Attribute changes reload the whole row from the repository.
		/// </summary>
		private void BriverenRepositoryService_OnTrackGroupAttributesUpdated(Guid trackGroupId, int[] attributeValueIds, int updatedOnSutc)
		{
			RefreshTripFromDb(trackGroupId);
		}

		/// <summary>
		/// IsShared is true whenever a share token is present; the shared icon is shown or hidden
		/// to match.
		/// </summary>
		private void BriverenRepositoryService_OnTrackGroupSharingChange(Guid trackGroupId, Guid? shareToken, Guid? lastShareByAccountId, int? lastShareOnSutc, Guid? lastUnshareByAccountId, int? lastUnshareOnSutc)
		{
			if (!isInBackground)
			{
				var item = GetTripPreviewModel(trackGroupId);
				if (item != null)
				{
					item.IsShared = shareToken.HasValue;
				}
				View viewToUpdate = GetTripView(trackGroupId);
				if (viewToUpdate != null)
				{
					this.Activity.RunOnUiThread(() =>
					{
						if (item.IsShared)
						{
							viewToUpdate.FindViewById<ImageView>(Resource.Id.sharedIconView).Visibility = ViewStates.Visible;
						}
						else
						{
							viewToUpdate.FindViewById<ImageView>(Resource.Id.sharedIconView).Visibility = ViewStates.Gone;
						}
					});
				}
			}
			else
			{
				if (items.ContainsKey(trackGroupId))
				{
					AddToDirtyTrackGroups(trackGroupId);
				}
			}
		}

		/// <summary>
		/// Subscribed to both the start and the end odometer adjustment events; both reload the
		/// row.
		/// </summary>
		public void TrackGroupOdometerAdjustment(Guid trackGroupId, long odometer, int updatedOnSutc)
		{
			RefreshTripFromDb(trackGroupId);
		}

		private void BriverenRepositoryService_OnTrackGroupDistanceAdjustment(Guid trackGroupId, int? distance, int updatedOnSutc)
		{
			RefreshTripFromDb(trackGroupId);
		}

		private void HandleOnTrackClosed(Guid trackGroupId, int trackId)
		{
			RefreshTripFromDb(trackGroupId);
		}

		/// <summary>
		/// While paused, the id is marked even though it has no row yet, so OnResume loads and
		/// inserts it.
		/// </summary>
		private void HandleOnTrackGroupAdded(Guid trackGroupId)
		{
			if (!isInBackground)
			{
				var trackGroup = BriverenRepositoryService.GetTrackGroup(trackGroupId, true, false);
				if (trackGroup != null)
				{
					AddOrUpdateItem(new TripPreviewModel(trackGroup, currentMeasurementSystem));
				}
			}
			else
			{
				AddToDirtyTrackGroups(trackGroupId);
			}
		}

		/// <summary>
		/// Removes the row from all four maps and from the layout, and removes the day header as
		/// well when its day group becomes empty.
		/// </summary>
		private void HandleOnTrackGroupMovedToTrash(Guid trackGroupId, int updatedOnSutc)
		{
			if (!isInBackground)
			{
				var item = GetTripPreviewModel(trackGroupId);
				if (item == null)
				{
					return;
				}

				var layout = View.FindViewById<LinearLayout>(Resource.Id.tripsLayout);

				// Remove from items:
				items.Remove(item.TrackGroupId);

				// Remove from grouped items:
				var itemDate = item.StartedOn.Date;
				// The day bucket is looked up by the model's own date, so it is expected to exist
				// for any stored model.
				var group = groupedItems[itemDate];
				group.Remove(item.TrackGroupId);
				if (group.Count == 0)
				{
					View headerView = dateHeaderViews[itemDate];
					this.Activity.RunOnUiThread(() =>
					{
						layout.RemoveView(headerView);
					});
					// The map entries are removed at once, while the view removals wait for the UI
					// thread.
					dateHeaderViews.Remove(itemDate);
					groupedItems.Remove(itemDate);
				}

				// Remove view:
				View itemView = null;
				itemViews.TryGetValue(item.TrackGroupId, out itemView);
				this.Activity.RunOnUiThread(() =>
				{
					if (itemView != null)
					{
						layout.RemoveView(itemView);
					}
				});
				itemViews.Remove(item.TrackGroupId);
			}
			else
			{
				if (items.ContainsKey(trackGroupId))
				{
					AddToDirtyTrackGroups(trackGroupId);
				}
			}
		}

		/// <summary>
		/// Called on each tracker heartbeat; copies distance and duration from the tracker's
		/// current track group into its row, using 0 when a value is missing.
		/// </summary>
		private void Tracker_OnHeartBeat(Tracker sender, TrackPoint point)
		{
			var trackGroup = sender.CurrentTrackGroup;
			if (!isInBackground)
			{
				var item = GetTripPreviewModel(trackGroup.TrackGroupId);
				if (item == null)
				{
					return;
				}
				if (item != null)
				{
					item.DistanceInMeters = trackGroup.Distance.HasValue ? trackGroup.Distance.Value : 0;
					item.DurationInSeconds = trackGroup.DurationInSeconds.HasValue ? trackGroup.DurationInSeconds.Value : 0;
				}

				View viewToUpdate = GetTripView(sender.CurrentTrackGroup.TrackGroupId);
				if (viewToUpdate != null)
				{
					this.Activity.RunOnUiThread(() =>
					{
						viewToUpdate.FindViewById<TextView>(Resource.Id.distanceTextView).Text = String.Format(GetString(Resource.String.Statistics_Distance), item.DistanceString, item.DistanceUnitString);
						viewToUpdate.FindViewById<TextView>(Resource.Id.durationTextView).Text = String.Format(GetString(Resource.String.Statistics_Duration), item.DurationString);
						// A heartbeat means the trip is running, so the ongoing icon is forced
						// visible.
						viewToUpdate.FindViewById<ImageView>(Resource.Id.isOnGoingImageView).Visibility = ViewStates.Visible;
					});
				}
			}
			else
			{
				// Adds to the set directly, not through AddToDirtyTrackGroups.
				dirtyTrackGroups.Add(trackGroup.TrackGroupId);
			}
		}

		/// <summary>
		/// Refills the stored model from the repository, redraws its row on the UI thread, and
		/// clears the id's dirty mark; while paused it only marks the id.
		/// </summary>
		private void RefreshTripFromDb(Guid trackGroupId)
		{
			if (!isInBackground)
			{
				TripPreviewModel item = GetTripPreviewModel(trackGroupId);
				if (item != null)
				{
					item.FillValues(BriverenRepositoryService.GetTrackGroup(trackGroupId, true, false));
				}
				this.Activity.RunOnUiThread(() =>
				{
					View viewToUpdate = GetTripView(trackGroupId);
					if (viewToUpdate != null)
					{
						this.Activity.RunOnUiThread(() =>
						{
							RefreshTripItemView(viewToUpdate, item);
						});
					}
				});
				RemoveFromDirtyTrackGroups(trackGroupId);
			}
			else
			{
				AddToDirtyTrackGroups(trackGroupId);
			}
		}

		/// <summary>
		/// Requests the next page of ten, older than anything shown. Example: if the earliest day
		/// bucket holds trips with StartedOnSutc 5000 and 7000, 5000 is passed.
		/// </summary>
		private void LoadMoreItems(bool alsoFromServer = false)
		{
			this.Activity.RunOnUiThread(() =>
			{
				StartProgressIndication();
			});
			int oldestSutc = 0;
			if (groupedItems != null && groupedItems.Count > 0)
			{
				var firstKey = groupedItems.Keys.OrderBy(t => t).FirstOrDefault();
				if (firstKey != DateTime.MinValue)
				{
					oldestSutc = groupedItems[firstKey].Values.OrderBy(t => t.StartedOnSutc).Select(t => t.StartedOnSutc).FirstOrDefault();
				}
			}
			// With nothing loaded, int.MaxValue is passed, which is above any loaded timestamp.
			if (oldestSutc == 0)
			{
				oldestSutc = int.MaxValue;
			}
			BriverenRepositoryService.GetTrackGroupsAsync(oldestSutc, 10, alsoFromServer);
		}

		/// <summary>
		/// Each track group is wrapped with the current units; AddOrUpdateItem replaces rows it
		/// already shows, so a trip that arrives in both the local and the server pages stays a
		/// single row.
		/// </summary>
		private void BriverenRepositoryService_OnTripBookRequestResponse(List<TrackGroup> items, bool fromServer)
		{
			for (int i = 0; i < items.Count; i++)
			{
				AddOrUpdateItem(new TripPreviewModel(items[i], currentMeasurementSystem));
			}
		}

		private void BriverenRepositoryService_OnTripBookRequestComplete()
		{
			awaitingFromServer = false;
			// Read once into a local and null-checked, because the fragment may no longer be
			// attached when the request completes.
			Activity activity = this.Activity;
			if (activity != null)
			{
				activity.RunOnUiThread(() =>
				{
					activity.SetProgressBarIndeterminateVisibility(false);
					StopProgressIndication();
				});
			}
		}

		private void BriverenRepositoryService_OnTripBookRequestStart()
		{
			awaitingFromServer = true;
			this.Activity.RunOnUiThread(() =>
			{
				// The toast about loading from the server is shown only when a session with a
				// nonzero AccounClientId exists.
				if (AppEnvironmentService.Instance.CurrentSession != null && AppEnvironmentService.Instance.CurrentSession.AccounClientId != 0)
				{
					Toast.MakeText(this.Activity, Resource.String.ToastFromServerLoading, ToastLength.Short).Show();
				}
				this.Activity.SetProgressBarIndeterminateVisibility(true);
				StartProgressIndication();
			});
		}

		private void BriverenRepositoryService_OnTripBookRequestFailed()
		{
			// This can be called only when no loading from server:
			if (awaitingFromServer)
			{
				this.Activity.RunOnUiThread(() =>
				{
					// With no session and no rows, the empty-state text is shown as a toast.
					if (AppEnvironmentService.Instance.CurrentSession == null || AppEnvironmentService.Instance.CurrentSession.AccounClientId == 0)
					{
						if (items.Count == 0)
						{
							Toast.MakeText(this.Activity, Resource.String.TripBook_EmptyStateText, ToastLength.Long).Show();
						}
					}
					this.Activity.SetProgressBarIndeterminateVisibility(false);
					StopProgressIndication();
				});
			}
			awaitingFromServer = false;
		}

		/// <summary>
		/// Only TrackGroupsFromNowRequest affects this screen; its failure stops the progress
		/// indication.
		/// </summary>
		private void CommunicationRequestsManager_OnTrackingRequestFailed(CommunicationRequestBase request)
		{
			if (request is TrackGroupsFromNowRequest)
			{
				this.Activity.RunOnUiThread(() =>
				{
					this.Activity.SetProgressBarIndeterminateVisibility(false);
					StopProgressIndication();
				});
				awaitingFromServer = false;
			}
		}

		private void CommunicationRequestsManager_OnTrackingRequestSent(CommunicationRequestBase request)
		{
			if (request is TrackGroupsFromNowRequest)
			{
				this.Activity.RunOnUiThread(() =>
				{
					StartProgressIndication();
				});
			}
		}

		/// <summary>
		/// When that request is answered, a local page load is run again without asking the server.
		/// </summary>
		private void CommunicationRequestsManager_OnTrackingRequestResponded(CommunicationRequestBase request)
		{
			if (request is TrackGroupsFromNowRequest)
			{
				LoadMoreItems();
			}
		}

		/// <summary>
		/// Inserts a row so the list stays newest first, grouped under one header per day. If a row
		/// already exists, its stored model is replaced and the row redrawn. All of this runs on the UI thread under itemsLock.
		/// </summary>
		private void AddOrUpdateItem(TripPreviewModel item)
		{
			// A null model is ignored.
			if (item == null)
			{
				return;
			}
			this.Activity.RunOnUiThread(() =>
			{
				lock (itemsLock)
				{
					// Existing row: it is redrawn from the new model, then the model replaces the
					// stored one in items and in its day bucket. The early return skips the
					// separator refresh.
					if (itemViews.ContainsKey(item.TrackGroupId))
					{
						View existingView = GetTripView(item.TrackGroupId);
						if (existingView != null)
						{
							RefreshTripItemView(existingView, item);
						}
						items[item.TrackGroupId] = item;
						Dictionary<Guid, TripPreviewModel> dayGroup;
						// The day-bucket entry is replaced only if the model still falls on the
						// same day.
						if (groupedItems.TryGetValue(item.StartedOn.Date, out dayGroup) && dayGroup.ContainsKey(item.TrackGroupId))
						{
							dayGroup[item.TrackGroupId] = item;
						}
						RemoveFromDirtyTrackGroups(item.TrackGroupId);
						return;
					}
					int indexToInsertAt = 0;
					var itemDate = item.StartedOn.Date;
					LayoutInflater inflater;
					try
					{
						// If the system service cannot be obtained, nothing is inserted.
						inflater = (LayoutInflater)this.Activity.GetSystemService(Context.LayoutInflaterService);
					}
					catch
					{
						return;
					}
					// Find dialog view to refer to:
					LinearLayout view = View != null ? View.FindViewById<LinearLayout>(Resource.Id.tripsLayout) : null;
					// Without the created view hierarchy, no row can be inserted.
					if (view == null)
					{
						return;
					}

					// If date group is not available:
					if (!dateHeaderViews.ContainsKey(itemDate))
					{
						// Find closest later element:
						var earlierItem = this.items.Values
							.Where(i => i.StartedOnSutc >= item.StartedOnSutc)
							.OrderBy(i => i.StartedOnSutc)
							.FirstOrDefault();
						// A new day header goes right after the row of the closest newer trip;
						// with no newer trip, it goes before the header of the closest older
						// trip's day; with neither, at index 0.
						if (earlierItem != null)
						{
							indexToInsertAt = view.IndexOfChild(itemViews[earlierItem.TrackGroupId]) + 1;
						}
						else
						{
							// Find closest preceding element:
							var laterItem = items.Values
								.Where(i => i.StartedOnSutc <= item.StartedOnSutc)
								.OrderByDescending(i => i.StartedOnSutc)
								.FirstOrDefault();
							if (laterItem != null)
							{
								indexToInsertAt = view.IndexOfChild(dateHeaderViews[laterItem.StartedOn.Date]);
							}
						}

						// And now add header
						try
						{
							// Duplicate keys are ignored here and in the other Add calls below
							// wrapped in empty catch blocks.
							groupedItems.Add(itemDate, new Dictionary<Guid, TripPreviewModel>());
						}
						catch { }
						var newDateHeaderView = inflater.Inflate(Resource.Layout.row_dateheader, view, false);
						newDateHeaderView.FindViewById<TextView>(Resource.Id.dateTitleView).Text = itemDate.ToAndroidShortDateString(this.Activity);
						view.AddView(newDateHeaderView, indexToInsertAt);
						try
						{
							dateHeaderViews.Add(itemDate, newDateHeaderView);
						}
						catch { }
						// The row itself goes directly under the new header.
						indexToInsertAt++;
					}
					else
					{
						// Within an existing day, the row goes after the closest newer row.
						// Example: rows at 3000 and 1000 with a new one at 2000 give the index
						// after the row at 3000.
						var prevItem = groupedItems[itemDate].Values
							.Where(i => i.StartedOnSutc >= item.StartedOnSutc)
							.OrderBy(i => i.StartedOnSutc)
							.FirstOrDefault();
						if (prevItem != null)
						{
							indexToInsertAt = view.IndexOfChild(itemViews[prevItem.TrackGroupId]) + 1;
						}
						else
						{
							// With no newer row that day, the row goes before the closest older
							// one. This needs the bucket to be non-empty, which holds because an
							// empty bucket is removed together with its header.
							var nextItem = groupedItems[itemDate].Values
								.Where(i => i.StartedOnSutc <= item.StartedOnSutc)
								.OrderByDescending(i => i.StartedOnSutc)
								.FirstOrDefault();
							indexToInsertAt = view.IndexOfChild(itemViews[nextItem.TrackGroupId]);
						}
					}

					// Add item view:
					var itemView = inflater.Inflate(Resource.Layout.row_triphistory, view, false);
					// The id is stored as bytes in Tag so the click handler can rebuild the Guid.
					itemView.Tag = item.TrackGroupId.ToByteArray();
					itemView.Click += itemView_Click;
					RefreshTripItemView(itemView, item);
					view.AddView(itemView, indexToInsertAt);
					try
					{
						itemViews.Add(item.TrackGroupId, itemView);
					}
					catch { }
					try
					{
						groupedItems[itemDate].Add(item.TrackGroupId, item);
					}
					catch { }
					items.Add(item.TrackGroupId, item);
					RemoveFromDirtyTrackGroups(item.TrackGroupId);
					IsEmpty = false;
					// Adding a row can change which row in the day is the bottom one, so the
					// separators are recomputed.
					RefreshItemsSeparatorsInGroup(itemDate);
				}
			});
		}

		/// <summary>
		/// Static, so strings are read through Application.Context rather than the fragment.
		/// </summary>
		private static void RefreshTripItemView(View itemView, TripPreviewModel item)
		{
			// Check if data is ready:
			if (itemView == null)
			{
				return;
			}
			// If the name view cannot be set, the method returns without touching the other views.
			try
			{
				itemView.FindViewById<TextView>(Resource.Id.tripNameTextView).Text = item.NameAndPurpose;
			}
			catch
			{
				return;
			}
			if (item.IsShared)
			{
				itemView.FindViewById<ImageView>(Resource.Id.sharedIconView).Visibility = ViewStates.Visible;
			}
			else
			{
				itemView.FindViewById<ImageView>(Resource.Id.sharedIconView).Visibility = ViewStates.Gone;
			}
			if (item.IsInProgress)
			{
				itemView.FindViewById<ImageView>(Resource.Id.isOnGoingImageView).Visibility = ViewStates.Visible;
			}
			else
			{
				itemView.FindViewById<ImageView>(Resource.Id.isOnGoingImageView).Visibility = ViewStates.Gone;
			}
			itemView.FindViewById<TextView>(Resource.Id.purposeAndTimeTextView).Text = item.StartedOnTimeString;
			itemView.FindViewById<TextView>(Resource.Id.distanceTextView).Text = String.Format(Application.Context.GetString(Resource.String.Statistics_Distance), item.DistanceString, item.DistanceUnitString);
			itemView.FindViewById<TextView>(Resource.Id.durationTextView).Text = String.Format(Application.Context.GetString(Resource.String.Statistics_Duration), item.DurationString);
		}

		/// <summary>
		/// Rebuilds the Guid from the row's Tag bytes and raises the static tap event.
		/// </summary>
		void itemView_Click(object sender, EventArgs e)
		{
			FireOnTrackGroupTap(new Guid((byte[])(sender as View).Tag));
		}

		/// <summary>
		/// Hides the separator only on the row with the smallest StartedOnSutc, which is the bottom
		/// row of the day. Example: rows at 3000, 2000 and 1000 hide only the separator at 1000.
		/// </summary>
		private void RefreshItemsSeparatorsInGroup(DateTime date)
		{
			// Find last item:
			var item = groupedItems[date].Values.OrderBy(i => i.StartedOnSutc).FirstOrDefault();
			if (item == null)
			{
				return;
			}
			foreach (var currentItem in groupedItems[date].Values)
			{
				View itemView = itemViews[currentItem.TrackGroupId].FindViewById<View>(Resource.Id.separator1);
				if (currentItem == item)
				{
					itemView.Visibility = ViewStates.Gone;
				}
				else
				{
					itemView.Visibility = ViewStates.Visible;
				}
			}
		}

		/// <summary>
		/// Recreates the set if it is null, so callers never need to check.
		/// </summary>
		private void AddToDirtyTrackGroups(Guid trackGroupId)
		{
			if (dirtyTrackGroups == null)
			{
				dirtyTrackGroups = new HashSet<Guid>();
			}
			if (!dirtyTrackGroups.Contains(trackGroupId))
			{
				dirtyTrackGroups.Add(trackGroupId);
			}
		}

		private void RemoveFromDirtyTrackGroups(Guid trackGroupId)
		{
			if (dirtyTrackGroups == null)
			{
				dirtyTrackGroups = new HashSet<Guid>();
			}
			if (dirtyTrackGroups.Contains(trackGroupId))
			{
				dirtyTrackGroups.Remove(trackGroupId);
			}
		}

		/// <summary>
		/// Copies the delegate to a local before the null check so it cannot become null between
		/// the check and the call.
		/// </summary>
		private static void FireOnTrackGroupTap(Guid trackGroupId)
		{
			OnTrackGroupTapHandler handler = OnTrackGroupTap;
			if (handler != null)
			{
				handler(trackGroupId);
			}
		}

		private void HookExternalEvents()
		{
			lock (eventHookLock)
			{
				// Hooking the same instance again would add every handler a second time, since +=
				// does not drop duplicates.
				if (HookedInstance == this)
				{
					return;
				}
				// The previous instance is unhooked so that only one fragment instance reacts to
				// the static events.
				if (HookedInstance != null) // Unhook from other instance
				{
					HookedInstance.UnhookExternalEvents();
				}
				BriverenRepositoryService.OnTripBookRequestResponse += BriverenRepositoryService_OnTripBookRequestResponse;
				BriverenRepositoryService.OnTripBookRequestComplete += BriverenRepositoryService_OnTripBookRequestComplete;
				BriverenRepositoryService.OnTripBookRequestStart += BriverenRepositoryService_OnTripBookRequestStart;
				BriverenRepositoryService.OnTripBookRequestResponseFailedFromServer += BriverenRepositoryService_OnTripBookRequestFailed;
				CommunicationRequestsManager.OnTrackingRequestResponded += CommunicationRequestsManager_OnTrackingRequestResponded;
				CommunicationRequestsManager.OnTrackingRequestSent += CommunicationRequestsManager_OnTrackingRequestSent;
				CommunicationRequestsManager.OnTrackingRequestFailed += CommunicationRequestsManager_OnTrackingRequestFailed;
				BriverenRepositoryService.OnTrackGroupRenamed += UpdateName;
				BriverenRepositoryService.OnTrackGroupPermissionChanged += UpdateTrackGroupPermission;
				BriverenRepositoryService.OnTrackGroupSharingChange += BriverenRepositoryService_OnTrackGroupSharingChange;
				BriverenRepositoryService.OnTrackGroupOdometerStartAdjustment += TrackGroupOdometerAdjustment;
				BriverenRepositoryService.OnTrackGroupOdometerEndAdjustment += TrackGroupOdometerAdjustment;
				BriverenRepositoryService.OnTrackGroupDistanceAdjustment += BriverenRepositoryService_OnTrackGroupDistanceAdjustment;
				BriverenRepositoryService.OnTrackClosed += HandleOnTrackClosed;
				BriverenRepositoryService.OnTrackGroupAdded += HandleOnTrackGroupAdded;
				BriverenRepositoryService.OnTrackGroupMovedToTrash += HandleOnTrackGroupMovedToTrash;
				BriverenRepositoryService.OnTrackGroupAttributesUpdated += BriverenRepositoryService_OnTrackGroupAttributesUpdated;
				Tracker.OnHeartBeat += Tracker_OnHeartBeat;
				HookedInstance = this;
			}
		}

		/// <summary>
		/// Removes the same handlers that HookExternalEvents added, under the same lock.
		/// </summary>
		private void UnhookExternalEvents()
		{
			lock (eventHookLock)
			{
				BriverenRepositoryService.OnTripBookRequestResponse -= BriverenRepositoryService_OnTripBookRequestResponse;
				BriverenRepositoryService.OnTripBookRequestComplete -= BriverenRepositoryService_OnTripBookRequestComplete;
				BriverenRepositoryService.OnTripBookRequestStart -= BriverenRepositoryService_OnTripBookRequestStart;
				BriverenRepositoryService.OnTripBookRequestResponseFailedFromServer -= BriverenRepositoryService_OnTripBookRequestFailed;
				CommunicationRequestsManager.OnTrackingRequestResponded -= CommunicationRequestsManager_OnTrackingRequestResponded;
				CommunicationRequestsManager.OnTrackingRequestSent -= CommunicationRequestsManager_OnTrackingRequestSent;
				CommunicationRequestsManager.OnTrackingRequestFailed -= CommunicationRequestsManager_OnTrackingRequestFailed;
				BriverenRepositoryService.OnTrackGroupRenamed -= UpdateName;
				BriverenRepositoryService.OnTrackGroupPermissionChanged -= UpdateTrackGroupPermission;
				BriverenRepositoryService.OnTrackGroupSharingChange -= BriverenRepositoryService_OnTrackGroupSharingChange;
				BriverenRepositoryService.OnTrackGroupOdometerStartAdjustment -= TrackGroupOdometerAdjustment;
				BriverenRepositoryService.OnTrackGroupOdometerEndAdjustment -= TrackGroupOdometerAdjustment;
				BriverenRepositoryService.OnTrackGroupDistanceAdjustment -= BriverenRepositoryService_OnTrackGroupDistanceAdjustment;
				BriverenRepositoryService.OnTrackClosed -= HandleOnTrackClosed;
				BriverenRepositoryService.OnTrackGroupAdded -= HandleOnTrackGroupAdded;
				BriverenRepositoryService.OnTrackGroupMovedToTrash -= HandleOnTrackGroupMovedToTrash;
				BriverenRepositoryService.OnTrackGroupAttributesUpdated -= BriverenRepositoryService_OnTrackGroupAttributesUpdated;
				Tracker.OnHeartBeat -= Tracker_OnHeartBeat;
			}
		}

		/// <summary>
		/// Marks loading as started and updates the button to match.
		/// </summary>
		private void StartProgressIndication()
		{
			isLoading = true;
			RefreshLoadMoreButton();
		}

		private void StopProgressIndication()
		{
			isLoading = false;
			RefreshLoadMoreButton();
		}

		/// <summary>
		/// Returns without changes once the fragment is detached.
		/// </summary>
		private void RefreshLoadMoreButton()
		{
			if (IsDetached)
			{
				return;
			}
			if (isLoading)
			{
				loadMoreButton.Enabled = false;
				loadMoreButton.Text = i18n.TripBook_Loading;
			}
			else
			{
				loadMoreButton.Enabled = true;
				loadMoreButton.Text = i18n.TripBook_TapToLoadMore;
			}
		}

		/// <summary>
		/// Signature for OnTrackGroupTap; receives the id of the tapped trip.
		/// </summary>
		public delegate void OnTrackGroupTapHandler(Guid trackGroupId);
	}
}
