/*
 * Displays the name of a Place in a text view from its own inflated layout; LocationControl
 * assigns Place on it when a saved place matches. Both constructors inflate the same layout, so
 * the view exists whichever way the control is created.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Briveren.Client.Data.Model;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Db;
using Briveren.Client.Services.Services;
using Briveren.Data.Tracking;
using Briveren.Web;
using Briveren.Client.Droid.Activities;

using Java.Lang;

namespace Briveren.Client.Droid.UserControls
{
    public class PlaceControl : LinearLayout
    {
        private Place place;
        /// <summary>
        /// Looked up on each access and may be null if the layout lacks the view, which the Place
        /// setter checks.
        /// </summary>
        private TextView PlaceFromTextView
        {
            get
            {
                return FindViewById<TextView> (Resource.Id.placeFromTextView);
            }
        }

        public Place Place
        {
            get
            {
                return place;
            }
            set
            {
                place = value;

                // Assigning null stores null but leaves the previously shown name on screen.
                if (place != null)
                {
                    TextView placeTextView = PlaceFromTextView;
                    if (placeTextView != null)
                        placeTextView.Text = place.Name;
                }
            }
        }

        protected PlaceControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base (javaReference, transfer)
        {
            // This constructor receives no Context, so the inflater comes from
            // AuthorizedActivityBase.BaseActivity, which must be set when the runtime creates the
            // control through its JNI handle.
            LayoutInflater inflater = (LayoutInflater)AuthorizedActivityBase.BaseActivity.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.PlaceControl, this);
        }

        #region gen code
        public PlaceControl(Context context, IAttributeSet attrs) : base (context, attrs)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.PlaceControl, this);
        }
        #endregion
    }
}
