/*
 * Answers the launcher's CREATE_SHORTCUT request with an activity result describing a shortcut to
 * WebAppShortcutActivity, named from the web-app string and using its own icon. Without a session
 * it shows a message and finishes without a result, so the launcher creates no shortcut.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Briveren.Client.Droid.Services;

namespace Briveren.Client.Droid.Activities
{
    [Activity(Label = "@string/Shortcuts_WebAppShortcut",
        Icon = "@drawable/ic_web_shortcut")]
    [IntentFilter(new[] { "android.intent.action.CREATE_SHORTCUT" },
        Categories = new[] { "android.intent.category.DEFAULT" }) ]
    public class WebAppShortcutCreateActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            if (!IsAuthorized)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.ShortcutsMustBeLoggedIn), ToastLength.Long).Show();
                Finish();
                return;
            }

            // The shortcut targets the web-app shortcut activity, which does all its work in
            // OnCreate and then closes.
            var shortcutIntent = new Intent(this, typeof(WebAppShortcutActivity));
            shortcutIntent.SetFlags(ActivityFlags.NewTask);
            shortcutIntent.SetFlags(ActivityFlags.ClearTop);

            var iconResource = Intent.ShortcutIconResource.FromContext(this, Resource.Drawable.main_view_pic);

            // The result intent carries the target intent, label and icon under the shortcut
            // extras that the launcher reads.
            var intent = new Intent();
            intent.PutExtra(Intent.ExtraShortcutIntent, shortcutIntent);
            intent.PutExtra(Intent.ExtraShortcutName, Resources.GetString(Resource.String.Shortcuts_WebApp));
            intent.PutExtra(Intent.ExtraShortcutIconResource, iconResource);

            // Set result so a shortcut is created
            SetResult(Result.Ok, intent);

            Finish();
        }

        protected override void OnStart()
        {
            base.OnStart();

            AnalyticsService.SendView(this, "WebAppShortcutCreate");
        }

        #region Helpers members

        protected PrinerenApplication App
        {
            get
            {
                return (PrinerenApplication)ApplicationContext;
            }
        }

        // Signed in means a current session exists in the application's environment service.
        protected bool IsAuthorized
        {
            get
            {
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
