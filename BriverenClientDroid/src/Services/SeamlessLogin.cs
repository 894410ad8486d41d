/*
 * Opens the web site in the browser already signed in. The session token and installation id are
 * signed with an HMAC and sent to the seamless-login endpoint. The text it returns is appended to
 * the login page address together with the requested target page.
 */
using System;
using Android.Content;
using Android.Net;
using Briveren.Client.Services.Core;
using Briveren.Data.General;
using Android.App;
using Briveren.Client.Localization;
using Android.Widget;

namespace Briveren.Client.Droid.Services
{
    public class SeamlessLogin
    {
        public static void NavigateToWebPage(SeamlessNavigationOptions navigateTo)
        {
            // Without a session there is nothing to sign in with, so the call does nothing.
            if (AppEnvironmentService.Instance.CurrentSession == null)
            {
                return;
            }

            var sessionToken = AppEnvironmentService.Instance.CurrentSession.SessionToken;
            var installationId = AppEnvironmentService.Instance.InstallationId;
            var validationHash = Web.ConvertExtensions.ToHashHmac(string.Format("{0}:{1}", sessionToken, installationId),
                                                                                "YOUR_INSTALLATION_HASH_KEY");
            var request = System.Net.WebRequest.Create(string.Format(Briveren.Client.Services.Constants.RequestSeamlessLoginUrl, sessionToken, installationId, validationHash));

            request.ContentType = "text/json";
            request.Method = "GET";

            string uri = null;

            try
            {
                // The request runs synchronously and blocks the calling thread until the server
                // answers.
                using (var response = request.GetResponse() as System.Net.HttpWebResponse)
                {
                    using (var streamReader = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        uri = streamReader.ReadToEnd();
                    }
                }
            }
            catch
            {
                // Any failure of the request or read is reported as no internet connection and
                // ends the call.
                Toast.MakeText(Application.Context, Application.Context.GetString(Resource.String.no_internet_connection), ToastLength.Long).Show();
                return;
            }

            // This exact response means the server rejected the session, so the app is signed out
            // instead.
            if (uri == "UnauthorizedRequest")
            {
                PrinerenServiceProxy.HandleSignedOut();
                return;
            }

            uri += "&navigateTo=" + navigateTo.ToString();
            var webPageUri = Briveren.Client.Services.Constants.SeamlessLoginUrl + uri;
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(webPageUri));

            // NewTask is needed because the activity is started from the application context
            // rather than an activity.
            intent.SetFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
