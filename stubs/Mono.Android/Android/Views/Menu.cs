// Stand-in for Android.Views menus (Mono.Android): the options menu is built from the app's
// Resources/menu files; the device host lists its items and selects them.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public interface IMenuItem
    {
        int ItemId { get; }
        int GroupId { get; }
        int Order { get; }
        string TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        View ActionView { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int titleRes);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetIcon(Drawable icon);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetActionView(View view);
        IMenuItem SetActionView(int resId);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        IMenuItem Add(string title);
        IMenuItem Add(int titleRes);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
        void Clear();
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal MenuItem(int groupId, int itemId, int order, string title)
        {
            GroupId = groupId;
            ItemId = itemId;
            Order = order;
            TitleFormatted = title;
            IsVisible = true;
            IsEnabled = true;
        }

        public int ItemId { get; private set; }
        public int GroupId { get; private set; }
        public int Order { get; private set; }
        public string TitleFormatted { get; private set; }
        public bool IsVisible { get; private set; }
        public bool IsEnabled { get; private set; }
        public View ActionView { get; private set; }
        public Drawable Icon { get; private set; }

        public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
        public IMenuItem SetTitle(int titleRes) { TitleFormatted = Resources.System.GetString(titleRes); return this; }
        public IMenuItem SetIcon(int iconRes) { return this; }
        public IMenuItem SetIcon(Drawable icon) { Icon = icon; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
        public IMenuItem SetActionView(int resId) { return this; }
    }

    public class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<MenuItem> items = new List<MenuItem>();

        internal Menu(Context context)
        {
        }

        public int Size() { return items.Count; }

        public IMenuItem GetItem(int index) { return items[index]; }

        public IMenuItem FindItem(int id) { return items.FirstOrDefault(i => i.ItemId == id); }

        public IMenuItem Add(string title) { return Add(0, 0, 0, title); }

        public IMenuItem Add(int titleRes) { return Add(0, 0, 0, titleRes); }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(groupId, itemId, order, title);
            items.Add(item);
            return item;
        }

        public IMenuItem Add(int groupId, int itemId, int order, int titleRes)
        {
            return Add(groupId, itemId, order, Resources.System.GetString(titleRes));
        }


        public void Clear() { items.Clear(); }

    }

    /// <summary>
    /// Adds the items of a Resources/menu file to a menu.
    /// </summary>
    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context)
        {
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var element in Resources.System.LoadXml("menu", menuRes).Descendants().Where(e => e.Name.LocalName == "item"))
            {
                string id = null, title = null, visible = null, enabled = null;
                foreach (var attribute in element.Attributes())
                {
                    switch (attribute.Name.LocalName)
                    {
                        case "id": id = attribute.Value; break;
                        case "title": title = attribute.Value; break;
                        case "visible": visible = attribute.Value; break;
                        case "enabled": enabled = attribute.Value; break;
                    }
                }
                int itemId = id == null ? 0 : Resources.System.IdOf("id", id.Substring(id.IndexOf('/') + 1));
                var item = menu.Add(0, itemId, 0, Resources.System.Resolve(title) ?? string.Empty);
                if (visible == "false") item.SetVisible(false);
                if (enabled == "false") item.SetEnabled(false);
            }
        }
    }
}
