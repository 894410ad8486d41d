// The stand-in (replacement) of the trip service back end: the trip book, tracking and expenses it stores and answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Briveren.BriverenServer.Messages;
using Briveren.Cyradex;
using Briveren.Data.General;
using Briveren.ServerBase.Messages;

namespace TripServer
{
    /// <summary>
    /// Applies what one installation sends (live tracking, trip-book changes, expenses, odometer
    /// calibrations, settings) to the stored state and answers its requests. Callers hold the
    /// state's lock.
    /// </summary>
    public class TripBook
    {
        /// <summary>
        /// How many of the newest trip groups answer the initial "from now" request; older ones
        /// come by paging.
        /// </summary>
        public const int FromNowCount = 100;

        /// <summary>
        /// The client's value for "no position" in track start and end messages.
        /// </summary>
        private const int NoCoordinate = -999999999;

        private readonly StoreState state;
        private readonly SessionRecord session;
        private readonly long installationId;

        public TripBook(StoreState state, SessionRecord session, long installationId)
        {
            this.state = state;
            this.session = session;
            this.installationId = installationId;
        }

        /// <summary>
        /// True when the message changed master data other connections have to receive.
        /// </summary>
        public bool MasterDataChanged { get; private set; }

        private InstallationRecord Installation { get { return state.Installation(installationId); } }

        /// <summary>
        /// Applies one message; the answers to requests are added to <paramref name="pushes"/>.
        /// </summary>
        public void Apply(MessageBase message, List<MessageBase> pushes)
        {
            PropertyInfo version = message.GetType().GetProperty("Version");
            if (version != null && message.SerializedType >= 600 && message.SerializedType < 700)
            {
                Installation.LastChangeVersion = Math.Max(Installation.LastChangeVersion, (int)version.GetValue(message));
                ApplyChange(message);
                state.TripBookVersion++;
                return;
            }

            switch (message)
            {
                case MessageTrackStart m: TrackStart(m); break;
                case MessageTrackingStatusWithPosition m: TrackPoint(m.ClientTrackId, m.RecordedOnSutc, true, m); break;
                case MessageTrackingStatusWithoutPosition m: TrackPoint(m.ClientTrackId, m.RecordedOnSutc, false, m); break;
                case MessageTrackEnd m: TrackEnd(m); break;
                case MessageTrackUnknownToClient m: state.Installations[installationId] = new InstallationRecord { LastChangeVersion = Installation.LastChangeVersion }; break;
                case MessageTrackStartGeocodingUpdate m: SetAddress(state.TrackOf(installationId, m.ClientTrackId), true, m.LongAddress, m.ShortAddress, m.SerializedReverseGeocoding); break;
                case MessageTrackEndGeocodingUpdate m: SetAddress(state.TrackOf(installationId, m.ClientTrackId), false, m.LongAddress, m.ShortAddress, m.SerializedReverseGeocoding); break;
                case MessageTrackGroupOdometerStartAdjustment m: ApplyChange(new MessageTripBookSyncTrackGroupOdometerStartAdjustment { TrackGroupId = m.TrackGroupId, Odometer = m.Odometer, UpdatedOnSutc = m.UpdatedOnSutc }); break;
                case MessageTrackGroupOdometerEndAdjustment m: ApplyChange(new MessageTripBookSyncTrackGroupOdometerEndAdjustment { TrackGroupId = m.TrackGroupId, Odometer = m.Odometer, UpdatedOnSutc = m.UpdatedOnSutc }); break;
                case MessageClientOdometerSynchronisation m: Calibrate(m); break;
                case MessageCompanySettingsUpdated m: CompanySettings(m); break;
                case MessageRequestMyTrackGroupsFromNow m:
                    AnswerTrackGroups(m.RequestId, Ordered().Take(FromNowCount), true, pushes);
                    pushes.Add(new MessageRequestMyTrackGroupsFromNowResponded { RequestId = m.RequestId });
                    break;
                case MessageRequestMyTrackGroups m:
                    AnswerTrackGroups(m.RequestId, Ordered().Where(g => StartOf(g) <= m.ToTimeSutc).Take(m.Count), false, pushes);
                    pushes.Add(new MessageRequestMyTrackGroupsResponded { RequestId = m.RequestId, ToTimeSutc = m.ToTimeSutc, Count = m.Count });
                    break;
                case MessageRequestTrackGroupSharingChange m: Share(m, pushes); break;
                case MessageRequestAllMyExpenses m:
                    foreach (MessageRequestResponseExpenseSync e in state.Expenses)
                    {
                        e.RequestId = m.RequestId;
                        e.ValidToVersion = state.TripBookVersion;
                        pushes.Add(e);
                    }
                    pushes.Add(new MessageRequestAllMyExpensesResponded { RequestId = m.RequestId });
                    break;
                case MessageRequestUpdateMeWithConsumptionForExpense m:
                    pushes.Add(Consumption(m.RequestId, m.ExpenseId));
                    pushes.Add(new MessageRequestUpdateMeWithConsumptionForExpenseResponded { RequestId = m.RequestId, ExpenseId = m.ExpenseId });
                    break;
                case MessageRequestUpdateMyVehicleServiceSchedule m:
                    pushes.Add(ServiceSchedule(m));
                    pushes.Add(new MessageRequestUpdateMyVehicleServiceScheduleResponded { RequestId = m.RequestId, AssetId = m.AssetId, VehicleServiceAttributeValueId = m.VehicleServiceAttributeValueId });
                    break;
            }
        }

