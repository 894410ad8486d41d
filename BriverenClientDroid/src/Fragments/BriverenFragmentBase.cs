/*
 * Base class for the app's fragments. It stores the fragment's root view in a public field on each
 * pause, and when destroyed with a stored view it casts that view to ViewGroup and prepares lists
 * for its descendants.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Briveren.Client.Data.Model;
using Briveren.Client.Droid.Activities;
using Briveren.Client.Droid.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Data.Tracking;
using System.Collections.Generic;

namespace Briveren.Client.Droid.Fragments
{
    public class BriverenFragmentBase : Android.App.Fragment
    {
        public View view = null;

        public override void OnPause()
        {
            base.OnPause();
            // Refreshed at every pause, so OnDestroy sees the view as it was at the last pause.
            view = View as View;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            if (view != null)
            {
                List<View> viewsTotal = new List<Android.Views.View>();
                List<ViewGroup> viewGroups = new List<Android.Views.ViewGroup>();

                // The stored root must be a ViewGroup, otherwise this cast throws.
                ViewGroup viewGroup = (ViewGroup)view;
            }
        }

        /// <summary>
        /// Depth-first walk that adds each nested ViewGroup to viewGroups and recurses into it, and
        /// adds every other child to views. The starting container itself is not added. For
        /// example, a container holding one LinearLayout with two TextViews yields that
        /// LinearLayout in viewGroups and both TextViews in views.
        /// </summary>
        private void FillAllSubViews(ViewGroup fromContainer, List<View> views, List<ViewGroup> viewGroups)
        {
            for (int i = 0; i < fromContainer.ChildCount; i++)
            {
                var child = fromContainer.GetChildAt(i);
                if (child is ViewGroup)
                {
                    ViewGroup vg = child as ViewGroup;
                    viewGroups.Add(vg);
                    FillAllSubViews(vg, views, viewGroups);
                }
                else
                {
                    views.Add(child);
                }
            }
        }
    }
}
