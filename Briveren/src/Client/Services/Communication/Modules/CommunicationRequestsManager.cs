/*
 * Queues tracking-related requests to the server, keeps the sent ones by RequestId until answered,
 * and raises sent, responded and failed events along the way. EnqueueTrackingRequest gives each
 * request a fresh Guid. For types marked OneAtATimeOnly it drops the new request if one of the
 * same runtime type is already queued or awaiting a reply. AwaitingResponse then registers a sent
 * request, and RequestResponded retires it. A refused connection, a premature disconnect or a
 * will-not-connect signal fails every queued and awaiting request and clears both collections.
 * Extension methods build track start, track end and tracking status messages from local track
 * data, putting fixed defaults in place of missing values.
 */
using System;
using System.Collections.Generic;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.Services;
using Briveren.ServerBase.Messages;
using Briveren.BriverenServer.Messages;
using Briveren.Client.Data.Serializers;

namespace Briveren.Client.Services.Communication.Modules
{
	#region Request Objects
	/// <summary>
	/// RequestId is overwritten when the request is enqueued. OneAtATimeOnly decides whether
	/// several requests of the same concrete type may be pending together.
	/// </summary>
	public abstract class CommunicationRequestBase
	{
		public Guid RequestId { get; set; }

		public abstract bool OneAtATimeOnly { get; }
	}

	// Track Group Request
	public class TrackGroupsRequest : CommunicationRequestBase
	{
		public int TimeToSutc { get; set; }
		public int Count { get; set; }

		public override bool OneAtATimeOnly
		{
			get { return true; }
		}
	}

	// Track Group Sharing Change Request
	public class TrackGroupSharingChangeRequest : CommunicationRequestBase
	{
		public Guid TrackGroupId { get; set; }
		public bool IsShareRequest { get; set; }

		/// <summary>
		/// False, so several sharing changes can be queued or awaiting at once.
		/// </summary>
		public override bool OneAtATimeOnly
		{
			get { return false; }
		}
	}

	// Track Groups From Now Request
	public class TrackGroupsFromNowRequest : CommunicationRequestBase
	{
		public override bool OneAtATimeOnly
		{
			get { return true; }
		}
	}

	// All My Expenses Request
	public class AllMyExpensesRequest : CommunicationRequestBase
	{
		public override bool OneAtATimeOnly
		{
			get { return true; }
		}
	}

	// Update Me With Consumption For Expense Request
	public class UpdateMeWithConsumptionForExpenseRequest : CommunicationRequestBase
	{
		public Guid ExpenseId { get; set; }

		public override bool OneAtATimeOnly
		{
			get { return false; }
		}
	}

	// Update My Vehicle Service Schedule
	public class UpdateMyVehicleServiceScheduleRequest : CommunicationRequestBase
	{
		public int AssetId { get; set; }
		public int VehicleServiceAttributeValueId { get; set; }

		public override bool OneAtATimeOnly
		{
			get { return false; }
		}
	}
	#endregion

	public static class CommunicationRequestsManager
	{
		#region Public_static_properties

		/// <summary>
		/// Starts null. Reset and InitLists put in a new instance, so a reference kept from before
		/// a reset points at the old queue.
		/// </summary>
		public static Queue<CommunicationRequestBase> TrackingRequests { get; private set; }

		#endregion

		#region Public_static_methods

		/// <summary>
		/// Discards all queued and awaiting requests without raising any event. The failure
		/// handlers raise Failed for each request before calling this.
		/// </summary>
		public static void Reset()
		{
			/// reset tasks for all
			TrackingRequests = new Queue<CommunicationRequestBase>();
			AwaitingResponses = new Dictionary<Guid, CommunicationRequestBase>();
		}

		#endregion

		#region Manager_methods
		/// <summary>
		/// Checks only the queue, not requests awaiting a reply; IsInSyncWithServer checks both.
		/// </summary>
		public static bool IsEmpty
		{
			get
			{
				if (TrackingRequests == null || TrackingRequests.Count == 0)
					return true;
				else
					return false;
			}
		}