        #region Live tracking

        private void TrackStart(MessageTrackStart m)
        {
            MessageRequestResponseTrackGroupInfoSync group = state.Group(m.TrackGroupId);
            if (group == null)
            {
                group = new MessageRequestResponseTrackGroupInfoSync
                {
                    TrackGroupId = m.TrackGroupId, AccountClientId = session.AccountClientId, InstallationId = installationId, Platform = session.Platform,
                    Name = m.Name, NameUpdatedOnSutc = m.TrackTime, Permission = m.Permission, PermissionUpdatedOnSutc = m.TrackTime,
                    AttributeValues = m.AttributeValues ?? new int[0], AttributesUpdatedOnSutc = m.TrackTime, TrackOrigin = m.TrackOrigin,
                    StartReason = m.StartReason, StartReasonInfo = m.StartReasonInfo, DistanceAdjustedOnSutc = m.TrackTime
                };
                state.Groups.Add(group);
            }

            TrackRecord record = state.TrackOf(installationId, (int)m.ClientTrackId);
            if (record == null)
            {
                record = new TrackRecord { Track = new MessageRequestResponseTrackSync { ServerTrackId = ++state.LastServerTrackId, ClientTrackId = (int)m.ClientTrackId, InstallationId = installationId } };
                state.Tracks.Add(record);
            }
            MessageRequestResponseTrackSync t = record.Track;
            t.Platform = session.Platform;
            t.TrackGroupId = m.TrackGroupId;
            t.TrackOrigin = m.TrackOrigin;
            t.AssetId = m.AssetId == 0 ? (int?)null : m.AssetId;
            t.StartedOnSutc = m.TrackTime;
            t.FinishedOnSutc = Math.Max(t.FinishedOnSutc, m.TrackTime);
            t.OdometerStart = m.Odometer;
            if (m.X != NoCoordinate && m.Y != NoCoordinate)
            {
                t.XFrom = m.X;
                t.YFrom = m.Y;
                Extend(t, m.X, m.Y);
            }
            SetAddress(record, true, m.LongAddress, m.ShortAddress, m.SerializedReverseGeocoding);

            Installation.LastTrackId = (int)m.ClientTrackId;
            Installation.LastTrackClosed = false;
            Installation.LastPointRecordedOnSutc = 0;
            Odometer(t.AssetId, m.Odometer, m.TrackTime);
            state.TripBookVersion++;
        }

