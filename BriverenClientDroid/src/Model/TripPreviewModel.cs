/*
 * Holds a display snapshot of a TrackGroup for trip lists, copied once by FillValues and
 * refreshable by calling it again with newer data. Distance and its unit text are rendered
 * according to the measurement system fixed at construction, while IsInProgress is evaluated live
 * against the tracker's current trip and the app's tracking status. Missing start time, duration
 * and distance are stored as zero.
 */
using System;
using Android.Runtime;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.Core;
using Briveren.Data.General;
using Briveren.Cyradex;

namespace Briveren.Client.Droid.Model
{
    public class TripPreviewModel
    {
        MeasurementUnitsEnum measurementSystem;

        public TripPreviewModel(TrackGroup trackGroup, MeasurementUnitsEnum measurementSystem)
        {
            this.measurementSystem = measurementSystem;

            FillValues(trackGroup);
        }

        public void FillValues(TrackGroup trackGroup)
        {
            this.TrackGroupId = trackGroup.TrackGroupId;
            // Null start time, duration and distance become 0 so the non-nullable properties
            // always hold a value.
            this.StartedOnSutc = trackGroup.StartedOnSutc == null ? 0 : trackGroup.StartedOnSutc.Value;
            this.Name = trackGroup.Name;
            this.DurationInSeconds = trackGroup.DurationInSeconds == null ? 0 : trackGroup.DurationInSeconds.Value;
            this.DistanceInMeters = trackGroup.Distance == null ? 0 : trackGroup.Distance.Value;

            // Visibility is true only for public permission, and sharing is inferred from the
            // presence of a share token.
            this.IsVisible = trackGroup.Permission == Permission.Public;
            this.IsShared = trackGroup.TrackGroupInfo.ShareToken != null;
            this.NameAndPurpose = trackGroup.NameAndPurpose;
        }

        public bool IsDirty { get; set; }

        public Guid TrackGroupId { get; set; }

        public bool IsShared { get; set; }

        public bool IsInProgress
        {
            get
            {
                // A trip is in progress only when it is the tracker's current trip by id and
                // tracking is active; either condition alone returns false.
                if (AppEnvironmentService.Instance.Tracker.CurrentTrackGroup != null &&
                    AppEnvironmentService.Instance.Tracker.CurrentTrackGroup.TrackGroupId == this.TrackGroupId &&
                    AppEnvironmentService.Instance.AppTrackingAndCommunicationStatus == AppTrackingAndCommunicationStatus.TrackingActive)
                    return true;

                return false;
            }
        }

		
        public int StartedOnSutc { get; set; }
        public DateTime StartedOn { get { return Time.FromCyradexTime(this.StartedOnSutc).ToLocalTime(); } }

        public string StartedOnTimeString { get { return this.StartedOn.ToShortTimeString(); } }

        public string Name { get; set; }

        public string NameAndPurpose { get; set; }

        public int DurationInSeconds { get; set; }
        public string DurationString
        {
            get
            {
                return this.DurationInSeconds.ToHourMinuteSecondFormat();
            }
        }

        public string DurationUnitString { get { return "h"; } }
		
        public int DistanceInMeters { get; set; }
        public string DistanceString 
        {
            get 
            {
                // The "0.0" format rounds to one decimal, so 1500 meters in the metric system
                // displays as "1.5".
                var value = "{0:0.0}";
                switch (this.measurementSystem)
                {                                           
                    case MeasurementUnitsEnum.Metric:
                        return string.Format(value, Measurement.ConvertDistance(this.DistanceInMeters, DistanceUnit.Meter, DistanceUnit.Kilometer));
                    case MeasurementUnitsEnum.UnitedStatesCustomary:
                        return string.Format(value, Measurement.ConvertDistance(this.DistanceInMeters, DistanceUnit.Meter, DistanceUnit.Mile));
                    // United Kingdom customary distances are shown in miles, the same as United
                    // States customary.
                    case MeasurementUnitsEnum.UnitedKingdomCustomary:
                        return string.Format(value, Measurement.ConvertDistance(this.DistanceInMeters, DistanceUnit.Meter, DistanceUnit.Mile));
                    case MeasurementUnitsEnum.Nautical:
                        return string.Format(value, Measurement.ConvertDistance(this.DistanceInMeters, DistanceUnit.Meter, DistanceUnit.NauticalMile));
                    // Any measurement system outside the four handled cases throws when the
                    // distance string is requested.
                    default:
                        throw new InvalidOperationException("Unknown measurement system.");
                }
            }   
        }

        public string DistanceUnitString
        {
            get 
            { 
                // The unit label comes from the same measurement system as DistanceString, at
                // whole-unit level, so the number and its unit stay consistent.
                return Measurement.GetDistanceUnitText(this.measurementSystem, UnitLevel.Whole, false);
            }
        }

        public bool IsVisible { get; set; }

    }
}
