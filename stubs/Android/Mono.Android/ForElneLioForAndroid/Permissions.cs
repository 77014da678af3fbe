// Stand-in for Android's permission system as ElneLio.ForAndroid's PermissionsHelper meets it: Manifest.Permission
// names, Content.PM.Permission, Context.CheckSelfPermission, AndroidX ActivityCompat.RequestPermissions (the phone
// shows its "Allow ...?" dialog; the answer comes back through Activity.OnRequestPermissionsResult) and
// ShouldShowRequestPermissionRationale, and Environment.IsExternalStorageManager (all-files access, which no
// runtime dialog grants). Normal permissions (such as BLUETOOTH) are granted at install, runtime ones start denied.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;

namespace Android
{
    public partial class Manifest
    {
        public partial class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string ManageExternalStorage = "android.permission.MANAGE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace AndroidStandIn
{
    /// <summary>The phone's record of what the installed app may do.</summary>
    public static class Permissions
    {
        private static readonly HashSet<string> Granted = new HashSet<string>();
        private static readonly HashSet<string> Refused = new HashSet<string>();
        private static bool _allFilesAccess;

        /// <summary>Granted at install time, without asking.</summary>
        private static readonly string[] Normal = { Android.Manifest.Permission.Bluetooth };

        /// <summary>Special access that only a settings screen grants; CheckSelfPermission reports it denied.</summary>
        private static readonly string[] Special = { Android.Manifest.Permission.ManageExternalStorage };

        public static Permission Check(string permission)
        {
            lock (Granted)
            {
                return Normal.Contains(permission) || Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
            }
        }

        /// <summary>All-files access (Settings, "Allow access to manage all files").</summary>
        public static bool AllFilesAccess
        {
            get { lock (Granted) { return _allFilesAccess; } }
            set { lock (Granted) { _allFilesAccess = value; } }
        }

        /// <summary>Forgets every answer (a fresh install).</summary>
        public static void Reset()
        {
            lock (Granted)
            {
                Granted.Clear();
                Refused.Clear();
                _allFilesAccess = false;
            }
        }

        /// <summary>The user's switch for the permission on the app's settings screen.</summary>
        internal static void Set(string permission, bool granted)
        {
            lock (Granted)
            {
                if (granted)
                {
                    Granted.Add(permission);
                    Refused.Remove(permission);
                }
                else
                {
                    Granted.Remove(permission);
                }
            }
        }

        internal static bool WasRefused(string permission)
        {
            lock (Granted)
            {
                return Refused.Contains(permission);
            }
        }

        /// <summary>
        /// What the phone does for ActivityCompat.RequestPermissions: permissions already granted or normal ones
        /// answer Granted, special ones Denied, and for the others it shows one "Allow ...?" dialog; then the activity
        /// hears OnRequestPermissionsResult on the UI thread.
        /// </summary>
        internal static void Request(Activity activity, string[] permissions, int requestCode)
        {
            Phone.Ui.Post(() =>
            {
                string[] ask = permissions.Where(p => Check(p) != Permission.Granted && !Special.Contains(p)).Distinct().ToArray();
                if (ask.Length == 0)
                {
                    Answer(activity, permissions, requestCode);
                    return;
                }
                var dialog = new AlertDialog.Builder(activity);
                dialog.SetTitle(activity.Title ?? Phone.Package.PackageName);
                dialog.SetMessage("Allow " + Phone.Package.PackageName + " to use: " + string.Join(", ", ask.Select(p => p.Substring(p.LastIndexOf('.') + 1))) + "?");
                dialog.SetCancelable(false);
                dialog.SetPositiveButton("Allow", (s, e) =>
                {
                    lock (Granted)
                    {
                        Granted.UnionWith(ask);
                        Refused.ExceptWith(ask);
                    }
                    Answer(activity, permissions, requestCode);
                });
                dialog.SetNegativeButton("Don't allow", (s, e) =>
                {
                    lock (Granted)
                    {
                        Refused.UnionWith(ask);
                    }
                    Answer(activity, permissions, requestCode);
                });
                dialog.Show();
            });
        }

        private static void Answer(Activity activity, string[] permissions, int requestCode)
        {
            activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(Check).ToArray());
        }
    }

    public static partial class Phone
    {
        /// <summary>A new phone run starts with no permission answers.</summary>
        static partial void ResetMore()
        {
            Permissions.Reset();
        }
    }
}

namespace Android.Content
{
    public abstract partial class Context
    {
        public virtual Permission CheckSelfPermission(string permission) => AndroidStandIn.Permissions.Check(permission);
    }
}

namespace Android.App
{
    public partial class Activity
    {
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace AndroidX.Core.App
{
    public partial class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            AndroidStandIn.Permissions.Request(activity, permissions, requestCode);
        }

        /// <summary>True after the user refused the permission once and it is still not granted (Android's rule).</summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission)
        {
            return AndroidStandIn.Permissions.Check(permission) != Permission.Granted && AndroidStandIn.Permissions.WasRefused(permission);
        }
    }
}
