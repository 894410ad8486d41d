/*
 * Shows a web page inside the activity and covers it with a progress dialog the user cannot cancel
 * until the page finishes or fails to load. The activity passes itself to the web view client and
 * implements IWebViewEventListener. When the page finishes, the dialog is dismissed. When loading
 * fails, the dialog is dismissed, the web view is hidden and the user is asked to retry or leave.
 * Retry finishes this instance and starts a fresh one, which repeats the whole load.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Briveren.Client.Droid.Services;
using Briveren.Client.Services.Services;

namespace Briveren.Client.Droid.Activities
{
	/// <summary>
	/// Listing orientation, keyboard and screen-size changes means rotating the device does not
	/// recreate the activity, so the page is not reloaded and no second progress dialog appears.
	/// </summary>
	[Activity(Theme = "@android:style/Theme.NoTitleBar", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize)]
	public class InfoActivity : AuthorizedActivityBase, IWebViewEventListener
	{
		private WebView webView;
		private ProgressDialog progressDialog;
		
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.Info);

			webView = FindViewById<WebView>(Resource.Id.webView);

			webView.SetWebViewClient(new BriverenWebViewClient(this));

			webView.Settings.JavaScriptEnabled = true;
			webView.LoadUrl("http://www.app-site.example/changelog");

			progressDialog = new ProgressDialog(this)
			{
				Indeterminate = true
			};

			progressDialog.SetTitle(GetString(Resource.String.Update_Changelog_Loading));
			progressDialog.SetMessage(GetString(Resource.String.PleaseWait));
			// The dialog cannot be cancelled, so only the two listener callbacks below remove it.
			progressDialog.SetCancelable(false);
			progressDialog.Show();
		}

		protected override void OnResume()
		{
			base.OnResume();
			
		}

		#region IWebViewEventListener Members

		public void OnWebViewReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
		{
			progressDialog.Dismiss();
			ShowOfflineInfo();
		}

		public void OnWebViewPageFinished(WebView view, string url)
		{
			progressDialog.Dismiss();	
		}

		#endregion

		public void ShowOfflineInfo()
		{
			webView.Visibility = Android.Views.ViewStates.Gone;
			var builder = new AlertDialog.Builder(this);
			builder.SetTitle(GetString(Resource.String.Update_OfflineFound));
			builder.SetMessage(GetString(Resource.String.Update_OfflineFoundMessage));
			builder.SetCancelable(false);
			// Retry finishes this instance before starting a new one, so the new copy replaces it
			// rather than stacking on it, and the new copy's OnCreate loads the page again.
			builder.SetPositiveButton(GetString(Resource.String.Update_OfflineRetry), delegate
			{
				Finish();
				StartActivity(typeof (InfoActivity));
			});

			builder.SetNegativeButton(GetString(Resource.String.Update_OfflineCancel), delegate(object a, DialogClickEventArgs b)
			{
				Finish();
			});

			builder.Show();
		}


	}
}
