/*
 * Drives the app on a device host through trip scenarios against a local TripServer, one fresh
 * device folder and server folder per test, and checks three things: the host's screen text, the
 * device's SQLite database and the server's stored trip groups. Each test sends host commands
 * through Run, which joins the replies into one string for assertions. The static constructor
 * points every host at the local server before any test starts. Db and ServerGroup read state
 * after the UI steps have finished, and ServerGroup takes the server's lock while it reads.
 */
using System;
using System.IO;
using System.Linq;
using Briveren.BriverenServer.Messages;
using Briveren.Data.General;
using Briveren.Web;
using DroidHost;
using SQLite;
using TripServer;
using Xunit;

namespace Briveren.Tests
{
    /// <summary>
    /// Trips run from the device host against the TripServer hosted here: start, follow and stop a
    /// trip, the tracking service, the trip detail and map, the trip book, manual trips, editing,
    /// export and sharing.
    /// </summary>
    [Collection("core")]
    public class TripTests
    {
        /// <summary>
        /// A static constructor runs before the first instance of the class is created, so the
        /// variable is set before any test opens a HostSession and every app instance targets the
        /// local server on CoreEnvironment.ServerHttpPort.
        /// </summary>
        static TripTests()
        {
            Environment.SetEnvironmentVariable("BRIVEREN_SERVER", "http://127.0.0.1:" + CoreEnvironment.ServerHttpPort);
        }

        /// <summary>
        /// Opens the device's single database file under files; Single throws, failing the test,
        /// when no db_* file or more than one exists. Callers dispose the connection with using.
        /// </summary>
        private static SQLiteConnection Db(string device)
        {
            return new SQLiteConnection(Directory.GetFiles(Path.Combine(device, "files"), "db_*").Single());
        }

        /// <summary>
        /// string.Concat enumerates the Select in order, so the commands are sent one after another
        /// and every reply stays searchable in the returned text.
        /// </summary>
        private static string Run(HostSession host, params string[] commands)
        {
            return string.Concat(commands.Select(host.Send));
        }

        /// <summary>
        /// Adds a manual trip from the trip book (the host is on the trip book).
        /// </summary>
        private static string AddManualTrip(HostSession host, string name, string date, string start, string end, string odometerEnd)
        {
            // The start odometer is always typed as 84000, so the trip's distance is odometerEnd
            // minus 84000; for example 84040 gives 40 km. The trailing wait gives the save time to
            // finish before the caller sends its next command.
            return Run(host, "menu menu_trip_add", "type TripNameEditText " + name,
                "click startDateEditText", "dialog date " + date, "click startTimeEditText", "dialog time " + start,
                "click endDateEditText", "dialog date " + date, "click endTimeEditText", "dialog time " + end,
                "type locationFromControl/customAddressEditText Office",
                "click odometerStartControl/OdometerView1", "type odometerStartControl/OdometerValueEditText 84000",
                "click odometerEndControl/OdometerView1", "type odometerEndControl/OdometerValueEditText " + odometerEnd,
                "click SaveButton", "wait 2");
        }

        [Fact]
        public void StartATripWithItsChoicesAndWithoutGps()
        {
            var device = SignInTests.NewFolder("device");
            using (var server = SignInTests.StartServer(SignInTests.NewFolder("server")))
            using (var host = new HostSession(device))
            {
                // Turning GPS off before the start button is pressed is what brings up the GPS
                // warning dialog checked next.
                Run(host, "wait 2", "gps off", "click newTripButton", "click StartTrackingButton");
                Assert.Contains("dialog AlertDialog \"GPS is off\"", host.Send("screen"));

                // Declining the dialog continues the start without GPS. Choosing vehicle 2 fills
                // its odometer into the form, and tag choice 1 shows up as Delivery.
                var form = Run(host, "dialog negative", "type TripNameEditText Depot run", "select TrackPurposeSpinner 1",
                    "select VehicleSpinner 2", "click btnEditTags", "dialog 1", "click btnApply",
                    "select gpsTrackingOptionSpinner 1", "click VehicleOdometerEditor/OdometerView1", "screen");
                Assert.Contains("EditText #OdometerValueEditText \"152730\"", form);
                Assert.Contains("TextView #txtName \"Tags:Delivery\"", form);

                var started = host.Send("menu action_start_stop");
                Assert.Contains("on TripInProgressActivity", started);
                Assert.Contains("\"VEZMA Tracker - Trip without GPS\" \"00:00:00 h - Depot run\"", started);
                using (var db = Db(device))
                {
                    var group = db.ExecuteScalar<string>("SELECT TrackGroupId FROM TrackGroupInfo WHERE Name = 'Depot run'");
                    // Starting must create exactly one open track for the chosen vehicle, whose
                    // AssetId is 2.
                    Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Track WHERE TrackGroupId = ? AND IsClosed = 0 AND AssetId = 2", group));
                    // The purpose choice and the tag choice are both stored as attribute values,
                    // and ORDER BY 1 makes the comparison independent of insert order; here
                    // purpose 1 maps to 102 and tag 1 to 202.
                    Assert.Equal(new[] { 102, 202 }, db.Query<ValueRow>("SELECT AttributeValueId AS Id FROM TrackGroupAttributeValueMapping WHERE TrackGroupId = ? ORDER BY 1", group).Select(r => r.Id));
                }
                Assert.Contains("TextView #txtName \"Tags:Delivery\"", host.Send("screen"));

                // without a vehicle, a trip without GPS takes its distance by hand
                var second = Run(host, "menu tripInProgressStopTripMenuItem", "wait 1", "back", "click newTripButton",
                    "select VehicleSpinner 0", "menu action_start_stop", "screen");
                // Removing carriage returns lets the check require the layout's line to end right
                // after its id on either line-ending style.
                Assert.Contains("LinearLayout #layoutNonGpsDistance\n", second.Replace("\r", string.Empty));
            }
        }

