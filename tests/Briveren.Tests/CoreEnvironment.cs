/*
 * Runs the client core for tests against a temporary folder. The static constructor points
 * BRIVEREN_SERVER at the locally hosted server. The first Open creates the folder, registers
 * folder-backed blob storage, an always-connected device and a location watcher with no position,
 * and then initializes the app environment. Every Open call then re-initializes the repository
 * service.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Briveren.Client.PlatformSpecific.Abstract;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data.Tracking;

namespace Briveren.Tests
{
    /// <summary>
    /// The client core on a temporary folder, with its own database, for the core rule tests.
    /// </summary>
    public static class CoreEnvironment
    {
        /// <summary>
        /// The HTTP port of the TripServer the tests host; BRIVEREN_SERVER names it before the
        /// client's Constants are first read.
        /// </summary>
        public const int ServerHttpPort = 5089;

        /// <summary>
        /// Serializes Open so concurrent callers create one folder and register the services only
        /// once.
        /// </summary>
        private static readonly object initLock = new object();
        /// <summary>
        /// Null until the first Open. After that it is the shared root used by both the blob files
        /// and EnvironmentFolder.
        /// </summary>
        private static string folder;

        static CoreEnvironment()
        {
            // A static constructor runs before Open's body, so the variable is set before Open
            // reaches any client code.
            Environment.SetEnvironmentVariable("BRIVEREN_SERVER", "http://127.0.0.1:" + ServerHttpPort);
        }

        public static void Open()
        {
            lock (initLock)
            {
                if (folder == null)
                {
                    folder = Path.Combine(Path.GetTempPath(), "briveren-core-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(folder);
                    SimpleDependencyResolver.Register<IBlobStorage>(() => new FolderBlobStorage());
                    SimpleDependencyResolver.Register<IDeviceInformation>(() => new FolderDevice());
                    SimpleDependencyResolver.Register<ILocationWatcher>(() => new NoLocationWatcher());
                    new AppEnvironmentService().InitAppEnvironment();
                }
                // Sits outside the null check, so it runs on every call with a fresh Guid and the
                // installation id from the first environment setup.
                BriverenRepositoryService.Init(Guid.NewGuid(), AppEnvironmentService.Instance.InstallationId);
            }
        }

        private class FolderBlobStorage : IBlobStorage
        {
            /// <summary>
            /// Each blob is a flat file named partitionKey_blobName, so partition "a" with blob "b"
            /// becomes file "a_b".
            /// </summary>
            private static string PathOf(string partitionKey, string blobName) { return Path.Combine(folder, partitionKey + "_" + blobName); }
            /// <summary>
            /// Reading a missing blob throws FileNotFoundException.
            /// </summary>
            public byte[] GetBlobData(string partitionKey, string blobName) { return File.ReadAllBytes(PathOf(partitionKey, blobName)); }
            public void PutBlobData(string partitionKey, string blobName, byte[] data) { File.WriteAllBytes(PathOf(partitionKey, blobName), data); }
            /// <summary>
            /// File.Delete does not throw for a missing file.
            /// </summary>
            public void DeleteBlobIfExist(string partitionKey, string blobName) { File.Delete(PathOf(partitionKey, blobName)); }
            public bool Exists(string partitionKey, string blobName) { return File.Exists(PathOf(partitionKey, blobName)); }
        }

        private class FolderDevice : IDeviceInformation
        {
            public bool IsOnPower { get { return true; } }
            public bool IsOnWifi { get { return true; } }
            public bool IsNetworkAvailable { get { return true; } }
            public byte GSMStrength { get { return 0; } }
            public byte BatteryLevel { get { return 100; } }
            public string EnvironmentFolder { get { return folder; } }
        }

        private class NoLocationWatcher : ILocationWatcher
        {
            public Position LastKnownPosition { get { return null; } }
            public void Start() { }
            public void Stop() { }
            /// <summary>
            /// Completes at once with null, ignoring the token and the timeout.
            /// </summary>
            public Task<Position> GetPosition(CancellationTokenSource cancellationTokenSource, int timeOut = 0) { return Task.FromResult<Position>(null); }
        }
    }
}
