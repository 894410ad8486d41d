/*
 * Stores trips locally as track groups, each with a group info record and one or more tracks, and
 * records user edits as trip-book change entries. Every method takes the shared locker, and
 * several call each other while holding it, which Monitor-based locks allow on the same thread.
 * The non-GPS start/end position and geocoding setters keep one timestamp per field: a local edit
 * always moves it strictly forward, while a server value is applied only if it is not older than
 * the stored one. A position change also rebuilds the track's point list around a synthetic first
 * or last point. Manual insertion, odometer edits and closing a track finish by reassigning the
 * group's expenses.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Briveren.Client.Data;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Db;
using Briveren.Client.Services.Model;
using Briveren.Data.General;
using Briveren.Cyradex;
using Briveren.Data.Tracking;

namespace Briveren.Client.Services.Services
{
	public partial class BriverenRepositoryService
	{
		#region Methods

		/// <summary>
		/// Builds a closed single-track group from user input and inserts it, logging
		/// TripGroupAdded. It then routes positions and geocoding through the non-GPS setters, so
		/// those fields also get their timestamps, change entries, point rebuild and events.
		/// Duration is derived as finished minus started, e.g. 1000 and 1600 give 600.
		/// </summary>
		static public void InsertManualTrackGroup(Guid trackGroupId, string name, int distance, Permission permission,
			int startedOnSutc, int finishedOnSutc, int? assetId, long? odometerStart, long? odometerEnd, int[] attributeValueIds,
			string customAddressFrom, string customAddressTo, Position positionFrom, ReverseGeoCodingResult reverseGeocodingFrom,
			Position positionTo, ReverseGeoCodingResult reverseGeocodingTo)
		{
			lock (locker)
			{
				// Attribute and custom-address timestamps start at 0, not at the current time.
				var tgNew = new TrackGroupInfo
				{
					TrackGroupId = trackGroupId,
					Name = name,
					Permission = permission,
					AttributeValueIds = attributeValueIds,
					AttributesUpdatedOnSutc = 0,
					CustomAddressFrom = customAddressFrom,
					CustomAddressFromUpdatedOnSutc = 0,
					CustomAddressTo = customAddressTo,
					CustomAddressToUpdatedOnSutc = 0,
					InstallationId = AppEnvironmentService.Instance.InstallationId,
					Platform = AppEnvironmentService.Instance.Platform
				};

				// A custom address that equals the geocoded long address adds nothing, so both its
				// text and its timestamp are set to null instead of being stored as an override.
				if (reverseGeocodingFrom != null && reverseGeocodingFrom.LongAddress == customAddressFrom)
				{
					tgNew.CustomAddressFrom = null;
					tgNew.CustomAddressFromUpdatedOnSutc = null;
				}

				if (reverseGeocodingTo != null && reverseGeocodingTo.LongAddress == customAddressTo)
				{
					tgNew.CustomAddressTo = null;
					tgNew.CustomAddressToUpdatedOnSutc = null;
				}

				// Missing odometer values become 0. Coordinates are copied here already, so the
				// position setters called below find no change and keep the geocoding.
				var Track = new Track
				{
					TrackGroupId = tgNew.TrackGroupId,
					IsClosed = true,
					AssetId = assetId,
					OdometerStart = odometerStart ?? 0,
					OdometerEnd = odometerEnd ?? 0,
					TrackLength = distance,
					StartedOnSutc = startedOnSutc,
					FinishedOnSutc = finishedOnSutc,
					Duration = finishedOnSutc - startedOnSutc,
					EndCutReason = CutReason.Unknown,
					InstallationId = AppEnvironmentService.Instance.InstallationId,
					Platform = AppEnvironmentService.Instance.Platform,
					XFrom = positionFrom != null ? (int?)positionFrom.X : null,
					YFrom = positionFrom != null ? (int?)positionFrom.Y : null,
					TrackOrigin = TrackOrigin.MigratedFromOlderVersion,
					XTo = positionTo != null ? (int?)positionTo.X : null,
					YTo = positionTo != null ? (int?)positionTo.Y : null
				};

				// Inserts the group info and its attribute values before the track, then fires the
				// group-added event. The calls below read Track.TrackId, so they depend on this
				// insert having set it.
				InserNewTrack(tgNew, Track);

				BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem
				{
					ChangeType = TripBookChangeType.TripGroupAdded,
					TrackGroupId = tgNew.TrackGroupId,
					UpdatedOnSutc = Time.Now
				});

				// Positions are applied before geocoding because a position setter that sees
				// different coordinates clears the geocoding; applying geocoding afterwards keeps
				// it.
				if (positionFrom != null)
				{
					SetNonGpsTrackStartPosition(Track.TrackId, positionFrom);
				}
				if (positionTo != null)
				{
					SetNonGpsTrackEndPosition(Track.TrackId, positionTo);
				}
				if (reverseGeocodingFrom != null)
				{
					SetNonGpsTrackStartGeocoding(Track.TrackId, reverseGeocodingFrom);
				}
				if (reverseGeocodingTo != null)
				{
					SetNonGpsTrackEndGeocoding(Track.TrackId, reverseGeocodingTo);
				}

				// The group is reloaded after every write above, so expense reassignment sees the
				// final state.
				var tg = GetTrackGroup(trackGroupId);

				ReasssignTrackGroupExpenses(tg);
			}
		}

		#region Non GPS group

		/// <summary>
		/// The group-level setters resolve the start side to FirstTrack and the end side to
		/// LastTrack, then delegate. They do nothing if the group or that track is missing.
		/// </summary>
		public static void SetNonGpsTrackGroupStartPosition(Guid trackGroupId, Position position, bool isFromServer = false, int time = -1)
		{
			lock (locker)
			{
				var tg = GetTrackGroup(trackGroupId);
				if (tg == null) return;

				var track = tg.FirstTrack;
				if (track == null) return;

				SetNonGpsTrackStartPosition(track.TrackId, position, isFromServer, time);
			}
		}

		public static void SetNonGpsTrackGroupStartGeocoding(Guid trackGroupId, ReverseGeoCodingResult geocoding, bool isFromServer = false, int time = -1)
		{
			lock (locker)
			{
				var tg = GetTrackGroup(trackGroupId);
				if (tg == null) return;

				var track = tg.FirstTrack;
				if (track == null) return;

				SetNonGpsTrackStartGeocoding(track.TrackId, geocoding, isFromServer, time);
			}
		}

		public static void SetNonGpsTrackGroupEndGeocoding(Guid trackGroupId, ReverseGeoCodingResult geocoding, bool isFromServer = false, int time = -1)
		{
			lock (locker)
			{
				var tg = GetTrackGroup(trackGroupId);
				if (tg == null) return;

				var track = tg.LastTrack;
				if (track == null) return;

				SetNonGpsTrackEndGeocoding(track.TrackId, geocoding, isFromServer, time);
			}
		}

		public static void SetNonGpsTrackGroupEndPosition(Guid trackGroupId, Position position, bool isFromServer = false, int time = -1)
		{
			lock (locker)
			{
				var tg = GetTrackGroup(trackGroupId);
				if (tg == null) return;

				var track = tg.LastTrack;
				if (track == null) return;

				SetNonGpsTrackEndPosition(track.TrackId, position, isFromServer, time);
			}
		}

		#endregion Non GPS group

		/// <summary>
		/// Returns false if the track is missing or a server value is older than the stored
		/// timestamp; otherwise it persists the position and returns true. The start geocoding is
		/// cleared whenever the coordinates change.
		/// </summary>
		public static bool SetNonGpsTrackStartPosition(int trackId, Position position, bool isFromServer = false, int time = -1)
		{
			lock (locker)
			{
				var track = BriverenAppRepository.GetTrack(trackId);
				if (track == null) return false;

				var tgInfo = GetTrackGroupInfo(track.TrackGroupId);

				// A local edit uses the given time, or now when time is -1. If the stored stamp is
				// not below that time, it is bumped by one instead. Example: stored 500 and time
				// 500 give 501; time 600 gives 600.
				if (!isFromServer)
				{
					if (time == -1)
					{
						time = Time.Now;
					}
					if (tgInfo.NonGpsTrackGroupStartPositionUpdatedOnSutc < time)
					{
						tgInfo.NonGpsTrackGroupStartPositionUpdatedOnSutc = time;
					}
					else
					{
						tgInfo.NonGpsTrackGroupStartPositionUpdatedOnSutc++;
					}
				}
				else
				{
					// Server updates win ties: with a stored stamp of 600, a server time of 600 is
					// applied and 550 is rejected.
					if (tgInfo.NonGpsTrackGroupStartPositionUpdatedOnSutc > time)
					{
						return false;
					}
					tgInfo.NonGpsTrackGroupStartPositionUpdatedOnSutc = time;
				}

				// True when the coordinates were added, removed or moved. The geocoding stamp is
				// then reset to 0, so any later geocoding with a non-negative time is accepted.
				if ((track.XFrom == null && position != null) 
					|| (track.XFrom != null && position == null) 
					|| (track.XFrom != null && position != null && (track.XFrom != position.X || track.YFrom != position.Y)))
				{
					tgInfo.NonGpsTrackGroupStartGeocodingUpdatedOnSutc = 0;
					track.ReverseGeocodingFrom = null;
				}

				// PlaceIdFrom is overwritten only when a place matches. If no place matches, or
				// position is null, the previous value stays.
				if (position != null)
				{
					var place = TryMatchPlace(position.X, position.Y);
					if (place != null)
					{
						track.PlaceIdFrom = place.PlaceId;
					}
				}

				track.XFrom = position != null ? (int?)position.X : null;
				track.YFrom = position != null ? (int?)position.Y : null;

				BriverenAppRepository.UpdateTrack(track);

				// Keeps the in-memory current track in step with the stored one.
				if (currentTrack != null && track.TrackId == currentTrack.TrackId)
				{
					currentTrack.XFrom = track.XFrom;
					currentTrack.YFrom = track.YFrom;
					currentTrack.PlaceIdFrom = track.PlaceIdFrom;
				}

				BriverenAppRepository.UpdateTrackGroupInfo(tgInfo);

				// Rebuilds the point list: a synthetic point at StartedOnSutc with zero distance
				// and duration and the fixed value 255 in three status fields, followed by the old
				// points minus any at exactly StartedOnSutc. Example: start 1000 and old points at
				// 1000, 1200 and 1600 give synthetic 1000, then 1200 and 1600.
				var points = BriverenAppRepository.GetTrackPoints(trackId);
				var dataset = new TrackPointsDataSet();

				if (position != null)
				{
					// This sets RecordedOnSutc on the Position object the caller passed in.
					position.RecordedOnSutc = track.StartedOnSutc;
				}

				dataset.TrackPointsList.Add(new TrackPoint
				{
					BatteryStatus = 255,
					DistanceFromStart = 0,
					DurationFromStart = 0,
					GSMSignal = 255,
					InternetConnectivity = 255,
					Position = position,
					RecordedOnSutc = track.StartedOnSutc
				});

				if (points != null && points.TrackPointsList.Count > 0)
				{
					dataset.TrackPointsList.AddRange(from p in points.TrackPointsList where p.RecordedOnSutc != track.StartedOnSutc select p);
				}

				// Only local edits are logged, so server updates are not sent back. The entry
				// carries time, not the stored stamp, which may be larger after a bump.
				if (!isFromServer)
				{
					BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem
					{
						ChangeType = TripBookChangeType.StartPositionChanged,
						TrackGroupId = track.TrackGroupId,
						UpdatedOnSutc = time
					});
				}

				// The points are written before the event fires, so handlers can read the rebuilt
				// list.
				BriverenAppRepository.PutTrackPoints(trackId, dataset);

				FireOnNonGpsTrackGroupStartPositionSet(track.TrackGroupId);

				return true;
			}
		}

		/// <summary>
		/// Mirrors the start setter for the end side. Here the place match runs before the
		/// geocoding check, and the synthetic point is appended last.
		/// </summary>
		public static bool SetNonGpsTrackEndPosition(int trackId, Position position, bool isFromServer = false, int time = -1)
		{
			lock (locker)
			{
				var track = BriverenAppRepository.GetTrack(trackId);
				if (track == null) return false;

				var tgInfo = GetTrackGroupInfo(track.TrackGroupId);

				if (!isFromServer)
				{
					if (time == -1)
					{
						time = Time.Now;
					}
					if (tgInfo.NonGpsTrackGroupEndPositionUpdatedOnSutc < time)
					{
						tgInfo.NonGpsTrackGroupEndPositionUpdatedOnSutc = time;
					}
					else
					{
						tgInfo.NonGpsTrackGroupEndPositionUpdatedOnSutc++;
					}
				}
				else
				{
					if (tgInfo.NonGpsTrackGroupEndPositionUpdatedOnSutc > time)
					{
						return false;
					}
					tgInfo.NonGpsTrackGroupEndPositionUpdatedOnSutc = time;
				}

				if (position != null)
				{
					var place = TryMatchPlace(position.X, position.Y);
					if (place != null)
					{
						track.PlaceIdTo = place.PlaceId;
					}
				}

				if ((track.XTo == null && position != null)
					|| (track.XTo != null && position == null)
					|| (track.XTo != null && position != null && (track.XTo != position.X || track.YTo != position.Y)))
				{
					tgInfo.NonGpsTrackGroupEndGeocodingUpdatedOnSutc = 0;
					track.ReverseGeocodingTo = null;
				}

				track.XTo = position != null ? (int?)position.X : null;
				track.YTo = position != null ? (int?)position.Y : null;

				if (currentTrack != null && track.TrackId == currentTrack.TrackId)
				{
					currentTrack.XTo = track.XTo;
					currentTrack.YTo = track.YTo;
					currentTrack.PlaceIdTo = track.PlaceIdTo;
				}

				BriverenAppRepository.UpdateTrack(track);
				BriverenAppRepository.UpdateTrackGroupInfo(tgInfo);

				var points = BriverenAppRepository.GetTrackPoints(trackId);
				var dataset = new TrackPointsDataSet();

				if (position != null)
				{
					position.RecordedOnSutc = track.FinishedOnSutc;
				}

				// Keeps old points except any at exactly FinishedOnSutc, which the new end point
				// replaces.
				if (points != null && points.TrackPointsList.Count > 0)
				{
					dataset.TrackPointsList.AddRange(from p in points.TrackPointsList where p.RecordedOnSutc != track.FinishedOnSutc select p);
				}

				// The end point's DurationFromStart is finished minus started, e.g. 1000 and 1600
				// give 600. Its DistanceFromStart is 0.
				dataset.TrackPointsList.Add(new TrackPoint
				{
					BatteryStatus = 255,
					DistanceFromStart = 0,
					DurationFromStart = track.FinishedOnSutc-track.StartedOnSutc,
					GSMSignal = 255,
					InternetConnectivity = 255,
					Position = position,
					RecordedOnSutc = track.FinishedOnSutc
				});

				if (!isFromServer)
				{
					BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem
					{
						ChangeType = TripBookChangeType.EndPositionChanged,
						TrackGroupId = track.TrackGroupId,
						UpdatedOnSutc = time
					});
				}

				BriverenAppRepository.PutTrackPoints(trackId, dataset);

				FireOnNonGpsTrackGroupEndPositionSet(track.TrackGroupId);

				return true;
			}
		}

		/// <summary>
		/// Uses the same timestamp rules as the position setters but returns nothing; a stale
		/// server value is simply dropped. A null geocoding is stored as given.
		/// </summary>
		public static void SetNonGpsTrackStartGeocoding(int trackId, ReverseGeoCodingResult geocoding, bool isFromServer = false, int time = -1)
		{
			lock (locker)
			{
				var track = BriverenAppRepository.GetTrack(trackId);
				if (track == null) return;

				var tgInfo = GetTrackGroupInfo(track.TrackGroupId);

				if (!isFromServer)
				{
					if (time == -1)
					{
						time = Time.Now;
					}
					if (tgInfo.NonGpsTrackGroupStartGeocodingUpdatedOnSutc < time)
					{
						tgInfo.NonGpsTrackGroupStartGeocodingUpdatedOnSutc = time;
					}
					else
					{
						tgInfo.NonGpsTrackGroupStartGeocodingUpdatedOnSutc++;
					}
				}
				else
				{
					if (tgInfo.NonGpsTrackGroupStartGeocodingUpdatedOnSutc > time)
					{
						return;
					}
					tgInfo.NonGpsTrackGroupStartGeocodingUpdatedOnSutc = time;
				}

				track.ReverseGeocodingFrom = geocoding;

				if (currentTrack != null && track.TrackId == currentTrack.TrackId)
				{
					currentTrack.ReverseGeocodingFrom = track.ReverseGeocodingFrom;
				}

				BriverenAppRepository.UpdateTrack(track);
				BriverenAppRepository.UpdateTrackGroupInfo(tgInfo);

				if (!isFromServer)
				{
					BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem
					{
						ChangeType = TripBookChangeType.StartGeocodingChanged,
						TrackGroupId = track.TrackGroupId,
						UpdatedOnSutc = time
					});
				}

				// The start and end geocoding setters both raise this same event.
				FireOnNonGpsTrackGroupGeocodingSet(track.TrackGroupId);
			}
		}

		/// <summary>
		/// Unlike the start variant, this also returns early when the group info is missing.
		/// </summary>
		public static void SetNonGpsTrackEndGeocoding(int trackId, ReverseGeoCodingResult geocoding, bool isFromServer = false, int time = -1)
		{
			lock (locker)
			{
				var track = BriverenAppRepository.GetTrack(trackId);
				if (track == null) return;

				var tgInfo = GetTrackGroupInfo(track.TrackGroupId);
				if (tgInfo == null) return;

				if (!isFromServer)
				{
					if (time == -1)
					{
						time = Time.Now;
					}
					if (tgInfo.NonGpsTrackGroupEndGeocodingUpdatedOnSutc < time)
					{
						tgInfo.NonGpsTrackGroupEndGeocodingUpdatedOnSutc = time;
					}
					else
					{
						tgInfo.NonGpsTrackGroupEndGeocodingUpdatedOnSutc++;
					}
				}
				else
				{
					if (tgInfo.NonGpsTrackGroupEndGeocodingUpdatedOnSutc > time)
					{
						return;
					}
					tgInfo.NonGpsTrackGroupEndGeocodingUpdatedOnSutc = time;
				}

				track.ReverseGeocodingTo = geocoding;

				if (currentTrack != null && track.TrackId == currentTrack.TrackId)
				{
					currentTrack.ReverseGeocodingTo = track.ReverseGeocodingTo;
				}

				BriverenAppRepository.UpdateTrack(track);
				BriverenAppRepository.UpdateTrackGroupInfo(tgInfo);

				if (!isFromServer)
				{
					BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem
					{
						ChangeType = TripBookChangeType.EndGeocodingChanged,
						TrackGroupId = track.TrackGroupId,
						UpdatedOnSutc = time
					});
				}

				FireOnNonGpsTrackGroupGeocodingSet(track.TrackGroupId);
			}
		}

		public static void UpdateTrack(Track track)
		{
			lock (locker)
			{
				BriverenAppRepository.UpdateTrack(track);
			}
		}

		/// <summary>
		/// Creates the group info if missing, sets the value and stamps it: a stored stamp at or
		/// after now is bumped by one, otherwise it becomes now. Example: 1000 with now 1000 gives
		/// 1001. A null stamp fails the lifted comparison and becomes now, so .Value below always
		/// has a value.
		/// </summary>
		public static void TrackGroupOdometerStartAdjustment(Guid trackGroupId, long odometerValue)
		{
			lock (locker)
			{
				var tgInfo = BriverenAppRepository.GetTrackGroupInfo(trackGroupId);
				if (tgInfo == null)
				{
					tgInfo = new TrackGroupInfo { TrackGroupId = trackGroupId };
					BriverenAppRepository.InsertTrackGroupInfo(tgInfo);
				}

				tgInfo.OdometerStartAdjustment = odometerValue;
				int now = Time.Now;
				if (tgInfo.OdometerStartAdjustmentUpdatedOnSutc >= now)
				{
					tgInfo.OdometerStartAdjustmentUpdatedOnSutc++;
				}
				else
				{
					tgInfo.OdometerStartAdjustmentUpdatedOnSutc = now;
				}

				BriverenAppRepository.UpdateTrackGroupInfo(tgInfo);

				BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem
				{
					ChangeType = TripBookChangeType.OdometerStartAdjust,
					TrackGroupId = trackGroupId,
					UpdatedOnSutc = tgInfo.OdometerStartAdjustmentUpdatedOnSutc.Value
				});

				var tg = GetTrackGroup(trackGroupId);

				ReasssignTrackGroupExpenses(tg);

				// The event receives now, which can differ from the stored stamp after a bump.
				FireOnTrackGroupOdometerStartAdjustment(trackGroupId, odometerValue, now);
			}
		}

		/// <summary>
		/// Same steps and stamp rule as the start adjustment, applied to the end odometer fields.
		/// </summary>
		public static void TrackGroupOdometerEndAdjustment(Guid trackGroupId, long odometerValue)
		{
			lock (locker)
			{
				var tgInfo = BriverenAppRepository.GetTrackGroupInfo(trackGroupId);
				if (tgInfo == null)
				{
					tgInfo = new TrackGroupInfo { TrackGroupId = trackGroupId };
					BriverenAppRepository.InsertTrackGroupInfo(tgInfo);
				}

				tgInfo.OdometerEndAdjustment = odometerValue;
				int now = Time.Now;
				if (tgInfo.OdometerEndAdjustmentUpdatedOnSutc >= now)
				{
					tgInfo.OdometerEndAdjustmentUpdatedOnSutc++;
				}
				else
				{
					tgInfo.OdometerEndAdjustmentUpdatedOnSutc = now;
				}

				BriverenAppRepository.UpdateTrackGroupInfo(tgInfo);

				BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem
				{
					ChangeType = TripBookChangeType.OdometerEndAdjust,
					TrackGroupId = trackGroupId,
					UpdatedOnSutc = tgInfo.OdometerEndAdjustmentUpdatedOnSutc.Value
				});

				var tg = GetTrackGroup(trackGroupId);

				ReasssignTrackGroupExpenses(tg);

				FireOnTrackGroupOdometerEndAdjustment(trackGroupId, odometerValue, now);
			}
		}

		/// <summary>
		/// Same stamp rule as the odometer adjustments, but no expense reassignment follows.
		/// </summary>
		public static void TrackGroupDistanceAdjustment(Guid trackGroupId, int distance)
		{
			lock (locker)
			{
				var tgInfo = BriverenAppRepository.GetTrackGroupInfo(trackGroupId);
				if (tgInfo == null)
				{
					tgInfo = new TrackGroupInfo { TrackGroupId = trackGroupId };
					BriverenAppRepository.InsertTrackGroupInfo(tgInfo);
				}

				tgInfo.DistanceAdjustment = distance;
				int now = Time.Now;
				if (tgInfo.DistanceAdjustmentUpdatedOnSutc >= now)
				{
					tgInfo.DistanceAdjustmentUpdatedOnSutc++;
				}
				else
				{
					tgInfo.DistanceAdjustmentUpdatedOnSutc = now;
				}

				BriverenAppRepository.UpdateTrackGroupInfo(tgInfo);

				BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem
				{
					ChangeType = TripBookChangeType.DistanceAdjust,
					TrackGroupId = trackGroupId,
					UpdatedOnSutc = tgInfo.DistanceAdjustmentUpdatedOnSutc.Value
				});

				FireOnTrackGroupDistanceAdjustment(trackGroupId, distance, now);
			}
		}

		public static TrackPointsDataSet GetTrackPoints(int trackId)
		{
			lock (locker)
			{
				return BriverenAppRepository.GetTrackPoints(trackId);
			}
		}

		public static void PutTrackPoints(int trackId, TrackPointsDataSet points)
		{
			lock (locker)
			{
				BriverenAppRepository.PutTrackPoints(trackId, points);
			}
		}

		/// <summary>
		/// Marks the track and any matching current track as closed, persists it, fires the event
		/// and then reassigns the group's expenses.
		/// </summary>
		public static void CloseTrack(Track track)
		{
			lock (locker)
			{
				track.IsClosed = true;

				if (currentTrack != null && track.TrackId == currentTrack.TrackId)
				{
					currentTrack.IsClosed = true;
				}

				BriverenAppRepository.UpdateTrack(track);
				FireOnTrackClosed(track.TrackGroupId, track.TrackId);

				var tg = GetTrackGroup(track.TrackGroupId);

				ReasssignTrackGroupExpenses(tg);
			}
		}

		public static void RetrieveTrackGroupAttributeValues(TrackGroupInfo tgInfo)
		{
			lock (locker)
			{
				BriverenAppRepository.RetrieveTrackGroupAttributeValues(tgInfo);
			}
		}

		/// <summary>
		/// Pages through tracks 50 at a time. The next page starts at the last yielded id plus one,
		/// e.g. a page ending at 59 continues from 60, and it stops on a null or empty page. As an
		/// iterator, it takes the lock only when enumeration begins and holds it until the loop
		/// ends or the enumerator is disposed, including while the caller handles each track.
		/// </summary>
		public static IEnumerable<Track> GetMeasuredTracksFromId(int trackId)
		{
			lock (locker)
			{
				var myTrackId = trackId;
				while (true)
				{
					var tracks = BriverenAppRepository.GetMeasuredTracksFromId(myTrackId, 50);
					if (tracks == null || tracks.Count == 0)
					{
						break;
					}

					foreach (var track in tracks)
					{
						yield return track;
						myTrackId = track.TrackId + 1;
					}
				}
			}
		}

		public static Track GetMyLastMeasuredTrack()
		{
			lock (locker)
			{
				return BriverenAppRepository.GetMyLastMeasuredTrack();
			}
		}

		public static Guid? GetMyLastClosedTrackGroupId()
		{
			lock (locker)
			{
				return BriverenAppRepository.GetMyLastClosedTrackGroupId();
			}
		}

		public static Track GetTrackByServerId(long trackId)
		{
			lock (locker)
			{
				return BriverenAppRepository.GetTrackByServerId(trackId);
			}
		}

		public static Track GetTrack(int trackId)
		{
			lock (locker)
			{
				return BriverenAppRepository.GetTrack(trackId);
			}
		}

		/// <summary>
		/// Returns the odometer reading for the given time and reports the related vehicle id
		/// through vehicleId.
		/// </summary>
		public static long? GetOdometer(int recordedOnSutc, out int? vehicleId)
		{
			lock (locker)
			{
				return BriverenAppRepository.GetOdometer(recordedOnSutc, out vehicleId);
			}
		}

		public static void InsertTrackGroupInfo(TrackGroupInfo trackGroupInfo)
		{
			lock (locker)
			{
				BriverenAppRepository.InsertTrackGroupInfo(trackGroupInfo);
			}
		}

		/// <summary>
		/// With a null group info only the track is inserted and no event fires. Otherwise the
		/// group and its attribute values are stored first, and the event fires only once the track
		/// exists.
		/// </summary>
		public static void InserNewTrack(TrackGroupInfo newTg, Track track)
		{
			lock (locker)
			{
				if (newTg != null)
				{
					BriverenAppRepository.InsertTrackGroupInfo(newTg);
					BriverenAppRepository.AddTrackGroupAttributeValuesToDb(newTg, newTg.AttributeValueIds);
				}

				BriverenAppRepository.InsertTrack(track);

				if (newTg != null)
				{
					FireOnTrackGroupAdded(newTg.TrackGroupId);
				}
			}
		}
		#endregion
	}
}
