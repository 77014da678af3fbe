using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using QuaviRix.Dialogs;

namespace QuaviRix
{
    /// <summary>
    /// Launcher screen: the code keypad and the choice of the Bluetooth device, by scanning or
    /// among the bonded devices.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true)]
    public class MainActivity : AppCompatActivity, IValuePickerDialogListener
    {
        private CodeKeyboardHandler _codeKeyboardHandler;
        private TextView _deviceView;
        private List<BluetoothDevice> _bondedDevices;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main);

            var codeView = FindViewById<BlinkingCursorTextView>(Resource.Id.codeView);
            _codeKeyboardHandler = new CodeKeyboardHandler(this, codeView, codeView);

            _deviceView = FindViewById<TextView>(Resource.Id.deviceView);
            EventBus.VisibilityChanged += EventBus_VisibilityChanged;
            ShowDevice(SettingsManager.GetBluetoothDeviceName(), SettingsManager.GetBluetoothDeviceAddress());
            EventBus_VisibilityChanged(SettingsManager.GetBluetoothDeviceAddress() != "");

            FindViewById<Button>(Resource.Id.buttonScan).Click += (sender, e) => StartScanner(false);
            FindViewById<Button>(Resource.Id.buttonScanOldMode).Click += (sender, e) => StartScanner(true);
            FindViewById<Button>(Resource.Id.buttonBondedDevices).Click += (sender, e) => ShowBondedDevices();
        }

        protected override void OnDestroy()
        {
            EventBus.VisibilityChanged -= EventBus_VisibilityChanged;
            base.OnDestroy();
        }

        private void StartScanner(bool oldBluetoothMode)
        {
            var intent = new Intent(this, typeof(BluetoothDevicesScannerActivity));
            intent.PutExtra(BluetoothDevicesScannerActivity.EXTRA_OLD_BLUETOOTH_MODE_ENABLED, oldBluetoothMode);
            StartActivityForResult(intent, (int)REQUEST_CODE.GET_BLUETOOTH_ADDRESS);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == (int)REQUEST_CODE.GET_BLUETOOTH_ADDRESS && resultCode == Result.Ok)
            {
                ShowDevice(data.GetStringExtra(BluetoothDevicesScannerActivity.EXTRA_DEVICE_NAME),
                    data.GetStringExtra(BluetoothDevicesScannerActivity.EXTRA_DEVICE_ADDRESS));
            }
        }

        private void ShowBondedDevices()
        {
            _bondedDevices = BluetoothAdapter.DefaultAdapter.BondedDevices.ToList();
            var values = _bondedDevices.Select(d => d.Name + "\n" + d.Address).ToList();
            // The stored device is preselected; -1 when it is not among the bonded ones.
            int selectedIndex = _bondedDevices.FindIndex(d => d.Address == SettingsManager.GetBluetoothDeviceAddress());
            var dialog = new StringValuePickerDialogFragment(this, values, ValueType.BLUETOOTH_DEVICE, selectedIndex);
            dialog.Title = Resources.GetString(Resource.String.BondedDevices);
            dialog.Show(SupportFragmentManager, nameof(ValueType.BLUETOOTH_DEVICE));
        }

        public void Notify(ValueType valueType, ValuePickerDialogFragment dialogFragment)
        {
            // SelectedValue is set only by a tap, so OK on the untouched preselection keeps the
            // stored device.
            if (valueType != ValueType.BLUETOOTH_DEVICE || ((StringValuePickerDialogFragment)dialogFragment).SelectedValue == null)
            {
                return;
            }
            var device = _bondedDevices[dialogFragment.SelectedValueIndex];
            // Kept as the scanner keeps a picked device.
            SettingsManager.SetCommunicationPort("Bluetooth_LowEnergyService");
            SettingsManager.SetBluetoothDevice(device.Name, device.Address);
            ShowDevice(device.Name, device.Address);
            EventBus.ChangeVisibility(true);
        }

        private void ShowDevice(string name, string address)
        {
            _deviceView.Text = name + "\n" + address;
        }

        private void EventBus_VisibilityChanged(bool visible)
        {
            _deviceView.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
