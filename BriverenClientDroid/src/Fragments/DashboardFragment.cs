/*
 * Shows the main dashboard of icon buttons and turns each tap into a static navigation event for
 * whoever has subscribed. The button labels and the premium background are set from app state: the
 * tracking status, the automation flags stored per account, and the repository service's premium
 * flag. From OnResume to OnPause the fragment subscribes to billing, trial and trip start/stop
 * events and refreshes those views when any of them fires. A static lock and HookedInstance leave
 * the subscriptions with the most recently resumed instance.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briveren.Client.Data.Model;
using Briveren.Client.Droid.Activities;
using Briveren.Client.Droid.UserControls;
using Briveren.Client.Localization;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Client.Data;
using Briveren.Data.General;

namespace Briveren.Client.Droid.Fragments
{
    public class DashboardFragment : BriverenFragmentBase
    {
        /// <summary>
        /// Shared by all instances, so HookEvents and UnhookEvents running on different fragments
        /// never interleave while HookedInstance and the subscriptions are being swapped.
        /// </summary>
        private static readonly Object eventHookLock = new Object();

        #region MemberVariables
        private LinearLayout newTripButton;
        private TextView newTripIcon;
        private TextView newTripButtonLabel;

        private LinearLayout tripBookButton;
        private TextView tripBookIcon;

        private LinearLayout expensesButton;
        private TextView expensesIcon;

        private LinearLayout settingsButton;
        private TextView settingsIcon;

        private LinearLayout autoStartButton;
        private TextView autoStartIcon;
        private TextView autoStartButtonLabel;

        private LinearLayout infoButton;
        private TextView infoIcon;

        private LinearLayout premiumButton;
        private TextView premiumIcon;
        #endregion

        #region Hook management
        /// <summary>
        /// The instance whose handlers are currently attached to the service events. HookEvents
        /// detaches the previous holder before taking its place, while UnhookEvents leaves this
        /// value as it is.
        /// </summary>
        internal static DashboardFragment HookedInstance { get; set; }
        #endregion

        #region Delegates
        public delegate void OnNewTripNavigationHandler();
        public delegate void OnTripBookNavigationHandler();
        public delegate void OnExpensesNavigationHandler();
        public delegate void OnAutoStartNavigationHandler();
        public delegate void OnSettingsNavigationHandler();
        public delegate void OnSupportAndFeedbackHandler();
        public delegate void OnInfoNavigationHandler();
        public delegate void OnSubscriptionNavigationHandler();
        #endregion

        #region Events
        /// <summary>
        /// Static, so subscribers get taps from whichever dashboard instance is on screen without
        /// holding a reference to it. A tap with no subscriber does nothing.
        /// </summary>
        public static event OnNewTripNavigationHandler OnNewTripNavigation;
        public static event OnTripBookNavigationHandler OnTripBookNavigation;
        public static event OnExpensesNavigationHandler OnExpensesNavigation;
        public static event OnAutoStartNavigationHandler OnAutoStartNavigation;
        public static event OnSettingsNavigationHandler OnSettingsNavigation;
        public static event OnSupportAndFeedbackHandler OnSupportAndFeedback;
        public static event OnInfoNavigationHandler OnInfoNavigation;
        public static event OnSubscriptionNavigationHandler OnPlansNavigation;
        #endregion

        /// <summary>
        /// Inflates the layout and keeps the button containers, their icon views and the two labels
        /// that change at runtime. It applies the glyph font to each icon and wires each
        /// container's Click to its handler. The labels are left unfilled here, because OnResume
        /// fills them.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Setup fonts
            Typeface iconFont = Typeface.CreateFromAsset(Activity.Assets, "fonts/glyphicons.otf");

            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            View rootView = inflater.Inflate(Resource.Layout.Dashboard, container, false);

            // newTripButton
            newTripButton = rootView.FindViewById<LinearLayout>(Resource.Id.newTripButton);
            newTripIcon = rootView.FindViewById<TextView>(Resource.Id.NewTripIcon);
            newTripIcon.Typeface = iconFont;
            newTripButtonLabel = rootView.FindViewById<TextView>(Resource.Id.NewTripButtonLabel);

            // tripBookButton
            tripBookButton = rootView.FindViewById<LinearLayout>(Resource.Id.tripBookButton);
            tripBookIcon = rootView.FindViewById<TextView>(Resource.Id.TripBookIcon);
            tripBookIcon.Typeface = iconFont;

            //expensesButton
            expensesButton = rootView.FindViewById<LinearLayout>(Resource.Id.expensesButton);
            expensesIcon = rootView.FindViewById<TextView>(Resource.Id.ExpensesIcon);
            expensesIcon.Typeface = iconFont;

            // autoStartButton
            autoStartButton = rootView.FindViewById<LinearLayout>(Resource.Id.autoStartButton);
            autoStartIcon = rootView.FindViewById<TextView>(Resource.Id.AutoStartIcon);
            autoStartIcon.Typeface = iconFont;
            autoStartButtonLabel = rootView.FindViewById<TextView>(Resource.Id.AutoStartButtonLabel);

            // settingsButton
            settingsButton = rootView.FindViewById<LinearLayout>(Resource.Id.settingsButton);
            settingsIcon = rootView.FindViewById<TextView>(Resource.Id.SettingsIcon);
            settingsIcon.Typeface = iconFont;

            // InfoButton
            infoButton = rootView.FindViewById<LinearLayout>(Resource.Id.infoButton);
            infoIcon = rootView.FindViewById<TextView>(Resource.Id.InfoIcon);
            infoIcon.Typeface = iconFont;

            // PremiumButton
            premiumButton = rootView.FindViewById<LinearLayout>(Resource.Id.premiumButton);
            premiumIcon = rootView.FindViewById<TextView>(Resource.Id.PremiumIcon);
            premiumIcon.Typeface = iconFont;

            newTripButton.Click += newTripButton_Click;
            tripBookButton.Click += tripbookButton_Click;
            expensesButton.Click += expensesButton_Click;
            autoStartButton.Click += autoStartButton_Click;
            settingsButton.Click += settingsButton_Click;
            infoButton.Click += infoButton_Click;
            premiumButton.Click += goPremiumButton_Click;

            return rootView;
        }

        /// <summary>
        /// Shows the new-trip text while tracking is stopped and the stop-trip text in every other
        /// status. It runs on resume and again each time a start or stop completes.
        /// </summary>
        private void RefreshTripStatus()
        {
            // NewTrip button status
            if (((PrinerenApplication)Activity.ApplicationContext).AppEnvironmentService.AppTrackingAndCommunicationStatus == AppTrackingAndCommunicationStatus.Stopped)
            {
                newTripButtonLabel.Text = this.GetString(Resource.String.NewTrip_Label);
            }
            else
            {
                newTripButtonLabel.Text = this.GetString(Resource.String.Notification_StopTrip);
            }
        }

        /// <summary>
        /// Refreshes every status-dependent view before subscribing, so the screen is current even
        /// if no event fires while it is visible.
        /// </summary>
        public override void OnResume()
        {
            RefreshTripStatus();

            // AutoStart button status
            if (AppEnvironmentService.Instance.CurrentSession != null)
            {
                int accoundClientId = AppEnvironmentService.Instance.CurrentSession.AccounClientId;
                // Preferences live in a file named after the account client id, so each account
                // keeps its own automation flags. For example, id 42 reads the preferences file
                // "42".
                ISharedPreferences prefs = Activity.GetSharedPreferences(accoundClientId.ToString(), FileCreationMode.Private);
                var val = prefs.GetBoolean("IsAutoStartEnabled", false);
                var val2 = prefs.GetBoolean("IsChargerAutoStartEnabled", false);
                // The label shows on when either the general or the charger auto-start flag is
                // set. A flag missing from the file counts as false.
                if (val || val2)
                {
                    autoStartButtonLabel.Text = string.Format("{0}: {1}", this.GetString(Resource.String.Automations_Title), this.GetString(Resource.String.string_on));
                }
                else
                {
                    autoStartButtonLabel.Text = string.Format("{0}: {1}", this.GetString(Resource.String.Automations_Title), this.GetString(Resource.String.string_off));
                }
            }

            RefreshBillingStatusInfo();
            // Paired with StopTrialTimeUpdate in OnPause, so trial-time updates run only while the
            // dashboard is resumed.
            BriverenRepositoryService.StartTrialTimeUpdate();

            base.OnResume();

            // Subscribing after base.OnResume mirrors unsubscribing after base.OnPause.
            HookEvents();
        }

        public override void OnPause()
        {
            BriverenRepositoryService.StopTrialTimeUpdate();
            base.OnPause();

            UnhookEvents();
        }

        #region Dashboard buttons
        /// <summary>
        /// Each button handler below checks for subscribers first, because raising a C# event with
        /// none attached throws NullReferenceException.
        /// </summary>
        private void newTripButton_Click(object sender, EventArgs e)
        {
            if (OnNewTripNavigation != null)
            {
                OnNewTripNavigation();
            }
        }

        private void tripbookButton_Click(object sender, EventArgs e)
        {
            if (OnTripBookNavigation != null)
            {
                OnTripBookNavigation();
            }
        }

        private void expensesButton_Click(object sender, EventArgs e)
        {
            if (OnExpensesNavigation != null)
            {
                OnExpensesNavigation();
            }
        }

        private void autoStartButton_Click(object sender, EventArgs e)
        {
            if (OnAutoStartNavigation != null)
            {
                OnAutoStartNavigation();
            }
        }

        private void settingsButton_Click(object sender, EventArgs e)
        {
            if (OnSettingsNavigation != null)
            {
                OnSettingsNavigation();
            }
        }

        private void supportAndFeedbackButton_Click(object sender, EventArgs e)
        {
            if (OnSupportAndFeedback != null)
            {
                OnSupportAndFeedback();
            }
        }

        private void infoButton_Click(object sender, EventArgs e)
        {
            if (OnInfoNavigation != null)
            {
                OnInfoNavigation();
            }
        }

        private void goPremiumButton_Click(object sender, EventArgs e)
        {
            if (OnPlansNavigation != null)
            {
                OnPlansNavigation();
            }
        }
        #endregion

        /// <summary>
        /// Chooses the premium or not-premium background drawable from IsPremiumAccount, then asks
        /// the service for the trial time left. It changes views, so the event handlers below call
        /// it through RunOnUiThread.
        /// </summary>
        public void RefreshBillingStatusInfo()
        {
            // Since premium label is only refreshed on Resume, hook trial status and such
            // so that we can update the premium label while renewing subscription
            if (BriverenRepositoryService.IsPremiumAccount)
            {
                premiumButton.SetBackgroundResource(Resource.Drawable.buttonbgimage);
            }
            else
            {
                premiumButton.SetBackgroundResource(Resource.Drawable.buttonnotpremiumbgimage);
            }

            // Trigger trial time calculation
            BriverenRepositoryService.GetTrialTimeLeft();
        }

        /// <summary>
        /// These three handlers ignore their arguments and rerun RefreshBillingStatusInfo.
        /// RunOnUiThread moves the refresh onto the UI thread whatever thread raised the event,
        /// since Android views may only be changed there.
        /// </summary>
        private void BriverenRepositoryService_OnTrialTimeLeftUpdated(string trialTimeLeft)
        {
            Activity.RunOnUiThread(() => { RefreshBillingStatusInfo(); });
        }

        private void BriverenRepositoryService_OnTrialEndChanged(DateTime? trialEndsOnUtc)
        {
            Activity.RunOnUiThread(() => { RefreshBillingStatusInfo(); });
        }

        private void BriverenRepositoryService_OnBillingStatusChanged(BillingStatus oldStatus, BillingStatus billingStatus)
        {
            Activity.RunOnUiThread(() => { RefreshBillingStatusInfo(); });
        }

        #region Hook events
        /// <summary>
        /// Detaches the previous HookedInstance first, so when two dashboards overlap only the
        /// newly resumed one keeps refreshing. Inside the lock the holder and the four
        /// subscriptions change together.
        /// </summary>
        public void HookEvents()
        {
            lock (eventHookLock)
            {
                // Poor-man's singleton
                if (HookedInstance != null)
                {
                    HookedInstance.UnhookEvents();
                    HookedInstance = null;
                }
                HookedInstance = this;

                BriverenRepositoryService.OnBillingStatusChanged += BriverenRepositoryService_OnBillingStatusChanged;
                BriverenRepositoryService.OnTrialEndChanged += BriverenRepositoryService_OnTrialEndChanged;
                BriverenRepositoryService.OnTrialTimeLeftUpdated += BriverenRepositoryService_OnTrialTimeLeftUpdated;
                AppEnvironmentService.Instance.OnStartStopCompleted += Instance_OnStartStopCompleted;
            }
        }

        /// <summary>
        /// Refreshes the new-trip label once tracking has started or stopped. The stopped flag is
        /// not needed because RefreshTripStatus reads the current status itself.
        /// </summary>
        void Instance_OnStartStopCompleted(bool stopped)
        {
            RefreshTripStatus();
        }

        /// <summary>
        /// Removing a handler that was never added has no effect, so this can run both from OnPause
        /// and from another instance's HookEvents.
        /// </summary>
        public void UnhookEvents()
        {
            lock (eventHookLock)
            {
                BriverenRepositoryService.OnBillingStatusChanged -= BriverenRepositoryService_OnBillingStatusChanged;
                BriverenRepositoryService.OnTrialEndChanged -= BriverenRepositoryService_OnTrialEndChanged;
                BriverenRepositoryService.OnTrialTimeLeftUpdated -= BriverenRepositoryService_OnTrialTimeLeftUpdated;
                AppEnvironmentService.Instance.OnStartStopCompleted -= Instance_OnStartStopCompleted;
            }
        }
        #endregion
    }
}
