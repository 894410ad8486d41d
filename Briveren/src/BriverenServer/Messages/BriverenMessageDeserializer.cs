/*
 * Turns one length-prefixed message from a SerializedStream into a concrete MessageBase subclass,
 * or null when it cannot. Deserialize reads a 16-bit size and checks that the stream holds that
 * many further bytes. It then reads a 16-bit MessageType and hands the stream to the constructor
 * of the class the switch pairs with that type, together with the body length left after the type
 * field. After construction it moves the stream to the end of the declared message, so the stream
 * lands on the first byte after it whatever the constructor consumed. Unrecognised types,
 * too-short data and any exception all end in null.
 */
using System.Linq;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
    /// <summary>
    /// This class is used internally by <see cref="MessagesSerializer.DeserializeMessage(byte[])"/>
    /// to deserialize a properly formatted <see cref="Briveren.ServerBase.Messages.MessageBase"/> object from a provided binary data.
    /// </summary>
    public class BriverenMessageDeserializer : IMessageDeserializer
    {
        /// <summary>
        /// This class is used internally by <see cref="MessagesSerializer.DeserializeMessage(byte[])"/>
        /// to deserialize a properly formatted <see cref="Briveren.ServerBase.Messages.MessageBase"/> object from a provided binary data.
        /// </summary>
        /// <param name="stream">The sequence of bytes which represents the serialized (properly formatted) <see cref="MessageBase"/>.</param>
        /// <returns>Returns a deserialized <see cref="MessageBase"/>, or null if the parameter does not contain a valid message.</returns>
        public MessageBase Deserialize(SerializedStream stream)
        {
            // Check if we can read the message size.
            var messageSize = stream.GetUInt16();
            // The 16-bit size read just above counts every byte after the size field: the 2-byte
            // type plus the body. startIndexMessageBody marks the first of those bytes and is the
            // base for both the bounds check and the final repositioning. Example: a size field at
            // offsets 0-1 holding 40 gives startIndexMessageBody 2 and an expected end at 42.
            var startIndexMessageBody = stream.GetCurrentPosition();
            // Rejects a message whose declared size runs past the data present. With
            // startIndexMessageBody 2 and size 40, a stream of length 41 returns null, while
            // length 42 or more continues. This check sits before the try, and the size field has
            // already been consumed when null is returned here.
            if (stream.GetCurrentPosition() + messageSize > stream.GetLength()) return null;
            // Stays null unless a switch case assigns it; the default case and the catch return
            // null directly instead of reaching the final return.
            MessageBase message = null;
            // Everything from reading the type through repositioning is guarded. Any exception
            // thrown by a read, by a message constructor or by SetPosition is swallowed and turned
            // into a null result, so callers see a malformed message only as null.
            try
            {
                // Read the message type from the stream.                
                        var messageType = (MessageType)stream.GetUInt16();

                        // This is necessary because we don't know the type of the message being recieved.
                        switch (messageType)
                        {

                            // Each case passes the stream positioned just after the 2-byte type,
                            // and messageSize - 2 as the body length, because messageSize also
                            // counted the type field. Example: size 40 gives a body length of 38.
                            // The subtraction is done in int, so a size of 0 or 1 yields -2 or -1
                            // rather than wrapping round as a ushort would.
                            case MessageType.None:
                                // MessageNone's stream constructor ignores the body length and
                                // defers to its base constructor; whatever it leaves unread is
                                // skipped by the repositioning after the switch.
                                message = new MessageNone(stream, messageSize - 2);
                                break;
                            // Login and Reconnect go through the same path as every other type.
                            // The deserializer holds no fields, so no state carries over between
                            // calls and each message is decoded independently of what came before
                            // it.
                            case MessageType.Login:
                                message = new MessageLogin(stream, messageSize - 2);
                                break;
                            case MessageType.Reconnect:
                                message = new MessageReconnect(stream, messageSize - 2);
                                break;
                            // The track constructors read their optional trailing fields only
                            // while bytes remain inside the body length given here. Passing
                            // messageSize - 2 unchanged is what lets a shorter body decode with
                            // those fields left at their defaults.
                            case MessageType.TrackStart:
                                message = new MessageTrackStart(stream, messageSize - 2);
                                break;
                            case MessageType.TrackEnd:
                                message = new MessageTrackEnd(stream, messageSize - 2);
                                break;
                            case MessageType.TrackingStatusWithPosition:
                                message = new MessageTrackingStatusWithPosition(stream, messageSize - 2);
                                break;
                            case MessageType.TrackingStatusWithoutPosition:
                                message = new MessageTrackingStatusWithoutPosition(stream, messageSize - 2);
                                break;
                            case MessageType.TrackUnknownToClient:
                                message = new MessageTrackUnknownToClient(stream, messageSize - 2);
                                break;
                            case MessageType.TrackStartGeocodingUpdate:
                                message = new MessageTrackStartGeocodingUpdate(stream, messageSize - 2);
                                break;
                            case MessageType.TrackEndGeocodingUpdate:
                                message = new MessageTrackEndGeocodingUpdate(stream, messageSize - 2);
                                break;
                            case MessageType.TrackGroupOdometerStartAdjustment:
                                message = new MessageTrackGroupOdometerStartAdjustment(stream, messageSize - 2);
                                break;
                            case MessageType.TrackGroupOdometerEndAdjustment:
                                message = new MessageTrackGroupOdometerEndAdjustment(stream, messageSize - 2);
                                break;
                            // Every case has the same shape: construct, assign to message, break.
                            // A case that returned early instead would skip the repositioning
                            // below, leaving the stream wherever the constructor stopped rather
                            // than at the end of the declared message.
                            case MessageType.AssetComplexSynchronisation:
                                message = new MessageAssetComplexSynchronisation(stream, messageSize - 2);
                                break;
                            case MessageType.AssetOdometerSynchronisation:
                                message = new MessageAssetOdometerSynchronisation(stream, messageSize - 2);
                                break;
                            case MessageType.AssetMetadataSynchronisation:
                                message = new MessageAssetMetadataSynchronisation(stream, messageSize - 2);
                                break;
                            case MessageType.AssetSynchronisationDone:
                                message = new MessageAssetSynchronisationDone(stream, messageSize - 2);
                                break;
                            case MessageType.ClientOdometerSynchronisation:
                                message = new MessageClientOdometerSynchronisation(stream, messageSize - 2);
                                break;
                            case MessageType.AccountSynchronisation:
                                message = new MessageAccountSynchronisation(stream, messageSize - 2);
                                break;
                            // The Done members have their own classes and get the same body length
                            // as the rest, even when nothing follows the type field. Example: a
                            // size of 2 gives a body length of 0.
                            case MessageType.AccountsSynchronisationDone:
                                message = new MessageAccountsSynchronisationDone(stream, messageSize - 2);
                                break;
                            case MessageType.AttributeSynchronisation:
                                message = new MessageAttributeSynchronisation(stream, messageSize - 2);
                                break;
                            case MessageType.AttributeValue:
                                message = new MessageAttributeValue(stream, messageSize - 2);
                                break;
                            case MessageType.AttributeRequest:
                                message = new MessageAttributeRequest(stream, messageSize - 2);
                                break;
                            case MessageType.AttributeUnknownToServer:
                                message = new MessageAttributeUnknownToServer(stream, messageSize - 2);
                                break;
                            case MessageType.AttributesSynchronisationDone:
                                message = new MessageAttributesSynchronisationDone(stream, messageSize - 2);
                                break;
                            case MessageType.PurposeVisibilityMappingSynchronisation:
                                message = new MessagePurposeVisibilityMappingSynchronisation(stream, messageSize - 2);
                                break;
                            case MessageType.CompanyDefaultVehicleServiceIntervalSynchronisation:
                                message = new MessageCompanyDefaultVehicleServiceIntervalSynchronisation(stream, messageSize - 2);
                                break;
                            case MessageType.VehicleServiceScheduleAndIntervalOverrideSynchronisation:
                                message = new MessageVehicleServiceScheduleAndIntervalOverrideSynchronisation(stream, messageSize - 2);
                                break;
                            case MessageType.PlaceSynchronisation:
                                message = new MessagePlaceSynchronisation(stream, messageSize - 2);
                                break;
                            case MessageType.PlacesSynchronisationDone:
                                message = new MessagePlacesSynchronisationDone(stream, messageSize - 2);
                                break;
                            // Within this method the switch is the only link between a MessageType
                            // value and the class that decodes it. Renaming or adding an enum
                            // member needs a matching case here; otherwise the value falls to the
                            // default and every such message decodes as null.
                            case MessageType.TripBookSyncEmptyChange:
                                message = new MessageTripBookSyncEmptyChange(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackGroupNameChange:
                                message = new MessageTripBookSyncTrackGroupNameChange(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackGroupMovedToTrash:
                                message = new MessageTripBookSyncTrackGroupMovedToTrash(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackGroupAttributesUpdated:
                                message = new MessageTripBookSyncTrackGroupAttributesUpdated(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackGroupPermissionChanged:
                                message = new MessageTripBookSyncTrackGroupPermissionChanged(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackGroupCustomAddressFromChanged:
                                message = new MessageTripBookSyncTrackGroupCustomAddressFromChanged(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackGroupCustomAddressToChanged:
                                message = new MessageTripBookSyncTrackGroupCustomAddressToChanged(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackGroupOdometerStartAdjustment:
                                message = new MessageTripBookSyncTrackGroupOdometerStartAdjustment(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackGroupOdometerEndAdjustment:
                                message = new MessageTripBookSyncTrackGroupOdometerEndAdjustment(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackStartGeocodingUpdate:
                                message = new MessageTripBookSyncTrackStartGeocodingUpdate(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackEndGeocodingUpdate:
                                message = new MessageTripBookSyncTrackEndGeocodingUpdate(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncNewTrackGroupAdded:
                                message = new MessageTripBookSyncNewTrackGroupAdded(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncNewTrackAdded:
                                message = new MessageTripBookSyncNewTrackAdded(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackClosed:
                                message = new MessageTripBookSyncTrackClosed(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackGroupClosed:
                                message = new MessageTripBookSyncTrackGroupClosed(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackingStatusSyncWithPosition:
                                message = new MessageTripBookSyncTrackingStatusSyncWithPosition(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackingStatusSyncWithoutPosition:
                                message = new MessageTripBookSyncTrackingStatusSyncWithoutPosition(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncNewTrackAddedShort:
                                message = new MessageTripBookSyncNewTrackAddedShort(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackStartGeocodingUpdateFromClient:
                                message = new MessageTripBookSyncTrackStartGeocodingUpdateFromClient(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackEndGeocodingUpdateFromClient:
                                message = new MessageTripBookSyncTrackEndGeocodingUpdateFromClient(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncTrackGroupSharingChange:
                                message = new MessageTripBookSyncTrackGroupSharingChange(stream, messageSize - 2);
                                break;
                            // The stream object itself is handed to each constructor, so its reads
                            // advance the same position that this method overwrites after the
                            // switch. Any bytes the constructor leaves unread, or reads beyond the
                            // declared end, are corrected by that repositioning.
                            case MessageType.TripBookSyncTrackGroupDistanceAdjustmentChange:
                                message = new MessageTripBookSyncTrackGroupDistanceAdjustmentChange(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncNewManualTrackGroup:
                                message = new MessageTripBookSyncNewManualTrackGroup(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncSetNonGpsTrackGroupStartPosition:
                                message = new MessageTripBookSyncSetNonGpsTrackGroupStartPosition(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncSetNonGpsTrackGroupStartGeocoding:
                                message = new MessageTripBookSyncSetNonGpsTrackGroupStartGeocoding(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncSetNonGpsTrackGroupEndPosition:
                                message = new MessageTripBookSyncSetNonGpsTrackGroupEndPosition(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncSetNonGpsTrackGroupEndGeocoding:
                                message = new MessageTripBookSyncSetNonGpsTrackGroupEndGeocoding(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncNewExpenseAdded:
                                message = new MessageTripBookSyncNewExpenseAdded(stream, messageSize - 2);
                                break;
                            // The case labels and class names must match exactly as they stand.
                            // Several expense members here lack the Sync part that their
                            // neighbours carry, so they have to be copied verbatim when related
                            // types are added.
                            case MessageType.TripBookExpenseAssetUpdated:
                                message = new MessageTripBookExpenseAssetUpdated(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookExpenseOdometerUpdated:
                                message = new MessageTripBookExpenseOdometerUpdated(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookExpenseIsPartialFillUpUpdated:
                                message = new MessageTripBookExpenseIsPartialFillUpUpdated(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookExpenseMissedPreviousFillUpUpdated:
                                message = new MessageTripBookExpenseMissedPreviousFillUpUpdated(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookExpenseCostUpdated:
                                message = new MessageTripBookExpenseCostUpdated(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookExpenseSpentOnUpdated:
                                message = new MessageTripBookExpenseSpentOnUpdated(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookExpenseNoteUpdated:
                                message = new MessageTripBookExpenseNoteUpdated(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookExpenseIsInTrashUpdated:
                                message = new MessageTripBookExpenseIsInTrashUpdated(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncExpenseAttributesUpdated:
                                message = new MessageTripBookSyncExpenseAttributesUpdated(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncExpenseSpentByUpdated:
                                message = new MessageTripBookSyncExpenseSpentByUpdated(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookSyncPrecalculatedConsumptionColumnsUpdated:
                                message = new MessageTripBookSyncPrecalculatedConsumptionColumnsUpdated(stream, messageSize - 2);
                                break;
                            case MessageType.CompanySettingsUpdated:
                                message = new MessageCompanySettingsUpdated(stream, messageSize - 2);
                                break;
                            // From here on the class name does not mirror the enum member.
                            // BriverenGeneric builds a MessageResponseBriverenGeneric, and plain
                            // names such as MyTrackGroupsFromNow build MessageRequest... classes,
                            // so the class cannot be derived from the member name alone.
                            case MessageType.BriverenGeneric:
                                message = new MessageResponseBriverenGeneric(stream, messageSize - 2);
                                break;
                            case MessageType.MyTrackGroupsFromNow:
                                message = new MessageRequestMyTrackGroupsFromNow(stream, messageSize - 2);
                                break;
                            // Request and Responded members come in pairs, each with its own
                            // class. A Responded value is decoded only by its own class, never by
                            // the request class listed just above it.
                            case MessageType.MyTrackGroupsFromNowResponded:
                                message = new MessageRequestMyTrackGroupsFromNowResponded(stream, messageSize - 2);
                                break;
                            case MessageType.MyTrackGroups:
                                message = new MessageRequestMyTrackGroups(stream, messageSize - 2);
                                break;
                            case MessageType.MyTrackGroupsResponded:
                                message = new MessageRequestMyTrackGroupsResponded(stream, messageSize - 2);
                                break;
                            case MessageType.TrackGroupSharingChange:
                                message = new MessageRequestTrackGroupSharingChange(stream, messageSize - 2);
                                break;
                            case MessageType.TrackGroupSharingChangeResponded:
                                message = new MessageRequestTrackGroupSharingChangeResponded(stream, messageSize - 2);
                                break;
                            case MessageType.AllMyExpenses:
                                message = new MessageRequestAllMyExpenses(stream, messageSize - 2);
                                break;
                            case MessageType.AllMyExpensesResponded:
                                message = new MessageRequestAllMyExpensesResponded(stream, messageSize - 2);
                                break;
                            case MessageType.UpdateMeWithConsumptionForExpense:
                                message = new MessageRequestUpdateMeWithConsumptionForExpense(stream, messageSize - 2);
                                break;
                            case MessageType.UpdateMeWithConsumptionForExpenseResponded:
                                message = new MessageRequestUpdateMeWithConsumptionForExpenseResponded(stream, messageSize - 2);
                                break;
                            case MessageType.UpdateMyVehicleServiceSchedule:
                                message = new MessageRequestUpdateMyVehicleServiceSchedule(stream, messageSize - 2);
                                break;
                            case MessageType.UpdateMyVehicleServiceScheduleResponded:
                                message = new MessageRequestUpdateMyVehicleServiceScheduleResponded(stream, messageSize - 2);
                                break;
                            // These members map to MessageRequestResponse... classes, one class
                            // per member, and are decoded with the same stream and body length as
                            // every other case.
                            case MessageType.TrackGroupInfoSync:
                                message = new MessageRequestResponseTrackGroupInfoSync(stream, messageSize - 2);
                                break;
                            case MessageType.TrackSync:
                                message = new MessageRequestResponseTrackSync(stream, messageSize - 2);
                                break;
                            case MessageType.TrackingStatusSyncWithPosition:
                                message = new MessageRequestResponseTrackingStatusSyncWithPosition(stream, messageSize - 2);
                                break;
                            case MessageType.TrackingStatusSyncWithoutPosition:
                                message = new MessageRequestResponseTrackingStatusSyncWithoutPosition(stream, messageSize - 2);
                                break;
                            case MessageType.TrackGroupSharingInfo:
                                message = new MessageRequestResponseTrackGroupSharingInfo(stream, messageSize - 2);
                                break;
                            case MessageType.ExpenseSync:
                                message = new MessageRequestResponseExpenseSync(stream, messageSize - 2);
                                break;
                            case MessageType.TripBookEmpty:
                                message = new MessageRequestResponseTripBookEmpty(stream, messageSize - 2);
                                break;
                            case MessageType.ExpenseConsumptionUpdate:
                                message = new MessageRequestResponseExpenseConsumptionUpdate(stream, messageSize - 2);
                                break;
                            case MessageType.VehicleServiceScheduleUpdate:
                                message = new MessageRequestResponseVehicleServiceScheduleUpdate(stream, messageSize - 2);
                                break;
                            // An unrecognised value returns null at once without repositioning, so
                            // the stream stays just after the type field. This includes any 16-bit
                            // number outside the enum, since the cast on the type read never
                            // fails.
                            default:
                                return null; // return null, in case the MessageType is not recognized
                        }                
                // Make sure the message was fully and correctly serialized.
                stream.SetPosition(startIndexMessageBody + messageSize);
            }
            catch
            {
                // Any failure inside the try lands here. The exception is discarded, and the
                // stream position is not reset, so it stays wherever the failing step left it.
                return null;
            }
            // Reached only after a matched case and a successful repositioning, so a non-null
            // result always comes with the stream at startIndexMessageBody + messageSize. Example:
            // start 2 and size 40 leave the stream at 42, whether the constructor read 30 bytes or
            // 45.
            return message;
        }
    }
}
