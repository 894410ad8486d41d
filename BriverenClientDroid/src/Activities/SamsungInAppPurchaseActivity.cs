/*
 * Offers the monthly and yearly in-app purchase items and shows the purchase layout only when a
 * sync reports an account that may buy. A progress dialog shown at creation is dismissed when
 * SamsungIapHelper reports progress finished or delivers an item; if that report comes while the
 * activity is paused, dismissal waits for OnResume through hideProgressOnShow. Sync results from
 * CommunicationManager decide whether the purchase layout or a message is shown, and a connection
 * failure latches syncFailed. After a purchase, justPaid is set and a new manual sync is started.
 * Handlers on the static events are attached in OnCreate and detached in OnDestroy.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Briveren.Client.Droid.Fragments;
using Briveren.Client.Droid.InAppPurchase.Samsung;
using Briveren.Client.Droid.Services;
using Briveren.Client.Droid.UserControls;
using Briveren.Client.Services.Communication;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using System.Linq;
using Environment = Android.OS.Environment;
using File = System.IO.File;
using Path = System.IO.Path;
using Stream = System.IO.Stream;
using Briveren.Data.General;

namespace Briveren.Client.Droid.Activities
{
    [Activity(Label="Plans")]			
	public class SamsungInAppPurchaseActivity : Activity
	{
        /// <summary>
        /// Set by either connection-failure handler and never cleared, so one failure makes this
        /// instance ignore every later sync and failure event.
        /// </summary>
        private bool syncFailed;
        /// <summary>
        /// True between OnResume and OnPause, so a progress-finished event that arrives while
        /// paused is deferred instead of dismissing the dialog.
        /// </summary>
        private bool isVisible = false;
        private bool hideProgressOnShow = false;
        /// <summary>
        /// Set after a purchase so the next successful sync shows the just-paid text instead of the
        /// admin-only text.
        /// </summary>
        private bool justPaid = false;

        private PlansFragment plansFragment;
	    private GenericPurchaseControl genericPurchaseControl;

	    private TextView loadingText;
        private LinearLayout inAppLayout;
        private LinearLayout loadingLayout;

        private LinearLayout inAppItemMonthLayout;
        private TextView iapTitleMonth;
        private Button buyMonthButton;
        private TextView iapDescriptionMonth;

        private LinearLayout inAppItemYearLayout;
        private TextView iapTitleYear;
        private Button buyYearButton;
        private TextView iapDescriptionYear;		

	    private ProgressDialog progressDialog;

        private SamsungIapMode samsungIapMode;

		protected override void OnCreate (Bundle bundle)
		{
            base.OnCreate(bundle);

            progressDialog = new ProgressDialog(this)
            {
                Indeterminate = true
            };

            progressDialog.SetTitle(GetString(Resource.String.Update_Changelog_Loading));
            progressDialog.SetMessage(GetString(Resource.String.PleaseWait));
            progressDialog.SetCancelable(false);
            progressDialog.Show();

			SetContentView (Resource.Layout.SamsungInAppPurchase);

		    plansFragment = (PlansFragment)FragmentManager.FindFragmentById(Resource.Id.plansFragment);
		    genericPurchaseControl = FindViewById<GenericPurchaseControl>(Resource.Id.genericPurchaseControl);

		    inAppLayout = FindViewById<LinearLayout>(Resource.Id.inAppLayout);
		    loadingLayout = FindViewById<LinearLayout>(Resource.Id.loadingLayout);
		    loadingText = FindViewById<TextView>(Resource.Id.loadingText);

		    inAppItemMonthLayout = FindViewById<LinearLayout>(Resource.Id.inAppItemMonthLayout);
		    iapTitleMonth = FindViewById<TextView>(Resource.Id.iapTitleMonth);
		    buyMonthButton = FindViewById<Button>(Resource.Id.buyMonthButton);
		    iapDescriptionMonth = FindViewById<TextView>(Resource.Id.iapDescriptionMonth);

		    inAppItemYearLayout = FindViewById<LinearLayout>(Resource.Id.inAppItemYearLayout);
		    iapTitleYear = FindViewById<TextView>(Resource.Id.iapTitleYear);
		    buyYearButton = FindViewById<Button>(Resource.Id.buyYearButton);
		    iapDescriptionYear = FindViewById<TextView>(Resource.Id.iapDescriptionYear);			
			
			// Each item stays hidden until SamsungIapHelper delivers its details in
			// SamsungIapHelper_OnItemReceived.
			inAppItemMonthLayout.Visibility = Android.Views.ViewStates.Gone;
			inAppItemYearLayout.Visibility = Android.Views.ViewStates.Gone;

			// Handlers are attached before SamsungIapHelper.Init and the manual sync are started,
			// so they are in place before either begins reporting.
			HookEvents ();

		    SamsungIapHelper.Init(this, samsungIapMode);

		    AppEnvironmentService.Instance.DoManualSync();
		}

        protected override void OnResume()
        {
            base.OnResume();

            plansFragment.RefreshPlanInfo();
            // IsCurrentUserAdmin returns a nullable bool, and comparing with true treats null as
            // not an admin; for example, a Free account whose admin state is unknown keeps the
            // generic control hidden.
            if ((BriverenRepositoryService.CurrentBillingStatus == BillingStatus.Free ||
                 BriverenRepositoryService.CurrentBillingStatus == BillingStatus.PaidByTrophy) &&
                BriverenRepositoryService.IsCurrentUserAdmin() == true)
            {
                genericPurchaseControl.Visibility = ViewStates.Visible;
            }
            else
            {
                genericPurchaseControl.Visibility = ViewStates.Gone;
            }

            isVisible = true;
            // Completes a dismissal that SamsungIapHelper_OnProgressFinished deferred while the
            // activity was not visible.
            if (hideProgressOnShow)
            {
                progressDialog.Dismiss();
                hideProgressOnShow = false;
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            isVisible = false;
        }

		protected override void OnDestroy ()
		{
			// The helper and CommunicationManager events are static, so without unhooking they
			// would keep calling into this destroyed activity and keep it referenced.
			UnhookEvents ();
			base.OnDestroy ();
		}

		private void HookEvents ()
		{
			SamsungIapHelper.OnItemReceived += SamsungIapHelper_OnItemReceived;
			SamsungIapHelper.OnProgressStarted += SamsungIapHelper_OnProgressStarted;
			SamsungIapHelper.OnProgressFinished += SamsungIapHelper_OnProgressFinished;
			SamsungIapHelper.OnItemPurchased += SamsungIapHelper_OnItemPurchased;
            SamsungIapHelper.OnInAppPurchaseMessage += SamsungIapHelper_OnInAppPurchaseMessage;
			
			buyMonthButton.Click += buyMonthButton_Click;
			buyYearButton.Click += buyYearButton_Click;
			
			CommunicationManager.InSyncWithServer += HandleInSyncWithServer;
			CommunicationManager.OnConnectionPrematureDisconnected += HandleOnConnectionPrematureDisconnected;
			CommunicationManager.OnConnectionRefused += HandleOnConnectionRefused;
		}

        void SamsungIapHelper_OnInAppPurchaseMessage(string message)
        {
            Toast.MakeText(this, message, ToastLength.Long).Show();
        }

		private void UnhookEvents ()
		{
			SamsungIapHelper.OnItemReceived -= SamsungIapHelper_OnItemReceived;
			SamsungIapHelper.OnProgressStarted -= SamsungIapHelper_OnProgressStarted;
			SamsungIapHelper.OnProgressFinished -= SamsungIapHelper_OnProgressFinished;
			SamsungIapHelper.OnItemPurchased -= SamsungIapHelper_OnItemPurchased;
            SamsungIapHelper.OnInAppPurchaseMessage -= SamsungIapHelper_OnInAppPurchaseMessage;
			
			buyMonthButton.Click -= buyMonthButton_Click;
			buyYearButton.Click -= buyYearButton_Click;
			
			CommunicationManager.InSyncWithServer -= HandleInSyncWithServer;
			CommunicationManager.OnConnectionPrematureDisconnected -= HandleOnConnectionPrematureDisconnected;
			CommunicationManager.OnConnectionRefused -= HandleOnConnectionRefused;
		}

        private void HandleOnConnectionRefused(bool userTriggered)
        {
            // Only the first failure is handled; this handler and the disconnect handler share the
            // flag and do the same thing, so whichever fires first wins.
            if (syncFailed) return;
            syncFailed = true;

            // View changes are posted with RunOnUiThread because Android views may only be touched
            // from the UI thread.
            RunOnUiThread(() =>
            {
                loadingLayout.Visibility = ViewStates.Visible;
                inAppLayout.Visibility = ViewStates.Gone;
                loadingText.Text = GetString(Resource.String.inapp_communication_error);

                plansFragment.RefreshPlanInfo();
            });
        }

        private void HandleOnConnectionPrematureDisconnected(bool userTriggered)
        {
            if (syncFailed) return;
            syncFailed = true;

            RunOnUiThread(() =>
            {
                loadingLayout.Visibility = ViewStates.Visible;
                inAppLayout.Visibility = ViewStates.Gone;
                loadingText.Text = GetString(Resource.String.inapp_communication_error);

                plansFragment.RefreshPlanInfo();
            });
        }

		void HandleInSyncWithServer (bool userTriggered, DateTime time)
		{
			// This handler does not set syncFailed, so successful syncs keep updating the screen
			// until a failure occurs.
			if (syncFailed) return;

			RunOnUiThread (() =>
			    {
                    var isAdmin = BriverenRepositoryService.IsCurrentUserAdmin() ?? false;
			        // accountCount feeds both branches: exactly one account can open the purchase
			        // layout, and more than one hides it. A Free admin with zero accounts matches
			        // neither branch, so the layouts keep their current visibility and only the
			        // plan info is refreshed.
			        var accountCount = BriverenRepositoryService.GetAvailableAccounts().Count();

					// situation 1 
                    if ((BriverenRepositoryService.CurrentBillingStatus == BillingStatus.Free ||
                         BriverenRepositoryService.CurrentBillingStatus == BillingStatus.PaidByTrophy) &&
                        isAdmin && accountCount == 1)
                    {
                        // only if free normal main account
                        loadingLayout.Visibility = ViewStates.Gone;
                        inAppLayout.Visibility = ViewStates.Visible;
                    }

					// situation 2
					if (BriverenRepositoryService.CurrentBillingStatus == BillingStatus.Payed || 
                        BriverenRepositoryService.CurrentBillingStatus == BillingStatus.PaidViaFreeCouponCode ||
                        !isAdmin ||  // Not visible for non admin acc
                        accountCount > 1)
					{
						loadingLayout.Visibility = ViewStates.Gone;
						inAppLayout.Visibility = ViewStates.Gone;
				
                        // justPaid comes from SamsungIapHelper_OnItemPurchased, which also starts
                        // a manual sync; for example, a Payed status after buying lands here with
                        // the just-paid text.
                        if (justPaid)
                        {
                            loadingText.Text = GetString(Resource.String.inapp_just_paid);
                        }
                        else
                        {
                            loadingText.Text = GetString(Resource.String.inapp_admin_only);
                        }
                    }

			        plansFragment.RefreshPlanInfo();
			    });
		}

        private void SamsungIapHelper_OnItemPurchased()
        {
            loadingLayout.Visibility = ViewStates.Gone;
            inAppLayout.Visibility = ViewStates.Gone;
            // Remembered so that once a sync reports the new status, the message reads as just
            // paid.
            justPaid = true;
            AppEnvironmentService.Instance.DoManualSync();
        }

		private void buyMonthButton_Click (object sender, EventArgs e)
		{
			// This item id must match the month case in SamsungIapHelper_OnItemReceived, which
			// fills in this button's label and enables it.
			SamsungIapHelper.Purchase ("000001011556");
		}

		private void buyYearButton_Click (object sender, EventArgs e)
		{
			// This item id must match the year case in SamsungIapHelper_OnItemReceived, which
			// fills in this button's label and enables it.
			SamsungIapHelper.Purchase ("000001011555");
		}

		private void SamsungIapHelper_OnProgressFinished ()
		{
		    // When the activity is paused, the dismissal is deferred to OnResume through
		    // hideProgressOnShow.
		    if (isVisible)
		    {
                progressDialog.Dismiss();
		    }
		    else
		    {
		        hideProgressOnShow = true;
		    }
		}

		private void SamsungIapHelper_OnProgressStarted ()
		{
            // Shows the same dialog created in OnCreate; it is removed again by OnProgressFinished
            // or by an item arriving.
            progressDialog.Show();
		}
		
        private void SamsungIapHelper_OnItemReceived (string itemId, string title, string itemPriceText, string description)
		{
			// Only the two known item ids are handled and any other id is ignored. For each one,
			// the button label is "1", the localized unit word, then the price in parentheses, and
			// the item layout that OnCreate hid is revealed.
			switch (itemId) 
			{					
			case "000001011556":
			{
			    // Checked first because an earlier item or progress-finished event may already
			    // have dismissed the dialog.
			    if (progressDialog.IsShowing) progressDialog.Dismiss();
                buyMonthButton.Text = string.Format("1 {0} ({1})",GetString(Resource.String.Month),itemPriceText);
				buyMonthButton.Enabled = true;
				iapDescriptionMonth.Text = description;
				inAppItemMonthLayout.Visibility = ViewStates.Visible;
			} 
			break;
			case "000001011555":
			{	
			    if (progressDialog.IsShowing) progressDialog.Dismiss();
				iapTitleYear.Text = title;
                buyYearButton.Text = string.Format("1 {0} ({1})", GetString(Resource.String.Year), itemPriceText);
				buyYearButton.Enabled = true;
				iapDescriptionYear.Text = description;
				inAppItemYearLayout.Visibility = ViewStates.Visible;
			}		
			break;
			}
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			// Every activity result is passed straight to SamsungIapHelper.OnActivityResult.
			SamsungIapHelper.OnActivityResult (requestCode, resultCode, data);
		}
	}
}
