using System;
using System.IO;
using System.Linq;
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
        static TripTests()
        {
            Environment.SetEnvironmentVariable("BRIVEREN_SERVER", "http://127.0.0.1:" + CoreEnvironment.ServerHttpPort);
        }

        private static SQLiteConnection Db(string device)
        {
            return new SQLiteConnection(Directory.GetFiles(Path.Combine(device, "files"), "db_*").Single());
        }

        private static string Run(HostSession host, params string[] commands)
        {
            return string.Concat(commands.Select(host.Send));
        }

        /// <summary>
        /// Adds a manual trip from the trip book (the host is on the trip book).
        /// </summary>
        private static string AddManualTrip(HostSession host, string name, string date, string start, string end, string odometerEnd)
        {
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
                Run(host, "wait 2", "gps off", "click newTripButton", "click StartTrackingButton");
                Assert.Contains("dialog AlertDialog \"GPS is off\"", host.Send("screen"));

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
                    Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Track WHERE TrackGroupId = ? AND IsClosed = 0 AND AssetId = 2", group));
                    Assert.Equal(new[] { 102, 202 }, db.Query<ValueRow>("SELECT AttributeValueId AS Id FROM TrackGroupAttributeValueMapping WHERE TrackGroupId = ? ORDER BY 1", group).Select(r => r.Id));
                }
            }
        }

        [Fact]
        public void FollowAGpsTripThroughARestartAndStopIt()
        {
            var device = SignInTests.NewFolder("device");
            using (var server = SignInTests.StartServer(SignInTests.NewFolder("server")))
            using (var host = new HostSession(device))
            {
                Run(host, "wait 2", "gps 48.1451 17.1279 10", "click newTripButton", "type TripNameEditText Site visit",
                    "click StartTrackingButton", "wait 2", "gps 48.1461 17.1289 10", "wait 2");
                var moving = host.Send("screen");
                Assert.Contains("TextView #txtDistance \"0.1\"", moving);
                Assert.Contains("TextView #txtSpeed \"36.0\"", moving);
                Assert.DoesNotContain("TextView #txtDuration \"00:00:00\"", moving);

                // the odometer edit moves the trip's start odometer under the measured distance
                Run(host, "click odometerUserControl/OdometerView1", "type odometerUserControl/OdometerValueEditText 84300",
                    "click odometerUserControl/OdometerEditOkButton");

                Assert.Contains("TextView #NewTripButtonLabel \"Stop trip\"", host.Restart());
                var resumed = Run(host, "gps 48.1471 17.1299 10", "wait 2", "click newTripButton", "screen");
                Assert.Contains("TextView #txtDistance \"0.3\"", resumed);

                var stopped = Run(host, "menu tripInProgressStopTripMenuItem", "wait 1", "screen");
                Assert.Contains("on TripDetailActivity", stopped);
                Assert.Contains("TextView #distanceTextView \"0.3\"", stopped);
                Assert.Contains("TextView #odometerFromTextView \"84299.9\"", stopped);
                using (var db = Db(device))
                {
                    var group = db.ExecuteScalar<string>("SELECT TrackGroupId FROM TrackGroupInfo WHERE Name = 'Site visit'");
                    Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Track WHERE TrackGroupId = ? AND IsClosed = 0", group));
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
                Assert.Contains("h, 0.1km - Depot\"", started);

                Assert.Contains("toast \"Synchronization with the server is a premium service.", host.Send("menu syncNowBarButton"));
                // the app's start with a trip running (1) brings the service back
                Assert.Contains("service PrinerenService started", host.Restart());
                var stopped = Run(host, "click newTripButton", "click btnStopRecording", "wait 3");
                Assert.Contains("service PrinerenService stopped", stopped);

                // sign-out (6) leaves for the sign-in screen
                Assert.Contains("on LoginActivity", Run(host, "back", "click settingsButton", "click SignOut"));
            }
        }

        private class ValueRow
        {
            public int Id { get; set; }
        }
    }
}
