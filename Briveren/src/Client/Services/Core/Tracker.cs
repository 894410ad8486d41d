/*
 * Records movement as a series of tracks, driven by periodic heartbeats. Start reloads the last
 * measured track from the repository. A one-shot Timer then calls DoHeartBeat about once per
 * HeartBeatInterval, and each heartbeat builds a TrackPoint from the location watcher and device
 * information. For GPS track groups the heartbeat adds the step distance (stretched on turns) and
 * updates the track statistics, then asks IsCutNeeded whether to close the track and start a new
 * one or just store the point. Public calls and heartbeats take mainOperationsLock, and changes to
 * the current track also take the static currentTrackLock.
 */
using System;
using System.Linq;
using System.Threading;
using Briveren.Client.Data.Model;
using Briveren.Client.Data.Serializers;
using Briveren.Client.Services.Logging;
using Briveren.Client.Services.Services;
using Briveren.Data.Tracking;
using Briveren.Cyradex;
using Briveren.Client.PlatformSpecific.Abstract;
using Briveren.Client.Services.Db;
using Briveren.Data.General;
using Briveren.Client.Data.General;
using Briveren.CloudPlatform;

namespace Briveren.Client.Services.Core
{
    /// <summary>
    /// Holds one tracking session: the current track, its group and asset, the in-memory points,
    /// and the counters and positions the cut and distance rules need between heartbeats.
    /// </summary>
    public class Tracker
    {
        #region delegates

        /// <summary>
        /// Raised after every completed heartbeat with the point just measured, whether or not that
        /// point was stored.
        /// </summary>
        public delegate void OnHeartBeatHandler(Tracker sender, TrackPoint point);

        public static event OnHeartBeatHandler OnHeartBeat;

        /// <summary>
        /// The delegate is copied to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot cause a null invocation. The other Fire
        /// helpers use the same pattern.
        /// </summary>
        private static void FireOnPointAdded(Tracker sender, TrackPoint point)
        {
            var handlers = OnPointAdded;
            if (handlers != null)
            {
                handlers(sender, point);
            }
        }

        public delegate void OnPointAddedHandler(Tracker sender, TrackPoint point);

        /// <summary>
        /// Raised by AddPointToCurrentTrack each time a point is appended to CurrentTrackPoints and
        /// written to the repository.
        /// </summary>
        public static event OnPointAddedHandler OnPointAdded;

        public delegate void OnNewTrackGroupHandler(Tracker sender, TrackGroup trackGroup);

        /// <summary>
        /// Raised by StartNewTrack, twice for each new track, after the track has been inserted and
        /// CurrentTrackGroup has been loaded or extended.
        /// </summary>
        public static event OnNewTrackGroupHandler OnNewTrackGroup;

        public delegate void OnNewTrackingStatusChangedHandler(bool stopped);

        /// <summary>
        /// Static and raised on every assignment to Stopped, including the constructor's initial
        /// true.
        /// </summary>
        public static event OnNewTrackingStatusChangedHandler OnNewTrackingStatusChanged;

        public delegate void OnStopRequestCompletedHandler();

        /// <summary>
        /// Unlike the other events, this one belongs to the instance rather than the class.
        /// </summary>
        public event OnStopRequestCompletedHandler OnStopRequestCompleted;

        private void FireOnStopRequestCompleted()
        {
            var handlers = OnStopRequestCompleted;
            if (handlers != null)
            {
                handlers();
            }
        }

        private void FireOnNewTrackGroup(Tracker sender, TrackGroup trackGroup)
        {
            var handlers = OnNewTrackGroup;
            if (handlers != null)
            {
                handlers(this, trackGroup);
            }
        }

        private void FireOnHeartBeat(TrackPoint point)
        {
            var handlers = OnHeartBeat;
            if (handlers != null)
            {
                handlers(this, point);
            }
        }

        private static void FireOnNewTrackingStatusChanged(bool stopped)
        {
            var handlers = OnNewTrackingStatusChanged;
            if (handlers != null)
            {
                handlers(stopped);
            }
        }

        #endregion

        #region public properties

        /// <summary>
        /// One-shot start data. GetTrackGroupIdForANewTrack takes a GUI group id from it, and
        /// ApplyStartParameters consumes it for a new GUI group and then sets it back to null.
        /// </summary>
        public TrackerStartEndPositionParameters? TrackerStartParameters { get; set; }

        /// <summary>
        /// Start and DoHeartBeat read this under mainOperationsLock. SetToStopped is the path that
        /// also halts the timer and the location watcher before setting it.
        /// </summary>
        public bool Stopped
        {
            get { return stopped; }

            set
            {
                stopped = value;
                FireOnNewTrackingStatusChanged(stopped);
            }
        }

        /// <summary>
        /// Target spacing between heartbeat starts. DoHeartBeat subtracts its own running time from
        /// this before scheduling the next one.
        /// </summary>
        private const int HeartBeatInterval = 1 * 1000; // in miliseconds
        /// <summary>
        /// Kept from Start until StartNewTrack copies it into a new group's TrackGroupInfo. It is
        /// then reset to Unknown so that later groups do not inherit it.
        /// </summary>
        private StartStopReason startReason;
        private string startReasonInfo;

        private bool stopped;

        /// <summary>
        /// Public so callers can order their own work against heartbeats. Every method here that
        /// holds both locks takes this one before currentTrackLock.
        /// </summary>
        public object mainOperationsLock = new object();
        /// <summary>
        /// Separate from mainOperationsLock so that ScheduleCutRequestOnParametersChange does not
        /// wait for a heartbeat in progress.
        /// </summary>
        private object externalCutRequestLock = new object();

        /// <summary>
        /// The setter also passes the group, including null, to BriverenRepositoryService.
        /// </summary>
        public TrackGroup CurrentTrackGroup {

            get { return currentTrackGroup; }

            set { 
                currentTrackGroup = value;
                BriverenRepositoryService.SetCurrentTrackGroupInstance(value);
            }
        }

        private TrackGroup currentTrackGroup;

        /// <summary>
        /// Static, so it is shared by every Tracker instance. Start, StartNewTrack and
        /// CloseCurrentTrack hold it while replacing or closing CurrentTrack.
        /// </summary>
        private static object currentTrackLock = new object();

        public Track CurrentTrack { 

            get { return currentTrack; }
            private set
            {
                currentTrack = value;
                BriverenRepositoryService.SetCurrentTrackInstance(value);
            }
        }

        private Track currentTrack;

        /// <summary>
        /// Point from the latest heartbeat. After Start resumes an open track, it is that track's
        /// last stored point until the first heartbeat runs.
        /// </summary>
        public TrackPoint CurrentPoint
        {
            get { return currentPoint; }
        }
        private TrackPoint currentPoint = null;
        
        public Asset CurrentAsset {get; private set;}

        /// <summary>
        /// Points of the current track held in memory. AddPointToCurrentTrack appends to it and
        /// passes the whole set to PutTrackPoints each time.
        /// </summary>
        public TrackPointsDataSet CurrentTrackPoints { get; private set; }
        
        #endregion

