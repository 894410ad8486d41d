// Stand-in for Android.Widget adapters and adapter views (Mono.Android): lists and spinners ask
// their adapter for the item views, so the device host can list the items' texts and tap or
// select them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {

        protected BaseAdapter()
        {
        }

        /// <summary>
        /// The handle and ownership are ignored here; in Mono.Android this constructor passes them
        /// on to Java.Lang.Object to wrap an existing Java adapter.
        /// </summary>
        protected BaseAdapter(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return GetView(position, convertView, parent);
        }

        public virtual bool IsEmpty { get { return Count == 0; } }

        public virtual bool IsEnabled(int position)
        {
            return true;
        }

        /// <summary>
        /// The host reads the adapter anew each time it prints the screen, so there is nobody to
        /// tell.
        /// </summary>
        public void NotifyDataSetChanged()
        {
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter()
        {
        }

        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position)
        {
            return this[position] as Java.Lang.Object;
        }
    }

    public class ArrayAdapter : BaseAdapter
    {
        protected readonly Context context;
        protected int resource;
        protected int dropDownResource;
        protected readonly int textViewResourceId;
        protected readonly List<object> items;

        /// <summary>
        /// The lone int goes in as the text view id with layout 0, as in the other overloads that
        /// take one id and in ArrayAdapter&lt;T&gt;; Android's ArrayAdapter takes a lone int as the
        /// layout resource, with text view id 0.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId)
            : this(context, textViewResourceId, 0, new List<object>())
        {
        }

        /// <summary>
        /// An adapter over any list (e.g. an array of strings).
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, System.Collections.IList objects)
            : this(context, textViewResourceId, 0, objects.Cast<object>())
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IEnumerable<object> objects)
        {
            this.context = context;
            this.resource = resource;
            dropDownResource = resource;
            this.textViewResourceId = textViewResourceId;
            items = objects.ToList();
        }

        public Context Context { get { return context; } }

        public override int Count { get { return items.Count; } }

        public override Java.Lang.Object GetItem(int position)
        {
            return items[position] as Java.Lang.Object ?? (items[position] == null ? null : new Java.Lang.String(items[position].ToString()));
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public void SetDropDownViewResource(int resource)
        {
            dropDownResource = resource;
        }

        public void Clear()
        {
            items.Clear();
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return CreateView(position, convertView, parent, resource);
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return CreateView(position, convertView, parent, dropDownResource);
        }

        private View CreateView(int position, View convertView, ViewGroup parent, int layout)
        {
            var view = convertView ?? new LayoutInflater(context).Inflate(layout, parent, false);
            var text = textViewResourceId == 0 ? view as TextView : view.FindViewById<TextView>(textViewResourceId);
            // When the view is not a TextView, or has no view with the given id, the text is just
            // left unset here; Android's ArrayAdapter throws in both cases.
            if (text != null)
            {
                text.Text = items[position] == null ? string.Empty : items[position].ToString();
            }
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId)
            : base(context, textViewResourceId, 0, new List<object>())
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
            : base(context, textViewResourceId, 0, objects.Cast<object>())
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects)
            : base(context, textViewResourceId, 0, objects.Cast<object>())
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
            : base(context, resource, textViewResourceId, objects.Cast<object>())
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects)
            : base(context, resource, textViewResourceId, objects.Cast<object>())
        {
        }

        public new T GetItem(int position)
        {
            return (T)items[position];
        }

        public int GetPosition(T item)
        {
            return items.IndexOf(item);
        }

        public void Add(T item)
        {
            items.Add(item);
            NotifyDataSetChanged();
        }

        public void Insert(T item, int index)
        {
            items.Insert(index, item);
            NotifyDataSetChanged();
        }

        public void Remove(T item)
        {
            items.Remove(item);
            NotifyDataSetChanged();
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public abstract IAdapter RawAdapter { get; }

        public int Count { get { return RawAdapter == null ? 0 : RawAdapter.Count; } }

        public int SelectedItemPosition { get; private set; } = InvalidPosition;

        /// <summary>
        /// The view of item N as the adapter makes it.
        /// </summary>
        public View ItemView(int position)
        {
            return RawAdapter.GetView(position, null, this);
        }

        /// <summary>
        /// A tap on item N: raises ItemClick.
        /// </summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            var handler = ItemClick;
            if (handler == null)
            {
                return false;
            }
            handler(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        /// <summary>
        /// Selects item N; a change raises ItemSelected (from the UI queue, as on Android).
        /// </summary>
        public virtual void SetSelection(int position)
        {
            if (position == SelectedItemPosition)
            {
                return;
            }
            SelectedItemPosition = position;
            new Handler(Looper.MainLooper).Post(RaiseSelected);
        }

        /// <summary>
        /// Selects item N and lays the view out at once, as Android does: with no ItemSelected
        /// handler at that moment, the change is never reported.
        /// </summary>
        public void SetSelection(int position, bool animate)
        {
            // The animate flag is ignored here.
            SetSelection(position);
            if (ItemSelected == null)
            {
                reportedPosition = SelectedItemPosition;
            }
        }

        /// <summary>
        /// The selection last reported (or checked with no handler); Android reports a change once.
        /// </summary>
        private int reportedPosition = InvalidPosition;

        private void RaiseSelected()
        {
            if (SelectedItemPosition == reportedPosition)
            {
                return;
            }
            reportedPosition = SelectedItemPosition;
            if (SelectedItemPosition >= 0 && SelectedItemPosition < Count)
            {
                var handler = ItemSelected;
                if (handler != null) handler(this, new ItemSelectedEventArgs(this, ItemView(SelectedItemPosition), SelectedItemPosition, RawAdapter.GetItemId(SelectedItemPosition)));
            }
        }

        /// <summary>
        /// Called when the adapter changes: a selecting view selects its first item.
        /// </summary>
        protected virtual void AdapterChanged()
        {
        }

        internal void OnAdapterSet()
        {
            AdapterChanged();
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; private set; }
            public View View { get; private set; }
            public int Position { get; private set; }
            public long Id { get; private set; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; private set; }
            public View View { get; private set; }
            public int Position { get; private set; }
            public long Id { get; private set; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        private T adapter;

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public virtual T Adapter
        {
            get { return adapter; }
            set
            {
                adapter = value;
                OnAdapterSet();
            }
        }

        public override IAdapter RawAdapter { get { return adapter; } }
    }

    public class ListView : AdapterView<IListAdapter>
    {
        private readonly List<View> headers = new List<View>();
        private readonly List<View> footers = new List<View>();

        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        /// <summary>
        /// The header and footer views count as the list's own views.
        /// </summary>
        public override View FindViewById(int id)
        {
            return base.FindViewById(id) ?? headers.Concat(footers).Select(v => v.FindViewById(id)).FirstOrDefault(v => v != null);
        }

        public ChoiceMode ChoiceMode { get; set; }
        public int HeaderViewsCount { get { return headers.Count; } }
        public IList<View> HeaderViews { get { return headers; } }
        public IList<View> FooterViews { get { return footers; } }

        /// <summary>
        /// Headers and footers sit in their own lists and the adapter is never wrapped, so Count
        /// and ItemView positions cover only the adapter's items; Android's ListView wraps the
        /// adapter, so the headers take the first positions.
        /// </summary>
        public void AddHeaderView(View v) { headers.Add(v); }
        /// <summary>
        /// The data and the selectable flag are dropped here, whereas Android keeps them in the
        /// header's entry of the wrapped adapter.
        /// </summary>
        public void AddHeaderView(View v, Java.Lang.Object data, bool isSelectable) { headers.Add(v); }
        public void AddFooterView(View v) { footers.Add(v); }
        public void AddFooterView(View v, Java.Lang.Object data, bool isSelectable) { footers.Add(v); }
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2
    }

    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Spinner(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        /// <summary>
        /// A spinner shows its first item once it has an adapter.
        /// </summary>
        protected override void AdapterChanged()
        {
            if (Adapter != null && Adapter.Count > 0 && (SelectedItemPosition < 0 || SelectedItemPosition >= Adapter.Count))
            {
                SetSelection(0);
            }
        }
    }
}
