/*
 * Applies changes to track groups and expenses, and raises the matching static events. Local edits
 * to a track group follow one sequence under `locker`: load the info, change the field, advance
 * that field's timestamp, save the row, record a `TripBookChangeItem`, then fire the event.
 * Server-pushed expense changes go through a repository update and then move
 * `LastTripBookChangeVersion` forward. Their listeners are notified only when the update reported
 * changed rows or returned true. The private Fire helpers run subscribers on the caller's thread,
 * so handlers called from the public methods run while `locker` is still held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.Db;
using Briveren.Client.Services.Model;
using Briveren.Data.General;
using Briveren.Data.Sync;
using Briveren.Data.Tracking;
using Briveren.Cyradex;
using Attribute = Briveren.Client.Data.Model.Attribute;

namespace Briveren.Client.Services.Services
{
	public partial class BriverenRepositoryService
	{
		/// <summary>
		/// Marks a track group as in trash and records the change. Its expenses are then
		/// disconnected from it. An unknown id returns without any write or event.
		/// </summary>
		public static void MoveTrackGroupToTrash(Guid trackGroupId)
		{
			lock (locker)
			{
				var trackGroupInfo = BriverenAppRepository.GetTrackGroupInfo(trackGroupId);

				if (trackGroupInfo == null)
					return;

				trackGroupInfo.IsInTrash = true;

				// `updatedOnSutc` is the event timestamp. The stored field timestamp below can end
				// up one or more higher than it, so listeners may see a smaller value than the one
				// saved in the row and change record.
				var updatedOnSutc = Time.Now;

				// Keeps the stored timestamp strictly increasing even when the clock has not moved
				// past it. Stored 1000 and now 1000 gives 1001. Stored 1005 and now 1000 gives
				// 1006. Stored 900 and now 1000 gives 1000.
				if (trackGroupInfo.IsInTrashUpdatedOnSutc >= updatedOnSutc)
					trackGroupInfo.IsInTrashUpdatedOnSutc++;
				else
					trackGroupInfo.IsInTrashUpdatedOnSutc = updatedOnSutc;

				// The row is saved before the change item is inserted, so the record always
				// carries the timestamp that was just persisted.
				BriverenAppRepository.UpdateTrackGroupInfo(trackGroupInfo);

				// The change record uses the bumped field timestamp, not `updatedOnSutc`. This
				// lets successive changes to the same field be ordered even within one clock tick.
				BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem
					{
						ChangeType = TripBookChangeType.TrackGroupIsInTrash, 
						TrackGroupId = trackGroupId,
						UpdatedOnSutc = trackGroupInfo.IsInTrashUpdatedOnSutc
					});

				// Runs after the trash flag and change record are saved, and before listeners are
				// told. Any handler that reads the expenses sees them already disconnected.
				BriverenAppRepository.DisconnectTrackGroupExpenses(trackGroupId);

				FireOnTrackGroupMovedToTrash(trackGroupId, updatedOnSutc);
			}
		}

		/// <summary>
		/// Sets the permission and records it, following the same load, bump, save, record and fire
		/// sequence. It records a change even when the new permission equals the old one.
		/// </summary>
		public static void ChangeTrackGroupPermission(Guid trackGroupId, Permission permission)
		{
			lock (locker)
			{
				var trackGroupInfo = BriverenAppRepository.GetTrackGroupInfo(trackGroupId);

				if (trackGroupInfo == null)
					return;

				trackGroupInfo.Permission = permission;

				var updatedOnSutc = Time.Now;

				if (trackGroupInfo.PermissionUpdatedOnSutc >= updatedOnSutc)
					trackGroupInfo.PermissionUpdatedOnSutc++;
				else
					trackGroupInfo.PermissionUpdatedOnSutc = updatedOnSutc;

				BriverenAppRepository.UpdateTrackGroupInfo(trackGroupInfo);

				BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem
					{
						ChangeType = TripBookChangeType.TrackGroupPermission, 
						TrackGroupId = trackGroupId,
						UpdatedOnSutc = trackGroupInfo.PermissionUpdatedOnSutc
					});

				FireOnTrackGroupPermissionChanged(trackGroupId, permission, updatedOnSutc);
			}
		}

		/// <summary>
		/// Sets the custom start address. Clearing it is a no-op when it is already null or empty,
		/// so no change record or event is produced. Setting the same non-empty value again still
		/// records a change.
		/// </summary>
		public static void ChangeTrackGroupCustomAddressFrom(Guid trackGroupId, String customAddress)
		{
			lock (locker)
			{
				var trackGroupInfo = BriverenAppRepository.GetTrackGroupInfo(trackGroupId);

				if (trackGroupInfo == null)
					return;

				if (String.IsNullOrEmpty(trackGroupInfo.CustomAddressFrom) && String.IsNullOrEmpty(customAddress))
					return;

				trackGroupInfo.CustomAddressFrom = customAddress;

				var updatedOnSutc = Time.Now;

				// The timestamp here is nullable. When it is null the comparison is false, so it
				// is set to now rather than incremented. This guarantees the `.Value` read below
				// has a value.
				if (trackGroupInfo.CustomAddressFromUpdatedOnSutc >= updatedOnSutc)
					trackGroupInfo.CustomAddressFromUpdatedOnSutc++;
				else
					trackGroupInfo.CustomAddressFromUpdatedOnSutc = updatedOnSutc;

				BriverenAppRepository.UpdateTrackGroupInfo(trackGroupInfo);

				BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem
					{
						ChangeType = TripBookChangeType.TrackGroupCustomAddressFrom, 
						TrackGroupId = trackGroupId,
						UpdatedOnSutc = trackGroupInfo.CustomAddressFromUpdatedOnSutc.Value
					});

				FireOnTrackGroupCustomAddressFromChanged(trackGroupId, customAddress, updatedOnSutc);
			}
		}

		/// <summary>
		/// Same as the "from" variant but for the destination address, with the same empty-to-empty
		/// no-op rule.
		/// </summary>
		public static void ChangeTrackGroupCustomAddressTo(Guid trackGroupId, String customAddress)
		{
			lock (locker)
			{
				var trackGroupInfo = BriverenAppRepository.GetTrackGroupInfo(trackGroupId);

				if (trackGroupInfo == null)
					return;

				if (String.IsNullOrEmpty(trackGroupInfo.CustomAddressTo) && String.IsNullOrEmpty(customAddress))
					return;

				trackGroupInfo.CustomAddressTo = customAddress;

				var updatedOnSutc = Time.Now;

				// As above, a null stored timestamp compares false and is replaced by now, so
				// `.Value` below is always set.
				if (trackGroupInfo.CustomAddressToUpdatedOnSutc >= updatedOnSutc)
					trackGroupInfo.CustomAddressToUpdatedOnSutc++;
				else
					trackGroupInfo.CustomAddressToUpdatedOnSutc = updatedOnSutc;

				BriverenAppRepository.UpdateTrackGroupInfo(trackGroupInfo);

				BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem
					{
						ChangeType = TripBookChangeType.TrackGroupCustomAddressTo, 
						TrackGroupId = trackGroupId,
						UpdatedOnSutc = trackGroupInfo.CustomAddressToUpdatedOnSutc.Value
					});

				FireOnTrackGroupCustomAddressToChanged(trackGroupId, customAddress, updatedOnSutc);
			}
		}

		/// <summary>
		/// Replaces the whole set of attribute values on a track group rather than merging with the
		/// existing set. Passing an empty array leaves no mappings, but still records a change.
		/// </summary>
		public static void ChangeTrackGroupAttributes(Guid trackGroupId, int[] attributeValues)
		{
			lock (locker)
			{
				var trackGroupInfo = BriverenAppRepository.GetTrackGroupInfo(trackGroupId);

				if (trackGroupInfo == null)
					return;

				// Old mappings must be deleted before the new ones are added. Otherwise the
				// previous values would remain alongside the new set.
				BriverenAppRepository.DeleteAllTrackGroupAttributeValuesMappings(trackGroupId);

				var updatedOnSutc = Time.Now;

				if (trackGroupInfo.AttributesUpdatedOnSutc >= updatedOnSutc)
					trackGroupInfo.AttributesUpdatedOnSutc++;
				else
					trackGroupInfo.AttributesUpdatedOnSutc = updatedOnSutc;

				// The timestamp is bumped before this call and before the info row is saved.
				// Whatever this call stores from `trackGroupInfo` therefore sees the new
				// timestamp.
				BriverenAppRepository.AddTrackGroupAttributeValuesToDb(trackGroupInfo, attributeValues);

				BriverenAppRepository.UpdateTrackGroupInfo(trackGroupInfo);

				BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem
					{
						ChangeType = TripBookChangeType.TrackGroupAttributes,
						TrackGroupId = trackGroupId,
						UpdatedOnSutc = trackGroupInfo.AttributesUpdatedOnSutc
					});

				FireOnTrackGroupAttributesUpdated(trackGroupId, attributeValues, updatedOnSutc);
			}
		}

		/// <summary>
		/// Inserts a server-sent expense and advances the sync version regardless of the insert
		/// result. Listeners hear about it only when `InsertExpenseFromServer` returns true.
		/// </summary>
		public static void TripBookSyncNewExpenseAdded(int version, Expense expense)
		{
			lock (locker)
			{
				var status = InsertExpenseFromServer(expense);

				BriverenAppRepository.UpdateSyncParameter(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.LastReceivedFromPeer, version);

				if (status)
				{
					FireOnExpenseAdded(expense);
				}
			}
		}

		/// <summary>
		/// Applies a server attribute set only when the local expense exists and its attribute
		/// timestamp is 0 or strictly older. An equal timestamp is skipped. For example, local 500
		/// and incoming 500 is ignored, while local 0 and incoming 500 is applied.
		/// </summary>
		internal static void TripBookSyncExpenseAttributesUpdatedFromServer(int version, Guid expenseId, int[] attributeValueIds, int updatedOnSutc)
		{	
			lock (locker)
			{
				var expense = BriverenAppRepository.GetExpense(expenseId);

				List<int> attrValueIds = null;

				if (expense != null &&
					(expense.AttributesUpdatedOnSutc == 0 || expense.AttributesUpdatedOnSutc < updatedOnSutc))
				{
					// Keeps only incoming ids that exist in `attributesInMemoryCache`, so unknown
					// ids are silently dropped. `attrValueIds` stays null when the update is
					// skipped, and that null is what later suppresses the event.
					attrValueIds = attributesInMemoryCache.AttributeValues.Values.Where(av => attributeValueIds.Contains(av.AttributeValueId)).Select(av => av.AttributeValueId).ToList();

					// remove existing attributes	
					BriverenAppRepository.DeleteAllExpenseAttributeValuesMappings(expense.ExpenseId);

					//set new values
					BriverenAppRepository.AddExpenseAttributeValuesToDb(expense, attrValueIds.ToArray());

					expense.AttributesUpdatedOnSutc = updatedOnSutc;

					BriverenAppRepository.UpdateExpense(expense);
				}
			
				// The version advances whether or not the update was applied. Listeners are
				// notified only when the update was applied.
				BriverenAppRepository.UpdateSyncParameter(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.LastReceivedFromPeer, version);

				if (attrValueIds != null)
					FireOnExpenseAttributesUpdated(expenseId, attrValueIds.ToArray(), updatedOnSutc);
			}
		}

		/// <summary>
		/// Like the other per-field handlers below, this delegates the conditional write to the
		/// repository and uses the returned row count to decide whether to notify.
		/// </summary>
		public static void TripBookSyncExpenseIsInTrashUpdatedFromServer(int version, Guid expenseId, bool isInTrash, int updatedOnSutc)
		{
			lock (locker)
			{
				// The version is advanced after the repository call, even when it changed no row.
				// A stale or duplicate change is therefore not re-requested.
				var rowsAffected = BriverenAppRepository.ExpenseIsInTrashUpdatedFromServer(expenseId, isInTrash, updatedOnSutc);
				BriverenAppRepository.UpdateSyncParameter(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.LastReceivedFromPeer, version);

				// Zero rows means nothing was changed locally, for example a missing expense or a
				// write the repository declined, so no event is raised.
				if (rowsAffected > 0)
				{
					FireOnExpenseUpdatedHandler(OnExpenseMovedToTrash, expenseId);
				}
			}	
		}

		/// <summary>
		/// Follows the same pattern as the trash handler. Only the field and the event passed to
		/// `FireOnExpenseUpdatedHandler` differ.
		/// </summary>
		public static void TripBookSyncExpenseNoteUpdatedFromServer(int version, Guid expenseId, string note, int updatedOnSutc)
		{
			lock (locker)
			{
				var rowsAffected = BriverenAppRepository.ExpenseNoteUpdatedFromServer(expenseId, note, updatedOnSutc);
				BriverenAppRepository.UpdateSyncParameter(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.LastReceivedFromPeer, version);

				if (rowsAffected > 0)
				{
					FireOnExpenseUpdatedHandler(OnExpenseNoteUpdated, expenseId);
				}
			}	
		}

		public static void TripBookSyncExpenseSpentByUpdatedFromServer(int version, Guid expenseId, Guid spentByAccountId, int updatedOnSutc)
		{
			lock (locker)
			{
				var rowsAffected = BriverenAppRepository.ExpenseSpentByUpdatedFromServer(expenseId, spentByAccountId, updatedOnSutc);
				BriverenAppRepository.UpdateSyncParameter(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.LastReceivedFromPeer, version);

				if (rowsAffected > 0)
				{
					FireOnExpenseUpdatedHandler(OnExpenseSpentByUpdated, expenseId);
				}
			}	
		}
		
		/// <summary>
		/// `assetId` may be null and is passed to the repository unchanged.
		/// </summary>
		public static void TripBookSyncExpenseAssetUpdatedFromServer(int version, Guid expenseId, int? assetId, int updatedOnSutc)
		{
			lock (locker)
			{
				var rowsAffected = BriverenAppRepository.ExpenseAssetUpdatedFromServer(expenseId, assetId, updatedOnSutc);
				BriverenAppRepository.UpdateSyncParameter(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.LastReceivedFromPeer, version);

				if (rowsAffected > 0)
				{
					FireOnExpenseUpdatedHandler(OnExpenseAssetUpdated, expenseId);
				}
			}	
		}

		public static void TripBookSyncExpenseSpentOnUpdatedFromServer(int version, Guid expenseId, int spentOnSutc, int updatedOnSutc)
		{
			lock (locker)
			{
				var rowsAffected = BriverenAppRepository.ExpenseSpentOnSutcUpdatedFromServer(expenseId, spentOnSutc, updatedOnSutc);
				BriverenAppRepository.UpdateSyncParameter(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.LastReceivedFromPeer, version);

				if (rowsAffected > 0)
				{
					FireOnExpenseUpdatedHandler(OnExpenseSpentOnUpdated, expenseId);
					
				}
			}	
		}

		/// <summary>
		/// `odometer` may be null and is passed to the repository unchanged.
		/// </summary>
		public static void TripBookSyncExpenseOdometerUpdatedFromServer(int version, Guid expenseId, long? odometer, int updatedOnSutc)
		{
			lock (locker)
			{
				var rowsAffected = BriverenAppRepository.ExpenseOdometerUpdatedFromServer(expenseId, odometer, updatedOnSutc);
				BriverenAppRepository.UpdateSyncParameter(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.LastReceivedFromPeer, version);

				if (rowsAffected > 0)
				{
					FireOnExpenseUpdatedHandler(OnExpenseOdometerUpdated, expenseId);
				}
			}	
		}

		public static void TripBookSyncExpenseIsPartialFillUpUpdatedFromServer(int version, Guid expenseId, bool isPartialFillUp, int updatedOnSutc)
		{
			lock (locker)
			{
				var rowsAffected = BriverenAppRepository.ExpenseIsPartialFillUpUpdatedFromServer(expenseId, isPartialFillUp, updatedOnSutc);
				BriverenAppRepository.UpdateSyncParameter(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.LastReceivedFromPeer, version);

				if (rowsAffected > 0)
				{
					FireOnExpenseUpdatedHandler(OnExpenseIsPartialFillUpUpdated, expenseId);
				}
			}	
		}

		public static void TripBookSyncExpenseMissedPreviousFillUpUpdatedFromServer(int version, Guid expenseId, bool missedPreviousFillUp, int updatedOnSutc)
		{
			lock (locker)
			{
				var rowsAffected = BriverenAppRepository.ExpenseMissedPreviousFillUpUpdatedFromServer(expenseId, missedPreviousFillUp, updatedOnSutc);
				BriverenAppRepository.UpdateSyncParameter(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.LastReceivedFromPeer, version);

				if (rowsAffected > 0)
				{
					FireOnExpenseUpdatedHandler(OnExpenseMissedPreviousFillUpUpdated, expenseId);
				}
			}	
		}

		/// <summary>
		/// Applies three cost fields, each with its own timestamp and its own repository call, so
		/// each can be accepted or ignored independently.
		/// </summary>
		public static void TripBookSyncExpenseCostUpdatedFromServer(int version, Guid expenseId, long totalCostBm, int totalCostBmUpdatedOnSutc,
			double unitCount, int unitCountUpdatedOnSutc, double costPerUnitDm, int costPerUnitDmUpdatedOnSutc)
		{
			lock (locker)
			{
				var rowsAffected = BriverenAppRepository.ExpenseTotalCostUpdatedFromServer(expenseId, totalCostBm, totalCostBmUpdatedOnSutc);
				rowsAffected += BriverenAppRepository.ExpenseUnitCountUpdatedFromServer(expenseId, unitCount, unitCountUpdatedOnSutc);
				// The counts are summed. If any one of the three updates changes a row, a single
				// `OnExpenseCostsUpdated` event fires; it does not fire once per field.
				rowsAffected += BriverenAppRepository.ExpenseCostPerUnitUpdatedFromServer(expenseId, costPerUnitDm, costPerUnitDmUpdatedOnSutc);

				BriverenAppRepository.UpdateSyncParameter(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.LastReceivedFromPeer, version);

				if (rowsAffected > 0)
				{
					FireOnExpenseUpdatedHandler(OnExpenseCostsUpdated, expenseId);
				}
			}	
		}

		/// <summary>
		/// `version` is nullable, so this can also run for a consumption update that did not come
		/// with a trip-book version. In that case the sync parameter is left alone.
		/// </summary>
		public static void TripBookSyncPrecalculatedConsumptionUpdatedFromServer(int? version, Guid expenseId, double? litersSinceLastFullTank, int? distanceSinceLastFullTank,
			int? distanceSinceLastFillUp, long? totalCostSinceLastFullTankBm, int updatedOnSutc)
		{
			lock (locker)
			{
				var rowsAffected = BriverenAppRepository.ExpensePrecalculatedConsumptionUpdated(expenseId, litersSinceLastFullTank, distanceSinceLastFullTank,  distanceSinceLastFillUp, 
					totalCostSinceLastFullTankBm, updatedOnSutc);

				if (version.HasValue)
				{
					BriverenAppRepository.UpdateSyncParameter(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.LastReceivedFromPeer, version.Value);
				}
				
				if (rowsAffected > 0)
				{
					// The expense is re-read after the update to obtain its asset id for the
					// event. `expense.AssetId` must hold a value here, or reading `.Value` throws.
					var expense = BriverenAppRepository.GetExpense(expenseId);
					if (expense != null)
						FireOnFuelUpConsumptionUpdated(expenseId, expense.AssetId.Value);
				}
			}
		}
		
		/// <summary>
		/// The Fire helpers copy the event delegate into a local first. A subscriber removed on
		/// another thread between the null check and the call then cannot cause a null invocation.
		/// </summary>
		private static void FireOnNonGpsTrackGroupEndPositionSet(Guid trackGroupId)
		{
			var handler = OnNonGpsTrackGroupEndPositionSet;
			if (handler != null)
			{
				handler(trackGroupId);
			}
		}

		private static void FireOnNonGpsTrackGroupStartPositionSet(Guid trackGroupId)
		{
			var handler = OnNonGpsTrackGroupStartPositionSet;
			if (handler != null)
			{
				handler(trackGroupId);
			}
		}
		
		private static void FireOnNonGpsTrackGroupGeocodingSet(Guid trackGroupId)
		{
			var handler = OnNonGpsTrackGroupGeocodingSet;
			if (handler != null)
			{
				handler(trackGroupId);
			}
		}
		
		private static void FireOnTripBookRequestResponseFailedFromServer()
		{
			var handler = OnTripBookRequestResponseFailedFromServer;
			if (handler != null)
			{
				handler();
			}
		}

		/// <summary>
		/// `fromServer` is forwarded unchanged, so subscribers can tell server-loaded items from
		/// locally loaded ones.
		/// </summary>
		private static void FireOnTripBookRequestResponse(List<TrackGroup> items, bool fromServer)
		{
			var handler = OnTripBookRequestResponse;
			if (handler != null)
			{
				handler(items, fromServer);
			}
		}

		private static void FireOnTrackClosed(Guid trackGroupId, int trackId)
		{
			var handler = OnTrackClosed;
			if (handler != null)
			{
				handler(trackGroupId, trackId);
			}
		}

		private static void FireOnTrackGroupAdded(Guid trackGroupId)
		{
			var handler = OnTrackGroupAdded;
			if (handler != null)
			{
				handler(trackGroupId);
			}
		}

		private static void FireOnTrackStartGeocodingUpdated(Guid trackGroupId, int trackId, String shortAddress, String longAddress)
		{
			var handler = OnTrackStartGeocodingUpdated;
			if (handler != null)
			{
				handler(trackGroupId, trackId, shortAddress, longAddress);
			}
		}

		private static void FireOnTrackEndGeocodingUpdated(Guid trackGroupId, int trackId, String shortAddress, String longAddress)
		{
			var handler = OnTrackEndGeocodingUpdated;
			if (handler != null)
			{
				handler(trackGroupId, trackId, shortAddress, longAddress);
			}
		}

		private static void FireOnTrackGroupOdometerStartAdjustment(Guid trackGroupId, long odometer, int updatedOnSutc)
		{
			var handler = OnTrackGroupOdometerStartAdjustment;
			if (handler != null)
			{
				handler(trackGroupId, odometer, updatedOnSutc);
			}
		}

		private static void FireOnTrackGroupOdometerEndAdjustment(Guid trackGroupId, long odometer, int updatedOnSutc)
		{
			var handler = OnTrackGroupOdometerEndAdjustment;
			if (handler != null)
			{
				handler(trackGroupId, odometer, updatedOnSutc);
			}
		}

		private static void FireOnTrackGroupDistanceAdjustment(Guid trackGroupId, int? distance, int updatedOnSutc)
		{
			var handler = OnTrackGroupDistanceAdjustment;
			if (handler != null)
			{
				handler(trackGroupId, distance, updatedOnSutc);
			}
		}

		
		private static void FireOnTrackGroupCustomAddressFromChanged(Guid trackGroupId, string customAddress, int updatedOnSutc)
		{
			var handler = OnTrackGroupCustomAddressFromChanged;
			if (handler != null)
			{
				handler(trackGroupId, customAddress, updatedOnSutc);
			}
		}
		
		private static void FireOnTrackGroupCustomAddressToChanged(Guid trackGroupId, string customAddress, int updatedOnSutc)
		{
			var handler = OnTrackGroupCustomAddressToChanged;
			if (handler != null)
			{
				handler(trackGroupId, customAddress, updatedOnSutc);
			}
		}
		
		private static void FireOnTrackGroupPermissionChanged(Guid trackGroupId, Permission permission, int updatedOnSutc)
		{
			var handler = OnTrackGroupPermissionChanged;
			if (handler != null)
			{
				handler(trackGroupId, permission, updatedOnSutc);
			}
		}

		private static void FireOnExpenseAttributesUpdated(Guid expenseId, int[] attributeValueIds, int updatedOnSutc)
		{
			var handler = OnExpenseAttributesUpdated;
			if (handler != null)
			{
				handler(expenseId, attributeValueIds, updatedOnSutc);
			}
		}

		private static void FireOnTrackGroupAttributesUpdated(Guid trackGroupId, int[] attributeValueIds, int updatedOnSutc)
		{
			var handler = OnTrackGroupAttributesUpdated;
			if (handler != null)
			{
				handler(trackGroupId, attributeValueIds, updatedOnSutc);
			}
		}

		private static void FireOnTrackGroupMovedToTrash(Guid trackGroupId, int updatedOnSutc)
		{
			var handler = OnTrackGroupMovedToTrash;
			if (handler != null)
			{
				handler(trackGroupId, updatedOnSutc);
			}
		}

		/// <summary>
		/// Takes the delegate as an argument, so the event value is read by the caller at the point
		/// of the call. One helper serves every expense event with an `OnExpenseUpdatedHandler`
		/// signature.
		/// </summary>
		private static void FireOnExpenseUpdatedHandler(OnExpenseUpdatedHandler handler, Guid expenseId)
		{
			if (handler != null)
			{
				handler(expenseId);
			}
		}

		/// <summary>
		/// All sharing fields are nullable and are passed straight through to subscribers.
		/// </summary>
		private static void FireOnTrackGroupSharingChange(Guid trackGroupId, Guid? shareToken, Guid? lastShareByAccountId, 
			int? lastShareOnSutc, Guid? lastUnshareByAccountId, int? lastUnshareOnSutc)
		{
			var handler = OnTrackGroupSharingChange;
			if (handler != null)
			{
				handler(trackGroupId, shareToken, lastShareByAccountId, lastShareOnSutc, lastUnshareByAccountId, lastUnshareOnSutc);
			}
		}

		private static void FireOnTrackGroupRenamed(Guid trackGroupId, string name, int updatedOnSutc)
		{
			var handler = OnTrackGroupRenamed;
			if (handler != null)
			{
				handler(trackGroupId, name, updatedOnSutc);
			}
		}
	}
}
