/*
 * Finds the app-specific folders on external storage and turns them into volume roots or display
 * paths. GetMostExternalCardsPath and GetExternalStoragePath choose between the single-folder
 * lookup and the multi-volume lookup. GetExternalStoragePath then cuts the result back to the
 * volume root, and ChangeToUserFriendlyPathName swaps that root for a localized label.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using AndroidX.Core.Content;
using Java.IO;
using Android.Content.Res;
using ElneLio.ForAndroid.Properties;

namespace ElneLio.ForAndroid
{
    public class ExternalSdStorageHelper
    {
        /// <summary>
        /// Emulated selects the single app files folder and Removable the multi-volume lookup,
        /// which can still fall back to an emulated volume.
        /// </summary>
        public enum ExternalSdStorageType
        {
            Emulated = 0,
            Removable = 1
        }

        /// <summary>
        /// API 20 and below get the single app files directory. Newer versions prefer a removable
        /// volume and fall back to the emulated one.
        /// </summary>
        public static string GetMostExternalCardsPath()
        {
            string externalStoragePath = "";

            if ((int)Android.OS.Build.VERSION.SdkInt <= 20)
            {
                externalStoragePath = GetExternalSdCardPath();
            }
            else
            {
                externalStoragePath = GetExternalSdCardPathEx();
            }

            return externalStoragePath;
        }

        static string GetExternalSdCardPath()
        {
            // With an empty type this is the app's own files folder on the primary external
            // volume, under Android/data.
            return Application.Context.GetExternalFilesDir("").Path;
        }

        static string GetExternalSdCardPathEx()
        {
            string path = String.Empty;

            // Gives one app folder per volume, primary first. An entry can be null for a volume
            // that is not ready, hence the null check on the second one.
            var externalFilesDirectories = Application.Context.GetExternalFilesDirs(null);

            if (externalFilesDirectories.Any())
            {
                if (externalFilesDirectories.Length > 1)//based on http://stackoverflow.com/questions/11281010/how-can-i-get-external-sd-card-path-for-android-4-0/13648873
                {
                    var secondExternalStoragePath = externalFilesDirectories[1];
                    if (secondExternalStoragePath != null && Android.OS.Environment.InvokeIsExternalStorageRemovable(secondExternalStoragePath))//http://stackoverflow.com/questions/23238698/sdk-version-independent-api-for-android-isexternalstorageremovable
                    {
                        path = secondExternalStoragePath.AbsolutePath;
                    }
                }

                // Empty here means no removable second volume was found. The first entry is then
                // taken only if it is emulated; otherwise an empty string is returned.
                if (path == String.Empty)
                {
                    //For some reason (wrong position is set) of path, try get result from emulated...
                    var firstExternalStoragePath = externalFilesDirectories[0];
                    if (Android.OS.Environment.InvokeIsExternalStorageEmulated(firstExternalStoragePath))
                    {
                        path = firstExternalStoragePath.AbsolutePath;
                    }
                }
            }

            return path;
        }

        public static string GetExternalStoragePath(ExternalSdStorageType type)
        {
            string externalStoragePath = "";

            if (type == ExternalSdStorageType.Emulated)
            {
                externalStoragePath = GetExternalSdCardPath();
            }
            else
            {
                externalStoragePath = GetExternalSdCardPathEx();
            }

            if (!string.IsNullOrEmpty(externalStoragePath))
            {
                // Cuts just before the first "Android" to reach the volume root, keeping the
                // trailing slash, e.g. /storage/emulated/0/Android/data/pkg/files becomes
                // /storage/emulated/0/.
                externalStoragePath = externalStoragePath.Substring(0, externalStoragePath.IndexOf("Android"));
            }

            return externalStoragePath;
        }

        public static string ChangeToUserFriendlyPathName(string pathToPresent)
        {
            // Whether the given path lies on emulated storage decides which root is looked up.
            var type = Android.OS.Environment.InvokeIsExternalStorageEmulated(new File(pathToPresent)) ? ExternalSdStorageType.Emulated : ExternalSdStorageType.Removable;

            string virtualPath = GetExternalStoragePath(type);
            if (string.IsNullOrEmpty(virtualPath))
                return pathToPresent;
            return pathToPresent.Replace(virtualPath, type == ExternalSdStorageType.Emulated ?
                Messages.txtDeviceInternalMemory + ":/" : Messages.txtMemoryCard + ":/");
        }
    }
}
