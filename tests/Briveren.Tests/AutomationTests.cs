/*
 * Drives the app in a device host against a local trip server and checks the automation choices
 * and trips it writes to its own storage. Each test takes new device and server folders from
 * SignInTests, starts the server before the host, and stops it after the host closes. The tests
 * send a wait after each broadcast or fix so the app can record it before its database is read.
 */
using System;
using DroidHost;
using TripServer;
using Xunit;
using static Briveren.Tests.SettingsTests;

namespace Briveren.Tests
{
    /// <summary>
    /// Automations (Bluetooth and charger), the trips they start and stop, and the home-screen
    /// shortcuts, run from the device host against the TripServer hosted here. Trips are checked
    /// in what the app stores (the trip groups in its database).
    /// </summary>
    [Collection("core")]
    public class AutomationTests
    {
        /// <summary>
        /// Only this device is chosen in the automations; the headset is added too, so the tests
        /// can check that an unchosen device starts nothing.
        /// </summary>
        private const string CarKit = "00:11:22:33:44:55";
        private const string Headset = "AA:BB:CC:DD:EE:FF";

        /// <summary>
        /// Runs once, before the first test of the class, so every host started later is pointed at
        /// this server's port.
        /// </summary>
        static AutomationTests()
        {
            Environment.SetEnvironmentVariable("BRIVEREN_SERVER", "http://127.0.0.1:" + CoreEnvironment.ServerHttpPort);
        }

        /// <summary>
        /// Every test begins with the host's wait 2 already sent after start.
        /// </summary>
        private static HostSession Start(string device)
        {
            var host = new HostSession(device);
            host.Send("wait 2");
            return host;
        }

        /// <summary>
        /// Turns Bluetooth auto start on and chooses the car kit, with the second vehicle.
        /// </summary>
        private static string ChooseCarKit(HostSession host)
        {
            // Both devices must be known before the list is opened; the car kit is row 0 and the
            // headset row 1.
            host.Send("bluetooth add " + CarKit + " Car Kit");
            host.Send("bluetooth add " + Headset + " Headset");
            host.Send("click autoStartButton");
            host.Send("click autoStartCheckBoxTextView");
            host.Send("click bluetoothDevicesListView 0 bluetoothdevice_deviceNameCheckedTextView");
            // Spinner position 2 is the choice a trip started by this device is expected to carry
            // as AssetId 2.
            host.Send("select bluetoothDevicesListView 0 bluetoothdevice_devicestartparameters_spinner 2");
            return host.Send("screen");
        }

        /// <summary>
        /// Each trip group's start and stop reasons ("-" while it runs), oldest first.
        /// </summary>
        private static string Trips(string device)
        {
            // Uses '-' when any Track in the group is still open (IsClosed = 0), else the stop
            // reason; rows are joined by ';' in rowid order, so "2,2;0,-" is one closed trip group
            // and one running group, and no groups give an empty string.
            return string.Join(";", SettingsTests.Rows(device, "SELECT StartReasonId || ',' || CASE WHEN EXISTS (SELECT 1 FROM Track t WHERE t.TrackGroupId = g.TrackGroupId AND t.IsClosed = 0) THEN '-' ELSE StopReasonId END FROM TrackGroupInfo g ORDER BY rowid"));
        }

        [Fact]
        public void AutomationsListTheDevicesAndKeepTheChoicesPerAccount()
        {
            var device = SignInTests.NewFolder("device");
            using (SignInTests.StartServer(SignInTests.NewFolder("server")))
            using (var host = Start(device))
            {
                var screen = ChooseCarKit(host);
                Shows("[0] \"Car Kit\"", screen);
                Shows("[1] \"Headset\"", screen);
                host.Send("tab 1");
                // On tab 1 this checkbox turns on charger auto start, read back below as
                // IsChargerAutoStartEnabled.
                host.Send("click autoStartCheckBoxTextView");

                var choices = Preferences(device, "1001");
                Shows("<boolean name=\"IsAutoStartEnabled\" value=\"true\" />", choices);
                Shows("<boolean name=\"Bluetooth" + CarKit + "\" value=\"true\" />", choices);
                Shows("<int name=\"Bluetooth" + CarKit + "StartParameterVehicleId\" value=\"2\" />", choices);
                Shows("<boolean name=\"IsChargerAutoStartEnabled\" value=\"true\" />", choices);
                // An unchecked device writes no key at all, not a false one.
                Assert.DoesNotContain("<boolean name=\"Bluetooth" + Headset + "\"", choices);
                Shows("\"Automations: On\"", host.Send("back") + host.Send("screen"));
            }
        }

