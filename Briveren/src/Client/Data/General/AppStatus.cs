/*
 * Holds the client's stored state: installation id, the current session, settings, per-key
 * database ids, last sync times, trip parameters and a stopped flag. AppStatus is a DataContract,
 * so only its DataMember properties are serialized, while Session carries no such attributes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Briveren.Client.Data.Settings;

namespace Briveren.Client.Data.General
{
    [DataContract]
    public class AppStatus
    {
        [DataMember]
        public long InstallationId { get; set; }

        [DataMember]
        public Session Session { get; set; }

        [DataMember]
        public AppSettings Settings { get; set; }

        /// <summary>
        /// The three dictionaries are keyed by int and stay null until a caller assigns them,
        /// because nothing here creates them.
        /// </summary>
        [DataMember]
        public Dictionary<int, Guid> UserDbs { get; set; }

        [DataMember]
        public Dictionary<int, DateTime> LastSyncOnUtc { get; set; }

        [DataMember]
        public Dictionary<int, TripParameters> CurrentTripParameters { get; set; }

        [DataMember]
        public bool Stopped { get; set; }
    }

    /// <summary>
    /// Session definition
    /// </summary>
    public class Session
    {
        public string Email { get; set; }
        public int AccounClientId { get; set; }
        public long SessionToken { get; set; }
        public byte[] Key { get; set; }
        public string CompanyName { get; set; }
        public Guid AccountId { get; set; }
    }
}
