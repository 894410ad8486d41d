// Stand-in for Android.App.ActionBar (Mono.Android): the title bar with its navigation tabs; the
// device host selects tabs as the user taps them.
using System;
using System.Collections.Generic;
using Android.Graphics.Drawables;

namespace Android.App
{
    /// <summary>
    /// Keeps an activity's bar title, visibility and tab list, and switches tabs by running the old
    /// tab's unselected and new tab's selected handlers in one fragment transaction committed at
    /// once.
    /// </summary>
    public enum ActionBarNavigationMode
    {
        Standard = 0,
        List = 1,
        Tabs = 2
    }

    public class ActionBar : Java.Lang.Object
    {
        private readonly Activity activity;
        private readonly List<Tab> tabs = new List<Tab>();

        internal ActionBar(Activity activity)
        {
            this.activity = activity;
        }

        public ActionBarNavigationMode NavigationMode { get; set; }

        public string Title { get; set; }

        public string Subtitle { get; set; }

        public bool IsShowing { get; private set; } = true;

        public IList<Tab> Tabs { get { return tabs.AsReadOnly(); } }

        public int TabCount { get { return tabs.Count; } }

        public Tab SelectedTab { get; private set; }

        public Tab NewTab()
        {
            return new Tab(this);
        }

        /// <summary>
        /// Adds the tab; the first tab added is selected.
        /// </summary>
        public void AddTab(Tab tab)
        {
            tabs.Add(tab);
            if (SelectedTab == null)
            {
                SelectTab(tab);
            }
        }

        /// <summary>
        /// Selects the tab as a tap does: the old tab's unselected and the new tab's selected
        /// handlers share one fragment transaction, which is then committed.
        /// </summary>
        public void SelectTab(Tab tab)
        {
            var transaction = activity.FragmentManager.BeginTransaction();
            // Selecting the tab that is already selected raises no event in this stub, unlike
            // Android, which calls the tab's reselected listener.
            if (SelectedTab != tab)
            {
                if (SelectedTab != null)
                {
                    SelectedTab.RaiseUnselected(transaction);
                }
                SelectedTab = tab;
                tab.RaiseSelected(transaction);
            }
            transaction.CommitNow();
        }

        /// <summary>
        /// Icons and backgrounds are ignored in this stub, unlike Android, which shows them in the
        /// bar.
        /// </summary>
        public void SetIcon(int resId)
        {
        }

        public void SetIcon(Drawable icon)
        {
        }

        public void SetBackgroundDrawable(Drawable drawable)
        {
        }

        public void SetTitle(int resId)
        {
            Title = activity.GetString(resId);
        }

        public void Hide()
        {
            IsShowing = false;
        }

        public void Show()
        {
            IsShowing = true;
        }

        public class TabEventArgs : EventArgs
        {
            internal TabEventArgs(FragmentTransaction transaction)
            {
                FragmentTransaction = transaction;
            }

            public FragmentTransaction FragmentTransaction { get; private set; }
        }

        public class Tab : Java.Lang.Object
        {
            private readonly ActionBar actionBar;

            internal Tab(ActionBar actionBar)
            {
                this.actionBar = actionBar;
            }

            public string Text { get; set; }

            public object Tag { get; set; }

            public int Position { get { return actionBar.tabs.IndexOf(this); } }

            public event EventHandler<TabEventArgs> TabSelected;

            public event EventHandler<TabEventArgs> TabUnselected;

            public Tab SetText(string text)
            {
                Text = text;
                return this;
            }

            public Tab SetText(int resId)
            {
                Text = actionBar.activity.GetString(resId);
                return this;
            }

            public Tab SetIcon(int resId)
            {
                return this;
            }

            public Tab SetIcon(Drawable icon)
            {
                return this;
            }

            public void Select()
            {
                actionBar.SelectTab(this);
            }

            internal void RaiseSelected(FragmentTransaction transaction)
            {
                var handler = TabSelected;
                if (handler != null) handler(this, new TabEventArgs(transaction));
            }

            internal void RaiseUnselected(FragmentTransaction transaction)
            {
                var handler = TabUnselected;
                if (handler != null) handler(this, new TabEventArgs(transaction));
            }
        }
    }
}
