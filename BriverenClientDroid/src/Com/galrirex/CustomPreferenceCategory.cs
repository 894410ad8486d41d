/*
 * Preference category whose header title is drawn in the RGB color 51, 181, 229. The three
 * constructors pass straight through to PreferenceCategory, so it can be built from code or
 * inflated from XML.
 */
using Android.Preferences;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Graphics;
using Android.Widget;

namespace com.galrirex
{
	public class CustomPreferenceCategory : PreferenceCategory
	{
		public CustomPreferenceCategory(Context context) : base(context)
		{
		}

		public CustomPreferenceCategory(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public CustomPreferenceCategory(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		protected override View OnCreateView(global::Android.Views.ViewGroup parent)
		{
			// Assumes the base view is a TextView; any other view type would throw
			// InvalidCastException.
			var titleView = (TextView) base.OnCreateView(parent);
			titleView.SetTextColor(new Color(51, 181, 229));
			return titleView;
		}
	}
}
