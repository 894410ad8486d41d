/*
 * Spinner entry for a Permission value. ToString returns the title string resource and Subtitle
 * returns the matching description, with Friends and FriendsOfFriends handled and any other value
 * giving an empty string.
 */
using System;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Views;
using Android.Content;
using Briveren.Data.General;
using Android.App;

namespace Briveren.Client.Droid.UserControls
{
	public class LocationVisibilitySpinnerItem : TwoRowSpinnerItemBase
	{
		#region Public members

		/// <summary>
		/// Chooses both texts. Both are read from the application context each time they are asked
		/// for.
		/// </summary>
		public Permission Permission { get; set; }

		#endregion

		#region Public methods

		public override String ToString()
		{
			switch (Permission)
			{
				case Permission.Friends:
					return Application.Context.GetString(Resource.String.Friends);
				case Permission.FriendsOfFriends:
					return Application.Context.GetString(Resource.String.FriendsOfFriends);
			}
			return String.Empty;
		}

		public override string Subtitle
		{
			get
			{
				switch (Permission)
				{
					case Permission.Friends:
						return Application.Context.GetString(Resource.String.FriendsDesc);
					case Permission.FriendsOfFriends:
						return Application.Context.GetString(Resource.String.FriendsOfFriendsDesc);
				}

				return string.Empty;
			}
		}
			
		#endregion
	}
}
