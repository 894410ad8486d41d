// Stand-in for Android.Webkit.WebViewClient, WebSettings and ClientError (Mono.Android): the
// app's hooks into a WebView's page loads, the view's settings and the load error codes.
using Android.Runtime;

namespace Android.Webkit
{
    /// <summary>
    /// Why a page failed to load (Android's WebViewClient.ERROR_* codes).
    /// </summary>
    public enum ClientError
    {
        Unknown = -1,
        HostLookup = -2,
        Connect = -6,
        Io = -7,
        Timeout = -8,
        UnsupportedScheme = -10,
        FailedSslHandshake = -11,
        BadUrl = -12,
        FileNotFound = -14
    }

    public class WebViewClient : Java.Lang.Object
    {
        /// <summary>
        /// Asked for a redirect or a followed link: true when the app takes the URL over, false
        /// (the default) to let the view load it.
        /// </summary>
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
        {
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings()
        {
        }

        /// <summary>
        /// Kept only: there is no JavaScript engine (javascript: URLs are recorded by the view).
        /// </summary>
        public bool JavaScriptEnabled { get; set; }
    }
}
