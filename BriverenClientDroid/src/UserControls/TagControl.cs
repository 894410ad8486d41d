/*
 * Builds one tag chip from an AttributeValue: it inflates the TagControl layout and sets the glyph
 * text view's typeface from a font asset. The label is the value name for Boolean attributes, and
 * "Attribute:Value" otherwise.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Views;
using Briveren.Client.Data.Model;
using Briveren.Data.General;
using Android.Graphics;

namespace Briveren.Client.Droid.UserControls
{
	public class TagControl : LinearLayout
	{
		public TagControl(Context context, IAttributeSet attrs, AttributeValue attributeValue) : base(context, attrs)
		{
			// load content
			var layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
			layoutInflater.Inflate(Resource.Layout.TagControl, this);

			var txtName = FindViewById<TextView>(Resource.Id.txtName);
			var imageView = FindViewById<TextView>(Resource.Id.AttributeValueGlyph);

			using (var typeface = Typeface.CreateFromAsset(context.Assets, "fonts/FontAwesome.otf"))
			{
				imageView.Typeface = typeface;
			}

			string nameToSet;
			// Example: a non-Boolean attribute "Color" with value "Red" shows "Color:Red"; a
			// Boolean attribute shows only its value name.
			if (attributeValue.Attribute.AttributeType == AttributeType.Boolean)
				nameToSet = attributeValue.Name;
			else
				nameToSet = string.Format("{0}:{1}", attributeValue.Attribute.Name, attributeValue.Name);
			txtName.Text = nameToSet;
		}

		protected TagControl(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}
	}
}
