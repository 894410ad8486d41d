/*
 * Base for layouts that follow the host activity's pause, resume and destroy events. The
 * constructor requires the context to be an AuthorizedActivityBase and subscribes the subclass's
 * OnPause and OnResume plus private handlers that keep IsInBackground up to date. OnDestroy
 * removes every subscription.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Briveren.Client.Droid.Activities;

namespace Briveren.Client.Droid.UserControls
{
	public abstract class PausableControlBase : LinearLayout
	{
		#region Private members

		private AuthorizedActivityBase activity;

		#endregion

		#region Private methods

		protected abstract void OnPause();

		protected abstract void OnResume();

		#endregion

		#region Protected properties

		protected bool IsInBackground { get; set; }

		#endregion

		#region Constructors

		protected PausableControlBase(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			activity = context as AuthorizedActivityBase;
			// Handlers run in the order added, so inside a subclass's OnResume IsInBackground
			// still reads true, and inside OnPause it still reads false.
			activity.OnBaseActivityResume += OnResume;
			activity.OnBaseActivityResume += OnResumeInternal;
			activity.OnBaseActivityPause += OnPause;
			activity.OnBaseActivityPause += OnPauseInternal;
			activity.OnBaseActivityDestroy += OnDestroy;
		}

		private void OnResumeInternal()
		{
			IsInBackground = false;
		}

		private void OnPauseInternal()
		{
			IsInBackground = true;
		}

		/// <summary>
		/// This path subscribes to nothing and leaves activity null.
		/// </summary>
		protected PausableControlBase(IntPtr javaReference, JniHandleOwnership transfer)
			: base (javaReference, transfer)
		{
		}

		/// <summary>
		/// An override must call this base method, or the activity keeps references to this
		/// control.
		/// </summary>
		protected virtual void OnDestroy()
		{
			activity.OnBaseActivityResume -= OnResume;
			activity.OnBaseActivityResume -= OnResumeInternal;
			activity.OnBaseActivityPause -= OnPause;
			activity.OnBaseActivityPause -= OnPauseInternal;
			activity.OnBaseActivityDestroy -= OnDestroy;
		}

		#endregion
	}
}
