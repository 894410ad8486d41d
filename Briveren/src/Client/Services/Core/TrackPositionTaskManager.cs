/*
 * Tracks single position requests, each under a token keyed by a new Guid: a caller adds a token,
 * starts a location request for it, and the resulting position is stored on the token and, by task
 * type and track or group id, saved through BriverenRepositoryService. After each request ends, a
 * reverse geocoding check is started, and the static geocoding event fills in the address of every
 * token whose position has the same X and Y. A token is removed once its location task has ended
 * and it has either no position or stored geocoding. Listeners learn of both steps through two
 * static events that carry only the token id. The constructor subscribes to a static event, which
 * Stop undoes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Briveren.Client.PlatformSpecific.Abstract;
using System.Threading;
using System.Threading.Tasks;
using Briveren.Client.PlatformSpecific;
using System.Security.Principal;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Data.Tracking;

namespace Briveren.Client.Services.Core
{
    /// <summary>
    /// State of one position request: its id and task type, the track or group it writes to, the
    /// pending task with its cancellation source, and the resulting position and geocoding.
    /// </summary>
    public class PositionTaskTrackToken
    {
        public Guid TokenId { get; set; }
        public PositionTaskType PositionTaskType { get; set; }

        public int? TrackId { get; set; }
        public Guid? TrackGroupId { get; set; }
        
        public CancellationTokenSource CancellationTokenSource { get; set; }
        public Task<Briveren.Data.Tracking.Position> LocationTask { get; set; }

        public Briveren.Data.Tracking.Position Position { get; set; }
        public string LongAddress { get; set; }
        public string ShortAddress { get; set; }
        /// <summary>
        /// Geocoding is kept as UTF-8 text of the Serialize bytes; RemoveTokenIfCompleted treats a
        /// non-null value as geocoding done.
        /// </summary>
        public string SerializedReverseGeocoding { get; set; }
        public bool RemoveOnReverseGeocodingCompleted { get; set; }
        public ReverseGeoCodingResult ReverseGeocoding
        {
            get
            {
                if (SerializedReverseGeocoding != null)
                {
                    // Each read deserializes a new object, so changes to the returned result are
                    // not stored back.
                    return ReverseGeoCodingResult.Deserialize(System.Text.Encoding.UTF8.GetBytes(SerializedReverseGeocoding));
                }
                return null;
            }
            set
            {
                // Null clears the text and both addresses, so all three stay in step.
                if (value == null)
                {
                    SerializedReverseGeocoding = null;
                    LongAddress = null;
                    ShortAddress = null;
                }
                else
                {
                    byte[] tmp = value.Serialize();
                    SerializedReverseGeocoding = System.Text.Encoding.UTF8.GetString(tmp, 0, tmp.Length);

                    LongAddress = value.LongAddress;
                    ShortAddress = value.ShortAddress;
                }
            }
        }
    }

    public class TrackPositionTaskManager
    {
        public delegate void OnPositionTaskCompletedHandler(Guid tokenId);
        /// <summary>
        /// Static, so handlers hear of every manager's tokens and must look the id up with
        /// GetToken.
        /// </summary>
        public static event OnPositionTaskCompletedHandler OnPositionTaskCompleted;

        public delegate void OnReverseGeocodingUpdatedHandler(Guid tokenId);
        public static event OnReverseGeocodingUpdatedHandler OnReverseGeocodingUpdated;

        /// <summary>
        /// Read and changed from the UI, location and geocoding threads, so every read and change
        /// is safe without a lock.
        /// </summary>
        private ConcurrentDictionary<Guid, PositionTaskTrackToken> tokens;

        /// <summary>
        /// Read on each call, so a request uses whichever watcher the environment holds at that
        /// moment.
        /// </summary>
        private ILocationWatcher locationWatcher
        {
            get
            {
                return AppEnvironmentService.Instance.MainLocationWatcher;
            }
        }

        public TrackPositionTaskManager()
        {
            this.tokens = new ConcurrentDictionary<Guid, PositionTaskTrackToken>();

            // Links the instance to a static event; until Stop runs, the event keeps it referenced
            // and its handler keeps running.
            ReverseGeocodingManager.ReverseGeocodingUpdated += this.ReverseGeocodingManager_ReverseGeocodingUpdated;
        }

        /// <summary>
        /// Cancels pending requests but leaves the tokens in the dictionary.
        /// </summary>
        public void Stop()
        {
            foreach (var token in this.tokens.Values)
            {
                StopTokenTask(token);
            }

            ReverseGeocodingManager.ReverseGeocodingUpdated -= this.ReverseGeocodingManager_ReverseGeocodingUpdated;
        }

        private void ReverseGeocodingManager_ReverseGeocodingUpdated(int x, int y, ReverseGeoCodingResult reverseGeoCodingResult)
        {
            // A snapshot, because RemoveTokenIfCompleted may remove entries while the loop runs.
            var searchTokens = this.tokens.Values.ToArray();
            foreach (var token in searchTokens)
            {
                if (token.Position == null)
                    continue;

                // Exact match on X and Y, so every token at the same coordinates gets the same
                // result.
                if (token.Position.X == x && token.Position.Y == y)
                {
                    // This also sets LongAddress, so GetNextPositionWithoutReverseGeocoding stops
                    // returning this token.
                    token.ReverseGeocoding = reverseGeoCodingResult;
                    if (token.TrackGroupId.HasValue && token.PositionTaskType == PositionTaskType.NonGpsMeasuredTrackGroupEndLocation)
                    {
                        BriverenRepositoryService.SetNonGpsMeasuredTrackEndGeocoding(token.TrackGroupId.Value, reverseGeoCodingResult);
                    }
                    if (token.TrackGroupId.HasValue && token.PositionTaskType == PositionTaskType.NonGpsMeasuredTrackGroupStartLocation)
                    {
                        BriverenRepositoryService.SetNonGpsTrackGroupStartGeocoding(token.TrackGroupId.Value, reverseGeoCodingResult, false, -1);
                    }

                    FireOnReverseGeocodingUpdated(token.TokenId);

                    // With geocoding now stored, removal still waits until the location task has
                    // ended; a token with neither a track id nor the remove flag stays until
                    // RemoveToken.
                    if (token.TrackId != null)
                        RemoveTokenIfCompleted(token.TokenId);

                    if (token.RemoveOnReverseGeocodingCompleted)
                        RemoveTokenIfCompleted(token.TokenId);
                }
            }
        }

        /// <summary>
        /// Stores the group id and remove flag; the other overload leaves both unset, so the group
        /// saves in PositionAcquired are skipped for it.
        /// </summary>
        public Guid AddNewToken(PositionTaskType taskType, Guid trackGroupId, bool removeOnReverseGeocodingCompleted)
        {
            var token = new PositionTaskTrackToken
            {
                TokenId = Guid.NewGuid(),
                PositionTaskType = taskType,
                TrackGroupId = trackGroupId,
                RemoveOnReverseGeocodingCompleted = removeOnReverseGeocodingCompleted,
            };
            this.tokens[token.TokenId] = token;

            return token.TokenId;
        }

        public Guid AddNewToken(PositionTaskType taskType)
        {
            var token = new PositionTaskTrackToken
            {
                TokenId = Guid.NewGuid(),
                PositionTaskType = taskType,
            };
            this.tokens[token.TokenId] = token;

            return token.TokenId;
        }

        /// <summary>
        /// Cancels any pending request before removing; an unknown id is ignored.
        /// </summary>
        public void RemoveToken(Guid tokenId)
        {
            if (this.tokens.ContainsKey(tokenId))
            {
                StopTokenTask(this.tokens[tokenId]);

                PositionTaskTrackToken removed;
                this.tokens.TryRemove(tokenId, out removed);
            }
        }

        /// <summary>
        /// Returns null for an unknown id, e.g. one already removed after completion.
        /// </summary>
        public PositionTaskTrackToken GetToken(Guid tokenId)
        {
            if (this.tokens.ContainsKey(tokenId))
            {
                return this.tokens[tokenId];
            }

            return null;
        }

        public void TryToAcquirePosition(Guid tokenId)
        {
            // A request needs an existing token; an unknown id throws.
            if (!this.tokens.ContainsKey(tokenId))
                throw new InvalidOperationException();

            var token = this.tokens[tokenId];

            var cancellationTokenSource = new CancellationTokenSource();
            var positionTask = locationWatcher.GetPosition(cancellationTokenSource, 180000);

            // The two continuations are exclusive: success passes the result, a cancelled or
            // faulted task passes null.
            positionTask.ContinueWith((pt) =>
            {
                Position position = pt.Result;
                PositionAcquired(tokenId, position);
            }, TaskContinuationOptions.OnlyOnRanToCompletion);

            // A cancelled or faulted request reports a null position.
            positionTask.ContinueWith((pt) =>
            {
                PositionAcquired(tokenId, null);
            }, TaskContinuationOptions.NotOnRanToCompletion);

            // Stored before Start, so the continuation that sets these to null always runs after
            // they are set and cannot be overwritten by them.
            token.LocationTask = positionTask;
            token.CancellationTokenSource = cancellationTokenSource;

            positionTask.Start();
        }

        /// <summary>
        /// Returns early when the token was removed in the meantime. Saves follow the type: track
        /// types need TrackId, group types need TrackGroupId; with any other type or a missing id
        /// the position stays only on the token.
        /// </summary>
        void PositionAcquired(Guid tokenId, Position position)
        {
            if (!this.tokens.ContainsKey(tokenId))
                return;
            var token = this.tokens[tokenId];
            token.Position = position;
            if (position != null)
            {
                switch (token.PositionTaskType)
                {
                    case PositionTaskType.TrackStartLocation:
                        if (token.TrackId != null)
                            BriverenRepositoryService.SetNonGpsTrackStartPosition(token.TrackId.Value, position, false, -1);
                        break;
                    case PositionTaskType.TrackEndLocation:
                        if (token.TrackId != null)
                            BriverenRepositoryService.SetNonGpsTrackEndPosition(token.TrackId.Value, position, false, -1);
                        break;
                    case PositionTaskType.NonGpsMeasuredTrackGroupStartLocation:
                        if (token.TrackGroupId != null)
                            BriverenRepositoryService.SetNonGpsTrackGroupStartPosition(token.TrackGroupId.Value, position, false, -1);
                        break;
                    case PositionTaskType.NonGpsMeasuredTrackGroupEndLocation:
                        if (token.TrackGroupId != null)
                            BriverenRepositoryService.SetNonGpsMeasuredTrackEndPosition(token.TrackGroupId.Value, position);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // With no position and the task already ended, the token is removed here, yet the
                // steps below still run, so event handlers find GetToken returning null.
                RemoveTokenIfCompleted(tokenId);
            }
            
            // Cleared so IsInProgress and StopTokenTask ignore this token from now on.
            token.LocationTask = null;
            token.CancellationTokenSource = null;

            // Started even when the position is null.
            ReverseGeocodingManager.CheckForNonGeocodedItemsAsync();

            FireOnPositionTaskCompleted(tokenId);
        }

        /// <summary>
        /// Returns the first token, in the dictionary's unspecified order, that has a position but
        /// a blank long address; null if none. A geocoding result with an empty LongAddress leaves
        /// its token eligible again.
        /// </summary>
        public CyradexCoordinates GetNextPositionWithoutReverseGeocoding()
        {
            foreach (var tkn in this.tokens.Values)
            {
                if (tkn.Position != null && String.IsNullOrWhiteSpace(tkn.LongAddress))
                {
                    return new CyradexCoordinates { X = tkn.Position.X, Y = tkn.Position.Y }; 
                }
            }
            return null;
        }

        /// <summary>
        /// Complete means no unfinished location task and either no position or stored geocoding.
        /// Example: a position with null geocoding keeps the token; once geocoding is set, the next
        /// call removes it.
        /// </summary>
        public void RemoveTokenIfCompleted(Guid tokenId)
        {
            if (!this.tokens.ContainsKey(tokenId))
                return;

            var token = GetToken(tokenId);

            var completed = true;

            if (token.LocationTask != null && !token.LocationTask.IsCompleted)
                completed = false;

            if (token.SerializedReverseGeocoding == null && token.Position != null)
                completed = false;

            if (completed)
            {
                RemoveToken(tokenId);
            }
        }

        private static void FireOnReverseGeocodingUpdated(Guid tokenId)
        {
            // Copied to a local so an unsubscribe between the check and the call cannot leave a
            // null handler.
            var handler = OnReverseGeocodingUpdated;
            if (handler != null)
            {
                handler(tokenId);
            }
        }

        private static void FireOnPositionTaskCompleted(Guid tokenId)
        {
            var handler = OnPositionTaskCompleted;
            if (handler != null)
            {
                handler(tokenId);
            }
        }

        /// <summary>
        /// Cancels only when a task is held; any exception from Cancel is swallowed so Stop and
        /// RemoveToken carry on.
        /// </summary>
        static void StopTokenTask(PositionTaskTrackToken token)
        {
            try
            {
                if (token.LocationTask != null)
                    token.CancellationTokenSource.Cancel();
            }
            catch
            { }
        }

        /// <summary>
        /// Only status Running counts; a task still waiting to run reports false.
        /// </summary>
        public bool IsInProgress()
        {
            foreach (var token in this.tokens.Values)
            {
                if (token.LocationTask != null
                    && token.LocationTask.Status == TaskStatus.Running)
                    return true;
            }
            return false;
        }
    }
}
