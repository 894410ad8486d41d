/*
 * Turns asset synchronisation messages from the server into updates on BriverenRepositoryService,
 * and sends the user's manual odometer calibrations back to the server. The constructor subscribes
 * to the repository's static calibration event. A new calibration while connected, or a successful
 * authorization, makes the module push one message for each calibration that GetManualCalibrations
 * returns and record each one as sent. When the server confirms one of those messages, its asset,
 * value and time go back to the repository. UpdateMySyncParameters writes the repository's current
 * asset sync version into the shared sync parameters.
 */
using Briveren.ServerBase.Messages;
using Briveren.Client.Data.General;
using Briveren.BriverenServer.Messages;
using Briveren.ServerBase.Main;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.Services;
using Briveren.Client.Data.Serializers;

namespace Briveren.Client.Services.Communication.Modules
{
	/// <summary>
	/// This should contain things that are NOT passed with tracks ( dropped messages, etc.. )
	/// </summary>
	public class AssetsModule : FeatureModuleBase
	{
		public AssetsModule(Session session, ISyncParametersProvider syncParametersProvider) : base(session, syncParametersProvider)
		{
			// Hooks the static repository event, so every calibration made in the app reaches this
			// module; the handler itself decides whether to send.
			BriverenRepositoryService.OnManualOdometerCalibration += new BriverenRepositoryService.OnManualOdometerCalibrationHandler(OnManualOdometerCalibration);
		}

		private bool IsConnected
		{
			get
			{
				// The provider passed to the constructor must be a MessagingLayer; with any other
				// type the as-cast yields null and this read throws.
				return (SyncParametersProvider as MessagingLayer).IsConnected;
			}
		}
	
		public override bool HandleMessagesReceived(MessageBase[] messages)
		{
			foreach (var message in messages)
			{
				// Message types not listed are skipped. Each listed case casts to its concrete
				// class, so SerializedType must match the runtime type of the message.
				switch((MessageType) message.SerializedType)
				{		
					case MessageType.AssetComplexSynchronisation:
						ProcessMessageAssetComplexSynchronisation((MessageAssetComplexSynchronisation) message);
						break;
					case MessageType.AssetOdometerSynchronisation:
						ProcessMessageAssetOdometerSynchronisation((MessageAssetOdometerSynchronisation)message);
						break;
					case MessageType.AssetMetadataSynchronisation:
						ProcessMessageAssetMetadataSynchronisation((MessageAssetMetadataSynchronisation)message);
						break;
					case MessageType.AssetSynchronisationDone:
						ProcessMessageAssetSynchronisationDone((MessageAssetSynchronisationDone)message);
						break;
				}
			}
			// Returns true even when no message matched a case.
			return true;
		}

		public override void OnAuthorized()
		{
			// Authorization is the second trigger for sending calibrations, which covers any made
			// while offline.
			CheckForUnsentManualOdometerCalibrations();
		}

		public override void HandleMessagesConfirmed(MessageBase[] messages, SyncParameters syncParams)
		{
			foreach (var message in messages)
			{
				// Only client odometer messages are acted on; other confirmed messages are
				// ignored.
				if (message is MessageClientOdometerSynchronisation)
				{
					var mcos = message as MessageClientOdometerSynchronisation;
					BriverenRepositoryService.ManualOdometerCalibrationConfirmedFromServer(mcos.AssetId, mcos.OdometerValue, mcos.SyncTime);
				}
			}
		}

		// this gets called when the user makes a manual odometer calibration
		private void OnManualOdometerCalibration(int assetId, long odometerValue)
		{
			// While offline nothing is sent; OnAuthorized sends them after the next authorization.
			if (IsConnected)
			{
				CheckForUnsentManualOdometerCalibrations();
			}
		}

		// this method gets called if we connect, or if we make a manual calibration ( if connected )
		private void CheckForUnsentManualOdometerCalibrations()
		{
			// Each calibration gives two records with the same asset, odometer and time: the
			// pushed message and a sent-to-server entry. SyncTime is the calibration time, not the
			// time of sending.
			foreach (var calibration in BriverenRepositoryService.GetManualCalibrations())
			{
				// push message
				PushMessage(new MessageClientOdometerSynchronisation 
				{
					AssetId = calibration.AssetId,
					OdometerValue = calibration.Odometer,
					SyncTime = calibration.CalibratedOnSutc
				});

				BriverenRepositoryService.InsertOdometerSynchronisationSentToServer(
					new OdometerSynchronisationSentToServer
				{
					AssetId = calibration.AssetId,
					Odometer = calibration.Odometer,
					SyncOnSutc = calibration.CalibratedOnSutc,			
				});
			}
		}

		

		private void ProcessMessageAssetMetadataSynchronisation(MessageAssetMetadataSynchronisation m)
		{
			BriverenRepositoryService.UpdateAssetMetadata(m.AssetId, m.AssetSyncVersion, m.AssetTypeId, m.Name, m.Description, m.IsDeleted);
		}

		private void ProcessMessageAssetSynchronisationDone(MessageAssetSynchronisationDone m)
		{
		}

		private void ProcessMessageAssetOdometerSynchronisation(MessageAssetOdometerSynchronisation m)
		{
			BriverenRepositoryService.OdometerUpdateFromServer(m.AssetId, m.AssetSyncVersion, m.Odometer);
		}

		private void ProcessMessageAssetComplexSynchronisation(MessageAssetComplexSynchronisation m)
		{
			BriverenRepositoryService.ComplexAssetUpdateFromServer(m.AssetId, m.AssetSyncVersion, m.AssetTypeId, m.Name, m.Description, m.IsDeleted, m.Odometer);
		}

		public override void UpdateMySyncParameters(SyncParameters syncParams)
		{												  
			// Stores the asset sync version under the AssetsVersion identifier, replacing any
			// earlier value for that key.
			syncParams.Update((int)Briveren.Data.Sync.SyncParametersIdentifiers.AssetsVersion, BriverenRepositoryService.GetAssetSyncVersion());
		}		
	}
}
