/*
 * Drives PermissionsHelper, FileChooser, ExternalSdStorageHelper and AndroidHelper through the
 * Phone's screen, then checks what the user sees and which callbacks run. xUnit makes a new
 * instance for each test. The constructor points the storage variable at a fresh temp directory
 * and starts the Phone with HostActivity's assembly. Dispose stops the Phone and deletes that
 * directory. Request and StartFileChooser post their work to the UI thread and then settle before
 * the test asserts. The permission callbacks append "granted" or "denied" to _heard, so tests
 * compare the exact sequence, and HostActivity keeps each activity result for the file chooser
 * checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using AndroidStandIn;
using ElneLio.ForAndroid;
using static ElneLio.ForAndroid.PermissionsHelper;

namespace ElneLioForAndroid.Tests
{
    /// <summary>The app side of the phone jobs: a launcher on ElneLio.ForAndroid's PermissionsHelper that keeps the results it gets back.</summary>
    [Activity(MainLauncher = true, Label = "Host")]
    public class HostActivity : PermissionsHelper
    {
        /// <summary>
        /// Holds one (requestCode, resultCode, data) entry per OnActivityResult call, in arrival
        /// order. The file chooser tests expect exactly one entry.
        /// </summary>
        public readonly List<Tuple<int, Result, Intent>> Results = new List<Tuple<int, Result, Intent>>();

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // The base runs first, so PermissionsHelper handles the result before it is recorded.
            // Entries are added for every request code, not only the chooser's.
            base.OnActivityResult(requestCode, resultCode, data);
            Results.Add(Tuple.Create(requestCode, resultCode, data));
        }
    }

    /// <summary>Jobs on the stand-in phone's screen, each on a fresh phone run and an empty shared storage.</summary>
    [Collection("FarEnd")]
    public class ScreenJobsTests : IDisposable
    {
        /// <summary>
        /// The request code given to StartActivityForResult, which comes back as Item1 of the
        /// recorded result.
        /// </summary>
        private const int ChooseFile = 7;
        /// <summary>
        /// A GUID in "N" format gives 32 hex digits without hyphens, so each test instance gets its
        /// own storage directory.
        /// </summary>
        private readonly string _storage = Path.Combine(Path.GetTempPath(), "elnelio-forandroid-storage-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _heard = new List<string>();

        public ScreenJobsTests()
        {
            // Set before Phone.Start, so storage already points at this directory when the phone
            // run begins.
            Environment.SetEnvironmentVariable(Storage.Variable, _storage);
            Phone.Start(app: typeof(HostActivity).Assembly);
        }

        public void Dispose()
        {
            // Teardown runs in reverse order: stop the phone, clear the variable, then delete the
            // whole directory tree.
            Phone.Stop();
            Environment.SetEnvironmentVariable(Storage.Variable, null);
            if (Directory.Exists(_storage))
            {
                Directory.Delete(_storage, true);
            }
        }

        /// <summary>
        /// The cast throws if the current activity is not HostActivity, so read this only while the
        /// host is in front.
        /// </summary>
        private static HostActivity Host => (HostActivity)Phone.Current;

        private void Request(PermissionRequest request)
        {
            // Captured on the test thread, so the UI lambda uses this activity and does not read
            // Phone.Current later.
            var host = Host;
            Phone.OnUi(() => host.RequestPermission(request, () => _heard.Add("granted"), () => _heard.Add("denied")));
            // Lets the posted request and any dialog it opens run before the caller asserts.
            Phone.Settle();
        }

        [Fact]
        public void Permissions_BluetoothIsGrantedAtOnce_LocationOnceTheUserAllowsIt()
        {
            // Bluetooth is granted with no dialog: one "granted" and nothing open.
            Request(PermissionRequest.Bluetooth);
            Assert.Equal(new[] { "granted" }, _heard);
            Assert.Null(Phone.OpenDialog);

            // Location brings up the phone's own prompt naming ACCESS_FINE_LOCATION, and Ok
            // accepts it, which adds the second "granted".
            Request(PermissionRequest.Localization);
            Assert.Contains("ACCESS_FINE_LOCATION", Phone.Screen());
            Phone.Ok();

            Assert.Equal(new[] { "granted", "granted" }, _heard);
            Assert.Null(Phone.OpenDialog);
        }

        [Theory]
        [InlineData(PermissionRequest.Localization, "Location permission disabled", "Searching for Bluetooth devices is not possible.")]
        [InlineData(PermissionRequest.ExternalStorage, "External storage write permission disabled", "Operations that need access to all files are disabled.")]
        public void Permissions_RefusedShowsTheAppsDialogAndCancelRunsTheDeniedCallback(PermissionRequest request, string dialogTitle, string toast)
        {
            Request(request);
            // Only Localization goes through the phone's prompt first. ExternalStorage goes
            // straight to the app's dialog.
            if (request == PermissionRequest.Localization)
            {
                Phone.Cancel(); // the phone's "Don't allow"
            }
            Assert.Contains(dialogTitle, Phone.Screen());
            Assert.Contains("[ok: Go to application settings]", Phone.Screen());
            // This Cancel closes the app's dialog, not the phone's prompt, and runs the denied
            // callback.
            Phone.Cancel();

            Assert.Equal(new[] { "denied" }, _heard);
            Assert.Contains(toast, Phone.Toasts);
        }

        [Theory]
        [InlineData(PermissionRequest.ExternalStorage, true, "granted", "Access to all files granted.")]
        [InlineData(PermissionRequest.ExternalStorage, false, "denied", "Reading all files is not possible.")]
        [InlineData(PermissionRequest.Localization, true, "granted", null)]
        [InlineData(PermissionRequest.Localization, false, "denied", "Searching for Bluetooth devices is not possible.")]
        public void Permissions_RefusedGoesToTheSettingsAndBackWithWhatTheUserSwitched(PermissionRequest request, bool switchOn, string heard, string toast)
        {
            Request(request);
            if (request == PermissionRequest.Localization)
            {
                Phone.Cancel(); // the phone's "Don't allow"
            }
            // Ok on the app's dialog opens the settings screen.
            Phone.Ok(); // "Go to application settings"
            Assert.Contains("[SettingsActivity]", Phone.Screen());
            if (switchOn)
            {
                // Skipping this leaves the permission off, so Back reports "denied".
                Phone.Choose(0); // all-files access, or location on the app info screen
            }
            Phone.Back();

            Assert.Equal(new[] { heard }, _heard);
            // Phone.Toasts is checked against null too: for the Localization "granted" row, toast
            // is null, so the test needs Contains(null) to be false.
            Assert.Equal(toast != null, Phone.Toasts.Contains(toast));
        }

        [Fact]
        public void FileChooser_ReturnsThePathOfTheChosenFile()
        {
            // Only the csv path is kept; the xml file is there so the chooser has a file of
            // another type to filter.
            string csv = StorageFile("Download/meters.csv");
            StorageFile("Download/meters.xml");

            StartFileChooser("text/comma-separated-values");
            // With the CSV MIME type, entry 0 is the csv file under the "Internal storage" label.
            Assert.Contains("( ) 0: Internal storage/Download/meters.csv", Phone.Screen());
            Phone.Choose(0);

            var result = Assert.Single(Host.Results);
            Assert.Equal(ChooseFile, result.Item1);
            Assert.Equal(Result.Ok, result.Item2);
            // The returned extra is the full path StorageFile built, not the friendly label.
            Assert.Equal(csv, result.Item3.GetStringExtra(FileChooser.EXTRA_SELECTED_PATH));
        }

        [Fact]
        public void FileChooser_RefusesAFileOfTheWrongTypeAndReturnsNothing()
        {
            StorageFile("Download/meters.csv");
            StorageFile("Download/meters.xml");

            // Choosing with the xml filter ends in a Canceled result with null data plus a toast,
            // not in the chosen path.
            StartFileChooser("text/xml");
            Phone.Choose(0);

            var result = Assert.Single(Host.Results);
            Assert.Equal(Result.Canceled, result.Item2);
            Assert.Null(result.Item3);
            Assert.Contains("Selected file is not of the expected type.", Phone.Toasts);
        }

        [Fact]
        public void Storage_PathsAndFriendlyNamesOfInternalMemoryAndCard_DeviceNameAndToasts()
        {
            // The internal storage root is storage/emulated/0 with a trailing slash, in the same
            // form the helper returns.
            string emulated = Path.Combine(_storage, "emulated", "0") + "/";
            // With no card directory yet, asking for Removable gives the emulated path.
            Assert.Equal(emulated, ExternalSdStorageHelper.GetExternalStoragePath(ExternalSdStorageHelper.ExternalSdStorageType.Removable));

            string card = Path.Combine(_storage, "1A2B-3C4D") + "/";
            // A directory created directly under the storage root shows up as the removable card.
            // After this, Emulated and Removable differ.
            Directory.CreateDirectory(card);
            Assert.Equal(emulated, ExternalSdStorageHelper.GetExternalStoragePath(ExternalSdStorageHelper.ExternalSdStorageType.Emulated));
            Assert.Equal(card, ExternalSdStorageHelper.GetExternalStoragePath(ExternalSdStorageHelper.ExternalSdStorageType.Removable));
            Assert.StartsWith(card + "Android/data/", ExternalSdStorageHelper.GetMostExternalCardsPath());
            // Friendly names replace the root prefix: the emulated root becomes "Device internal
            // memory:" and the card root becomes "Memory card:".
            Assert.Equal("Device internal memory:/Download/a.csv", ExternalSdStorageHelper.ChangeToUserFriendlyPathName(emulated + "Download/a.csv"));
            Assert.Equal("Memory card:/a.csv", ExternalSdStorageHelper.ChangeToUserFriendlyPathName(card + "a.csv"));

            string name = AndroidHelper.GetDeviceSpecificName();
            // The name is 16 lowercase hex characters, and a second call gives the same value.
            Assert.Matches("^[0-9a-f]{16}$", name);
            Assert.Equal(name, AndroidHelper.GetDeviceSpecificName());

            AndroidHelper.DisplayToast("Meter read.");
            // The toast shows up only after the posted work runs.
            Phone.Settle();
            Assert.Contains("Meter read.", Phone.Toasts);
        }

        private string StorageFile(string relative)
        {
            // Files go under emulated/0, which the chooser lists as "Internal storage".
            string path = Path.Combine(_storage, "emulated", "0", relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The content is fixed; only paths and extensions matter to the tests.
            File.WriteAllText(path, "serial;energy\n");
            return path;
        }

        private static void StartFileChooser(string mimeType)
        {
            var host = Host;
            // The MIME type travels in EXTRA_FILE_TYPE_TO_SELECT, and ChooseFile marks the result
            // that HostActivity records.
            Phone.OnUi(() => host.StartActivityForResult(new Intent(host, typeof(FileChooser)).PutExtra(FileChooser.EXTRA_FILE_TYPE_TO_SELECT, mimeType), ChooseFile));
            Phone.Settle();
        }
    }
}
