// Stand-in for Android.App.Fragment, FragmentManager and FragmentTransaction (Mono.Android): a
// fragment follows its activity's lifecycle; transactions run on the UI queue like Android's.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Fragment : Java.Lang.Object
    {
        internal const int StateNone = 0;
        internal const int StateCreated = 1;
        internal const int StateStarted = 2;
        internal const int StateResumed = 3;

        internal int state = StateNone;

        public Fragment()
        {
        }

        /// <summary>
        /// Ignores the handle and ownership here; Mono.Android passes them on to Java.Lang.Object
        /// to wrap the existing Java instance.
        /// </summary>
        public Fragment(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public Activity Activity { get; internal set; }

        public Context Context { get { return Activity; } }

        public View View { get; internal set; }

        public Bundle Arguments { get; set; }

        public int Id { get; internal set; }

        public string Tag { get; internal set; }

        internal int ContainerId { get; set; }

        public bool IsAdded { get { return Activity != null && state > StateNone; } }

        public bool IsVisible { get { return IsAdded && !IsHidden && View != null; } }

        public bool IsHidden { get; internal set; }

        /// <summary>
        /// True whenever the fragment has no activity here; Android reports true only after a
        /// transaction has detached the fragment.
        /// </summary>
        public bool IsDetached { get { return Activity == null; } }

        public bool IsRemoving { get; internal set; }

        public bool HasOptionsMenu { get; private set; }

        public FragmentManager FragmentManager { get { return Activity == null ? null : Activity.FragmentManager; } }

        /// <summary>
        /// Gives the system resources whether the fragment is attached or not; Android returns the
        /// hosting activity's resources and throws when the fragment is not attached.
        /// </summary>
        public Android.Content.Res.Resources Resources { get { return Android.Content.Res.Resources.System; } }

        public LayoutInflater LayoutInflater { get { return new LayoutInflater(Activity); } }

        public void SetHasOptionsMenu(bool hasMenu)
        {
            HasOptionsMenu = hasMenu;
            if (Activity != null)
            {
                Activity.InvalidateOptionsMenu();
            }
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public string GetString(int resId, params Java.Lang.Object[] formatArgs)
        {
            return Resources.GetString(resId, formatArgs);
        }

        public void StartActivity(Intent intent)
        {
            Activity.StartActivity(intent);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            // Passes requestCode to the activity unchanged; Android's fragment version marks the
            // request so that the result comes back to this fragment's OnActivityResult.
            Activity.StartActivityForResult(intent, requestCode);
        }

        #region Lifecycle

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnViewStateRestored(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual void OnPrepareOptionsMenu(IMenu menu)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Brings the fragment up or down to the given state, in Android's order.
        /// </summary>
        internal void MoveToState(int newState, ViewGroup container)
        {
            while (state < newState)
            {
                switch (state)
                {
                    case StateNone:
                        // Every callback gets a null Bundle here and there is no OnAttach step;
                        // Android calls onAttach first and passes any saved state.
                        OnCreate(null);
                        var inflater = new LayoutInflater(Activity);
                        View = OnCreateView(inflater, container, null);
                        if (View != null)
                        {
                            if (container != null && View.Parent == null)
                            {
                                container.AddView(View);
                            }
                            OnViewCreated(View, null);
                        }
                        OnActivityCreated(null);
                        if (View != null)
                        {
                            OnViewStateRestored(null);
                        }
                        state = StateCreated;
                        break;
                    case StateCreated:
                        state = StateStarted;
                        OnStart();
                        break;
                    case StateStarted:
                        state = StateResumed;
                        OnResume();
                        break;
                }
            }
            while (state > newState)
            {
                switch (state)
                {
                    case StateResumed:
                        state = StateStarted;
                        OnPause();
                        break;
                    case StateStarted:
                        state = StateCreated;
                        OnStop();
                        break;
                    case StateCreated:
                        if (View != null)
                        {
                            var parent = View.Parent as ViewGroup;
                            if (parent != null)
                            {
                                parent.RemoveView(View);
                            }
                        }
                        // No OnDestroyView or OnDetach here; Android calls onDestroyView before it
                        // drops the view and onDetach after onDestroy.
                        OnDestroy();
                        state = StateNone;
                        View = null;
                        break;
                }
            }
        }

        internal virtual void Showing()
        {
        }

        internal virtual void Hiding()
        {
        }

        public static Fragment Instantiate(Context context, string fname)
        {
            return Instantiate(context, fname, null);
        }

        /// <summary>
        /// Creates the fragment class of that name (a .NET full name, as Java.Lang.Class gives it)
        /// with its arguments.
        /// </summary>
        public static Fragment Instantiate(Context context, string fname, Bundle args)
        {
            var type = ActivityThread.FindType(fname);
            var fragment = (Fragment)Activator.CreateInstance(type);
            fragment.Arguments = args;
            return fragment;
        }
    }

    public class DialogFragment : Fragment
    {
        private Dialog dialog;

        public Dialog Dialog { get { return dialog; } }

        public bool Cancelable { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog(Activity);
        }

        public virtual void Show(FragmentManager manager, string tag)
        {
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual void Dismiss()
        {
            if (dialog != null)
            {
                dialog.Dismiss();
            }
            if (FragmentManager != null)
            {
                FragmentManager.BeginTransaction().Remove(this).Commit();
            }
        }

        internal override void Showing()
        {
            dialog = OnCreateDialog(null);
            if (View != null && dialog != null && dialog.ContentView == null)
            {
                dialog.SetContentView(View);
            }
            if (dialog != null)
            {
                var shown = dialog;
                shown.SetCancelable(Cancelable);
                shown.DismissEvent += (s, e) => DialogDismissed(shown);
                shown.Show();
            }
        }

        /// <summary>
        /// The dialog went away (a button, an item, back): the fragment hears it and is removed,
        /// as Android's DialogFragment does.
        /// </summary>
        private void DialogDismissed(Dialog shown)
        {
            if (IsRemoving || !IsAdded)
            {
                return;
            }
            FragmentManager.BeginTransaction().Remove(this).Commit();
        }

        internal override void Hiding()
        {
            if (dialog != null && dialog.IsShowing)
            {
                dialog.Dismiss();
            }
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly Activity activity;
        private readonly List<Fragment> added = new List<Fragment>();
        private readonly List<Action> pending = new List<Action>();

        internal FragmentManager(Activity activity)
        {
            this.activity = activity;
        }

        internal IEnumerable<Fragment> Added { get { return added.ToList(); } }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        public Fragment FindFragmentById(int id)
        {
            return added.LastOrDefault(f => f.Id == id || f.ContainerId == id);
        }

        public bool ExecutePendingTransactions()
        {
            List<Action> work;
            lock (pending)
            {
                work = pending.ToList();
                pending.Clear();
            }
            foreach (var action in work)
            {
                action();
            }
            return work.Count > 0;
        }

        internal void Schedule(Action action)
        {
            lock (pending)
            {
                pending.Add(action);
            }
            new Handler(Looper.MainLooper).Post(() => ExecutePendingTransactions());
        }

        private int TargetState
        {
            get
            {
                switch (activity.LifecycleState)
                {
                    case Activity.State.Resumed: return Fragment.StateResumed;
                    case Activity.State.Started:
                    case Activity.State.Paused: return Fragment.StateStarted;
                    case Activity.State.Created:
                    case Activity.State.Stopped: return Fragment.StateCreated;
                    default: return Fragment.StateNone;
                }
            }
        }

        /// <summary>
        /// Adds a fragment now (for a &lt;fragment&gt; element in an inflated layout).
        /// </summary>
        internal void AddInflated(Fragment fragment, int id, string tag, ViewGroup container)
        {
            fragment.Activity = activity;
            fragment.Id = id;
            fragment.Tag = tag;
            added.Add(fragment);
            fragment.MoveToState(Math.Max(Fragment.StateCreated, TargetState), container);
            activity.InvalidateOptionsMenu();
        }

        internal void DoAdd(Fragment fragment, int containerId, string tag)
        {
            fragment.Activity = activity;
            fragment.ContainerId = containerId;
            fragment.Id = containerId;
            fragment.Tag = tag;
            fragment.IsRemoving = false;
            // A fragment that is already added goes into the list a second time here; Android
            // throws an IllegalStateException instead.
            added.Add(fragment);
            var container = containerId == 0 ? null : activity.FindViewById(containerId) as ViewGroup;
            fragment.MoveToState(Math.Max(Fragment.StateCreated, TargetState), container);
            fragment.Showing();
            activity.InvalidateOptionsMenu();
        }

        internal void DoRemove(Fragment fragment)
        {
            if (!added.Contains(fragment))
            {
                return;
            }
            fragment.IsRemoving = true;
            fragment.Hiding();
            fragment.MoveToState(Fragment.StateNone, null);
            added.Remove(fragment);
            fragment.Activity = null;
            activity.InvalidateOptionsMenu();
        }

        internal void DoHide(Fragment fragment, bool hidden)
        {
            // No OnHiddenChanged call here; Android tells the fragment about the change through
            // onHiddenChanged.
            fragment.IsHidden = hidden;
            if (fragment.View != null)
            {
                fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// Moves every added fragment to the activity's state.
        /// </summary>
        internal void MoveToState(int state)
        {
            foreach (var fragment in added.ToList())
            {
                fragment.MoveToState(state, null);
            }
            if (state == Fragment.StateNone)
            {
                added.Clear();
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<Action> operations = new List<Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            return Add(containerViewId, fragment, null);
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            operations.Add(() => manager.DoAdd(fragment, containerViewId, tag));
            return this;
        }

        public FragmentTransaction Add(Fragment fragment, string tag)
        {
            return Add(0, fragment, tag);
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            return Replace(containerViewId, fragment, null);
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            operations.Add(() =>
            {
                foreach (var old in manager.Added.Where(f => f.ContainerId == containerViewId && f != fragment).ToList())
                {
                    manager.DoRemove(old);
                }
                manager.DoAdd(fragment, containerViewId, tag);
            });
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            operations.Add(() => manager.DoRemove(fragment));
            return this;
        }

        public FragmentTransaction Show(Fragment fragment)
        {
            operations.Add(() => manager.DoHide(fragment, false));
            return this;
        }

        public FragmentTransaction Hide(Fragment fragment)
        {
            operations.Add(() => manager.DoHide(fragment, true));
            return this;
        }

        public FragmentTransaction Attach(Fragment fragment)
        {
            // Does nothing here; Android attaches a detached fragment again and rebuilds its view.
            return this;
        }

        public int Commit()
        {
            // No check of saved state here; Android throws when a transaction is committed after
            // the activity has saved its state.
            var work = operations.ToList();
            manager.Schedule(() => work.ForEach(operation => operation()));
            // Always 0 here; Android returns the back stack entry's identifier, or a negative
            // number when the transaction is not added to the back stack.
            return 0;
        }

        /// <summary>
        /// Runs the operations now (for transactions the framework commits itself).
        /// </summary>
        internal void CommitNow()
        {
            foreach (var operation in operations)
            {
                operation();
            }
            operations.Clear();
        }
    }
}
