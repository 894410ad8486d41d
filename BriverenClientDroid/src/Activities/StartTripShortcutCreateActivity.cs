/*
 * Answers the launcher's CREATE_SHORTCUT request by returning, as its activity result, an intent
 * that describes a named, iconed shortcut to StartTripShortcutActivity. It finishes immediately on
 * every path.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Briveren.Client.Droid.Services;

namespace Briveren.Client.Droid.Activities
{
    [Activity(Label="@string/Shortcuts_StartTripShortcut",
        Icon="@drawable/ic_start_shortcut")]
    [IntentFilter(new [] {"android.intent.action.CREATE_SHORTCUT"}, Categories=new [] {"android.intent.category.DEFAULT"})]
    public class StartTripShortcutCreateActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            if (!IsAuthorized)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.ShortcutsMustBeLoggedIn), ToastLength.Long).Show();
                // No result is set, so the caller receives the default canceled result and no
                // shortcut is created.
                Finish();
                return;
            }

            // The shortcut opens its target in a new task, and ClearTop removes activities above
            // an existing instance.
            var shortcutIntent = new Intent(this, typeof(StartTripShortcutActivity));
            shortcutIntent.AddFlags(ActivityFlags.NewTask);
            shortcutIntent.AddFlags(ActivityFlags.ClearTop);

            var iconResource = Intent.ShortcutIconResource.FromContext(this, Resource.Drawable.ic_main);

            // The result intent carries the target intent, label and icon under the shortcut
            // extras that the launcher reads.
            var intent = new Intent();
            intent.PutExtra(Intent.ExtraShortcutIntent, shortcutIntent);
            intent.PutExtra(Intent.ExtraShortcutName, Resources.GetString(Resource.String.Shortcuts_StartTrip));
            intent.PutExtra(Intent.ExtraShortcutIconResource, iconResource);

            // Set result so a shortcut is created
            SetResult(Result.Ok, intent);

            Finish();
        }

        protected override void OnStart()
        {
            base.OnStart();

            AnalyticsService.SendView(this, "StartTripShortcutCreate");
        }

        #region Helpers members

        protected PrinerenApplication App
        {
            get
            {
                return (PrinerenApplication)ApplicationContext;
            }
        }

        protected bool IsAuthorized
        {
            get
            {
                // Signed in means the application's environment service holds a current session.
                if (App.AppEnvironmentService.CurrentSession == null)
                {
                    return false;
                }

                return true;
            }
        }

        #endregion
    }
}