        private void TrackPoint(int clientTrackId, int recordedOnSutc, bool hasPosition, MessageBase m)
        {
            TrackRecord record = state.TrackOf(installationId, clientTrackId);
            if (record != null && !record.Points.Any(p => p.Point.RecordedOnSutc == recordedOnSutc))
            {
                var point = new MessageRequestResponseTrackingStatusSyncWithPosition { ServerTrackId = record.Track.ServerTrackId };
                CopyMatching(m, point);
                if (point.Altitude == short.MaxValue)
                {
                    point.Altitude = null;
                }
                record.Points.Add(new PointRecord { HasPosition = hasPosition, Point = point });
                record.Track.FinishedOnSutc = Math.Max(record.Track.FinishedOnSutc, recordedOnSutc);
                if (hasPosition)
                {
                    Extend(record.Track, point.X, point.Y);
                }
                state.TripBookVersion++;
            }

            Installation.LastTrackId = clientTrackId;
            Installation.LastTrackClosed = false;
            Installation.LastPointRecordedOnSutc = recordedOnSutc;
        }

        private void TrackEnd(MessageTrackEnd m)
        {
            TrackRecord record = state.TrackOf(installationId, (int)m.ClientTrackId);
            if (record != null)
            {
                MessageRequestResponseTrackSync t = record.Track;
                t.FinishedOnSutc = m.TrackTime;
                t.EndCutReason = m.EndCutReason;
                t.Duration = (int)m.Duration;
                t.TrackLength = (int)m.Length;
                t.AverageSpeed = m.AverageSpeed;
                t.MinSpeed = m.MinSpeed;
                t.MaxSpeed = m.MaxSpeed;
                t.AverageAlt = m.AverageAlt;
                t.DownAlt = (ushort)m.DownAlt;
                t.UpAlt = (ushort)m.UpAlt;
                t.MinAlt = m.MinAlt;
                t.MaxAlt = m.MaxAlt;
                t.OdometerEnd = m.Odometer;
                t.IsClosed = true;
                if (m.X != NoCoordinate && m.Y != NoCoordinate)
                {
                    t.XTo = m.X;
                    t.YTo = m.Y;
                    Extend(t, m.X, m.Y);
                }
                SetAddress(record, false, m.LongAddress, m.ShortAddress, m.SerializedReverseGeocoding);

                MessageRequestResponseTrackGroupInfoSync group = state.Group(t.TrackGroupId);
                if (group != null)
                {
                    group.StopReason = m.StopReason;
                    group.StopReasonInfo = m.StopReasonInfo;
                }
                Odometer(t.AssetId, m.Odometer, m.TrackTime);
                state.TripBookVersion++;
            }

            Installation.LastTrackId = (int)m.ClientTrackId;
            Installation.LastTrackClosed = true;
        }

        private static void Extend(MessageRequestResponseTrackSync t, int x, int y)
        {
            bool first = t.LeftBoundary == 0 && t.RightBoundary == 0 && t.TopBoundary == 0 && t.BottomBoundary == 0;
            t.LeftBoundary = first ? x : Math.Min(t.LeftBoundary, x);
            t.RightBoundary = first ? x : Math.Max(t.RightBoundary, x);
            t.BottomBoundary = first ? y : Math.Min(t.BottomBoundary, y);
            t.TopBoundary = first ? y : Math.Max(t.TopBoundary, y);
        }

        private static void SetAddress(TrackRecord record, bool from, string longAddress, string shortAddress, string serialized)
        {
            if (record == null || (string.IsNullOrEmpty(longAddress) && string.IsNullOrEmpty(serialized)))
            {
                return;
            }
            if (from)
            {
                record.Track.LongAddressFrom = longAddress;
                record.Track.ShortAddressFrom = shortAddress;
                record.Track.SerializedReverseGeocodingFrom = serialized;
            }
            else
            {
                record.Track.LongAddressTo = longAddress;
                record.Track.ShortAddressTo = shortAddress;
                record.Track.SerializedReverseGeocodingTo = serialized;
            }
        }