		public static void EnqueueTrackingRequest(CommunicationRequestBase request)
		{
			lock (locker)
			{
				// Covers the case where Reset was never called and TrackingRequests is still null.
				InitLists();

				// Connection failure events are hooked on the first enqueue.
				CheckEventHooking();

				// The id is the key that AwaitingResponse and RequestResponded use later. It is
				// set even if the request is then dropped as a duplicate.
				request.RequestId = Guid.NewGuid();
				// Duplicates are found by exact runtime type, not by content. For example, a
				// TrackGroupsRequest with Count 50 is dropped silently while one with Count 10 is
				// queued or awaiting.
				if (request.OneAtATimeOnly)
				{
					foreach (var req in TrackingRequests)
					{
						if (req.GetType() == request.GetType())
							return;
					}
					foreach (var req in AwaitingResponses.Values)
					{
						if (req.GetType() == request.GetType())
							return;
					}
				}
				TrackingRequests.Enqueue(request);
			}
		}

		public static void AwaitingResponse(CommunicationRequestBase request)
		{
			lock (locker)
			{
				InitLists();
				// Sent fires before registration. Dictionary.Add throws ArgumentException if this
				// RequestId is already awaiting, and by then the event has fired.
				FireOnTrackingRequestSent(request);
				AwaitingResponses.Add(request.RequestId, request);
			}
		}

		public static void RequestResponded(Guid requestId)
		{
			lock (locker)
			{
				InitLists();

				// Unknown or already answered ids are ignored, so a repeated response raises no
				// second event.
				if (AwaitingResponses.ContainsKey(requestId))
				{
					// Handlers run while the lock is held.
					FireOnOnTrackingRequestResponded(AwaitingResponses[requestId]);
					AwaitingResponses.Remove(requestId);
				}
			}
		}
		#endregion

		private static void InitLists()
		{
			if (TrackingRequests == null)
				TrackingRequests = new Queue<CommunicationRequestBase>();

			if (AwaitingResponses == null)
				AwaitingResponses = new Dictionary<Guid, CommunicationRequestBase>();

		}