        #region private variables

        private Timer heartBeatTimer;
        /// <summary>
        /// The last two distinct positions, used together with the newest fix to measure turning in
        /// DoHeartBeat. They are cleared on Pause and CloseAndStop so a turn is never computed
        /// across a gap.
        /// </summary>
        private Position lastButOnePositionForCurves = null;
        private Position lastPositionForCurves = null;
        /// <summary>
        /// Newest point with a position in the current track, whether stored or not. Its
        /// DistanceFromStart is the base for the next step distance.
        /// </summary>
        private TrackPoint lastValidPointForCurrentTrack = null;
        /// <summary>
        /// Newest point actually written for the current track. It drives the 30 storage spacing in
        /// DoHeartBeat and the 600 inactivity cut.
        /// </summary>
        private TrackPoint lastStoredPointForCurrentTrack = null;
        /// <summary>
        /// Set by ScheduleCutRequestOnParametersChange and read and cleared once by IsCutNeeded,
        /// both under externalCutRequestLock.
        /// </summary>
        private bool externalCutRequest = false;
        /// <summary>
        /// Consecutive-heartbeat counters for the speed and missing-fix rules in
        /// IsPositionCutNeeded. ResetPositionCutCounters zeroes all four when a track closes.
        /// </summary>
        private int speedingUpHeartBeats = 0;
        private int slowingDownHeartBeats = 0;
        private int stoppingHeartBeats = 0;
        private int noPositionHeartBeats = 0;
        private AppEnvironmentService appEnvironmentService;
        private ILocationWatcher locationWatcher;
        private IDeviceInformation deviceInformation =  SimpleDependencyResolver.Resolve<IDeviceInformation>();
        
        #endregion
        
        #region constructors
        
        /// <summary>
        /// Begins stopped and with no timer, so Start must be called before any heartbeat runs. It
        /// subscribes to manual odometer calibration so OnOdometerUpdate can rebase the current
        /// track's odometer.
        /// </summary>
        public Tracker(ILocationWatcher locationWatcher, AppEnvironmentService appEnvironmentService)
        {
            lock (mainOperationsLock)
            {
                this.appEnvironmentService = appEnvironmentService;
                
                Stopped = true;
                
                BriverenRepositoryService.OnManualOdometerCalibration += new BriverenRepositoryService.OnManualOdometerCalibrationHandler(OnOdometerUpdate);
                this.locationWatcher = locationWatcher;
            }
        }
        #endregion
        
        #region public methods        
        /// <summary>
        /// Closes the current track with reason StoppedByStopButton and the given stop reason.
        /// Because of that reason, the next new track opens a new track group (see
        /// GetTrackGroupIdForANewTrack). It then halts heartbeats and the location watcher.
        /// </summary>
        public void CloseAndStop(StartStopReason stopReason = StartStopReason.Unknown, string stopReasonInfo = null)
        {
            lock (mainOperationsLock)
            {
                if (CurrentTrack != null)
                {
                    CloseCurrentTrack(CutReason.StoppedByStopButton, stopReason, stopReasonInfo);

                    // Start does not reload the group of a track ended by the stop button, so the
                    // group stays null until StartNewTrack creates a new one.
                    CurrentTrackGroup = null;
                }

                // Clearing the curve memory keeps positions from before a restart from being
                // joined to the first positions after it.
                lastPositionForCurves = null;
                lastButOnePositionForCurves = null;
                SetToStopped();
            }
        }

        /// <summary>
        /// Halts heartbeats and location updates but leaves the track open. A later Start resumes
        /// the track unless its last stored point is more than 600 old.
        /// </summary>
        public void Pause()
        {
            lock (mainOperationsLock)
            {
                lastPositionForCurves = null;
                lastButOnePositionForCurves = null;
                SetToStopped();
            }        
        }

        /// <summary>
        /// Does nothing if tracking is already running. It reloads the last measured track; if that
        /// track is open, it restores points, asset, curve memory and the last stored point so
        /// heartbeats continue it. A DbNotInitializedException leaves the tracker stopped.
        /// Otherwise the watcher starts for GPS groups and the first heartbeat is scheduled 1 ms
        /// later.
        /// </summary>
        public void Start(StartStopReason startReason = StartStopReason.Unknown, string startReasonInfo = null)
        {
            lock (mainOperationsLock)
            {
                if (!Stopped)
                {
                    return;
                }

                this.startReason = startReason;
                this.startReasonInfo = startReasonInfo;
                
                try 
                {
                    lock (currentTrackLock)
                    {
                        CurrentTrack = BriverenRepositoryService.GetMyLastMeasuredTrack();
                        if (CurrentTrack != null)
                        {
                            //prevent removal of newly createad track group
                            if (CurrentTrack.EndCutReason != CutReason.StoppedByStopButton)
                            {
                                // A track cut for an internal reason brings back its group, so the
                                // next track can be appended to the same group.
                                CurrentTrackGroup = BriverenRepositoryService.GetTrackGroup(CurrentTrack.TrackGroupId, true, true);
                            }
                        
                            if (!CurrentTrack.IsClosed)
                            {   
                                CurrentTrackPoints = BriverenRepositoryService.GetTrackPoints(CurrentTrack.TrackId);

                                //Vezmi asset a jeho aktualizovany odometr
                                if (CurrentTrack.AssetId.HasValue)
                                {
                                    CurrentAsset = BriverenRepositoryService.GetAsset(CurrentTrack.AssetId.Value);
                                }
                                else
                                {
                                    CurrentAsset = null;
                                }

                                // Curve memory is rebuilt from the last two stored points that
                                // have a position. For example, stored points P1, P2 (no fix) and
                                // P3 give last = P3 and last-but-one = P1.
                                lastValidPointForCurrentTrack = GetLastValidPointForCurrentTrack();
                                if (lastValidPointForCurrentTrack != null)
                                {
                                    lastPositionForCurves = lastValidPointForCurrentTrack.Position;

                                    var t = GetLastButOneValidPointForCurrentTrack();
                                    lastButOnePositionForCurves = t == null ? null : t.Position;
                                }
                                else
                                {
                                    lastPositionForCurves = null;
                                    lastButOnePositionForCurves = null;
                                }
                                
                                //prostě cokoliv uložený jako poslední
                                lastStoredPointForCurrentTrack = GetLastPointForCurrentTrack();
                                // The last stored point, with or without a position, becomes
                                // currentPoint. This gives IsCutNeeded and CloseCurrentTrack a
                                // point and a timestamp before the first heartbeat.
                                currentPoint = lastStoredPointForCurrentTrack;
                                
                                // A resumed track whose last stored point is more than 600 old is
                                // closed at once. The first heartbeat then sees a closed track and
                                // starts a new one; the cut reason is not the stop button, so the
                                // new track stays in the same group.
                                if (lastStoredPointForCurrentTrack != null &&
                                    (Time.Now - lastStoredPointForCurrentTrack.RecordedOnSutc) > 600 &&
                                    !CurrentTrack.IsClosed)
                                {
                                    CloseCurrentTrack(CutReason.InternalDueToTime_600Inactivity);
                                }
                            }
                        }
                        else
                        {
                            // There is no previous track to resume, so the first heartbeat creates
                            // the track and its group.
                            CurrentTrackGroup = null;
                        }
                    }
                }
                catch (DbNotInitializedException)
                {
                    SetToStopped();
                    return;
                }

                // The group can still be null here, for example when no track exists yet. In that
                // case StartNewTrack starts the watcher once the new group's origin is known.
                if (currentTrackGroup != null && currentTrackGroup.TrackOrigin == TrackOrigin.GPS)
                {
                    locationWatcher.Start();
                }

                // Stopped must be false before the first heartbeat fires, because DoHeartBeat
                // returns at once while it is true.
                Stopped = false;
                // Each Start builds a new timer and disposes any previous one.
                SetupHearBeatTimer();
                ScheduleNextHeartBeat(1);
            }
        }
        
