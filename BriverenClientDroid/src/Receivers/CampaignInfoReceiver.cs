/*
 * Handles the Play Store install-referrer broadcast. A non-blank referrer extra is saved in the
 * default shared preferences under the key CampaignInfo. The intent is then passed to the Google
 * Analytics campaign receiver in every case, so blank referrers still reach analytics.
 */
using Android.Content;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Database.Sqlite;
using Briveren.Client.Droid.Services;
using Android.Preferences;
using Xamarin.GoogleAnalyticsV2.Tracking;

namespace Briveren.Client.Droid.Receivers
{
    [BroadcastReceiver(Exported = true, Enabled = true)]
    [IntentFilter(new[] { "com.android.vending.INSTALL_REFERRER" })]
    public class CampaignInfoReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            string referrerProps = intent.GetStringExtra("referrer");
            if (!string.IsNullOrWhiteSpace(referrerProps))
            {
                using (var prefs = PreferenceManager.GetDefaultSharedPreferences(context))
                {
                    var editor = prefs.Edit();
                    editor.PutString("CampaignInfo", referrerProps);
                    // Commit writes synchronously, so the value is stored before OnReceive
                    // returns.
                    editor.Commit();
                }
            }
            // just calling the Google-Ga-receiver to pass it the incent.
            (new CampaignTrackingReceiver()).OnReceive(context, intent);
        }
     }
}