        #endregion

        #region Vehicles and settings

        /// <summary>
        /// A vehicle's odometer follows the newest reading (track start or end, manual
        /// calibration); each change raises its sync version so clients receive it.
        /// </summary>
        private void Odometer(int? assetId, long odometer, int onSutc)
        {
            VehicleRecord vehicle = state.Vehicles.FirstOrDefault(v => v.AssetId == assetId);
            if (vehicle == null || odometer <= 0 || onSutc < vehicle.OdometerUpdatedOnSutc || odometer == vehicle.Odometer)
            {
                return;
            }
            vehicle.Odometer = odometer;
            vehicle.OdometerUpdatedOnSutc = onSutc;
            vehicle.SyncVersion = state.AssetsVersion + 1;
            MasterDataChanged = true;
        }

        private void Calibrate(MessageClientOdometerSynchronisation m)
        {
            state.Calibrations.Add(m);
            Odometer(m.AssetId, m.OdometerValue, m.SyncTime);
        }

        private void CompanySettings(MessageCompanySettingsUpdated m)
        {
            CompanyRecord company = state.Company;
            if (m.CurrencySettingsChangedOnSutc > company.SettingsChangedOnSutc)
            {
                company.SettingsChangedOnSutc = m.CurrencySettingsChangedOnSutc;
                company.CurrencySymbol = m.CurrencySymbol;
                company.CurrencyFormat = (CurrencyFormat)m.CurrencyFormatId;
                company.MoneyNumberFormat = (DecimalNumberFormat)m.MoneyNumberFormatId;
                MasterDataChanged = true;
            }
        }

        #endregion

        #region Trip-book changes

