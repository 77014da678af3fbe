/*
 * Checks Android runtime permissions for storage and fine location, requests them, and hands the
 * outcome to callbacks the caller supplies. RequestPermission saves the callbacks in instance
 * fields and fills a static permission list. If everything in that list is already granted, it
 * runs the granted callback at once; otherwise it asks the system for the missing entries. The
 * system's answer arrives in OnRequestPermissionsResult, which either runs a callback or shows a
 * dialog leading to the settings screen. The return from settings lands in OnActivityResult, which
 * checks the state again before choosing a callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using ElneLio.ForAndroid.Properties;

namespace ElneLio.ForAndroid
{
    public class PermissionsHelper: AppCompatActivity
    {
        /// <summary>
        /// Static, so every instance shares it, and each RequestPermission call replaces it. It
        /// stays null until the first call, so PermissionAlreadyRequested and the
        /// ManageExternalStorage path of OnActivityResult need RequestPermission to run first.
        /// </summary>
        private static List<string> _permissionsToCheck;
        /// <summary>
        /// Overwritten on every RequestPermission call and read later by the result handlers and
        /// dialog buttons, so a second request before the first finishes redirects the first one's
        /// outcome.
        /// </summary>
        private Action _permissionsGrantedAction;
        private Action _permissionsDeniedAction;
        /// <summary>
        /// Checks each storage permission for this API level. A permission the check reports as not
        /// granted still passes when it is ManageExternalStorage, the API is above P and the app is
        /// the external storage manager. The method returns false at the first entry that fails
        /// neither test.
        /// </summary>
        public bool HasAccessStoragePermission()
        {
            List<string> permissionsToCheck = GetAccessStoragePermissions();
            foreach (string permision in permissionsToCheck)
            {
                if (Application.Context.CheckSelfPermission(permision) != Permission.Granted)
                    if (!(permision == Android.Manifest.Permission.ManageExternalStorage && Build.VERSION.SdkInt > BuildVersionCodes.P && Android.OS.Environment.IsExternalStorageManager))
                        return false;
            }
            return true;
        }
        /// <summary>
        /// Either finishes synchronously by running a callback, or starts a system request whose
        /// result later reaches OnRequestPermissionsResult. Both callbacks may be null and are
        /// invoked with null-conditional calls.
        /// </summary>
        public void RequestPermission(PermissionRequest requests, Action onPermissionsGrantedAction = null, Action onPermissionsDeniedAction = null)
        {
            _permissionsGrantedAction = onPermissionsGrantedAction;
            _permissionsDeniedAction = onPermissionsDeniedAction;
            _permissionsToCheck = new List<string>();
            // Because of the else-if chain, only the first matching flag in the order storage,
            // Bluetooth, location adds permissions. For example, requests = ExternalStorage |
            // Localization = 10 adds only the storage entry.
            if ((requests & PermissionRequest.ExternalStorage) == PermissionRequest.ExternalStorage)
            {
                _permissionsToCheck.AddRange(GetAccessStoragePermissions());
            }
            else if ((requests & PermissionRequest.Bluetooth) == PermissionRequest.Bluetooth)
            {
                _permissionsToCheck.Add(Android.Manifest.Permission.Bluetooth);
            }
            else if ((requests & PermissionRequest.Localization) == PermissionRequest.Localization)
            {
                _permissionsToCheck.AddRange(LocationPermissions);
            }
            // The early exit for storage that is already granted runs only when ExternalStorage is
            // the sole flag set. If any other flag is also set, the code falls through to the
            // general PermissionAlreadyRequested check below.
            if (requests == PermissionRequest.ExternalStorage)
            {
                if (HasAccessStoragePermission())
                {
                    _permissionsGrantedAction?.Invoke();
                    return;
                }
            }
            // Returns true for an empty list. For example, requests = EnumLastValue (16) adds
            // nothing, so the granted callback runs without asking the user.
            if (PermissionAlreadyRequested(ApplicationContext))
            {
                _permissionsGrantedAction?.Invoke();
                return;
            }

            // Only the missing permissions are sent to the system, so permissions that are already
            // granted are never shown to the user again.
            List<string> nonGrantedPermissions = new List<string>();
            foreach (string permissionToCheck in _permissionsToCheck)
            {
                if (ApplicationContext.CheckSelfPermission(permissionToCheck) != Permission.Granted)
                {
                    nonGrantedPermissions.Add(permissionToCheck);
                }
            }
            if (nonGrantedPermissions.Count > 0)
            {
                // The request code 44 is passed along, but OnRequestPermissionsResult never reads
                // requestCode.
                ActivityCompat.RequestPermissions(this, nonGrantedPermissions.ToArray(), 44);
                return;
            }
            // This point is reached only when the list holds a permission that is not granted yet
            // nothing was collected as ungranted. With the PermissionAlreadyRequested check above,
            // that cannot happen.
            onPermissionsDeniedAction?.Invoke();
        }
        /// <summary>
        /// Always returns exactly one entry: WriteExternalStorage below API R (30), and
        /// ManageExternalStorage from R on.
        /// </summary>
        private static List<string> GetAccessStoragePermissions()
        {
            List<string> permissionsToCheck = new List<string>();
            if (Build.VERSION.SdkInt < BuildVersionCodes.R)
                permissionsToCheck.Add(Android.Manifest.Permission.WriteExternalStorage);
            else
                permissionsToCheck.Add(Android.Manifest.Permission.ManageExternalStorage);
            return permissionsToCheck;
        }

        /// <summary>
        /// Reads the static list that RequestPermission filled and returns false at the first
        /// permission that is not granted. An empty list gives true.
        /// </summary>
        internal static bool PermissionAlreadyRequested(Context applicationContext)
        {
            foreach (string permissionToCheck in _permissionsToCheck)
            {
                if (applicationContext.CheckSelfPermission(permissionToCheck) != Permission.Granted)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Holds one entry, so the location checks reduce to the fine-location permission.
        /// </summary>
        private static readonly string[] LocationPermissions =
        {
            Android.Manifest.Permission.AccessFineLocation,
        };
        /// <summary>
        /// Walks the returned permissions in order, and may run the granted callback once for each
        /// granted storage or location entry. For example, two granted entries run it twice. Any
        /// branch that shows a dialog returns at once, so later entries and the unknown-permissions
        /// toast are skipped.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            try
            {
                PermissionsHelper currentActivity = this;
                // Gathers the names of permissions with no branch of their own, one per line, for
                // the toast at the end.
                string unknownPermissions = "";
                for (int i = 0; i < permissions.Length; i++)
                {
                    switch (permissions[i])
                    {
                        case Android.Manifest.Permission.ManageExternalStorage:
                            if (grantResults[i] == Permission.Granted)
                                _permissionsGrantedAction?.Invoke();

                            else if (Build.VERSION.SdkInt > BuildVersionCodes.P)
                            {

                                // If all-files access is already on, the granted callback runs
                                // even though the system reported a denial.
                                if (!Android.OS.Environment.IsExternalStorageManager)
                                {
                                    Android.App.AlertDialog.Builder manageAllFilesAccessDialog = new Android.App.AlertDialog.Builder(currentActivity);
                                    manageAllFilesAccessDialog.SetTitle(Messages.txtExternalStorageWritePermissionDisabled);
                                    manageAllFilesAccessDialog.SetMessage(string.Format(Messages.msgAllFilesAccessPermissionRequest, currentActivity.PackageName));
                                    // Not cancelable, so the user must press a button. The
                                    // positive button hands the decision to OnActivityResult, and
                                    // the negative button runs the denied callback.
                                    manageAllFilesAccessDialog.SetCancelable(false);
                                    manageAllFilesAccessDialog.SetPositiveButton(Messages.txtGotoApplicationSettings,
                                     (sender, args) =>
                                     {
                                         try
                                         {
                                             Intent intent = new Intent(Android.Provider.Settings.ActionManageAppAllFilesAccessPermission, Android.Net.Uri.Parse("package:" + Application.Context.PackageName));
                                             // The request code is 1, which matches the
                                             // ManageExternalStorage case in OnActivityResult.
                                             currentActivity.StartActivityForResult(intent, (int)PermissionRequestResult.ManageExternalStorage);
                                         }
                                         catch (Exception ex)
                                         {
                                             AndroidHelper.DisplayToast(ex.Message);
                                         }
                                     }
                                     );
                                    manageAllFilesAccessDialog.SetNegativeButton(Messages.txtCancel,
                                     (sender, args) =>
                                     {
                                         AndroidHelper.DisplayToast(Messages.msgAllFilesAccessOperationDisabled);
                                         _permissionsDeniedAction?.Invoke();
                                     }
                                     );
                                    manageAllFilesAccessDialog.Show();
                                }
                                else
                                    _permissionsGrantedAction?.Invoke();
                                // This return ends the whole method on API above P, whichever way
                                // this entry was resolved.
                                return;
                            }
                            else
                            {
                                // Only reached on P or lower, where this permission has no
                                // settings path. The permission is then listed in the
                                // unknownPermissions toast at the end.
                                unknownPermissions += permissions[i] + System.Environment.NewLine;
                            }

                            break;
                        // Both storage permissions share this branch, and the denial dialog sends
                        // them to the WriteExternalStorage request code. That code checks only
                        // WriteExternalStorage when the user comes back.
                        case Android.Manifest.Permission.WriteExternalStorage:
                        case Android.Manifest.Permission.ReadExternalStorage:
                            if (grantResults[i] == Permission.Granted)
                                _permissionsGrantedAction?.Invoke();
                            else
                            {
                                Android.App.AlertDialog.Builder storagePermissionDialog = new Android.App.AlertDialog.Builder(currentActivity);
                                storagePermissionDialog.SetTitle(Messages.txtExternalStorageWritePermissionDisabled);
                                // Uses the same title and message as the all-files dialog, with
                                // the package name inserted into the message.
                                storagePermissionDialog.SetMessage(string.Format(Messages.msgAllFilesAccessPermissionRequest, currentActivity.PackageName));
                                storagePermissionDialog.SetCancelable(false);
                                storagePermissionDialog.SetPositiveButton(Messages.txtGotoApplicationSettings,
                                 (sender, args) =>
                                 {
                                     try
                                     {
                                         // Opens the app details screen, where the user can grant
                                         // the permission by hand. OnActivityResult then re-checks
                                         // it before running the granted or denied action.
                                         Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Application.Context.PackageName));
                                         currentActivity.StartActivityForResult(intent, (int)PermissionRequestResult.WriteExternalStorage);
                                     }
                                     catch (Exception ex)
                                     {
                                         AndroidHelper.DisplayToast(ex.Message);
                                     }
                                 }
                                 );
                                storagePermissionDialog.SetNegativeButton(Messages.txtCancel,
                                 (sender, args) =>
                                 {
                                     AndroidHelper.DisplayToast(Messages.msgAllFilesAccessOperationDisabled);
                                     _permissionsDeniedAction?.Invoke();
                                 }
                                 );
                                storagePermissionDialog.Show();
                                return;
                            }
                            break;

                        case Android.Manifest.Permission.AccessFineLocation:
                            if (grantResults[i] == Permission.Granted)
                                _permissionsGrantedAction?.Invoke();
                            else
                            {
                                // This builder's cancelable setting is left as is, unlike the
                                // storage dialogs. Dismissing it without pressing a button
                                // therefore runs neither callback.
                                Android.App.AlertDialog.Builder locationPermissionDialog = new Android.App.AlertDialog.Builder(currentActivity);
                                locationPermissionDialog.SetTitle(Messages.txtGeolocalizationServicePermissionDisabled);
                                locationPermissionDialog.SetMessage(string.Format(Messages.txtGeolocalizationPermissionRequest, currentActivity.PackageName));
                                locationPermissionDialog.SetPositiveButton(
                                    Messages.txtGotoApplicationSettings,
                                     (sender, args) =>
                                 {
                                     try
                                     {
                                         Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Application.Context.PackageName));
                                         intent.AddCategory(Intent.CategoryDefault);
                                         // The request code is 2, which OnActivityResult handles
                                         // by checking fine location again.
                                         currentActivity.StartActivityForResult(intent, (int)PermissionRequestResult.Localization);
                                     }
                                     catch (Exception ex)
                                     {
                                         AndroidHelper.DisplayToast(ex.Message);
                                     }
                                 }
                                 );
                                locationPermissionDialog.SetNegativeButton(Messages.txtCancel,
                                 (sender, args) =>
                                 {
                                     // The toast on denial talks about Bluetooth device search,
                                     // matching the toast in the Localization case of
                                     // OnActivityResult.
                                     AndroidHelper.DisplayToast(Messages.txtSearchingBluetoothDevicesIsNotPossible);
                                     _permissionsDeniedAction?.Invoke();
                                 }
                                 );
                                locationPermissionDialog.Show();
                                return;
                            }
                            break;
                        default:
                            unknownPermissions += permissions[i] + System.Environment.NewLine;
                            break;
                    }
                }
                // Example: a returned Bluetooth permission falls to the default branch, so its
                // name appears in this toast.
                if (!String.IsNullOrEmpty(unknownPermissions))
                {
                    AndroidHelper.DisplayToast(string.Format(Messages.MsgAllPermissionsShouldBeGranted, unknownPermissions));
                }

            }
            catch (Exception ex)
            {
                // Any exception thrown in the loop ends up here, for example if grantResults is
                // shorter than permissions. The error is shown as a toast and no callback runs.
                AndroidHelper.DisplayToast("An error occured during permissions verification. " + ex.Message);
            }
        }
        /// <summary>
        /// Ignores resultCode and data, and reads the permission state again instead. Returning
        /// from settings with Back is therefore judged only by what the user changed there.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            switch (requestCode)
            {
                case (int)PermissionRequestResult.WriteExternalStorage:
                    // The granted action runs only if the user granted the permission in settings.
                    if (Application.Context.CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
                    {
                        AndroidHelper.DisplayToast(Messages.msgAllFilesAccessOperationDisabled);
                        _permissionsDeniedAction?.Invoke();
                    }
                    else
                    {
                        _permissionsGrantedAction?.Invoke();
                    }
                    break;

                case (int)PermissionRequestResult.ManageExternalStorage:
                    // Above P, all-files access is judged by IsExternalStorageManager rather than
                    // by a permission check.
                    if (Build.VERSION.SdkInt > BuildVersionCodes.P)
                    {
                        if (!Android.OS.Environment.IsExternalStorageManager)
                        {
                            AndroidHelper.DisplayToast(Messages.txtReadingAllFilesImpossible);
                            _permissionsDeniedAction?.Invoke();
                            return;
                        }
                    }
                    else
                    {
                        // On P or lower, the static list from the last RequestPermission call
                        // decides the outcome.
                        bool isGranted = PermissionAlreadyRequested(ApplicationContext);
                        if (!isGranted)
                        {
                            AndroidHelper.DisplayToast(Messages.txtReadingAllFilesImpossible);
                            _permissionsDeniedAction?.Invoke();
                            return;
                        }

                    }
                    // Reached only when access was confirmed. The toast is shown before the
                    // granted callback runs.
                    AndroidHelper.DisplayToast(Messages.txtAllFilesAccessGranted);
                    _permissionsGrantedAction?.Invoke();
                    break;

                case (int)PermissionRequestResult.Localization:
                    if (Application.Context.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
                    {
                        AndroidHelper.DisplayToast(Messages.txtSearchingBluetoothDevicesIsNotPossible);
                        _permissionsDeniedAction?.Invoke();
                    }
                    else
                    {
                        _permissionsGrantedAction?.Invoke();
                    }
                    break;

            }
        }
        /// <summary>
        /// Flag values are 2, 4, 8 and 16, so they can be combined. RequestPermission tests them
        /// with bitwise AND, and its storage-only early exit needs an exact match.
        /// </summary>
        [Flags]
        public enum PermissionRequest
        {
            ExternalStorage = 1 << 1,
            Bluetooth = 1 << 2,
            Localization = 1 << 3,
            EnumLastValue = 1 << 4,
        };
        /// <summary>
        /// Request codes passed to StartActivityForResult, whose values the OnActivityResult switch
        /// matches.
        /// </summary>
        enum PermissionRequestResult
        {
            WriteExternalStorage = 0,
            ManageExternalStorage = 1,
            Localization = 2,
        }
        public static bool HasLocationPermissions(Activity activity)
        {
            foreach (var s in LocationPermissions)
            {
                var should = ActivityCompat.ShouldShowRequestPermissionRationale(activity, s);
            }

            // Returns false at the first location permission that is not granted for the
            // application context, and true when all are granted.
            foreach (var permission in LocationPermissions)
            {
                if (Application.Context.CheckSelfPermission(permission) != Permission.Granted)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An empty array returns false. Otherwise the result is true only if no entry is Denied.
        /// For example, [Granted, Denied] gives false and [Granted] gives true.
        /// </summary>
        public static bool AllPermissionsGranted(Permission[] grantResults)
        {
            if (grantResults.Length < 1)
            {
                return false;
            }
            return !grantResults.Any(result => result == Permission.Denied);
        }

        /// <summary>
        /// Uses the first index whose name matches and returns true when that result is not
        /// Granted. It returns false when the name is missing or grantResults has no entry at that
        /// index. For example, permissions [A, B] with results [Granted] gives false for B.
        /// </summary>
        protected static bool IsPermissionStillDenied(string permission, string[] permissions, Permission[] grantResults)
        {
            for (int i = 0; i < permissions.Length; i++)
            {
                if (permissions[i] == permission && grantResults.Length > i)
                {
                    return grantResults[i] != Permission.Granted;
                }
            }
            return false;
        }

    }
}
