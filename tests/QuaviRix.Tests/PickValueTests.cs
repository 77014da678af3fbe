/*
 * Tests the value picker dialogs. One is the bonded-device picker on the main screen. The others
 * are int, double and string pickers shown in PickerHostActivity, which records each value it is
 * notified of. A picker lists its values with an optional unit, checks the index it was given, and
 * notifies its host only on OK, with whatever is selected then. Cancel closes it without a
 * notification. Dispose cleans up the app and the devices files.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using AndroidStandIn;
using AndroidX.AppCompat.App;
using QuaviRix.Dialogs;

namespace QuaviRix.Tests
{
    /// <summary>
    /// Picking a value from the String, Int and Double picker dialogs.
    /// </summary>
    public class PickValueTests : System.IDisposable
    {
        public void Dispose() => PhoneRun.Clean();

        /// <summary>
        /// Both devices are bonded, so both are listed by the bonded-devices picker; the last field
        /// points at a loopback endpoint.
        /// </summary>
        private const string BondedA = "bt | Meter-A | 00:11:22:33:44:0A | Uncategorized | Bonded | -50 | 127.0.0.1:4059";
        private const string BondedB = "bt | Meter-B | 00:11:22:33:44:0B | Uncategorized | Bonded | -55 | 127.0.0.1:4059";

        /// <summary>An activity that hosts a picker and keeps what it is told.</summary>
        [Activity]
        public class PickerHostActivity : AppCompatActivity, IValuePickerDialogListener
        {
            /// <summary>
            /// Values are stored boxed, so the tests compare them as objects of type int, double or
            /// string.
            /// </summary>
            public readonly List<object> Notified = new List<object>();

            public void Notify(ValueType valueType, ValuePickerDialogFragment dialogFragment)
            {
                // Pattern matching picks the concrete picker to read its typed SelectedValue; any
                // other fragment type records nothing.
                switch (dialogFragment)
                {
                    case IntValuePickerDialogFragment picker: Notified.Add(picker.SelectedValue); break;
                    case DoubleValuePickerDialogFragment picker: Notified.Add(picker.SelectedValue); break;
                    case StringValuePickerDialogFragment picker: Notified.Add(picker.SelectedValue); break;
                }
            }
        }

        /// <summary>
        /// Reads the checked position of the open dialog's list on the UI thread.
        /// </summary>
        private static int CheckedItem() => Phone.OnUi(() => Phone.OpenDialog.ListView.CheckedItemPosition);

        [Fact]
        public void PickValue_BondedDeviceFromTheMainScreen()
        {
            PhoneRun.Start(BondedA, BondedB);

            Phone.Tap("buttonBondedDevices");
            string screen = Phone.Screen();
            Assert.Contains("Meter-A / 00:11:22:33:44:0A", screen);
            Assert.Contains("Meter-B / 00:11:22:33:44:0B", screen);
            // Choose only moves the selection; the device is stored once OK is pressed.
            Phone.Choose(1);
            Phone.Ok();

            Assert.Null(Phone.OpenDialog);
            // The device view shows name and address on two lines, and the address is also saved
            // in settings.
            Assert.Equal("Meter-B\n00:11:22:33:44:0B", Phone.Text("deviceView"));
            Assert.Equal("00:11:22:33:44:0B", Phone.OnUi(SettingsManager.GetBluetoothDeviceAddress));

            // The stored device comes preselected; Cancel keeps it.
            Phone.Tap("buttonBondedDevices");
            // Index 1 is preselected because Meter-B is the stored device.
            Assert.Equal(1, CheckedItem());
            Phone.Choose(0);
            Phone.Cancel();
            Assert.Equal("00:11:22:33:44:0B", Phone.OnUi(SettingsManager.GetBluetoothDeviceAddress));
        }

        /// <summary>
        /// Each row gives the picker kind, the labels expected on screen, and the value at index 1,
        /// which the test chooses.
        /// </summary>
        public static IEnumerable<object[]> Pickers()
        {
            // Labels are the value, a space and the unit; 2 is shown as "2 s".
            yield return new object[] { "int", new[] { "9600 baud", "19200 baud", "38400 baud" }, 19200 };
            yield return new object[] { "double", new[] { "0.5 s", "1.5 s", "2 s" }, 1.5 };
            yield return new object[] { "string", new[] { "DLMS", "MODE_E", "Serial" }, "MODE_E" };
        }

        private static PickerHostActivity ShowPicker(string kind)
        {
            // The activity is started on the UI thread, and Settle lets it become current before
            // it is cast.
            Phone.OnUi(() => Phone.Current.StartActivity(new Intent(Phone.Current, typeof(PickerHostActivity))));
            Phone.Settle();
            var host = (PickerHostActivity)Phone.Current;
            Phone.OnUi(() =>
            {
                // The last argument is the preselected index: CheckedItem reads 2, and OK without
                // a choice notifies 38400. The string picker takes no unit.
                ValuePickerDialogFragment picker = kind switch
                {
                    "int" => new IntValuePickerDialogFragment(host, new List<int> { 9600, 19200, 38400 }, ValueType.BLUETOOTH_DEVICE, "baud", 2),
                    "double" => new DoubleValuePickerDialogFragment(host, new List<double> { 0.5, 1.5, 2 }, ValueType.BLUETOOTH_DEVICE, "s", 2),
                    _ => new StringValuePickerDialogFragment(host, new List<string> { "DLMS", "MODE_E", "Serial" }, ValueType.BLUETOOTH_DEVICE, 2),
                };
                // The kind is used as the fragment tag.
                picker.Show(host.SupportFragmentManager, kind);
            });
            Phone.Settle();
            return host;
        }

        [Theory]
        [MemberData(nameof(Pickers))]
        public void PickValue_ListsValuesPreselectsAndNotifiesOnOk(string kind, string[] labels, object tapped)
        {
            PhoneRun.Start();
            var host = ShowPicker(kind);

            string screen = Phone.Screen();
            foreach (string label in labels)
            {
                Assert.Contains(label, screen);
            }
            Assert.Equal(2, CheckedItem());
            Phone.Choose(1);
            // Choosing alone notifies nothing.
            Assert.Empty(host.Notified);
            Phone.Ok();

            Assert.Equal(new[] { tapped }, host.Notified);
        }

        [Fact]
        public void PickValue_OkOnThePreselectionNotifiesIt()
        {
            PhoneRun.Start();
            var host = ShowPicker("int");

            Phone.Ok();

            // 38400 is the value at the preselected index 2.
            Assert.Equal(new object[] { 38400 }, host.Notified);
        }

        [Fact]
        public void PickValue_CancelNotifiesNothing()
        {
            PhoneRun.Start();
            var host = ShowPicker("int");

            Phone.Choose(1);
            Phone.Cancel();

            // Cancel closes the dialog, and the earlier Choose(1) is dropped.
            Assert.Null(Phone.OpenDialog);
            Assert.Empty(host.Notified);
        }
    }
}
