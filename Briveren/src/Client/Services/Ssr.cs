/*
 * Holds fixed user-facing message texts for upgrade, trial and referral prompts as static
 * read-only strings; nothing here formats or selects them.
 */
namespace Briveren.Client.Services
{
	public static class Ssr
	{
		/// <summary>
		/// Contains a {0} placeholder that a caller must fill, for example with string.Format,
		/// before display; shown unformatted, the braces appear.
		/// </summary>
		public static readonly string GoPremiumWhileOnTrial = "You are on a {0}. Subscribe and keep Premium Web features or continue using this App for free after the trial ends.";
		public static readonly string GoPremiumWhileFree = "Get the full experience with Premium Web features: web-sync, stats, reports, live map, trip sharing and much more.";
		public static readonly string ReferralLinkMessage = "GalriRex - Track & Share Vehicle Trips.";
		public static readonly string ReferralLinkTitle = "Sign up for Free!";
		public static readonly string FreePlan = "Use of this mobile app is (and always will be) 100% free of charge. You can use it to track your vehicle trips and miles as long as you want and you get also all upgrades for free.";
		public static readonly string MoneyBackGuarantee = "Remember, after you Go Premium you still have a 30-day 100% money back guarantee, should you decide to stop using the Premium features.";
		public static readonly string SyncTrackingData = "Go Premium and sync also Tracking data.";
		/// <summary>
		/// The day counts here and in the next two strings are literal text rather than computed
		/// values, so they must be edited by hand to stay consistent.
		/// </summary>
		public static readonly string ReferralBonusForYou = "For each referred friend who joins and installs GalriRex on their mobile device, we'll give you 30 days of our Premium Trial service for free.";
		public static readonly string ReferralBonusForYourFriend = "Your friend gets an extra 30 days along with the standard 30 days Premium Trial period. That's 60 days for free!";
		public static readonly string ReferralLimits = "You can earn bonuses only while on a non–premium plan (trial or free) and limited up 150 days maximum. Your friend always gets a bonus.";
		/// <summary>
		/// Uses the same {0} placeholder as the trial upgrade prompt, so it must also be filled
		/// before display.
		/// </summary>
		public static readonly string EarnBonusWhileOnTrial = "You are on a {0}. Earn bonus and extend your trial for free.";
		public static readonly string EarnBonusWhileFree = "Earn bonus and get free Premium services.";
	}
}
