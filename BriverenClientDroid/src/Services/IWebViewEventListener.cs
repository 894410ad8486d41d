/*
 * Lets an activity receive a WebView's load errors and finished-page events; LoginActivity
 * implements it.
 */
using Android.Webkit;

namespace Briveren.Client.Droid.Services
{
    public interface IWebViewEventListener
    {
        void OnWebViewReceivedError(WebView view, ClientError errorCode, string description, string failingUrl);

        void OnWebViewPageFinished(WebView view, string url);
    }
}