        [Fact]
        public void FollowAGpsTripThroughARestartAndStopIt()
        {
            var device = SignInTests.NewFolder("device");
            using (var server = SignInTests.StartServer(SignInTests.NewFolder("server")))
            using (var host = new HostSession(device))
            {
                // Two fixes a little apart, with waits between them, make the tracker record
                // movement, so distance, speed and duration become non-zero.
                Run(host, "wait 2", "gps 48.1451 17.1279 10", "click newTripButton", "type TripNameEditText Site visit",
                    "click StartTrackingButton", "wait 2", "gps 48.1461 17.1289 10", "wait 2");
                var moving = host.Send("screen");
                Assert.Contains("TextView #txtDistance \"0.1\"", moving);
                Assert.Contains("TextView #txtSpeed \"36.0\"", moving);
                Assert.DoesNotContain("TextView #txtDuration \"00:00:00\"", moving);

                // the odometer edit moves the trip's start odometer under the measured distance
                Run(host, "click odometerUserControl/OdometerView1", "type odometerUserControl/OdometerValueEditText 84300",
                    "click odometerUserControl/OdometerEditOkButton");

                // Restart returns the start screen's output, and the Stop trip label there shows
                // the running trip survived the restart.
                Assert.Contains("TextView #NewTripButtonLabel \"Stop trip\"", host.Restart());
                var resumed = Run(host, "gps 48.1471 17.1299 10", "wait 2", "click newTripButton", "screen");
                // A third fix after the restart adds to the same trip, so the distance keeps
                // growing from 0.1 to 0.3.
                Assert.Contains("TextView #txtDistance \"0.3\"", resumed);

                var stopped = Run(host, "menu tripInProgressStopTripMenuItem", "wait 1", "screen");
                Assert.Contains("on TripDetailActivity", stopped);
                Assert.Contains("TextView #distanceTextView \"0.3\"", stopped);
                // The start odometer is the typed 84300 minus the 0.1 km already measured when it
                // was edited: 84300 - 0.1 = 84299.9.
                Assert.Contains("TextView #odometerFromTextView \"84299.9\"", stopped);
                using (var db = Db(device))
                {
                    var group = db.ExecuteScalar<string>("SELECT TrackGroupId FROM TrackGroupInfo WHERE Name = 'Site visit'");
                    // Stopping the trip must close every track of the group, including any segment
                    // opened after the restart.
                    Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Track WHERE TrackGroupId = ? AND IsClosed = 0", group));
                    // Summing covers every track segment of the group, and the result must fall
                    // between 250 and 300, which matches the 0.3 shown on the detail screen.
                    Assert.InRange(db.ExecuteScalar<int>("SELECT SUM(TrackLength) FROM Track WHERE TrackGroupId = ?", group), 250, 300);
                }
            }
        }

