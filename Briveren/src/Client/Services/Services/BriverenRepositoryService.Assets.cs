/*
 * Serialises asset and odometer reads and writes to the local app repository behind the shared
 * static `locker`, which every repository call in this file takes. Odometer changes arrive from
 * two directions. A manual calibration replaces the stored calibrations for the asset, updates its
 * odometer and raises OnManualOdometerCalibration. Updates from the server first clear pending
 * odometer synchronisation records, then write the asset, and raise OnOdometerUpdateFromServer
 * only when the sync version changed and no matching sent synchronisation was found. Events are
 * raised after the lock block ends, so handlers run without holding `locker`.
 */
using System;
using System.Collections.Generic;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.Db;
using Briveren.Client.Services.Logging;
using Briveren.Cyradex;
using Briveren.Data.General;

namespace Briveren.Client.Services.Services
{
    public partial class BriverenRepositoryService
    {
        #region Assets
        public static bool HasLocalAssets()
        {
            lock (locker)
            {
                return BriverenAppRepository.HasLocalAssets();
            }
        }

        public static IEnumerable<Asset> GetAvailableAssets()
        {
            lock (locker)
            {
                return BriverenAppRepository.GetAvailableAssets();
            }
        }

        public static Asset GetAsset(int assetId)
        {
            lock (locker)
            {
                return BriverenAppRepository.GetAsset(assetId);
            }
        }

        public static IEnumerable<ManualOdometerCalibration> GetManualCalibrations()
        {
            lock (locker)
            {
                return BriverenAppRepository.GetManualCalibrations();
            }
        }


        /// <summary>
        /// Raised by ManualAssetOdometerCalibration once the new calibration and odometer are
        /// stored.
        /// </summary>
        public static event OnManualOdometerCalibrationHandler OnManualOdometerCalibration;

        /// <summary>
        /// Removes the local calibration record that matches the asset, odometer value and
        /// calibration time exactly; no event is raised.
        /// </summary>
        public static void ManualOdometerCalibrationConfirmedFromServer(int assetId, long odometerValue, int calibratedOnSutc)
        {
            lock (locker)
            {
                BriverenAppRepository.DeleteManualOdometerCalibration(assetId, odometerValue, calibratedOnSutc);
            }
        }

        public static int GetAssetSyncVersion()
        {
            lock (locker)
            {
                return BriverenAppRepository.GetAssetSyncVersion();
            }
        }

        /// <summary>
        /// OdometerUpdateFromServer and ComplexAssetUpdateFromServer later look this record up by
        /// asset and odometer value to tell whether the server is echoing a value this client sent.
        /// </summary>
        public static void InsertOdometerSynchronisationSentToServer(OdometerSynchronisationSentToServer sync)
        {
            lock (locker)
            {
                BriverenAppRepository.InsertOdometerSynchronisationSentToServer(sync);
            }
        }

        /// <summary>
        /// Shoot the event: OnManualOdometerCalibration
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="odometerValue"></param>
        public static void ManualAssetOdometerCalibration(int assetId, long odometerValue)
        {
            lock (locker)
            {
                // Existing calibrations for the asset are deleted first, so after this call only
                // the new one remains stored for it.
                BriverenAppRepository.DeleteManualOdometerCalibrations(assetId);
                BriverenAppRepository.InsertManualCalibration(new ManualOdometerCalibration() { AssetId = assetId, CalibratedOnUtc = DateTime.UtcNow, Odometer = odometerValue });
                // Done inside the same lock, so readers that also take `locker` never see the new
                // calibration without the matching odometer.
                BriverenAppRepository.UpdateAssetOdometer(assetId, odometerValue);
            }
            // Raised outside the lock with the same asset id and value that were stored.
            FireOnManualOdometerCalibration(assetId, odometerValue);
        }


        public static event OnOdometerUpdateFromServerHandler OnOdometerUpdateFromServer;

        public static void OdometerUpdateFromServer(int assetId, int assetSyncVersion, long odometerValue)
        {
            bool shouldUpdateUi = false;
            lock (locker)
            {
                // A match means the incoming value is one this client itself sent, so the local
                // odometer already holds it.
                var syncSent = BriverenAppRepository.GetOdometerSynchronisationSentToServer(assetId, odometerValue);
                if (syncSent == null)
                {
                    // server send back synchronised value, but we are not supposed to skip it, because odometer was modified while server was processing our request
                    BriverenAppRepository.DeleteOdometerSynchronisations(assetId, Time.Now);
                }
                else
                {
                    // The matched record's SyncOnSutc is passed instead of the current time.
                    BriverenAppRepository.DeleteOdometerSynchronisations(assetId, syncSent.SyncOnSutc);
                }


                var asset = BriverenAppRepository.GetAsset(assetId);
                // Stays 0 when the asset is missing, and that 0 is what the UI check below
                // compares against.
                int oldAssetSyncVersion = 0;

                if(asset == null)
                {
                    // Nothing is written here. With the version still at 0, the UI event can still
                    // fire, for example for an incoming version of 5 when no sync record matched.
                    Log.Error("Server is reffering to a non existing Asset or could not get Asset from DB! AssetId: {0}", assetId);
                }
                else
                {
                    oldAssetSyncVersion = asset.AssetSyncVersion;
                    // if there is no syncSent to server, (odometer values on server and local are the same), then we should update odometer
                    if(syncSent == null)
                    {
                        asset.Odometer = odometerValue;
                    }
                    // The server's version is stored even when the local odometer is kept, so
                    // GetAssetSyncVersion reflects the latest server version.
                    asset.AssetSyncVersion = assetSyncVersion;
                    BriverenAppRepository.UpdateAsset(asset);
                }

                // Example: stored version 4, incoming 5, no matching sync record, so the event
                // fires. An incoming 4, or a matched echo, fires nothing.
                if (oldAssetSyncVersion != assetSyncVersion && syncSent == null)
                {
                    shouldUpdateUi = true;
                }
            }
            if (shouldUpdateUi)
            {
                FireOnOdometerUpdateFromServer(assetId, odometerValue);
            }
        }