        /// <summary>
        /// Makes the next heartbeat close the current track and start a new one with reason
        /// ExternalDueToFillingTrackGroupMetadata.
        /// </summary>
        public void ScheduleCutRequestOnParametersChange()
        {
            lock (externalCutRequestLock)
            {
                externalCutRequest = true;
            }
        }
        #endregion
        
        #region private methods
        /// <summary>
        /// One heartbeat, run on the timer's thread under mainOperationsLock. It measures a point,
        /// updates distance, duration and statistics for GPS groups, then either cuts and starts a
        /// new track or stores the point when due. It stamps the group, raises OnHeartBeat and
        /// schedules the next heartbeat.
        /// </summary>
        private void DoHeartBeat()
        {
            lock (mainOperationsLock)
            {
                if (Stopped)
                {
                    return;
                }
                
                // Wall-clock start, used only to shorten the wait before the next heartbeat.
                var heartBeatStartInstant = DateTime.Now;
                
                currentPoint = GetNewTrackPoint();
                
                // Distance, duration and statistics are only computed for GPS groups. GUI groups
                // only get timestamped points.
                if (CurrentTrack != null && currentTrackGroup != null && currentTrackGroup.TrackOrigin == TrackOrigin.GPS)
                {
                    if (lastValidPointForCurrentTrack != null)
                    {
                        // When this heartbeat has no fix, or the track is closed, the distance is
                        // carried over unchanged from the last valid point.
                        if (currentPoint.Position != null && CurrentTrack != null && !CurrentTrack.IsClosed)
                        {
                            // Straight-line step from the last point that had a position to the
                            // new one.
                            double dist = Util.DistanceD(lastValidPointForCurrentTrack.Position.X, lastValidPointForCurrentTrack.Position.Y, currentPoint.Position.X, currentPoint.Position.Y);
                            
                            // The step is stretched on turns by a factor of 1 + angleCoef *
                            // speedCoef * curveMeterCoef, where angleCoef runs from 0 for a
                            // straight line to 1 for a full reversal.
                            double curveMeterCoef = 0.57;
                            if (lastButOnePositionForCurves != null && lastPositionForCurves != null)
                            {
                                int ax = lastButOnePositionForCurves.X, ay = lastButOnePositionForCurves.Y,
                                    bx = lastPositionForCurves.X, by = lastPositionForCurves.Y,
                                    cx = currentPoint.Position.X, cy = currentPoint.Position.Y;

                                double deltaABx =  ax - bx;
                                double deltaCBx = cx - bx;
                                double deltaABy =  ay - by;
                                double deltaCBy = cy - by;

                                // All three points must differ pairwise in both X and Y. A step
                                // that keeps exactly the same X or Y as its neighbour gets no
                                // stretch.
                                if (ax != bx && bx != cx && ay != by && by != cy)
                                {
                                    // This is the angle between the incoming and outgoing
                                    // directions, shifted so that straight ahead lands on 0. For
                                    // A(0,0), B(10,10), C(20,20): atan2 gives 45° and -135°, so
                                    // 180 + 180 = 360, and 360 % 360 = 0. With C(20,0) the first
                                    // atan2 is -45°, giving 90 + 180 = 270.
                                    double circleDegrees = (Math.Atan2(deltaCBy,deltaCBx) - Math.Atan2(deltaABy, deltaABx) + Math.PI) * 180.0 / Math.PI % 360.0;

                                    double angleCoef;
                                    // Folds the angle into 0..1. For example, 270 gives
                                    // (360-270)/180 = 0.5. C# % keeps the sign, so a negative
                                    // result such as -90 also gives 0.5 through Math.Abs.
                                    if ( circleDegrees > 180 )
                                    {
                                        angleCoef = Math.Abs((360.0 - circleDegrees) / 180.0);
                                    }
                                    else
                                    {
                                        angleCoef = Math.Abs(circleDegrees / 180.0);
                                    }
                                        
                                    double speedKmph = currentPoint.Position.Speed.FromBriverenSpeedToKmph();

                                    double speedCoef = speedKmph / 110; //110 too fast for average trip population                                    

                                    // Example: angleCoef 0.5 at 55 km/h gives speedCoef 0.5 and a
                                    // factor of 1 + 0.5*0.5*0.57 = 1.1425, so a step of 100 counts
                                    // as 114.25. At zero speed the factor is 1.
                                    dist = dist * (1.0 + angleCoef * speedCoef * curveMeterCoef);
                                }
                            }
                            
                            // Cumulative distance for the new point. It is copied into
                            // CurrentTrack.TrackLength below.
                            currentPoint.DistanceFromStartD = lastValidPointForCurrentTrack.DistanceFromStart + dist;
                        }
                        else
                        {
                            currentPoint.DistanceFromStart = lastValidPointForCurrentTrack.DistanceFromStart;    
                        }
                        
                        // Only reached once the track already has a valid point, so the first
                        // positioned heartbeat after a track starts does not enter the statistics.
                        UpdateTrackStatistics();
                    }
                    
                    // Curve memory only advances when the position really moves, so standing still
                    // keeps the geometry of the last turn. For example, positions A, B, B, C leave
                    // last-but-one = B and last = C, not B and B.
                    if (currentPoint.Position != null)
                    {   
                        //shift mem one step backwards
                        if (lastPositionForCurves == null)
                        {
                            lastPositionForCurves = currentPoint.Position;
                        }
                        else
                        {
                            if (currentPoint.Position.X != lastPositionForCurves.X ||
                                currentPoint.Position.Y != lastPositionForCurves.Y)
                            {
                                if (lastButOnePositionForCurves == null)
                                {
                                    lastButOnePositionForCurves = lastPositionForCurves;
                                }
                                else
                                {
                                    if (lastButOnePositionForCurves.X != lastPositionForCurves.X ||
                                        lastButOnePositionForCurves.Y != lastPositionForCurves.Y)
                                    {
                                        lastButOnePositionForCurves = lastPositionForCurves;
                                    }
                                }

                                lastPositionForCurves = currentPoint.Position;
                            }                            
                        }
                        
                        // Any point with a position becomes the distance base, even if it is not
                        // stored this heartbeat.
                        lastValidPointForCurrentTrack = currentPoint;
                    }

                    // Duration and length change on every GPS heartbeat. They reach the repository
                    // when AddPointToCurrentTrack or CloseCurrentTrack saves the track.
                    currentPoint.DurationFromStart = (currentPoint.RecordedOnSutc - CurrentTrack.StartedOnSutc);
                    
                    CurrentTrack.Duration = currentPoint.DurationFromStart;
                    CurrentTrack.TrackLength = currentPoint.DistanceFromStart;
                }
                
                // IsCutNeeded returns HomeDestination when there is no current track, so the
                // non-cut branch below always has a CurrentTrack.
                var cutNeeded = IsCutNeeded();
                int nextHeartBeatInMiliseconds = 0;
                try
                {
                    if (cutNeeded.HasValue)
                    {
                        // finishTask Current Track
                        if (CurrentTrack != null && !CurrentTrack.IsClosed)
                        {
                            // Only an open track is closed here. A track that is already closed,
                            // such as one closed by Start's inactivity check, is simply followed
                            // by a new one.
                            CloseCurrentTrack(cutNeeded.Value);
                        }
    
                        // starts new track
                        StartNewTrack();
                    }
                    else
                    {
                        // adding point to current track
                        if (!CurrentTrack.IsClosed)
                        {
                            if (lastStoredPointForCurrentTrack != null)
                            {
                                // Points are stored at most once per 30 of RecordedOnSutc.
                                // Heartbeats in between only update in-memory values.
                                if (currentPoint.RecordedOnSutc - lastStoredPointForCurrentTrack.RecordedOnSutc >= 30)
                                {
                                    AddPointToCurrentTrack();
                                }
                            }
                            else
                            {
                                // With no point stored yet, a fresh dataset is started and this
                                // point is its first entry.
                                CurrentTrackPoints = new TrackPointsDataSet();
                                
                                AddPointToCurrentTrack();
                            }
                        }
                    }
    
                    // On the cut path this runs after StartNewTrack, so the timestamp goes on the
                    // group that now holds the track.
                    currentTrackGroup.LastPointRecordedOnUtc = currentPoint.RecordedOnUtc;

                    FireOnHeartBeat(currentPoint);

                    // Example: a heartbeat that takes 200 ms schedules the next one in 800 ms. One
                    // that takes 1000 ms or more leaves 0, so the next runs at once.
                    var heartBeatDurationInMiliseconds = (int)(DateTime.Now - heartBeatStartInstant).TotalMilliseconds;
                    
                    if (heartBeatDurationInMiliseconds < HeartBeatInterval)
                    {
                        nextHeartBeatInMiliseconds = HeartBeatInterval - heartBeatDurationInMiliseconds;   
                    }
                }
                catch (DbNotInitializedException)
                {
                    SetToStopped();
                    return;
                }
                // The timer is one-shot, so rescheduling here, after all the work is done, keeps
                // heartbeats from overlapping.
                if (!Stopped)
                {
                    ScheduleNextHeartBeat(nextHeartBeatInMiliseconds);
                }
            }
        }