        /// <summary>
        /// Applies one trip-book change (types 600-638) to the stored group, track or expense.
        /// </summary>
        private void ApplyChange(MessageBase message)
        {
            switch (message)
            {
                case MessageTripBookSyncTrackGroupNameChange m: Group(m.TrackGroupId, g => { g.Name = m.Name; g.NameUpdatedOnSutc = m.UpdatedOnSutc; }); break;
                case MessageTripBookSyncTrackGroupMovedToTrash m: Group(m.TrackGroupId, g => { g.IsInTrash = true; g.IsInTrashUpdatedOnSutc = m.UpdatedOnSutc; }); break;
                case MessageTripBookSyncTrackGroupAttributesUpdated m: Group(m.TrackGroupId, g => { g.AttributeValues = m.AttributeValues; g.AttributesUpdatedOnSutc = m.UpdatedOnSutc; }); break;
                case MessageTripBookSyncTrackGroupPermissionChanged m: Group(m.TrackGroupId, g => { g.Permission = m.Permission; g.PermissionUpdatedOnSutc = m.UpdatedOnSutc; }); break;
                case MessageTripBookSyncTrackGroupCustomAddressFromChanged m: Group(m.TrackGroupId, g => { g.CustomAddressFrom = m.CustomAddress; g.CustomAddressFromUpdatedOnSutc = m.UpdatedOnSutc; }); break;
                case MessageTripBookSyncTrackGroupCustomAddressToChanged m: Group(m.TrackGroupId, g => { g.CustomAddressTo = m.CustomAddress; g.CustomAddressToUpdatedOnSutc = m.UpdatedOnSutc; }); break;
                case MessageTripBookSyncTrackGroupOdometerStartAdjustment m: Group(m.TrackGroupId, g => { g.OdometerStartAdjustment = m.Odometer; g.OdometerStartAdjustmentUpdatedOnSutc = m.UpdatedOnSutc; }); break;
                case MessageTripBookSyncTrackGroupOdometerEndAdjustment m: Group(m.TrackGroupId, g => { g.OdometerEndAdjustment = m.Odometer; g.OdometerEndAdjustmentUpdatedOnSutc = m.UpdatedOnSutc; }); break;
                case MessageTripBookSyncTrackGroupDistanceAdjustmentChange m: Group(m.TrackGroupId, g => { g.DistanceAdjustment = m.DistanceAdjustment; g.DistanceAdjustedOnSutc = m.DistanceAdjustmentUpdatedOnSutc; }); break;
                case MessageTripBookSyncTrackStartGeocodingUpdate m: SetAddress(state.Tracks.FirstOrDefault(t => t.Track.ServerTrackId == m.TrackId), true, m.LongAddress, m.ShortAddress, m.SerializedReverseGeocoding); break;
                case MessageTripBookSyncTrackEndGeocodingUpdate m: SetAddress(state.Tracks.FirstOrDefault(t => t.Track.ServerTrackId == m.TrackId), false, m.LongAddress, m.ShortAddress, m.SerializedReverseGeocoding); break;
                case MessageTripBookSyncTrackStartGeocodingUpdateFromClient m: SetAddress(state.TrackOf(installationId, m.ClientTrackId), true, m.LongAddress, m.ShortAddress, m.SerializedReverseGeocoding); break;
                case MessageTripBookSyncTrackEndGeocodingUpdateFromClient m: SetAddress(state.TrackOf(installationId, m.ClientTrackId), false, m.LongAddress, m.ShortAddress, m.SerializedReverseGeocoding); break;
                case MessageTripBookSyncNewManualTrackGroup m: ManualTrackGroup(m); break;
                case MessageTripBookSyncSetNonGpsTrackGroupStartPosition m: Track(m.TrackGroupId, true, t => { t.XFrom = m.IsPositionNull ? (int?)null : m.X; t.YFrom = m.IsPositionNull ? (int?)null : m.Y; }); break;
                case MessageTripBookSyncSetNonGpsTrackGroupEndPosition m: Track(m.TrackGroupId, false, t => { t.XTo = m.IsPositionNull ? (int?)null : m.X; t.YTo = m.IsPositionNull ? (int?)null : m.Y; }); break;
                case MessageTripBookSyncSetNonGpsTrackGroupStartGeocoding m: Track(m.TrackGroupId, true, t => { t.LongAddressFrom = m.LongAddress; t.ShortAddressFrom = m.ShortAddress; t.SerializedReverseGeocodingFrom = m.SerializedReverseGeocoding; }); break;
                case MessageTripBookSyncSetNonGpsTrackGroupEndGeocoding m: Track(m.TrackGroupId, false, t => { t.LongAddressTo = m.LongAddress; t.ShortAddressTo = m.ShortAddress; t.SerializedReverseGeocodingTo = m.SerializedReverseGeocoding; }); break;
                case MessageTripBookSyncNewExpenseAdded m:
                    if (state.Expense(m.ExpenseId) == null)
                    {
                        var expense = new MessageRequestResponseExpenseSync();
                        CopyMatching(m, expense);
                        state.Expenses.Add(expense);
                    }
                    break;
                case MessageTripBookExpenseCostUpdated m:
                    Expense(m.ExpenseId, m, e => { e.TotalCostUpdatedOnSutc = m.TotalCostBmUpdatedOnSutc; e.CostPerUnitUpdatedOnSutc = m.CostPerUnitDmUpdatedOnSutc; });
                    break;
                case MessageTripBookSyncExpenseAttributesUpdated m: Expense(m.ExpenseId, m, e => e.AttributeValuesUpdatedOnSutc = m.UpdatedOnSutc); break;
                case MessageTripBookSyncPrecalculatedConsumptionColumnsUpdated m: Expense(m.ExpenseId, m, e => e.PrecalculatedConsumptionColumnsUpdatedOnSutc = m.UpdatedOnSutc); break;
                default:
                    // The other expense changes (628-635, 637) name their fields as the stored
                    // expense does.
                    PropertyInfo expenseId = message.GetType().GetProperty("ExpenseId");
                    if (expenseId != null)
                    {
                        Expense((Guid)expenseId.GetValue(message), message, e => { });
                    }
                    break;
            }
        }

