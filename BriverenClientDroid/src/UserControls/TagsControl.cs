/*
 * Shows the selected attribute value ids as TagControl chips in a FlowLayout, or a placeholder
 * text when none are set. The edit button opens a dialog with a TagsSelectorDialogContentControl
 * preloaded with the current ids. Apply, or the back key, copies the dialog's selection back and
 * rebuilds the chips, while Cancel discards it. The dialog field is created by btnEdit_Click and
 * read by the later handlers, so they depend on that click having run.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briveren.Data.General;
using Briveren.Client.Data.Model;
using Briveren.Client.Droid.Services;
using Briveren.Client.Services.Logging;
using Briveren.Client.Services.Services;
using CheckBox = Android.Widget.CheckBox;
using Environment = System.Environment;
using ImageView = Android.Widget.ImageView;
using TextView = Android.Widget.TextView;
using Log = Briveren.Client.Services.Logging.Log;

namespace Briveren.Client.Droid.UserControls
{
	public class TagsControl : LinearLayout
	{
		#region Public properties

		private int[] attributeValueIds;
		/// <summary>
		/// Every assignment rebuilds all chips through Refresh.
		/// </summary>
		public int[] AttributeValueIds
		{
			get
			{
				return attributeValueIds;
			}
			set
			{
				attributeValueIds = value;
				Refresh();
			}
		}

		/// <summary>
		/// Looks the button up again on each access.
		/// </summary>
		private Button btnEditTags
		{
			get
			{
				return FindViewById<Button>(Resource.Id.btnEditTags);
			}
		}

		private bool isReadOnly { get; set; }
		public bool IsReadOnly 
		{
			get
			{
				return isReadOnly;
			}
			set
			{
				isReadOnly = value;
				// Read-only only hides the edit button; Refresh does not read this flag.
				if (isReadOnly)
				{
					btnEditTags.Visibility = ViewStates.Gone;
				}
				else
				{
					btnEditTags.Visibility = ViewStates.Visible;
				}

				Refresh();
			}
		}
		#endregion

		#region Constructors

		public TagsControl(Context context, IAttributeSet attributes)
			: base(context, attributes)
		{
			// load content
			var layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
			layoutInflater.Inflate(Resource.Layout.TagsControl, this);

			btnEditTags.Click += btnEdit_Click;

			// Runs with no ids set, so the placeholder is shown at first.
			Refresh();
		}

		protected TagsControl(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		#endregion
			
		#region Private methods

		private void manageTagsLink_Click(object sender, EventArgs e)
		{
			SeamlessLogin.NavigateToWebPage(SeamlessNavigationOptions.Preferences);
		}

		private void Refresh()
		{
			var layToUpdate = FindViewById<FlowLayout>(Resource.Id.layFlowLayoutTags);
			// The chips are removed and created again from scratch on every call.
			layToUpdate.RemoveAllViews();

			var txtNoneSelected = FindViewById<TextView>(Resource.Id.txtNoneSelected);

			// A null or empty array shows the placeholder and hides the flow layout.
			if (AttributeValueIds == null || AttributeValueIds.Count() == 0)
			{
				layToUpdate.Visibility = ViewStates.Gone;
				txtNoneSelected.Visibility = ViewStates.Visible;
				return;
			}
			else
			{
				layToUpdate.Visibility = ViewStates.Visible;
				txtNoneSelected.Visibility = ViewStates.Gone;
			}

			foreach (var attributeValueId in AttributeValueIds)
			{
				TagControl control = null;
				// An id that fails to load is logged and skipped, and the remaining ids are still
				// added.
				try
				{
					control = new TagControl(Context, null, BriverenRepositoryService.GetAttributeValue(attributeValueId));
					layToUpdate.AddView(control);
				}
				catch (Exception ex)
				{
					Log.Error(ex);
				}
			}
		}			

		private void btnEdit_Click(object sender, EventArgs e)
		{
			// With no tag attributes at all, a plain notice is shown and no selector dialog opens.
			if (!BriverenRepositoryService.GetAvailableTagAttributes().Any())
			{
				var alertDialog = new AlertDialog.Builder(Context).Create();
				alertDialog.SetTitle(Context.GetString(Resource.String.Tags));
				alertDialog.SetMessage(Context.GetString(Resource.String.NoAvailableTags));
				alertDialog.SetButton(Context.GetString(Resource.String.OK), (ev, args) => { });
				alertDialog.Show();
				return;
			}

			dialog = new Dialog(Context) { };
			dialog.SetContentView (Resource.Layout.TagsSelectorDialog);
			dialog.SetCanceledOnTouchOutside(true);
			dialog.SetTitle (Context.GetString(Resource.String.Tags));
			dialog.SetCancelable(true);

			//set up selection
			var tagsControl = (TagsSelectorDialogContentControl)dialog.FindViewById(Resource.Id.tagsControl);
			// Preselects the current ids in the dialog's checkboxes.
			tagsControl.SelectedAttributeValuIds = this.AttributeValueIds;
				
			//set up button
			var btnApply = (Button)dialog.FindViewById(Resource.Id.btnApply);
			btnApply.Click += new EventHandler(btnApply_Click);

			var btnCancel = (Button)dialog.FindViewById(Resource.Id.btnCancel);
			btnCancel.Click += new EventHandler(btnCancel_Click);

			dialog.KeyPress += new EventHandler<Android.Content.DialogKeyEventArgs>(dialog_KeyPress);

			dialog.Show ();
		}

		// save button was clicked.. 
		private void btnApply_Click(object sender, EventArgs e) 
		{
			var tagsControl = (TagsSelectorDialogContentControl)dialog.FindViewById(Resource.Id.tagsControl);
			// The selection is read before the dialog is cancelled; assigning it already calls
			// Refresh once.
			AttributeValueIds = tagsControl.SelectedAttributeValuIds;

			dialog.Cancel();
			Refresh();
		}

		private Dialog dialog;

		private Button clearSelectionButton;

		private void clearSelectionButton_Click(object sender, EventArgs e)
		{
			var tagsControl = ((TagsSelectorDialogContentControl)dialog.FindViewById(Resource.Id.tagsControl));
			tagsControl.SelectedAttributeValuIds = null;
			tagsControl.RefreshItems();
			clearSelectionButton.Visibility = ViewStates.Gone;
		}

		void dialog_KeyPress (object sender, DialogKeyEventArgs e)
		{
			if(e.KeyCode == Keycode.Back)
			{
				// Back keeps the choice instead of discarding it; the handler ignores its null
				// arguments.
				btnApply_Click(null, null);
			}
		}

		//close button was clicked.. 
		private void btnCancel_Click(object sender, EventArgs e) 
		{
			// Closes without touching AttributeValueIds.
			dialog.Cancel();
		}			

		#endregion
	}		
}
