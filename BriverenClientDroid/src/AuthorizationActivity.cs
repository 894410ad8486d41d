/*
 * Handles links that use the com.galrirex.www scheme. For a login.success link whose SignInToken
 * extra matches this process's token, it reads the client, session, key and account values from
 * the query string, saves any language, measurement or fueling-unit settings it finds, and passes
 * the session to PrinerenServiceProxy.HandleSignedOn. Every link, including redirect.offline-mode,
 * then opens DashboardActivity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

using System;
using Android.Net;
using Briveren.Client.Droid.Activities;
using System.Web;
using Briveren.Client.Services.Core;
using Briveren.Data.General;
using Android.Graphics;

namespace Briveren.Client.Droid
{
	/// <summary>
	/// NoHistory keeps this activity off the back stack, so pressing back from the dashboard does
	/// not return here.
	/// </summary>
	[Activity(NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard)]
	[IntentFilter(new string[] {"android.intent.action.VIEW"}, Categories=new string[] { "android.intent.category.BROWSABLE", "android.intent.category.DEFAULT" }, DataScheme = "com.galrirex.www", DataHost = "login.success")]
	[IntentFilter(new string[] {"android.intent.action.VIEW"}, Categories=new string[] { "android.intent.category.BROWSABLE", "android.intent.category.DEFAULT" }, DataScheme = "com.galrirex.www", DataHost = "redirect.offline-mode")]
	public class AuthorizationActivity : Activity
	{
		/// <summary>
		/// The extra that carries SignInToken. Only the app's own sign-in page (AuthenticationWebView)
		/// adds it to the login.success link, so a link that another app or page opens signs no one in.
		/// </summary>
		public const string SignInTokenExtra = "SignInToken";

		/// <summary>
		/// A random value made once per process and never shown outside it.
		/// </summary>
		public static readonly string SignInToken = Guid.NewGuid().ToString("N");

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			// All three checks must pass before anything is signed in. A missing or mismatched
			// extra skips sign-in, but the dashboard is still opened.
			if (Intent.Data != null && Intent.Data.Host == "login.success" && Intent.GetStringExtra(SignInTokenExtra) == SignInToken)
			{
				var uri = Intent.Data;
				// Int32.Parse, Int64.Parse and Guid.Parse throw on a missing or malformed value.
				// The exception leaves OnCreate before HandleSignedOn is called.
				var clientId = Int32.Parse(HttpUtility.UrlDecode(uri.GetQueryParameter("clientid")));
				var email = HttpUtility.UrlDecode(uri.GetQueryParameter("email"));
				var sessionId = Int64.Parse(HttpUtility.UrlDecode(uri.GetQueryParameter("sessiontoken")));

				var key = Convert.FromBase64String(uri.GetQueryParameter("key"));

				var companyName = HttpUtility.UrlDecode(uri.GetQueryParameter("companyname"));
				var accountId = Guid.Parse(HttpUtility.UrlDecode(uri.GetQueryParameter("accountid")));

				var language = HttpUtility.UrlDecode(uri.GetQueryParameter("lang"));
				if (!string.IsNullOrWhiteSpace(language))
				{
					Briveren.Client.Droid.Activities.AuthorizedActivityBase.SetLanguage(language.GetLanguageEnum());
				}

				var measurement = HttpUtility.UrlDecode(uri.GetQueryParameter("measurement"));
			    int measurementEnum;
				// A missing or non-numeric value leaves the stored setting unchanged. For example,
				// "1" is stored as (MeasurementUnitsEnum)1.
				if (int.TryParse(measurement, out measurementEnum))
				{
					var measurementUnit = (MeasurementUnitsEnum)measurementEnum;
					var settings = AppEnvironmentService.Instance.GetAppSettings();
					settings.RegionalSettings.MeasurementUnit = measurementUnit;
					AppEnvironmentService.Instance.PutAppSettings(settings);
				}

				var fuelingUnitText = HttpUtility.UrlDecode(uri.GetQueryParameter("fuelingunit"));
				int fuelingUnitEnum;
				if (int.TryParse(fuelingUnitText, out fuelingUnitEnum))
				{
                    // The parsed int is narrowed to byte before the cast to FuelingUnit. The
                    // settings are read and written again here, so this change is saved separately
                    // from the measurement step.
                    var fuelingUnit = (FuelingUnit)(byte)fuelingUnitEnum;
					var settings = AppEnvironmentService.Instance.GetAppSettings();
					settings.RegionalSettings.FuelingUnit = fuelingUnit;
					AppEnvironmentService.Instance.PutAppSettings(settings);
				}

				// Runs only after any regional settings above have been saved.
				PrinerenServiceProxy.HandleSignedOn(sessionId, email, clientId, companyName, key, accountId);
			}
			StartActivity(typeof(DashboardActivity));
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Checks for unsent exception reports on each start.
			ExceptionReporter.CheckForUnsentException();
		}

		protected override void OnStop()
		{
			base.OnStop();
		}
	}
}
