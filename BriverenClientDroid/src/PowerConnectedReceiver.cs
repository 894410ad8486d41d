/*
 * Reacts to the charger being connected by starting MovementDetectionService. It does so only when
 * a session exists, the default preferences hold a positive account id, and that account's
 * preference file has charger auto-start enabled. OnReceive filters the broadcast, and
 * HandlePowerConnected holds the checks, so it can also be called directly.
 */
namespace Briveren.Client.Droid
{
    using Android.App;
    using Android.Content;
    using Android.Preferences;

    using Briveren.Client.Droid.Services;
    using Briveren.Client.Services.Core;

    /// <summary>
    /// See http://developer.android.com/reference/android/content/Intent.html#ACTION_POWER_CONNECTED
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { Intent.ActionPowerConnected }, Categories = new[] { Intent.CategoryDefault })]
    public class PowerConnectedReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent == null || intent.Action != Intent.ActionPowerConnected)
            {
                return;
            }

            HandlePowerConnected(context);
        }

        // Returns without action when CurrentSession is null, before any preference is read.
        public void HandlePowerConnected(Context context)
        {
            if (AppEnvironmentService.Instance.CurrentSession == null)
            {
                return;
            }

            using (var prefs = PreferenceManager.GetDefaultSharedPreferences(context))
            {
                // -1 is the missing-value default, so an absent account id stops here.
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
                        // Only MovementDetectionService is started, and no command extra is
                        // attached.
                        var startIntent = new Intent(context, typeof(MovementDetectionService));                        
                        context.StartService(startIntent);
                    }
                }
            }
        }
    }
}
