/*
 * Reacts to the charger being unplugged. MovementDetectionService is always stopped first; then,
 * if a session exists and the signed-in account has charger auto-start on, tracking is stopped
 * through PrinerenServiceProxy with the ChargerDisconnected reason. HandlePowerDisconnected is
 * public, so the same steps can run without a broadcast.
 */
namespace Briveren.Client.Droid
{
    using Android.App;
    using Android.Content;
    using Android.Preferences;

    using Briveren.Client.Droid.Services;
    using Briveren.Client.Services.Core;
    using Briveren.Data.General;

    /// <summary>
    /// See http://developer.android.com/reference/android/content/Intent.html#ACTION_POWER_DISCONNECTED
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { Intent.ActionPowerDisconnected }, Categories = new[] { Intent.CategoryDefault })]
    public class PowerDisconnectedReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent == null || intent.Action != Intent.ActionPowerDisconnected)
            {
                return;
            }

            HandlePowerDisconnected(context);
        }

        public void HandlePowerDisconnected(Context context)
        {
            // The stop comes before the session check, so movement detection ends even when nobody
            // is signed in.
            var stopIntent = new Intent(context, typeof(MovementDetectionService));
            context.StopService(stopIntent);

            if (AppEnvironmentService.Instance.CurrentSession == null)
            {
                return;
            }

            using (var prefs = PreferenceManager.GetDefaultSharedPreferences(context))
            {
                var accountId = prefs.GetInt(DroidConstants.AccoundIdPreferencesKey, -1);

                if (accountId <= 0)
                {
                    return;
                }

                using (var accountPrefs = context.GetSharedPreferences(accountId.ToString(), FileCreationMode.Private))
                {
                    var isChargerAutoStartEnabled = accountPrefs.GetBoolean(DroidConstants.IsChargerAutoStartEnabledPreferencesKey, false);
                    if (isChargerAutoStartEnabled)
                    {
                        // Stops with reason ChargerDisconnected and an empty info string.
                        PrinerenServiceProxy.Stop(StartStopReason.ChargerDisconnected, string.Empty);
                    }
                }
            }
        }
    }
}
