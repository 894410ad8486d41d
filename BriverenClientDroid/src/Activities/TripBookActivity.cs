/*
 * Hosts the trip book screen: it builds the action bar menu, reacts to trip taps and sync events,
 * and exports the trip book as a CSV file to share. Handlers live on static events, so they are
 * attached in OnResume and removed in OnPause. A static HookedInstance, guarded by a lock, keeps
 * the previous subscriber's handlers off before this instance adds its own. A tapped trip opens
 * the in-progress screen when it is the one being recorded, and its detail screen otherwise. The
 * export runs as a background task whose two continuations either report the failure or open a
 * share chooser for the written file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briveren.Client.Droid.Fragments;
using Briveren.Client.Droid.Services;
using Briveren.Client.Droid.UserControls;
using Briveren.Client.Services.Communication;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Client.Data.General;
using Briveren.Data.General;
using File = System.IO.File;
using Path = System.IO.Path;
using Stream = System.IO.Stream;
using Android.Text;
using System.Diagnostics;
using Android.Widget;

namespace Briveren.Client.Droid.Activities
{
    /// <summary>
    /// SingleTop reuses the instance already at the top of the stack instead of creating another
    /// when this activity is started again.
    /// </summary>
    [Activity(LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class TripBookActivity : AuthorizedActivityBase
    {
        public TripBookActivity ()
		{
		}	

        /// <summary>
        /// Shared by all instances so that hooking and unhooking from different instances cannot
        /// interleave.
        /// </summary>
        private static Object eventHookLock = new Object();
        /// <summary>
        /// The instance whose handlers were last attached; unhooking does not clear it, so it can
        /// still point at a paused instance.
        /// </summary>
        internal static TripBookActivity HookedInstance { get; set; }

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            activityLabel = GetString(Resource.String.App_Name_Plain);

            base.OnCreate(bundle);
            if (!IsAuthorized) return;

            // Window features must be requested before SetContentView.
            RequestWindowFeature(WindowFeatures.ActionBar | WindowFeatures.IndeterminateProgress);
            
            SetContentView(Resource.Layout.TripBook);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!IsAuthorized) return;

            AnalyticsService.SendView(this, "TripBook");
            ExceptionReporter.CheckForUnsentException();
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!IsAuthorized) return;
            // Hooking on resume and unhooking on pause keeps the handlers active only while this
            // screen is in the foreground.
            HookEvents();
        }
        
        protected override void OnPause()
        {
            UnhookEvents();
            base.OnPause();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            using (var menuInflater = new MenuInflater(this)) 
            {
                menuInflater.Inflate (Resource.Menu.TripBookMenu, menu);
                menu.FindItem(Resource.Id.menu_trip_add).SetIcon(ClientUtil.GetIconFromFont("+", FontType.Title, 33, 7));
            }
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId) 
            {
            case Resource.Id.menu_trip_add: 
			{								
				this.StartActivity(typeof(AddManualTripActivity));
				return true;
			}
                case Resource.Id.menu_trip_book_export: 
                {                                   
					ExportCsv();
                    return true;
                }
                case Resource.Id.menu_sync:
                    {
                        App.AppEnvironmentService.DoManualSync();
                        Toast.MakeText(this, GetString(Resource.String.TripBookSyncCommDone), ToastLength.Short).Show();
                        return true;
                    }
            case Resource.Id.menu_settings: 
			{								
				base.StartActivity(typeof(SettingsActivity));
				return true;
			}
            }

            return base.OnOptionsItemSelected(item);
        }

        #region Event hooks

        public void HookEvents()
        {
            // avoid multiple event triggers (on device orientation mostly)
            lock (eventHookLock)
            {
                // If another instance, such as the one replaced after a rotation, is still
                // subscribed, its handlers are removed first. When HookedInstance is this
                // instance, it unhooks itself and rehooks, so its handlers are never attached
                // twice. Calling UnhookEvents inside the lock works because C# locks are
                // re-entrant on the same thread.
                if (HookedInstance != null)
                {
                    HookedInstance.UnhookEvents();
                    HookedInstance = null;
                }
                HookedInstance = this;
                
                TripBookFragment.OnTrackGroupTap += TripBookFragment_OnTrackGroupTap;
                CommunicationManager.InSyncWithServer += CommunicationManager_InSyncWithServer;
            }
        }

        public void UnhookEvents ()
        {
            lock (eventHookLock)
            {
                // Removing a handler that is not attached does nothing, so repeated unhooks are
                // harmless.
                TripBookFragment.OnTrackGroupTap -= TripBookFragment_OnTrackGroupTap;
                CommunicationManager.InSyncWithServer -= CommunicationManager_InSyncWithServer;
            }
        }

        private void CommunicationManager_InSyncWithServer(bool userTriggered, DateTime time)
        {
            // Free version sync message
            if (userTriggered && BriverenRepositoryService.CurrentBillingStatus == BillingStatus.Free)
            {
                // Toasts are posted to the UI thread because the sync event is not guaranteed to
                // arrive there.
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, GetString(Resource.String.inapp_sync_up_premium_feature), ToastLength.Long).Show();
                });
            }
        }

        private void TripBookFragment_OnTrackGroupTap(Guid trackGroupId)
        {
            // if current recording one send to Trip in progress
            if (App.AppEnvironmentService.Tracker.CurrentTrackGroup != null &&
                App.AppEnvironmentService.Tracker.CurrentTrackGroup.TrackGroupId == trackGroupId &&
                App.AppEnvironmentService.AppTrackingAndCommunicationStatus == AppTrackingAndCommunicationStatus.Recording)
            {
                base.StartActivity(typeof(TripInProgressActivity));
            }
            else
            {
                var intent = new Intent(this, typeof(TripDetailActivity));
                // The id travels as the Guid's 16 bytes, the same encoding MapActivity reads back
                // with GetByteArrayExtra.
                intent.PutExtra("TrackGroupId", trackGroupId.ToByteArray());
                StartActivity(intent);
            }
        }
        
        #endregion Event hooks
         
        #region Export
        
        private void ExportCsv()
        {            
            // Read on the calling thread before the task starts, then captured by the lambda.
            var units = AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.MeasurementUnit;

            // Created cold with new Task, so both continuations are attached before Start and
            // neither can miss completion.
            var export = new Task<string>(() =>
            {
                if (Android.OS.Environment.ExternalStorageState != Android.OS.Environment.MediaMounted)
                {
                    // Throwing NotSupportedException marks this specific failure, so the fault
                    // continuation can show the no-SD-card message.
                    throw new NotSupportedException (this.GetString(Resource.String.SDCard_NotAvailable));
                }
                
                var folder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Prineren");
                if (Directory.Exists(folder) == false)
                {
                    Directory.CreateDirectory(folder);
                }
                // FileMode.Create below overwrites the same file on every export.
                var fullFilePath = Path.Combine(folder, "tripbook.csv");

                using (var fos = new FileInfo(fullFilePath).Open(FileMode.Create, FileAccess.Write))
                {
                    // Create CSV file
                    BriverenRepositoryService.ExportTripBookToCsv(fos, units);
                    fos.Close();
                }
                
                return fullFilePath;
            });

            export.ContinueWith(t => 
            {                    
                // Task faults arrive wrapped in an AggregateException, so the original exception
                // is read from InnerException.
                if (t.Exception.InnerException as NotSupportedException != null) 
                {
	                RunOnUiThread(() =>
	                {
	                    Toast.MakeText(this, GetString(Resource.String.TripBookReportNoSD), ToastLength.Short).Show();     
	                });
                }
                else
                {
	                RunOnUiThread(() =>
	                {
	                    Toast.MakeText(this, GetString(Resource.String.TripBookReportFailed), ToastLength.Short).Show(); 
	                });
                }
                
            }, TaskContinuationOptions.OnlyOnFaulted);	

            // NotOnFaulted means this runs after a successful export, and t.Result holds the full
            // file path returned above.
            export.ContinueWith(t => 
            {	
                var emailIntent = new Intent(Android.Content.Intent.ActionSend);
                emailIntent.SetType("text/csv");
                var csvfile = Android.Net.Uri.Parse (String.Format("file://{0}", t.Result));
                emailIntent.PutExtra(Intent.ExtraStream, csvfile);
                StartActivity(Intent.CreateChooser(emailIntent, GetString(Resource.String.TripBookReportChooseEmail)));

                // Toasts must be shown from the UI thread, so this part is posted back to it.
                RunOnUiThread(() =>
                {
					Toast.MakeText(this, string.Format(GetString(Resource.String.VehicleReportSuccess), t.Result), ToastLength.Short).Show();	                    
                });

            }, TaskContinuationOptions.NotOnFaulted);
            
            export.Start();
        }
        
        #endregion Export
    }
}
