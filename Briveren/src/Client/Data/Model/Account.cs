using System;
using SQLite;
using Briveren.Data.General;

namespace Briveren.Client.Data.Model
{
    /// <summary>
    /// An account of the company, as synchronised from the server (the Account table).
    /// </summary>
    public class Account
    {
        /// <summary>
        /// The account's id on this client (the session's AccounClientId).
        /// </summary>
        [PrimaryKey]
        public int AccountClientId { get; set; }

        public Guid AccountId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public byte AccountTypeId { get; set; }

        [Ignore]
        public AccountType AccountType { get { return (AccountType)AccountTypeId; } set { AccountTypeId = (byte)value; } }

        public int AccountsSyncVersion { get; set; }

        public bool IsDeleted { get; set; }
    }
}
