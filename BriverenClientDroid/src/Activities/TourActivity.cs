using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Briveren.Client.Droid.Services;
using Briveren.Client.Services;
using Briveren.Data.General;

namespace Briveren.Client.Droid.Activities
{
    /// <summary>
    /// The tour of the app: the server's tour page in the user's language. The page ends on the
    /// app's close.tour link, which goes back to the dashboard.
    /// </summary>
    [Activity]
    public class TourActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.TourActivity);

            var webView = FindViewById<WebView>(Resource.Id.TourWebView);
            webView.Settings.JavaScriptEnabled = true;
            webView.SetWebViewClient(new TourWebViewClient(this));

            var language = Briveren.Client.Services.Core.AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.Language;
            webView.LoadUrl(string.Format(Constants.TourUrl, language.GetText()));
        }

        /// <summary>
        /// Opens the app's own links (close.tour) as intents and closes the tour.
        /// </summary>
        private class TourWebViewClient : BriverenWebViewClient
        {
            private readonly Activity activity;

            public TourWebViewClient(Activity activity)
                : base(null)
            {
                this.activity = activity;
            }

            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                if (url.Contains("://close.tour"))
                {
                    var intent = new Intent(Intent.ActionView);
                    intent.SetData(global::Android.Net.Uri.Parse(url));
                    activity.StartActivity(intent);
                    activity.Finish();
                    return true;
                }

                return false;
            }
        }
    }
}
