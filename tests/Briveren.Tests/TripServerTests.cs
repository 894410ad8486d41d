using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web;
using Briveren.Client.Services.Communication;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Data.Sync;
using TripServer;
using Xunit;

namespace Briveren.Tests
{
    /// <summary>
    /// The client core against the TripServer hosted in this process on a temporary data folder.
    /// The server's socket ports are fixed and the core is one per process, so these tests share
    /// the core tests' collection and never run beside them.
    /// </summary>
    [Collection("core")]
    public class TripServerTests : IDisposable
    {
        private readonly Server server;
        private readonly string data;

        public TripServerTests()
        {
            CoreEnvironment.Open();
            data = Path.Combine(Path.GetTempPath(), "trip-server-" + Guid.NewGuid().ToString("N"));
            server = new Server(new ServerOptions { DataFolder = data, HttpPort = CoreEnvironment.ServerHttpPort });
            server.Start();
        }

        /// <summary>
        /// No connection may complete once the account's database is closed (the client would read
        /// it on a socket thread), so the client stops connecting and the server stops before the
        /// sign-out.
        /// </summary>
        public void Dispose()
        {
            var app = AppEnvironmentService.Instance;
            if (app.CommunicationManager != null)
            {
                app.CommunicationManager.Stop();
            }
            server.Stop();
            WaitFor(() => CommunicationManager.CommunicationManagerStatus == CommunicationManagerStatus.NotConnected);
            if (app.CurrentSession != null)
            {
                app.HandleSignOut();
            }
            try
            {
                Directory.Delete(data, true);
            }
            catch (IOException)
            {
            }
        }

        [Fact]
        public void SignedInClientReceivesTheSeedAndAnEmptyTripBook()
        {
            var app = AppEnvironmentService.Instance;
            NameValueCollection signIn = SignInThroughTheWeb(app.InstallationId);
            var inSync = new ManualResetEventSlim();
            AppEnvironmentService.InSyncWithServerHandler onInSync = time => inSync.Set();
            app.InSyncWithServer += onInSync;
            app.HandleSignedOn(long.Parse(signIn["sessiontoken"]), signIn["email"], int.Parse(signIn["clientid"]), signIn["companyname"],
                Convert.FromBase64String(signIn["key"]), Guid.Parse(signIn["accountid"]));
            app.DoManualSync();

            bool synced = WaitFor(() => inSync.IsSet && ReceivedTripBookVersion() > 0);
            app.InSyncWithServer -= onInSync;
            Assert.True(synced, "the client did not get in sync with the server");
            Assert.Empty(BriverenRepositoryService.GetTrackGroups(int.MaxValue, 10));
            Assert.Equal("dana.driver@fleet.example", signIn["email"]);
            Assert.Equal(new[] { "Skoda Octavia", "VW Transporter" }, BriverenRepositoryService.GetAvailableAssets().OrderBy(a => a.AssetId).Select(a => a.Name));
            Assert.Equal(84250000, BriverenRepositoryService.GetAvailableAssets().First(a => a.AssetId == 1).Odometer);
            Assert.Equal(new[] { "Parking", "Toll", "Food" }, BriverenRepositoryService.GetGeneralExpenseCategoryAttribute().AttributeValues.Select(v => v.Name));
            Assert.Equal(new[] { "Oil change", "Tyres", "Inspection" }, BriverenRepositoryService.GetVehicleServiceAttribute().AttributeValues.Select(v => v.Name));
            Assert.Equal(new[] { "Business", "Private" }, BriverenRepositoryService.GetTripPurposeAttribute().AttributeValues.Select(v => v.Name));
            Assert.Single(BriverenRepositoryService.GetAvailableTagAttributes());
            Assert.Equal(3, BriverenRepositoryService.GetAvailablePlaces().Count());
            Assert.Equal("Dana", BriverenRepositoryService.GetAccount(int.Parse(signIn["clientid"])).FirstName);
            Assert.Equal(BillingStatus.FreeAccount, BriverenRepositoryService.CurrentBillingStatus);
        }

        [Fact]
        public void TokenTheServerDidNotIssueLosesTheSession()
        {
            var app = AppEnvironmentService.Instance;
            var lost = new ManualResetEventSlim();
            AppEnvironmentService.OnSessionLostHandler onLost = () => lost.Set();
            app.OnSessionLost += onLost;
            Assert.False(server.IsSessionIssued(4242));
            app.HandleSignedOn(4242, "someone@fleet.example", 1001, "Example Fleet Ltd.", new byte[16], Guid.NewGuid());

            bool lostInTime = lost.Wait(TimeSpan.FromSeconds(30));
            app.OnSessionLost -= onLost;
            Assert.True(lostInTime, "the session was not lost");
            Assert.True(WaitFor(() => app.CurrentSession == null), "the client kept the session");
        }

        /// <summary>
        /// Calls the web sign-in and reads the login.success redirect the app would be handed.
        /// </summary>
        private NameValueCollection SignInThroughTheWeb(long installationId)
        {
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                HttpResponseMessage response = http.GetAsync(server.HttpAddress + "/Account/SignInMobile?InstallationId=" + installationId + "&Platform=5&lang=en").Result;
                Assert.Equal(302, (int)response.StatusCode);
                string location = response.Headers.Location.OriginalString;
                Assert.StartsWith("com.galrirex.www://login.success?", location);
                return HttpUtility.ParseQueryString(location.Substring(location.IndexOf('?') + 1));
            }
        }

        private static int ReceivedTripBookVersion()
        {
            var version = BriverenRepositoryService.GetSyncParameterValue(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.LastReceivedFromPeer);
            return version == null ? 0 : version.Value;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(30))
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
