/*
 * Declares the callback signatures that BriverenRepositoryService uses for its change
 * notifications, and an enum whose members take their values from SyncParametersIdentifiers. It
 * also holds three small helpers. AccountContextInformation answers attribute-visibility questions
 * from a set of ids. SignalRService keeps one hub connection per account and turns the server's
 * "ClientNotificationTest" and "ClientUpdateRequest" messages into the static RequestUpdate event.
 * AttributesInMemoryCache holds attributes and their values keyed by id. A SignalRService caller
 * constructs it, which registers the handlers, then awaits SignalrStartConnection, and later calls
 * SignalrStopConnection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


using Briveren;
using Briveren.Client.Data;
using Model = Briveren.Client.Data.Model;

using ProtoBuf;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Client.Data.Serializers;
using Microsoft.AspNet.SignalR.Client;

namespace Briveren.Client.Services.Services
{
	public partial class BriverenRepositoryService
	{
//=================================================================================================================================
// delegates
//=================================================================================================================================

		public delegate void OnBillingStatusChangedHandler(BillingStatus oldStatus, BillingStatus billingStatus);

		public delegate void OnExpenseAddedHandler ( Client.Data.Model.Expense expense );

		/// <summary>
		/// Carries the full new set of attribute value ids together with the updatedOnSutc stamp,
		/// so a handler can replace the stored set rather than merge into it.
		/// </summary>
		public delegate void OnExpenseAttributesUpdatedHandler ( Guid expenseId, int[] attributeValueIds, int updatedOnSutc );

		public delegate void OnExpenseUpdatedHandler ( Guid expenseId );

		public delegate void OnFuelUpConsumptionUpdatedHandler( Guid expenseId, int assetId );

		public delegate void OnManualOdometerCalibrationHandler( int assetId, long odometerValue );

		public delegate void OnOdometerUpdateFromServerHandler( int assetId, long odometerValue );
		
		public delegate void OnTrackClosedHandler ( Guid trackGroupId, int trackId );
		
		public delegate void OnTrackEndGeocodingUpdatedHandler( Guid trackGroupId, int trackId, string shortAddress, string longAddress );
		
		public delegate void OnNonGpsTrackGroupEndPositionSetHandler ( Guid trackGroupId );

		public delegate void OnNonGpsTrackGroupStartGeocodingSetHandler ( Guid trackGroupId );

		public delegate void OnNonGpsTrackGroupStartPositionSetHandler ( Guid trackGroupId );
		
		public delegate void OnSharingRequestCompleteHandler( Guid trackGroupId );
		
		/// <summary>
		/// Takes the same parameters as OnTrackGroupSharingChangeHandler; each share or unshare
		/// field is nullable and may be null on its own.
		/// </summary>
		public delegate void OnSharingRequestResponseHandler ( Guid trackGroupId, Guid? shareToken, Guid? lastShareByAccountId, int? lastShareOnSutc, Guid? lastUnshareByAccountId, int? lastUnshareOnSutc );

		public delegate void OnSharingRequestResponseFailedHandler( Guid trackGroupId );

		public delegate void OnSharingRequestStartHandler( Guid trackGroupId );
		
		public delegate void OnSubscriptionPlanChangedHandler( SubscriptionPlan subscriptionPlan );

		public delegate void OnTrackGroupAddedHandler ( Guid trackGroupId );
		
		public delegate void OnTrackGroupAttributesUpdatedHandler ( Guid trackGroupId, int[] attributeValueIds, int updatedOnSutc );
		
		public delegate void OnTrackGroupCustomAddressFromChangedHandler( Guid trackGroupId, string customAddress, int updatedOnSutc );

		public delegate void OnTrackGroupCustomAddressToChangedHandler( Guid trackGroupId, string customAddress, int updatedOnSutc );

		public delegate void OnTrackGroupDistanceAdjustmentHandler ( Guid trackGroupId, int? distance, int updatedOnSutc );

		public delegate void OnTrackGroupExpensesUpdatedHandler ( Guid trackGroupId );

		public delegate void OnTrackGroupMovedToTrashHandler( Guid trackGroupId, int updatedOnSutc );
		
		public delegate void OnTrackGroupOdometerEndAdjustmentHandler ( Guid trackGroupId, long odometer, int updatedOnSutc );

		public delegate void OnTrackGroupOdometerStartAdjustmentHandler ( Guid trackGroupId, long odometer, int updatedOnSutc );
		
		public delegate void OnTrackGroupPermissionChangedHandler ( Guid trackGroupId, Permission permission, int updatedOnSutc );

		public delegate void OnTrackGroupRenamedHandler ( Guid trackGroupId, string name, int updatedOnSutc );

		public delegate void OnTrackGroupSharingChangeHandler( Guid trackGroupId, Guid? shareToken, Guid? lastShareByAccountId, int? lastShareOnSutc, Guid? lastUnshareByAccountId, int? lastUnshareOnSutc );
		
		public delegate void OnTrackStartGeocodingUpdatedHandler( Guid trackGroupId, int trackId, string shortAddress, string longAddress );
		
		public delegate void OnTrialEndChangedHandler ( DateTime? trialEndsOnUtc );
		
		public delegate void OnTrialTimeLeftUpdatedHandler( string trialTimeLeft );

//=================================================================================================================================
// event delegates
//=================================================================================================================================

		public delegate void OnTripBookRequestCompleteHandler();

		public delegate void OnTripBookRequestResponseFailedFromServerHandler();

		/// <summary>
		/// The fromServer flag lets one handler serve two sources: lists marked true or false.
		/// </summary>
		public delegate void OnTripBookRequestResponseHandler(List<Briveren.Client.Data.Model.TrackGroup> items, bool fromServer);

		public delegate void OnTripBookRequestStartHandler();

		/// <summary>
		/// Sync parameters kept by the repository; the values are the wire keys of
		/// SyncParametersIdentifiers.
		/// </summary>
		public enum SyncVersionType
		{
			/// <summary>
			/// An enum member can only take an integral constant, so each SyncParametersIdentifiers
			/// value used here must be one; casting a member back to its underlying type gives the
			/// identifier's value.
			/// </summary>
			Places = Briveren.Data.Sync.SyncParametersIdentifiers.PlacesVersion,
			Attributes = Briveren.Data.Sync.SyncParametersIdentifiers.AttributesVersion,
			Accounts = Briveren.Data.Sync.SyncParametersIdentifiers.AccountsVersion,
			PurposeVisibilityMapping = Briveren.Data.Sync.SyncParametersIdentifiers.PurposeVisibilityMappingUpdatedOnSutc,
			DefaultVehicleServiceInterval = Briveren.Data.Sync.SyncParametersIdentifiers.CompanyDefaultVehicleServiceIntervalUpdatedOnSutc,
			VehicleServiceScheduleAndIntervalOverride = Briveren.Data.Sync.SyncParametersIdentifiers.VehicleServiceScheduleAndIntervalOverrideUpdatedOnSutc
		}
	}

	/// <summary>
	/// What the signed-in account may see of the company data this client holds.
	/// </summary>
	public class AccountContextInformation
	{
		/// <summary>
		/// Holds the reference passed to the constructor, not a copy, so later changes to that
		/// collection change what CanSeeAttribute returns.
		/// </summary>
		private readonly ICollection<int> attributeIds;

		public AccountContextInformation(ICollection<int> attributeIds)
		{
			this.attributeIds = attributeIds;
		}

		/// <summary>
		/// The server sends each account only the attributes it may see, so an attribute is
		/// visible when it was synchronised to this client.
		/// </summary>
		public bool CanSeeAttribute(int attributeId)
		{
			// Membership test only: an id missing from the collection gives false.
			return attributeIds.Contains(attributeId);
		}
	}

	public class SignalRService 
	{
		/// <summary>
		/// Static, so every SignalRService instance shares one flag. HubConnection_StateChanged and
		/// SignalrStopConnection are the only code here that writes it.
		/// </summary>
		public static bool IsConnected = false;
		/// <summary>
		/// Static event, raised with no arguments for both server messages; subscribers cannot tell
		/// which message arrived.
		/// </summary>
		public static event RequestUpdateHandler RequestUpdate;

		public delegate void RequestUpdateHandler();

		private Microsoft.AspNet.SignalR.Client.HubConnection hubConnection { get; set; }
		private Microsoft.AspNet.SignalR.Client.IHubProxy hubProxy { get; set; }
		private Guid accountId { get; set; }

		public SignalRService(Guid accountId)
		{
			try
			{
				this.accountId = accountId;

				// The hub name must match the hub class name on the server for CreateHubProxy to
				// reach it.
				string hubName = "ObrotorHub";
				string eventClientNotificationTest = "ClientNotificationTest";
				string signalrUri = Constants.SecureServerAddress;

				// Appends "/signalr" to the configured address, so an address ending in a slash
				// yields "//signalr".
				string signalrUrl = String.Format("{0}/signalr", signalrUri);
				hubConnection = new Microsoft.AspNet.SignalR.Client.HubConnection(signalrUrl);

				// The StateChanged handler is attached before Start, so the first transition to
				// Connected already sets IsConnected.
				hubConnection.StateChanged += HubConnection_StateChanged;

				// Create a proxy to the hub
				hubProxy = hubConnection.CreateHubProxy(hubName);

				// The ASP.NET SignalR client requires hub proxies and their On handlers to be
				// registered before the connection starts. That is why this happens in the
				// constructor and not in SignalrStartConnection.
				hubProxy.On<string>(eventClientNotificationTest, (content) => OnClientNotificationTest(content));
				// The message content is passed along, but both handlers ignore it.
				hubProxy.On<string>("ClientUpdateRequest", (content) => OnClientUpdateRequest(content));
			}
			catch (Exception ex)
			{
			}
		}

		public async Task SignalrStartConnection()
		{
			try
			{
				// Start the connection
				await hubConnection.Start();

				// Subscribe is invoked only once Start has produced a connection id.
				if ((hubConnection != null) && (hubConnection.ConnectionId != null))
				{
					// String.Format turns the Guid into its default hyphenated form, for example
					// "00000000-0000-0000-0000-000000000000" for an empty Guid.
					await hubProxy.Invoke("Subscribe", String.Format("{0}", accountId));
				}
			}
			catch (Exception ex)
			{
			}
		}
		
		public void SignalrStopConnection()
		{
			try
			{
				hubConnection.Stop();
				// Clears the shared flag directly rather than waiting for the Disconnected state
				// change.
				SignalRService.IsConnected = false;
			}
			catch (Exception ex)
			{
			}
		}

		public async void OnClientNotificationTest(string content)
		{
			// Invoke handler when the server has sent the knock
			if (RequestUpdate != null)
			{
				// Reading the static event into a null check and then calling it means handlers
				// run synchronously on the thread that delivered the hub message.
				RequestUpdate();
			}
		}

		public async void OnClientUpdateRequest(string content)
		{
			// Invoke handler when the server has sent the knock
			if (RequestUpdate != null)
			{
				RequestUpdate();
			}
		}

		private async void HubConnection_StateChanged(Microsoft.AspNet.SignalR.Client.StateChange change)
		{
			try
			{
				// Only Disconnected and Connected change the flag. Connecting and Reconnecting
				// leave it unchanged, so during a reconnect it keeps its last value, true.
				if (change.NewState == Microsoft.AspNet.SignalR.Client.ConnectionState.Disconnected) 
				{
					IsConnected = false;
				}
				else if (change.NewState == Microsoft.AspNet.SignalR.Client.ConnectionState.Connected) 
				{
					IsConnected = true;
				}
			}
			catch (Exception ex)
			{
			}
		}

        private void HubConnection_ConnectionSlow()
        {
        }

        private void HubConnection_Closed()
        {
        }

        private void HubConnection_Reconnecting()
        {
        }

        private void HubConnection_Reconnected()
        {
        }

        private void HubConnection_Error(Exception ex)
        {
        }

	}

	public class AttributesInMemoryCache
	{
		/// <summary>
		/// Public mutable fields, keyed by attribute id and attribute value id respectively. They
		/// start empty and are filled by whoever holds the cache.
		/// </summary>
		public Dictionary<int, Briveren.Client.Data.Model.Attribute> Attributes =
			new Dictionary<int, Client.Data.Model.Attribute>();

		public Dictionary<int, Briveren.Client.Data.Model.AttributeValue> AttributeValues =
			new Dictionary<int, Client.Data.Model.AttributeValue>();

		public AttributesInMemoryCache()
		{
		}
	}
}
