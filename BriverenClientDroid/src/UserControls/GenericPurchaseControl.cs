/*
 * Inflates a panel with two buttons that send the user out of the app. One opens the pricing page
 * in a browser and passes the app's current language as a query parameter. The other hands off to
 * SeamlessLogin to open the subscription management page.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Briveren.Client.Services.Core;
using Briveren.Client.Droid.Activities;
using Briveren.Data.General;

namespace Briveren.Client.Droid.UserControls
{
    public class GenericPurchaseControl : LinearLayout
    {
        private Button pricingButton;
        private Button manageSubscriptionButton;

        public GenericPurchaseControl (Context context, IAttributeSet attributes) : base (context, attributes)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.GenericPurchaseControl, this);

            pricingButton = FindViewById<Button>(Resource.Id.pricingButton);
            pricingButton.Click += pricingButton_Click;

            manageSubscriptionButton = FindViewById<Button>(Resource.Id.manageSubscriptionButton);
            manageSubscriptionButton.Click += manageSubscriptionButton_Click;
        }

        #region gen code
        protected GenericPurchaseControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base (javaReference, transfer)
        {
        }
        #endregion

        #region event handling
        /// <summary>
        /// No state is read here; the navigation option alone tells SeamlessLogin which page to
        /// open.
        /// </summary>
        void manageSubscriptionButton_Click (object sender, EventArgs e)
        {
            // Navigate to manage subscription
            Briveren.Client.Droid.Services.SeamlessLogin.NavigateToWebPage (Briveren.Data.General.SeamlessNavigationOptions.ManageSubscription);
        }

        void pricingButton_Click (object sender, EventArgs e)
        {
            // When no language has been set, AuthorizedActivityBase.SetLanguage is called with
            // Undefined first. The settings are read again on the next line, so whatever that call
            // stores is what ends up in the URL.
            if (AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.Language == Briveren.Data.General.LanguageEnum.Undefined)
            {
                AuthorizedActivityBase.SetLanguage (Briveren.Data.General.LanguageEnum.Undefined);
            }

            // GetText turns the language enum value into the text that fills the lang query
            // parameter.
            string languageStr = AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.Language.GetText ();

            Intent openBrowserIntent = new Intent (Intent.ActionView, Android.Net.Uri.Parse (
                                           string.Format ("http://www.pricing-site.example/pricing?lang={0}", languageStr)));

            // Android requires the new-task flag when an activity is started from a non-activity
            // context such as the application context; without it StartActivity throws.
            openBrowserIntent.SetFlags (ActivityFlags.NewTask);

            Application.Context.StartActivity (openBrowserIntent);
        }
        #endregion
    }
}
