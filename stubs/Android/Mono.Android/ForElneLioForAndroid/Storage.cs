// Stand-in for the phone's storage and content side as ElneLio.ForAndroid uses it: shared storage is a folder on the
// host (env ANDROID_STORAGE, else <temp>/android-stand-in/storage) holding emulated/0, the internal shared volume,
// and a folder XXXX-XXXX (hex) for each memory card in the slot, as Android mounts one at /storage/XXXX-XXXX.
// Java.IO.File, Context.GetExternalFilesDir(s), Android.OS.Environment, Android.Net.Uri parts, DocumentsContract,
// MediaStore column names, ContentResolver (the phone has no content provider an app could query, so queries answer
// null as Android does for an unknown authority), ICursor, Settings.Secure (ANDROID_ID), Build.Serial/GetSerial,
// PackageManager.HasSystemFeature, Java.Nio FileTime.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AndroidStandIn;

namespace AndroidStandIn
{
    public static class Storage
    {
        public const string Variable = "ANDROID_STORAGE";

        /// <summary>Host folder that stands for /storage.</summary>
        public static string Root
        {
            get
            {
                string root = System.Environment.GetEnvironmentVariable(Variable);
                if (string.IsNullOrEmpty(root))
                {
                    root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-stand-in", "storage");
                }
                return root;
            }
        }

        /// <summary>The internal shared volume (/storage/emulated/0).</summary>
        public static string Emulated => System.IO.Path.Combine(Root, "emulated", "0");

        /// <summary>The memory cards in the slot: folders under the root named like a FAT volume id (1A2B-3C4D).</summary>
        internal static string[] Cards()
        {
            if (!Directory.Exists(Root))
            {
                return new string[0];
            }
            return Directory.GetDirectories(Root)
                .Where(d => System.Text.RegularExpressions.Regex.IsMatch(System.IO.Path.GetFileName(d), "^[0-9A-F]{4}-[0-9A-F]{4}$"))
                .OrderBy(d => d, StringComparer.Ordinal).ToArray();
        }

        internal static bool IsUnder(string path, string folder)
        {
            string full = System.IO.Path.GetFullPath(path).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string top = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            return full.StartsWith(top, StringComparison.Ordinal);
        }
    }
}

namespace Java.IO
{
    public partial class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public override string ToString() => Path;
    }
}

namespace Android.Content
{
    public abstract partial class Context
    {
        public virtual ContentResolver ContentResolver => new ContentResolver();

        public virtual Android.Content.PM.PackageManager PackageManager => new Android.Content.PM.PackageManager();

        /// <summary>The app's folder on the internal shared volume: Android/data/&lt;package&gt;/files[/type], created when missing.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type) => FilesDir(Storage.Emulated, type);

        /// <summary>One entry per shared volume: the internal one first, then each memory card.</summary>
        public virtual Java.IO.File[] GetExternalFilesDirs(string type) =>
            new[] { GetExternalFilesDir(type) }.Concat(Storage.Cards().Select(card => FilesDir(card, type))).ToArray();

        private Java.IO.File FilesDir(string volume, string type)
        {
            string dir = System.IO.Path.Combine(volume, "Android", "data", PackageName, "files");
            if (!string.IsNullOrEmpty(type))
            {
                dir = System.IO.Path.Combine(dir, type);
            }
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }
    }

    public partial class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver()
        {
        }

        /// <summary>Null: no content provider on the phone answers for the uri's authority.</summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return null;
        }
    }
}

namespace Android.Content.PM
{
    public partial class PackageManager : Java.Lang.Object
    {
        public const string FeatureBluetooth = "android.hardware.bluetooth";
        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";
        public const string FeatureUsbHost = "android.hardware.usb.host";

        internal PackageManager()
        {
        }

        /// <summary>The stand-in phone has classic Bluetooth, Bluetooth LE and USB host.</summary>
        public virtual bool HasSystemFeature(string name) =>
            name == FeatureBluetooth || name == FeatureBluetoothLe || name == FeatureUsbHost;
    }
}

