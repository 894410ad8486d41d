/*
 * Assembles attributes and their values from a stream of server messages and writes them to the
 * local repository only once a whole batch is complete. It also upserts purpose visibility
 * mappings and vehicle service interval data directly as they arrive. Attribute synchronisation
 * messages fill an in-memory cache keyed by attribute id, attribute value messages attach to a
 * cached attribute, and the done message checks that every attribute received its declared number
 * of values before saving them all and clearing the cache. That cache is the only state these
 * handlers share, so an attribute must arrive before its values, and both before the done message.
 * OnAuthorized drops any partial batch, and UpdateMySyncParameters reports four local versions or
 * timestamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briveren.BriverenServer.Messages;
using Briveren.Client.Data.General;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.Logging;
using Briveren.Client.Services.Services;
using Briveren.ServerBase.Main;

namespace Briveren.Client.Services.Communication.Modules
{    
  
    public class AttributesModule : FeatureModuleBase
    {
        /// <summary>
        /// Holds the attributes of the batch in progress, keyed by AttributeId. Null means no batch
        /// has started; it is reset to null after a successful save or a new authorization.
        /// </summary>
        private Dictionary<Int32, Briveren.Client.Data.Model.Attribute> attributesCache;

        public AttributesModule(Session session, ISyncParametersProvider syncParametersProvider)
            : base(session, syncParametersProvider)
        {

        }

        private Boolean IsConnected
        {
            get
            {
                // Reads the connection flag through the sync-parameters provider viewed as a
                // MessagingLayer.
                return (SyncParametersProvider as MessagingLayer).IsConnected;
            }
        }

        /// <summary>
        /// Other message types pass through unhandled. Order within the array matters, because a
        /// value is dropped unless its attribute was processed earlier.
        /// </summary>
        public override Boolean HandleMessagesReceived(Briveren.ServerBase.Messages.MessageBase[] messages)
        {
            foreach (var message in messages)
            {
                switch ((MessageType)message.SerializedType)
                {
                    case MessageType.AttributeSynchronisation:
                        ProcessMessageAttributeSynchronisation((MessageAttributeSynchronisation)message);
                        break;
                    case MessageType.AttributeValue:
                        ProcessMessageAttributeValue((MessageAttributeValue)message);
                        break;
                    case MessageType.AttributesSynchronisationDone:
                        ProcessMessageAttributesSynchronisationDone((MessageAttributesSynchronisationDone)message);
                        break;
                    case MessageType.PurposeVisibilityMappingSynchronisation:
                        ProcessMessagePurposeVisibilityMappingSynchronisation((MessagePurposeVisibilityMappingSynchronisation)message);
                        break;
                    case MessageType.CompanyDefaultVehicleServiceIntervalSynchronisation:
                        ProcessMessageCompanyDefaultVehicleServiceIntervalSynchronisation((MessageCompanyDefaultVehicleServiceIntervalSynchronisation)message);
                        break;
                    case MessageType.VehicleServiceScheduleAndIntervalOverrideSynchronisation:
                        ProcessMessageVehicleServiceScheduleAndIntervalOverride((MessageVehicleServiceScheduleAndIntervalOverrideSynchronisation)message);
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Every field of the message goes straight to the repository's add-or-update call; the
        /// module keeps no copy of it.
        /// </summary>
        private void ProcessMessageVehicleServiceScheduleAndIntervalOverride(MessageVehicleServiceScheduleAndIntervalOverrideSynchronisation m)
        {
            BriverenRepositoryService.AddOrUpdateVehicleServiceScheduleAndIntervalOverride(
                m.VehicleServiceAttributeValueId,
                m.AssetId,
                m.TimeIntervalInMonths,
                m.DistanceIntervalInMeters,
                m.LastServiceExpenseId,
                m.LastServiceOnSutc,
                m.LastServiceOnOdometer,
                m.NextServiceOnSutc,
                m.NextServiceOnOdometer,
                m.UpdatedOnSutc);
        }

        private void ProcessMessageCompanyDefaultVehicleServiceIntervalSynchronisation(MessageCompanyDefaultVehicleServiceIntervalSynchronisation m)
        {
            BriverenRepositoryService.AddOrUpdateCompanyDefaultVehicleServiceInterval(
                m.VehicleServiceAttributeValueId,
                m.TimeIntervalInMonths,
                m.DistanceIntervalInMeters,
                m.UpdatedOnSutc);
        }

        private void ProcessMessagePurposeVisibilityMappingSynchronisation(MessagePurposeVisibilityMappingSynchronisation m)
        {
            BriverenRepositoryService.AddOrUpdatePurposeVisibilityMapping(
                m.AttributeValueId,
                m.Permission,
                m.UpdatedOnSutc);
        }

        /// <summary>
        /// Discards any half-received attribute batch, so values or a done message arriving after
        /// re-authorization cannot pair with attributes cached before it.
        /// </summary>
        public override void OnAuthorized()
        {
            attributesCache = null;
        }

        private void ProcessMessageAttributesSynchronisationDone(MessageAttributesSynchronisationDone m)
        {
            // A missing or empty cache is logged as critical, but only a missing one stops here.
            // An empty dictionary passes through, saves nothing and is set back to null.
            if (attributesCache == null ||
                attributesCache.Count == 0)
            {
                Log.Critical("Got MessageAttributesSynchronisationDone but no attributes before ?");
            }

            if (attributesCache == null)
                return;

            Boolean bAllSynced = true;

            foreach (var attribute in attributesCache.Values)
            {
                // An attribute that declared no values and received none is complete, so it is
                // skipped.
                if (attribute.AttributeValuesCount == 0 &&
                    attribute.AttributeValues == null)
                    continue;

                // Example: an attribute declaring 3 values that received 2 fails this check. So
                // does one declaring 0 that received 2, since 0 differs from the list count of 2.
                if (attribute.AttributeValuesCount != (attribute.AttributeValues == null ? 0 : attribute.AttributeValues.Count()))
                {
                    bAllSynced = false;
                }
            }

            // Saving is all-or-nothing. If any attribute is short, nothing is written and the
            // cache is kept, so values still arriving can be added and a later done message checks
            // again.
            if (bAllSynced)
            {
                foreach (var attribute in attributesCache.Values)
                {
                    BriverenRepositoryService.InsertOrUpdateAttribute(attribute);
                }
                // Clearing the cache lets the next attribute message start a fresh batch.
                attributesCache = null;
            }
            else
            {
                Log.Critical("Error in attributes sync !");
            }
        }

        private void ProcessMessageAttributeValue(MessageAttributeValue m)
        {
            // A value for an attribute not in the current batch, or arriving when no batch exists,
            // is dropped with a warning.
            if (attributesCache == null || !attributesCache.ContainsKey(m.AttributeId))
            {
                Log.Warning("Got AttributeValue to Attribute {0} but I don't have this attribute !", m.AttributeId);
                return;
            }

            var attribute = attributesCache[m.AttributeId];
            if (attribute.AttributeValues == null)
                attribute.AttributeValues = new List<Data.Model.AttributeValue>();

            // A repeated AttributeValueId under the same attribute is ignored and the first one
            // received is kept, so the list length stays comparable to AttributeValuesCount.
            if (attribute.AttributeValues.Count(x => x.AttributeValueId == m.AttributeValueId) > 0)
            {
                Log.Warning("Attribute Value {0} got more than once ?!", m.AttributeId);
                return;
            }

            // Each value holds a reference to its parent attribute object as well as the parent's
            // id.
            attribute.AttributeValues.Add(new Data.Model.AttributeValue
            {
                AttributeValueId = m.AttributeValueId,
                Attribute = attribute,
                AttributeId = m.AttributeId,
                IsDeleted = m.IsDeleted,
                Name = m.Name
            });
        }

        private void ProcessMessageAttributeSynchronisation(MessageAttributeSynchronisation m)
        {
            // The first attribute message of a batch creates the cache lazily.
            if (attributesCache == null)
            {
                attributesCache = new Dictionary<Int32, Briveren.Client.Data.Model.Attribute>();
            }

            // A repeated AttributeId keeps the first version received and ignores later ones until
            // the cache is cleared.
            if (attributesCache.ContainsKey(m.AttributeId))
            {
                Log.Warning("Attribute {0} got more than once ?!", m.AttributeId);
                return;
            }

            attributesCache.Add(m.AttributeId, new Briveren.Client.Data.Model.Attribute
            {
                AttributeId = m.AttributeId,
                AttributeType= m.AttributeType,
                AttributeSyncVersion = m.AttributeSyncVersion,
                IsDeleted = m.IsDeleted,
                AttributeValuesCount = m.AttributeValuesCount,
                Name = m.Name
            });

        }

        /// <summary>
        /// Reports four independent entries: the attributes sync version and three updated-on
        /// timestamps. Each is read from the repository and stored under the integer value of its
        /// sync type.
        /// </summary>
        public override void UpdateMySyncParameters(Briveren.ServerBase.Main.SyncParameters syncParams)
        {
            syncParams.Update((int)BriverenRepositoryService.SyncVersionType.Attributes, BriverenRepositoryService.GetAttributesSyncVersion());
            syncParams.Update((int)BriverenRepositoryService.SyncVersionType.PurposeVisibilityMapping, BriverenRepositoryService.GetPurposeVisibilityMappingUpdatedOnSutc());
            syncParams.Update((int)BriverenRepositoryService.SyncVersionType.DefaultVehicleServiceInterval, BriverenRepositoryService.GetCompanyDefaultVehicleServiceIntervalUpdatedOnSutc());
            syncParams.Update((int)BriverenRepositoryService.SyncVersionType.VehicleServiceScheduleAndIntervalOverride, BriverenRepositoryService.GetVehicleServiceScheduleAndIntervalOverrideUpdatedOnSutc());
        }
    }


}
