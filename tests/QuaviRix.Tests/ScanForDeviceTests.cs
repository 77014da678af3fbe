/*
 * Tests of the device scanner screen reached from the main screen. Each test starts the app with
 * devices-file lines, taps a scan button, and reads the scanner's rows from the activity's static
 * adapter. It then taps a row or goes back, and checks the main screen's device view and the
 * stored name and address. xUnit makes a new instance per test, and Dispose then stops the app and
 * deletes the devices files, so no test sees another's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Views;
using AndroidStandIn;

namespace QuaviRix.Tests
{
    /// <summary>
    /// Picking the Bluetooth device with the scanner, started from the main screen.
    /// </summary>
    public class ScanForDeviceTests : IDisposable
    {
        public void Dispose() => PhoneRun.Clean();

        /// <summary>
        /// Of these three lines, the first test expects only Meter as a row: the Bonded one and the
        /// AudioVideo one are left out of the list.
        /// </summary>
        private const string Meter = "bt | Meter-17 | 00:11:22:33:44:55 | Uncategorized | None | -61 | 127.0.0.1:4059";
        private const string BondedMeter = "bt | Meter-02 | 00:11:22:33:44:66 | Uncategorized | Bonded | -50 | 127.0.0.1:4059";
        private const string Headset = "bt | Headset | 00:11:22:33:44:77 | AudioVideo | None | -40 | 127.0.0.1:4059";

        private static string[] Rows()
        {
            // The adapter is read on the UI thread and copied into an array, so the assertions
            // compare a snapshot and not the live adapter.
            return Phone.OnUi(() =>
            {
                var adapter = BluetoothDevicesScannerActivity.NewDevicesArrayAdapter;
                return Enumerable.Range(0, adapter.Count).Select(i => adapter.GetItem(i)).ToArray();
            });
        }

        [Fact]
        public void ScanForDevice_ListsUnbondedUncategorizedDevices_AndTappedRowIsKept()
        {
            PhoneRun.Start(Meter, BondedMeter, Headset);
            var visibility = new List<bool>();
            Action<bool> record = visibility.Add;
            // EventBus is static, so the handler is removed in finally; otherwise it would keep
            // recording during later tests.
            EventBus.VisibilityChanged += record;
            try
            {
                Phone.Tap("buttonScan");
                Assert.IsType<BluetoothDevicesScannerActivity>(Phone.Current);
                Assert.Equal(PhoneRun.Text(Resource.String.SelectDevice), Phone.OnUi(() => Phone.Current.Title));
                // A row is name, address and signal joined by newlines, e.g. "-61" from the
                // devices line becomes "-61 dBm".
                Assert.Equal(new[] { "Meter-17\n00:11:22:33:44:55\n-61 dBm" }, Rows());

                Phone.Item(0);

                Assert.IsType<MainActivity>(Phone.Current);
                Assert.Equal("Meter-17\n00:11:22:33:44:55", Phone.Text("deviceView"));
                Assert.Equal(ViewStates.Visible, Phone.OnUi(() => Phone.View("deviceView").Visibility));
                Assert.Equal("Meter-17", Phone.OnUi(SettingsManager.GetBluetoothDeviceName));
                Assert.Equal("00:11:22:33:44:55", Phone.OnUi(SettingsManager.GetBluetoothDeviceAddress));
                // Picking a device reports the visibility as false, then true.
                Assert.Equal(new[] { false, true }, visibility);
            }
            finally
            {
                EventBus.VisibilityChanged -= record;
            }
        }

        [Fact]
        public void ScanForDevice_DeviceWithNoName_KeepsItsAddress()
        {
            PhoneRun.Start("bt |  | 00:11:22:33:44:88 | Uncategorized | None | -61 | 127.0.0.1:4059");

            Phone.Tap("buttonScan");
            // An empty name field still gives a row, starting with an empty name line; the name is
            // stored as "".
            Assert.Equal(new[] { "\n00:11:22:33:44:88\n-61 dBm" }, Rows());
            Phone.Item(0);

            Assert.Equal("", Phone.OnUi(SettingsManager.GetBluetoothDeviceName));
            Assert.Equal("00:11:22:33:44:88", Phone.OnUi(SettingsManager.GetBluetoothDeviceAddress));
        }

        [Fact]
        public void ScanForDevice_NoDevicesFound_RowPicksNothing()
        {
            PhoneRun.Start(BondedMeter, Headset);

            Phone.Tap("buttonScan");
            // With nothing listable, the adapter holds one row with the no-devices text, and
            // tapping it stores no device.
            Assert.Equal(new[] { PhoneRun.Text(Resource.String.NoDevicesFound) }, Rows());
            Phone.Item(0);

            Assert.IsType<MainActivity>(Phone.Current);
            Assert.Equal(ViewStates.Gone, Phone.OnUi(() => Phone.View("deviceView").Visibility));
            Assert.Equal("", Phone.OnUi(SettingsManager.GetBluetoothDeviceAddress));
        }

        [Fact]
        public void ScanForDevice_OldBluetoothMode_ListsApaDevicesAndAgesThemOut()
        {
            // In the old mode only names starting with "apa" in any letter case are listed, with
            // that prefix removed and no signal shown, so Meter-7 is not listed.
            string devices = PhoneRun.DevicesFile(
                "bt | apaMeter-9 | AA:BB:CC:DD:EE:01 | Uncategorized | None | -70 | 127.0.0.1:4059",
                "bt | APAMeter-8 | AA:BB:CC:DD:EE:02 | Uncategorized | None | -72 | 127.0.0.1:4059",
                "bt | Meter-7 | AA:BB:CC:DD:EE:03 | Uncategorized | None | -74 | 127.0.0.1:4059");
            Phone.Start(devicesFile: devices);

            Phone.Tap("buttonScanOldMode");
            // Old-mode results arrive over time, so the test polls the row count, and sorts the
            // rows because their order is not fixed.
            Phone.WaitUntil(() => BluetoothDevicesScannerActivity.NewDevicesArrayAdapter.Count == 2, TimeSpan.FromSeconds(10));
            Assert.Equal(new[] { "Meter-8\nAA:BB:CC:DD:EE:02", "Meter-9\nAA:BB:CC:DD:EE:01" }, Rows().OrderBy(r => r));

            // Meter-9 stops advertising; the others keep the callbacks coming.
            File.WriteAllLines(devices, File.ReadAllLines(devices).Where(l => !l.Contains("Meter-9")));
            // With its line removed, Meter-9 drops out of the list while Meter-8 keeps being
            // reported.
            Phone.WaitUntil(() => BluetoothDevicesScannerActivity.NewDevicesArrayAdapter.Count == 1, TimeSpan.FromSeconds(10));
            Assert.Equal(new[] { "Meter-8\nAA:BB:CC:DD:EE:02" }, Rows());

            Phone.Item(0);
            Assert.Equal("Meter-8\nAA:BB:CC:DD:EE:02", Phone.Text("deviceView"));
        }

        [Fact]
        public void ScanForDevice_BackReturnsCanceledWithNothingStored()
        {
            PhoneRun.Start(Meter);
            Phone.Tap("buttonScan");
            Phone.Item(0);

            // A device was stored by the first scan; going back from a second scan clears the name
            // and address and hides the device view.
            Phone.Tap("buttonScan");
            Phone.Back();

            Assert.IsType<MainActivity>(Phone.Current);
            Assert.Equal(ViewStates.Gone, Phone.OnUi(() => Phone.View("deviceView").Visibility));
            Assert.Equal("", Phone.OnUi(SettingsManager.GetBluetoothDeviceName));
            Assert.Equal("", Phone.OnUi(SettingsManager.GetBluetoothDeviceAddress));
        }
    }
}