namespace Android.Database
{
    public partial interface ICursor : IDisposable
    {
        int ColumnCount { get; }
        bool MoveToFirst();
        string GetColumnName(int columnIndex);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
        void Close();
    }
}

namespace Android.Net
{
    public partial class Uri
    {
        private System.Uri Parsed => System.Uri.TryCreate(_text, UriKind.Absolute, out System.Uri u) ? u : null;

        public string Scheme => Parsed?.Scheme;

        public string Authority => Parsed == null || Parsed.IsFile ? null : Parsed.Authority;

        /// <summary>The decoded path ("/document/primary:Download/a.csv").</summary>
        public string Path => Parsed == null ? null : System.Uri.UnescapeDataString(Parsed.AbsolutePath);

        /// <summary>The decoded segments of the path as written: an escaped '/' stays inside its segment.</summary>
        public System.Collections.Generic.IList<string> PathSegments => Parsed == null
            ? new string[0]
            : Parsed.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(System.Uri.UnescapeDataString).ToArray();
    }
}

namespace Android.Provider
{
    public partial class DocumentsContract : Java.Lang.Object
    {
        /// <summary>A content uri of the form content://authority/document/id (or .../tree/x/document/id).</summary>
        public static bool IsDocumentUri(Android.Content.Context context, Android.Net.Uri uri)
        {
            if (uri == null || !"content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            var segments = uri.PathSegments;
            return (segments.Count == 2 && segments[0] == "document") || (segments.Count == 4 && segments[0] == "tree" && segments[2] == "document");
        }

        public static string GetDocumentId(Android.Net.Uri uri)
        {
            var segments = uri.PathSegments;
            int i = segments.IndexOf("document");
            if (i < 0 || i + 1 >= segments.Count)
            {
                throw new Java.Lang.IllegalArgumentException("Invalid URI: " + uri);
            }
            return segments[i + 1];
        }
    }

    public partial class MediaStore : Java.Lang.Object
    {
        public partial class MediaColumns
        {
            public const string DisplayName = "_display_name";
            public const string Size = "_size";
        }
    }

    public partial class Settings : Java.Lang.Object
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionManageAppAllFilesAccessPermission = "android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION";

        public partial class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>ANDROID_ID: 16 hex digits, fixed for the app on this phone; null for other names.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                {
                    return null;
                }
                byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes("stand-in phone/" + Phone.Package.PackageName));
                return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
            }
        }
    }
}

namespace Android.OS
{
    public static partial class Build
    {
        /// <summary>Apps cannot read the serial number since Android 8.</summary>
        public static string Serial => "unknown";

        /// <summary>Needs READ_PRIVILEGED_PHONE_STATE, which no ordinary app holds (Android 10 and later).</summary>
        public static string GetSerial()
        {
            throw new Java.Lang.SecurityException("getSerial: The user " + 10000 + " does not meet the requirements to access device identifiers.");
        }
    }

    public partial class Environment : Java.Lang.Object
    {
        public static string DirectoryDownloads => "Download";

        /// <summary>All-files access granted to the app (from the settings screen).</summary>
        public static bool IsExternalStorageManager => AndroidStandIn.Permissions.AllFilesAccess;

        public static bool InvokeIsExternalStorageEmulated(Java.IO.File path) => Storage.IsUnder(path.Path, System.IO.Path.Combine(Storage.Root, "emulated"));

        /// <summary>Removable volumes are the memory cards (/storage/XXXX-XXXX).</summary>
        public static bool InvokeIsExternalStorageRemovable(Java.IO.File path) =>
            Storage.IsUnder(path.Path, Storage.Root) && !InvokeIsExternalStorageEmulated(path);
    }
}

namespace Java.Nio.FileNio.Attributes
{
    public sealed partial class FileTime : Java.Lang.Object
    {
        private readonly long _millis;

        private FileTime(long millis)
        {
            _millis = millis;
        }

        public static FileTime FromMillis(long value) => new FileTime(value);

        public long ToMillis() => _millis;
    }
}
