/*
 * Checks the app's settings and the screens reached from them by driving a device host against a
 * TripServer started inside each test. A test makes a new device folder, starts a server, often
 * from AdminSeed's copy of the seed so the account is an admin, opens a HostSession and checks its
 * output with Shows. Server state such as billing, sessions and vehicles is changed between
 * commands to steer what the app gets on its next request or sync. The public static helpers read
 * the seed, the device's SQLite database and its shared preferences file.
 */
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
        /// <summary>
        /// Each class sets the variable itself, so it holds whichever test class runs first.
        /// </summary>
        static SettingsTests()
        {
            Environment.SetEnvironmentVariable("BRIVEREN_SERVER", "http://127.0.0.1:" + CoreEnvironment.ServerHttpPort);
        }

        /// <summary>
        /// The seed with its account made the app's admin (AccountType BriverenAdminAccount).
        /// </summary>
        public static string AdminSeed()
        {
            // NewFolder only builds a unique temp path; appending .json makes it the name of a new
            // seed file.
            var seed = SignInTests.NewFolder("seed") + ".json";
            // Reads the seed.json found next to the TripServer assembly.
            var text = File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "seed.json"));
            // Swaps the account type for the admin one; if the quoted text is absent, the seed is
            // written unchanged.
            File.WriteAllText(seed, text.Replace("\"PortalAdministrator, WorkforceAdministrator\"", "\"BriverenAdminAccount\""));
            return seed;
        }

        public static Server StartServer(string data, string seed)
        {
            // Same as SignInTests.StartServer, but with a seed file given.
            var server = new Server(new ServerOptions { DataFolder = data, HttpPort = CoreEnvironment.ServerHttpPort, SeedFile = seed });
            server.Start();
            return server;
        }

        public static T Scalar<T>(string device, string sql)
        {
            // The device must hold exactly one db_* file; Single throws otherwise.
            using (var connection = new SQLiteConnection(Directory.GetFiles(Path.Combine(device, "files"), "db_*").Single()))
            {
                return connection.ExecuteScalar<T>(sql);
            }
        }

        /// <summary>
        /// Reads the first column of every row as a string, in the order the query returns them.
        /// </summary>
        public static System.Collections.Generic.List<string> Rows(string device, string sql)
        {
            using (var connection = new SQLiteConnection(Directory.GetFiles(Path.Combine(device, "files"), "db_*").Single()))
            {
                return connection.QueryScalars<string>(sql);
            }
        }

        public static string Preferences(string device, string name = "briveren.client.droid_preferences")
        {
            var file = Path.Combine(device, "shared_prefs", name + ".xml");
            // Returns an empty string when the file does not exist yet, so Shows can search it
            // without throwing.
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        /// <summary>
        /// Asserts the host output holds the text, showing the whole output when it does not.
        /// </summary>
        public static void Shows(string expected, string output)
        {
            // Only the output has its carriage returns removed, so expected text uses plain
            // newlines; the failure message carries the whole output.
            Assert.True(output.Replace("\r", string.Empty).Contains(expected), "not found: " + expected + "\n" + output);
        }

        [Fact]
        public void SettingsFollowTheAccountAndTheirChangesShowElsewhere()
        {
            var device = SignInTests.NewFolder("device");
            using (var server = StartServer(SignInTests.NewFolder("server"), AdminSeed()))
            {
                // The trial ends three days (3 × 86400 s) after now and is set before the host
                // signs in.
                server.SetBilling(BillingStatus.TrialPeriod, SubscriptionPlan.None, Briveren.Cyradex.Time.Now + 3 * 86400);
                using (var host = new HostSession(device))
                {
                host.Send("wait 2");
                // The clicks, the wait and the screen dump are joined so all three asserts search
                // one text.
                var settings = host.Send("click settingsButton") + host.Send("wait 2") + host.Send("screen");
                Shows("pref #TeamRole \"Team role\" \"Administrator at Example Fleet Ltd.\"", settings);
                // The trailing newline makes sure no [disabled] marker follows the entry, as one
                // does for a non-admin account.
                Shows("pref #ManageVehicles \"Manage vehicles\"\n", settings.Replace("\r", ""));
                // The trial set above is shown as days left.
                Shows("pref #ManageSubscription \"Manage subscription\" \"Premium trial: 2 days left\"", settings);

                host.Send("pref MeasurementUnits imperial");
                host.Send("pref CurrencySymbol USD");
                // Imperial units, USD and manual sync are stored before leaving settings, and the
                // expenses summary then uses USD.
                host.Send("pref SynchronizationMode manual");
                host.Send("back");
                Shows("\"No expenses | 0,00 USD\"", host.Send("click expensesButton") + host.Send("screen"));

                // The restart shows the preferences survive; the plan is set to expired before the
                // next sync.
                host.Restart();
                server.SetBilling(BillingStatus.Expired);
                // With the expired plan, the sync request is refused and the sync mode entry shows
                // disabled.
                settings = host.Send("click settingsButton") + host.Send("click SynchronizeNow") + host.Send("wait 3") + host.Send("screen");
                Shows("pref #MeasurementUnits \"Distance units\" \"Miles / feet\" = \"imperial\"", settings);
                Shows("toast \"Synchronization is disabled.\"", settings);
                Shows("= \"manual\" [disabled]", settings);
                Shows("pref #ManageSubscription \"Manage subscription\" \"Your plan has expired.\"", settings);

                host.Send("back");
                host.Send("click newTripButton");
                // Starting tracking shows the speed units, which follow the imperial choice made
                // before the restart.
                var trip = host.Send("click StartTrackingButton") + host.Send("screen");
                Shows("TextView #txtSpeedUnit \"mi\"", trip);
                Shows("TextView #txtSpeedUnit2 \"mph\"", trip);
                }
            }
        }

        [Fact]
        public void SyncNowSendsAnOfflineChangeAndBringsTheServersData()
        {
            var device = SignInTests.NewFolder("device");
            var data = SignInTests.NewFolder("server");
            var seed = AdminSeed();
            // Not in a using block: the variable is replaced by a second server, and the finally
            // stops whichever one is current.
            var server = StartServer(data, seed);
            try
            {
                using (var host = new HostSession(device))
                {
                    host.Send("wait 2");
                    // Stopped after the first sync, so the currency change below is made offline.
                    server.Stop();
                    host.Send("click settingsButton");
                    host.Send("pref CurrencySymbol USD");

                    // A new server on the same data folder and seed still has EUR, so the change
                    // has not reached it yet.
                    server = StartServer(data, seed);
                    Assert.Equal("EUR", server.State.Company.CurrencySymbol);
                    // SynchronizeNow sends the stored change, and after the wait the server's
                    // company has USD.
                    host.Send("click SynchronizeNow");
                    host.Send("wait 3");
                    Assert.Equal("USD", server.State.Company.CurrencySymbol);

                    // another client (the web app) adds vehicles; the screens' sync menus bring them
                    lock (server.State.Lock)
                    {
                        // Each added vehicle gets a higher SyncVersion than the one before, 2 and
                        // then 3.
                        server.State.Vehicles.Add(new VehicleRecord { AssetId = 3, Name = "Ford Transit", AssetTypeId = 2, SyncVersion = 2 });
                    }
                    host.Send("back");
                    host.Send("click newTripButton");
                    // Uses the trip screen's sync menu; reopening that screen then lists the new
                    // vehicle.
                    host.Send("menu menu_sync");
                    host.Send("wait 3");
                    host.Send("back");
                    Shows("[3] \"Ford Transit\"", host.Send("click newTripButton") + host.Send("screen"));

                    lock (server.State.Lock)
                    {
                        server.State.Vehicles.Add(new VehicleRecord { AssetId = 4, Name = "Iveco Daily", AssetTypeId = 2, SyncVersion = 3 });
                    }
                    host.Send("back");
                    host.Send("click expensesButton");
                    // The Expenses screen's sync menu brings the second vehicle into the device's
                    // Asset table.
                    host.Send("menu SyncManually");
                    host.Send("wait 3");
                    Assert.Equal(1, Scalar<int>(device, "SELECT COUNT(*) FROM Asset WHERE Name = 'Iveco Daily'"));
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
            // Uses the default seed; the same data folder is used again below for the second
            // server.
            var server = SignInTests.StartServer(data);
            try
            {
                using (var host = new HostSession(device))
                {
                    host.Send("wait 2");
                    // the seed's account is no admin of the app: its admin-only entries are off
                    Shows("pref #ManageVehicles \"Manage vehicles\" [disabled]", host.Send("click settingsButton") + host.Send("screen"));

                    // With the server down during sign-out, the app still ends the session, and
                    // the login screen offers a retry.
                    server.Stop();
                    var signedOut = host.Send("click SignOut") + host.Send("wait 2") + host.Send("screen");
                    Shows("on LoginActivity", signedOut);
                    Shows("Button #offline_auth_button_retry", signedOut);
                    // Signing out removes the account id preference.
                    Assert.Null(SignInTests.AccountIdPreference(device));

                    // On the same data folder, the retry signs the same account in again.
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
                // Each web page opens as a VIEW intent to the server's seamless login, carrying a
                // token.
                var seamless = "intent Intent action=android.intent.action.VIEW data=" + server.HttpAddress + "/Account/SeamlessLogin?token=";
                Shows(seamless, host.Send("click WebApplication"));
                // Each click gives its own intent, and navigateTo names the page.
                Shows("&navigateTo=Index", host.Send("click WebApplication"));
                Shows("&navigateTo=Vehicles", host.Send("click ManageVehicles"));
                Shows("&navigateTo=Tags", host.Send("click ManageTags"));

                lock (server.State.Lock)
                {
                    // Clearing the server's sessions makes the app's token unknown.
                    server.State.Sessions.Clear();
                }
                // The refused page opens nothing and removes the account id; going back lands on
                // the login screen.
                var refused = host.Send("click WebApplication");
                Assert.DoesNotContain("intent Intent", refused);
                Assert.Null(SignInTests.AccountIdPreference(device));
                Shows("on LoginActivity", host.Send("back"));
            }
        }

        [Fact]
        public void PlansShowTheFreePlanAndABuyEndsWithoutAPurchase()
        {
            var device = SignInTests.NewFolder("device");
            using (var server = StartServer(SignInTests.NewFolder("server"), AdminSeed()))
            using (var host = new HostSession(device))
            {
                host.Send("wait 2");
                // This is the premium screen as a free account sees it, with the purchase layout
                // hidden.
                var google = host.Send("click premiumButton") + host.Send("screen");
                Shows("on GoogleInAppPurchaseActivity", google);
                Shows("TextView #currentPlanTextView \"Free, upgrade to Premium\"", google);
                Shows("LinearLayout #googleInAppLayout [hidden]", google);
                host.Send("back");
                host.Send("click settingsButton");
                Shows("#currentPlanTextView \"Free, upgrade to Premium\"", host.Send("click ManageSubscription") + host.Send("screen"));
                host.Send("back");

                // a trial admin may buy: the store stand-in answers unpaid
                server.SetBilling(BillingStatus.TrialPeriod, SubscriptionPlan.None, Briveren.Cyradex.Time.Now + 3 * 86400);
                // The sync brings the trial status to the device before the premium screen is
                // opened again.
                host.Send("click SynchronizeNow");
                host.Send("wait 2");
                host.Send("back");
                Shows("Button #buySubscription1YearButton \"1 Year (€9.99)\"", host.Send("click premiumButton") + host.Send("screen"));
                // The purchase fails with the user-canceled error, and after a wait the server has
                // recorded no purchase.
                Shows("toast \"Purchase failure. Error: User canceled\"", host.Send("click buySubscription1YearButton"));
                host.Send("wait 1");
                Assert.Empty(server.State.Purchases);
            }
        }

        [Fact]
        public void ReferAFriendSharesTheAccountsReferralLink()
        {
            var device = SignInTests.NewFolder("device");
            using (SignInTests.StartServer(SignInTests.NewFolder("server")))
            using (var host = new HostSession(device))
            {
                host.Send("wait 2");
                host.Send("click settingsButton");
                // Opens the refer-a-friend screen from settings; its button shares the account's
                // link through a chooser.
                Shows("on ReferFriendActivity", host.Send("click ReferFriend"));
                var shared = host.Send("click ReferFriendsend_YourReferralLinkButton");
                // the seed account's id 5c8d2f3a-7b41-4e6a-9d0c-2f1e8a6b4c10, base64url
                Shows("intent Intent action=android.intent.action.CHOOSER", shared);
                Shows("[Intent action=android.intent.action.SEND type=text/plain", shared);
                Shows("android.intent.extra.TEXT=https://app.tripreferral.example/r/Oi-NXEF7ak6dDC8eimtMEA]", shared);
            }
        }

        [Fact]
        public void InfoTourHelpLegalAndReportAProblem()
        {
            var device = SignInTests.NewFolder("device");
            using (SignInTests.StartServer(SignInTests.NewFolder("server")))
            using (var host = new HostSession(device))
            {
                host.Send("wait 2");
                // the changelog's site is out of reach here: the retry dialog shows
                var info = host.Send("click infoButton") + host.Send("wait 2") + host.Send("screen");
                // The web view stays hidden while its page cannot load.
                Shows("WebView #webView \"http://www.app-site.example/changelog\" [hidden]", info);
                Shows("dialog AlertDialog \"You are offline\"", info);
                // Positive retries and stays on the info screen, where the dialog is up again;
                // negative then leaves for the dashboard.
                Shows("on InfoActivity", host.Send("dialog positive") + host.Send("wait 2"));
                Shows("on DashboardActivity", host.Send("dialog negative"));

                host.Send("click settingsButton");
                // CurrentInfo opens the same screen, and its offline dialog is dismissed with
                // negative.
                Shows("on InfoActivity", host.Send("click CurrentInfo"));
                host.Send("wait 2");
                host.Send("dialog negative");
                Shows("on TourActivity", host.Send("click Tour") + host.Send("wait 1"));
                // Following the tour's start link in its web view returns to the dashboard.
                Shows("on DashboardActivity", host.Send("link TourWebView Start using the app"));

                host.Send("click settingsButton");
                Shows("intent Intent action=android.intent.action.VIEW data=http://help.tracker.example", host.Send("click Help"));
                Shows("intent Intent action=android.intent.action.VIEW data=http://www.tracker.example/legal", host.Send("click Legal"));
                // Report a problem builds an email SEND intent to the support address.
                Shows("intent Intent action=android.intent.action.SEND type=message/rfc822 android.intent.extra.EMAIL=support@tracker.example", host.Send("click ReportProblem"));
            }
        }

        [Fact]
        public void RatingInstallReferrerAndCrashReport()
        {
            var device = SignInTests.NewFolder("device");
            var log = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Built directly because a log callback is needed; a ConcurrentQueue lets lines be
            // added while the assert below enumerates them.
            var server = new Server(new ServerOptions { DataFolder = SignInTests.NewFolder("server"), HttpPort = CoreEnvironment.ServerHttpPort, Log = log.Enqueue });
            server.Start();
            using (server)
            using (var host = new HostSession(device))
            {
                host.Send("wait 2");
                host.Send("click settingsButton");
                // Two dialogs follow each other: the first answer leads to a second choice whose
                // first entry opens the store page.
                Shows("[0] \"I like it\"", host.Send("click RateUs") + host.Send("screen"));
                host.Send("dialog 0");
                Shows("intent Intent action=android.intent.action.VIEW data=market://details?id=com.galrirex", host.Send("dialog 0"));

                // The broadcast's referrer extra is saved as CampaignInfo, with the ampersand
                // escaped in the preferences XML.
                host.Send("broadcast com.android.vending.INSTALL_REFERRER referrer=utm_source=friend&utm_medium=referral");
                Shows("<string name=\"CampaignInfo\">utm_source=friend&amp;utm_medium=referral</string>", Preferences(device));
                // Only a sign-in after the broadcast can carry the campaign info; it is sent
                // URL-encoded, with = as %3D and & as %26.
                host.Send("click SignOut");
                host.Send("wait 2");
                Assert.Contains(log, line => line.Contains("/Account/SignInMobile?") && line.Contains("campaignInfo=utm_source%3Dfriend%26utm_medium%3Dreferral"));

                var report = Path.Combine(device, "sdcard", "Prineren", "android-crash-report.txt");
                // The crash command throws an InvalidOperationException in the app, and its
                // message and type go to the report file.
                Shows("crash InvalidOperationException: broken", host.Send("crash broken"));
                Shows(": broken || System.InvalidOperationException", File.ReadAllText(report));
                // After the restart the report file is gone.
                Shows("DashboardActivity", host.Send("restart"));
                Assert.False(File.Exists(report));
            }
        }
    }
}
