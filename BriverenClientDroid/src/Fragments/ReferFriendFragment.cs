/*
 * Shows the refer-a-friend screen and, when its button is tapped, shares the current account's
 * referral link through Android's share chooser. The link embeds the account id as a Base64-URL
 * string, and the subject joins two localized strings.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briveren.Client.Droid.Activities;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Web;

namespace Briveren.Client.Droid.Fragments
{
    public class ReferFriendFragment : BriverenFragmentBase
    {

		#region MemberVariables
		private TextView bonusForYouTextViewTextView;

		private TextView bonusForYourFriendTextView;

		private TextView bonusLimitsTextView;

		private Button sendReferralLinkButton;
		#endregion
		
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Views are looked up in OnViewCreated, once the inflated layout exists.
			return inflater.Inflate(Resource.Layout.ReferFriend, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			bonusForYouTextViewTextView = view.FindViewById<TextView>(Resource.Id.ReferFriend_BonusForYouTextView);
            sendReferralLinkButton = view.FindViewById<Button>(Resource.Id.ReferFriendsend_YourReferralLinkButton);
			sendReferralLinkButton.Click += sendReferralLinkButton_Click;
		}

		#region Events
		/// <summary>
		/// Looks up the account for the current session. If none is found, it shows an error toast
		/// and shares nothing.
		/// </summary>
		private void sendReferralLinkButton_Click(object sender, System.EventArgs e)
		{
			var account = BriverenRepositoryService.GetAccount(AppEnvironmentService.Instance.CurrentSession.AccounClientId);

			if (account == null)
			{
				Toast.MakeText(view.Context, this.GetString(Resource.String.Error_UpdateOperationFailed), ToastLength.Long).Show();
				return;
			}

			var referFriendLink = string.Format("https://app.tripreferral.example/r/{0}", account.AccountId.ToBase64UrlString());

			// ACTION_SEND with a plain-text type lets any app that accepts shared text receive the
			// link. CreateChooser shows a picker titled with the send-by-email string.
			var intent = new Intent(Intent.ActionSend);
            intent.SetType("text/plain");
            // Add data to the intent, the receiving app will decide
            // what to do with it.
            intent.PutExtra(Intent.ExtraText, referFriendLink);
            intent.PutExtra(Intent.ExtraSubject, this.GetString(Resource.String.ReferFriend_Subject) + " " + this.GetString(Resource.String.ReferFriend_50Kilometers));
            StartActivity(Intent.CreateChooser(intent, this.GetString(Resource.String.ReferFriend_SendByEmail)));
		}
		#endregion
	}
}
