/*
 * Shows and edits the Android client's settings screen: account details, sync controls,
 * subscription status, currency and unit formats, theme, language and links to help, legal, rating
 * and support. OnCreate applies the stored theme, sends the user to login when there is no
 * session, inflates the preference XML and wires click handlers. OnResume rebuilds the format list
 * entries from enum values, reads the last sync time and subscribes to service events through
 * HookExternalEvents. OnPause removes those subscriptions through UnhookExternalEvents, so service
 * callbacks reach this screen only while it is in the foreground. Callbacks are marshalled with
 * RunOnUiThread before touching preferences, and edits flow back through
 * OnSharedPreferenceChanged.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;

using Briveren.Client.Services;
using Briveren.Client.Services.Communication;
using System.Linq;
using Briveren.Data.General;
using Briveren.Client.Services.Services;
using Android.Content;
using Android.Telephony;
using Android.Net;
using Briveren.Client.Services.Core;
using Briveren.Client.Droid.Services;
using Android.Widget;
using Briveren.Client.Droid.Activities;

namespace Briveren.Client.Droid.Activities
{
    /// <summary>
    /// SingleTop reuses the existing instance when it is relaunched while already on top of the
    /// stack, and listing Keyboard in ConfigurationChanges means a keyboard configuration change
    /// does not recreate the activity.
    /// </summary>
    [Activity(Icon = "@drawable/ic_settings", LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.Keyboard)]
    public class SettingsActivity : PreferenceActivity, ISharedPreferencesOnSharedPreferenceChangeListener
    {

        #region Member Variables

        /// <summary>
        /// UTC time of the last successful sync for the current account, or null while unknown.
        /// OnResume seeds it from app status, UpdateLastInSyncOn overwrites it, and
        /// RefreshSyncStatusMessage converts it to local time for display.
        /// </summary>
        private DateTime? lastInSyncOn;

        // Screens
        private Preference synchronizeNowPreference;
        /// <summary>
        /// Stored as a plain Preference although OnCreate casts it to ListPreference. It is
        /// disabled in offline mode and when billing has expired.
        /// </summary>
        private Preference synchronizationModePreference;
        /// <summary>
        /// Its summary is set to the software version on every resume.
        /// </summary>
        private Preference aboutPreference;
        /// <summary>
        /// Opens the same email composer as the unhappy choice in the rating dialog.
        /// </summary>
        private Preference reportProblemPreference;
        private Preference helpPreference;
        private Preference legalPreference;
        private Preference webApplicationPreference;
        /// <summary>
        /// Its summary carries the plan, trial or expiry text chosen by
        /// RefreshSubscriptionRelatedInfo.
        /// </summary>
        private Preference manageSubscriptionPreference;
        /// <summary>
        /// This preference and manageTagsPreference are enabled only when IsAdmin is exactly true.
        /// </summary>
        private Preference manageVehiclesPreference;
        private Preference manageTagsPreference;
        private Preference usernamePreference;
        private Preference companyPreference;
        /// <summary>
        /// Removed from accountPreferenceCategory when the user is not in a team; otherwise its
        /// summary shows the role and company name.
        /// </summary>
        private Preference teamRolePreference;
        private Preference subscriptionStatusPreference;
        private Preference tourPreference;

        // Currency Settings
        private Preference currencyExamplePreference;
        /// <summary>
        /// The entries of these three list preferences are rebuilt on each resume rather than taken
        /// from the XML.
        /// </summary>
        private ListPreference moneyFormattingPreference;
        private ListPreference currencyFormattingPreference;
        private ListPreference fuelingUnitsPreference;
        /// <summary>
        /// Enabled only for admins. RefreshCurrencyFormat writes both its summary and its text from
        /// app settings.
        /// </summary>
        private EditTextPreference currencySymbolPreference;

        /// <summary>
        /// Parent group needed to remove the team role row, because a preference can only be
        /// removed through its group.
        /// </summary>
        private PreferenceGroup accountPreferenceCategory;
        /// <summary>
        /// Opens InfoActivity when clicked.
        /// </summary>
        private Preference currentInfoPreference;

        /// <summary>
        /// Theme actually applied when the activity was created, after any fallback to the default
        /// theme.
        /// </summary>
        private AndroidTheme activityTheme;

        #endregion


        #region Event handlers

        /// <summary>
        /// Occurs when the activity is created.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            // The theme is resolved before base.OnCreate because SetTheme has to run before any
            // view is created.
            int themeResourceID    = AuthorizedActivityBase.GetThemeResourceId(((PrinerenApplication)this.ApplicationContext).AppTheme);

            // If the stored theme cannot be applied, the light base theme is used and the
            // application's stored theme is reset to Default, so later activities do not hit the
            // same failure.
            try
            {
                this.SetTheme(themeResourceID);
            }
            catch
            {
                this.SetTheme(Briveren.Client.Droid.Resource.Style.AppBaseThemeLight);
                ((PrinerenApplication)this.ApplicationContext).AppTheme = AndroidTheme.Default;
            }
            activityTheme = ((PrinerenApplication)this.ApplicationContext).AppTheme;

            base.OnCreate(bundle);

            // Without a session the activity opens login and finishes before inflating
            // preferences. Every field therefore stays null on this path, which is why OnStart and
            // OnResume repeat the same check before using them.
            if (((PrinerenApplication)this.ApplicationContext).AppEnvironmentService.CurrentSession == null)
            {
                StartActivity(typeof(LoginActivity));
                Finish();
                return;
            }
            else
            {
                // Called once a session is confirmed and before any titles or strings are read
                // from resources below.
                AuthorizedActivityBase.SetLanguage(LanguageEnum.Default);
            }

            Title = GetString(Resource.String.title_settings);
            // App settings are copied into Android shared preferences before inflation, so each
            // preference picks up its stored value instead of the XML default.
            AndroidPreferencesConverter.WriteAppSettingsToDroidPreferences();
            ISharedPreferences prefs           = PreferenceManager.SharedPreferences;
            // Every FindPreference call below depends on a key defined in this XML. A key missing
            // from it yields null, and the handler hookup on the next line would then throw.
            AddPreferencesFromResource(Resource.Xml.preferences);

            // Hookup "Sync" with communications
            synchronizeNowPreference = FindPreference("SynchronizeNow");
            synchronizeNowPreference.PreferenceClick        += synchronizeNowPreference_PreferenceClick;
            // Looked up through PreferenceManager and cast, so the preference with this key must
            // be a ListPreference in the XML.
            synchronizationModePreference = (ListPreference)PreferenceManager.FindPreference("SynchronizationMode");

            // About
            aboutPreference = FindPreference("About");

            // Account
            currentInfoPreference = FindPreference("CurrentInfo");
            // Each handler here is attached once per activity instance, since OnCreate runs once
            // for it.
            currentInfoPreference.PreferenceClick           += currentInfoPreference_PreferenceClick;
            usernamePreference                              = FindPreference("Username");
            companyPreference                               = FindPreference("Company");
            teamRolePreference                              = FindPreference("TeamRole");
            accountPreferenceCategory                       = (PreferenceGroup)FindPreference("AccountPreferenceCategory");
            subscriptionStatusPreference                    = FindPreference("SubscriptionStatus");
            webApplicationPreference                        = FindPreference("WebApplication");
            webApplicationPreference.PreferenceClick        += webApplicationPreference_PreferenceClick;
            manageSubscriptionPreference                    = FindPreference("ManageSubscription");
            manageSubscriptionPreference.PreferenceClick    += manageSubscriptionPreference_PreferenceClick;
            manageVehiclesPreference                        = FindPreference("ManageVehicles");
            manageVehiclesPreference.PreferenceClick        += manageVehiclesPreference_PreferenceClick;
            manageTagsPreference                            = FindPreference("ManageTags");
            manageTagsPreference.PreferenceClick            += manageTagsPreference_PreferenceClick;

            // Others
            helpPreference                                  = FindPreference("Help");
            helpPreference.PreferenceClick                  += helpPreference_PreferenceClick;
            legalPreference                                 = FindPreference("Legal");
            legalPreference.PreferenceClick                 += legalPreference_PreferenceClick;
            tourPreference                                  = FindPreference("Tour");
            tourPreference.PreferenceClick                  += tourPreference_PreferenceClick;
            // These two preferences are not kept in fields because they are only wired to their
            // click handlers here.
            FindPreference("RateUs").PreferenceClick        += rateUsPreference_PreferenceClick;
            FindPreference("ReferFriend").PreferenceClick   += referFriendPreference_PreferenceClick;

            Preference signOutPreference                    = FindPreference("SignOut");
            signOutPreference.PreferenceClick               += signOutPreference_PreferenceClick;
            reportProblemPreference                         = FindPreference("ReportProblem");
            reportProblemPreference.PreferenceClick         += reportProblemPreference_PreferenceClick;

            // An AccounClientId of 0 marks working offline. The sync controls are disabled and
            // sign-out is relabelled as sign in, and RefreshSummaries and RefreshSyncStatusMessage
            // skip these rows in that mode so these texts stay.
            if (AppEnvironmentService.Instance.CurrentSession == null ||
                AppEnvironmentService.Instance.CurrentSession.AccounClientId == 0)      // If we are in "Working Offline" mode 
            {
                synchronizeNowPreference.Summary = "Available to signed in users only.";
                synchronizeNowPreference.Enabled = false;
                synchronizationModePreference.Summary = "Available to signed in users only.";
                synchronizationModePreference.Enabled = false;

                signOutPreference.Title = "Sign in or Register";
                signOutPreference.Summary = "Sign in to sync data with server.";
                // Offline users are shown as admin of a guest team. RefreshSubscriptionRelatedInfo
                // may later remove or overwrite this row depending on IsTeam and IsAdmin.
                teamRolePreference.Summary  = "Admin at Guest Team";
            }


            // Currency Settings
            currencyExamplePreference       = FindPreference("CurrencyExample");
            // These casts require the XML to declare list and edit-text preferences under these
            // keys.
            moneyFormattingPreference       = (ListPreference)FindPreference("MoneyFormatting");
            currencyFormattingPreference    = (ListPreference)FindPreference("CurrencyFormatting");
            currencySymbolPreference        = (EditTextPreference)FindPreference("CurrencySymbol");
            fuelingUnitsPreference          = (ListPreference)FindPreference("FuelingUnits");
        }

        private void currentInfoPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            StartActivity(typeof(InfoActivity));
        }


        /// <summary>
        /// Opens a three-item dialog whose item indexes follow the choices array: 0 happy, 1
        /// neutral, 2 unhappy. Each choice opens a second dialog: happy offers rating the app or
        /// contacting support, neutral offers the help center or support, and unhappy shows a
        /// message with a single contact button.
        /// </summary>
        private void rateUsPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            string[] choices = new string[]
            {
                GetString(Resource.String.rateUsHappy),
                GetString(Resource.String.rateUsNeutral),
                GetString(Resource.String.rateUsUnhappy)
            };

            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetItems(choices,
                (s,ev) =>
                {
                    // Which is the index of the tapped item in the choices array, so reordering
                    // the array changes which branch runs.
                    int selectedIndex = ev.Which;

                    switch (selectedIndex)
                    {
                        case 0:
                        {
                            string[] choicesHappy = new string[]
                            {
                                GetString(Resource.String.rateUsHappy_Rate),
                                GetString(Resource.String.rateUsUnhappy_ContactUs)
                            };

                            AlertDialog.Builder builderHappy = new AlertDialog.Builder(this);
                            builderHappy.SetItems(choicesHappy,
                                (sh,evh) =>
                                {
                                    // Index 0 is the rate item and index 1 the contact item, in
                                    // choicesHappy order. Only one of the two checks can match.
                                    if (evh.Which == 0)
                                    {
                                        AppRating.RateApp(this);
                                    }

                                    if (evh.Which == 1)
                                    {
                                        ContactUs();
                                    }
                                });
                            // The empty handler still gives the dialog a cancel button, which
                            // closes it without further action.
                            builderHappy.SetNegativeButton(GetString(Resource.String.cancelLabel), (shc, evhc) => {  });

                            Dialog dialogHappy = builderHappy.Create();
                            dialogHappy.SetTitle(GetString(Resource.String.rateUsHappyDialogTitle));
                            dialogHappy.Show();
                            break;
                        }
                        case 1:
                        {
                            string[] choicesNeutral = new string[]
                            {
                                GetString(Resource.String.rateUsNeutral_VisitHelpCenter),
                                GetString(Resource.String.rateUsUnhappy_ContactUs)
                            };

                            AlertDialog.Builder builderNeutral = new AlertDialog.Builder(this);
                            builderNeutral.SetItems(choicesNeutral,
                                (sh,evh) =>
                                {
                                    // Index 0 opens the help center and index 1 contacts support,
                                    // following the order of choicesNeutral.
                                    if (evh.Which == 0)
                                    {
                                        VisitHelpCenter();
                                    }

                                    if (evh.Which == 1)
                                    {
                                        ContactUs();
                                    }
                                });
                            builderNeutral.SetNegativeButton(GetString(Resource.String.cancelLabel), (shc, evhc) => {  });

                            Dialog dialogNeutral = builderNeutral.Create();
                            dialogNeutral.SetTitle(GetString(Resource.String.rateUsNeutralDialogTitle));
                            dialogNeutral.Show();

                            break;
                        }
                        case 2:
                        {
                            // The unhappy branch uses a message with positive and negative buttons
                            // instead of an item list, so contacting support is its only action.
                            AlertDialog.Builder builderUnhappy = new AlertDialog.Builder(this);
                            builderUnhappy.SetNegativeButton(GetString(Resource.String.cancelLabel), (shc, evhc) => {  });
                            builderUnhappy.SetPositiveButton(GetString(Resource.String.rateUsUnhappy_ContactUs), (shc, evhc) => { ContactUs(); });

                            AlertDialog dialogUnhappy = builderUnhappy.Create();
                            dialogUnhappy.SetTitle(GetString(Resource.String.rateUsUnhappyDialogTitle));
                            dialogUnhappy.SetMessage(GetString(Resource.String.rateUsUnhappyDialogMessage));
                            dialogUnhappy.Show();
                            break;
                        }
                    }
                });

            // Cancel on the main dialog only dismisses it; no follow-up dialog is shown.
            builder.SetNegativeButton(GetString(Resource.String.cancelLabel), (s,ev) => {  });
            Dialog dialog = builder.Create();
            dialog.SetTitle(GetString(Resource.String.rateUsMainDialogTitle));
            dialog.Show();
        }


        private void tourPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            StartActivity(typeof(TourActivity));
        }

        private void referFriendPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            StartActivity(typeof(ReferFriendActivity));
        }


        /// <summary>
        /// Invoked when the visible part of the Activity is invoked.
        /// Started or re-started.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            // The session check is repeated here because the session may be lost while the
            // activity is in the background.
            if (((PrinerenApplication)(this.ApplicationContext)).AppEnvironmentService.CurrentSession == null)
            {
                StartActivity(typeof(LoginActivity));
                Finish();
                return;
            }

            // Records a "Settings" screen view and checks for any exception report that has not
            // been sent yet.
            AnalyticsService.SendView(this, "Settings");
            ExceptionReporter.CheckForUnsentException();
        }


        protected override void OnStop()
        {
            base.OnStop();
        }


        private void legalPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            // Opens the legal page in whichever app handles view intents for web addresses.
            Intent legal = new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://www.tracker.example/legal"));
            this.StartActivity(legal);
        }

        private void helpPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            VisitHelpCenter();
        }
        /// <summary>
        /// Shared by the help preference and the neutral choice of the rating dialog.
        /// </summary>
        private void VisitHelpCenter()
        {
            Intent intentReportProblem = new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://help.tracker.example"));
            this.StartActivity(intentReportProblem);
        }

        private void reportProblemPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            ContactUs();
        }

        /// <summary>
        /// Builds a send intent typed message/rfc822, so email apps are offered, with the support
        /// address and a "Feedback" subject already filled in. The report-problem preference and
        /// both rating follow-up dialogs use it.
        /// </summary>
        private void ContactUs()
        {
            Intent intentReportProblem = new Intent(
            Intent.ActionSend);
            intentReportProblem.SetType("message/rfc822");
            intentReportProblem.PutExtra(
            Android.Content.Intent.ExtraEmail,
            new[] { "support@tracker.example" });
            intentReportProblem.PutExtra(
            Android.Content.Intent.ExtraSubject,
            "Feedback");
            StartActivity(intentReportProblem);
        }

        #endregion

        /// <summary>
        /// Invoked when the visible part of the Activity is resumed (again).
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // The same session check as in OnCreate. Returning early also skips
            // HookExternalEvents, and the later unhook in OnPause then only removes handlers that
            // were never added, which has no effect.
            if (((PrinerenApplication)(this.ApplicationContext)).AppEnvironmentService.CurrentSession == null)
            {
                StartActivity(typeof(LoginActivity));
                Finish();
                return;
            }

            // One entry per money format: the label is 1234.56 rendered in that format and the
            // value is the format's byte value as text. Distinct drops repeats, because
            // Enum.GetValues returns one element per name and enum aliases share a value.
            List<string> entryValues = new List<string>();
            List<string> entries = new List<string>();
            foreach (DecimalNumberFormat format in ((DecimalNumberFormat[])Enum.GetValues(typeof(DecimalNumberFormat))).Distinct())
            {
                entries.Add(1234.56.ToDecimalNumberString(format, true));
                // ListPreference stores strings, so each enum value is kept as its numeric byte
                // text. This also requires every value to fit in a byte.
                entryValues.Add(((byte)format).ToString());
            }
            moneyFormattingPreference.SetEntries(entries.ToArray());
            moneyFormattingPreference.SetEntryValues(entryValues.ToArray());

            entryValues = new List<string>();
            entries     = new List<string>();
            foreach (CurrencyFormat format in ((CurrencyFormat[])Enum.GetValues(typeof(CurrencyFormat))).Distinct())
            {
                // Each label fills the format string with "1" for placeholder {0} and "$" for
                // placeholder {1}, the same argument order RefreshCurrencyFormat uses with the
                // real amount and symbol.
                entries.Add(String.Format(format.ToFormatingString(), "1", "$"));
                entryValues.Add(((byte)format).ToString());
            }
            currencyFormattingPreference.SetEntries(entries.ToArray());
            currencyFormattingPreference.SetEntryValues(entryValues.ToArray());

            entryValues = new List<string>();
            entries = new List<string>();
            foreach (FuelingUnit format in ((FuelingUnit[])Enum.GetValues(typeof(FuelingUnit))).Distinct())
            {
                // Default is left out of the fueling unit list, so the user can only pick a
                // concrete unit.
                if (format == FuelingUnit.Default)
                    continue;

                entries.Add(format.GetText());
                entryValues.Add(((byte)format).ToString());
            }
            fuelingUnitsPreference.SetEntries(entries.ToArray());
            fuelingUnitsPreference.SetEntryValues(entryValues.ToArray());


            // For non-premium accounts every resume starts a manual sync through the application's
            // communication manager.
            if (!BriverenRepositoryService.IsPremiumAccount)
            {
                ((PrinerenApplication)(this.ApplicationContext)).AppEnvironmentService.CommunicationManager.DoManualSync(true, false);
            }

            // The last sync time is looked up in a dictionary keyed by account client id. A null
            // dictionary or a missing key leaves lastInSyncOn unchanged.
            if (AppEnvironmentService.Instance.CurrentSession != null &&
                AppEnvironmentService.Instance.GetAppStatus().LastSyncOnUtc != null &&
                AppEnvironmentService.Instance.GetAppStatus().LastSyncOnUtc.ContainsKey(AppEnvironmentService.Instance.CurrentSession.AccounClientId))
            {
                lastInSyncOn = AppEnvironmentService.Instance.GetAppStatus().LastSyncOnUtc[AppEnvironmentService.Instance.CurrentSession.AccounClientId];
            }

            // Subscriptions are added before the status refresh, so an update arriving during the
            // refresh still reaches a handler. OnPause removes them again.
            this.HookExternalEvents();
            this.RefreshSyncStatusMessage();

            if (AppEnvironmentService.Instance.CurrentSession != null && AppEnvironmentService.Instance.CurrentSession.Email != null)
            {
                // The username row shows the session's email only when one is present; otherwise
                // it keeps its current summary.
                usernamePreference.Summary = AppEnvironmentService.Instance.CurrentSession.Email;
            }

            // The software version is formatted into the about summary on each resume.
            aboutPreference.Summary = string.Format("OBROTOR GPS Tracker {0}", (AppEnvironmentService.Instance.SwVersion).ToString());

            // Also ends by calling RefreshSummaries, so every summary reflects current values
            // after a resume.
            RefreshSubscriptionRelatedInfo();
        }


        /// <summary>
        /// Settings-change notifications can arrive on any thread, so refreshing the summaries is
        /// posted to the UI thread.
        /// </summary>
        private void Instance_OnApplicationSettingsChanged()
        {
            this.RunOnUiThread(() => { this.RefreshSummaries(); });
        }

        /// <summary>
        /// Runs whenever the billing status changes and refreshes all subscription-dependent rows
        /// on the UI thread.
        /// </summary>
        private void BriverenRepositoryService_OnBillingStatusChanged(BillingStatus oldStatus, BillingStatus billingStatus)
        {
            this.RunOnUiThread
            (
                () =>
                {
                    // Only the Expired to Active transition resets the sync mode summary,
                    // replacing the plan-expired text the Expired branch wrote.
                    if (oldStatus == BillingStatus.Expired && billingStatus == BillingStatus.Active)
                    {
                        synchronizationModePreference.Summary   = this.GetString(Resource.String.syncMode_OnDemand);
                    }
                    RefreshSubscriptionRelatedInfo();
                }
            );
            
        }

        /// <summary>
        /// The new trial end date is not used; the refresh reads the current trial state from the
        /// service.
        /// </summary>
        private void BriverenRepositoryService_OnTrialEndChanged(DateTime? trialEndsOnUtc)
        {
            this.RunOnUiThread
            (
                () => { this.RefreshSubscriptionRelatedInfo(); }
            );
        }

        /// <summary>
        /// The plan argument is likewise not used; the refresh reads the plan name from the
        /// service.
        /// </summary>
        private void BriverenRepositoryService_OnSubscriptionPlanChanged(SubscriptionPlan subscriptionPlan)
        {
            this.RunOnUiThread
            (
                () => { this.RefreshSubscriptionRelatedInfo(); }
            );
        }

        
        /// <summary>
        /// Maps the current billing status to whether sync mode can be changed and what the
        /// subscription row says. It then sets up the team role row, the admin-only rows and all
        /// summaries. OnResume and every billing, trial and plan callback call it.
        /// </summary>
        private void RefreshSubscriptionRelatedInfo()
        {
            var status = BriverenRepositoryService.CurrentBillingStatus;
            switch(status)
            {
                case BillingStatus.Expired:
                    synchronizationModePreference.Enabled   = false;
                    synchronizationModePreference.Summary   = GetString(Resource.String.syncMode_PlanExpired);
                    manageSubscriptionPreference.Summary    = GetString(Resource.String.subscriptionStatus_PlanExpired);
                    break;

                // A paid plan during the trial period shows the plan name and the time left,
                // joined by one space.
                case BillingStatus.TrialButPaid:
                    var timeLeftPaidSubscription            = BriverenRepositoryService.GetTrialButPaidTimeLeft();
                    var subscriptionName                    = BriverenRepositoryService.GetSubscriptionPlanName();

                    synchronizationModePreference.Enabled   = true;
                    manageSubscriptionPreference.Summary    = string.Format("{0} {1}", subscriptionName, timeLeftPaidSubscription);
                    break;

                case BillingStatus.Trial:
                    var timeLeftTrial                       = BriverenRepositoryService.GetTrialTimeLeft();
                    synchronizationModePreference.Enabled   = true;
                    // An empty or null time-left string is treated as a finished trial and prompts
                    // the user to choose a subscription.
                    if (!String.IsNullOrEmpty(timeLeftTrial))
                    {
                        manageSubscriptionPreference.Summary = timeLeftTrial;
                    }
                    else
                    {
                        manageSubscriptionPreference.Summary = GetString(Resource.String.subscriptionStatus_TrialExpiredChooseSubscription);
                    }
                    break;

                case BillingStatus.Active:
                    synchronizationModePreference.Enabled   = true;
                    manageSubscriptionPreference.Summary    = BriverenRepositoryService.GetSubscriptionPlanName();
                    break;

                // Any other status leaves sync mode enabled and clears the subscription summary.
                default:
                    synchronizationModePreference.Enabled   = true;
                    manageSubscriptionPreference.Summary    = String.Empty;
                    break;
            }


            // IsTeam is nullable, so both false and null remove the team role row. When IsAdmin is
            // null inside a team, neither branch below runs and the summary is left as it was.
            if (IsTeam != true)
            {
                accountPreferenceCategory.RemovePreference(teamRolePreference);
            }
            else if (IsAdmin == true)
            {
                teamRolePreference.Summary = GetString(Resource.String.userRole_Admin) + " " + AppEnvironmentService.Instance.CurrentSession.CompanyName;
            }
            else if (IsAdmin == false)
            {
                teamRolePreference.Summary = GetString(Resource.String.userRole_Member) + " " + AppEnvironmentService.Instance.CurrentSession.CompanyName;
            }

            // Only an explicit true enables the admin-only rows; false and null both disable them.
            if (IsAdmin == true)
            {
                manageVehiclesPreference.Enabled            = true;
                manageTagsPreference.Enabled                = true;
            }
            else
            {
                manageVehiclesPreference.Enabled            = false;
                manageTagsPreference.Enabled                = false;
            }


            // Currency settings follow the same rule as vehicles and tags: only admins may edit
            // them.
            if (IsAdmin == true)
            {
                moneyFormattingPreference.Enabled       = true;
                currencyFormattingPreference.Enabled    = true;
                currencySymbolPreference.Enabled        = true;
            }
            else
            {
                moneyFormattingPreference.Enabled       = false;
                currencyFormattingPreference.Enabled    = false;
                currencySymbolPreference.Enabled        = false;
            }

            // Summaries are refreshed last so they reflect the enabled states set above.
            this.RefreshSummaries();
        }

        /// <summary>
        /// Evaluated anew through the repository service on every read, so the value always
        /// reflects the service's current answer.
        /// </summary>
        public bool? IsAdmin
        {
            get { return BriverenRepositoryService.IsCurrentUserAdmin(); }
        }

        /// <summary>
        /// Also re-read on every access. A null result is handled as not in a team by
        /// RefreshSubscriptionRelatedInfo.
        /// </summary>
        public bool? IsTeam
        {
            get { return BriverenRepositoryService.IsTeam(); }
        }


        #region Preference Controler Event Handlers

        /// <summary>
        /// Mirrors OnResume: every subscription made there is removed here, so the static service
        /// events do not hold this activity or call it after it leaves the foreground.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            this.UnhookExternalEvents();
        }


        /// <summary>
        /// Each addition here needs a matching removal in UnhookExternalEvents. Without it a second
        /// resume would attach the handlers twice and run every callback twice.
        /// </summary>
        private void HookExternalEvents()
        {
            PreferenceManager.SharedPreferences.RegisterOnSharedPreferenceChangeListener(this);
            CommunicationManager.OnNewCommunicationManagerMessage += CommunicationManager_OnNewCommunicationManagerMessage;
            AppEnvironmentService.Instance.InSyncWithServer += this.UpdateLastInSyncOn;
            AppEnvironmentService.Instance.OnSessionLost += SessionLost;
            AppEnvironmentService.Instance.OnApplicationSettingsChanged += Instance_OnApplicationSettingsChanged;
            
            BriverenRepositoryService.OnBillingStatusChanged   += BriverenRepositoryService_OnBillingStatusChanged;
            BriverenRepositoryService.OnTrialEndChanged        += BriverenRepositoryService_OnTrialEndChanged;
            BriverenRepositoryService.OnSubscriptionPlanChanged+= BriverenRepositoryService_OnSubscriptionPlanChanged;
            CommunicationManager.OnConnectionPrematureDisconnected += CommunicationManager_OnConnectionPrematureDisconnected;
            BriverenRepositoryService.OnTrialTimeLeftUpdated   += BriverenRepositoryService_OnTrialTimeLeftUpdated;

            // The trial countdown updates run only while this screen is visible and are stopped in
            // UnhookExternalEvents.
            BriverenRepositoryService.StartTrialTimeUpdate();
            // This is the communication manager's sync event, separate from the application
            // service's InSyncWithServer hooked above.
            CommunicationManager.InSyncWithServer           += this.CommunicationManager_InSyncWithServer;
        }

        private void UnhookExternalEvents()
        {
            // Removal mirrors HookExternalEvents one for one, including stopping the trial time
            // updates.
            PreferenceManager.SharedPreferences.UnregisterOnSharedPreferenceChangeListener(this);
            CommunicationManager.OnNewCommunicationManagerMessage   -= CommunicationManager_OnNewCommunicationManagerMessage;
            AppEnvironmentService.Instance.InSyncWithServer         -= this.UpdateLastInSyncOn;
            AppEnvironmentService.Instance.OnSessionLost            -= SessionLost;
            AppEnvironmentService.Instance.OnApplicationSettingsChanged -= Instance_OnApplicationSettingsChanged;
            BriverenRepositoryService.OnBillingStatusChanged           -= BriverenRepositoryService_OnBillingStatusChanged;
            BriverenRepositoryService.OnTrialEndChanged                -= BriverenRepositoryService_OnTrialEndChanged;
            BriverenRepositoryService.OnSubscriptionPlanChanged        -= BriverenRepositoryService_OnSubscriptionPlanChanged;
            CommunicationManager.OnConnectionPrematureDisconnected  -= CommunicationManager_OnConnectionPrematureDisconnected;
            BriverenRepositoryService.OnTrialTimeLeftUpdated           -= BriverenRepositoryService_OnTrialTimeLeftUpdated;

            BriverenRepositoryService.StopTrialTimeUpdate();
            CommunicationManager.InSyncWithServer                   -= this.CommunicationManager_InSyncWithServer;
        }

        /// <summary>
        /// A sync that the user started while billing is expired triggers a long toast saying sync
        /// is disabled. Automatic syncs are ignored.
        /// </summary>
        private void CommunicationManager_InSyncWithServer(bool userTriggered, DateTime time)
        {
            if (userTriggered == true && BriverenRepositoryService.CurrentBillingStatus == BillingStatus.Expired)
            {
                RunOnUiThread
                (
                    () =>
                       {
                           Android.Widget.Toast.MakeText(this, GetString(Resource.String.syncDisabled), Android.Widget.ToastLength.Long).Show();
                       }
                );
            }
        }

        /// <summary>
        /// The trial time text passed in is ignored; the full refresh reads the time left from the
        /// service again.
        /// </summary>
        void BriverenRepositoryService_OnTrialTimeLeftUpdated(string trialTimeLeft)
        {
            RunOnUiThread
            (
                () =>
                {
                    RefreshSubscriptionRelatedInfo();
                }
            );
        }

        
        private void webApplicationPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            // Opens the web application through SeamlessLogin with the default navigation options.
            SeamlessLogin.NavigateToWebPage(SeamlessNavigationOptions.Default);
        }

        private void manageSubscriptionPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            // Samsung store builds use the Samsung in-app purchase screen; every other build opens
            // the plans screen.
            if (BuildInfo.Store == Store.Samsung)
            {
                StartActivity(typeof(SamsungInAppPurchaseActivity));
            }
            else
            {
                StartActivity(typeof(PlansActivity));
            }

        }

        private void manageVehiclesPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            // The vehicles and tags rows open their management pages in the web application
            // through SeamlessLogin.
            SeamlessLogin.NavigateToWebPage(SeamlessNavigationOptions.ManageObjects);
        }

        private void manageTagsPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            SeamlessLogin.NavigateToWebPage(SeamlessNavigationOptions.ManageTags);
        }

        private void synchronizeNowPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            // A manual sync is requested through the service proxy. Its outcome reaches this
            // screen through the sync events hooked in HookExternalEvents.
            PrinerenServiceProxy.DoManualSync();
        }

        private void signOutPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            // Sign-out is handled by the service proxy and then this screen is closed.
            PrinerenServiceProxy.HandleSignedOut();
            Finish();
        }


        #endregion
        #region ISharedPreferencesOnSharedPreferenceChangeListener Members

        /// <summary>
        /// Any time that anything changes with the preferences
        /// </summary>
        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            // Any change first copies all Android preferences back into app status, so the rest of
            // the app sees the new value before the summaries are refreshed.
            AndroidPreferencesConverter.WriteDroidPreferencesToAppStatus();
            
            // A language change restarts the screen by finishing it and launching the same intent,
            // so every title is reloaded in the new language.
            if (key == "Language")              // Language
            {
                AuthorizedActivityBase.SetLanguage(LanguageEnum.Default);
                Intent intent = this.Intent;
                this.Finish();
                this.StartActivity(intent);
            }

            // A theme change updates the application theme and restarts the screen the same way,
            // so OnCreate applies the new theme.
            if (key == "ThemePreference")       // Theme
            {
                ((PrinerenApplication)(this.ApplicationContext)).SetAppTheme();
                Intent intent = this.Intent;
                this.Finish();
                this.StartActivity(intent);
            }

            // Runs even after a restart was requested, on the instance that is finishing.
            this.RefreshSummaries();
        }

        /// <summary>
        /// Sets each list preference's summary to the display text of its selected entry. If the
        /// stored value matches no entry, Entry is null and the summary is empty. Sync mode is
        /// skipped offline so it keeps its "signed in users only" text.
        /// </summary>
        private void RefreshSummaries()
        {
            if (AppEnvironmentService.Instance.CurrentSession != null && AppEnvironmentService.Instance.CurrentSession.AccounClientId != 0)
            {
                // Sync Mode
                ListPreference syncMode = (ListPreference)PreferenceManager.FindPreference("SynchronizationMode");
                syncMode.Summary = syncMode.Entry;
            }

            ListPreference measurementUnits = (ListPreference)PreferenceManager.FindPreference("MeasurementUnits");
            measurementUnits.Summary = measurementUnits.Entry;
            ListPreference language = (ListPreference)PreferenceManager.FindPreference("Language");
            language.Summary = language.Entry;
            
            // These locals shadow the fields of the same name; they are fetched through
            // PreferenceManager by key.
            ListPreference moneyFormattingPreference = (ListPreference)PreferenceManager.FindPreference("MoneyFormatting");
            moneyFormattingPreference.Summary = moneyFormattingPreference.Entry;
            ListPreference currencyFormattingPreference = (ListPreference)PreferenceManager.FindPreference("CurrencyFormatting");
            currencyFormattingPreference.Summary = currencyFormattingPreference.Entry;
            ListPreference fuelUnitsPreference = (ListPreference)PreferenceManager.FindPreference("FuelingUnits");
            fuelUnitsPreference.Summary = fuelUnitsPreference.Entry;

            // The theme value is read from the default shared preferences, falling back to "1",
            // and forced onto the list before its entry is read. The using block disposes the
            // preferences wrapper afterwards.
            using (ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this) )
            {
                ListPreference theme = (ListPreference)PreferenceManager.FindPreference("ThemePreference");
                theme.Value = prefs.GetString("ThemePreference", "1");
                theme.Summary = theme.Entry;
            }
            
            // The currency symbol summary is the edit-text value. RefreshCurrencyFormat then
            // overwrites both with the value from app settings.
            EditTextPreference currencySymbolPreference = (EditTextPreference)PreferenceManager.FindPreference("CurrencySymbol");
            currencySymbolPreference.Summary = currencySymbolPreference.Text;


            RefreshCurrencyFormat();

        }

        /// <summary>
        /// Builds the currency example from app settings rather than from the preference widgets.
        /// The amount 1234.56 is rendered in the money format, then the currency format string
        /// places that amount at {0} and the symbol at {1}. The symbol is also written back into
        /// the edit-text preference.
        /// </summary>
        private void RefreshCurrencyFormat()
        {
            Briveren.Client.Data.Settings.AppSettings appSettings = AppEnvironmentService.Instance.GetAppSettings();
            DecimalNumberFormat moneyFormat = appSettings.CompanySettings.CurrencySettings.MoneyNumberFormat;
            CurrencyFormat currencyFormat   = appSettings.CompanySettings.CurrencySettings.CurrencyFormat;
            string currencySymbol           = appSettings.CompanySettings.CurrencySettings.CurrencySymbol;
            string amountWithSymbol         = 1234.56.ToDecimalNumberString(moneyFormat, true);
            this.currencyExamplePreference.Summary = String.Format(currencyFormat.ToFormatingString(), amountWithSymbol, currencySymbol);

            this.currencySymbolPreference.Summary = currencySymbol;
            this.currencySymbolPreference.Text    = currencySymbol;
        }

        /// <summary>
        /// Opens login when the session is lost but does not finish this activity.
        /// </summary>
        protected void SessionLost()
        {
            StartActivity(typeof(LoginActivity));
        }

        /// <summary>
        /// Status messages refresh the sync summary only for signed-in accounts, that is with a
        /// non-zero AccounClientId, and the refresh is posted to the UI thread.
        /// </summary>
        private void CommunicationManager_OnNewCommunicationManagerMessage(string text)
        {
            if(AppEnvironmentService.Instance.CurrentSession.AccounClientId != 0)
            {
                RunOnUiThread(() =>
                {
                    RefreshSyncStatusMessage();
                });
                return;
            }
        }


        /// <summary>
        /// The time reported by the application service replaces lastInSyncOn before the summary is
        /// refreshed on the UI thread.
        /// </summary>
        private void UpdateLastInSyncOn(DateTime time)
        {
            lastInSyncOn = time;
            RunOnUiThread(() =>
            {
                RefreshSyncStatusMessage();
            });
        }


        /// <summary>
        /// A non-empty status message from the communication manager wins. Otherwise the last sync
        /// time is shown in local time through the inSyncMsg_Long string, and with no known time
        /// the summary is cleared. Offline sessions leave the row untouched.
        /// </summary>
        public void RefreshSyncStatusMessage()
        {
            if (AppEnvironmentService.Instance.CurrentSession != null && AppEnvironmentService.Instance.CurrentSession.AccounClientId != 0)
            {
                string messageStatus = CommunicationManager.LastSyncStatusMessage;
                // The preference is looked up again by key before its summary is written.
                synchronizeNowPreference = FindPreference("SynchronizeNow");
                if (messageStatus == null || messageStatus.Equals(string.Empty))
                {
                    if (!lastInSyncOn.HasValue)
                    {
                        synchronizeNowPreference.Summary = string.Empty;
                        return;
                    }

                    var localTime = lastInSyncOn.Value.ToLocalTime();
                    synchronizeNowPreference.Summary = string.Format(GetString(Resource.String.inSyncMsg_Long), localTime);
                }
                else
                {
                    synchronizeNowPreference.Summary = messageStatus;
                }
            }
        }

        /// <summary>
        /// A user-started sync whose connection ended early still shows the short "sync done"
        /// toast; automatic syncs show nothing.
        /// </summary>
        private void CommunicationManager_OnConnectionPrematureDisconnected(bool userTriggered)
        {
            if (userTriggered)
            {
                RunOnUiThread
                (
                    () =>
                    {
                        Android.Widget.Toast.MakeText(this, GetString(Resource.String.syncDone), Android.Widget.ToastLength.Short).Show();
                    }
                );
            }
        }
        #endregion


        /// <summary>
        /// Back simply finishes this activity.
        /// </summary>
        public override void OnBackPressed()
        {
            Finish();
        }
    }
}
