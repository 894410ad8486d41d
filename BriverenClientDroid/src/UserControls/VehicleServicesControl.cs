/*
 * A layout control that shows the selected service attribute values as small items in a flow
 * layout and lets the user change them in a dialog. Setting AttributeValueIds stores the ids and
 * rebuilds the list through Refresh, which shows a no-services text when there are none. The edit
 * button opens a dialog holding a VehicleServicesDialogContentControl preloaded with the current
 * ids. OK or the Back key copies its selection back into AttributeValueIds, while Cancel closes it
 * without changes. IsReadOnly hides or shows the edit button.
 */
using System;
using System.Linq;
using System.Text;


using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Text;
using Android.Views.Animations;

using Briveren.Client.Data.Model;
using Briveren.Client.Services.Services;
using Briveren.Client.Droid;
using Briveren.Client.Services.Logging;


namespace Briveren.Client.Droid.UserControls
{
    class VehicleServicesControl : LinearLayout
    {
        /// <summary>
        /// Looked up in the inflated layout on each access, so it works only after the constructor
        /// has inflated the layout.
        /// </summary>
        Button btnEditTags
        {
            get
            {
                return FindViewById<Button>(Resource.Id.vehicleServicesControl_buttonEdit);
            }
        }

        public VehicleServicesControl(Android.Content.Context context, IAttributeSet attributes)
            : base(context, attributes)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.vehicleServicesControl, this);

            btnEditTags.Click += new EventHandler(btnEdit_Click);

            // No ids are set yet, so this first refresh shows the no-services text.
            this.Refresh();
        }

        protected VehicleServicesControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        void manageTagsLink_Click(object sender, EventArgs e)
        {
            Services.SeamlessLogin.NavigateToWebPage(Briveren.Data.General.SeamlessNavigationOptions.Settings);
        }

        /// <summary>
        /// Rebuilds the list from scratch, and a null id array is handled the same way as an empty
        /// one.
        /// </summary>
        void Refresh()
        {
            FlowLayout flowLayout = FindViewById<FlowLayout>(Resource.Id.flowLayoutVehicleServices);
            flowLayout.RemoveAllViews();

            TextView textViewNoServicesSelected = FindViewById<TextView>(Resource.Id.textViewVehicleNoServices);

            if (this.AttributeValueIds == null || this.AttributeValueIds.Count() == 0)
            {
                flowLayout.Visibility = ViewStates.Gone;
                textViewNoServicesSelected.Visibility = ViewStates.Visible;
                return;
            }
            else
            {
                flowLayout.Visibility = ViewStates.Visible;
                textViewNoServicesSelected.Visibility = ViewStates.Gone;
            }

            foreach (int id in this.AttributeValueIds)
            {
                VehicleServicesViewControl attributeControl = null;
                // If one item fails to build, for example because its id lookup fails, the error
                // is logged and only that item is left out.
                try
                {
                    attributeControl = new VehicleServicesViewControl(
                        this.Context, null
                        , BriverenRepositoryService.GetAttributeValue(id));
                    flowLayout.AddView(attributeControl);
                }
                catch (Exception ex)
                {
                    Briveren.Client.Services.Logging.Log.Error(ex);
                }
            }
        }

       

        bool isReadOnly;
        public bool IsReadOnly
        {
            get
            {
                return this.isReadOnly;
            }
            set
            {
                this.isReadOnly = value;
                // Read-only mode only hides the edit button; the list is still rebuilt.
                if (this.isReadOnly == true)
                {
                    btnEditTags.Visibility = ViewStates.Gone;
                }
                else
                {
                    btnEditTags.Visibility = ViewStates.Visible;
                }

                this.Refresh();
            }
        }

        int[] attributeValueIds;

        public int[] AttributeValueIds
        {
            get
            {
                return this.attributeValueIds;
            }
            set
            {
                this.attributeValueIds = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// When no tag attributes are available, only an informational alert is shown. Otherwise
        /// each click creates a new dialog and keeps it in the dialog field, where the apply and
        /// cancel handlers find it.
        /// </summary>
        void btnEdit_Click(object sender, EventArgs e)
        {
            var tags = BriverenRepositoryService.GetAvailableTagAttributes();
            if (!tags.Any())
            {
                var alert = new AlertDialog.Builder(this.Context).Create();
                alert.SetTitle(this.Context.GetString(Resource.String.registertrip_addservices_empty_title));
                alert.SetMessage(this.Context.GetString(Resource.String.registertrip_addservices_empty_content));
                alert.SetButton(this.Context.GetString(Resource.String.global_alertdialog_ok), (sendere, ev) =>
                {
                    return;
                });
                alert.Show();
                return;
            }
            
            this.dialog = new Dialog(this.Context);
            this.dialog.SetContentView(Resource.Layout.vehicleServicesDialog);
            this.dialog.SetCanceledOnTouchOutside(true);

            this.dialog.SetTitle("Choose services");
            this.dialog.SetCancelable(true);

            VehicleServicesDialogContentControl dialogContent = (VehicleServicesDialogContentControl)this.dialog.FindViewById(Resource.Id.vehicleServicesDialogContentControl);
            // The content control built its checkboxes in its constructor when the dialog's layout
            // was set, so the current ids can tick them here.
            dialogContent.SelectedAttributeValuIds = this.attributeValueIds;

            Button btnOK = (Button)this.dialog.FindViewById(Resource.Id.vehicleServicesDialogButtonOK);
            btnOK.Click += new EventHandler(btnApply_Click);

            Button btnCancel = (Button)this.dialog.FindViewById(Resource.Id.vehicleServicesDialogButtonCancel);
            btnCancel.Click += new EventHandler(btnCancel_Click);

            this.dialog.KeyPress += new EventHandler<DialogKeyEventArgs>(dialog_KeyPress);

            this.dialog.Show();
        }

        void clearSelectionButton_Click(object sender, EventArgs e)
        {
            VehicleServicesDialogContentControl dialogContent = (VehicleServicesDialogContentControl)this.dialog.FindViewById(Resource.Id.vehicleServicesDialogContentControl);
            dialogContent.SelectedAttributeValuIds = null;
            dialogContent.RefreshItems();
            clearSelectionButton.Visibility = ViewStates.Gone;
        }

        void dialog_KeyPress(object sender, DialogKeyEventArgs e)
        {
            // Back applies the current ticks, just as OK does, instead of discarding them.
            if (e.KeyCode == Keycode.Back)
            {
                btnApply_Click(null, null);
            }
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            // Closing with Cancel leaves AttributeValueIds unchanged.
            this.dialog.Cancel();
        }

        void btnApply_Click(object sender, EventArgs e)
        {
            // Reads the ticked ids from the dialog content and stores them. The setter already
            // calls Refresh, so the list is rebuilt twice before and after the dialog closes.
            VehicleServicesDialogContentControl dialogContent = (VehicleServicesDialogContentControl)this.dialog.FindViewById(Resource.Id.vehicleServicesDialogContentControl);
            this.AttributeValueIds = dialogContent.SelectedAttributeValuIds;
            this.dialog.Cancel();
            this.Refresh();
        }

        Button clearSelectionButton;
        Dialog dialog;
    }
}