        private void Group(Guid trackGroupId, Action<MessageRequestResponseTrackGroupInfoSync> change)
        {
            MessageRequestResponseTrackGroupInfoSync group = state.Group(trackGroupId);
            if (group != null)
            {
                change(group);
            }
        }

        /// <summary>
        /// Changes the first (or last) track of a group.
        /// </summary>
        private void Track(Guid trackGroupId, bool first, Action<MessageRequestResponseTrackSync> change)
        {
            var tracks = TracksOf(trackGroupId).ToList();
            if (tracks.Count > 0)
            {
                change(first ? tracks.First().Track : tracks.Last().Track);
            }
        }

        private void Expense(Guid expenseId, MessageBase change, Action<MessageRequestResponseExpenseSync> rest)
        {
            MessageRequestResponseExpenseSync expense = state.Expense(expenseId);
            if (expense != null)
            {
                CopyMatching(change, expense);
                rest(expense);
            }
        }

        private void ManualTrackGroup(MessageTripBookSyncNewManualTrackGroup m)
        {
            if (state.Group(m.TrackGroupId) != null)
            {
                return;
            }
            state.Groups.Add(new MessageRequestResponseTrackGroupInfoSync
            {
                TrackGroupId = m.TrackGroupId, AccountClientId = session.AccountClientId, InstallationId = m.InstallationId, Platform = m.Platform,
                Name = m.Name, NameUpdatedOnSutc = m.Time, Permission = m.Permission, PermissionUpdatedOnSutc = m.Time,
                CustomAddressFrom = m.CustomAddressFrom, CustomAddressFromUpdatedOnSutc = m.CustomAddressFrom == null ? (int?)null : m.Time,
                CustomAddressTo = m.CustomAddressTo, CustomAddressToUpdatedOnSutc = m.CustomAddressTo == null ? (int?)null : m.Time,
                AttributeValues = m.AttributeValues ?? new int[0], AttributesUpdatedOnSutc = m.Time, TrackOrigin = m.TrackOrigin, DistanceAdjustedOnSutc = m.Time
            });
            var track = new MessageRequestResponseTrackSync
            {
                ServerTrackId = ++state.LastServerTrackId, InstallationId = m.InstallationId, Platform = m.Platform, TrackGroupId = m.TrackGroupId,
                TrackOrigin = m.TrackOrigin, AssetId = m.AssetId, StartedOnSutc = m.StartedOnSutc, FinishedOnSutc = m.FinishedOnSutc,
                Duration = m.FinishedOnSutc - m.StartedOnSutc, OdometerStart = m.OdometerStart, OdometerEnd = m.OdometerEnd,
                XFrom = m.XFrom, YFrom = m.YFrom, XTo = m.XTo, YTo = m.YTo, TrackLength = m.TrackLength ?? 0, IsClosed = true
            };
            state.Tracks.Add(new TrackRecord { Track = track });
            if (m.OdometerEnd.HasValue)
            {
                Odometer(m.AssetId, m.OdometerEnd.Value, m.FinishedOnSutc);
            }
        }

        #endregion

        #region Requests

        private IEnumerable<TrackRecord> TracksOf(Guid trackGroupId)
        {
            return state.Tracks.Where(t => t.Track.TrackGroupId == trackGroupId).OrderBy(t => t.Track.StartedOnSutc);
        }

        private int StartOf(MessageRequestResponseTrackGroupInfoSync group)
        {
            return TracksOf(group.TrackGroupId).Select(t => t.Track.StartedOnSutc).DefaultIfEmpty(0).Min();
        }

        /// <summary>
        /// The groups with at least one track, newest first.
        /// </summary>
        private IEnumerable<MessageRequestResponseTrackGroupInfoSync> Ordered()
        {
            return state.Groups.Where(g => TracksOf(g.TrackGroupId).Any()).OrderByDescending(StartOf);
        }

