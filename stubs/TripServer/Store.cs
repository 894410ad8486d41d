// The stand-in (replacement) of the trip service back end: what it keeps in its data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Briveren.BriverenServer.Messages;
using Briveren.CloudPlatform;
using Briveren.Data.General;

namespace TripServer
{
    /// <summary>
    /// The account that signs in, as the seed names it.
    /// </summary>
    public class AccountRecord
    {
        public int ClientId { get; set; }
        public Guid AccountId { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public AccountType AccountType { get; set; }
        public string Language { get; set; }
        public MeasurementUnitsEnum Measurement { get; set; }
        public FuelingUnit FuelingUnit { get; set; }
        public int SyncVersion { get; set; }
    }

    /// <summary>
    /// The company and its currency settings; <see cref="SettingsChangedOnSutc"/> is the stamp
    /// both sides compare (sync parameter 1008).
    /// </summary>
    public class CompanyRecord
    {
        public string Name { get; set; }
        public string CurrencySymbol { get; set; }
        public CurrencyFormat CurrencyFormat { get; set; }
        public DecimalNumberFormat MoneyNumberFormat { get; set; }
        public int SettingsChangedOnSutc { get; set; }
    }

    public class BillingRecord
    {
        public BillingStatus Status { get; set; }
        public int TrialEndsOnSutc { get; set; }
        public SubscriptionPlan Plan { get; set; }
    }

