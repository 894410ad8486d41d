using System;
using System.IO;
using System.Linq;
using Briveren.Data.General;
using DroidHost;
using SQLite;
using TripServer;
using Xunit;

namespace Briveren.Tests
{
    /// <summary>
    /// Settings, sync now, sign out, the web-app pages, plans, refer a friend, info and tour,
    /// rating, the install referrer and the crash report, run from the device host against the
    /// TripServer hosted here.
    /// </summary>
    [Collection("core")]
    public class SettingsTests
    {
        static SettingsTests()
        {
            Environment.SetEnvironmentVariable("BRIVEREN_SERVER", "http://127.0.0.1:" + CoreEnvironment.ServerHttpPort);
        }

        /// <summary>
        /// The seed with its account made the app's admin (AccountType BriverenAdminAccount).
        /// </summary>
        public static string AdminSeed()
        {
            var seed = SignInTests.NewFolder("seed") + ".json";
            var text = File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "seed.json"));
            File.WriteAllText(seed, text.Replace("\"PortalAdministrator, WorkforceAdministrator\"", "\"BriverenAdminAccount\""));
            return seed;
        }

        public static Server StartServer(string data, string seed)
        {
            var server = new Server(new ServerOptions { DataFolder = data, HttpPort = CoreEnvironment.ServerHttpPort, SeedFile = seed });
            server.Start();
            return server;
        }

        public static T Scalar<T>(string device, string sql)
        {
            using (var connection = new SQLiteConnection(Directory.GetFiles(Path.Combine(device, "files"), "db_*").Single()))
            {
                return connection.ExecuteScalar<T>(sql);
            }
        }

        public static string Preferences(string device, string name = "briveren.client.droid_preferences")
        {
            var file = Path.Combine(device, "shared_prefs", name + ".xml");
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        /// <summary>
        /// Asserts the host output holds the text, showing the whole output when it does not.
        /// </summary>
        public static void Shows(string expected, string output)
        {
            Assert.True(output.Replace("\r", string.Empty).Contains(expected), "not found: " + expected + "\n" + output);
        }

        [Fact]
        public void SettingsFollowTheAccountAndTheirChangesShowElsewhere()
        {
            var device = SignInTests.NewFolder("device");
            using (var server = StartServer(SignInTests.NewFolder("server"), AdminSeed()))
            {
                server.SetBilling(BillingStatus.TrialPeriod, SubscriptionPlan.None, Briveren.Cyradex.Time.Now + 3 * 86400);
                using (var host = new HostSession(device))
                {
                host.Send("wait 2");
                var settings = host.Send("click settingsButton") + host.Send("wait 2") + host.Send("screen");
                Shows("pref #TeamRole \"Team role\" \"Administrator at Example Fleet Ltd.\"", settings);
                Shows("pref #ManageVehicles \"Manage vehicles\"\n", settings.Replace("\r", ""));
                Shows("pref #ManageSubscription \"Manage subscription\" \"Premium trial\"", settings);

                host.Send("pref MeasurementUnits imperial");
                host.Send("pref CurrencySymbol USD");
                host.Send("pref SynchronizationMode manual");
                host.Send("back");
                Shows("\"No expenses | 0,00 USD\"", host.Send("click expensesButton") + host.Send("screen"));

                host.Restart();
                server.SetBilling(BillingStatus.Expired);
                settings = host.Send("click settingsButton") + host.Send("click SynchronizeNow") + host.Send("wait 3") + host.Send("screen");
                Shows("pref #MeasurementUnits \"Distance units\" \"Miles / feet\" = \"imperial\"", settings);
                Shows("toast \"Synchronization is disabled.\"", settings);
                Shows("= \"manual\" [disabled]", settings);
                Shows("pref #ManageSubscription \"Manage subscription\" \"Your plan has expired.\"", settings);
                }
            }
        }

        [Fact]
        public void SyncNowSendsAnOfflineChangeAndBringsTheServersData()
        {
            var device = SignInTests.NewFolder("device");
            var data = SignInTests.NewFolder("server");
            var seed = AdminSeed();
            var server = StartServer(data, seed);
            try
            {
                using (var host = new HostSession(device))
                {
                    host.Send("wait 2");
                    server.Stop();
                    host.Send("click settingsButton");
                    host.Send("pref CurrencySymbol USD");

                    server = StartServer(data, seed);
                    Assert.Equal("EUR", server.State.Company.CurrencySymbol);
                    host.Send("click SynchronizeNow");
                    host.Send("wait 3");
                    Assert.Equal("USD", server.State.Company.CurrencySymbol);

                    // another client (the web app) adds a vehicle; the Expenses sync menu brings it
                    lock (server.State.Lock)
                    {
                        server.State.Vehicles.Add(new VehicleRecord { AssetId = 3, Name = "Ford Transit", AssetTypeId = 2, SyncVersion = 2 });
                    }
                    host.Send("back");
                    host.Send("click expensesButton");
                    host.Send("menu SyncManually");
                    host.Send("wait 3");
                    Assert.Equal(1, Scalar<int>(device, "SELECT COUNT(*) FROM Asset WHERE Name = 'Ford Transit'"));
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void SignOutEndsTheSessionAndSigningInAgainWorks()
        {
            var device = SignInTests.NewFolder("device");
            var data = SignInTests.NewFolder("server");
            var server = SignInTests.StartServer(data);
            try
            {
                using (var host = new HostSession(device))
                {
                    host.Send("wait 2");
                    // the seed's account is no admin of the app: its admin-only entries are off
                    Shows("pref #ManageVehicles \"Manage vehicles\" [disabled]", host.Send("click settingsButton") + host.Send("screen"));

                    server.Stop();
                    var signedOut = host.Send("click SignOut") + host.Send("wait 2") + host.Send("screen");
                    Shows("on LoginActivity", signedOut);
                    Shows("Button #offline_auth_button_retry", signedOut);
                    Assert.Null(SignInTests.AccountIdPreference(device));

                    server = SignInTests.StartServer(data);
                    Shows("on DashboardActivity", host.Send("click offline_auth_button_retry"));
                    Assert.Equal("1001", SignInTests.AccountIdPreference(device));
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void WebPagesOpenThroughSeamlessLoginAndAnUnknownTokenSignsOut()
        {
            var device = SignInTests.NewFolder("device");
            using (var server = StartServer(SignInTests.NewFolder("server"), AdminSeed()))
            using (var host = new HostSession(device))
            {
                host.Send("wait 2");
                host.Send("click settingsButton");
                var seamless = "intent Intent action=android.intent.action.VIEW data=" + server.HttpAddress + "/Account/SeamlessLogin?token=";
                Shows(seamless, host.Send("click WebApplication"));
                Shows("&navigateTo=Index", host.Send("click WebApplication"));
                Shows("&navigateTo=Vehicles", host.Send("click ManageVehicles"));
                Shows("&navigateTo=Tags", host.Send("click ManageTags"));

                lock (server.State.Lock)
                {
                    server.State.Sessions.Clear();
                }
                var refused = host.Send("click WebApplication");
                Assert.DoesNotContain("intent Intent", refused);
                Assert.Null(SignInTests.AccountIdPreference(device));
                Shows("on LoginActivity", host.Send("back"));
            }
        }
    }
}
