/*
 * Applies place records pushed by the server to the local repository and reports the local place
 * sync version. Incoming messages are routed by serialized type. Each place synchronisation
 * message is upserted on its own by PlaceId, and the completion message has no effect.
 * UpdateMySyncParameters writes the stored place sync version into the shared sync parameters
 * under the Places key.
 */
using System;
using Briveren.BriverenServer.Messages;
using Briveren.Client.Data.General;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.Logging;
using Briveren.Client.Services.Services;
using Briveren.ServerBase.Main;

namespace Briveren.Client.Services.Communication.Modules
{    
    public class PlacesModule : FeatureModuleBase
    {

        public PlacesModule(Session session, ISyncParametersProvider syncParametersProvider)
            : base(session, syncParametersProvider)
        {

        }

        /// <summary>
        /// Reads connection state through the sync-parameters provider viewed as a MessagingLayer.
        /// </summary>
        private Boolean IsConnected
        {
            get
            {
                return (SyncParametersProvider as MessagingLayer).IsConnected;
            }
        }

        /// <summary>
        /// Unrecognised message types are ignored, and the result is true for any batch, an empty
        /// one included.
        /// </summary>
        public override Boolean HandleMessagesReceived(Briveren.ServerBase.Messages.MessageBase[] messages)
        {
            foreach (var message in messages)
            {
                switch ((MessageType)message.SerializedType)
                {
                    case MessageType.PlaceSynchronisation:
                        ProcessMessagePlaceSynchronisation((MessagePlaceSynchronisation)message);
                        break;
                    case MessageType.PlacesSynchronisationDone:
                        ProcessMessagePlacesSynchronisationDone((MessagePlacesSynchronisationDone)message);
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Nothing happens at the end of a place batch, because each place was already saved when
        /// its own message arrived.
        /// </summary>
        private void ProcessMessagePlacesSynchronisationDone(MessagePlacesSynchronisationDone m)
        {
            
        }

        /// <summary>
        /// A lookup by PlaceId decides between insert and update. On update, every field except
        /// PlaceId is overwritten, including X, Y and RadiusInCm. Deleted places are kept with
        /// IsDeleted set rather than removed.
        /// </summary>
        private void ProcessMessagePlaceSynchronisation(MessagePlaceSynchronisation m)
        {
            var place = BriverenRepositoryService.GetPlace(m.PlaceId);
            if (place == null)
            {
                place = new Data.Model.Place
                {
                    PlaceId = m.PlaceId,
                    Name = m.Name,
                    X = m.X,
                    Y = m.Y,
                    Address = m.Address,
                    RadiusInCm = m.RadiusInCm,
                    PlaceSyncVersion = m.PlaceSyncVersion,
                    IsDeleted = m.IsDeleted,
                };
                BriverenRepositoryService.InsertPlace(place);
            }
            else
            {
                place.Name = m.Name;
                place.X = m.X;
                place.Y = m.Y;
                place.Address = m.Address;
                place.RadiusInCm = m.RadiusInCm;
                place.PlaceSyncVersion = m.PlaceSyncVersion;
                place.IsDeleted = m.IsDeleted;
                BriverenRepositoryService.UpdatePlace(place);
            }
        }

        public override void UpdateMySyncParameters(Briveren.ServerBase.Main.SyncParameters syncParams)
        {
            // Stores the locally held place sync version under the integer value of the Places
            // sync type.
            syncParams.Update((int)BriverenRepositoryService.SyncVersionType.Places, BriverenRepositoryService.GetPlaceSyncVersion());
        }
    }
}
