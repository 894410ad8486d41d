/*
 * Runs when the web-app shortcut is tapped. With a session it opens the web app's home page
 * through SeamlessLogin; otherwise it shows a sign-in message. Either way it moves the task to the
 * back and finishes, so no screen of its own appears.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Briveren.Client.Droid.Services;
using Briveren.Data.General;

namespace Briveren.Client.Droid.Activities
{
    [Activity(Label = "@string/Shortcuts_WebApp", Exported = true, ExcludeFromRecents = true, NoHistory = true)]
    public class WebAppShortcutActivity : Activity
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            if (!IsAuthorized)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.ShortcutMustBeLoggedIn), ToastLength.Long).Show();
                MoveTaskToBack(true);
                Finish();
                return;
            }

            SeamlessLogin.NavigateToWebPage(SeamlessNavigationOptions.Home);
            MoveTaskToBack(true);
            Finish();
            return;
        }

        protected override void OnStart()
        {
            base.OnStart();

            AnalyticsService.SendView(this, "WebAppShortcut");
        }

        #region Helpers members

        protected PrinerenApplication App
        {
            get
            {
                return (PrinerenApplication)ApplicationContext;
            }
        }

        /// <summary>
        /// A current session in the application's environment service is all that counts as signed
        /// in.
        /// </summary>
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
