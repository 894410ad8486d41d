/*
 * WebView client that keeps every link inside the WebView. It forwards load errors and
 * page-finished events to an optional listener after the base handling runs.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Webkit;

namespace Briveren.Client.Droid.Services
{
public class BriverenWebViewClient : WebViewClient
{
    private IWebViewEventListener listener;

    public BriverenWebViewClient(IWebViewEventListener listener)
    {
        this.listener = listener;
    }
        
    /// <summary>
    /// Returning false lets the WebView load the URL itself instead of handing it to another app.
    /// </summary>
    public override bool ShouldOverrideUrlLoading(WebView view, string url)
    {
        return false;
    }
        
    public override void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl) 
    {
        base.OnReceivedError(view, errorCode, description, failingUrl);
        // The listener may be null; events are then handled only by the base class.
        if (listener != null)
        {
            listener.OnWebViewReceivedError(view, errorCode, description, failingUrl);
        }
    }

    public override void OnPageFinished(WebView view, string url)
    {
        base.OnPageFinished(view, url);
        var pageFinishedListener = listener;
        if (pageFinishedListener != null)
        {
            pageFinishedListener.OnWebViewPageFinished(view, url);
        }
    }
}
}
