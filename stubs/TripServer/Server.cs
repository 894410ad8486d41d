// The stand-in (replacement) of the trip service back end: the server object that listens on loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Briveren.CloudPlatform;
using Briveren.Cyradex;
using Briveren.Data.General;

namespace TripServer
{
    /// <summary>
    /// Where the server keeps its data, its ports and its seed.
    /// </summary>
    public class ServerOptions
    {
        /// <summary>
        /// Where the server keeps its state (store.json); made when missing.
        /// </summary>
        public string DataFolder { get; set; } = "trip-server-data";

        public int HttpPort { get; set; } = 5080;

        /// <summary>
        /// The sync socket's ports, the ones the client rotates through (Constants.ServerPort1-3).
        /// The first must open; the others are opened when the system allows.
        /// </summary>
        public int[] SocketPorts { get; set; } = { 4444, 587, 993 };

        /// <summary>
        /// The seed read into an empty data folder; by default seed.json beside the server's
        /// assembly.
        /// </summary>
        public string SeedFile { get; set; } = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "seed.json");

        /// <summary>
        /// Where the server reports what it does; null keeps it quiet.
        /// </summary>
        public Action<string> Log { get; set; }
    }

    /// <summary>
    /// What a sign-in hands to the app: the values of the login.success redirect.
    /// </summary>
    public class SignInResult
    {
        public long SessionToken { get; set; }
        public byte[] Key { get; set; }
        public int ClientId { get; set; }
        public string Email { get; set; }
        public string CompanyName { get; set; }
        public Guid AccountId { get; set; }
    }

    /// <summary>
    /// The trip service on 127.0.0.1: the sync socket on <see cref="ServerOptions.SocketPorts"/> and
    /// the web pages (sign-in, seamless login, Ensure* calls, purchases, tour, reverse geocoding)
    /// on <see cref="ServerOptions.HttpPort"/>. State lives in the data folder, so a restart or a
    /// second client of the same account sees what was stored.
    /// </summary>
    public sealed class Server : IDisposable
    {
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly List<SyncConnection> connections = new List<SyncConnection>();
        private HttpFrontend http;

        public Server(ServerOptions options)
        {
            Options = options;
        }

        public ServerOptions Options { get; private set; }

        /// <summary>
        /// The stored state; read and change it only under its Lock.
        /// </summary>
        public StoreState State { get; private set; }

        /// <summary>
        /// The socket ports that are open.
        /// </summary>
        public IList<int> OpenSocketPorts { get; private set; } = new List<int>();

        public string HttpAddress { get { return "http://127.0.0.1:" + Options.HttpPort; } }

        public void Start()
        {
            Directory.CreateDirectory(Options.DataFolder);
            State = StoreState.Load(Options.DataFolder, Options.SeedFile);
            Save();

            foreach (int port in Options.SocketPorts)
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    listener.Start();
                }
                catch (SocketException e)
                {
                    if (port == Options.SocketPorts[0])
                    {
                        throw;
                    }
                    Log("sync port " + port + " not opened: " + e.Message);
                    continue;
                }
                listeners.Add(listener);
                OpenSocketPorts.Add(port);
                Task.Run(() => Accept(listener));
            }

            http = new HttpFrontend(this);
            http.Start();
            Log("TripServer: sync socket on 127.0.0.1:" + string.Join(",", OpenSocketPorts) + ", web on " + HttpAddress + ", data in " + Path.GetFullPath(Options.DataFolder));
        }

        public void Stop()
        {
            if (http != null)
            {
                http.Stop();
                http = null;
            }
            foreach (TcpListener listener in listeners)
            {
                listener.Stop();
            }
            listeners.Clear();
            lock (connections)
            {
                foreach (SyncConnection connection in connections)
                {
                    connection.Close();
                }
                connections.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Signs in the seed account, as the web sign-in does: a fresh session token and key,
        /// kept in the data folder.
        /// </summary>
        public SignInResult SignIn(long installationId = 0, PlatformInfo platform = PlatformInfo.Android)
        {
            var key = new byte[16];
            var tokenBytes = new byte[8];
            RandomNumberGenerator.Fill(key);
            lock (State.Lock)
            {
                long token;
                do
                {
                    RandomNumberGenerator.Fill(tokenBytes);
                    token = BitConverter.ToInt64(tokenBytes, 0) & long.MaxValue;
                }
                while (token == 0 || State.Sessions.ContainsKey(token));

                State.Sessions[token] = new SessionRecord { Token = token, Key = Convert.ToBase64String(key), AccountClientId = State.Account.ClientId, InstallationId = installationId, Platform = platform, IssuedOnSutc = Time.Now };
                Save();
                Log("sign-in: session " + token + " for " + State.Account.Email);
                return new SignInResult { SessionToken = token, Key = key, ClientId = State.Account.ClientId, Email = State.Account.Email, CompanyName = State.Company.Name, AccountId = State.Account.AccountId };
            }
        }

        /// <summary>
        /// Sets the account's billing (sync parameters 2000-2002), which clients receive with the
        /// next generic response. The server starts unpaid, with no trial and no plan.
        /// </summary>
        public void SetBilling(BillingStatus status, SubscriptionPlan plan = SubscriptionPlan.None, int trialEndsOnSutc = 0)
        {
            lock (State.Lock)
            {
                State.Billing = new BillingRecord { Status = status, Plan = plan, TrialEndsOnSutc = trialEndsOnSutc };
                Save();
            }
        }

        /// <summary>
        /// Premium (paid, pro plan) or back to free; sharing answers with a token only when premium.
        /// </summary>
        public void SetPremium(bool premium)
        {
            if (premium)
            {
                SetBilling(BillingStatus.Paid, SubscriptionPlan.ProRegular);
            }
            else
            {
                SetBilling(BillingStatus.Unpaid);
            }
        }

        internal void Save()
        {
            lock (State.Lock)
            {
                State.Save(Options.DataFolder);
            }
        }

        internal void Log(string text)
        {
            Action<string> log = Options.Log;
            if (log != null)
            {
                log(text);
            }
        }

        /// <summary>
        /// Sends changed master data to every connected client but <paramref name="except"/>.
        /// </summary>
        internal void PushMasterDataToOthers(SyncConnection except)
        {
            List<SyncConnection> others;
            lock (connections)
            {
                others = connections.Where(c => c != except).ToList();
            }
            foreach (SyncConnection connection in others)
            {
                try
                {
                    connection.PushMasterData();
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                }
            }
        }

        private async Task Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                var connection = new SyncConnection(this, client);
                lock (connections)
                {
                    connections.Add(connection);
                }
                _ = Task.Run(() =>
                {
                    connection.Run();
                    lock (connections)
                    {
                        connections.Remove(connection);
                    }
                });
            }
        }
    }
}