		/// <summary>
		/// True only when nothing is queued and nothing awaits a reply, e.g. one awaiting request
		/// alone makes this false.
		/// </summary>
		internal static bool IsInSyncWithServer()
		{
			lock (locker)
			{
				InitLists();

				if (AwaitingResponses.Count > 0 || TrackingRequests.Count > 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		#region EventHandling

		#region Event_handling
		public delegate void OnTrackingRequestSentHandler(CommunicationRequestBase request);
		public static event OnTrackingRequestSentHandler OnTrackingRequestSent;
		public delegate void OnTrackingRequestRespondedHandler(CommunicationRequestBase request);
		public static event OnTrackingRequestRespondedHandler OnTrackingRequestResponded;
		public delegate void OnTrackingRequestFailedHandler(CommunicationRequestBase request);
		public static event OnTrackingRequestFailedHandler OnTrackingRequestFailed;

		/// <summary>
		/// Shared by every method here that reads or changes the two collections.
		/// </summary>
		private static object locker = new object();
		#endregion

		/// <summary>
		/// Reset does not clear this and the handlers are never detached, so hooking happens at
		/// most once.
		/// </summary>
		private static bool isHooked = false;

		private static Dictionary<Guid, CommunicationRequestBase> AwaitingResponses = new Dictionary<Guid, CommunicationRequestBase>();

		// event handler 
		private static void CheckEventHooking()
		{
			if (!isHooked)
			{
				CommunicationManager.OnConnectionRefused += new CommunicationManager.OnConnectionRefusedHandler(CommunicationManager_OnConnectionRefused);
				CommunicationManager.OnConnectionPrematureDisconnected += new CommunicationManager.OnConnectionPrematureDisconnectedHandler(CommunicationManager_OnConnectionPrematureDisconnected);
				// Will-not-connect uses the refused handler, passing userTriggered as false.
				CommunicationManager.OnWillNotConnect += new CommunicationManager.OnWillNotConnectHandler(() => CommunicationManager_OnConnectionRefused(false));
				isHooked = true;
			}
		}

		/// <summary>
		/// Fails queued requests first, then awaiting ones, then clears both; userTriggered is not
		/// read.
		/// </summary>
		private static void CommunicationManager_OnConnectionPrematureDisconnected(bool userTriggered)
		{
			lock (locker)
			{
				foreach (var req in TrackingRequests)
				{
					FireOnTrackingRequestFailed(req);
				}
				foreach (var req in AwaitingResponses.Values)
				{
					FireOnTrackingRequestFailed(req);
				}
				Reset();
			}
		}

		/// <summary>
		/// Same steps as the premature-disconnect handler.
		/// </summary>
		private static void CommunicationManager_OnConnectionRefused(bool userTriggered)
		{
			lock (locker)
			{
				foreach (var req in TrackingRequests)
				{
					FireOnTrackingRequestFailed(req);
				}
				foreach (var req in AwaitingResponses.Values)
				{
					FireOnTrackingRequestFailed(req);
				}
				Reset();
			}
		}

		private static void FireOnTrackingRequestSent(CommunicationRequestBase request)
		{
			// Copying the delegate first means an unsubscribe between the null check and the call
			// cannot leave it null.
			var handler = OnTrackingRequestSent;
			if (handler != null)
			{
				handler(request);
			}
		}

		private static void FireOnOnTrackingRequestResponded(CommunicationRequestBase request)
		{
			var handler = OnTrackingRequestResponded;
			if (handler != null)
			{
				handler(request);
			}
		}

		private static void FireOnTrackingRequestFailed(CommunicationRequestBase request)
		{
			var handler = OnTrackingRequestFailed;
			if (handler != null)
			{
				handler(request);
			}
		}

		#endregion
	}

	public static class TrackingExtensions
	{
		/// <summary>
		/// PrevTrack becomes PreviousClientTrackId unchanged. A null AssetId is sent as 0, and a
		/// missing start coordinate as -999999999.
		/// </summary>
		public static MessageTrackStart ToMessageLocationTrackStart(this Track track, TrackGroupInfo tgInfo, int PrevTrack)
		{
			var ts = new MessageTrackStart();

			ts.AssetId = track.AssetId == null ? 0 : track.AssetId.Value;
			ts.AttributeValues = tgInfo.AttributeValueIds;
			// In an unchecked context a negative TrackId wraps, e.g. -1 becomes 4294967295.
			ts.ClientTrackId = (uint)track.TrackId;
			ts.TrackGroupId = track.TrackGroupId;
			ts.Name = tgInfo.Name;
			ts.Odometer = track.OdometerStart;
			ts.Permission = tgInfo.Permission;
			ts.LongAddress = track.LongAddressFrom;
			ts.ShortAddress = track.ShortAddressFrom;
			ts.SerializedReverseGeocoding = track.SerializedReverseGeocodingFrom;
			ts.PreviousClientTrackId = PrevTrack;
			ts.TrackTime = track.StartedOnSutc;
			ts.X = track.XFrom == null ? -999999999 : track.XFrom.Value;
			ts.Y = track.YFrom == null ? -999999999 : track.YFrom.Value;
			ts.TrackOrigin = track.TrackOrigin;
			ts.StartReason = tgInfo.StartReason;
			ts.StartReasonInfo = tgInfo.StartReasonInfo;

			return ts;
		}

		/// <summary>
		/// The three acceleration fields are always 0. Missing altitudes and speeds become 0, and
		/// missing end coordinates become -999999999.
		/// </summary>
		public static MessageTrackEnd ToMessageLocationTrackEnd(this Track track, TrackGroupInfo tgInfo)
		{
			var te = new MessageTrackEnd();

			te.AverageAccel = 0;
			te.AverageAlt = track.AverageAlt == null ? (short)0 : track.AverageAlt.Value;
			te.AverageSpeed = track.AverageSpeed == null ? (ushort)0 : track.AverageSpeed.Value;
			te.ClientTrackId = (uint)track.TrackId;
			te.DownAlt = (short)(track.DownAlt == null ? 0 : track.DownAlt.Value);
			// Duration and length are cast to uint, so they are expected to be non-negative.
			te.Duration = (uint)track.Duration;
			te.Length = (uint)track.TrackLength;
			te.MaxAccel = 0;
			te.MaxAlt = track.MaxAlt == null ? (short)0 : track.MaxAlt.Value;
			te.MaxSpeed = track.MaxSpeed == null ? (ushort)0 : track.MaxSpeed.Value;
			te.MinAccel = 0;
			te.MinAlt = track.MinAlt == null ? (short)0 : track.MinAlt.Value;
			te.MinSpeed = track.MinSpeed == null ? (ushort)0 : track.MinSpeed.Value;
			te.Odometer = track.OdometerEnd;
			te.LongAddress = track.LongAddressTo;
			te.ShortAddress = track.ShortAddressTo;
			te.SerializedReverseGeocoding = track.SerializedReverseGeocodingTo;
			te.TrackTime = track.FinishedOnSutc;
			te.UpAlt = (short)(track.UpAlt == null ? 0 : track.UpAlt.Value);
			te.X = track.XTo == null ? -999999999 : track.XTo.Value;
			te.Y = track.YTo == null ? -999999999 : track.YTo.Value;
			te.EndCutReason = track.EndCutReason;
			te.StopReason = tgInfo.StopReason;
			te.StopReasonInfo = tgInfo.StopReasonInfo;

			return te;
		}

		/// <summary>
		/// Picks the message class by whether the point has a position. Both branches copy the same
		/// battery, signal, connectivity, distance, duration and time fields, and only the
		/// positioned one adds accuracy, altitude, speed and coordinates.
		/// </summary>
		public static MessageRegularBase ToMessageLocationTrackingStatus(this Briveren.Data.Tracking.TrackPoint point, int trackId)
		{
			if (point.Position == null)
			{
				var ts = new MessageTrackingStatusWithoutPosition();

				ts.BatteryStatus = point.BatteryStatus;
				// The track id comes from the caller, not from the point.
				ts.ClientTrackId = trackId;
				ts.DistanceFromStart = (uint)point.DistanceFromStart;
				ts.DurationFromStart = (uint)point.DurationFromStart;
				ts.GSMSignal = point.GSMSignal;
				ts.InternetConnectivity = point.InternetConnectivity;
				ts.RecordedOnSutc = point.RecordedOnSutc;
				
				return ts;
			}
			else
			{
				var ts = new MessageTrackingStatusWithPosition();

				ts.BatteryStatus = point.BatteryStatus;
				ts.ClientTrackId = trackId;
				ts.DistanceFromStart = (uint)point.DistanceFromStart;
				ts.DurationFromStart = (uint)point.DurationFromStart;
				ts.GSMSignal = point.GSMSignal;
				ts.InternetConnectivity = point.InternetConnectivity;
				ts.RecordedOnSutc = point.RecordedOnSutc;
				ts.HorizontalAccuracy = point.Position.HorizontalAccuracy;
				ts.VerticalAccuracy = point.Position.VerticalAccuracy;
				// A missing altitude is sent as short.MaxValue, 32767.
				ts.Altitude = point.Position.Altitude == null ? short.MaxValue : point.Position.Altitude.Value;
				ts.Speed = point.Position.Speed;
				ts.X = point.Position.X;
				ts.Y = point.Position.Y;

				return ts;
			}
		}
	}	
}
