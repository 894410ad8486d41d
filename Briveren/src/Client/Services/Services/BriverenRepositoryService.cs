/*
 * Writes stored trips (track groups) out as GPX or KML text and the whole non-deleted trip list as
 * a CSV table, and provides lookups plus an insert-or-update path for expense records. Each public
 * method takes the shared static locker before reading or writing through BriverenAppRepository.
 * Each export wraps the caller's stream in a UTF-8 StreamWriter inside a using block, so the
 * stream is closed once the export finishes. Both XML exports read one track group, then fetch
 * each of its tracks' points separately and write them in stored order. The CSV export loads every
 * trip in turn and writes one quoted row per trip.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using Briveren.Client.Data;
using Briveren.Client.Data.Model;
using Briveren.Client.Data.Serializers;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Db;
using Briveren.Data.General;
using System.Text;
using System.IO;
using Briveren.Cyradex;
using System.Globalization;
using System.Security;

namespace Briveren.Client.Services.Services
{
    public partial class BriverenRepositoryService
    {
        /// <summary>
        /// Writes one track group as a GPX document: group-level metadata, then one &lt;trk&gt; per
        /// track, numbered from 1. If the group is not found, nothing is written and the stream is
        /// not wrapped, so it is left open.
        /// </summary>
        public static void ExportTrackGroupToGpx(Guid trackGroupId, Stream stream)
        {
            lock (locker)
            {
                var trackGroup = GetTrackGroup(trackGroupId, false, false);
                if (trackGroup == null)
                {
                    return;
                }

                using (var sw = new StreamWriter(stream, System.Text.Encoding.UTF8))
                {
                    // Format: http://www.topografix.com/gpx_manual.asp#trk
                    // example format: http://www.topografix.com/GPX/1/1/gpx.xsd
                    sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\" ?>" +
                                 "<gpx creator=\"GalriRex app\" version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd\">" +
                                 "<metadata>");
                    // Texts are XML-escaped, so a "<" or "&" in a name or address keeps the file valid.
                    sw.WriteLine("<name>{0}</name>", SecurityElement.Escape(trackGroup.Name));
                    sw.WriteLine("<desc>{0} to {1}</desc>", SecurityElement.Escape(trackGroup.AddressFromCommentIfNull), SecurityElement.Escape(trackGroup.AddressToCommentIfNull));
                    // The author is the current session account's first name. No exception
                    // handling surrounds this lookup, unlike in the CSV export, so an exception
                    // from it ends the export.
                    sw.WriteLine("<author>{0}</author>", SecurityElement.Escape(GetAccount(AppEnvironmentService.Instance.CurrentSession.AccounClientId).FirstName));
                    // The "s" pattern gives yyyy-MM-ddTHH:mm:ss with no offset, so the literal Z
                    // is appended to mark the value as UTC.
                    sw.WriteLine("<time>{0}Z</time>", trackGroup.StartedOnUtc.ToString("s"));
                    sw.WriteLine("</metadata>");

                    // Tracks are copied only when TrackCount is positive, so Tracks is not touched
                    // for an empty group and the document then holds metadata only.
                    List<Track> trackList = new List<Track>();
                    if (trackGroup.TrackCount > 0)
                        trackList.AddRange(trackGroup.Tracks);

                    for (int i = 0; i < trackList.Count; i++)
                    {
                        var track = trackList[i];
                        // Each track becomes its own <trk> with exactly one <trkseg>. The number
                        // written is the 1-based position in the list, not a stored id.
                        sw.WriteLine("<trk>\n<number>{0}</number>\n<trkseg>", i + 1);

                        // Points are loaded per track. If nothing comes back, the track is still
                        // written, with an empty segment.
                        var points = BriverenAppRepository.GetTrackPoints(track.TrackId);
                        if (points != null)
                        {
                            foreach (var point in points.TrackPointsList)
                            {
                                // Points without a position are skipped rather than written as
                                // empty <trkpt> elements.
                                if (point.Position != null)
                                {
                                    // Numbers are formatted with the invariant culture, so a
                                    // decimal-comma locale still writes decimal points.
                                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "<trkpt lat=\"{0}\" lon=\"{1}\">", point.Position.Latitude, point.Position.Longitude));
                                    // <ele> is optional in GPX, so it is only written when an
                                    // altitude was recorded.
                                    if (point.Position.Altitude != null)
                                    {
                                        sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "<ele>{0}</ele>", point.Position.Altitude.Value));
                                    }

                                    // Track point times are stored in the Cyradex time base and have
                                    // to be converted to a DateTime before they can be formatted
                                    // as UTC.
                                    sw.WriteLine("<time>{0}Z</time>\n</trkpt>", TimeExtensionsClient.FromCyradexTime(point.Position.RecordedOnSutc).ToString("s"));
                                }
                            }
                        }

                        sw.WriteLine("</trkseg>\n</trk>");
                    }

                    sw.WriteLine("</gpx>");
                    sw.Flush();
                }
            }
        }

        /// <summary>
        /// Writes the same track group as a KML document: one shared line style, then a folder with
        /// one Placemark LineString per track. If the group is not found, nothing is written and
        /// the stream is not wrapped.
        /// </summary>
        public static void ExportTrackGroupToKml(Guid trackGroupId, Stream stream)
        {
            lock (locker)
            {
                var trackGroup = GetTrackGroup(trackGroupId, false, false);
                if (trackGroup == null)
                {
                    return;
                }

                using (var sw = new StreamWriter(stream, System.Text.Encoding.UTF8))
                {
                    sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\" ?> " +
                                 "<kml xmlns=\"http://www.opengis.net/kml/2.2\" xmlns:gx=\"http://www.google.com/kml/ext/2.2\" xmlns:kml=\"http://www.opengis.net/kml/2.2\" xmlns:atom=\"http://www.w3.org/2005/Atom\">" +
                                 "<Document>");
                    sw.WriteLine("<name>{0}</name>", SecurityElement.Escape(trackGroup.Name));
                    sw.WriteLine("<atom:author>\n<atom:name>{0}</atom:name>\n</atom:author> ", SecurityElement.Escape(GetAccount(AppEnvironmentService.Instance.CurrentSession.AccounClientId).FirstName));
                    sw.WriteLine("<TimeStamp>\n<when>{0}Z</when>\n</TimeStamp>", trackGroup.StartedOnUtc.ToString("s"));
                    // The description is HTML inside a CDATA section, so its tags are kept as text
                    // and not parsed as KML elements. The addresses are inserted there without XML
                    // escaping.
                    sw.WriteLine("<description><![CDATA[<p>From '{0}' to '{1}'</p><p><br/>Created with <a href='http://www.tripbook.example/'>tripbook.example</a></p>]]></description>",
                                 trackGroup.AddressFromCommentIfNull, trackGroup.AddressToCommentIfNull);
                    // Declares the style that each placemark refers to by "#prineren". The folder
                    // starts collapsed (<open>0</open>).
                    sw.WriteLine("<visibility>1</visibility><open>1</open>" +
                                 "<Style id=\"prineren\">" +
                                     "<LineStyle><color>FF00A46D</color><width>5</width></LineStyle>" +
                                 "</Style>" +
                                 "<Folder><name>Tracks</name><description>A list of tracks</description><visibility>1</visibility><open>0</open>");

                    List<Track> trackList = new List<Track>();
                    if (trackGroup.TrackCount > 0)
                        trackList.AddRange(trackGroup.Tracks);

                    for (int i = 0; i < trackList.Count; i++)
                    {
                        var track = trackList[i];
                        // Every placemark refers to the "prineren" line style defined above.
                        // Visibility 0 means tracks are hidden until the user switches them on.
                        sw.WriteLine("<Placemark>\n<visibility>0</visibility>\n<open>0</open>\n<styleUrl>#prineren</styleUrl>");
                        // Placemark names use the 1-based list position, so the first track is
                        // "Track no. 1".
                        sw.WriteLine("<name>Track no. {0}</name>", i + 1);
                        // With clampToGround, viewers drape the line on the terrain and ignore the
                        // altitude in each coordinate tuple. Tessellate lets long segments follow
                        // the ground.
                        sw.WriteLine("<description>No info available</description>" +
                            "\n<LineString>\n<extrude>true</extrude>\n<tessellate>true</tessellate>" +
                            "\n<altitudeMode>clampToGround</altitudeMode>" +
                            "\n<coordinates>");

                        var points = BriverenAppRepository.GetTrackPoints(track.TrackId);
                        if (points != null)
                        {
                            foreach (var point in points.TrackPointsList)
                            {
                                if (point.Position != null)
                                {
                                    // KML coordinates are longitude first, then latitude, then
                                    // altitude, which is the reverse of GPX. A missing altitude is
                                    // written as 0 because each tuple needs all three values in
                                    // the same order. The invariant culture keeps decimal points
                                    // apart from the commas between the values.
                                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2} ", point.Position.Longitude, point.Position.Latitude, point.Position.Altitude ?? (short)0));
                                }
                            }
                        }

                        // Each track's placemark is closed even when no points were found, which
                        // leaves an empty coordinate list.
                        sw.WriteLine("</coordinates>\n</LineString>\n</Placemark>");
                    }

                    // Closes the folder, document and root in the reverse order of opening.
                    sw.WriteLine("</Folder>\n</Document>\n</kml>");
                    sw.Flush();
                }
            }
        }

        /// <summary>
        /// Writes every trip returned by GetNotDeletedTrackGroupIds as one CSV row, in the order
        /// the ids are returned. Distances are converted into the large unit chosen by
        /// distanceUnits. If the id list is null, nothing is written and the stream is not wrapped.
        /// </summary>
        public static void ExportTripBookToCsv(Stream stream, MeasurementUnitsEnum distanceUnits)
        {
            lock (locker)
            {
                var trackIds = BriverenAppRepository.GetNotDeletedTrackGroupIds(Int32.MaxValue, 10000);
                if (trackIds == null)
                {
                    return;
                }

                string userName = string.Empty;
                // A failed account lookup is swallowed, and the "User" column is then left empty
                // for every row.
                try
                {
                    userName = GetAccount(AppEnvironmentService.Instance.CurrentSession.AccounClientId).FirstName;
                }
                catch { }

                string distanceUnitText = Briveren.Data.General.Measurement.GetDistanceUnitText(distanceUnits, Briveren.Data.General.UnitLevel.Large, false);

                using (var sw = new StreamWriter(stream, System.Text.Encoding.UTF8))
                {
                    // This first line is a delimiter hint that some spreadsheet programs read; it
                    // is not data.
                    sw.WriteLine("sep=,");
                    // The header has 22 columns. Each row below writes exactly 22 fields in this
                    // same order, and only the last field ends the line, so adding a column needs
                    // a matching field at the same position.
                    sw.WriteLine("\"Start UTC\",\"Stop UTC\",\"Start time\",\"Stop time\",\"Purpose\",\"Trip name\",\"User\"," +
                        "\"Start GPS\",\"Stop GPS\",\"Start Address\",\"Stop Address\",\"Start Place\",\"Stop Place\",\"In progress\",\"Distance value\"," +
                        "\"Distance adjusted\",\"Vehicle\",\"Odometer start\",\"Odometer end\",\"Distance unit\",\"Trip data source\",\"Tags\"");

                    foreach (var tgId in trackIds)
                    {
                        var trackGroup = GetTrackGroup(tgId, true, true);
                        string vehicleName = string.Empty;
                        // The fallback to 0 is never reached, because AssetId was just checked to
                        // be non-null. The "Vehicle" column stays empty when there is no asset or
                        // the asset is not found.
                        if (trackGroup.AssetId != null)
                        {
                            var asset = BriverenAppRepository.GetAsset(trackGroup.AssetId ?? 0);
                            if (asset != null)
                                vehicleName = asset.Name;
                        }

                        // A trip still running has no finish time, so both stop columns get an
                        // empty field to keep the later columns aligned.
                        WriteCsvField(sw, string.Format("{0}Z", trackGroup.StartedOnUtc.ToString("s")));
                        if (trackGroup.FinishedOnUtc != null)
                        {
                            WriteCsvField(sw, string.Format("{0}Z", trackGroup.FinishedOnUtc.Value.ToString("s")));
                        }
                        else
                        {
                            WriteCsvField(sw, string.Empty);
                        }

                        // These local-time columns use the device's time zone and its current
                        // culture's default date format, so they differ between devices, unlike
                        // the UTC columns.
                        WriteCsvField(sw, trackGroup.StartedOnUtc.ToLocalTime().ToString());
                        if (trackGroup.FinishedOnUtc != null)
                        {
                            WriteCsvField(sw, trackGroup.FinishedOnUtc.Value.ToLocalTime().ToString());
                        }
                        else
                        {
                            WriteCsvField(sw, string.Empty);
                        }

                        WriteCsvField(sw, trackGroup.PurposeString);
                        WriteCsvField(sw, trackGroup.Name);
                        WriteCsvField(sw, userName);
                        WriteCsvField(sw, trackGroup.GpsFromString);
                        WriteCsvField(sw, trackGroup.GpsToString);
                        WriteCsvField(sw, trackGroup.AddressFromCommentIfNull);
                        WriteCsvField(sw, trackGroup.AddressToCommentIfNull);
                        // Place names are written only when a place id is set; otherwise the field
                        // is empty but still present.
                        if (trackGroup.PlaceFromId != null) WriteCsvField(sw, trackGroup.PlaceFromString); else WriteCsvField(sw, string.Empty);
                        if (trackGroup.placeToId != null) WriteCsvField(sw, trackGroup.PlaceToString); else WriteCsvField(sw, string.Empty);
                        // The column is "In progress", so an open (not closed) trip writes 1 and a
                        // closed one writes 0.
                        WriteCsvField(sw, trackGroup.IsClosed ? "0" : "1");
                        // A missing distance is treated as 0 meters, which gives "0.0".
                        WriteCsvField(sw, GetDistanceString(trackGroup.Distance ?? 0, distanceUnits));
                        WriteCsvField(sw, trackGroup.IsDistanceAdjusted ? "1" : "0");
                        WriteCsvField(sw, vehicleName);
                        // Odometer readings go through the same meter-to-unit conversion as the
                        // trip distance.
                        WriteCsvField(sw, GetDistanceString(trackGroup.OdometerStart, distanceUnits));
                        WriteCsvField(sw, GetDistanceString(trackGroup.OdometerEnd, distanceUnits));
                        WriteCsvField(sw, distanceUnitText);
                        // Any origin not listed here, including GPS-measured trips, is labelled
                        // "Mobile App measured".
                        switch (trackGroup.TrackOrigin)
                        {
                            case Briveren.Data.General.TrackOrigin.MobileAppManuallyAdded:
                                WriteCsvField(sw, "Mobile App manually added");
                                break;
                            case Briveren.Data.General.TrackOrigin.WebManuallyAdded:
                                WriteCsvField(sw, "Manually added on server");
                                break;
                            case Briveren.Data.General.TrackOrigin.MobileAppNonGpsMeasured:
                                WriteCsvField(sw, "Mobile App Non-Gps measured");
                                break;
                            default:
                                WriteCsvField(sw, "Mobile App measured");
                                break;
                        }

                        // Tags are joined with "|". A string-typed attribute contributes only its
                        // value name, and any other attribute contributes "Attribute:Value". For
                        // example, a string value "Work" and a "Client" attribute with value "X"
                        // give "Work|Client:X".
                        if (trackGroup.AttributeValueIds != null && trackGroup.AttributeValueIds.Count() > 0)
                        {
                            string strAttrValueList = string.Empty;
                            var attrIdArray = trackGroup.AttributeValueIds.ToArray();
                            for (int i = 0; i < attrIdArray.Length; i++)
                            {
                                if (i > 0)
                                    strAttrValueList += "|";
                                var attrValue = GetAttributeValue(attrIdArray[i]);
                                if (attrValue.Attribute.AttributeType == Briveren.Data.General.AttributeType.StringValue)
                                {
                                    strAttrValueList += attrValue.Name;
                                }
                                else
                                {
                                    strAttrValueList += string.Format("{0}:{1}", attrValue.Attribute.Name, attrValue.Name);
                                }
                            }

                            // Tags are the last column, so this call ends the row. The else branch
                            // below ends it the same way when there are no tags.
                            WriteCsvField(sw, strAttrValueList, true);
                        }
                        else
                        {
                            WriteCsvField(sw, string.Empty, true);
                        }
                    }

                    sw.Flush();
                }
            }
        }

        /// <summary>
        /// Converts meters into the large unit of the chosen system and formats it with one
        /// decimal. For example, 12345 m in Metric becomes 12.345 km, written as "12.3". No format
        /// provider is passed, so the current culture picks the decimal separator; the CSV quoting
        /// keeps a decimal comma inside its field.
        /// </summary>
        private static string GetDistanceString(long distanceInMeters, MeasurementUnitsEnum measurementUnits)
        {
            string formatString = "{0:0.0}";
            switch (measurementUnits)
            {
                // Each distance is in the large unit that the "Distance unit" column names: AUS/UK
                // distances are in miles.
                case MeasurementUnitsEnum.AUK: // AUS/UK
                    return string.Format(formatString, Briveren.Data.General.Measurement.ConvertDistance(distanceInMeters, Briveren.Data.General.DistanceUnit.Meters, Briveren.Data.General.DistanceUnit.Miles));
                // US imperial distances are also written in miles.
                case MeasurementUnitsEnum.USImperial:
                    return string.Format(formatString, Briveren.Data.General.Measurement.ConvertDistance(distanceInMeters, Briveren.Data.General.DistanceUnit.Meters, Briveren.Data.General.DistanceUnit.Miles));
                // Metric distances are written in kilometers.
                case MeasurementUnitsEnum.Metric:
                    return string.Format(formatString, Briveren.Data.General.Measurement.ConvertDistance(distanceInMeters, Briveren.Data.General.DistanceUnit.Meters, Briveren.Data.General.DistanceUnit.Kilometers));
                // This system's distances are written in nautical miles.
                case MeasurementUnitsEnum.NauticalMilesYards:
                    return string.Format(formatString, Briveren.Data.General.Measurement.ConvertDistance(distanceInMeters, Briveren.Data.General.DistanceUnit.Meters, Briveren.Data.General.DistanceUnit.NauticalMiles));
                default:
                    // An unhandled system throws, which stops a CSV export partway through its
                    // rows.
                    throw new InvalidOperationException("Unknown measurement system.");
            }
        }

        /// <summary>
        /// Writes one CSV field followed by a comma, or by a line break when isLast is set. A null
        /// value becomes an empty quoted field. For example, He said "hi" is written as "He said
        /// ""hi""".
        /// </summary>
        private static void WriteCsvField(StreamWriter sw, string value, bool isLast = false)
        {
            // Values are wrapped in double quotes, and an embedded quote is doubled, so it stays
            // inside its field in CSV readers.
            sw.Write("\"{0}\"", (value ?? string.Empty).Replace("\"", "\"\""));
            if (isLast)
                sw.WriteLine();
            else
                sw.Write(",");
        }

        #region Fuel-up Log
        /// <summary>
        /// In the code below, only the insert path of InsertExpenseFromServer calls
        /// FireOnExpenseAdded, which is tied to this event.
        /// </summary>
        public static event OnExpenseAddedHandler OnExpenseAdded;
        public static event OnExpenseAttributesUpdatedHandler OnExpenseAttributesUpdated;
        public static event OnFuelUpConsumptionUpdatedHandler OnFuelUpConsumptionUpdated;

        public static event OnTrackGroupExpensesUpdatedHandler OnTrackGroupExpensesUpdated;

        // Updating events
        public static event OnExpenseUpdatedHandler OnExpenseMovedToTrash;
        public static event OnExpenseUpdatedHandler OnExpenseNoteUpdated;
        public static event OnExpenseUpdatedHandler OnExpenseSpentByUpdated;
        public static event OnExpenseUpdatedHandler OnExpenseAssetUpdated;
        public static event OnExpenseUpdatedHandler OnExpenseSpentOnUpdated;
        public static event OnExpenseUpdatedHandler OnExpenseOdometerUpdated;
        public static event OnExpenseUpdatedHandler OnExpenseIsPartialFillUpUpdated;
        public static event OnExpenseUpdatedHandler OnExpenseMissedPreviousFillUpUpdated;
        public static event OnExpenseUpdatedHandler OnExpenseCostsUpdated;

        /// <summary>
        /// Used when new UP is synced from server or when saving UP for the 1st time.
        /// </summary>
        internal static bool InsertExpenseFromServer(Client.Data.Model.Expense expense)
        {
            // Works as an upsert keyed on ExpenseId. The return value is true only when a new row
            // was inserted.
            lock (locker)
            {
                var existingExpense = BriverenAppRepository.GetExpense(expense.ExpenseId);
                if (existingExpense != null)
                {
                    // An existing expense is overwritten and its track group link refreshed. No
                    // "added" event is raised, and false is returned.
                    BriverenAppRepository.UpdateExpense(expense);
                    AssignTrackGroupToExpense(expense);
                    return false;
                }

                BriverenAppRepository.InsertExpense(expense);
                AssignTrackGroupToExpense(expense);
                FireOnExpenseAdded(expense);
                return true;
            }
        }

        /// <summary>
        /// Passes every filter to the repository unchanged. The defaults are no count limit, all
        /// expense types, no vehicle filter, fromSutc int.MaxValue and toSutc 0.
        /// </summary>
        public static IEnumerable<Briveren.Client.Data.Model.Expense> GetExpenses(
            Guid accountId,
            int? count = null,
            Briveren.Data.General.ExpenseType expenseType = Briveren.Data.General.ExpenseType.All,
            int? vehicleId = null, int fromSutc = int.MaxValue, int toSutc = 0, bool includeAttributeValues = false)
        {
            lock (locker)
            {
                var items = BriverenAppRepository.GetExpenses(accountId, count, expenseType, vehicleId, fromSutc, toSutc, includeAttributeValues);
                return items;
            }
        }

        public static IEnumerable<Briveren.Client.Data.Model.Expense> GetExpensesForTrackGroup(Guid trackGroupId)
        {
            lock (locker)
            {
                var items = BriverenAppRepository.GetExpensesForTrackGroup(trackGroupId);
                return items;
            }
        }

        /// <summary>
        /// Returns null when the id is not found. Attribute value ids are loaded only on request
        /// and only for an expense that exists.
        /// </summary>
        public static Briveren.Client.Data.Model.Expense GetExpense(Guid expenseId, bool includeAttributeValues = false)
        {
            lock (locker)
            {
                var expense = BriverenAppRepository.GetExpense(expenseId);
                if (includeAttributeValues)
                {
                    if (expense != null)
                    {
                        expense.AttributeValueIds = BriverenAppRepository.GetExpenseAttributeValues(expense.ExpenseId);
                    }
                }

                return expense;
            }
        }
        #endregion

        #region Private members

        private static AttributesInMemoryCache attributesInMemoryCache;
        private static System.Threading.Timer trialTimeUpdateTimer;
        /// <summary>
        /// The lock object shared by every method shown here. A Monitor lock is re-entrant, so a
        /// nested lock on it from the same thread does not block.
        /// </summary>
        private static Object locker = new object();
        private static long myInstallationId = -1;

        private static Track currentTrack;
        private static TrackGroup currentTrackGroup;
        private static int lastTimeTo = 0;
        private static int countLeft = 0;

        private static bool areTrackGroupRequestEventsHooked = false;
        private static List<Guid> hookedSharingRequests = new List<Guid>();
        #endregion
    }
}