        /// <summary>
        /// Acts only when running. Repeated Pause or CloseAndStop calls therefore never touch a
        /// timer that Start has not created, and do not raise the status event again.
        /// </summary>
        private void SetToStopped()
        {
            if (!Stopped)
            {
                PauseHearBeatTimer();
                locationWatcher.Stop();
                Stopped = true;
            }
        }
        
        /// <summary>
        /// Checks cuts in order of precedence: the external request (cleared even when another rule
        /// would also cut), then the position rules, then a closed current track, then the time
        /// rules. Returns null when the track should continue.
        /// </summary>
        private CutReason? IsCutNeeded()
        {
            lock (externalCutRequestLock)
            {
                if (externalCutRequest)
                {
                    externalCutRequest = false;
                    return CutReason.ExternalDueToFillingTrackGroupMetadata;
                }
            }
            
            var posCutNeeded = IsPositionCutNeeded();
            if (posCutNeeded.HasValue)
            {
                return posCutNeeded;
            }
            if ((CurrentTrack != null && CurrentTrack.IsClosed))
            {
                return CutReason.HomeDestination;
            }

            return NeedInternalCut();
        }

        /// <summary>
        /// Rules that need a number of consecutive heartbeats, with thresholds taken from
        /// Constants.InternalTrackCut. The current speed is compared in km/h with the track's
        /// AverageSpeed, which counts as 0 when unset.
        /// </summary>
        private CutReason? IsPositionCutNeeded()
        {
            if (currentPoint == null || CurrentTrack == null)
            {
                return null;
            }

            var position = currentPoint.Position;

            if (position == null)
            {
                // Missing fixes only count once the track has a start position. Each such
                // heartbeat also lowers the speed counters by one instead of resetting them.
                if (CurrentTrack.XFrom.HasValue)
                {
                    noPositionHeartBeats++;
                    if (noPositionHeartBeats >= Constants.InternalTrackCut.HeartBeatsNoGpsDataCount)
                    {
                        return CutReason.InternalDueToNoUpdatedPosition_7;
                    }
                    if (slowingDownHeartBeats > 0) slowingDownHeartBeats--;
                    if (speedingUpHeartBeats > 0) speedingUpHeartBeats--;
                    if (stoppingHeartBeats > 0) stoppingHeartBeats--;
                }
            }
            else
            {
                noPositionHeartBeats = 0;

                // A track that started without a fix is cut at the first fix, so the next track
                // begins at a known position.
                if (!CurrentTrack.XFrom.HasValue)
                {
                     return CutReason.InternalDueToStartPositionAvailale_6;
                }

                var currentInstantaneousSpeed = position.Speed.FromBriverenSpeedToKmph();
                var averageSpeed = (CurrentTrack.AverageSpeed ?? 0).FromBriverenSpeedToKmph();
                // Example: an average of 30 km/h with a current 0.5 km/h counts as stopping and
                // also as slowing down (30 > 12, 0.5 < 8), so both counters rise on the same
                // heartbeat. Stopping is checked first.
                if (averageSpeed > 2 && currentInstantaneousSpeed < 1)
                {
                    stoppingHeartBeats++;
                    if (stoppingHeartBeats >= Constants.InternalTrackCut.HeartBeatsStopedCount)
                    {
                        return CutReason.InternalDueToInstantaneousSpeedTooLow_9;
                    }
                }
                else
                {
                    stoppingHeartBeats = 0;
                }
                
                // Speeding up means a track that has averaged under 5 km/h now moving above 8
                // km/h.
                if (averageSpeed < 5 && currentInstantaneousSpeed > 8)
                {
                    speedingUpHeartBeats++;
                    if (speedingUpHeartBeats >= Constants.InternalTrackCut.HeartBeatsSpeedingUpCount)
                    {
                        return CutReason.InternalDueToInstantaneousSpeedTooHigh_4;
                    }
                }
                else
                {
                    speedingUpHeartBeats = 0;
                }
                 
                if (averageSpeed > 12 && currentInstantaneousSpeed < 8)
                {
                    slowingDownHeartBeats++;
                    if (slowingDownHeartBeats >= Constants.InternalTrackCut.HeartBeatsSlowingDownCount)
                    {
                        return CutReason.InternalDueToInstantaneousSpeedTooLow_5;
                    }
                }
                else
                {
                    slowingDownHeartBeats = 0;
                }
            }            
            return null;
        }
        
