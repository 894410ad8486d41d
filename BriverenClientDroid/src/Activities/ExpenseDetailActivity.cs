/*
 * Shows one expense through ExpenseDetailFragment and offers edit and delete from the action bar.
 * The expense id comes from the ExpenseId byte-array extra and is kept in a field so the menu
 * handlers can reuse it. Edit opens EditExpenseActivity with the same id. Delete asks for
 * confirmation and, on approval, moves the expense to trash and closes this screen.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Locations;

using Briveren.Client.Localization;
using Briveren.Client.Services.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Data.General;
using Briveren.Client.Data.Model;
using Briveren.Data.General;
using Android.Graphics.Drawables;
using Briveren.Client.Services;
using Briveren.Client.Droid.Services;
using Briveren.Client.Droid.UserControls;
using Android.Graphics.Drawables.Shapes;
using Briveren.Client.Droid.Fragments;

namespace Briveren.Client.Droid.Activities
{
	[Activity]
	public class ExpenseDetailActivity : AuthorizedActivityBase
	{

		/// <summary>
		/// Guid.Empty when no extra was given; both menu actions then act on that empty id.
		/// </summary>
		Guid expenseId;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			activityLabel = GetString (Resource.String.ExpenseDetail);

			if (!IsAuthorized)
				return;

			SetContentView (Resource.Layout.ExpenseDetailActivity);
			var guid = Intent.GetByteArrayExtra ("ExpenseId");
			if (guid != null)
				expenseId = new Guid (guid);
			var fragment = (ExpenseDetailFragment)FragmentManager.FindFragmentById (Resource.Id.ExpenseDetailFragment);
			fragment.ExpenseId = expenseId;
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			base.OnPrepareOptionsMenu (menu); 

			using (var inflater = new MenuInflater (this)) {
				inflater.Inflate (Resource.Menu.editDeleteMenu, menu);
				// Both icons are drawn from the glyph font; the delete icon is tinted red, while
				// the edit icon is given a null color.
				menu.FindItem (Resource.Id.action_edit).SetIcon (ClientUtil.GetIconFromFont ("\uE151", FontType.Glyphicons, 35, 4, null));
				menu.FindItem (Resource.Id.action_delete).SetIcon (ClientUtil.GetIconFromFont("\uE017", FontType.Glyphicons, 27, 11, Application.Context.Resources.GetColor(Resource.Color.red)));
			}

			return true;
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) {
			case Resource.Id.action_edit :
				{
					var intent = new Intent (this, typeof (EditExpenseActivity));
					// Written with ToByteArray, the form EditExpenseActivity reads back with new
					// Guid(byte[]).
					intent.PutExtra ("ExpenseId", expenseId.ToByteArray());

					this.StartActivity (intent);
					return true;
				}

			case Resource.Id.action_delete :
				{
					AlertDialog.Builder alert = new AlertDialog.Builder(this);
					alert.SetTitle (GetString (Resource.String.ExpenseDetailsDeleteHeaderText));
					alert.SetMessage (GetString (Resource.String.ExpenseDetailsDeleteMessageText));
					// Cancel only closes the dialog.
					alert.SetNegativeButton (GetString (Resource.String.ExpenseDetailsDeleteCancelText), (a,b) => {
						// Do nothing
					});
					// The screen finishes right after trashing, so the deleted expense is no
					// longer shown.
					alert.SetPositiveButton (GetString (Resource.String.ExpenseDetailsDeleteSubmitText), (a,b) => { 
						BriverenRepositoryService.MoveExpenseToTrash (expenseId);
						this.Finish ();
					});

					alert.Show();

					return true;
				}
			}
			return base.OnOptionsItemSelected (item);
		}
	}
}