        /// <summary>
        /// Full server-side asset update: inserts the asset when it is unknown locally, otherwise
        /// overwrites every field, using the same sync-record and UI-event rules as
        /// OdometerUpdateFromServer.
        /// </summary>
        public static void ComplexAssetUpdateFromServer(int assetId, int assetSyncVersion, byte assetTypeId, string name, string description, bool isDeleted, long odometerValue)
        {
            bool shouldUpdateUi = false;
            lock (locker)
            {
                var syncSent = BriverenAppRepository.GetOdometerSynchronisationSentToServer(assetId, odometerValue);
                if (syncSent == null)
                {
                    // server send back synchronised value, but we are not supposed to skip it, because odometer was modified while server was processing our request
                    BriverenAppRepository.DeleteOdometerSynchronisations(assetId, DateTime.UtcNow.ToCyradexTime());
                }
                else
                {
                    BriverenAppRepository.DeleteOdometerSynchronisations(assetId, syncSent.SyncOnSutc);
                }

                var asset = BriverenAppRepository.GetAsset(assetId);
                int oldAssetSyncVersion = 0;

                // A newly inserted asset keeps oldAssetSyncVersion at 0, so any non-zero incoming
                // version without a matched sync record raises the UI event.
                if (asset == null)
                {
                    // insert asset
                    asset = new Asset()
                    {
                        AssetId = assetId,
                        AssetTypeId = assetTypeId,
                        AssetSyncVersion = assetSyncVersion,
                        Odometer = odometerValue,
                        Description = description,
                        IsDeleted = isDeleted,
                        Name = name
                    };
                    BriverenAppRepository.InsertAsset(asset);
                }
                else
                {
                    oldAssetSyncVersion = asset.AssetSyncVersion;
                    // Unlike OdometerUpdateFromServer, the odometer is overwritten here even when
                    // a matching sync record was found.
                    asset.Odometer = odometerValue;
                    asset.AssetSyncVersion = assetSyncVersion;
                    asset.AssetTypeId = assetTypeId;
                    asset.Description = description;
                    asset.IsDeleted = isDeleted;
                    asset.Name = name;

                    BriverenAppRepository.UpdateAsset(asset);
                }

                if (oldAssetSyncVersion != assetSyncVersion && syncSent == null)
                {
                    shouldUpdateUi = true;
                }
            }
            if (shouldUpdateUi)
            {
                FireOnOdometerUpdateFromServer(assetId, odometerValue);
            }
        }

        /// <summary>
        /// Writes only the odometer: no calibration record, no sync bookkeeping and no event.
        /// </summary>
        public static void TemporaryOdometerUpdate(int assetId, long odometerValue)
        {
            lock (locker)
            {
                BriverenAppRepository.UpdateAssetOdometer(assetId, odometerValue);
            }
        }
        #endregion Assets

        /// <summary>
        /// Updates metadata only and leaves the odometer untouched. A missing asset is just logged,
        /// and no event is raised.
        /// </summary>
        internal static void UpdateAssetMetadata(int assetId, int assetSyncVersion, byte assetTypeId, string name, string description, bool isDeleted)
        {
            lock (locker)
            {
                var asset = BriverenAppRepository.GetAsset(assetId);

                if (asset == null)
                {
                    Log.Error("Server is reffering to a non existing Asset or could not get Asset from DB! AssetId: {0}", assetId);
                }
                else
                {
                    asset.AssetSyncVersion = assetSyncVersion;
                    asset.AssetTypeId = assetTypeId;
                    asset.Description = description;
                    asset.IsDeleted = isDeleted;
                    asset.Name = name;

                    BriverenAppRepository.UpdateAsset(asset);
                }
            }
        }
        /// <summary>
        /// The delegate is copied to a local first, so a handler unsubscribing between the null
        /// check and the call cannot cause a null invocation.
        /// </summary>
        private static void FireOnOdometerUpdateFromServer(int assetId, long odometerValue)
        {
            OnOdometerUpdateFromServerHandler handler = OnOdometerUpdateFromServer;
            if (handler != null) handler(assetId, odometerValue);
        }
        private static void FireOnManualOdometerCalibration(int assetId, long odometerValue)
        {
            OnManualOdometerCalibrationHandler handler = OnManualOdometerCalibration;
            if (handler != null) handler(assetId, odometerValue);
        }

    }
}