        /// <summary>
        /// Run when a track closes, so the next track's rules start from zero.
        /// </summary>
        private void ResetPositionCutCounters()
        {
            speedingUpHeartBeats = 0;
            slowingDownHeartBeats = 0;
            noPositionHeartBeats = 0;
            stoppingHeartBeats = 0;
        }
        
        /// <summary>
        /// Opens a new track at currentPoint's time, either in a new group or in the previous
        /// track's group. It inserts the track with group info when the group is new, stores the
        /// start point, loads or extends CurrentTrackGroup and applies start parameters. It then
        /// starts the watcher for GPS groups and announces the group.
        /// </summary>
        private void StartNewTrack()
        {
            lock (currentTrackLock)
            {
                // Clearing these keeps the previous track's distance base and storage spacing out
                // of the new track.
                lastStoredPointForCurrentTrack = null;
                lastValidPointForCurrentTrack = null;

                var tripParams = appEnvironmentService.TripParameters;
                int placeIdFrom = 0;

                if (currentPoint != null && currentPoint.Position != null)
                {
                    // The start place is taken from the current fix and stays 0 when no place
                    // matches.
                    var place = BriverenRepositoryService.TryMatchPlace(currentPoint.Position.X, currentPoint.Position.Y);
                    if (place != null)
                    {
                        placeIdFrom = place.PlaceId;
                    }
                }

                //if there is an ongoing track, it will be used

                //gps or non gps
                var trackOrigin = tripParams.GpsTrackingEnabled ? TrackOrigin.GPS : TrackOrigin.GUI;
                
                var trackGroupSelection = GetTrackGroupIdForANewTrack(trackOrigin);
                var trackGroupId = trackGroupSelection.Item1;
                var isNewTrackGroup = trackGroupSelection.Item2;
                
                // When the group changes, the cached group is dropped so it is reloaded from the
                // repository after the insert below. Otherwise the new track is appended to the
                // cached group.
                if (CurrentTrack == null || CurrentTrack.TrackGroupId != trackGroupId)
                {
                    CurrentTrackGroup = null;
                }

                CurrentTrack = new Track
                {
                    TrackGroupId = trackGroupId,
                    StartedOnSutc = currentPoint.RecordedOnSutc,
                    AssetId = tripParams.AssetId,
                    PlaceIdFrom = placeIdFrom,
                    TrackOrigin = trackOrigin,
                    Platform = PlatformInfo.Android,
                    InstallationId = AppEnvironmentService.Instance.InstallationId,
                    TrackLength = 0
                };

                if (trackOrigin == TrackOrigin.GPS)
                {
                    // GPS tracks take their start coordinates from the current fix. Without a fix
                    // they stay null, which later triggers the start-position cut in
                    // IsPositionCutNeeded.
                    CurrentTrack.XFrom = currentPoint.Position == null ? (int?) null : currentPoint.Position.X;
                    CurrentTrack.YFrom = currentPoint.Position == null ? (int?) null : currentPoint.Position.Y;
                }

                if (tripParams.AssetId != null)
                {
                    CurrentAsset = BriverenRepositoryService.GetAsset((int) tripParams.AssetId);
                }
                else
                {
                    CurrentAsset = null;
                }

                //diky nulovani muzu pouzit jeden track k vypocetu stavu
                //not in dataset in constructor
                if (CurrentTrack.AssetId != null)
                {
                    if (CurrentAsset != null)
                    {
                        // The asset's stored reading at track start. GetCurrentAssetOdometer adds
                        // the track's distance on top of it.
                        CurrentTrack.OdometerStart = CurrentAsset.Odometer;
                    }
                    else
                    {
                        Log.Critical("current track has assetId != null but my current Asset is null !");
                    }
                }

                TrackGroupInfo trackGroupInfo = null;
                // Only a new group gets a TrackGroupInfo with the trip name, permission,
                // attributes and start reason. For a continued group, null is passed to
                // InserNewTrack.
                if (isNewTrackGroup)
                {
                    trackGroupInfo = new TrackGroupInfo
                    {
                        TrackGroupId = CurrentTrack.TrackGroupId,
                        
                        Name = tripParams.Name,
                        NameUpdatedOnSutc = 0,

                        Permission = tripParams.Permission,
                        PermissionUpdatedOnSutc = 0,

                        AttributeValueIds = tripParams.AttributeValueIds,

                        InstallationId = AppEnvironmentService.Instance.InstallationId,
                        Platform = AppEnvironmentService.Instance.Platform,
                        TrackOrigin = trackOrigin,
                        
                        StartReason = startReason,
                        StartReasonInfo = startReasonInfo
                    };

                    startReason = StartStopReason.Unknown;
                    startReasonInfo = null;
                }
                
                // The track is inserted before its first point, because AddPointToCurrentTrack
                // writes points under CurrentTrack.TrackId.
                BriverenRepositoryService.InserNewTrack(trackGroupInfo, CurrentTrack);

                CurrentTrackPoints = new TrackPointsDataSet();
                // Stores the start point right away for GPS tracks and raises OnPointAdded.
                AddPointToCurrentTrack();

                if (CurrentTrackGroup == null)
                {
                    CurrentTrackGroup = BriverenRepositoryService.GetTrackGroup(CurrentTrack.TrackGroupId, true, true);
                }
                else
                {
                    CurrentTrackGroup.AddTrack(CurrentTrack);
                }

                // Must come after CurrentTrackGroup is set above, because it reads the group's
                // TrackOrigin.
                ApplyStartParameters(isNewTrackGroup);
                
                if (CurrentTrackGroup != null && CurrentTrackGroup.TrackOrigin == TrackOrigin.GPS)
                {
                    locationWatcher.Start();
                }

                FireOnNewTrackGroup(this, CurrentTrackGroup);
                
                //jdu do nonGps, našel jsem předchozí non gps ?
                if (CurrentTrackGroup != null &&
                    CurrentTrackGroup.TrackOrigin == TrackOrigin.GUI &&
                    CurrentTrackGroup.TrackGroupInfo.StartReason != StartStopReason.Unknown)
                {
                    // For a GUI group with a known start reason, a position task is queued to find
                    // the start location.
                    var taskTypeToken = AppEnvironmentService.Instance.TrackPositionTaskManager.AddNewToken(
                        PositionTaskType.NonGpsMeasuredTrackGroupStartLocation, 
                        CurrentTrackGroup.TrackGroupId,
                        true);

                    AppEnvironmentService.Instance.TrackPositionTaskManager.TryToAcquirePosition(taskTypeToken);
                }

                //we need it twice when we start new track, need to get to the recordings
                FireOnNewTrackGroup(this, CurrentTrackGroup);
                
                // Asks the reverse geocoding manager to process any items still lacking geocoding,
                // without waiting for it.
                ReverseGeocodingManager.CheckForNonGeocodedItemsAsync();
            }
        }

