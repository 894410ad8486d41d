/*
 * Static service layer over BriverenAppRepository in which nearly every repository call is wrapped
 * in a lock on the shared locker object. It resolves maintenance intervals and precalculates last
 * and next service schedules. It also keeps billing status, trial end and subscription plan cached
 * in static properties, loaded from peer sync parameters and raising events when they change.
 * Account lookups, admin and team checks, and selection of the first and last usable track points
 * for a trip map complete it. Init must run first, because it initialises the repository, loads
 * billing, and subscribes to later sync parameter updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briveren.Client.Data.Model;
using Briveren.Client.Localization;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Db;
using Briveren.Client.Services.Model;
using Briveren.Data.Attributes;
using Briveren.Data.General;
using Briveren.Data.Sync;
using Briveren.Data.Tracking;
using Briveren.Cyradex;

namespace Briveren.Client.Services.Services
{
    /// <summary>
    /// A service to provide access to repository objects from UI.
    /// DO NOT access the repository directly. 
    /// This is a service, not the repository itself, and it represents
    /// a layer in between that adds functionality not available on the repositories directly
    /// (such as in-app events to notify UI about changes).
    /// </summary>
    public partial class BriverenRepositoryService
    {
        #region Static Init

        /// <summary>
        /// The static constructor runs once, before the type is first used. It resets the shared
        /// locking and current track state. It also subscribes the service's own handlers to its
        /// track group events, so every raise of those events reaches these handlers as well as any
        /// UI subscribers.
        /// </summary>
        static BriverenRepositoryService()
        {
            // This is the single monitor used by every locked method here. Monitor locks are
            // reentrant, so a locked method can call another locked one on the same thread without
            // deadlocking, as RecalculateLastNextServicesSchedule does with
            // GetMaintenanceInterval.
            locker = new object();

            currentTrack = null;
            currentTrackGroup = null;

            areTrackGroupRequestEventsHooked = false;
            hookedSharingRequests = new List<Guid>();

            // Init service-level events (or deal with them)
            //
            OnTrackGroupRenamed += BriverenRepositoryService_OnTrackGroupRenamed;
            OnTrackGroupSharingChange += BriverenRepositoryService_OnTrackGroupSharingChange;
            OnTrackGroupMovedToTrash += BriverenRepositoryService_OnTrackGroupMovedToTrash;
            OnTrackGroupAttributesUpdated += BriverenRepositoryService_OnTrackGroupAttributesUpdated;
            OnTrackGroupPermissionChanged += BriverenRepositoryService_OnTrackGroupPermissionChanged;
            OnTrackGroupCustomAddressFromChanged += BriverenRepositoryService_OnTrackGroupCustomAddressFromChanged;
            OnTrackGroupCustomAddressToChanged += BriverenRepositoryService_OnTrackGroupCustomAddressToChanged;
            OnTrackGroupOdometerStartAdjustment += BriverenRepositoryService_OnTrackGroupOdometerStartAdjustment;
            OnTrackGroupOdometerEndAdjustment += BriverenRepositoryService_OnTrackGroupOdometerEndAdjustment;
            OnTrackGroupDistanceAdjustment += BriverenRepositoryService_OnTrackGroupDistanceAdjustment;
        }

        /// <summary>
        /// Clears the attributes cache, stores the installation id, and initialises the repository
        /// before RefreshBilling reads sync parameters from it, so the order of these steps
        /// matters. RefreshBilling runs with fireEvent left false, so loading the initial billing
        /// state raises no change events.
        /// </summary>
        public static void Init(Guid dbId, long installationId)
        {
            lock (locker)
            {
                attributesInMemoryCache = null;

                myInstallationId = installationId;

                BriverenAppRepository.Init(dbId, installationId);

                RefreshBilling();

                // Each update is handed to a new task, so the thread raising the repository event
                // never waits on locker. The task then takes the lock itself. Billing events
                // therefore fire on a worker thread, and two quick updates are not guaranteed to
                // be applied in the order they arrived.
                BriverenAppRepository.OnSyncParameterUpdated += (identifier, parameterType, value) => {
                    Task.Factory.StartNew(() => BriverenAppRepository_OnSyncParameterUpdated(identifier, parameterType, value));
                };
            }
        }

        /// <summary>
        /// Only billing status, trial end and subscription plan are acted on, and every other
        /// identifier is ignored. The pushed value is passed straight in, so the refresh skips the
        /// repository read. fireEvent is true, so subscribers hear about real changes.
        /// parameterType is not consulted.
        /// </summary>
        private static void BriverenAppRepository_OnSyncParameterUpdated(SyncParametersIdentifiers identifier, SyncParameterType parameterType, int value)
        {
            lock (locker)
            {
                switch (identifier)
                {
                    case SyncParametersIdentifiers.BillingStatus:
                        RefreshBillingStatus(value, true);
                        break;

                    case SyncParametersIdentifiers.TrialEndsOnSutc:
                        RefreshTrialEndsOnSutc(value, true);
                        break;

                    case SyncParametersIdentifiers.SubscriptionPlan:
                        RefreshSubscriptionPlanInfo(value, true);
                        break;
                }
            }
        }

        #endregion Static Init

        #region Maintenance management

        /// <summary>
        /// The per-vehicle override wins only when it carries at least one of the two intervals. A
        /// row whose intervals are both null still counts as absent, and
        /// RecalculateLastNextServicesSchedule creates such rows just to hold schedule data.
        /// Example: an override with no intervals plus a company default of 6 months returns
        /// IsCompanyDefault true with 6 months. When neither source is found, the result is null.
        /// </summary>
        public static MaintenanceInterval GetMaintenanceInterval(int assetId, int serviceAttributeValueId)
        {
            lock (locker)
            {
                var vehicleServiceAndIntervalOverride = BriverenAppRepository.GetVehicleServiceScheduleAndIntervalOverride(assetId, serviceAttributeValueId);

                if (vehicleServiceAndIntervalOverride != null)
                {
                    if (vehicleServiceAndIntervalOverride.DistanceIntervalInMeters != null || vehicleServiceAndIntervalOverride.TimeIntervalInMonths != null)
                    {
                        return new MaintenanceInterval()
                        {
                            IsCompanyDefault = false,
                            TimeIntervalInMonths = vehicleServiceAndIntervalOverride.TimeIntervalInMonths,
                            DistanceIntervalInMeters = vehicleServiceAndIntervalOverride.DistanceIntervalInMeters
                        };
                    }
                }

                var companyDefaultVehicleServiceInterval = BriverenAppRepository.GetCompanyDefaultVehicleServiceInterval(serviceAttributeValueId);

                if (companyDefaultVehicleServiceInterval != null)
                {
                    return new MaintenanceInterval()
                    {
                        IsCompanyDefault = true,
                        TimeIntervalInMonths = companyDefaultVehicleServiceInterval.TimeIntervalInMonths,
                        DistanceIntervalInMeters = companyDefaultVehicleServiceInterval.DistanceIntervalInMeters
                    };
                }

                return null;
            }
        }

        /// <summary>
        /// For each service, this finds the latest expense recorded for it, works out the next due
        /// odometer and date from the resolved interval, and inserts or updates the schedule row.
        /// Example: last service at odometer 50,000,000 with a distance interval of 15,000,000
        /// meters gives a next service at 65,000,000.
        /// </summary>
        public static void RecalculateLastNextServicesSchedule(int assetId, IEnumerable<AttributeValue> services)
        {
            lock (locker)
            {
                foreach (var service in services)
                {
                    var lastService = BriverenAppRepository.GetLastExpenseWithService(assetId, service.AttributeValueId);
                    var interval = GetMaintenanceInterval(assetId, service.AttributeValueId);

                    // The row is read again because GetMaintenanceInterval returns only interval
                    // values. When no row exists, a new one keyed by asset and service is built.
                    // Its id stays below 1, which sends it down the insert branch later.
                    var vehicleServiceAndIntervalOverride = BriverenAppRepository.GetVehicleServiceScheduleAndIntervalOverride(assetId, service.AttributeValueId);
                    if (vehicleServiceAndIntervalOverride == null)
                    {
                        vehicleServiceAndIntervalOverride = new VehicleServiceScheduleAndIntervalOverride()
                        {
                            AssetId = assetId,
                            VehicleServiceAttributeValueId = service.AttributeValueId
                        };
                    }

                    // The last service fields are overwritten on every pass, and all three are
                    // cleared to null when no expense with this service exists.
                    vehicleServiceAndIntervalOverride.LastServiceExpenseId = lastService != null ? lastService.ExpenseId : (Guid?)null;
                    vehicleServiceAndIntervalOverride.LastServiceOnOdometer = lastService != null ? lastService.Odometer : (long?)null;
                    vehicleServiceAndIntervalOverride.LastServiceOnSutc = lastService != null ? lastService.SpentOnSutc : (int?)null;

                    // Next service values are reset only when an interval is known. When the
                    // interval is null, any stored next values are kept as they were. When an
                    // interval exists but there is no last service, both next values end up null.
                    if (interval != null)
                    {
                        vehicleServiceAndIntervalOverride.NextServiceOnOdometer = null;
                        vehicleServiceAndIntervalOverride.NextServiceOnUtc = null;

                        if (lastService != null)
                        {
                            // A zero or negative distance interval counts as unset, so no next
                            // odometer is computed from it.
                            if (interval.DistanceIntervalInMeters != null && interval.DistanceIntervalInMeters.Value > 0)
                            {
                                vehicleServiceAndIntervalOverride.NextServiceOnOdometer = vehicleServiceAndIntervalOverride.LastServiceOnOdometer + interval.DistanceIntervalInMeters;
                            }

                            if (interval.TimeIntervalInMonths != null && interval.TimeIntervalInMonths.Value > 0)
                            {
                                // AddMonths clamps to the end of the month: a last service on
                                // January 31 plus one month lands on the last day of February.
                                vehicleServiceAndIntervalOverride.NextServiceOnUtc = vehicleServiceAndIntervalOverride.LastServiceOnUtc.Value.AddMonths((int)interval.TimeIntervalInMonths.Value);
                            }
                        }
                    }

                    // The flag is set on every row this loop touches, whether the row is then
                    // inserted or updated.
                    vehicleServiceAndIntervalOverride.ScheduleTemporaryPrecalculatedByClient = true;

                    // An id below 1 marks a row that has not been stored yet, so it is inserted.
                    // Any other row is updated in place.
                    if (vehicleServiceAndIntervalOverride.VehicleServiceScheduleAndIntervalOverrideId < 1)
                    {
                        BriverenAppRepository.InsertVehicleServiceScheduleAndIntervalOverride(vehicleServiceAndIntervalOverride);
                    }
                    else
                    {
                        BriverenAppRepository.UpdateVehicleServiceScheduleAndIntervalOverride(vehicleServiceAndIntervalOverride);
                    }
                }
            }
        }

        /// <summary>
        /// Hands every server-supplied schedule value to the repository in one call while holding
        /// locker. No billing or change events are raised from here.
        /// </summary>
        public static void VehicleServiceScheduleUpdatedFromServer(int assetId, int vehicleServiceAttributeValueId, Guid? lastServiceExpenseId, int? lastServiceOnSutc, long? lastServiceOnOdometer, int? nextServiceOnSutc, long? nextServiceOnOdometer, int updatedOnSutc)
        {
            lock (locker)
            {
                var affected = BriverenAppRepository.VehicleServiceScheduleUpdated(assetId, vehicleServiceAttributeValueId, lastServiceExpenseId, lastServiceOnSutc, lastServiceOnOdometer, nextServiceOnSutc, nextServiceOnOdometer, updatedOnSutc);
            }
        }

        /// <summary>
        /// Returns the repository's result directly while holding locker.
        /// </summary>
        public static IEnumerable<VehicleServiceScheduleAndIntervalOverride> GetTemporaryPrecalculatedVehicleServiceSchedules()
        {
            lock (locker)
            {
                return BriverenAppRepository.GetTemporaryPrecalculatedVehicleServiceSchedules();
            }
        }

        #endregion Maintenance management

        #region Attributes

        /// <summary>
        /// Copying the delegate to a local first keeps an unsubscribe on another thread, between
        /// the null check and the call, from leaving a null to invoke. Handlers run on the caller's
        /// thread.
        /// </summary>
        private static void FireOnAttributesUpdated()
        {
            var eventHandler = OnAttributesUpdated;
            if (eventHandler != null)
            { 
                eventHandler();
            }
        }

        #endregion

        #region Billing management

        public static event OnBillingStatusChangedHandler OnBillingStatusChanged;
        public static event OnTrialEndChangedHandler OnTrialEndChanged;
        public static event OnSubscriptionPlanChangedHandler OnSubscriptionPlanChanged;
        public static event OnTrialTimeLeftUpdatedHandler OnTrialTimeLeftUpdated;

        /// <summary>
        /// The first tick comes after 1 second and then every 60 seconds, on a thread-pool thread.
        /// StopTrialTimeUpdate disposes the timer stored here, so it is meant to follow a call to
        /// this method.
        /// </summary>
        public static void StartTrialTimeUpdate()
        {
            trialTimeUpdateTimer = new Timer(FireTrialTimeUpdated, null, 1000, 60000);
        }

        public static void StopTrialTimeUpdate()
        {
            trialTimeUpdateTimer.Dispose();
        }

        /// <summary>
        /// The timer callback raises the event only in the two trial states. It reads
        /// CurrentBillingStatus without taking locker. The argument comes from GetTrialTimeLeft and
        /// is null when no trial end is known.
        /// </summary>
        private static void FireTrialTimeUpdated(object state)
        {
            if (CurrentBillingStatus == BillingStatus.PremiumTrial || CurrentBillingStatus == BillingStatus.TrialButPaid)
            {
                var eventHandler = OnTrialTimeLeftUpdated;
                if (eventHandler != null)
                {
                    eventHandler(GetTrialTimeLeft());
                }
            }
        }

        /// <summary>
        /// Only RefreshBillingStatus writes this, under locker. It holds default(BillingStatus)
        /// until Init loads a value.
        /// </summary>
        public static BillingStatus CurrentBillingStatus
        {
            get;
            private set;
        }

        /// <summary>
        /// The three premium states return true. FreeAccount and any other value, including the
        /// default, return false.
        /// </summary>
        public static bool IsPremiumAccount
        {
            get 
            {
                switch (CurrentBillingStatus)
                {
                    case BillingStatus.PremiumTrial:
                    case BillingStatus.PremiumPaying:
                    case BillingStatus.TrialButPaid:
                        return true;

                    case BillingStatus.FreeAccount:
                        return false;

                    default: 
                        return false;
                }
            }
        }

        /// <summary>
        /// Only RefreshTrialEndsOnSutc sets this. A stored value of zero is normalised to null, so
        /// null means no trial end is known.
        /// </summary>
        public static int? CurrentTrialEndsOnSutc
        {
            get;
            private set;
        }

        public static SubscriptionPlan CurrentSubscriptionPlan
        {
            get;
            private set;
        }

        public static DateTime? CurrentTrialEndsOnUtc
        {
            // Converts the stored seconds value through FromCyradexTime. It is null when no trial
            // end is known.
            get { return CurrentTrialEndsOnSutc.HasValue ? CurrentTrialEndsOnSutc.Value.FromCyradexTime() : (DateTime?)null; }
        }

        /// <summary>
        /// Loads all three billing values from the repository without raising events. Init calls it
        /// after the repository is initialised.
        /// </summary>
        private static void RefreshBilling()
        {
            RefreshBillingStatus();
            RefreshTrialEndsOnSutc();
            RefreshSubscriptionPlanInfo();
        }

        /// <summary>
        /// With no value passed in, this reads the peer sync parameter. If that parameter is
        /// missing, the status falls back to default(BillingStatus), so a missing parameter resets
        /// a cached status. The event fires only on a real change with fireEvent true, receives the
        /// old and new status, and runs while locker is held.
        /// </summary>
        private static void RefreshBillingStatus(int? value = null, bool fireEvent = false)
        {
            lock (locker)
            {
                if (!value.HasValue)
                {
                    var syncParameter = BriverenAppRepository.GetSyncParameterValue(SyncParametersIdentifiers.BillingStatus, SyncParameterType.Peer);

                    if (syncParameter != null)
                        value = syncParameter.Value;
                }

                var newBillingStatus = default(BillingStatus);
                if (value.HasValue)
                {
                    newBillingStatus = (BillingStatus)value.Value;
                }

                if (CurrentBillingStatus != newBillingStatus)
                {
                    var oldBillingStatus = CurrentBillingStatus;
                    CurrentBillingStatus = newBillingStatus;

                    if (fireEvent)
                    {
                        var eventHandler = OnBillingStatusChanged;
                        if (eventHandler != null)
                        {
                            eventHandler(oldBillingStatus, CurrentBillingStatus);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: a pushed value of 0 becomes null. If a trial end was set, it is cleared and
        /// OnTrialEndChanged fires with null. Handlers receive the DateTime converted by
        /// CurrentTrialEndsOnUtc, not the seconds value.
        /// </summary>
        private static void RefreshTrialEndsOnSutc(int? value = null, bool fireEvent = false)
        {
            lock (locker)
            {
                if (!value.HasValue)
                {
                    var syncParameter = BriverenAppRepository.GetSyncParameterValue(SyncParametersIdentifiers.TrialEndsOnSutc, SyncParameterType.Peer);

                    if (syncParameter != null)
                    {
                        value = syncParameter.Value;
                    }
                }

                int? newTrialEndsOnSutc = null;

                if (value.HasValue)
                {
                    newTrialEndsOnSutc = value;

                    if (newTrialEndsOnSutc == 0)
                    {
                        newTrialEndsOnSutc = null;
                    }
                }

                if (CurrentTrialEndsOnSutc != newTrialEndsOnSutc)
                {
                    CurrentTrialEndsOnSutc = newTrialEndsOnSutc;

                    if (fireEvent)
                    {
                        var eventHandler = OnTrialEndChanged;
                        if (eventHandler != null)
                        {
                            eventHandler(CurrentTrialEndsOnUtc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as RefreshBillingStatus: a missing parameter falls back to
        /// default(SubscriptionPlan). Handlers receive only the new plan, and they run under
        /// locker.
        /// </summary>
        private static void RefreshSubscriptionPlanInfo(int? value = null, bool fireEvent = false)
        {
            lock (locker)
            {
                if (!value.HasValue)
                {
                    var syncParameter = BriverenAppRepository.GetSyncParameterValue(SyncParametersIdentifiers.SubscriptionPlan, SyncParameterType.Peer);
                    if (syncParameter != null)
                        value = syncParameter.Value;
                }

                var newSubscriptionPlan = default(SubscriptionPlan);

                if (value.HasValue)
                {
                    newSubscriptionPlan = (SubscriptionPlan)value.Value;
                }

                if (CurrentSubscriptionPlan != newSubscriptionPlan)
                {
                    CurrentSubscriptionPlan = newSubscriptionPlan;

                    if (fireEvent)
                    {
                        var eventHandler = OnSubscriptionPlanChanged;
                        if (eventHandler != null)
                        {
                            eventHandler(CurrentSubscriptionPlan);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// TrialButPaid joins the plan name and the remaining time with a space. When the time left
        /// is empty, the result ends in a trailing space. PremiumTrial shows the time left, or the
        /// unlimited trial text when no end date is set. Any status not listed gives an empty
        /// string.
        /// </summary>
        public static string GetCurrentPremiumPlanSummary()
        {
            switch (CurrentBillingStatus)
            {
                case BillingStatus.FreeAccount:
                    return i18n.Settings_PlanSubtitle_FreeUpgradeToPremium;
                    
                case BillingStatus.TrialButPaid:
                    var timeLeft = GetTrialButPaidTimeLeft();
                    var subscriptionPlanName = GetSubscriptionPlanName();
                    return string.Format("{0} {1}", subscriptionPlanName, timeLeft);

                case BillingStatus.PremiumTrial:
                    var trialTimeLeft = GetTrialTimeLeft();
                    if (!string.IsNullOrEmpty(trialTimeLeft))
                    {
                        return trialTimeLeft;
                    }

                    return i18n.Settings_PlanSubtitle_UnlimitedTrial;

                case BillingStatus.PremiumPaying:
                    return GetSubscriptionPlanName();
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns null when no trial end is known. When the formatter returns nothing, the expired
        /// text is put into the premium trial template in its place.
        /// </summary>
        public static string GetTrialTimeLeft()
        {
            if (CurrentTrialEndsOnUtc.HasValue)
            {
                // Format time left a bit like: 1 day left to premium trial
                var timeLeft = CurrentTrialEndsOnUtc.Value.ToTimeLeftFormat();

                if (string.IsNullOrEmpty(timeLeft))
                {
                    timeLeft = i18n.Services_Expired;
                }

                return string.Format(i18n.Services_PremiumTrial, timeLeft);
            }

            return null;
        }

        /// <summary>
        /// Unlike GetTrialTimeLeft, this returns an empty string rather than null or the expired
        /// text, both when no end date exists and when the formatter returns nothing.
        /// </summary>
        public static string GetTrialButPaidTimeLeft()
        {
            if (CurrentTrialEndsOnUtc.HasValue)
            {
                // Format time left a bit like: Trial ends in 1 day
                var timeLeft = CurrentTrialEndsOnUtc.Value.ToTimeLeftFormat();

                if (string.IsNullOrEmpty(timeLeft))
                {
                    return string.Empty;
                }

                return string.Format(i18n.Services_Trial_Formatted, timeLeft);
            }
            return string.Empty;
        }

        /// <summary>
        /// Founding member and regular plans map to the same label. Any other plan, including the
        /// default, gives an empty string.
        /// </summary>
        public static string GetSubscriptionPlanName()
        {
            var subscriptionType = string.Empty;
            switch (CurrentSubscriptionPlan)
            {
                case SubscriptionPlan.ProFoundingMember:
                    subscriptionType = i18n.Services_ProSubscription;
                    break;
                case SubscriptionPlan.ProRegular:
                    subscriptionType = i18n.Services_ProSubscription;
                    break;
                case SubscriptionPlan.BusinessFoundingMember:
                    subscriptionType = i18n.Services_BusinessSubscription;
                    break;
                case SubscriptionPlan.BusinessRegular:
                    subscriptionType = i18n.Services_BusinessSubscription;
                    break;
            }
            return subscriptionType;
        }

        #endregion

        #region Accounts, Members, etc

        /// <summary>
        /// The account methods below pass straight through to the repository while holding locker.
        /// </summary>
        public static IEnumerable<Account> GetAvailableAccounts()
        {
            lock (locker)
            {
                return BriverenAppRepository.GetAvailableAccounts();
            }
        }

        public static int GetAccountSyncVersion()
        {
            lock (locker)
            {
                return BriverenAppRepository.GetAccountSyncVersion();
            }
        }

        public static Account GetAccount(int accountClientId)
        {
            lock (locker)
            {
                return BriverenAppRepository.GetAccount(accountClientId);
            }
        }

        public static void UpdateAccount(Account account)
        {
            lock (locker)
            {
                BriverenAppRepository.UpdateAccount(account);
            }
        }

        public static void InsertAccount(Account account)
        {
            lock (locker)
            {
                BriverenAppRepository.InsertAccount(account);
            }
        }

        /// <summary>
        /// Returns null when no session exists or the account is not found. It returns true only
        /// for the BriverenAdminAccount type. The session is checked only for presence, and the
        /// account id comes from the caller.
        /// </summary>
        public static bool? IsAdmin(int accountId)
        {
            if (AppEnvironmentService.Instance.CurrentSession == null)
            {
                return null;
            }

            var accountMapping = GetAccount(accountId);
            if (accountMapping == null)
            {
                return null;
            }

            if (accountMapping.AccountType == AccountType.BriverenAdminAccount)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when there is no session. Otherwise it checks the session's own account id
        /// through IsAdmin.
        /// </summary>
        public static bool? IsCurrentUserAdmin()
        {
            if (AppEnvironmentService.Instance.CurrentSession == null)
            {
                return null;
            }

            return IsAdmin(AppEnvironmentService.Instance.CurrentSession.AccounClientId);
        }

        /// <summary>
        /// The answer comes only from the cached billing state, not from the account list. Both
        /// trial states count as team, and the default status is treated like a free account. A
        /// paying status whose plan is none of the four listed returns null.
        /// </summary>
        public static bool? IsTeam()
        {
            if (AppEnvironmentService.Instance.CurrentSession == null)
            {
                return null;
            }

            bool? isTeam = null;

            if (CurrentBillingStatus == default(BillingStatus) || CurrentBillingStatus == BillingStatus.FreeAccount)
            {
                isTeam = false;
            }
            else if (CurrentBillingStatus == BillingStatus.PremiumTrial || CurrentBillingStatus == BillingStatus.TrialButPaid)
            {
                isTeam = true;
            }
            else if (CurrentBillingStatus == BillingStatus.PremiumPaying)
            {
                if (CurrentSubscriptionPlan == SubscriptionPlan.BusinessFoundingMember || CurrentSubscriptionPlan == SubscriptionPlan.BusinessRegular)
                {
                    isTeam = true;
                }
                else if (CurrentSubscriptionPlan == SubscriptionPlan.ProFoundingMember || CurrentSubscriptionPlan == SubscriptionPlan.ProRegular)
                {
                    isTeam = false;
                }
            }

            return isTeam;
        }

        /// <summary>
        /// Queries the repository on every read. Exactly one account gives true. Zero or several
        /// accounts give false, and a null list gives null.
        /// </summary>
        public static bool? IsSingleUser
        {
            get
            {
                var availableAccounts = GetAvailableAccounts();

                if (availableAccounts == null)
                {
                    return null;
                }

                if (availableAccounts.Count() == 1)
                {
                    return true;
                }

                return false;
            }
        }
        #endregion

        #region Sync parameters

        /// <summary>
        /// Unlike the private refresh methods, which always read the peer type, the caller chooses
        /// the parameter type here.
        /// </summary>
        public static SyncParameterItem GetSyncParameterValue(SyncParametersIdentifiers identifier, SyncParameterType parameterType)
        {
            lock (locker)
            {
                return BriverenAppRepository.GetSyncParameterValue(identifier, parameterType);
            }
        }

        #endregion Sync parameters

        /// <summary>
        /// The filter defaults to null and is passed on unchanged, so how it matches is decided by
        /// the repository.
        /// </summary>
        public static string[] GetTripNamesForAutocomplete(string filter = null)
        {
            lock (locker)
            {
                return BriverenAppRepository.GetTripNamesForAutocomplete(filter);
            }
        }

        #region Trip map calculations

        /// <summary>
        /// Returns default(TrackPoint) when the group is null, it has no track with a valid
        /// position, or that track has no points. Otherwise it takes the first point in stored
        /// order that has data and is not flagged ProbablyFake. Unlike the WithPosition variant, it
        /// does not require coordinates and does not sort by time.
        /// </summary>
        public static TrackPoint GetTrackGroupFirstTrackPoint(TrackGroup trackGroup)
        {
            lock (locker)
            {
                TrackPoint trackPoint = default(TrackPoint);

                if (trackGroup == null)
                {
                    return trackPoint;
                }

                // We always return a track point from the first track to draw on the map
                var track = trackGroup.FirstTrackWithValidPosition;

                if (track == null)
                {
                    return trackPoint;
                }

                var dataSet = BriverenAppRepository.GetTrackPoints(track.TrackId);
                if (dataSet == null || dataSet.TrackPointsList.Count == 0)
                {
                    trackPoint = default(TrackPoint);
                }
                else
                {
                    trackPoint = dataSet.TrackPointsList
                                        .Where(tp => tp.HasData && tp.PositionState != PositionStateFlags.ProbablyFake)
                                        .FirstOrDefault();
                }

                return trackPoint;
            }
        }

        /// <summary>
        /// Only the first track with a valid position is searched, so a point in a later track is
        /// never returned even when this track has no point with coordinates. In that case
        /// FirstOrDefault yields default(TrackPoint).
        /// </summary>
        public static TrackPoint GetTrackGroupFirstTrackPointWithPosition(TrackGroup trackGroup)
        {
            lock (locker)
            {
                TrackPoint trackPoint = default(TrackPoint);

                if (trackGroup == null)
                {
                    return trackPoint;
                }

                // We always return a track point from the first track to draw on the map
                var track = trackGroup.FirstTrackWithValidPosition;

                if (track == null)
                {
                    return trackPoint;
                }

                var dataSet = BriverenAppRepository.GetTrackPoints(track.TrackId);
                if (dataSet == null || dataSet.TrackPointsList.Count == 0)
                {
                    trackPoint = default(TrackPoint);
                }
                else
                {
                    // Only points with coordinates are considered. They are ordered by recording
                    // time, so the earliest recorded point wins regardless of list order.
                    trackPoint = dataSet.TrackPointsList
                                    .Where(tp => tp.HasData && tp.PositionState != PositionStateFlags.ProbablyFake && tp.HasLatLon())
                                    .OrderBy(tp => tp.RecordedOnUtc)
                                    .FirstOrDefault();
                }

                return trackPoint;
            }
        }

        /// <summary>
        /// LastOrDefault follows stored list order, not recording time, and it accepts points
        /// without coordinates. It searches only the last track with a valid position.
        /// </summary>
        public static TrackPoint GetTrackGroupLastTrackPoint(TrackGroup trackGroup)
        {
            lock (locker)
            {
                TrackPoint trackPoint = default(TrackPoint);

                if (trackGroup == null)
                {
                    return trackPoint;
                }

                // We always return a track point from the last track to draw on the map
                var track = trackGroup.LastTrackWithValidPosition;

                if (track == null)
                {
                    return trackPoint;
                }

                var dataSet = BriverenAppRepository.GetTrackPoints(track.TrackId);
                if (dataSet == null || dataSet.TrackPointsList.Count == 0)
                {
                    trackPoint = default(TrackPoint);
                }
                else
                {
                    trackPoint = dataSet.TrackPointsList
                                        .Where(tp => tp.HasData && tp.PositionState != PositionStateFlags.ProbablyFake)
                                        .LastOrDefault();
                }

                return trackPoint;
            }
        }

        /// <summary>
        /// This mirrors GetTrackGroupFirstTrackPointWithPosition on the group's last track with a
        /// valid position. It returns default(TrackPoint) for a null group, a missing track, an
        /// empty point list, or when no point has data, is not flagged ProbablyFake, and has
        /// coordinates.
        /// </summary>
        public static TrackPoint GetTrackGroupLastTrackPointWithPosition(TrackGroup trackGroup)
        {
            lock (locker)
            {
                TrackPoint trackPoint = default(TrackPoint);

                if (trackGroup == null)
                {
                    return trackPoint;
                }

                // We always return a track point from the last track to draw on the map
                var track = trackGroup.LastTrackWithValidPosition;

                if (track == null)
                {
                    return trackPoint;
                }

                var dataSet = BriverenAppRepository.GetTrackPoints(track.TrackId);
                if (dataSet == null || dataSet.TrackPointsList.Count == 0)
                {
                    trackPoint = default(TrackPoint);
                }
                else
                {
                    // Descending order picks the most recently recorded point that has
                    // coordinates.
                    trackPoint = dataSet.TrackPointsList
                                    .Where(tp => tp.HasData && tp.PositionState != PositionStateFlags.ProbablyFake && tp.HasLatLon())
                                    .OrderByDescending(tp => tp.RecordedOnUtc)
                                    .FirstOrDefault();
                }

                return trackPoint;
            }
        }
        #endregion Trip map calculations
    }
}
