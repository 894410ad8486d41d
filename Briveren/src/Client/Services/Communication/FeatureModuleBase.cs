/*
 * Base class for feature modules that a communication layer drives through virtual hooks for
 * received, confirmed and sent messages, disconnects, session changes, authorization and sync
 * parameters. The defaults do nothing or return true, so a subclass overrides only the hooks it
 * needs. Modules report back by raising three events through protected helpers: a new message, a
 * request to remove queued messages by ushort id, and completion of a sync check.
 */
namespace Briveren.Client.Services.Communication
{
    #region using statements

    using Briveren.Client.Data.General;
    using Briveren.ServerBase.Main;
    using Briveren.ServerBase.Messages;
    using Briveren.Cyradex;

    using System.Collections.Generic;

    #endregion

    public abstract class FeatureModuleBase
    {
        protected FeatureModuleBase(Session session, ISyncParametersProvider syncParametersProvider)
        {
            this.Session = session;
            this.SyncParametersProvider = syncParametersProvider;
        }

        public event OnNewMessage_Delegate OnNewMessage;

        public delegate void OnNewMessage_Delegate(MessageBase message);

        public event OnRemoveFromQueueRequest_Delegate OnRemoveFromQueueRequest;

        public event OnSyncCheckCompletedHandler OnSyncCheckCompleted;

        public delegate void OnRemoveFromQueueRequest_Delegate(IEnumerable<ushort> messagesToRemove);

        public delegate void OnSyncCheckCompletedHandler();

        protected Session Session { get; set; }

        protected ISyncParametersProvider SyncParametersProvider { get; set; }

        public virtual bool HandleMessagesReceived(MessageBase[] messages)
        {
            return true;
        }

        public virtual void HandleMessagesConfirmed(MessageBase[] messages, SyncParameters syncParams)
        {
        }

        public virtual void HandleMessagesSent(MessageBase[] messages)
        {
        }

        public virtual void HandleClientDisconnected()
        {
        }

        public virtual void HandleSessionChanged()
        {
        }

        public virtual void OnAuthorized()
        {
        }

        public virtual void UpdateMySyncParameters(SyncParameters syncParams)
        {
        }

        public virtual bool IsInSyncWithServer()
        {
            // By default a module reports itself as in sync, so one without sync state never holds
            // sync back.
            return true;
        }

        internal void SetSession(Session session)
        {
            // The new session is stored before HandleSessionChanged runs, so overrides already see
            // it through Session.
            this.Session = session;

            this.HandleSessionChanged();
        }

        public virtual void PeerSessionParametersReceived()
        {
        }

        protected void PushMessage(MessageBase message)
        {
            // Copying the handler to a local keeps the null check and the call on the same
            // delegate, even if a subscriber detaches in between.
            var onNewMessage = this.OnNewMessage;

            if (onNewMessage != null)
            {
                // The message is stamped only when a subscriber exists; with none, it is dropped
                // without being stamped.
                message.Time = Time.Now;
                onNewMessage(message);
            }
        }

        protected void RemoveFromQueue(IEnumerable<ushort> messagesToRemove)
        {
            var onRemoveFromQueueRequest = this.OnRemoveFromQueueRequest;

            if (onRemoveFromQueueRequest != null)
            {
                // Without subscribers, the removal request is silently ignored.
                onRemoveFromQueueRequest(messagesToRemove);
            }
        }

        protected void SyncCheckCompleted()
        {
            var onSyncCheckCompleted = this.OnSyncCheckCompleted;

            if (onSyncCheckCompleted != null)
            {
                onSyncCheckCompleted();
            }
        }
    }
}