        /// <summary>
        /// Applies the one-shot TrackerStartParameters to a newly created GUI group: a custom start
        /// address, plus a start position and geocoding taken either from a pending position task
        /// token or directly from the parameters.
        /// </summary>
        private void ApplyStartParameters(bool isNewTrackGroup)
        {
            var startParameters = this.TrackerStartParameters;

            //adresa se uklada az po startu nonGps (uz jsou ve vsem defaultni objekty
            if (CurrentTrackGroup.TrackOrigin == TrackOrigin.GUI && isNewTrackGroup && startParameters != null)
            {
                if (!string.IsNullOrEmpty(startParameters.Value.CustomAddress))
                {
                    BriverenRepositoryService.ChangeTrackGroupCustomAddressFrom(CurrentTrackGroup.TrackGroupId, startParameters.Value.CustomAddress);
                }

                // On the token path the token is tied to the new track. It is removed only when it
                // already holds both a position and reverse geocoding; otherwise it stays for
                // later.
                if (startParameters.Value.PositionTokenId.HasValue &&
                    AppEnvironmentService.Instance.TrackPositionTaskManager.GetToken(startParameters.Value.PositionTokenId.Value) != null)
                {
                    var man = AppEnvironmentService.Instance.TrackPositionTaskManager;
                    var token = man.GetToken(startParameters.Value.PositionTokenId.Value);
                    
                    token.TrackId = currentTrack.TrackId;
                    if (token.Position != null)
                    {   
                        BriverenRepositoryService.SetNonGpsTrackGroupStartPosition(CurrentTrackGroup.TrackGroupId, token.Position, false, -1);
                        if (token.ReverseGeocoding != null)
                        {
                            BriverenRepositoryService.SetNonGpsTrackStartGeocoding(currentTrack.TrackId, token.ReverseGeocoding, false, -1);
                            man.RemoveToken(token.TokenId);
                        }
                    }
                }
                else if (startParameters.Value.Position != null)
                {
                    BriverenRepositoryService.SetNonGpsTrackGroupStartPosition(CurrentTrackGroup.TrackGroupId, startParameters.Value.Position, false, -1);

                    if (startParameters.Value.ReverseGeocoding != null)
                    {
                        BriverenRepositoryService.SetNonGpsTrackStartGeocoding(currentTrack.TrackId, startParameters.Value.ReverseGeocoding, false, -1);
                    }
                }

                //start result has been used - one shot !
                TrackerStartParameters = null;
            }
        }
        
        /// <summary>
        /// Returns the group id and whether the group is new. After an internal cut, the previous
        /// track's group id is returned with false. With no track, or after CloseAndStop, it
        /// returns the start parameters' id for GUI tracks, or else a fresh Guid, with true.
        /// </summary>
        private Tuple<Guid, bool> GetTrackGroupIdForANewTrack(TrackOrigin trackOrigin)
        {
            // previous was closed or a new track group
            //nebo non gps
            if (CurrentTrack == null
                || CurrentTrack.EndCutReason == CutReason.StoppedByStopButton)
            {
                //workoutname, non gps, a parameters set
                if (trackOrigin == TrackOrigin.GUI && TrackerStartParameters.HasValue)
                {
                    return new Tuple<Guid, bool>(TrackerStartParameters.Value.TrackGroupId, true);
                }

                return new Tuple<Guid, bool>(Guid.NewGuid(), true);
            }
            else //existing unclosed track
            {
                return new Tuple<Guid, bool>(CurrentTrack.TrackGroupId, false);
            }
        }
        
        /// <summary>
        /// Live odometer reading: track length minus the calibration offset plus the asset's stored
        /// reading. Example: reading 10000, length 250 and offset 0 give 10250.
        /// </summary>
        public long GetCurrentAssetOdometer()
        {
            if (CurrentTrack.AssetId != null &&
                CurrentAsset != null &&
                CurrentAsset.AssetId == (int)CurrentTrack.AssetId)
            {
                //odometr = offset + trip + odometerstart
                return CurrentTrack.TrackLength - CurrentTrack.OdometerOffset + CurrentAsset.Odometer;
            }
            
            // Returns 0 when there is no asset or the asset does not match the track.
            return 0;
        }

        /// <summary>
        /// Closes the current track: stores a final point, records the end position, place and
        /// time, freezes the odometer and saves the track. It handles the stop reason and end
        /// parameters, then resets per-track state for the next track.
        /// </summary>
        private void CloseCurrentTrack(CutReason reason, StartStopReason? stopReason = null, string stopReasonInfo = null)
        {
            lock (currentTrackLock)
            {
                #region already closed but po ukonceni reason by stop
                // On a track that is already closed, a non-stop reason overwrites the stored end
                // reason and saves it again, but a stop-button end reason is never overwritten. A
                // stop-button request on a closed track does nothing.
                if (CurrentTrack.IsClosed && reason != CutReason.StoppedByStopButton)
                {
                    if (CurrentTrack.EndCutReason != CutReason.StoppedByStopButton)
                    {
                        CurrentTrack.EndCutReason = reason;
                        BriverenRepositoryService.CloseTrack(CurrentTrack);
                    }
                    return;
                }

                if (CurrentTrack.IsClosed)
                {
                    return;
                }
                #endregion
                
                //mam aktualni pozici ?
                AddPointToCurrentTrack();
                
                // The end position is the current fix, or else the last valid point's position.
                // With neither, the end coordinates and place stay unset.
                Position trackEndPosition = null;
                if (currentPoint != null)
                {
                    trackEndPosition = currentPoint.Position;    
                }
                
                if (trackEndPosition == null && lastValidPointForCurrentTrack != null)
                {
                    trackEndPosition = lastValidPointForCurrentTrack.Position;
                }
                if (trackEndPosition != null)
                {
                    var place = BriverenRepositoryService.TryMatchPlace(trackEndPosition.X, trackEndPosition.Y);
                    if (place != null)
                    {
                        CurrentTrack.PlaceIdTo = place.PlaceId;
                    }

                    CurrentTrack.XTo = trackEndPosition.X;
                    CurrentTrack.YTo = trackEndPosition.Y;
                }
                CurrentTrack.EndCutReason = reason;
                CurrentTrack.FinishedOnSutc = currentPoint.RecordedOnSutc;

                //odometr dojel kompletne vcetne toho co je v ui hlasen jako offset
                if (CurrentTrack.AssetId != null && CurrentAsset != null)
                {
                    // The live reading is saved into the asset and as the track's end odometer,
                    // and any manual calibration offset is cleared.
                    CurrentAsset.Odometer = GetCurrentAssetOdometer();
                    CurrentTrack.OdometerEnd = CurrentAsset.Odometer;

                    CurrentTrack.OdometerOffset = 0;
                    //aby uz se pri aktivnim pocitani neucetl v dalsi heart beatu
                }

                //ukonceni tracku
                BriverenRepositoryService.CloseTrack(CurrentTrack);

                // Only CloseAndStop passes a stop reason. For GUI groups whose stored parameters
                // have no end position or geocoding, a position task is queued to find the end
                // location.
                if (stopReason != null)
                {
                    BriverenRepositoryService.UpdateTrackGroupStopReason(currentTrackGroup.TrackGroupId, stopReason.Value, stopReasonInfo);

                    var userParams = BriverenRepositoryService.GetTrackerStartEndPositionParameters();

                    if (userParams != null &&
                        userParams.Value.Position == null &&
                        (userParams.Value.ReverseGeocodingSerialized == null || userParams.Value.ReverseGeocodingSerialized.Length == 0) &&
                        CurrentTrackGroup.TrackOrigin == TrackOrigin.GUI
                        )
                    {
                        var taskTypeToken = AppEnvironmentService.Instance.TrackPositionTaskManager.AddNewToken(
                            PositionTaskType.NonGpsMeasuredTrackGroupEndLocation,
                            CurrentTrackGroup.TrackGroupId,
                            true);

                        AppEnvironmentService.Instance.TrackPositionTaskManager.TryToAcquirePosition(taskTypeToken);
                    }
                }
                
                //z metody po startu trasovani vytahnu pripravene start/end parametry tracku z trip settingu
                //a vsechny jejich arttributy
                ApplyEndParameters(reason, CurrentTrack.TrackId);
                
                // uložit odometr
                if (CurrentAsset != null &&
                    CurrentTrack.AssetId != null &&
                    CurrentTrack.AssetId == CurrentAsset.AssetId)
                {
                    //jen docasny update pri kazdem ukonceni tracku
                    //neposlu analyticsu
                    BriverenRepositoryService.TemporaryOdometerUpdate(CurrentAsset.AssetId, CurrentAsset.Odometer);
                }

                // Resets the point carried into the next track, so its distance and duration start
                // from zero.
                currentPoint.DistanceFromStart = 0;
                currentPoint.DurationFromStart = 0;
                ResetPositionCutCounters();
                lastValidPointForCurrentTrack = null;
                lastStoredPointForCurrentTrack = null;

                ReverseGeocodingManager.CheckForNonGeocodedItemsAsync();
                Log.Information("Track {0} closed.", CurrentTrack.TrackId);
            }
        }

