/*
 * Shows subscription plans and, for an admin of a single-user account in trial or subscription
 * whose billing connection succeeded, Google Play in-app purchase buttons. OnCreate connects a
 * BillingService asynchronously. On success it asks for purchases and SKU details, puts the yearly
 * price on the buy button and refreshes the screen. A buy request that succeeds is followed by
 * ConsumePurchase, which reports the purchase to the server, erases it from the local inventory
 * and starts a sync. Billing results come back on task continuations, and every UI change is
 * marshalled through RunOnUiThread.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Briveren.Cyradex;
using Briveren.Client.Services;
using play.billing.v3;
using Briveren.Data.General;
using Briveren.Client.Droid.UserControls;
using Briveren.Client.Services.Services;
using Briveren.Client.Services.Core;

namespace Briveren.Client.Droid.Activities
{
	[Activity (Label = "Plans")]			
	public class GoogleInAppPurchaseActivity : AuthorizedActivityBase, IPlayListener
	{
        /// <summary>
        /// Written by the Connect continuation and read by RefreshScreen to choose between the Play
        /// layout and the generic purchase control.
        /// </summary>
        private bool iapConnectionSuccesful = false;
        private BillingService m_service;
        private Briveren.Client.Data.Settings.AppSettings appSettings;
        private Briveren.Client.Droid.Fragments.PlansFragment plansFragment;
        private LinearLayout googleInAppLayout;
        private GenericPurchaseControl genericPurchaseControl;

		/// <summary>
		/// Each billing request takes the current value and increments it, so request ids are
		/// distinct within this activity.
		/// </summary>
		private int m_requestId = 1;
        string inApp1MonthProductId = string.Empty;
        string inApp1YearProductId = string.Empty;
        private Button buyYearButton;

        /// <summary>
        /// Passed to the BillingService constructor, with Security.ExpectSignature set to true.
        /// </summary>
        private string m_sig = "YOUR_GOOGLE_PLAY_LICENSE_KEY"; //Get this from the market and set this variable to the value.
		public GoogleInAppPurchaseActivity ()
		{
			
		}




        protected override void OnCreate(Bundle bundle)
        {
            // TaskScheduler_UnobservedTaskException marks faulted tasks as observed. These
            // subscriptions are made before base.OnCreate runs.
            TaskScheduler.UnobservedTaskException += new EventHandler<UnobservedTaskExceptionEventArgs>(TaskScheduler_UnobservedTaskException);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // A change of plan elsewhere in the app redraws this screen.
            BriverenRepositoryService.OnSubscriptionPlanChanged += BriverenRepositoryService_OnSubscriptionPlanChanged;

            base.OnCreate(bundle);
            SetContentView(Resource.Layout.google_iap_activity);

            appSettings = AppEnvironmentService.Instance.GetAppSettings ();
			this.plansFragment = (Briveren.Client.Droid.Fragments.PlansFragment) this.FragmentManager.FindFragmentById(Resource.Id.plans_fragment);
			this.googleInAppLayout = this.FindViewById<LinearLayout>(Resource.Id.googleInAppLayout);
            this.genericPurchaseControl = this.FindViewById<GenericPurchaseControl>(Resource.Id.genericPurchaseControl);
            this.buyYearButton = this.FindViewById<Button>(Resource.Id.buySubscription1YearButton);

            buyYearButton.Enabled = true;

			//buy year
            inApp1YearProductId = "com.galrirex.vezma.1yearnonrenew";
			this.buyYearButton.Click += (object sender, EventArgs e) =>
			{
				this.SendBuyRequest(inApp1YearProductId);
			};

            // Must be set before the BillingService below is created.
            Security.ExpectSignature = true;
            m_service = new BillingService(this, this, m_sig);

			// Connect yields a bool. The continuation may run off the UI thread, so UI updates
			// below go through RunOnUiThread.
			this.m_service.Connect()
                .ContinueWith(t =>
                {
                    if (t.Result)
                    {
                        this.iapConnectionSuccesful = true;

                        // Example of ids: starting from 1, GetPurchases gets 1, the monthly
                        // details request 2 and the yearly one 3, which leaves 4 for the next
                        // request.
                        this.m_service.SendRequest(new GetPurchases ("inapp", this.m_requestId++));

                        this.m_service.SendRequest(new GetSkuDetails ("inapp", this.m_requestId++, new List<string>{this.inApp1MonthProductId}));

                        m_service.SendRequest(new GetSkuDetails("inapp", m_requestId++, new List<string> { inApp1YearProductId }))
                            .ContinueWith(ta =>
                                {
                                    RunOnUiThread(() =>
                                        {
                                            if (ta.Result.Success)
                                            {
                                                // Only the first detail returned is used. For
                                                // example, a price string of "9.99" becomes button
                                                // text "1 Year (9.99)".
                                                var productDetail = ta.Result.Details.First();

                                                buyYearButton.Text = string.Format("1 Year ({0})", ta.Result.Details.First().Price);
                                                buyYearButton.Enabled = true;
                                            }
                                        });
                                });


                        // Runs as soon as the requests are sent, without waiting for them to
                        // finish. The connection flag is already true at this point, so the Play
                        // layout can show.
                        RefreshScreen();
                    }
                    else
                    {
                        this.iapConnectionSuccesful = false;
                    }
                });

            this.FindViewById<Button>(Resource.Id.buySubscription1MonthButton).Click += (object sender, EventArgs e) =>
            {
                this.SendBuyRequest(inApp1MonthProductId);
            };


            // android.test.canceled and android.test.item_unavailable are Google Play's reserved
            // test product ids, which return a fixed canceled or unavailable response.
            this.FindViewById<Button>(Resource.Id.cbuttonBuyItemCancel).Click += (object sender, EventArgs e) =>
            {
                this.SendBuyRequest("android.test.canceled");
            };

            this.FindViewById<Button>(Resource.Id.buttonBuyItemUnavailable).Click += (object sender, EventArgs e) =>
            {
                this.SendBuyRequest("android.test.item_unavailable");
            };


            this.FindViewById<Button>(Resource.Id.buttonBuyItemGetDetails).Click += (object sender, EventArgs e) =>
            {
                m_service.SendRequest(new GetSkuDetails("inapp", m_requestId++, new List<string>
                {
                    this.inApp1MonthProductId
                }))
                    .ContinueWith(t =>
                    {
                        RunOnUiThread(() =>
                        {
                            var success = t.Result.Success;
                        });
                    });
            };

            this.FindViewById<Button>(Resource.Id.cbuttonConsumePurchase).Click += (object sender, EventArgs e) =>
            {
                // Consumes the first purchase in the local inventory whose SKU matches the monthly
                // product, if there is one.
                var purchase = this.m_service.CurrentInventory.Purchases.Where(x => x.Sku == this.inApp1MonthProductId)
                    .FirstOrDefault();

                if (purchase == null)
                    return;

                this.m_service.SendRequest(new ConsumePurchase(purchase, m_requestId++))
                    .ContinueWith(t =>
                    {
                        RunOnUiThread(() =>
                        {
                            if (t.Result.Success)
                            {
                                // Erasing the purchase after a successful consume keeps the cached
                                // inventory in line with Play.
                                this.m_service.CurrentInventory.ErasePurchase(purchase.Sku);
                            }
                        });
                    });
            };

            this.FindViewById<Button>(Resource.Id.buttonGetCurrentPurchases).Click += (object sender, EventArgs e) =>
            {
                this.m_service.SendRequest(new GetPurchases("inapp", m_requestId++))
                    .ContinueWith(t =>
                    {
                        RunOnUiThread(() =>
                        {
                            if (t.Result.Success)
                            {
                                var sb = new StringBuilder();
                                sb.Append("Purchases: ");
                                t.Result.PurchasedItems.Select(x => x.Sku)
                                    .ToList()
                                    .ForEach(x => sb.AppendFormat("{0},", x));
                                // Drops the trailing comma, so "Purchases: a,b," becomes
                                // "Purchases: a,b". With no purchases, it removes the trailing
                                // space instead.
                                sb.Remove(sb.Length - 1, 1);
                            }
                        });
                    });
            };
        }



        private void BriverenRepositoryService_OnSubscriptionPlanChanged(SubscriptionPlan subscriptionPlan)
        {
            RefreshScreen();
        }

        protected override void OnResume()
        {
            base.OnResume();
            RefreshScreen();
        }

        /// <summary>
        /// Three outcomes: no purchase UI unless billing is trial or subscription and the user is
        /// an admin; the Play layout for a single user with a working billing connection; otherwise
        /// the generic purchase control.
        /// </summary>
        private void RefreshScreen()
        {
            RunOnUiThread(() =>
                {
                    // Example: an admin on a trial, multi-user account sees only the generic
                    // purchase control.
                    if ((BriverenRepositoryService.CurrentBillingStatus == BillingStatus.Trial || BriverenRepositoryService.CurrentBillingStatus == BillingStatus.Subscription) &&
                        BriverenRepositoryService.IsCurrentUserAdmin() == true)
                    {
                        if (BriverenRepositoryService.IsSingleUser == true && this.iapConnectionSuccesful)
                        {
                            this.googleInAppLayout.Visibility = ViewStates.Visible;
                            this.genericPurchaseControl.Visibility = ViewStates.Gone;
                        }
                        else
                        {
                            this.googleInAppLayout.Visibility = ViewStates.Gone;
                            this.genericPurchaseControl.Visibility = ViewStates.Visible;
                        }
                    }
                    else
                    {
                        this.googleInAppLayout.Visibility = ViewStates.Gone;
                        this.genericPurchaseControl.Visibility = ViewStates.Gone;
                    }

                    // Plan information is refreshed whichever purchase UI is shown.
                    this.plansFragment.RefreshPlanInfo();

                });
        }

        protected override void OnDestroy ()
		{
			Android.Util.Log.Debug ("Activity1", "OnDestroy.");
			// Disposes the billing service only if OnCreate got as far as creating it.
			if (this.m_service != null)
			{
				this.m_service.Dispose ();
			}
 
			base.OnDestroy ();
		}

		private void CurrentDomain_UnhandledException (object sender, UnhandledExceptionEventArgs e)
		{
			var ex = e.ExceptionObject;
		}

		private void TaskScheduler_UnobservedTaskException (object sender, UnobservedTaskExceptionEventArgs e)
		{
			// Marking the exception observed stops it from being escalated when the faulted task
			// is collected.
			e.SetObserved ();
		}

		protected override void OnActivityResult (int requestCode, Android.App.Result resultCode, Intent data)
		{
			// The billing service claims the results of its own purchase flows, and any other
			// result falls through to the base class.
			if (!this.m_service.HandleActivityResult (requestCode, (int)resultCode, data))
				base.OnActivityResult (requestCode, resultCode, data);
		}

		#region IPlayListener implementation
		
        /// <summary>
        /// Both callbacks are empty. Connection state is taken from the Connect task in OnCreate
        /// instead.
        /// </summary>
        public void Connected()
        {
        }
        
        public void Disconnected()
        {
        }

		private void SendBuyRequest(string sku)
		{
			// Builds an "inapp" purchase request for the given SKU with a fresh request id.
			var buy = new Buy(sku, this.m_requestId++, "inapp", string.Empty);

			this.m_service.SendRequest(buy)
                .ContinueWith(t =>
                {
                    RunOnUiThread(() =>
                    {
                        if (t.Result.Success)
                        {
                            // A successful buy is consumed at once. Under Play Billing v3, an
                            // in-app product must be consumed before it can be bought again.
                            ConsumePurchase(sku);
                        }
                        else
                        {
                            Toast.MakeText(this, "Purchase failure. Error: " + t.Result.Message, ToastLength.Long)
                                .Show();
                        }
                    });
                });
		}

		public void ConsumePurchase(string purchaseId)
		{
			// Uses the cached inventory, so the purchase must already be in it, and the first
			// purchase with a matching SKU is used.
			var purchase = m_service.CurrentInventory.Purchases.Where (x => x.Sku == purchaseId)
				.FirstOrDefault ();

			if (purchase == null)
			{
				Toast.MakeText(this, "There are no purchases to consume.", ToastLength.Long).Show();
				return;
			}

			m_service.SendRequest (new ConsumePurchase (purchase, m_requestId++))
				.ContinueWith (t => 
				               {
					RunOnUiThread (() =>
					{
						if (t.Result.Success)
						{
                            // The server report includes the purchase's raw OriginalJson, so it
                            // runs before the purchase is erased from the local inventory.
                            BriverenServerInAppRequestManager.InAppItemPurchased(Time.Now, 0, "XXX", BillingGateway.GooglePlay, purchaseId, purchase.OriginalJson);

							m_service.CurrentInventory.ErasePurchase (purchase.Sku);
                            // Starts a sync after a consume succeeds.
                            AppEnvironmentService.Instance.DoManualSync();
						}
						else
						{
							Toast.MakeText(this, "Consume failure. Error: " + t.Result.Message, ToastLength.Long).Show();
						}
					});
				});
		}
		#endregion
	}


}
