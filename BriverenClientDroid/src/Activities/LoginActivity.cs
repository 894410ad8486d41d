/*
 * Builds a sign-in URL from installation, platform, version, language, email, measurement, store
 * and campaign values, then loads it in a JavaScript-enabled WebView behind a progress dialog the
 * user cannot cancel. The activity passes itself to AuthenticationWebView and implements
 * IWebViewEventListener. A finished page closes the dialog, and a load error closes it and
 * replaces the layout with an offline screen. The intent filters let three custom-scheme hosts
 * open this activity from a browsable view intent. NoHistory keeps it off the back stack once the
 * user leaves it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Briveren.Client.Droid.Services;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using Briveren.Data.General;
using Java.Net;

namespace Briveren.Client.Droid.Activities
{
    [Activity(Label = "OBROTOR Tracks", Theme = "@android:style/Theme.NoTitleBar", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, NoHistory = true)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault }, DataScheme = "com.galrirex.www", DataHost = "redirect.login")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault }, DataScheme = "com.galrirex.www", DataHost = "registration.success")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault }, DataScheme = "com.galrirex.www", DataHost = "passwordchange.success")]
    public class LoginActivity : Activity, IWebViewEventListener
    {
        // Taken from the first layout in OnCreate; OnBackPressed walks this WebView's history even
        // after ShowOfflineInfo has replaced the layout.
        private WebView webView;
        // Shown before the first load and closed by a finished page, a load error or OnDestroy;
        // each of these checks IsShowing first, so repeated callbacks do nothing.
        private ProgressDialog progressDialog;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The cast requires the application object to be a PrinerenApplication, otherwise
            // InvalidCastException is thrown here.
            AppEnvironmentService appEnvironmentService = ((PrinerenApplication)ApplicationContext).AppEnvironmentService;

            SetContentView(Resource.Layout.AuthenticationView);
            this.webView = FindViewById<WebView>(Resource.Id.wvAuthentication);
            this.webView.SetWebViewClient(new AuthenticationWebView(this));
            this.webView.Settings.JavaScriptEnabled = true;

            // Fills the {7} slot right after rnd, so guest mode yields
            // "...&rnd=<ticks>&AllowSkipLogin=yes&lang=..." and otherwise nothing is inserted.
            string guestLogin = appEnvironmentService.CanLoginAsGuest ? "&AllowSkipLogin=yes" : "";

            // A Default language is passed to SetLanguage before the language text is read for the
            // query.
            if (AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.Language == LanguageEnum.Default)
            {
                AuthorizedActivityBase.SetLanguage(LanguageEnum.Default);
            }

            string lang = AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.Language.GetText();

            // A null email becomes empty so Encode always gets a string; Encode turns "a b@c" into
            // "a+b%40c".
            string email = DefaultValues.GetEmail(this) ?? string.Empty;
            email = URLEncoder.Encode(email);

            // Sent as the enum's integer value, not its name.
            int measurement = (int)DefaultValues.GetMeasurementSystem();

            // Empty when no campaign info has been stored, and encoded the same way as the email.
            string campaignInfo = PreferenceManager.GetDefaultSharedPreferences(this).GetString("CampaignInfo", string.Empty);
            campaignInfo = URLEncoder.Encode(campaignInfo);

            // Ticks give each load a different URL. Platform and store are cast to byte so numbers
            // are sent, while installation and version values are inserted without encoding.
            string path = string.Format("{0}?InstallationId={1}&Platform={2}&SwType={3}&SwVersion={4}&BuildNumber={5}&rnd={6}{7}&lang={8}&email={9}&measurement={10}&storeId={11}&campaignInfo={12}",
                Constants.SignInUrl,
                appEnvironmentService.InstallationId, 
                ((byte)appEnvironmentService.Platform).ToString(), 
                appEnvironmentService.SwType, 
                appEnvironmentService.SwVersion, 
                appEnvironmentService.BuildNumber,
                DateTime.Now.Ticks.ToString(),
                guestLogin,
                lang,
                email,
                measurement,
                (byte)BuildInfo.Store,
                campaignInfo);

            this.progressDialog = new ProgressDialog(this);
            this.progressDialog.Indeterminate = true;
            this.progressDialog.SetTitle(GetString(Resource.String.authenticationProgressDialogTitle));
            this.progressDialog.SetMessage(GetString(Resource.String.authenticationProgressDialogMessage));
            // Only a finished page, an error or OnDestroy can close the dialog.
            this.progressDialog.SetCancelable(false);
            this.progressDialog.Show();

            this.webView.LoadUrl(path);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Runs on every start, so returning to the activity logs another "Login" view.
            AnalyticsService.SendView(this, "Login");
            ExceptionReporter.CheckForUnsentException();
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        // Replaces the whole content view with the offline screen. Retry starts a fresh
        // LoginActivity, which rebuilds the URL with new ticks.
        private void ShowOfflineInfo()
        {
            var appEnviroment = ((PrinerenApplication)this.ApplicationContext).AppEnvironmentService;
            SetContentView(Resource.Layout.OfflineAuthView);
            Button retryButton = FindViewById<Button>(Resource.Id.offline_auth_button_retry);
            retryButton.Click += (a, b) => {
                this.StartActivity(typeof(LoginActivity)); 
            };

            Button viewTripsButton = FindViewById<Button>(Resource.Id.offline_auth_button_view_trips);
            // Trips can be viewed offline only when guest login is allowed; otherwise the button
            // is removed from layout.
            if (appEnviroment.CanLoginAsGuest)
            {
                viewTripsButton.Click += (a, b) => {
                    this.StartActivity(typeof(AuthorizationActivity));
                };
            }
            else
            {
                viewTripsButton.Visibility = ViewStates.Gone;
            }
        }

        public override void OnBackPressed()
        {
            // Back steps through earlier web pages first and closes the activity only when there
            // is none.
            if (webView.CanGoBack())
            {
                webView.GoBack();
            }
            else
            {
                this.Finish();
            }
        }

        public void OnWebViewReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
            // RunOnUiThread runs actions in the order given, so the dialog is dismissed before the
            // offline layout is set.
            if(this.progressDialog != null && this.progressDialog.IsShowing)
            {
                RunOnUiThread(() => this.progressDialog.Dismiss());
            }

            RunOnUiThread(() => ShowOfflineInfo());
        }

        public void OnWebViewPageFinished(WebView view, string url)
        {
            // Also fires for later pages and redirects; the IsShowing check makes those calls
            // no-ops.
            if(this.progressDialog != null && this.progressDialog.IsShowing)
            {
                RunOnUiThread(() => this.progressDialog.Dismiss());
            }
        }

        // Orientation and screen size are declared in ConfigChanges, so the activity is not
        // recreated and the loaded page survives rotation.
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        protected override void OnDestroy()
        {
            // Dismissing before base.OnDestroy keeps the dialog from outliving its window.
            if (this.progressDialog != null && this.progressDialog.IsShowing)
            {
                RunOnUiThread(() => this.progressDialog.Dismiss());
            }

            base.OnDestroy();
        }
    }
}