        /// <summary>
        /// Runs only for GUI tracks ended by the stop button. It applies stored end parameters
        /// (custom end address, end position, geocoding and distance adjustment), then clears them
        /// by passing null to PutTrackerEndParameters.
        /// </summary>
        private void ApplyEndParameters(CutReason reason, int lastTrackId)
        {
            //odemcu jenom user stopem - nonGps
            if (reason == CutReason.StoppedByStopButton)
            {
                if (CurrentTrack.TrackOrigin == TrackOrigin.GUI)
                {
                    var endParams = BriverenRepositoryService.GetTrackerStartEndPositionParameters();
                    if (endParams != null)
                    {
                        if (endParams.Value.CustomAddress != null)
                            BriverenRepositoryService.ChangeTrackGroupCustomAddressTo(CurrentTrackGroup.TrackGroupId, endParams.Value.CustomAddress);

                        if (endParams.Value.Position != null)
                            BriverenRepositoryService.SetNonGpsTrackEndPosition(lastTrackId, endParams.Value.Position, false, -1);

                        if (endParams.Value.ReverseGeocoding != null)
                            BriverenRepositoryService.SetNonGpsTrackEndGeocoding(lastTrackId, endParams.Value.ReverseGeocoding, false, -1);

                        if (endParams.Value.Distance != null)
                            BriverenRepositoryService.TrackGroupDistanceAdjustment(CurrentTrackGroup.TrackGroupId, endParams.Value.Distance ?? 0);

                        BriverenRepositoryService.PutTrackerEndParameters(null);
                    }    
                }
            }
        }

        /// <summary>
        /// Handles manual odometer calibration for the current track's asset. The offset equals the
        /// current length, so GetCurrentAssetOdometer returns the entered value and then grows with
        /// distance. Example: 50000 entered at length 1200; at length 1500 the reading is 50300.
        /// </summary>
        private void OnOdometerUpdate(int assetId, long odometerValue)
        {
            if (CurrentAsset != null &&
                CurrentTrack != null &&
                CurrentTrack.AssetId != null &&
                CurrentTrack.AssetId.Value == CurrentAsset.AssetId &&
                CurrentTrack.AssetId.Value == assetId)
            {
                CurrentAsset.Odometer = odometerValue;
                CurrentTrack.OdometerOffset = CurrentTrack.TrackLength;

                BriverenRepositoryService.UpdateTrack(CurrentTrack);
            }
        }
        
        /// <summary>
        /// Folds currentPoint into running altitude and speed minimum and maximum, the sums and
        /// counts used for averages, and the bounding box. The first valid value sets both ends of
        /// each pair. TopBoundary keeps the largest Y and BottomBoundary the smallest.
        /// </summary>
        private void UpdateTrackStatistics()
        {
            Track currentTrack = CurrentTrack;
            //uzavreny jui nechci stale dokola updatovat
            if (currentTrack == null || currentTrack.IsClosed)
            {
                return;
            }
            
            var heartBeat = currentPoint;
            if (heartBeat != null)
            {
                // Only points with both a position and an altitude count toward the altitude
                // figures.
                if (heartBeat.Position != null &&
                    heartBeat.Position.Altitude != null)
                {    
                    if (currentTrack.NumberOfValidAltitudes == 0)
                    {
                        currentTrack.MinAlt = heartBeat.Position.Altitude;
                        currentTrack.MaxAlt = heartBeat.Position.Altitude;
                    }
                    else
                    {
                        if ((int?) currentTrack.MaxAlt < (int?) heartBeat.Position.Altitude)
                        {
                            currentTrack.MaxAlt = heartBeat.Position.Altitude;
                        }

                        if ((int?) currentTrack.MinAlt > (int?) heartBeat.Position.Altitude)
                        {
                            currentTrack.MinAlt = heartBeat.Position.Altitude;
                        }
                    }
                    
                    currentTrack.SumOfAltitudeMeasurements += (int) heartBeat.Position.Altitude;
                    currentTrack.NumberOfValidAltitudes += 1;
                }
                
                if (heartBeat.Position != null)
                {
                    if (currentTrack.NumberOfValidPositions == 0)
                    {
                        currentTrack.MaxSpeed = heartBeat.Position.Speed;
                        currentTrack.MinSpeed = heartBeat.Position.Speed;

                        currentTrack.LeftBoundary = heartBeat.Position.X;
                        currentTrack.RightBoundary = heartBeat.Position.X;
                        currentTrack.TopBoundary = heartBeat.Position.Y;
                        currentTrack.BottomBoundary = heartBeat.Position.Y;
                    }
                    else
                    {
                        if ((int?) currentTrack.MaxSpeed < heartBeat.Position.Speed)
                        {
                            currentTrack.MaxSpeed = heartBeat.Position.Speed;
                        }

                        if ((int?) currentTrack.MinSpeed > heartBeat.Position.Speed)
                        {
                            currentTrack.MinSpeed = heartBeat.Position.Speed;
                        }

                        if (currentTrack.LeftBoundary > heartBeat.Position.X)
                        {
                            currentTrack.LeftBoundary = heartBeat.Position.X;
                        }
                        if (currentTrack.RightBoundary < heartBeat.Position.X)
                        {
                            currentTrack.RightBoundary = heartBeat.Position.X;
                        }
                        if (currentTrack.TopBoundary < heartBeat.Position.Y)
                        {
                            currentTrack.TopBoundary = heartBeat.Position.Y;
                        }
                        if (currentTrack.BottomBoundary > heartBeat.Position.Y)
                        {
                            currentTrack.BottomBoundary = heartBeat.Position.Y;
                        }
                    }
                    
                    currentTrack.SumOfSpeedMeasurements += heartBeat.Position.Speed;
                    currentTrack.NumberOfValidPositions += 1;
                }
            }
        }
        
