/*
 * Starts the app in a device host over a new, empty data folder and checks the screens shown with
 * no session, then after a restart with GPS off.
 */
using System;
using System.IO;
using DroidHost;
using Xunit;

namespace Briveren.Tests
{
    public class AppStartTests
    {
        [Fact]
        public void StartWithoutSessionShowsLoginAndGpsOffShowsSplashDialog()
        {
            // A new GUID per run gives a folder nothing has used, so no earlier session or
            // settings carry over.
            var data = Path.Combine(Path.GetTempPath(), "briveren-start-" + Guid.NewGuid().ToString("N"));
            using (var host = new HostSession(data))
            {
                Assert.StartsWith("LoginActivity", host.StartOutput);
                Assert.Contains("Button #offline_auth_button_retry \"Retry\"", host.StartOutput);

                host.Send("gps off");
                var restarted = host.Send("restart");
                Assert.Contains("SplashActivity", restarted);
                Assert.Contains("dialog AlertDialog \"Error\"", restarted);

                Assert.Contains("on LoginActivity", host.Send("dialog negative"));
            }
        }
    }
}