        [Fact]
        public void TheTrackingServiceRunsWhileATripRuns()
        {
            var device = SignInTests.NewFolder("device");
            using (var server = SignInTests.StartServer(SignInTests.NewFolder("server")))
            using (var host = new HostSession(device))
            {
                // sign-on (5) starts the service, which stops itself with no trip running
                Assert.Contains("service PrinerenService started", host.StartOutput);
                Assert.Contains("service PrinerenService stopped", host.StartOutput);

                var started = Run(host, "wait 2", "gps 48.1451 17.1279 10", "click newTripButton", "type TripNameEditText Depot",
                    "click StartTrackingButton", "wait 2", "gps 48.1461 17.1289 10", "wait 2");
                Assert.Contains("service PrinerenService started", started);
                // While the trip runs, the service's notification text shows the elapsed time, the
                // distance and the trip name.
                Assert.Contains("h, 0.1km - Depot\"", started);

                // On a free account, a manual sync only produces the premium toast.
                Assert.Contains("toast \"Synchronization with the server is a premium service.", host.Send("menu syncNowBarButton"));
                // the app's start with a trip running (1) brings the service back
                Assert.Contains("service PrinerenService started", host.Restart());
                // Stopping the running trip also stops the service, in the same way it stops
                // itself when no trip is running.
                var stopped = Run(host, "click newTripButton", "click btnStopRecording", "wait 3");
                Assert.Contains("service PrinerenService stopped", stopped);

                // sign-out (6) leaves for the sign-in screen
                Assert.Contains("on LoginActivity", Run(host, "back", "click settingsButton", "click SignOut"));
            }
        }

        [Fact]
        public void TheTripDetailShowsPlacesFiguresAndTheMap()
        {
            var device = SignInTests.NewFolder("device");
            using (var server = SignInTests.StartServer(SignInTests.NewFolder("server")))
            using (var host = new HostSession(device))
            {
                // from the seed's Office to its Warehouse
                var detail = Run(host, "wait 2", "gps 48.1451 17.1279 20", "click newTripButton", "type TripNameEditText Stock pickup",
                    "click StartTrackingButton", "wait 2", "gps 48.1612 17.1356 20", "wait 2", "gps 48.1772 17.1432 20", "wait 2",
                    "click btnStopRecording", "wait 3", "screen");
                Assert.Contains("on TripDetailActivity", detail);
                // The start shows a resolved street address, while the end shows the seed's place
                // name, because the last fix lies at the Warehouse.
                Assert.Contains("TextView #addressFromTextView \"Mlynske nivy 5, Bratislava, Slovakia\"", detail);
                Assert.Contains("TextView #placeToTextView \"Warehouse\"", detail);
                // The distance and end odometer agree with a start odometer of 84250.0, since
                // 84253.7 - 3.7 = 84250.0.
                Assert.Contains("TextView #distanceTextView \"3.7\"", detail);
                Assert.Contains("TextView #odometerToTextView \"84253.7\"", detail);

                // The same point array must reach both the detail's map tab and the full-screen
                // map, so it is checked against both outputs.
                var points = "javascript Init([[48.1451,17.1279],[48.1451,17.1279],[48.1772,17.1432]],true)";
                // The screen is dumped after switching to tab 1 so the WebView and its template
                // path appear in the text.
                var map = host.Send("tab 1") + host.Send("screen");
                Assert.Contains(points, map);
                Assert.Contains("WebView \"file:///android_asset/TripMapTemplate.htm\"", map);
                var full = host.Send("click fullscreenButton");
                Assert.Contains("on MapActivity", full);
                Assert.Contains(points, full);

                Assert.Contains("on EditTripActivity", Run(host, "back", "menu EditTripBarButton"));

                // an expense of the trip's vehicle at an odometer within the trip is the trip's
                var expenses = Run(host, "restart", "wait 2", "click expensesButton", "menu NewExpense", "select spinnerVehicleSelector_Vehicles 1",
                    "type TotalCostMoneyEditText 7.50", "click SaveButton", "back", "click tripBookButton", "click tripsLayout 1", "wait 2", "screen");
                // The expense takes the trip's end odometer, 84253.7, which places it within the
                // trip and lists it in the trip's detail.
                Assert.Contains("TextView #expenseOdometer \"84253.7 km\"", expenses);
                Assert.Contains("TextView #expenseTotal \"7,50 EUR\"", expenses);
            }
        }