        /// <summary>
        /// Builds a heartbeat point: a position only when there is no group yet or the group is
        /// GPS, plus the timestamp, GSM signal, network availability and battery level.
        /// </summary>
        private TrackPoint GetNewTrackPoint()
        {
            var trackPoint = new TrackPoint();
            
            // gps, tee/gt challenge
            if (this.currentTrackGroup == null ||
                (this.currentTrackGroup != null && this.currentTrackGroup.TrackOrigin == TrackOrigin.GPS))
            {
                Position position = locationWatcher.LastKnownPosition;

                // A fix with HorizontalAccuracy above 100, for example 150, is discarded. The
                // point then has no position and counts toward the missing-fix cut.
                if (position != null && position.HorizontalAccuracy <= 100)
                {
                    trackPoint.Position = position;
                }
            }
            
            trackPoint.RecordedOnSutc = Time.Now;

            trackPoint.GSMSignal = deviceInformation.GSMStrength;
            trackPoint.InternetConnectivity = deviceInformation.IsNetworkAvailable.ToByte();
            trackPoint.BatteryStatus = deviceInformation.BatteryLevel;

            return trackPoint;
        }

        /// <summary>
        /// Stores currentPoint in the current track and saves the track. GUI tracks store no
        /// points, and a point equal to the last stored one is skipped.
        /// </summary>
        private void AddPointToCurrentTrack()
        {
            if (CurrentTrack.TrackOrigin == TrackOrigin.GUI) return;
            
            if (currentPoint == lastStoredPointForCurrentTrack){}
            else
            {
                var currentTrackPoint = currentPoint;
                
                //zapsat bod a uložit do dataset
                if (currentTrackPoint.Position == null &&
                    lastValidPointForCurrentTrack != null &&
                    lastValidPointForCurrentTrack.RecordedOnSutc > lastStoredPointForCurrentTrack.RecordedOnSutc)
                {
                    // When the new point has no fix, the newest positioned point not yet stored is
                    // stored first, so the track keeps its last known location.
                    CurrentTrackPoints.TrackPointsList.Add(lastValidPointForCurrentTrack);
                }
                        
                CurrentTrackPoints.TrackPointsList.Add(currentTrackPoint);

                // The whole in-memory set is passed on each call, not only the new point.
                BriverenRepositoryService.PutTrackPoints(CurrentTrack.TrackId, CurrentTrackPoints);

                lastStoredPointForCurrentTrack = currentTrackPoint;

                BriverenRepositoryService.UpdateTrack(CurrentTrack);

                FireOnPointAdded(this, currentTrackPoint);
            }
        }
        
        /// <summary>
        /// Time rules. A missing track returns HomeDestination so a new track is started.
        /// </summary>
        private CutReason? NeedInternalCut()
        {
            if (CurrentTrack == null)
            {
                return CutReason.HomeDestination;
            }
            
            var currentTime = DateTime.Now;
            // Cuts a track longer than 60 whenever the local clock's minute is 0 or 30, for
            // example at 10:30. A fresh track is not cut by this rule until its own Duration
            // passes 60.
            if (CurrentTrack.Duration > 60 && (currentTime.Minute % 30) == 0)
            {
                return CutReason.InternalDueToTime_3;
            }

            //pokud mezi sebou jsou v delce vice jak x minut
            if (lastStoredPointForCurrentTrack != null &&
                (Time.Now - lastStoredPointForCurrentTrack.RecordedOnSutc) > 600)
            {
                return CutReason.InternalDueToTime_600Inactivity;
            }

            return null;
        }
        
        /// <summary>
        /// A Timer built with only a callback has no due time, so it fires only after
        /// ScheduleNextHeartBeat. Its callback runs on a thread-pool thread.
        /// </summary>
        private void SetupHearBeatTimer()
        {
            if (heartBeatTimer != null)
            {
                heartBeatTimer.Dispose();
            }
            
            heartBeatTimer = new Timer(o => DoHeartBeat());
        }
        
        /// <summary>
        /// One-shot schedule: the period is Infinite, so each heartbeat must schedule the next one.
        /// </summary>
        private void ScheduleNextHeartBeat(int ms)
        {
            heartBeatTimer.Change(ms, Timeout.Infinite);
        }
        
        /// <summary>
        /// Cancels any pending heartbeat without disposing the timer, so Start can replace it
        /// later.
        /// </summary>
        private void PauseHearBeatTimer()
        {
            heartBeatTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }        
        /// <summary>
        /// Returns the last stored point, with or without a position, or null when there are no
        /// points.
        /// </summary>
        private TrackPoint GetLastPointForCurrentTrack()
        {
            if (CurrentTrackPoints != null &&
                CurrentTrackPoints.TrackPointsList != null &&
                CurrentTrackPoints.TrackPointsList.Count > 0)
            {
                return CurrentTrackPoints.TrackPointsList.Last();
            }
            return null;
        }
        
        /// <summary>
        /// Returns the last point that has a position, or null when no point has one.
        /// </summary>
        private TrackPoint GetLastValidPointForCurrentTrack()
        {
            TrackPoint result = null;
            
            if (CurrentTrackPoints != null &&
                CurrentTrackPoints.TrackPointsList != null &&
                CurrentTrackPoints.TrackPointsList.Count > 0)
            {
                var withPosition = CurrentTrackPoints.TrackPointsList.Where(p => p.Position != null);
                
                if (withPosition.Any())
                {   
                    result = withPosition.Last();
                }
            }
            
            return result;
        }
        
        /// <summary>
        /// Returns the second-to-last point that has a position, or null when fewer than two points
        /// have one.
        /// </summary>
        private TrackPoint GetLastButOneValidPointForCurrentTrack()
        {
            TrackPoint result = null;
            
            if (CurrentTrackPoints != null &&
                CurrentTrackPoints.TrackPointsList != null &&
                CurrentTrackPoints.TrackPointsList.Count > 0)
            {
                var withPosition = CurrentTrackPoints.TrackPointsList.Where(p => p.Position != null);
                
                if (withPosition.Any())
                {   
                    result = withPosition.Reverse().Skip(1).Take(1).FirstOrDefault();
                }
            }
            
            return result;
        }

        #endregion
    }
}
