/*
 * Displays one attribute value as a list item: an icon text view drawn with the FontAwesome font
 * from the app assets, and a text view with the value's name.
 */
using System;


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
using Android.Net;

using Briveren.Client.Data.Model;
using Briveren.Client.Services.Services;
using Briveren.Client.Droid;
using Briveren.Data.General;

namespace Briveren.Client.Droid.UserControls
{
    class VehicleServicesViewControl : LinearLayout
    {
        /// <summary>
        /// Built in code with a null attribute set and the value to show; the value and its
        /// Attribute are both read here.
        /// </summary>
        public VehicleServicesViewControl(Android.Content.Context context, IAttributeSet attrs
                                    , AttributeValue attributeValue)
            : base(context, attrs)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.vehicleservicesviewitem, this);

            TextView textViewServiceTag = FindViewById<TextView>(Resource.Id.vehicleservicesviewitem_textview_servicetagname);
            TextView textView1 = FindViewById<TextView>(Resource.Id.global_iconlist_textview_icon);

            using (Typeface font = Typeface.CreateFromAsset(context.Assets, "fonts/FontAwesome.otf"))
            {
                textView1.Typeface = font;
            }

            // Both branches show the value's name; the format form differs only in turning a null
            // name into an empty string.
            string attTextValue;
            if (attributeValue.Attribute.AttributeType == AttributeType.Text)
            {
                attTextValue = attributeValue.Name;
            }
            else
            {
                attTextValue = string.Format("{0}", attributeValue.Name);
            }
            textViewServiceTag.Text = attTextValue;
        }

        protected VehicleServicesViewControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

    }
}
