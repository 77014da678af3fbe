// Stand-in for the phone's own screens that ElneLio.ForAndroid reaches through intents: the document picker
// (DocumentsUI) that ACTION_GET_CONTENT opens through the system chooser (Intent.CreateChooser), listing the files of
// the shared volumes (see Storage) as a list dialog; the Settings screens an app opens for its permissions (app info
// with the runtime permission switches, all-files access), each a list dialog whose items switch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace AndroidStandIn
{
    public static partial class Phone
    {
        /// <summary>
        /// The phone's screens for implicit intents: the chooser around ACTION_GET_CONTENT opens the document picker at
        /// once (the only app that offers content), the two settings actions open Settings.
        /// </summary>
        static partial void ResolveActivity(Intent intent, ref Type type)
        {
            if (intent.Action == Intent.ActionChooser && intent.Target?.Action == Intent.ActionGetContent)
            {
                type = typeof(DocumentsActivity);
            }
            else if (intent.Action == Android.Provider.Settings.ActionApplicationDetailsSettings ||
                     intent.Action == Android.Provider.Settings.ActionManageAppAllFilesAccessPermission)
            {
                type = typeof(SettingsActivity);
            }
        }
    }

    /// <summary>
    /// The document picker: the files of internal storage, then of each memory card (the apps' own Android folder left
    /// out), not filtered by MIME type. Choosing one returns Ok with its document uri
    /// (content://com.android.externalstorage.documents/document/&lt;volume&gt;:&lt;path&gt;, the volume "primary" for
    /// internal storage); back returns Canceled.
    /// </summary>
    [Activity(Label = "Files")]
    public sealed class DocumentsActivity : Activity
    {
        private const string Authority = "com.android.externalstorage.documents";
        private readonly List<string> _documentIds = new List<string>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            var labels = new List<string>();
            var volumes = new[] { Tuple.Create("primary", Storage.Emulated) }
                .Concat(Storage.Cards().Select(card => Tuple.Create(System.IO.Path.GetFileName(card), card)));
            foreach (var volume in volumes.Where(v => Directory.Exists(v.Item2)))
            {
                foreach (string file in Directory.EnumerateFiles(volume.Item2, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string relative = System.IO.Path.GetRelativePath(volume.Item2, file).Replace('\\', '/');
                    if (!relative.StartsWith("Android/", StringComparison.Ordinal))
                    {
                        _documentIds.Add(volume.Item1 + ":" + relative);
                        labels.Add((volume.Item1 == "primary" ? "Internal storage" : volume.Item1) + "/" + relative);
                    }
                }
            }
            var dialog = new AlertDialog.Builder(this)
                .SetTitle(Intent?.GetStringExtra(Intent.ExtraTitle) ?? Title)
                .SetSingleChoiceItems(labels.ToArray(), -1, (s, e) =>
                {
                    string uri = "content://" + Authority + "/document/" + Uri.EscapeDataString(_documentIds[e.Which]);
                    SetResult(Result.Ok, new Intent { Data = Android.Net.Uri.Parse(uri) });
                    Finish();
                })
                .Create();
            dialog.CancelEvent += (s, e) => Finish();
            dialog.Show();
        }
    }

    /// <summary>
    /// Settings, opened for ACTION_APPLICATION_DETAILS_SETTINGS (the app's runtime permissions, each item switches one)
    /// or ACTION_MANAGE_APP_ALL_FILES_ACCESS_PERMISSION (one switch). Back leaves it with Canceled, as Settings does.
    /// </summary>
    [Activity(Label = "Settings")]
    public sealed class SettingsActivity : Activity
    {
        private static readonly string[] RuntimePermissions =
        {
            Android.Manifest.Permission.AccessFineLocation,
            Android.Manifest.Permission.ReadExternalStorage,
            Android.Manifest.Permission.WriteExternalStorage
        };

        protected override void OnCreate(Bundle savedInstanceState) => ShowSwitches();

        private void ShowSwitches()
        {
            bool allFiles = Intent.Action == Android.Provider.Settings.ActionManageAppAllFilesAccessPermission;
            string[] items = allFiles
                ? new[] { "Allow access to manage all files: " + (Permissions.AllFilesAccess ? "on" : "off") }
                : RuntimePermissions.Select(p => p.Substring(p.LastIndexOf('.') + 1) + ": " + (Permissions.Check(p) == Permission.Granted ? "allowed" : "not allowed")).ToArray();
            var dialog = new AlertDialog.Builder(this)
                .SetTitle(allFiles ? "All files access" : "App info")
                .SetSingleChoiceItems(items, -1, (s, e) =>
                {
                    if (allFiles)
                    {
                        Permissions.AllFilesAccess = !Permissions.AllFilesAccess;
                    }
                    else
                    {
                        string permission = RuntimePermissions[e.Which];
                        Permissions.Set(permission, Permissions.Check(permission) != Permission.Granted);
                    }
                    ((Dialog)s).Dismiss();
                    ShowSwitches();
                })
                .Create();
            dialog.CancelEvent += (s, e) => Finish();
            dialog.Show();
        }
    }
}
