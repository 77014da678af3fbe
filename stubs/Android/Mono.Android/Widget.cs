// Stand-in for Android.Widget of Mono.Android: TextView (with a monospace text Layout so touch positions map to
// character offsets), buttons, layouts, ListView with adapters, PopupMenu and Toast shown by the stand-in phone.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    public partial class TextView : View
    {
        private string _text = "";

        public TextView(Context context) : base(context) { }

        public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            if (attrs != null)
            {
                _text = Phone.Package.ResolveText(attrs.GetAttributeValue(LayoutAttributes.AndroidNs, "text")) ?? "";
                Hint = Phone.Package.ResolveText(attrs.GetAttributeValue(LayoutAttributes.AndroidNs, "hint"));
            }
        }

        protected TextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>Never null: "" by default and when set to null.</summary>
        public string Text
        {
            get => _text;
            set => _text = value ?? "";
        }

        public string Hint { get; set; }

        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

        public Android.Graphics.Color CurrentTextColor { get; private set; } = Android.Graphics.Color.Black;

        public void SetTextColor(Android.Graphics.Color color) => CurrentTextColor = color;

        /// <summary>The text as laid out on the screen: one line per '\n', every character the same width.</summary>
        public Android.Text.Layout Layout => new Android.Text.Layout(this);
    }

    public partial class Button : TextView
    {
        /// <summary>
        /// Clickable stays false for a Button here, while Android's default button style makes
        /// buttons clickable.
        /// </summary>
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            if (attrs?.GetAttributeValue(LayoutAttributes.AndroidNs, "orientation") == "vertical")
            {
                Orientation = Orientation.Vertical;
            }
        }

        /// <summary>Horizontal unless the layout says vertical, as on Android.</summary>
        public Orientation Orientation { get; set; } = Orientation.Horizontal;
    }

    public partial interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public partial interface IListAdapter : IAdapter
    {
    }

    public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    /// <summary>A list of items shown through a row layout whose TextView gets item.ToString().</summary>
    public partial class ArrayAdapter<T> : BaseAdapter
    {
        private readonly List<T> _items = new List<T>();
        private readonly Context _context;
        private readonly int _resource;
        private readonly int _textViewResourceId;

        public ArrayAdapter(Context context, int resource) : this(context, resource, 0)
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId)
        {
            _context = context;
            _resource = resource;
            _textViewResourceId = textViewResourceId;
        }

        public override int Count => _items.Count;

        /// <summary>
        /// Add and Remove only change the list; Android's ArrayAdapter also calls
        /// NotifyDataSetChanged after each change by default.
        /// </summary>
        public virtual void Add(T item) => _items.Add(item);

        public virtual void Remove(T item) => _items.Remove(item);

        public virtual int GetPosition(T item) => _items.IndexOf(item);

        public virtual T GetItem(int position) => _items[position];

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView ?? LayoutInflater.From(_context).Inflate(_resource, parent, false);
            TextView text = _textViewResourceId == 0 ? view as TextView : view.FindViewById<TextView>(_textViewResourceId);
            if (text == null)
            {
                throw new Java.Lang.IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
            }
            text.Text = _items[position]?.ToString();
            return view;
        }
    }

    public abstract partial class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public abstract IAdapter RawAdapter { get; }

        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
            {
                return false;
            }
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        public partial class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public partial class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Setting an adapter creates no rows here; Android's ListView asks the adapter for the
        /// views it shows.
        /// </summary>
        public IListAdapter Adapter { get; set; }

        public override IAdapter RawAdapter => Adapter;

        public int CheckedItemPosition { get; set; } = -1;
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public partial class Toast : Java.Lang.Object
    {
        private readonly string _text;
        private readonly ToastLength _duration;

        private Toast(string text, ToastLength duration)
        {
            _text = text;
            _duration = duration;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);

        public void Show() => Phone.ShowToast(_text, _duration);
    }

    /// <summary>A menu anchored to a view; Show puts it on the screen until an item is picked or it is dismissed.</summary>
    public partial class PopupMenu : Java.Lang.Object
    {
        private readonly MenuImpl _menu = new MenuImpl();

        public PopupMenu(Context context, View anchor)
        {
            Context = context;
            Anchor = anchor;
        }

        public Context Context { get; }

        public View Anchor { get; }

        public IMenu Menu => _menu;

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public event EventHandler<DismissEventArgs> DismissEvent;

        public void Show() => Phone.ShowMenu(this);

        public void Dismiss()
        {
            if (Phone.HideMenu(this))
            {
                DismissEvent?.Invoke(this, new DismissEventArgs(this));
            }
        }

        /// <summary>A tap on item <paramref name="index"/>: the menu closes and MenuItemClick runs.</summary>
        internal void ClickItem(int index)
        {
            if (index < 0 || index >= _menu.Size())
            {
                throw new FingerException("The menu has no item " + index + ".");
            }
            var item = _menu.GetItem(index);
            Dismiss();
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
        }

        public partial class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }

        public partial class DismissEventArgs : EventArgs
        {
            public DismissEventArgs(PopupMenu menu)
            {
                Menu = menu;
            }

            public PopupMenu Menu { get; }
        }

        private sealed class MenuImpl : Java.Lang.Object, IMenu
        {
            private readonly List<MenuItem> _items = new List<MenuItem>();

            public IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title)
            {
                var item = new MenuItem(groupId, itemId, order, title);
                int i = _items.Count;
                while (i > 0 && _items[i - 1].Order > order)
                {
                    i--;
                }
                _items.Insert(i, item);
                return item;
            }

            public int Size() => _items.Count;

            public IMenuItem GetItem(int index) => _items[index];
        }

        private sealed class MenuItem : Java.Lang.Object, IMenuItem
        {
            public MenuItem(int groupId, int itemId, int order, Java.Lang.ICharSequence title)
            {
                GroupId = groupId;
                ItemId = itemId;
                Order = order;
                TitleFormatted = title;
            }

            public int ItemId { get; }
            public int GroupId { get; }
            public int Order { get; }
            public Java.Lang.ICharSequence TitleFormatted { get; }
        }
    }
}
