/*
 * Shows the current plan summary beside two columns of glyph labels, one for free and one for
 * premium, and colours the columns to mark which plan applies. OnCreateView inflates the layout
 * and looks up the label views. It gives the labels numbered 1 to 5 the glyph font and their glyph
 * text, then calls RefreshPlanInfo once. RefreshPlanInfo reads the plan summary and billing status
 * from BriverenRepositoryService and recolours every label. Because it is public, it can be called
 * again later to show a changed status, but it relies on the view fields that OnCreateView
 * assigns.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Client.Data;
using Android.Graphics;
using Briveren.Client.Services;
using Briveren.Client.Localization;
using Android.Content;
using Briveren.Client.Droid.Services;
using Android.Util;

namespace Briveren.Client.Droid.Fragments
{
    public class PlansFragment : BriverenFragmentBase
    {
        /// <summary>
        /// Each column has six labels, numbered 0 to 5. RefreshPlanInfo recolours all twelve
        /// together and refills the summary text.
        /// </summary>
        private TextView currentPlanText, premium0, premium1, premium2, premium3, premium4, premium5, free0, free1, free2, free3, free4, free5;

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var r = inflater.Inflate(Resource.Layout.PlansFragment, container, false);

            currentPlanText = r.FindViewById<TextView>(Resource.Id.currentPlanTextView);
            free0 = r.FindViewById<TextView>(Resource.Id.FreeGlyph0);
            free1 = r.FindViewById<TextView>(Resource.Id.FreeGlyph1);
            free2 = r.FindViewById<TextView>(Resource.Id.FreeGlyph2);
            free3 = r.FindViewById<TextView>(Resource.Id.FreeGlyph3);
            free4 = r.FindViewById<TextView>(Resource.Id.FreeGlyph4);
            free5 = r.FindViewById<TextView>(Resource.Id.FreeGlyph5);

            premium0 = r.FindViewById<TextView>(Resource.Id.PremiumGlyph0);
            premium1 = r.FindViewById<TextView>(Resource.Id.PremiumGlyph1);
            premium2 = r.FindViewById<TextView>(Resource.Id.PremiumGlyph2);
            premium3 = r.FindViewById<TextView>(Resource.Id.PremiumGlyph3);
            premium4 = r.FindViewById<TextView>(Resource.Id.PremiumGlyph4);
            premium5 = r.FindViewById<TextView>(Resource.Id.PremiumGlyph5);
            // The font is loaded from the app assets and applied only to rows 1 to 5. Row 0 of
            // each column keeps the text and font it has in the layout.
            using (Typeface glyphiconsTf = Typeface.CreateFromAsset(Activity.Assets, "fonts/glyphicons.otf"))
            {
                free1.Typeface = glyphiconsTf;
                free2.Typeface = glyphiconsTf;
                free3.Typeface = glyphiconsTf;
                free4.Typeface = glyphiconsTf;
                free5.Typeface = glyphiconsTf;

                // In the free column, row 1 gets one glyph and rows 2 to 5 get a different one.
                // Every premium row from 1 to 5 gets that first glyph.
                free1.Text = "\ue207";
                free2.Text = "\ue208";
                free3.Text = "\ue208";
                free4.Text = "\ue208";
                free5.Text = "\ue208";

                premium1.Typeface = glyphiconsTf;
                premium2.Typeface = glyphiconsTf;
                premium3.Typeface = glyphiconsTf;
                premium4.Typeface = glyphiconsTf;
                premium5.Typeface = glyphiconsTf;

                premium1.Text = "\ue207";
                premium2.Text = "\ue207";
                premium3.Text = "\ue207";
                premium4.Text = "\ue207";
                premium5.Text = "\ue207";
            }
            // Colouring here makes the labels match the current status before any later refresh.
            RefreshPlanInfo();
            return r;

        }

        public void RefreshPlanInfo()
        {
            // A detached fragment has no Activity, resources or application object, so the refresh
            // is skipped instead of failing.
            if (Activity == null)
                return;
            currentPlanText.Text = BriverenRepositoryService.GetCurrentPremiumPlanSummary();
            var status = BriverenRepositoryService.CurrentBillingStatus;
            // This is the highlight colour for the premium column when a premium or trial status
            // is active.
            var colorOnDarkBlue = Resources.GetColor(Resource.Color.SuperLightBackgroundColor);
            var colorFree = Color.Orange;
            // The neutral colour depends on the app theme: black on the two light Holo themes,
            // white on any other.
            Color lightDarkColors;
            if (((PrinerenApplication)Activity.ApplicationContext).AppTheme == AndroidTheme.HoloLight || ((PrinerenApplication)Activity.ApplicationContext).AppTheme == AndroidTheme.HoloLightDarkActionBar)
                lightDarkColors = Color.Black;
            else
                lightDarkColors = Color.White;
            // Example: PremiumYearly shows the premium column in the light highlight and the free
            // column in the neutral colour. Free turns the free column orange. Any other status
            // shows both columns neutral, so no plan is marked.
            switch (status)
            {
                case BillingStatus.FreeTrial:
                case BillingStatus.PremiumMonthly:
                case BillingStatus.PremiumYearly:
                    {
                        premium0.SetTextColor(colorOnDarkBlue);
                        premium1.SetTextColor(colorOnDarkBlue);
                        premium2.SetTextColor(colorOnDarkBlue);
                        premium3.SetTextColor(colorOnDarkBlue);
                        premium4.SetTextColor(colorOnDarkBlue);
                        premium5.SetTextColor(colorOnDarkBlue);

                        free0.SetTextColor(lightDarkColors);
                        free1.SetTextColor(lightDarkColors);
                        free2.SetTextColor(lightDarkColors);
                        free3.SetTextColor(lightDarkColors);
                        free4.SetTextColor(lightDarkColors);
                        free5.SetTextColor(lightDarkColors);

                        break;
                    }
                case BillingStatus.Free:
                    {
                        premium0.SetTextColor(lightDarkColors);
                        premium1.SetTextColor(lightDarkColors);
                        premium2.SetTextColor(lightDarkColors);
                        premium3.SetTextColor(lightDarkColors);
                        premium4.SetTextColor(lightDarkColors);
                        premium5.SetTextColor(lightDarkColors);


                        free0.SetTextColor(colorFree);
                        free1.SetTextColor(colorFree);
                        free2.SetTextColor(colorFree);
                        free3.SetTextColor(colorFree);
                        free4.SetTextColor(colorFree);
                        free5.SetTextColor(colorFree);
                        break;
                    }
                default:
                    {
                        premium0.SetTextColor(lightDarkColors);
                        premium1.SetTextColor(lightDarkColors);
                        premium2.SetTextColor(lightDarkColors);
                        premium3.SetTextColor(lightDarkColors);
                        premium4.SetTextColor(lightDarkColors);
                        premium5.SetTextColor(lightDarkColors);

                        free0.SetTextColor(lightDarkColors);
                        free1.SetTextColor(lightDarkColors);
                        free2.SetTextColor(lightDarkColors);
                        free3.SetTextColor(lightDarkColors);
                        free4.SetTextColor(lightDarkColors);
                        free5.SetTextColor(lightDarkColors);
                        break;
                    }
            }
        }
    }
}