        /// <summary>
        /// Each group, then exactly as many tracks as its TracksCount says and the points of the
        /// tracks other installations recorded. An empty initial answer is TripBookEmpty with the
        /// current version, which the client stores as received.
        /// </summary>
        private void AnswerTrackGroups(Guid requestId, IEnumerable<MessageRequestResponseTrackGroupInfoSync> groups, bool fromNow, List<MessageBase> pushes)
        {
            int count = 0;
            foreach (MessageRequestResponseTrackGroupInfoSync group in groups)
            {
                var tracks = TracksOf(group.TrackGroupId).ToList();
                group.RequestId = requestId;
                group.ValidToVersion = state.TripBookVersion;
                group.TracksCount = (ushort)tracks.Count;
                pushes.Add(group);
                foreach (TrackRecord track in tracks)
                {
                    track.Track.RequestId = requestId;
                    track.Track.ValidToVersion = state.TripBookVersion;
                    pushes.Add(track.Track);
                    if (track.Track.InstallationId != installationId)
                    {
                        pushes.AddRange(track.Points.Select(p => Point(requestId, p)));
                    }
                }
                count++;
            }
            if (count == 0 && fromNow)
            {
                pushes.Add(new MessageRequestResponseTripBookEmpty { RequestId = requestId, ValidToVersion = state.TripBookVersion });
            }
        }

        private MessageBase Point(Guid requestId, PointRecord record)
        {
            record.Point.RequestId = requestId;
            record.Point.ValidToVersion = state.TripBookVersion;
            if (record.HasPosition)
            {
                return record.Point;
            }
            var point = new MessageRequestResponseTrackingStatusSyncWithoutPosition();
            CopyMatching(record.Point, point);
            point.RequestId = requestId;
            return point;
        }

        /// <summary>
        /// Shares a group (a new token) when the account's billing is premium, or stops sharing;
        /// the answer always carries the group's sharing state as stored.
        /// </summary>
        private void Share(MessageRequestTrackGroupSharingChange m, List<MessageBase> pushes)
        {
            MessageRequestResponseTrackGroupInfoSync group = state.Group(m.TrackGroupId);
            if (group != null && m.IsShareRequest && state.IsPremium)
            {
                group.ShareToken = Guid.NewGuid();
                group.LastShareOnSutc = Time.Now;
                group.LastShareByAccountId = state.Account.AccountId;
                state.TripBookVersion++;
            }
            else if (group != null && !m.IsShareRequest && group.ShareToken.HasValue)
            {
                group.ShareToken = null;
                group.LastUnshareOnSutc = Time.Now;
                group.LastUnshareByAccountId = state.Account.AccountId;
                state.TripBookVersion++;
            }
            pushes.Add(new MessageRequestResponseTrackGroupSharingInfo
            {
                RequestId = m.RequestId, TrackGroupId = m.TrackGroupId, ShareToken = group == null ? null : group.ShareToken,
                LastShareOnSutc = group == null ? null : group.LastShareOnSutc, LastShareByAccountId = group == null ? null : group.LastShareByAccountId,
                LastUnshareOnSutc = group == null ? null : group.LastUnshareOnSutc, LastUnshareByAccountId = group == null ? null : group.LastUnshareByAccountId
            });
            pushes.Add(new MessageRequestTrackGroupSharingChangeResponded { RequestId = m.RequestId, TrackGroupId = m.TrackGroupId, IsShareRequest = m.IsShareRequest });
        }

