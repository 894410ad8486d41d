/*
 * Keeps company currency settings in step with the server. Incoming update messages replace the
 * local currency settings, and the module reports the local change time as its sync version. When
 * the server's version of these settings is older than the local change time, it pushes the local
 * settings to the server.
 */
using Briveren.Client.Data.General;
using Briveren.ServerBase.Messages;
using Briveren.ServerBase.Main;
using Briveren.BriverenServer.Messages;
using Briveren.Client.Data.Settings;
using Briveren.Client.Services.Db;
using Briveren.Client.Services.Core;
using Briveren.Data.Sync;
namespace Briveren.Client.Services.Communication.Modules
{
    class SettingsModule : FeatureModuleBase
    {
        public SettingsModule(Session session, ISyncParametersProvider syncParametersProvider)
            : base(session, syncParametersProvider)
        {

        }

        /// <summary>
        /// Handles only CompanySettingsUpdated and ignores other types. It returns true every time,
        /// so it never marks a received container as failed.
        /// </summary>
        public override bool HandleMessagesReceived(MessageBase[] messages)
        {
            foreach (var message in messages)
            {
                MessageType type = (MessageType)message.SerializedType;

                switch (type)
                {
                    case MessageType.CompanySettingsUpdated:
                        this.ProcessMessageCompanySettingsUpdated((MessageCompanySettingsUpdated)message);
                        break;
                }
            }
            return true;
        }
        private void ProcessMessageCompanySettingsUpdated(MessageCompanySettingsUpdated m)
        {
            // Only the currency part is filled in; the other company settings keep their defaults.
            CompanySettings c = new CompanySettings();
            CurrencySettings curency = new CurrencySettings();

            curency.CurrencyFormat = (Briveren.Data.General.CurrencyFormat)m.CurrencyFormatId;
            curency.CurrencySettingsChangedOnSutc = m.CurrencySettingsChangedOnSutc;
            curency.CurrencySymbol = m.CurrencySymbol;
            curency.MoneyNumberFormat = (Briveren.Data.General.DecimalNumberFormat)m.MoneyNumberFormatId;

            c.CurrencySettings = curency;

            AppEnvironmentService.Instance.UpdateCompanySettingsFromServer(c);

        }
        /// <summary>
        /// Runs whenever server sync parameters are set. For example, a local value of 1700 against
        /// 1500 from the server pushes an update, while equal values do nothing. An unknown key
        /// reads as 0, so any positive local value is pushed.
        /// </summary>
        public override void PeerSessionParametersReceived()
        {
            int serverCompSettingsSync = this.SyncParametersProvider.GetSyncVersion((int)SyncParametersIdentifiers.CompanySettingsChanged);

            // get company settings
            AppSettings set = AppEnvironmentService.Instance.GetAppSettings();

            // check sync
            if (set.CompanySettings.CurrencySettings.CurrencySettingsChangedOnSutc > serverCompSettingsSync)
            {

                this.PushMessage(new MessageCompanySettingsUpdated
                {
                    CurrencySettingsChangedOnSutc = set.CompanySettings.CurrencySettings.CurrencySettingsChangedOnSutc,
                    CurrencyFormatId = (byte)set.CompanySettings.CurrencySettings.CurrencyFormat,
                    MoneyNumberFormatId = (byte)set.CompanySettings.CurrencySettings.MoneyNumberFormat,
                    CurrencySymbol = set.CompanySettings.CurrencySettings.CurrencySymbol
                });
            }
        }

        public override void UpdateMySyncParameters(SyncParameters syncParams)
        {
            AppSettings set = AppEnvironmentService.Instance.GetAppSettings();
            // The local change time serves as this module's version number.
            syncParams.Update((int)SyncParametersIdentifiers.CompanySettingsChanged, set.CompanySettings.CurrencySettings.CurrencySettingsChangedOnSutc);
        }


    }
}
