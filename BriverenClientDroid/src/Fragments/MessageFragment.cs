/*
 * Shows a single message. The text comes from the "MessageText" argument; when there are no
 * arguments, or the string is null, empty or whitespace, the layout's own text is left in place.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Briveren.Client.Droid.Fragments
{
    public class MessageFragment : BriverenFragmentBase
	{
        public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.MessageFragment, container, false);

			TextView messageTextView = view.FindViewById<TextView> (Resource.Id.messageTextView);

			if (Arguments != null && !string.IsNullOrWhiteSpace (Arguments.GetString ("MessageText"))) {
				messageTextView.Text = Arguments.GetString ("MessageText");
			}

			return view;
		}
	}
}
