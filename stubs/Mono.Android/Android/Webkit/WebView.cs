// Stand-in for Android.Webkit.WebView (Mono.Android): a browser view without rendering or
// JavaScript. LoadUrl fetches http(s) pages of this machine (127.0.0.1, localhost; any other host
// fails as a host lookup, with no lookup made) with HttpClient on a background task (redirects are
// not followed automatically: each goes through the WebViewClient's ShouldOverrideUrlLoading and
// is loaded only if that returns false); file:///android_asset/ reads the app's Assets folder;
// javascript: URLs are recorded. The client hears OnPageFinished or OnReceivedError on the UI
// thread (Looper.MainLooper). The view keeps the current URL, the page text and its history.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    public class WebView : View
    {
        private const string AssetPrefix = "file:///android_asset/";

        private static readonly HttpClient Http = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = false,
            UseCookies = true,
            CookieContainer = new CookieContainer(),
            ConnectTimeout = TimeSpan.FromSeconds(10)
        })
        {
            Timeout = TimeSpan.FromSeconds(30)
        };

        private readonly List<string> history = new List<string>();
        private readonly WebSettings settings = new WebSettings();
        private WebViewClient client;
        private int loadNumber;
        private bool disposed;

        public WebView(Context context)
            : base(context)
        {
        }

        public WebView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public WebSettings Settings
        {
            get { return settings; }
        }

        /// <summary>
        /// The URL of the page shown (set when a load finishes or fails), or null.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// For the device host: the text (HTML) of the page shown, or null.
        /// </summary>
        public string PageText { get; private set; }

        /// <summary>
        /// For the device host: the javascript: URLs any web view loaded since the host last took
        /// them.
        /// </summary>
        public static readonly List<string> JavaScriptCalls = new List<string>();

        public override string ScreenText
        {
            get { return Url; }
        }

        public void SetWebViewClient(WebViewClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Starts loading the URL (a javascript: URL is only recorded); the client hears the
        /// result on the UI thread.
        /// </summary>
        public void LoadUrl(string url)
        {
            if (url != null && url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                lock (JavaScriptCalls)
                {
                    JavaScriptCalls.Add(url);
                }
                return;
            }
            Navigate(url, true);
        }

        public bool CanGoBack()
        {
            return history.Count > 1;
        }

        /// <summary>
        /// Loads the previous page of the history again.
        /// </summary>
        public void GoBack()
        {
            if (CanGoBack())
            {
                history.RemoveAt(history.Count - 1);
                Navigate(history[history.Count - 1], false);
            }
        }

        /// <summary>
        /// For the device host: the user follows a link of the page (relative to the current URL).
        /// It goes through ShouldOverrideUrlLoading and is loaded if that returns false.
        /// </summary>
        public void UserClickLink(string href)
        {
            var url = Resolve(Url, href);
            if (!ShouldOverride(url))
            {
                Navigate(url, true);
            }
        }

        protected override void Dispose(bool disposing)
        {
            disposed = true;
            base.Dispose(disposing);
        }

        private bool ShouldOverride(string url)
        {
            return client != null && client.ShouldOverrideUrlLoading(this, url);
        }

        /// <summary>
        /// A URL reference made absolute against a base URL (a reference with a scheme stays as
        /// written).
        /// </summary>
        private static string Resolve(string baseUrl, string reference)
        {
            if (reference == null || Regex.IsMatch(reference, "^[A-Za-z][A-Za-z0-9+.-]*:"))
            {
                return reference;
            }
            System.Uri baseUri;
            System.Uri resolved;
            if (baseUrl != null && System.Uri.TryCreate(baseUrl, UriKind.Absolute, out baseUri) && System.Uri.TryCreate(baseUri, reference, out resolved))
            {
                return resolved.AbsoluteUri;
            }
            return reference;
        }

        private void Navigate(string url, bool addToHistory)
        {
            int number = ++loadNumber;
            Task.Run(() => Fetch(url)).ContinueWith(task =>
            {
                new Handler(Looper.MainLooper).Post(() =>
                {
                    if (!disposed && number == loadNumber)
                    {
                        Deliver(url, task.Result, addToHistory);
                    }
                });
            });
        }

        /// <summary>
        /// Hands the outcome of a load to the client: a redirect goes through
        /// ShouldOverrideUrlLoading, a page through OnPageFinished, a failure through
        /// OnReceivedError.
        /// </summary>
        private void Deliver(string url, LoadResult result, bool addToHistory)
        {
            if (result.Redirect != null)
            {
                if (!ShouldOverride(result.Redirect))
                {
                    Navigate(result.Redirect, addToHistory);
                }
                return;
            }
            Url = url;
            PageText = result.Text;
            if (result.Error.HasValue)
            {
                if (client != null)
                {
                    client.OnReceivedError(this, result.Error.Value, result.Description, url);
                }
                return;
            }
            if (addToHistory && (history.Count == 0 || history[history.Count - 1] != url))
            {
                history.Add(url);
            }
            if (client != null)
            {
                client.OnPageFinished(this, url);
            }
        }

        private static LoadResult Fetch(string url)
        {
            try
            {
                if (url == null)
                {
                    return LoadResult.Failed(ClientError.BadUrl, "net::ERR_INVALID_URL");
                }
                if (url.StartsWith(AssetPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    return ReadFile(Path.Combine(ActivityThread.AssetsFolder, System.Uri.UnescapeDataString(url.Substring(AssetPrefix.Length))));
                }
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    return ReadFile(System.Uri.UnescapeDataString(url.Substring("file://".Length)));
                }
                if (url == "about:blank")
                {
                    return LoadResult.Page(string.Empty);
                }
                System.Uri uri;
                if (!System.Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    return LoadResult.Failed(ClientError.BadUrl, "net::ERR_INVALID_URL");
                }
                if (uri.Scheme != "http" && uri.Scheme != "https")
                {
                    return LoadResult.Failed(ClientError.UnsupportedScheme, "net::ERR_UNKNOWN_URL_SCHEME");
                }
                if (uri.Host != "127.0.0.1" && uri.Host != "localhost")
                {
                    return LoadResult.Failed(ClientError.HostLookup, "net::ERR_NAME_NOT_RESOLVED");
                }
                using (var response = Http.GetAsync(uri).GetAwaiter().GetResult())
                {
                    int status = (int)response.StatusCode;
                    HeaderStringValues locations;
                    if (status >= 300 && status < 400 && response.Headers.NonValidated.TryGetValues("Location", out locations))
                    {
                        // the Location as the server wrote it (custom schemes stay untouched)
                        return LoadResult.Redirected(Resolve(url, locations.First()));
                    }
                    // an HTTP error status still shows the server's page, as on Android
                    return LoadResult.Page(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                }
            }
            catch (HttpRequestException e)
            {
                if (e.HttpRequestError == HttpRequestError.NameResolutionError)
                {
                    return LoadResult.Failed(ClientError.HostLookup, "net::ERR_NAME_NOT_RESOLVED");
                }
                if (e.HttpRequestError == HttpRequestError.SecureConnectionError || e.InnerException is AuthenticationException)
                {
                    return LoadResult.Failed(ClientError.FailedSslHandshake, "net::ERR_SSL_PROTOCOL_ERROR");
                }
                if (e.HttpRequestError == HttpRequestError.ConnectionError)
                {
                    return LoadResult.Failed(ClientError.Connect, "net::ERR_CONNECTION_REFUSED");
                }
                return LoadResult.Failed(ClientError.Io, "net::ERR_FAILED");
            }
            catch (TaskCanceledException)
            {
                return LoadResult.Failed(ClientError.Timeout, "net::ERR_TIMED_OUT");
            }
            catch (Exception e)
            {
                return LoadResult.Failed(ClientError.Unknown, e.Message);
            }
        }

        private static LoadResult ReadFile(string path)
        {
            return File.Exists(path)
                ? LoadResult.Page(File.ReadAllText(path))
                : LoadResult.Failed(ClientError.FileNotFound, "net::ERR_FILE_NOT_FOUND");
        }

        /// <summary>
        /// What a fetch gave: a page, a redirect or an error.
        /// </summary>
        private sealed class LoadResult
        {
            public string Text { get; private set; }

            public string Redirect { get; private set; }

            public ClientError? Error { get; private set; }

            public string Description { get; private set; }

            public static LoadResult Page(string text)
            {
                return new LoadResult { Text = text };
            }

            public static LoadResult Redirected(string location)
            {
                return new LoadResult { Redirect = location };
            }

            public static LoadResult Failed(ClientError error, string description)
            {
                return new LoadResult { Error = error, Description = description };
            }
        }
    }
}
