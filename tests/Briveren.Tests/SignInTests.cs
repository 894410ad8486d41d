/*
 * Covers signing in against a TripServer started on a new temporary data folder, and holds the
 * helpers the other test classes share: temporary paths, server start-up and reading the signed-in
 * account id from the app's preferences. Parallel runs are off for the whole assembly, because
 * every server binds the same port and the address sits in one process-wide environment variable.
 * One test checks what the first sync writes to the device's database. The other starts offline,
 * retries once a server is up, then loses its session to a server on new data.
 */
using System;
using System.IO;
using System.Linq;
using DroidHost;
using SQLite;
using TripServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Briveren.Tests
{
    /// <summary>
    /// Sign-in, sync and session loss, run from the device host against the TripServer hosted
    /// here (BRIVEREN_SERVER points the device at it).
    /// </summary>
    [Collection("core")]
    public class SignInTests
    {
        static SignInTests()
        {
            Environment.SetEnvironmentVariable("BRIVEREN_SERVER", "http://127.0.0.1:" + CoreEnvironment.ServerHttpPort);
        }

        public static string NewFolder(string name)
        {
            // Builds a unique path under the temp folder without creating it.
            return Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
        }

        public static Server StartServer(string data)
        {
            var server = new Server(new ServerOptions { DataFolder = data, HttpPort = CoreEnvironment.ServerHttpPort });
            server.Start();
            return server;
        }

        public static string AccountIdPreference(string device)
        {
            var prefs = File.ReadAllText(Path.Combine(device, "shared_prefs", "briveren.client.droid_preferences.xml"));
            var at = prefs.IndexOf("name=\"AccountId\" value=\"", StringComparison.Ordinal);
            // 24 is the length of the searched text, so reading starts at the value; digits are
            // taken up to the first other character, and null means there is no AccountId entry.
            // If the preferences file does not exist, reading it throws.
            return at < 0 ? null : new string(prefs.Skip(at + 24).TakeWhile(char.IsDigit).ToArray());
        }

        [Fact]
        public void SignInSyncsTheSeedAndRestartKeepsTheSession()
        {
            var device = NewFolder("device");
            using (var server = StartServer(NewFolder("server")))
            using (var host = new HostSession(device))
            {
                Assert.StartsWith("DashboardActivity", host.StartOutput);
                Assert.Equal("1001", AccountIdPreference(device));
                host.Send("wait 2");

                var db = Directory.GetFiles(Path.Combine(device, "files"), "db_*").Single();
                using (var connection = new SQLiteConnection(db))
                {
                    // The device's Asset table holds the seed's two vehicles in AssetId order.
                    Assert.Equal(new[] { "Skoda Octavia", "VW Transporter" }, connection.Query<NameRow>("SELECT Name FROM Asset ORDER BY AssetId").Select(r => r.Name));
                    Assert.Equal(4, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM Attribute"));
                    Assert.True(connection.ExecuteScalar<int>("SELECT Value FROM SyncParameterItem WHERE Identifier = 1007 AND SyncParameterTypeId = 2") > 0);
                }

                // A restart stays signed in.
                Assert.StartsWith("DashboardActivity", host.Restart());
            }
        }

        [Fact]
        public void OfflineSignInRetriesAndALostSessionSignsOut()
        {
            var device = NewFolder("device");
            using (var host = new HostSession(device))
            {
                Assert.Contains("Button #offline_auth_button_retry \"Retry\"", host.StartOutput);
                // a sign-in link that another app opens signs no one in
                Assert.Contains("on LoginActivity", host.Send("view com.galrirex.www://login.success?clientid=4242&email=planted%40example.com&sessiontoken=777"
                    + "&key=AAECAwQFBgcICQoLDA0ODw==&companyname=Planted&accountid=0f8fad5b-d9cb-469f-a165-70867728950e"));
                // The link stored no account id.
                Assert.Null(AccountIdPreference(device));
                using (StartServer(NewFolder("server")))
                {
                    Assert.Contains("on DashboardActivity", host.Send("click offline_auth_button_retry"));
                }

                // a server on new data does not know the session: the app signs out and shows the
                // sign-in, whose stand-in signs the seed account in again
                using (StartServer(NewFolder("server")))
                {
                    var restarted = host.Restart() + host.Send("wait 3");
                    var login = restarted.IndexOf("on LoginActivity", StringComparison.Ordinal);
                    // The login screen must appear after the start of the output, and the
                    // dashboard only after it.
                    Assert.True(login > 0, restarted);
                    Assert.Contains("on DashboardActivity", restarted.Substring(login));
                }
            }
        }

        /// <summary>
        /// Row type for the SQLite query; its Name property takes the Name column.
        /// </summary>
        private class NameRow
        {
            public string Name { get; set; }
        }
    }
}
