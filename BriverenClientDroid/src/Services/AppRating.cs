/*
 * Decides whether to ask the user to rate the app and, if it does, shows a dialog with three
 * buttons whose answers are kept in the "AppRating" shared preferences. ShowAutomatedRateDialog
 * stores a first eligible time on its first call. Unless told to skip the checks, it then returns
 * early on an opt-out flag, an unsupported store, an inactive billing status, a tracking status of
 * None, a time not yet reached, or too few recorded trips. The buttons opt out, push the time
 * back, or call RateApp and opt out. RateApp opens the product page in the build's store.
 */
using System;
using System.Linq;


using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Widget;

using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data.General;

namespace Briveren.Client.Droid.Services
{
    public class AppRating
    {
        const string PackageName = "com.galrirex";
        const string LaunchTimeName = "LaunchTime";
        const string DontShowAgainName = "DontShowAgain";
        const string AppRatingPreferences = "AppRating";

        /// <summary>
        /// Times here are in the same units as Briveren.Cyradex.Time.Now, counted in seconds by
        /// secondsInOneDay: the 5 required days are 432000 and the 2-day postponement is 172800.
        /// </summary>
        static readonly int requiredDaysOfUsing = 5;
        static readonly int postponeDays = 2;
        static readonly int requiredTripCount = 10;
        static readonly int secondsInOneDay = 86400; // 24*60*60

        /// <summary>
        /// With applyStandardConditions false every check is skipped and the dialog always shows,
        /// although a first launch time is still stored.
        /// </summary>
        public static void ShowAutomatedRateDialog(Context context, bool applyStandardConditions = true)
        {
            using (var prefs = context.GetSharedPreferences(AppRatingPreferences, FileCreationMode.Private))
            {
                var editor = prefs.Edit();
                long launchTime = prefs.GetLong(LaunchTimeName, 0);
                // 0 is the GetLong default, so it means no time was ever stored; the first call
                // sets the earliest prompt time 5 days ahead instead of prompting now.
                if (launchTime == 0)
                {
                    launchTime = Briveren.Cyradex.Time.Now + requiredDaysOfUsing * secondsInOneDay;
                    editor.PutLong(LaunchTimeName, launchTime);
                    editor.Commit();
                }

                if (applyStandardConditions)
                {
                    if (prefs.GetBoolean(DontShowAgainName, false))
                    {
                        return;
                    }

                    // RateApp can open only Google Play or Samsung Apps, so builds for other
                    // stores never get the automatic prompt.
                    if (BuildInfo.Store != Store.GooglePlay && BuildInfo.Store != Store.SamsungApps)
                    {
                        return;
                    }

                    if (
                    BriverenRepositoryService.CurrentBillingStatus != BillingStatus.Active &&
                    BriverenRepositoryService.CurrentBillingStatus != BillingStatus.ActiveTrial
                    )
                    {
                        return;
                    }
                    if (PrinerenApplication.Current.AppEnvironmentService.AppTrackingAndCommunicationStatus == AppTrackingAndCommunicationStatus.None)
                    {
                        return;
                    }

                    if (Briveren.Cyradex.Time.Now < launchTime)
                    {
                        return;
                    }

                    // The prompt needs at least requiredTripCount track groups: with 9 returned it
                    // stops here, with 10 it goes on.
                    var tracks = BriverenRepositoryService.GetTrackGroups(Briveren.Cyradex.Time.Now, requiredTripCount, false);
                    if (tracks.Count() < requiredTripCount)
                    {
                        return;
                    }
                }

                // Declared before the builder so the button lambdas capture the variable; Create
                // assigns it before Show, so it is set whenever a button runs.
                AlertDialog dialog = null;
                var builder = new AlertDialog.Builder(context);
                builder.SetNegativeButton(Application.Context.GetString(Resource.String.ui_apprating_autoprompt_negativebutton), (s, e) =>
                {
                    editor.PutBoolean(DontShowAgainName, true);
                    editor.Commit();
                    dialog.Dismiss();
                });

                builder.SetNeutralButton(Application.Context.GetString(Resource.String.ui_apprating_autoprompt_neutralbutton), (s, e) =>
                {
                    // "Later" sets the stored time to 2 days from now.
                    launchTime = Briveren.Cyradex.Time.Now + postponeDays * secondsInOneDay;
                    // Overwrites the stored launch time, so the check against Now holds the prompt
                    // back again until the new time has passed.
                    editor.PutLong(LaunchTimeName, launchTime);
                    editor.Commit();
                    dialog.Dismiss();
                });

                builder.SetPositiveButton(Application.Context.GetString(Resource.String.ui_apprating_autoprompt_positivebutton), (s, e) =>
                {
                    // Rating also sets the opt-out flag, so a user who was sent to the store is
                    // not asked again.
                    RateApp(context);
                    editor.PutBoolean(DontShowAgainName, true);
                    editor.Commit();
                    dialog.Dismiss();
                });

                dialog = builder.Create();
                dialog.SetTitle(Application.Context.GetString(Resource.String.ui_apprating_autoprompt_title));
                dialog.SetMessage(Application.Context.GetString(Resource.String.ui_apprating_autoprompt_message));
                dialog.Show();
            }
        }


        /// <summary>
        /// Opens the store's product page for PackageName through a scheme URI; builds for any
        /// other store only get a thank-you toast.
        /// </summary>
        public static void RateApp(Context context)
        {
            try
            {
                if (BuildInfo.Store == Store.GooglePlay)
                {
                    context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + PackageName)));
                }
                else if (BuildInfo.Store == Store.SamsungApps)
                {
                    context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("samsungapps://ProductDetail/" + PackageName)));
                }
                else
                {
                    Toast.MakeText(context, Application.Context.GetString(Resource.String.ui_apprating_autoprompt_thankyou), ToastLength.Long).Show();
                }
            }
            catch
            {
                // Any exception from starting the store activity, for example when no app handles
                // the URI, ends in an error toast instead of a crash.
                Toast.MakeText(context, Application.Context.GetString(Resource.String.ui_apprating_autoprompt_error), ToastLength.Long).Show();
            }
        }
    }
}
