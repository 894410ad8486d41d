using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Webkit;
using Briveren.Client.Droid.Services;
using Briveren.Client.Localization;

namespace Briveren.Client.Droid.Activities
{
    public class AuthenticationWebView : BriverenWebViewClient
    {
        public AuthenticationWebView(IWebViewEventListener listener)
            : base(listener)
        {
        }

        /// <summary>
        /// The app-scheme success and redirect URLs go to the system as view intents so the
        /// matching app screen handles them; they carry the sign-in token that AuthorizationActivity
        /// asks for. Every other URL loads inside this WebView, and true is
        /// always returned, so the WebView never navigates on its own.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if (url.StartsWith("com.galrirex.www://redirect.login")
                || url.StartsWith("com.galrirex.www://registration.success")
                || url.StartsWith("com.galrirex.www://passwordchange.success")
                || url.StartsWith("com.galrirex.www://login.success")
                || url.StartsWith("com.galrirex.www://redirect.offline-mode"))
            {
                var intent = new Intent(Intent.ActionView);
                intent.SetData(global::Android.Net.Uri.Parse(url));
                intent.PutExtra(AuthorizationActivity.SignInTokenExtra, AuthorizationActivity.SignInToken);
                view.Context.StartActivity(intent);

                return true;
            }

            view.LoadUrl(url);
            return true;
        }
    }
}