        [Fact]
        public void TheTripBookListsNewestFirstAndLoadsOlderTripsFromTheServer()
        {
            // Two device folders on one server let the second device receive trips that the first
            // device uploaded.
            var first = SignInTests.NewFolder("device");
            var second = SignInTests.NewFolder("device");
            using (var server = SignInTests.StartServer(SignInTests.NewFolder("server")))
            using (var one = new HostSession(first))
            {
                Run(one, "wait 2", "click tripBookButton");
                AddManualTrip(one, "Recent trip", "2025-03-10", "08:00", "09:00", "84010");
                using (var two = new HostSession(second))
                {
                    // The second device shows the first device's recent trip, which it can only
                    // have received from the server.
                    var book = Run(two, "wait 2", "click tripBookButton", "wait 2", "screen");
                    Assert.Contains("TextView #tripNameTextView \"Business - Recent trip\"", book);

                    AddManualTrip(one, "Older trip", "2025-03-01", "07:00", "07:30", "84020");
                    // The first device's local list and the second device's list after loading
                    // more from the server must both end up in the same order.
                    var books = new[] { Run(one, "screen"), Run(two, "click loadMoreButton", "wait 3", "screen") };
                    foreach (var shown in books)
                    {
                        // Ordinal IndexOf positions enforce the order: the newer date header comes
                        // first and after position 0, and the older one follows it.
                        var recent = shown.IndexOf("TextView #dateTitleView \"03/10/2025\"", StringComparison.Ordinal);
                        var older = shown.IndexOf("TextView #dateTitleView \"03/01/2025\"", StringComparison.Ordinal);
                        Assert.True(recent > 0 && older > recent, shown);
                        // The older trip's row must appear below its own date header.
                        Assert.True(shown.IndexOf("\"Business - Older trip\"", StringComparison.Ordinal) > older, shown);
                    }
                    Assert.Contains("toast \"Uploading to the server is a premium feature.\"", two.Send("menu menu_sync"));
                }
            }
        }

        /// <summary>
        /// Returns the first group that match accepts, or null when none does. The server's lock is
        /// held while Groups is read, so the check does not run while the server changes it.
        /// </summary>
        private static MessageRequestResponseTrackGroupInfoSync ServerGroup(Server server, Func<MessageRequestResponseTrackGroupInfoSync, bool> match)
        {
            lock (server.State.Lock)
            {
                return server.State.Groups.FirstOrDefault(match);
            }
        }

        [Fact]
        public void AddAManualTripWithTheAppsOwnErrors()
        {
            var device = SignInTests.NewFolder("device");
            using (var server = SignInTests.StartServer(SignInTests.NewFolder("server")))
            using (var host = new HostSession(device))
            {
                // Saving an empty form triggers the app's first check, which asks for the trip
                // name before any other field.
                Run(host, "wait 2", "click tripBookButton", "menu menu_trip_add", "click SaveButton");
                Assert.Contains("dialog AlertDialog \"\" \"Please enter a trip name.\"", host.Send("screen"));
                Run(host, "dialog positive", "type TripNameEditText Client visit", "click startDateEditText", "dialog date 2025-03-10",
                    "click startTimeEditText", "dialog time 08:00", "click endDateEditText", "dialog date 2025-03-10", "menu action_save");
                // With a name and dates but no end time, the next check asks for the end time.
                Assert.Contains("dialog AlertDialog \"\" \"Please enter the end time.\"", host.Send("screen"));

                var saved = Run(host, "dialog positive", "click endTimeEditText", "dialog time 09:30", "select VehicleSpinner 0",
                    "click distanceControl/OdometerView1", "type distanceControl/OdometerValueEditText 42.5", "click btnEditTags",
                    "dialog 0", "click btnApply", "gps 48.1451 17.1279 20", "click locationFromControl/getPositionButton", "wait 2",
                    "gps 48.1772 17.1432 20", "click locationToControl/getPositionButton", "wait 2",
                    "click SaveButton", "wait 2", "screen");
                Assert.Contains("on TripBookActivity", saved);
                Assert.Contains("TextView #tripNameTextView \"Business - Client visit\"", saved);
                Assert.Contains("TextView #distanceTextView \"42.5 km\"", saved);
                // The duration is the end time minus the start time: 09:30 - 08:00 = 01:30:00.
                Assert.Contains("TextView #durationTextView \"01:30:00\"", saved);

                var group = ServerGroup(server, g => g.Name == "Client visit");
                Assert.NotNull(group);
                Assert.Equal(TrackOrigin.MobileAppManuallyAdded, group.TrackOrigin);
                // Tag choice 0 is stored as attribute value 201.
                Assert.Contains(201, group.AttributeValues);
                // it starts at the seed's Office and ends at its Warehouse
                using (var db = Db(device))
                {
                    // ExecuteScalar reads the first row, and only this single trip exists on the
                    // device. Place 1 is the Office and place 2 is the Warehouse.
                    Assert.Equal(1, db.ExecuteScalar<int>("SELECT PlaceIdFrom FROM Track"));
                    Assert.Equal(2, db.ExecuteScalar<int>("SELECT PlaceIdTo FROM Track"));
                }
            }
        }

