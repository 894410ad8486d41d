// The stand-in (replacement) of the trip service back end: its sync parameters and master-data pushes.
using System.Collections.Generic;
using System.Linq;
using Briveren.BriverenServer.Messages;
using Briveren.Data.Sync;
using Briveren.ServerBase.Messages;

namespace TripServer
{
    /// <summary>
    /// Builds the server's sync parameters and the master data (accounts, vehicles, attributes,
    /// places, company settings) a client with older versions has to receive.
    /// </summary>
    public static class MasterData
    {
        /// <summary>
        /// The parameters of the generic response: master-data versions, what the server holds of
        /// this installation's tracking and trip-book changes, and billing.
        /// </summary>
        public static Dictionary<int, int> Parameters(StoreState state, long installationId)
        {
            InstallationRecord installation = state.Installation(installationId);
            return new Dictionary<int, int>
            {
                { (int)SyncParametersIdentifiers.PlacesVersion, state.PlacesVersion },
                { (int)SyncParametersIdentifiers.AttributesVersion, state.AttributesVersion },
                { (int)SyncParametersIdentifiers.AssetsVersion, state.AssetsVersion },
                { (int)SyncParametersIdentifiers.AccountsVersion, state.Account.SyncVersion },
                { (int)SyncParametersIdentifiers.LastTrackId, installation.LastTrackId },
                { (int)SyncParametersIdentifiers.LastTrackClosed, installation.LastTrackClosed ? 1 : 0 },
                { (int)SyncParametersIdentifiers.LastPointRecordedOnSutc, installation.LastPointRecordedOnSutc },
                { (int)SyncParametersIdentifiers.LastTripBookChangeVersion, installation.LastChangeVersion },
                { (int)SyncParametersIdentifiers.CurrencySettingsUpdatedOnSutc, state.Company.SettingsChangedOnSutc },
                { (int)SyncParametersIdentifiers.PurposeVisibilityMappingUpdatedOnSutc, 0 },
                { (int)SyncParametersIdentifiers.CompanyDefaultVehicleServiceIntervalUpdatedOnSutc, 0 },
                { (int)SyncParametersIdentifiers.VehicleServiceScheduleAndIntervalOverrideUpdatedOnSutc, 0 },
                { (int)SyncParametersIdentifiers.BillingStatus, (int)state.Billing.Status },
                { (int)SyncParametersIdentifiers.TrialEndsOnSutc, state.Billing.TrialEndsOnSutc },
                { (int)SyncParametersIdentifiers.SubscriptionPlan, (int)state.Billing.Plan },
            };
        }

        /// <summary>
        /// The messages that bring a client from the versions in <paramref name="known"/> to the
        /// server's; <paramref name="known"/> is raised to what they carry. Attributes come each
        /// with all its values, as the client commits them only all together.
        /// </summary>
        public static List<MessageBase> Pushes(StoreState state, Dictionary<int, int> known)
        {
            var pushes = new List<MessageBase>();

            int version = Known(known, SyncParametersIdentifiers.AccountsVersion);
            if (state.Account.SyncVersion > version)
            {
                AccountRecord a = state.Account;
                pushes.Add(new MessageAccountSynchronisation { AccountClientId = a.ClientId, AccountId = a.AccountId, FirstName = a.FirstName, LastName = a.LastName, AccountType = a.AccountType, AccountsSyncVersion = a.SyncVersion });
                pushes.Add(new MessageAccountsSynchronisationDone { AccountsSyncVersion = a.SyncVersion });
                known[(int)SyncParametersIdentifiers.AccountsVersion] = a.SyncVersion;
            }

            version = Known(known, SyncParametersIdentifiers.AssetsVersion);
            if (state.AssetsVersion > version)
            {
                foreach (VehicleRecord v in state.Vehicles.Where(v => v.SyncVersion > version))
                {
                    pushes.Add(new MessageAssetComplexSynchronisation { AssetId = v.AssetId, Name = v.Name, Description = v.Description, AssetTypeId = v.AssetTypeId, Odometer = v.Odometer, AssetSyncVersion = v.SyncVersion, IsDeleted = v.IsDeleted });
                }
                pushes.Add(new MessageAssetSynchronisationDone { AssetSyncVersion = state.AssetsVersion });
                known[(int)SyncParametersIdentifiers.AssetsVersion] = state.AssetsVersion;
            }

            version = Known(known, SyncParametersIdentifiers.AttributesVersion);
            if (state.AttributesVersion > version)
            {
                foreach (AttributeRecord a in state.Attributes.Where(a => a.SyncVersion > version))
                {
                    pushes.Add(new MessageAttributeSynchronisation { AttributeId = a.AttributeId, Name = a.Name, AttributeType = a.Type, AttributeSyncVersion = a.SyncVersion, IsDeleted = a.IsDeleted, AttributeValuesCount = (ushort)a.Values.Count });
                    pushes.AddRange(a.Values.Select(v => new MessageAttributeValue { AttributeId = a.AttributeId, AttributeValueId = v.Id, Name = v.Name, IsDeleted = v.IsDeleted }));
                }
                pushes.Add(new MessageAttributesSynchronisationDone { AttributeSyncVersion = state.AttributesVersion });
                known[(int)SyncParametersIdentifiers.AttributesVersion] = state.AttributesVersion;
            }

            version = Known(known, SyncParametersIdentifiers.PlacesVersion);
            if (state.PlacesVersion > version)
            {
                foreach (PlaceRecord p in state.Places.Where(p => p.SyncVersion > version))
                {
                    pushes.Add(new MessagePlaceSynchronisation { PlaceId = p.PlaceId, Name = p.Name, Address = p.Address, X = p.X, Y = p.Y, RadiusInCm = p.RadiusInMeters * 100, PlaceSyncVersion = p.SyncVersion, IsDeleted = p.IsDeleted });
                }
                pushes.Add(new MessagePlacesSynchronisationDone { PlaceSyncVersion = state.PlacesVersion });
                known[(int)SyncParametersIdentifiers.PlacesVersion] = state.PlacesVersion;
            }

            CompanyRecord c = state.Company;
            if (c.SettingsChangedOnSutc > Known(known, SyncParametersIdentifiers.CurrencySettingsUpdatedOnSutc))
            {
                pushes.Add(new MessageCompanySettingsUpdated { CurrencySettingsChangedOnSutc = c.SettingsChangedOnSutc, CurrencySymbol = c.CurrencySymbol, CurrencyFormatId = (byte)c.CurrencyFormat, MoneyNumberFormatId = (byte)c.MoneyNumberFormat });
                known[(int)SyncParametersIdentifiers.CurrencySettingsUpdatedOnSutc] = c.SettingsChangedOnSutc;
            }

            return pushes;
        }

        /// <summary>
        /// Keeps the higher of what the client reports and what was already pushed to it, so a
        /// report written before a push arrived does not cause the push again.
        /// </summary>
        public static void NoteReported(Dictionary<int, int> known, Dictionary<int, int> reported)
        {
            if (reported == null)
            {
                return;
            }
            foreach (var pair in reported)
            {
                int value;
                known[pair.Key] = known.TryGetValue(pair.Key, out value) && value > pair.Value ? value : pair.Value;
            }
        }

        private static int Known(Dictionary<int, int> known, SyncParametersIdentifiers key)
        {
            int value;
            return known.TryGetValue((int)key, out value) ? value : 0;
        }
    }
}