        /// <summary>
        /// The consumption columns of a fuel-up: distance since the previous fuel-up, and litres,
        /// distance and cost since the previous full tank (when this one fills the tank and no
        /// fuel-up between was missed).
        /// </summary>
        private MessageBase Consumption(Guid requestId, Guid expenseId)
        {
            MessageRequestResponseExpenseSync expense = state.Expense(expenseId);
            if (expense == null)
            {
                return new MessageRequestResponseExpenseConsumptionUpdate { RequestId = requestId, ExpenseId = expenseId, ExpenseIsUnknownToServer = true };
            }
            var earlier = state.Expenses
                .Where(e => e.ExpenseType == ExpenseType.FuelUp && !e.IsInTrash && e.AssetId == expense.AssetId && e.Odometer.HasValue && e.Odometer < expense.Odometer)
                .OrderByDescending(e => e.Odometer).ToList();
            if (earlier.Count > 0)
            {
                expense.DistanceSinceLastFillUp = (int)(expense.Odometer - earlier[0].Odometer);
            }
            int full = earlier.FindIndex(e => !e.IsPartialFillUp);
            bool missed = expense.MissedPreviousFillUp || earlier.Take(Math.Max(full, 0)).Any(e => e.MissedPreviousFillUp);
            if (!expense.IsPartialFillUp && full >= 0 && !missed)
            {
                var span = earlier.Take(full).Concat(new[] { expense }).ToList();
                expense.LitersSinceLastFullTank = span.Sum(e => e.UnitCount);
                expense.DistanceSinceLastFullTank = (int)(expense.Odometer - earlier[full].Odometer);
                expense.TotalCostSinceLastFullTankBm = span.Sum(e => e.TotalCostBm);
            }
            expense.PrecalculatedConsumptionColumnsUpdatedOnSutc = Time.Now;
            return new MessageRequestResponseExpenseConsumptionUpdate
            {
                RequestId = requestId, ExpenseId = expenseId, LitersSinceLastFullTank = expense.LitersSinceLastFullTank,
                DistanceSinceLastFullTank = expense.DistanceSinceLastFullTank, DistanceSinceLastFillUp = expense.DistanceSinceLastFillUp,
                TotalCostSinceLastFullTankBm = expense.TotalCostSinceLastFullTankBm,
                PrecalculatedConsumptionColumnsUpdatedOnSutc = expense.PrecalculatedConsumptionColumnsUpdatedOnSutc
            };
        }

        /// <summary>
        /// The last service of a kind on a vehicle; the server keeps no service intervals, so no
        /// next service is named.
        /// </summary>
        private MessageBase ServiceSchedule(MessageRequestUpdateMyVehicleServiceSchedule m)
        {
            MessageRequestResponseExpenseSync last = state.Expenses
                .Where(e => e.ExpenseType == ExpenseType.Service && !e.IsInTrash && e.AssetId == m.AssetId && e.AttributeValues != null && e.AttributeValues.Contains(m.VehicleServiceAttributeValueId))
                .OrderByDescending(e => e.SpentOnSutc).FirstOrDefault();
            return new MessageRequestResponseVehicleServiceScheduleUpdate
            {
                RequestId = m.RequestId, AssetId = m.AssetId, VehicleServiceAttributeValueId = m.VehicleServiceAttributeValueId,
                LastServiceExpenseId = last == null ? (Guid?)null : last.ExpenseId, LastServiceOnSutc = last == null ? (int?)null : last.SpentOnSutc,
                LastServiceOnOdometer = last == null ? null : last.Odometer, UpdatedOnSutc = Time.Now
            };
        }

        #endregion

        private static readonly HashSet<string> notCopied = new HashSet<string> { "Time", "Version", "RequestId", "ValidToVersion" };

        /// <summary>
        /// Copies the properties two message classes share by name and type (the message formats
        /// name the same field alike), except the message's own bookkeeping.
        /// </summary>
        public static void CopyMatching(object from, object to)
        {
            foreach (PropertyInfo source in from.GetType().GetProperties())
            {
                PropertyInfo target = to.GetType().GetProperty(source.Name);
                if (target == null || !target.CanWrite || !source.CanRead || notCopied.Contains(source.Name))
                {
                    continue;
                }
                Type sourceType = Nullable.GetUnderlyingType(source.PropertyType) ?? source.PropertyType;
                Type targetType = Nullable.GetUnderlyingType(target.PropertyType) ?? target.PropertyType;
                if (sourceType == targetType)
                {
                    target.SetValue(to, source.GetValue(from));
                }
            }
        }
    }
}
