/*
 * Static helpers that turn app actions into start-service intents for PrinerenService. Each intent
 * carries the integer command extra that OnStartCommand switches on, plus that command's data
 * extras. StartService creates the service if it is not running or delivers the intent to the
 * running instance, so every call ends in OnStartCommand. Start defaults its reason to
 * InAppButton.
 */
using Android.App;
using Android.Content;
using Briveren.Data.General;
using System;

namespace Briveren.Client.Droid
{
    /// <summary>
    /// Static VEZMA service proxy.
    /// </summary>
    public static class PrinerenServiceProxy
    {
        /// <summary>
        /// On sign-on.
        /// </summary>
        public static void HandleSignedOn(long sessionToken, string email, int accountClientId, string companyName, byte[] encryptionKey, Guid accountId)
        {
            Intent intent = new Intent(Application.Context, typeof(PrinerenService));
            // Command numbers must match the switch in PrinerenService.OnStartCommand; 5 is sign-on.
            intent.PutExtra(DroidConstants.TrackerCommandExtraName, 5);
            // Each extra's type must match the getter in OnStartCommand: a long for the token, an
            // int for the client id and a byte array for the key.
            intent.PutExtra("sessionToken", sessionToken);
            intent.PutExtra("email", email);
            intent.PutExtra("accountClientId", accountClientId);
            intent.PutExtra("companyName", companyName);
            intent.PutExtra("encryptionKey", encryptionKey);
            // The Guid is sent as its 16-byte array, and the service rebuilds it with new
            // Guid(byte[]).
            intent.PutExtra("accountId", accountId.ToByteArray());
            Application.Context.StartService(intent);
        }

        /// <summary>
        /// On sign-out.
        /// </summary>
        public static void HandleSignedOut()
        {
            Intent intent = new Intent(Application.Context, typeof(PrinerenService));
            // Command 6 has no extras; the service signs out and then clears or rewrites the
            // stored account id.
            intent.PutExtra(DroidConstants.TrackerCommandExtraName, 6);
            Application.Context.StartService(intent);
        }

        /// <summary>
        /// Manual sync command.
        /// </summary>
        public static void DoManualSync()
        {
            Intent intent = new Intent(Application.Context, typeof(PrinerenService));
            // Command 4; the service forwards it to AppEnvironmentService.DoManualSync.
            intent.PutExtra(DroidConstants.TrackerCommandExtraName, 4);
            Application.Context.StartService(intent);
        }

        /// <summary>
        /// On application start or resume.
        /// </summary>
        public static void OnApplicationStart()
        {
            Intent intent = new Intent(Application.Context, typeof(PrinerenService));
            // Command 1; the service only refreshes its foreground state and wake lock.
            intent.PutExtra(DroidConstants.TrackerCommandExtraName, 1);
            Application.Context.StartService(intent);
        }

        /// <summary>
        /// Start tracking command.
        /// </summary>
        public static void Start(StartStopReason startReason = StartStopReason.InAppButton, string startReasonInfo = null)
        {
            Intent intent = new Intent(Application.Context, typeof(PrinerenService));
            intent.PutExtra(DroidConstants.TrackerCommandExtraName, 2);
            // Sent as an int because the service reads it with GetIntExtra and casts it back.
            intent.PutExtra("StartStopReason", (int)startReason);
            intent.PutExtra("StartStopReasonInfo", startReasonInfo);
            Application.Context.StartService(intent);
        }

        /// <summary>
        /// Stop tracking command.
        /// </summary>
        public static void Stop(StartStopReason stopReason, string stopReasonInfo = null)
        {
            Intent intent = new Intent(Application.Context, typeof(PrinerenService));
            // Command 3; for Bluetooth or ground-transportation reasons the service stops only a
            // trip that was started for the same reason.
            intent.PutExtra(DroidConstants.TrackerCommandExtraName, 3);
            intent.PutExtra("StartStopReason", (int)stopReason);
            intent.PutExtra("StartStopReasonInfo", stopReasonInfo);
            Application.Context.StartService(intent);
        }
    }
}
