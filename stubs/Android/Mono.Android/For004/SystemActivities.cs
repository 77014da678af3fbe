// Stand-in for the phone's own screens that ElneLio.ForAndroid reaches through intents: the document picker
// (DocumentsUI) that ACTION_GET_CONTENT opens through the system chooser (Intent.CreateChooser), listing the files of
// the shared volumes (see Storage) as a list dialog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace AndroidStandIn
{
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
}