    /// <summary>
    /// A vehicle (asset); the odometer is in meters.
    /// </summary>
    public class VehicleRecord
    {
        public int AssetId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public byte AssetTypeId { get; set; }
        public long Odometer { get; set; }
        public int OdometerUpdatedOnSutc { get; set; }
        public int SyncVersion { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class AttributeValueRecord
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class AttributeRecord
    {
        public int AttributeId { get; set; }
        public string Name { get; set; }
        public AttributeType Type { get; set; }
        public int SyncVersion { get; set; }
        public bool IsDeleted { get; set; }
        public List<AttributeValueRecord> Values { get; set; } = new List<AttributeValueRecord>();
    }

    /// <summary>
    /// A place; X and Y are degrees * 100000 (longitude, latitude), as the client keeps them.
    /// </summary>
    public class PlaceRecord
    {
        public int PlaceId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int RadiusInMeters { get; set; }
        public int SyncVersion { get; set; }
        public bool IsDeleted { get; set; }
    }

    /// <summary>
    /// What the server last received from one installation: the tracking position (sync
    /// parameters 1004-1006) and the highest trip-book change version (1007).
    /// </summary>
    public class InstallationRecord
    {
        public int LastTrackId { get; set; }
        public bool LastTrackClosed { get; set; }
        public int LastPointRecordedOnSutc { get; set; }
        public int LastChangeVersion { get; set; }
    }

    /// <summary>
    /// A track point; points without a fix keep <see cref="HasPosition"/> false.
    /// </summary>
    public class PointRecord
    {
        public bool HasPosition { get; set; }
        public MessageRequestResponseTrackingStatusSyncWithPosition Point { get; set; }
    }

    /// <summary>
    /// A track, kept as the trip-book answer that describes it, with its points.
    /// </summary>
    public class TrackRecord
    {
        public MessageRequestResponseTrackSync Track { get; set; }
        public List<PointRecord> Points { get; set; } = new List<PointRecord>();
    }

    public class SessionRecord
    {
        public long Token { get; set; }
        public string Key { get; set; }
        public int AccountClientId { get; set; }
        public long InstallationId { get; set; }
        public PlatformInfo Platform { get; set; }
        public int IssuedOnSutc { get; set; }

        [JsonIgnore]
        public byte[] KeyBytes { get { return Convert.FromBase64String(Key); } }
    }

    public class PurchaseRecord
    {
        public int ReceivedOnSutc { get; set; }
        public Dictionary<string, string> Fields { get; set; }
    }

    /// <summary>
    /// Everything the server keeps: the seed's master data (read from the seed file into an empty
    /// data folder), the sessions it issued and what the clients sent. Saved as JSON; every member
    /// is read and changed under <see cref="Lock"/>.
    /// </summary>
    public class StoreState
    {
        public AccountRecord Account { get; set; }
        public CompanyRecord Company { get; set; }
        /// <summary>
        /// The account's billing: each start is unpaid, with no trial and no plan; neither the seed
        /// nor the data folder sets it, only a test's own call (<see cref="Server.SetBilling"/>).
        /// </summary>
        [JsonIgnore]
        public BillingRecord Billing { get; set; } = new BillingRecord { Status = BillingStatus.Unpaid, Plan = SubscriptionPlan.None };
        public List<VehicleRecord> Vehicles { get; set; } = new List<VehicleRecord>();
        public List<AttributeRecord> Attributes { get; set; } = new List<AttributeRecord>();
        public List<PlaceRecord> Places { get; set; } = new List<PlaceRecord>();

        public Dictionary<long, SessionRecord> Sessions { get; set; } = new Dictionary<long, SessionRecord>();
        public Dictionary<long, InstallationRecord> Installations { get; set; } = new Dictionary<long, InstallationRecord>();
        public List<MessageRequestResponseTrackGroupInfoSync> Groups { get; set; } = new List<MessageRequestResponseTrackGroupInfoSync>();
        public List<TrackRecord> Tracks { get; set; } = new List<TrackRecord>();
        public List<MessageRequestResponseExpenseSync> Expenses { get; set; } = new List<MessageRequestResponseExpenseSync>();
        public List<MessageClientOdometerSynchronisation> Calibrations { get; set; } = new List<MessageClientOdometerSynchronisation>();
        public List<PurchaseRecord> Purchases { get; set; } = new List<PurchaseRecord>();

        /// <summary>
        /// The trip-book version: raised by every stored change, sent as ValidToVersion (never 0,
        /// which the client reads as "never received").
        /// </summary>
        public int TripBookVersion { get; set; } = 1;

        public long LastServerTrackId { get; set; }

        [JsonIgnore]
        public readonly object Lock = new object();

        public int PlacesVersion { get { return Places.Select(p => p.SyncVersion).DefaultIfEmpty(0).Max(); } }

        public int AttributesVersion { get { return Attributes.Select(a => a.SyncVersion).DefaultIfEmpty(0).Max(); } }

        public int AssetsVersion { get { return Vehicles.Select(v => v.SyncVersion).DefaultIfEmpty(0).Max(); } }

        public bool IsPremium
        {
            get
            {
                return Billing.Status == BillingStatus.TrialPeriod || Billing.Status == BillingStatus.Paid || Billing.Status == BillingStatus.TrialPeriodButPaid;
            }
        }

        public InstallationRecord Installation(long installationId)
        {
            InstallationRecord record;
            if (!Installations.TryGetValue(installationId, out record))
            {
                record = new InstallationRecord();
                Installations[installationId] = record;
            }
            return record;
        }

        public MessageRequestResponseTrackGroupInfoSync Group(Guid trackGroupId)
        {
            return Groups.FirstOrDefault(g => g.TrackGroupId == trackGroupId);
        }

        public TrackRecord TrackOf(long installationId, int clientTrackId)
        {
            return Tracks.FirstOrDefault(t => t.Track.InstallationId == installationId && t.Track.ClientTrackId == clientTrackId);
        }

        public MessageRequestResponseExpenseSync Expense(Guid expenseId)
        {
            return Expenses.FirstOrDefault(e => e.ExpenseId == expenseId);
        }

        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            IgnoreReadOnlyProperties = true,
            WriteIndented = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>
        /// Reads the data folder's state, or the seed when the folder holds none yet.
        /// </summary>
        public static StoreState Load(string dataFolder, string seedFile)
        {
            string path = Path.Combine(dataFolder, "store.json");
            return Read(File.Exists(path) ? path : seedFile);
        }

        /// <summary>
        /// Reads a state (or seed) file.
        /// </summary>
        public static StoreState Read(string file)
        {
            return JsonSerializer.Deserialize<StoreState>(File.ReadAllText(file), Json);
        }

        /// <summary>
        /// Writes the state to the data folder (a new file moved over the old one).
        /// </summary>
        public void Save(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            string path = Path.Combine(dataFolder, "store.json");
            File.WriteAllText(path + ".new", JsonSerializer.Serialize(this, Json));
            File.Move(path + ".new", path, true);
        }
    }
}
