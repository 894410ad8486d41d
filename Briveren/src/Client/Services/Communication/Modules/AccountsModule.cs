/*
 * Applies account records pushed by the server to the local repository and reports the local
 * account sync version. HandleMessagesReceived routes each incoming message by its serialized
 * type. Each account synchronisation message is upserted on its own, keyed by the client-side
 * account id. The completion message does nothing. UpdateMySyncParameters writes the stored
 * account sync version into the shared sync parameters under the Accounts key.
 */
using System;
using Briveren.BriverenServer.Messages;
using Briveren.Client.Data.General;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.Db;
using Briveren.Client.Services.Logging;
using Briveren.Client.Services.Services;
using Briveren.ServerBase.Main;

namespace Briveren.Client.Services.Communication.Modules
{    
    public class AccountsModule : FeatureModuleBase
    {

        public AccountsModule(Session session, ISyncParametersProvider syncParametersProvider)
            : base(session, syncParametersProvider)
        {

        }

        /// <summary>
        /// Messages of any other type are skipped without logging, and the method returns true
        /// whatever the batch holds, including an empty one.
        /// </summary>
        public override Boolean HandleMessagesReceived(Briveren.ServerBase.Messages.MessageBase[] messages)
        {
            foreach (var message in messages)
            {
                switch ((MessageType)message.SerializedType)
                {
                    case MessageType.AccountSynchronisation:
                        ProcessMessageAccountSynchronisation((MessageAccountSynchronisation)message);
                        break;
                    case MessageType.AccountsSynchronisationDone:
                        ProcessMessageAccountSynchronisationDone((MessageAccountsSynchronisationDone)message);
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// No work is needed at the end of an account batch, because each account was saved when
        /// its own message arrived.
        /// </summary>
        private void ProcessMessageAccountSynchronisationDone(MessageAccountsSynchronisationDone m)
        {
        }

        /// <summary>
        /// Upserts by AccountClientId, not AccountId. An existing row keeps both ids, and only its
        /// names, type, sync version and deleted flag are overwritten, so a deleted account is
        /// stored with IsDeleted set rather than removed.
        /// </summary>
        private void ProcessMessageAccountSynchronisation(MessageAccountSynchronisation m)
        {
            var account = BriverenRepositoryService.GetAccount(m.AccountClientId);
            if (account == null)
            {
                account = new Data.Model.Account
                {
                    AccountClientId = m.AccountClientId,
                    AccountId = m.AccountId,
                    AccountType = m.AccountType,
                    FirstName = m.FirstName,
                    LastName = m.LastName,
                    AccountsSyncVersion = m.AccountsSyncVersion,
                    IsDeleted = m.IsDeleted,                    
                };
                BriverenRepositoryService.InsertAccount(account);
            }
            else
            {
                account.FirstName = m.FirstName;
                account.LastName = m.LastName;
                account.AccountType = m.AccountType;
                account.AccountsSyncVersion = m.AccountsSyncVersion;
                account.IsDeleted = m.IsDeleted;
                BriverenRepositoryService.UpdateAccount(account);
            }
        }

        public override void UpdateMySyncParameters(Briveren.ServerBase.Main.SyncParameters syncParams)
        {
            // The version is read through BriverenAppRepository and stored under the integer value
            // of the Accounts sync type.
            syncParams.Update((int)BriverenRepositoryService.SyncVersionType.Accounts, BriverenAppRepository.GetAccountSyncVersion());
        }
    }
}
