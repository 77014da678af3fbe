// Stand-in for Android.Content of Mono.Android: Context (system services, broadcasts, resources of the one
// installed app), Intent/IntentFilter, BroadcastReceiver, the clipboard, DialogClickEventArgs and Res.Resources.
using System;
using System.Collections.Generic;
using AndroidStandIn;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string BluetoothService = "bluetooth";
        public const string UsbService = "usb";

        public virtual Res.Resources Resources => Phone.Resources;

        public virtual string PackageName => Phone.Package.PackageName;

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual Java.Lang.Object GetSystemService(string name) => Phone.GetSystemService(name);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Phone.RegisterReceiver(receiver, filter, this);
            // Always returns null here. Android's registerReceiver instead returns the current
            // sticky broadcast that matches the filter, when there is one.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Phone.UnregisterReceiver(receiver);
    }

    public partial class ContextWrapper : Context
    {
    }

    public abstract partial class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public partial class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action) => _actions.Add(action);

        public bool HasAction(string action) => _actions.Contains(action);
    }

    public partial class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            // packageContext is ignored and only the class is kept. Android uses it to take the
            // package for the intent's ComponentName.
            ComponentType = type;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        /// <summary>The activity class the intent names (what a ComponentName would say).</summary>
        public Type ComponentType { get; set; }

        private Intent Put(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, short value) => Put(name, value);
        public Intent PutExtra(string name, Android.OS.IParcelable value) => Put(name, value);

        public bool HasExtra(string name) => _extras.ContainsKey(name);

        private T Get<T>(string name, T defaultValue) => _extras.TryGetValue(name, out object v) && v is T t ? t : defaultValue;

        public string GetStringExtra(string name) => Get<string>(name, null);
        public bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);
        public short GetShortExtra(string name, short defaultValue) => Get(name, defaultValue);
        public Android.OS.IParcelable GetParcelableExtra(string name) => Get<Android.OS.IParcelable>(name, null);
    }

    public partial class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public partial class ClipData : Java.Lang.Object
    {
        private readonly List<Item> _items = new List<Item>();

        public ClipData(string label, Item item)
        {
            Label = label;
            _items.Add(item);
        }

        public string Label { get; }

        public int ItemCount => _items.Count;

        public Item GetItemAt(int index) => _items[index];

        public static ClipData NewPlainText(string label, string text) => new ClipData(label, new Item(text));

        public partial class Item : Java.Lang.Object
        {
            public Item(string text)
            {
                Text = text;
            }

            public string Text { get; }
        }
    }

    public partial class ClipboardManager : Java.Lang.Object
    {
        private ClipData _clip;

        public ClipData PrimaryClip
        {
            get { lock (this) { return _clip; } }
            set { lock (this) { _clip = value; } }
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 32,
        Orientation = 128
    }
}

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        private readonly AppPackage _package;

        internal Resources(AppPackage package)
        {
            _package = package;
        }

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public string GetString(int id) => _package.GetString(id);

        public string GetText(int id) => _package.GetString(id);

        /// <summary>Resource id of a name, looked up in the app's Resource designer ("id" -> Resource.Id ...); 0 when absent.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (string.IsNullOrEmpty(defType) && name.Contains("/"))
            {
                defType = name.Substring(0, name.IndexOf('/')).Split(':')[^1];
                name = name.Substring(name.IndexOf('/') + 1);
            }
            string kind = defType == null ? null : char.ToUpperInvariant(defType[0]) + defType.Substring(1);
            // defPackage and any package prefix in name are ignored, so every lookup goes to the
            // app's own ids; Android uses them to choose the package. For example,
            // "android:string/ok" with no defType asks for kind "String", name "ok".
            return kind == null ? 0 : _package.Id(kind, name);
        }

        public partial class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Net
{
    public partial class Uri : Java.Lang.Object
    {
        private readonly string _text;

        protected Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}
