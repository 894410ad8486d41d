/*
 * Runs when the home-screen start-trip shortcut is tapped and starts a fresh trip without showing
 * a screen of its own. Without a session it shows a toast, moves the task back and closes.
 * Otherwise a thread-pool work item waits out any pending start or stop and stops any trip being
 * tracked. It then starts a new trip and opens the dashboard with a navigateTo extra, which the
 * dashboard's OnNewIntent turns into the trip-in-progress screen.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using Briveren.Client.Droid.Services;
using Briveren.Client.Services.Core;
using Briveren.Data.General;

namespace Briveren.Client.Droid.Activities
{
    [Activity(Label="@string/Shortcuts_StartTrip", Exported = true, ExcludeFromRecents = true, NoHistory = true)]
    public class StartTripShortcutActivity : Activity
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

            // The waits below block, so they run off the UI thread.
            ThreadPool.QueueUserWorkItem(state =>
            {
            WaitForStartStopCompletition();

            // Any status other than Stopped counts as an active trip, which is stopped and awaited
            // before the new start.
            if (AppEnvironmentService.Instance.AppTrackingAndCommunicationStatus == AppTrackingAndCommunicationStatus.Stopped)
            {
                RunOnUiThread(() => Toast.MakeText(this, Resources.GetString(Resource.String.NavigatingToTrip), ToastLength.Short).Show());
            }
            else
            {
                RunOnUiThread(() => Toast.MakeText(this, Resources.GetString(Resource.String.AlreadyTracking), ToastLength.Long).Show());
                PrinerenServiceProxy.Stop(StartStopReason.UserNavigatingToNewTrip);
                WaitForStartStopCompletition();
            }

            PrinerenServiceProxy.Start(StartStopReason.UserNavigatingToNewTrip);
            WaitForStartStopCompletition();

            var activity = new Intent(this, typeof(DashboardActivity));
            // SetFlags replaces existing flags and AddFlags adds to them, so the intent ends up
            // with both ClearTop and NewTask.
            activity.SetFlags(ActivityFlags.ClearTop);
            activity.AddFlags(ActivityFlags.NewTask);

            // This literal key matches DashboardActivity.NavigateToExtraString.
            activity.PutExtra("navigateTo", (int)NavigateFromMainTo.TripInProgress);
            this.StartActivity(activity);

            RunOnUiThread(() => Finish());
            });
        }
        
        /// <summary>
        /// Blocks the calling thread until AppEnvironmentService leaves
        /// WaitingForStartStopToComplete; for any other status it returns at once.
        /// </summary>
        private static void WaitForStartStopCompletition()
        {
            if (AppEnvironmentService.Instance.AppTrackingAndCommunicationStatus == AppTrackingAndCommunicationStatus.WaitingForStartStopToComplete)
            {
                using (var waitHandle = new AutoResetEvent(false))
                {
                    AppEnvironmentService.OnStartStopCompletedHandler onCompleted = (stopped) =>
                        {
                            waitHandle.Set();
                        };
                    // The handler is attached before the status is checked again, so a completion
                    // between the two checks is either seen by that check or signals the event,
                    // and is not missed.
                    AppEnvironmentService.Instance.OnStartStopCompleted += onCompleted;

                    // Wait only if appEnvironmentService is still waiting. There might have been a change since the if statement.
                    if (AppEnvironmentService.Instance.AppTrackingAndCommunicationStatus == AppTrackingAndCommunicationStatus.WaitingForStartStopToComplete)
                    {
                        waitHandle.WaitOne();
                    }

                    // Detached before the AutoResetEvent is disposed, so a later completion does
                    // not signal a disposed handle.
                    AppEnvironmentService.Instance.OnStartStopCompleted -= onCompleted;
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            AnalyticsService.SendView(this, "StartTripShortcut");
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
