// Stand-in for Android.Views of Mono.Android: View/ViewGroup (ids, visibility, click/long-click/touch as a
// finger gives them), LayoutInflater over the app's layout XML, MotionEvent, menus and the enums the app uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using AndroidStandIn;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        Top = 48,
        Start = 8388611
    }

    public enum WindowFeatures
    {
        IndeterminateProgress = 5
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2
    }

    public sealed partial class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        private MotionEvent(long downTime, long eventTime, MotionEventActions action, float x, float y)
        {
            DownTime = downTime;
            EventTime = eventTime;
            Action = action;
            _x = x;
            _y = y;
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent(downTime, eventTime, action, x, y);

        public MotionEventActions Action { get; }
        public long DownTime { get; }
        public long EventTime { get; }
        public float GetX() => _x;
        public float GetY() => _y;
    }

    public partial class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private bool _longPressHandled;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
        {
            Context = context;
            // Only android:id, android:visibility and android:enabled are read from layout
            // attributes; others, such as android:clickable or android:onClick, have no effect
            // here, unlike Android.
            if (attrs is LayoutAttributes la)
            {
                Id = la.ViewId;
                IdName = la.IdName;
                string visibility = la.GetAttributeValue(LayoutAttributes.AndroidNs, "visibility");
                if (visibility == "gone")
                {
                    Visibility = ViewStates.Gone;
                }
                else if (visibility == "invisible")
                {
                    Visibility = ViewStates.Invisible;
                }
                if (la.GetAttributeValue(LayoutAttributes.AndroidNs, "enabled") == "false")
                {
                    Enabled = false;
                }
            }
        }

        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Context = Android.App.Application.Context;
        }

        public Context Context { get; }

        public virtual int Id { get; set; } = NoId;

        /// <summary>The name of the view's id (from its layout or the app's Resource.Id), for the screen.</summary>
        internal string IdName;

        public ViewStates Visibility { get; set; } = ViewStates.Visible;

        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Adding a Click or LongClick handler leaves Clickable and LongClickable unchanged here,
        /// while Android's listener setters turn them on; OnTouchEvent counts HasClick and
        /// HasLongClick instead.
        /// </summary>
        public bool Clickable { get; set; }

        public bool LongClickable { get; set; }

        public View Parent { get; internal set; }

        public Android.Content.Res.Resources Resources => Context.Resources;

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        internal bool HasClick => Click != null;

        internal bool HasLongClick => LongClick != null;

        public virtual View FindViewById(int id) => id != NoId && Id == id ? this : null;

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>
        /// Does nothing in this stub; on Android it marks the view for a redraw, so OnDraw would
        /// run later.
        /// </summary>
        public void Invalidate() { }

        public virtual bool PerformClick()
        {
            if (Click == null)
            {
                return false;
            }
            Click(this, EventArgs.Empty);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            if (LongClick == null)
            {
                return false;
            }
            var args = new LongClickEventArgs(true);
            LongClick(this, args);
            return args.Handled;
        }

        /// <summary>What the finger's touch reaches first: Touch listeners, then OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // Touch handlers run here even on a disabled view; Android calls the touch listener
            // only while the view is enabled and otherwise goes straight to OnTouchEvent.
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        /// <summary>Down presses, Up releases: a press that was not taken by a long click is a click.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled)
            {
                return Clickable || LongClickable || HasClick || HasLongClick;
            }
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    _longPressHandled = false;
                    break;
                // Up clicks wherever the finger is and Move is ignored, while Android drops the
                // press when the finger moves outside the view; there is no long-press timer here,
                // so a long click comes only from LongPress.
                case MotionEventActions.Up:
                    if (!_longPressHandled)
                    {
                        PerformClick();
                    }
                    _longPressHandled = false;
                    break;
            }
            return Clickable || LongClickable || HasClick || HasLongClick;
        }

        /// <summary>The press was held: the long click runs; if it took the press, releasing makes no click.</summary>
        internal void LongPress()
        {
            _longPressHandled = PerformLongClick();
        }

        /// <summary>
        /// Only OnDraw runs; Android's draw also paints the background and the children of a group.
        /// </summary>
        public void Draw(Canvas canvas) => OnDraw(canvas);

        protected virtual void OnDraw(Canvas canvas) { }

        public partial class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public partial class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public partial class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        /// <summary>
        /// A child that already has a parent is added anyway and its Parent is overwritten, while
        /// Android throws IllegalStateException; touches are not passed on to children either,
        /// since ViewGroup keeps View's DispatchTouchEvent.
        /// </summary>
        public virtual void AddView(View child)
        {
            child.Parent = this;
            _children.Add(child);
        }

        public override View FindViewById(int id)
        {
            var self = base.FindViewById(id);
            if (self != null)
            {
                return self;
            }
            foreach (var c in _children)
            {
                var found = c.FindViewById(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    /// <summary>Builds view trees from the app's layout XML: element = view class, android:id = Resource.Id field.</summary>
    public partial class LayoutInflater : Java.Lang.Object
    {
        private readonly Context _context;

        internal LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context) =>
            context is Android.App.Activity a ? a.LayoutInflater : new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(Phone.Package.LayoutXml(resource));
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private View Create(XElement element)
        {
            // <merge> and <include> throw here, while Android's inflater supports both.
            if (element.Name.LocalName == "merge" || element.Name.LocalName == "include")
            {
                throw new InvalidOperationException("<" + element.Name.LocalName + "> is not supported by the stand-in inflater.");
            }
            var attrs = new LayoutAttributes(element);
            Type type = ViewType(element.Name.LocalName, element.HasElements);
            View view = Construct(type, attrs);
            if (element.HasElements)
            {
                if (!(view is ViewGroup group))
                {
                    throw new InvalidOperationException(type.FullName + " in a layout has children but is no ViewGroup.");
                }
                foreach (var child in element.Elements())
                {
                    group.AddView(Create(child));
                }
            }
            return view;
        }

        private View Construct(Type type, LayoutAttributes attrs)
        {
            var withAttrs = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(Context), typeof(IAttributeSet) }, null);
            try
            {
                if (withAttrs != null)
                {
                    return (View)withAttrs.Invoke(new object[] { _context, attrs });
                }
                // Without a (Context, IAttributeSet) constructor the (Context) one is used and
                // only the id is set afterwards; Android's inflater needs the two-argument
                // constructor and fails without it.
                var plain = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                    new[] { typeof(Context) }, null);
                if (plain == null)
                {
                    throw new InvalidOperationException(type.FullName + " has no (Context, IAttributeSet) or (Context) constructor.");
                }
                var view = (View)plain.Invoke(new object[] { _context });
                view.Id = attrs.ViewId;
                view.IdName = attrs.IdName;
                return view;
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static readonly string[] AndroidNamespaces = { "Android.Widget", "Android.Views", "Android.Webkit" };

        private static Type ViewType(string name, bool hasChildren)
        {
            var stubs = typeof(View).Assembly;
            if (!name.Contains("."))
            {
                foreach (var ns in AndroidNamespaces)
                {
                    var t = stubs.GetType(ns + "." + name);
                    if (t != null && typeof(View).IsAssignableFrom(t))
                    {
                        return t;
                    }
                }
                // Android views the stand-in does not model are plain views or groups: they show and hold children.
                return hasChildren ? typeof(ViewGroup) : typeof(View);
            }
            foreach (var a in new[] { Phone.Package.Assembly, stubs }.Concat(AppDomain.CurrentDomain.GetAssemblies()))
            {
                var t = a.GetType(name) ?? a.GetTypes().FirstOrDefault(x => string.Equals(x.FullName, name, StringComparison.OrdinalIgnoreCase));
                if (t != null && typeof(View).IsAssignableFrom(t))
                {
                    return t;
                }
            }
            // AndroidX and other library views (androidx.recyclerview..., com.google...) the stand-in does not model.
            if (name.StartsWith("androidx.", StringComparison.Ordinal) || name.StartsWith("com.google.", StringComparison.Ordinal))
            {
                return hasChildren ? typeof(ViewGroup) : typeof(View);
            }
            throw new InvalidOperationException("Layout names the view class " + name + ", which no loaded assembly has.");
        }
    }

    /// <summary>The attributes of one layout element (IAttributeSet), with android:id resolved through Resource.Id.</summary>
    internal sealed class LayoutAttributes : Java.Lang.Object, IAttributeSet
    {
        public const string AndroidNs = "http://schemas.android.com/apk/res/android";

        private readonly List<XAttribute> _attributes;

        public LayoutAttributes(XElement element)
        {
            _attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
            string id = GetAttributeValue(AndroidNs, "id");
            ViewId = View.NoId;
            if (id != null)
            {
                int slash = id.IndexOf('/');
                IdName = slash >= 0 ? id.Substring(slash + 1) : id;
                int value = Phone.Package.Id("Id", IdName);
                if (value != 0)
                {
                    ViewId = value;
                }
            }
        }

        public int ViewId { get; }

        public string IdName { get; }

        public string GetAttributeValue(string namespaceURI, string name)
        {
            var a = _attributes.FirstOrDefault(x => x.Name.LocalName == name && (namespaceURI == null || x.Name.NamespaceName == namespaceURI));
            return a?.Value;
        }
    }

    public partial interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title);
        int Size();
        IMenuItem GetItem(int index);
    }

    public partial interface IMenuItem : Android.Runtime.IJavaObject
    {
        Java.Lang.ICharSequence TitleFormatted { get; }
    }
}
