// Stand-in for Android's SharedPreferences (Context.GetSharedPreferences): named key/value stores kept in memory
// for the life of the phone run (Phone.Start begins with none).
using System.Collections.Generic;
using AndroidStandIn;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        WorldReadable = 1,
        WorldWriteable = 2,
        Append = 32768,
        MultiProcess = 4
    }

    public partial interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        long GetLong(string key, long defValue);
        bool Contains(string key);
        IDictionary<string, object> All { get; }
        ISharedPreferencesEditor Edit();
    }

    public partial interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        void Apply();
        bool Commit();
    }

    public abstract partial class Context
    {
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Phone.Preferences(name);
    }
}

namespace AndroidStandIn
{
    internal sealed class SharedPreferences : Java.Lang.Object, Android.Content.ISharedPreferences
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private T Get<T>(string key, T defValue)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out object v) && v is T t ? t : defValue;
            }
        }

        public string GetString(string key, string defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public long GetLong(string key, long defValue) => Get(key, defValue);

        public bool Contains(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }

        public IDictionary<string, object> All
        {
            get
            {
                lock (_values)
                {
                    return new Dictionary<string, object>(_values);
                }
            }
        }

        public Android.Content.ISharedPreferencesEditor Edit() => new Editor(this);

        /// <summary>Collects changes; Apply/Commit writes them all at once (removals and Clear first, as Android does).</summary>
        private sealed class Editor : Java.Lang.Object, Android.Content.ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly Dictionary<string, object> _puts = new Dictionary<string, object>();
            private readonly List<string> _removes = new List<string>();
            private bool _clear;

            public Editor(SharedPreferences owner)
            {
                _owner = owner;
            }

            private Android.Content.ISharedPreferencesEditor Put(string key, object value)
            {
                _puts[key] = value;
                return this;
            }

            public Android.Content.ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public Android.Content.ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public Android.Content.ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public Android.Content.ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

            public Android.Content.ISharedPreferencesEditor Remove(string key)
            {
                _removes.Add(key);
                return this;
            }

            public Android.Content.ISharedPreferencesEditor Clear()
            {
                _clear = true;
                return this;
            }

            public void Apply() => Commit();

            public bool Commit()
            {
                lock (_owner._values)
                {
                    if (_clear)
                    {
                        _owner._values.Clear();
                    }
                    foreach (var k in _removes)
                    {
                        _owner._values.Remove(k);
                    }
                    foreach (var p in _puts)
                    {
                        // A null string removes the key, as on Android.
                        if (p.Value == null)
                        {
                            _owner._values.Remove(p.Key);
                        }
                        else
                        {
                            _owner._values[p.Key] = p.Value;
                        }
                    }
                }
                return true;
            }
        }
    }

    public static partial class Phone
    {
        private static readonly Dictionary<string, SharedPreferences> PreferenceFiles = new Dictionary<string, SharedPreferences>();

        internal static SharedPreferences Preferences(string name)
        {
            lock (PreferenceFiles)
            {
                if (!PreferenceFiles.TryGetValue(name, out var p))
                {
                    p = new SharedPreferences();
                    PreferenceFiles[name] = p;
                }
                return p;
            }
        }

        static partial void ClearPreferences()
        {
            lock (PreferenceFiles)
            {
                PreferenceFiles.Clear();
            }
        }
    }
}