        [Fact]
        public void TheChosenBluetoothDeviceStartsAndStopsATrip()
        {
            var device = SignInTests.NewFolder("device");
            using (SignInTests.StartServer(SignInTests.NewFolder("server")))
            using (var host = Start(device))
            {
                ChooseCarKit(host);
                host.Send("back");
                // The headset was never chosen, so its connection shows no toast and creates no
                // trip group.
                Assert.DoesNotContain("toast", host.Send("broadcast android.bluetooth.device.action.ACL_CONNECTED device=" + Headset));
                Assert.Equal(string.Empty, Trips(device));

                Shows("toast \"Bluetooth device Car Kit connected, the trip starts.\"", host.Send("broadcast android.bluetooth.device.action.ACL_CONNECTED device=" + CarKit));
                host.Send("wait 2");
                // Start reason 2 with '-' means the Bluetooth trip is still open.
                Assert.Equal("2,-", Trips(device));
                Assert.Equal(2, Scalar<int>(device, "SELECT AssetId FROM Track"));
                Shows("toast \"Bluetooth device Car Kit disconnected, the trip stops.\"", host.Send("broadcast android.bluetooth.device.action.ACL_DISCONNECTED device=" + CarKit));
                host.Send("wait 1");
                // The car kit's disconnect closes the group with stop reason 2.
                Assert.Equal("2,2", Trips(device));

                // a trip started in the app goes on when the car kit disconnects
                host.Send("gps 48.1450 17.1270 0");
                host.Send("click newTripButton");
                host.Send("click StartTrackingButton");
                host.Send("wait 1");
                host.Send("broadcast android.bluetooth.device.action.ACL_DISCONNECTED device=" + CarKit);
                host.Send("wait 1");
                // The app-started group has start reason 0 and stays open after the disconnect.
                Assert.Equal("2,2;0,-", Trips(device));
            }
        }

        [Fact]
        public void TheChargerWatchesForMovementAndItsUnplugStopsTheTrip()
        {
            var device = SignInTests.NewFolder("device");
            using (SignInTests.StartServer(SignInTests.NewFolder("server")))
            using (var host = Start(device))
            {
                host.Send("click autoStartButton");
                host.Send("tab 1");
                host.Send("click autoStartCheckBoxTextView");
                host.Send("back");
                // Power is connected at a standing fix (speed 0), and after the wait no trip group
                // exists yet.
                host.Send("broadcast android.intent.action.ACTION_POWER_CONNECTED");
                host.Send("gps 48.1450 17.1270 0");
                host.Send("wait 3");
                Assert.Equal(string.Empty, Trips(device));

                // about 33 m a fix at 10 m/s: more than 50 m and 8 fast fixes start the trip
                for (int i = 1; i <= 5; i++)
                {
                    host.Send("gps " + (48.1450 + i * 0.0003).ToString(System.Globalization.CultureInfo.InvariantCulture) + " 17.1270 10");
                    host.Send("wait 2");
                }
                // Only after the moving fixes does a group start, with reason 3.
                Assert.Equal("3,-", Trips(device));
                host.Send("broadcast android.intent.action.ACTION_POWER_DISCONNECTED");
                host.Send("wait 1");
                // Unplugging closes it with stop reason 3.
                Assert.Equal("3,3", Trips(device));
            }
        }

        [Fact]
        public void ShortcutsStartATripOpenTheWebAppAndNeedASession()
        {
            var device = SignInTests.NewFolder("device");
            // Not in a using block, because the server is stopped partway through; the finally
            // block stops it on every exit, including a failed assert.
            var server = SignInTests.StartServer(SignInTests.NewFolder("server"));
            try
            {
                using (var host = Start(device))
                {
                    // The created shortcut's intent targets the shortcut activity; the next
                    // "result" launches it and shows a seamless-login link.
                    Shows("android.intent.extra.shortcut.INTENT=[Intent component=WebAppShortcutActivity]", host.Send("intent android.intent.action.CREATE_SHORTCUT WebAppShortcutCreateActivity"));
                    Shows("/Account/SeamlessLogin?token=", host.Send("result"));
                    Shows("android.intent.extra.shortcut.INTENT=[Intent component=StartTripShortcutActivity]", host.Send("intent android.intent.action.CREATE_SHORTCUT StartTripShortcutCreateActivity"));

                    var started = host.Send("result");
                    Shows("toast \"Opening the trip in progress…\"", started);
                    Shows("on TripInProgressActivity", started);
                    host.Send("wait 1");
                    Assert.Equal("1,-", Trips(device));
                    // A second launch reports the running trip, yet the groups then read
                    // "1,1;1,-": the first group is closed with stop reason 1 and a new one is
                    // open.
                    Shows("toast \"A trip is already being recorded.\"", host.Send("result"));
                    host.Send("wait 1");
                    Assert.Equal("1,1;1,-", Trips(device));

                    // The server is stopped before signing out, and the sign-out still leads to
                    // the login screen.
                    server.Stop();
                    host.Send("back");
                    host.Send("click settingsButton");
                    Shows("on LoginActivity", host.Send("click SignOut") + host.Send("wait 2"));
                    // With no session, launching the shortcut or creating one only shows a toast.
                    Shows("toast \"Please sign in to the app before using this shortcut.\"", host.Send("result"));
                    Shows("toast \"Please sign in to the app before creating shortcuts.\"", host.Send("intent android.intent.action.CREATE_SHORTCUT WebAppShortcutCreateActivity"));
                }
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
