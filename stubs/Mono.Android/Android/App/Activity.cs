// Stand-in for Android.App.Activity (Mono.Android): a screen. The device (ActivityThread) calls
// its lifecycle in Android's order; its content, options menu, action bar, fragments and dialogs
// are kept so the device host can show and operate them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public class Activity : ContextThemeWrapper
    {
        internal enum State
        {
            Initialized,
            Created,
            Started,
            Resumed,
            Paused,
            Stopped,
            Destroyed
        }

        private readonly Dictionary<int, Dialog> managedDialogs = new Dictionary<int, Dialog>();
        private IMenu optionsMenu;
        private ActionBar actionBar;
        private FragmentManager fragmentManager;
        private Window window;
        private string title;

        public Activity()
        {
        }

        public Activity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        internal State LifecycleState { get; set; }

        internal Activity ResultTo { get; set; }

        internal int RequestCode { get; set; } = -1;

        internal Result ResultCode { get; private set; }

        internal Intent ResultData { get; private set; }

        /// <summary>
        /// The root of the activity's views (what SetContentView put there).
        /// </summary>
        public ViewGroup ContentRoot { get; private set; }

        public Intent Intent { get; set; }

        public bool IsFinishing { get; internal set; }

        public Application Application { get { return ActivityThread.Application; } }

        public virtual bool HasWindowFocus { get { return LifecycleState == State.Resumed; } }

        public virtual string Title
        {
            get { return title; }
            set { title = value; }
        }

        public void SetTitle(int titleId)
        {
            Title = GetString(titleId);
        }

        public virtual LayoutInflater LayoutInflater { get { return new LayoutInflater(this); } }

        public virtual MenuInflater MenuInflater { get { return new MenuInflater(this); } }

        public virtual Window Window { get { return window ?? (window = new Window(this)); } }

        public virtual ActionBar ActionBar { get { return actionBar ?? (actionBar = new ActionBar(this)); } }

        public virtual FragmentManager FragmentManager { get { return fragmentManager ?? (fragmentManager = new FragmentManager(this)); } }

        internal IEnumerable<Fragment> Fragments { get { return fragmentManager == null ? Enumerable.Empty<Fragment>() : fragmentManager.Added; } }

        public override Context ApplicationContext { get { return ActivityThread.Application; } }

        #region Lifecycle

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            LifecycleState = State.Created;
            OnCreate(savedInstanceState);
        }

        internal void PerformStart()
        {
            LifecycleState = State.Started;
            OnStart();
            FragmentManager.MoveToState(Fragment.StateStarted);
        }

        internal void PerformResume()
        {
            LifecycleState = State.Resumed;
            OnResume();
            FragmentManager.MoveToState(Fragment.StateResumed);
        }

        internal void PerformPause()
        {
            FragmentManager.MoveToState(Fragment.StateStarted);
            LifecycleState = State.Paused;
            OnPause();
        }

        internal void PerformStop()
        {
            FragmentManager.MoveToState(Fragment.StateCreated);
            LifecycleState = State.Stopped;
            OnStop();
        }

        internal void PerformDestroy()
        {
            FragmentManager.MoveToState(Fragment.StateNone);
            foreach (var dialog in managedDialogs.Values.ToList())
            {
                dialog.Dismiss();
            }
            LifecycleState = State.Destroyed;
            OnDestroy();
        }

        internal void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        #endregion

        #region Content

        public virtual void SetContentView(int layoutResID)
        {
            SetContentView(LayoutInflater.Inflate(layoutResID, null));
        }

        public virtual void SetContentView(View view)
        {
            var root = new Android.Widget.FrameLayout(this);
            root.Id = Android.Resource.Id.Content;
            root.AddView(view);
            ContentRoot = root;
        }

        /// <summary>
        /// The layout parameters are ignored here, while Android applies them to the view it adds
        /// as content.
        /// </summary>
        public virtual void SetContentView(View view, ViewGroup.LayoutParams layoutParams)
        {
            SetContentView(view);
        }

        public virtual View FindViewById(int id)
        {
            return ContentRoot == null ? null : ContentRoot.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        /// <summary>
        /// Applies no theme, since the body is empty, unlike Android, which sets the activity's
        /// theme from the resource id.
        /// </summary>
        public virtual void SetTheme(int resid)
        {
        }

        /// <summary>
        /// Always returns true and turns no feature on, unlike Android, which returns whether the
        /// feature is supported and throws when it is called after the content has been set.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            return true;
        }

        /// <summary>
        /// The body is empty, so no progress indicator is shown or hidden, unlike Android.
        /// </summary>
        public void SetProgressBarIndeterminateVisibility(bool visible)
        {
        }

        #endregion

        #region Navigation

        public virtual void Finish()
        {
            ActivityThread.Finish(this);
        }

        public override void StartActivity(Intent intent)
        {
            ActivityThread.StartActivity(this, intent, -1);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            ActivityThread.StartActivity(this, intent, requestCode);
        }

        public void StartActivityForResult(Type activityType, int requestCode)
        {
            StartActivityForResult(new Intent(this, activityType), requestCode);
        }

        /// <summary>
        /// The device has no home screen or other task to show: the app's task stays as it is,
        /// and what the app does next (e.g. Finish) decides the screen.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            return true;
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        /// <summary>
        /// Runs the action now when called on the UI thread, otherwise posts it to the UI queue.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                new Handler(Looper.MainLooper).Post(action);
            }
        }

        #endregion

        #region Options menu

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnPrepareOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void InvalidateOptionsMenu()
        {
            optionsMenu = null;
        }

        /// <summary>
        /// The options menu as the activity and its fragments build it (built on first use).
        /// </summary>
        public IMenu OptionsMenu
        {
            get
            {
                if (optionsMenu == null)
                {
                    var menu = new Menu(this);
                    bool show = OnCreateOptionsMenu(menu);
                    foreach (var fragment in Fragments.Where(f => f.HasOptionsMenu && f.IsAdded).ToList())
                    {
                        fragment.OnCreateOptionsMenu(menu, MenuInflater);
                    }
                    // The value OnPrepareOptionsMenu returns is ignored here, while Android does
                    // not show the menu when it returns false.
                    OnPrepareOptionsMenu(menu);
                    foreach (var fragment in Fragments.Where(f => f.HasOptionsMenu && f.IsAdded).ToList())
                    {
                        fragment.OnPrepareOptionsMenu(menu);
                    }
                    optionsMenu = show ? menu : new Menu(this);
                }
                return optionsMenu;
            }
        }

        /// <summary>
        /// Selects an options-menu item as the user does: the activity first, then its fragments.
        /// </summary>
        public bool PerformOptionsItemSelected(IMenuItem item)
        {
            if (OnOptionsItemSelected(item))
            {
                return true;
            }
            foreach (var fragment in Fragments.Where(f => f.HasOptionsMenu && f.IsAdded).ToList())
            {
                if (fragment.OnOptionsItemSelected(item))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Dialogs

        protected virtual Dialog OnCreateDialog(int id)
        {
            return null;
        }

        protected virtual Dialog OnCreateDialog(int id, Bundle args)
        {
            return OnCreateDialog(id);
        }

        public void ShowDialog(int id)
        {
            Dialog dialog;
            if (!managedDialogs.TryGetValue(id, out dialog))
            {
                dialog = OnCreateDialog(id, null);
                if (dialog == null)
                {
                    throw new ArgumentException("Activity#onCreateDialog did not create a dialog for id " + id);
                }
                managedDialogs[id] = dialog;
            }
            // Unlike Android, which calls OnPrepareDialog before each showing of a managed dialog,
            // this stub shows it without any prepare call.
            dialog.Show();
        }

        #endregion
    }

    /// <summary>
    /// A context with a theme (the base of activities).
    /// </summary>
    public class ContextThemeWrapper : ContextWrapper
    {
    }
}
