/*
 * Launcher activity that, on each resume, checks for GPS hardware and whether "gps" appears in the
 * allowed location providers setting. If GPS exists but is off and no prompt has been shown yet,
 * it shows a dialog; otherwise it opens DashboardActivity and finishes. The dialog's retry button
 * opens system location settings, and coming back resumes this activity; with the flag already
 * set, it goes on to the dashboard even if GPS is still off. Cancel opens the dashboard at once.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Briveren.Client.Droid.Services;
using Briveren.Client.Localization;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using Briveren.Data.General;

namespace Briveren.Client.Droid.Activities
{
    [Activity(MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.Orientation, Theme = "@style/Theme.Splash", NoHistory = false)]
    public class SplashActivity : Activity
    {
        /// <summary>
        /// Dialog id passed to ShowDialog and matched in OnCreateDialog.
        /// </summary>
        const int GpsDialog = 1;

        /// <summary>
        /// Re-read on every resume, so a change made in settings is picked up.
        /// </summary>
        private bool isGpsEnabled;
        /// <summary>
        /// Held only in this instance and not saved to the bundle, so a recreated activity asks
        /// again.
        /// </summary>
        private bool wasAskedForGpsSettings;


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }

        protected override void OnStart()
        {
            base.OnStart();

            ExceptionReporter.CheckForUnsentException();
        }

        protected override void OnResume()
        {
            base.OnResume();
            bool hasGps = this.PackageManager.HasSystemFeature(PackageManager.FeatureLocationGps);
            // The setting is a comma-separated provider list such as "network,gps". A null value
            // makes the ?. expression null, which is not true, so GPS counts as off.
            this.isGpsEnabled = Android.Provider.Settings.Secure.GetString(ContentResolver, Android.Provider.Settings.Secure.LocationProvidersAllowed)?.Contains("gps") == true;
            // Devices without GPS hardware and the SyvenexTachographDriver store build skip the
            // prompt. The flag limits the prompt to once per instance, so the next resume goes on
            // even if GPS is still off.
            if (hasGps && !isGpsEnabled && !wasAskedForGpsSettings && BuildInfo.Store != Store.SyvenexTachographDriver)
            {
                // A managed dialog is built once per id by OnCreateDialog and reused on later
                // ShowDialog calls.
                ShowDialog(GpsDialog);
                wasAskedForGpsSettings = true;
            }
            else
            {
                StartActivity(typeof(DashboardActivity));
                // Finish removes the splash from the back stack, so Back from the dashboard does
                // not return here.
                Finish();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override Dialog OnCreateDialog(int id)
        {
            if (id == GpsDialog)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                return builder.SetTitle(GetString(Resource.String.errorTitle))
                    .SetMessage(GetString(Resource.String.gpsRequired))
                    .SetCancelable(false)
                    .SetPositiveButton(GetString(Resource.String.retry), (o, args) => {
                        Intent gpsOptionsIntent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                        // NoHistory keeps the settings screen off the stack, so leaving it returns
                        // to this activity's OnResume.
                        gpsOptionsIntent.SetFlags(ActivityFlags.NoHistory);
                        StartActivity(gpsOptionsIntent);
                    })
                    .SetNegativeButton(GetString(Resource.String.cancel), (o, args) => {
                        StartActivity(typeof(DashboardActivity));
                        Finish();
                    })
                    .Create();
            }

            // Any other id yields no dialog.
            return null;
        }
    }
}
