// Stand-in for Android's SharedPreferences (Context.GetSharedPreferences): named key/value stores kept in memory
// for the life of the phone run (Phone.Start begins with none).
using System.Collections.Generic;
using AndroidStandIn;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public partial interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public partial interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }

    public abstract partial class Context
    {
        /// <summary>
        /// The mode is ignored, and values live only in memory until Phone.Stop clears them; on
        /// Android the store is a file that outlives the process.
        /// </summary>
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

        public Android.Content.ISharedPreferencesEditor Edit() => new Editor(this);

        /// <summary>Collects changes; Apply writes them all at once.</summary>
        private sealed class Editor : Java.Lang.Object, Android.Content.ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly Dictionary<string, object> _puts = new Dictionary<string, object>();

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

            public void Apply()
            {
                lock (_owner._values)
                {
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
