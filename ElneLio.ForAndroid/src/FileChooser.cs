/*
 * An activity that opens the system file picker as soon as it is created, turns the picked URI
 * into a file system path, and returns it to the caller. OnCreate reads the MIME type and starts
 * the chooser. OnActivityResult resolves the path through GetRealPathFromUri, checks that it
 * exists and fits the type, and returns it under EXTRA_SELECTED_PATH. For downloads and media
 * provider URIs, which hold no path, the name, size and modified time are read from the provider
 * and the matching file is searched for on disk. Failures are shown as toasts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Database;
using Android.OS;
using Android.Provider;
using Android.Widget;
using log4net;
using Java.Nio.FileNio.Attributes;
using ElneLio.ForAndroid.Properties;

namespace ElneLio.ForAndroid
{
    [Activity(Label = "File choice")]
    public class FileChooser : Activity
    {
        /// <summary>
        /// The file type and index extras come in with the starting intent; the selected path goes
        /// back in the result intent.
        /// </summary>
        public const string EXTRA_SELECTED_PATH = "SelectedFile";
        public const string EXTRA_SELECTED_URI = "SelectedUri";
        public const string EXTRA_FILE_TYPE_TO_SELECT = "FileType";
        public const string EXTRA_LAST_SELECTED_PATH_INDEX = "LastSelectedPathIndex";

        /// <summary>
        /// Backed by sbyte so the int extra can be narrowed in OnCreate; its member count also
        /// sizes the static URI array below.
        /// </summary>
        public enum LastSelectedPathIndex : sbyte
        {
            First = 0,
            Last = 1
        }

        #region Fields


        private static readonly ILog Logger = LogManager.GetLogger(typeof(FileChooser));

        private const string INTERNAL_DISK_DOCID = "primary";

        /// <summary>
        /// Static, so it outlives any one activity instance; its length is the number of
        /// LastSelectedPathIndex values, two.
        /// </summary>
        private static Android.Net.Uri[] _lastOpenedUri = new Android.Net.Uri[Enum.GetValues(typeof(LastSelectedPathIndex)).Length];
        private LastSelectedPathIndex _lastSelectedPathIndex;

        /// <summary>
        /// Request code for file
        /// </summary>
        private const int CHOOSE_FILE_REQUEST_CODE = 1;

        private const bool _wasDownloadDirSelected = false;

        /// <summary>
        /// Set once in OnCreate and read again by CheckValidFileExtension to judge the picked file.
        /// </summary>
        private string _mimeType;

        #endregion

        #region Activity methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Title = Messages.txtFileChooser;

            base.OnCreate(savedInstanceState);

            _mimeType = Intent.GetStringExtra(EXTRA_FILE_TYPE_TO_SELECT) ?? "*/*";
            if (Intent.HasExtra(EXTRA_LAST_SELECTED_PATH_INDEX))
            {
                _lastSelectedPathIndex = (LastSelectedPathIndex)(sbyte)Intent.GetIntExtra(EXTRA_LAST_SELECTED_PATH_INDEX, Int32.MinValue);
            }

            BrowseForFileType(_mimeType);
        }

        public string GetDeviceManufacturer()
        {
            return Android.OS.Build.Manufacturer;
        }

        /// <summary>
        /// A result other than Ok, such as backing out of the picker, sets no result, so the caller
        /// sees the default canceled result. Only a resolved, existing path of the right type is
        /// returned with Ok. Resolution errors are logged and shown as a toast, not thrown, and the
        /// activity finishes in every case.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);

            if (resultCode == Result.Ok)
            {
                if (requestCode == CHOOSE_FILE_REQUEST_CODE)//File list choose...
                {
                    try
                    {
                        string sourcePath = PrepareFilePath(intent.Data);

                        // A wrong type only shows a toast and sets no result, so the caller gets
                        // no path.
                        if (!CheckValidFileExtension(sourcePath))
                        {
                            Toast.MakeText(ApplicationContext, Messages.msgSelectedFileIsNotExpectedType, ToastLength.Long).Show();

                        }
                        else
                        {
                            var returnIntent = new Intent();
                            returnIntent.PutExtra(EXTRA_SELECTED_PATH, sourcePath);
                            SetResult(Result.Ok, returnIntent);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error occurred during choosing file.", ex);
                        Toast.MakeText(ApplicationContext, ex.Message, ToastLength.Long).Show();
                    }

                }
            }

            Finish();
        }

        /// <summary>
        /// A null or empty path fails. Only the XML and CSV types restrict the extension; any other
        /// type passes. The comparison is ordinal and case-sensitive, so report.XML fails under
        /// text/xml.
        /// </summary>
        private bool CheckValidFileExtension(string selectedFilePath)
        {
            
            if (!string.IsNullOrEmpty(selectedFilePath))
            {
                string extension = Path.GetExtension(selectedFilePath);
                switch(_mimeType)
                {
                    case "*/*": return true;
                    case "text/xml": return extension.Equals(".xml");
                    case "text/comma-separated-values": return extension.Equals(".csv");
                    default: return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds an existence check to GetRealPathFromUri. A null or missing path throws
        /// ArgumentException with the path in its message, which OnActivityResult turns into a
        /// toast.
        /// </summary>
        private string PrepareFilePath(Android.Net.Uri uri)
        {
            string filePath = GetRealPathFromUri(uri);


            if (!System.IO.File.Exists(filePath))
                throw new ArgumentException(Messages.msgFileNotExist + System.Environment.NewLine + filePath);

            return filePath;
        }

        #endregion



        #region Methods

        /// <summary>
        /// Each of the three checks compares the URI authority with a fixed provider name; a null
        /// authority just compares unequal.
        /// </summary>
        private static bool IsDownloadsDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        private static bool IsMediaDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }

        private static bool IsExternalStorageDocument(Android.Net.Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        /// <summary>
        /// Starts from the URI's own path and refines it by URI kind. Document URIs are resolved
        /// through their document ID, other content URIs through a path rewrite or the provider's
        /// _data column, and file URIs by their path. The content branch can return null, which
        /// PrepareFilePath rejects.
        /// </summary>
        private string GetRealPathFromUri(Android.Net.Uri uri)
        {
            
            string filePath = uri.Path;

            if (DocumentsContract.IsDocumentUri(ApplicationContext, uri))
            {

                // A document ID such as primary:Download/a.csv splits into nameSpace primary and
                // nameSpaceName Download/a.csv. An ID with no colon is taken as a name on the
                // internal disk.
                string[] nameSpaceParts = DocumentsContract.GetDocumentId(uri).Split(':');

                if (nameSpaceParts.Length > 0)
                {
                    string nameSpace = nameSpaceParts.Length > 1 ? nameSpaceParts[0] : INTERNAL_DISK_DOCID;

                    string nameSpaceName = nameSpaceParts.Length > 1 ? nameSpaceParts[1] : nameSpaceParts[0];


                    // For these two providers the code treats the part after the colon as the
                    // row's _id and queries that row for its metadata.
                    if (IsDownloadsDocument(uri) || IsMediaDocument(uri))
                    {
                        string selection = "_id = ?";

                        using (ICursor metaCursor = this.ApplicationContext.ContentResolver.Query(uri, null, selection, new string[] { nameSpaceName }, null))
                        {
                            if (metaCursor.MoveToFirst())
                            {
                                string fileDisplayName = null;
                                long? fileSize = null;
                                FileTime fileStamp = null;
                                // Columns are matched by name, not position, so the provider's
                                // column order does not matter.
                                for (int i = 0; i < metaCursor.ColumnCount; i++)
                                {
                                    string columnName = metaCursor.GetColumnName(i);
                                    if (columnName == MediaStore.MediaColumns.DisplayName)
                                    {
                                        fileDisplayName = metaCursor.GetString(i);
                                        // Audio names without an extension get .mp3 so the disk
                                        // search can match. nameSpace and nameSpaceName are then
                                        // reset, so the fallback below looks for the display name
                                        // at the internal storage root.
                                        if (nameSpace == "audio" && !Path.HasExtension(fileDisplayName))
                                            fileDisplayName += ".mp3";
                                        nameSpace = INTERNAL_DISK_DOCID;
                                        nameSpaceName = fileDisplayName;


                                    }
                                    else if (columnName == MediaStore.MediaColumns.Size)
                                    {
                                        fileSize = metaCursor.GetLong(i);
                                    }
                                    else if (columnName.ToLower().Contains("modified"))
                                    {
                                        // Any column whose name contains "modified" is read as
                                        // milliseconds for FileTime. A read failure is only logged
                                        // and leaves the stamp null, and with a null stamp the
                                        // disk search matches nothing.
                                        try
                                        {
                                            Int64 longFileStamp = metaCursor.GetLong(i);
                                            fileStamp = FileTime.FromMillis(longFileStamp);
                                            UnixEpochDate.FromUnixSeconds((uint)longFileStamp / 1000);
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Error(ex.Message);
                                        }
                                    }
                                }

                                // Without a display name no search runs, and filePath stays the
                                // URI path for the fallback below.
                                if (!string.IsNullOrEmpty(fileDisplayName))
                                {
                                    // Downloads are searched under the Download folder of internal
                                    // storage. Media files are searched from the internal storage
                                    // root, then from the removable root if it differs.
                                    string downloadedFolder = IsDownloadsDocument(uri) ? Android.OS.Environment.DirectoryDownloads : "";

                                    string externalStoragePath = System.IO.Path.Combine(
                                        ExternalSdStorageHelper.GetExternalStoragePath(ExternalSdStorageHelper.ExternalSdStorageType.Emulated),
                                        downloadedFolder);

                                    List<string> pathsToSearch = new List<string> { externalStoragePath };

                                    if (IsMediaDocument(uri))
                                    {
                                        string storagePath = ExternalSdStorageHelper.GetExternalStoragePath(ExternalSdStorageHelper.ExternalSdStorageType.Removable);

                                        if (!pathsToSearch.Contains(storagePath))
                                        {
                                            pathsToSearch.Add(storagePath);
                                        }
                                    }

                                    foreach (var pathToSearch in pathsToSearch)
                                    {
                                        // The first root that yields a match wins; an empty result
                                        // moves on to the next root.
                                        filePath = MySearchFilePath(pathToSearch, fileDisplayName, fileSize, fileStamp);

                                        if (!string.IsNullOrEmpty(filePath))
                                            break;
                                    }
                                }
                            }
                        }



                    }

                    // Runs when no search ran or nothing matched. The name is joined to the root
                    // picked by nameSpace, e.g. primary:Download/a.csv becomes the internal root
                    // plus Download/a.csv. If that file is missing as well, ArgumentException is
                    // thrown.
                    if (!System.IO.File.Exists(filePath))
                    {
                        filePath = System.IO.Path.Combine(ExternalSdStorageHelper.GetExternalStoragePath(
                            nameSpace.Equals(INTERNAL_DISK_DOCID)
                            ? ExternalSdStorageHelper.ExternalSdStorageType.Emulated
                            : ExternalSdStorageHelper.ExternalSdStorageType.Removable), nameSpaceName);

                        if (!System.IO.File.Exists(filePath))
                            throw new ArgumentException(Messages.msgFileNotExist + System.Environment.NewLine + filePath);
                    }
                }


            }
            else if ("content".Equals(uri.Scheme, StringComparison.InvariantCultureIgnoreCase))//https://stackoverflow.com/questions/5657411/android-getting-a-file-uri-from-a-content-uri?rq=3
            {
                // A path holding this segment is rewritten and returned without asking the
                // provider, e.g. /device_storage/0/a.csv becomes /storage/emulated/0/a.csv.
                const string androidExternalDevicePath = "/device_storage/"; //https://stackoverflow.com/questions/26681502/android-file-uri-is-not-accepted-any-more
                if (filePath.Contains(androidExternalDevicePath))
                {
                    return filePath.Replace(androidExternalDevicePath, "/storage/emulated/");
                }

                // Otherwise the provider's _data column supplies the path, which can be null.
                return GetDataColumn(ApplicationContext, uri, null, null);
            }
            else if ("file".Equals(uri.Scheme, StringComparison.InvariantCultureIgnoreCase))//https://stackoverflow.com/questions/5657411/android-getting-a-file-uri-from-a-content-uri?rq=3
            {
                return uri.Path;
            }

            return filePath;
        }


        /// <summary>
        /// Depth-first search: files in the folder itself are checked first, then each subfolder in
        /// turn, and the first match is returned, or an empty string. Subfolders that deny access
        /// are skipped and any other error propagates. Listing the starting folder itself is
        /// outside the try, so an access error there is thrown to the caller.
        /// </summary>
        private static string MySearchFilePath(string parentFolder, string onlyFileName, long? fileSize, FileTime fileStamp)
        {
            string filePath = MySearchLocalFiles(parentFolder, onlyFileName, fileSize, fileStamp);

            if (!string.IsNullOrEmpty(filePath))
                return filePath;

            var firstLevelSubFolders = Directory.EnumerateDirectories(parentFolder).ToList();

            foreach (var subFolder in firstLevelSubFolders)
            {
                try
                {
                    filePath = MySearchFilePath(subFolder, onlyFileName, fileSize, fileStamp);

                    if (!string.IsNullOrEmpty(filePath))
                        return filePath;
                }
                catch (UnauthorizedAccessException)
                {

                }
                catch (Exception)
                {
                    throw;
                }

            }

            return "";
        }

        /// <summary>
        /// A file matches only if its name, byte length and last write time all agree. The time is
        /// compared in whole UTC seconds against the FileTime.
        /// </summary>
        private static string MySearchLocalFiles(string parentFolder, string onlyFileName, long? fileSize, FileTime fileStamp)
        {
            // The name is the search pattern, so only entries with that name in this folder are
            // listed, not subfolders. Each hit must still agree on size and time.
            var filesInFolder = Directory.EnumerateFiles(parentFolder, onlyFileName).ToList();

            foreach (var fileInFolder in filesInFolder)
            {
                FileInfo fileInfo = new FileInfo(fileInFolder);

                if (fileInfo.Exists && fileSize != null && fileInfo.Length == fileSize && fileStamp != null)
                {
                    // Both sides are truncated to whole seconds, e.g. a stamp of 5500 ms and a
                    // write time of 5.9 s both give 5 and match.
                    if (new DateTimeOffset(fileInfo.LastWriteTimeUtc).ToUnixTimeSeconds() == fileStamp.ToMillis() / 1000)
                    {
                        return fileInfo.FullName;
                    }
                }
            }

            return "";

        }

        /// <summary>
        /// Queries only the _data column with the given filter and returns the first row's value. A
        /// null cursor or no row gives null. Any failure, including a missing column, is rethrown
        /// wrapped with the URI path, and the cursor is closed in every case.
        /// </summary>
        public static string GetDataColumn(Android.Content.Context context, Android.Net.Uri uri, string selection,
            string[] selectionArgs)
        {
            ICursor cursor = null;
            const string column = "_data";
            string[] projection =
            {
                column
            };

            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    int index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(index);

                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to resolve path: " + uri.Path, e);
            }
            finally
            {
                if (cursor != null)
                    cursor.Close();
            }
            return null;
        }




        #endregion

        #region Public methods

        /// <summary>
        /// Builds a get-content request limited to openable items of the MIME type and shows it
        /// through a chooser; the reply arrives in OnActivityResult under CHOOSE_FILE_REQUEST_CODE.
        /// When no app can handle it, a short toast is shown and the activity is not finished here.
        /// </summary>
        public void BrowseForFileType(string mimeType)
        {
            Intent intent = new Intent(Intent.ActionGetContent);

            intent.SetType(mimeType);
            intent.AddCategory(Intent.CategoryOpenable);
            
            try
            {
                Intent destinationIntent = Intent.CreateChooser(intent, Messages.SelectFile);

                StartActivityForResult(destinationIntent, CHOOSE_FILE_REQUEST_CODE);
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText(ApplicationContext, Messages.msgNoFilesManager, ToastLength.Short).Show();

            }



        }


        #endregion
    }
}