        [Fact]
        public void EditATripFromItsDetail()
        {
            var device = SignInTests.NewFolder("device");
            using (var server = SignInTests.StartServer(SignInTests.NewFolder("server")))
            using (var host = new HostSession(device))
            {
                Run(host, "wait 2", "click tripBookButton");
                AddManualTrip(host, "Client visit", "2025-03-10", "08:00", "09:00", "84040");
                var detail = Run(host, "click tripsLayout 1", "menu EditTripBarButton", "type tripNameEditText Client meeting",
                    "select TrackPurposeSpinner 1", "type tripToControl/customAddressEditText Hlavna 1, Senec",
                    "click tripOdometerEnd/OdometerView1", "type tripOdometerEnd/OdometerValueEditText 84045",
                    "click tagsControlSave", "wait 2", "screen");
                Assert.Contains("on TripDetailActivity", detail);
                // Purpose choice 1 changes the name prefix from Business to Private and is stored
                // as value 102.
                Assert.Contains("TextView #tripNameTextView \"Private - Client meeting\"", detail);
                Assert.Contains("TextView #addressToTextView \"Hlavna 1, Senec\"", detail);
                Assert.Contains("TextView #odometerToTextView \"84045.0\"", detail);
                // The edited end odometer sets the distance: 84045 - 84000 = 45.0.
                Assert.Contains("TextView #distanceTextView \"45.0\"", detail);

                var group = ServerGroup(server, g => g.Name == "Client meeting");
                Assert.NotNull(group);
                // The server's copy reflects the edit, so the save also uploads the changed trip.
                Assert.Equal("Hlavna 1, Senec", group.CustomAddressTo);
                Assert.Contains(102, group.AttributeValues);
            }
        }

        [Fact]
        public void ExportTheTripBook()
        {
            var device = SignInTests.NewFolder("device");
            using (var server = SignInTests.StartServer(SignInTests.NewFolder("server")))
            using (var host = new HostSession(device))
            {
                Run(host, "wait 2", "click tripBookButton");
                AddManualTrip(host, "Client visit", "2025-03-10", "08:00", "09:00", "84040");
                var export = host.Send("menu menu_trip_book_export");
                // The export writes the CSV under the device's sdcard folder and hands that exact
                // file to a share chooser as its stream.
                var file = Path.Combine(device, "sdcard", "Prineren", "tripbook.csv");
                Assert.Contains("intent Intent action=android.intent.action.CHOOSER", export);
                Assert.Contains("action=android.intent.action.SEND type=text/csv android.intent.extra.STREAM=[file://" + file + "]", export);
                var rows = File.ReadAllLines(file);
                // At least one row must hold the purpose, name, user, start place, both odometers
                // and the unit as quoted CSV fields.
                Assert.Contains(rows, r => r.Contains("\"Business\",\"Client visit\",\"Dana\"") && r.Contains("\"Office\"") && r.Contains("\"84000.0\",\"84040.0\",\"km\""));
            }
        }

        [Fact]
        public void ShareALiveTripOnlyWhenPremium()
        {
            var device = SignInTests.NewFolder("device");
            using (var server = SignInTests.StartServer(SignInTests.NewFolder("server")))
            using (var host = new HostSession(device))
            {
                // Option 1 of the GPS tracking choice starts the trip without GPS, so no fixes are
                // needed before sharing.
                Run(host, "wait 2", "click newTripButton", "select gpsTrackingOptionSpinner 1", "click StartTrackingButton");
                var free = host.Send("menu shareTripBarButton");
                Assert.Contains("toast \"This feature requires a premium account.\"", free);
                // On a free account, no intent is sent at all.
                Assert.DoesNotContain("intent ", free);

                // Premium is switched on at the server, and the following sync lets the device
                // learn of it before sharing again.
                server.SetPremium(true);
                var shared = Run(host, "menu syncNowBarButton", "wait 2", "menu shareTripBarButton", "wait 2");
                var group = ServerGroup(server, g => g.ShareToken.HasValue);
                Assert.NotNull(group);
                // The shared link carries the group id and its share token, both encoded as
                // base64url strings, so the text must match the server's stored values.
                Assert.Contains("android.intent.extra.TEXT=https://app.tripshare.example/shared/" + group.TrackGroupId.ToBase64UrlString() + "/" + group.ShareToken.Value.ToBase64UrlString(), shared);
            }
        }

        /// <summary>
        /// A row type for SQLite query mapping: the query's AS Id alias fills the Id property.
        /// </summary>
        private class ValueRow
        {
            public int Id { get; set; }
        }
    }
}
