/*
 * Lets the user pick a nearby Bluetooth device from a dialog-styled list and returns its name and
 * address. OnCreate clears the stored device, binds a shared static adapter and registers a
 * receiver. It then starts classic discovery, or an LE scan reported through OnLeScan when the
 * launching intent's EXTRA_OLD_BLUETOOTH_MODE_ENABLED extra is true. Classic results arrive in
 * BluetoothDeviceDiscoveredReceiver, while LE results are timestamped in _foundDevices and shown
 * or dropped by age, and both write into NewDevicesArrayAdapter. Tapping a device row stops
 * scanning, saves the choice through SettingsManager and finishes with Result.Ok; otherwise the
 * result stays Canceled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Java.Util;

namespace QuaviRix
{
    /// <summary>
    /// Handles classic discovery broadcasts by writing straight into the scanner's static
    /// NewDevicesArrayAdapter, so that adapter must exist before this receiver is registered.
    /// </summary>
    public class BluetoothDeviceDiscoveredReceiver : BroadcastReceiver
    {
        private readonly Activity _parentActivity;
        
        public BluetoothDeviceDiscoveredReceiver(Activity parent)
        {
            _parentActivity = parent;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            switch (intent.Action)
            {
                case BluetoothDevice.ActionFound:
                {
                    var device = (BluetoothDevice) intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                    // When the broadcast carries no RSSI extra the row shows short.MinValue,
                    // -32768 dBm.
                    var rssi = intent.GetShortExtra(BluetoothDevice.ExtraRssi, short.MinValue);
                    if (device.BondState != Bond.Bonded)
                    {
                        // Only unbonded devices in the uncategorized major class are listed.
                        if (device.BluetoothClass.MajorDeviceClass == MajorDeviceClass.Uncategorized)
                        {
                            // Rows hold name, address and signal on three lines; the item click
                            // reads only the first two.
                            string entry = device.Name + "\n" + device.Address + "\n" + rssi + " dBm";
                            // Removing identical text first keeps an equal row from appearing
                            // twice and moves it to the end of the list.
                            BluetoothDevicesScannerActivity.NewDevicesArrayAdapter.Remove(entry);
                            BluetoothDevicesScannerActivity.NewDevicesArrayAdapter.Add(entry);
                        }
                    }
                    break;
                }
                case BluetoothAdapter.ActionDiscoveryFinished:
                {
                    _parentActivity.SetProgressBarIndeterminateVisibility(false);
                    _parentActivity.SetTitle(Resource.String.SelectDevice);
                    // An empty list gets a single placeholder row without a newline, which the
                    // item click treats as no choice.
                    if (BluetoothDevicesScannerActivity.NewDevicesArrayAdapter.Count == 0)
                    {
                        var noDevicesText = _parentActivity.Resources.GetText(Resource.String.NoDevicesFound).ToString();
                        BluetoothDevicesScannerActivity.NewDevicesArrayAdapter.Add(noDevicesText);
                    }

                    break;
                }
            }
        }
    }

    [Activity(Label = "@string/SelectDevice", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden, Theme="@android:style/Theme.Dialog")]
    public class BluetoothDevicesScannerActivity : Activity, BluetoothAdapter.ILeScanCallback
    {
        private const string TAG = "BluetoothDevicesScannerActivity";
        
        public const string EXTRA_DEVICE_ADDRESS = "device_address";
        public const string EXTRA_DEVICE_NAME    = "device_name";
        public const string EXTRA_OLD_BLUETOOTH_MODE_ENABLED = "OldBluetoothMode";
        
        private BluetoothAdapter _btAdapter;
        private BluetoothDeviceDiscoveredReceiver _receiver;
        private bool _oldBtMode;
        // ReSharper disable once InconsistentNaming
        public static CustomArrayAdapter NewDevicesArrayAdapter;
        private TextView textView;
        private bool animationActive = true;
        private SortedDictionary<string, Tuple<string, DateTime>> _foundDevices;

        private string _uuidToSearchAsText;
        
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            // Window features must be requested before SetContentView or Android throws.
            RequestWindowFeature(WindowFeatures.IndeterminateProgress);
            SetContentView(Resource.Layout.BTDeviceListDialog);
            textView = FindViewById<TextView>(Resource.Id.TextView);
        
            // Closing without a pick returns Canceled, and saving two empty strings clears the
            // stored device and calls EventBus.ChangeVisibility(false).
            SetResult(Result.Canceled);
            SaveSettings("", "");
            
            // The adapter is static so the receiver can reach it; each OnCreate replaces it.
            NewDevicesArrayAdapter = new CustomArrayAdapter(this, Resource.Layout.Custom_text_view);
            
            var listView = FindViewById<ListView>(Resource.Id.new_devices);
            listView.Adapter = NewDevicesArrayAdapter;
            listView.ItemClick += DeviceListView_ItemClick;
            
            // One receiver instance is registered under two filters, and the single
            // UnregisterReceiver in OnDestroy removes both registrations.
            _receiver = new BluetoothDeviceDiscoveredReceiver(this);
            var filter = new IntentFilter(BluetoothDevice.ActionFound);
            RegisterReceiver(_receiver, filter);
            filter = new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished);
            RegisterReceiver(_receiver, filter);
            _btAdapter = BluetoothAdapter.DefaultAdapter;
            // True selects the LE scan with OnLeScan; false selects classic discovery with the
            // receiver.
            _oldBtMode = this.Intent.GetBooleanExtra(EXTRA_OLD_BLUETOOTH_MODE_ENABLED, false);
            _foundDevices = new SortedDictionary<string, Tuple<string, DateTime>>();
            
            UUID bluetoothServiceGuid = UUID.FromString("194247d0-7cbc-11e9-089e-2a86e4085a59");
            List<byte> uuidAsBytes = new List<byte>(BitConverter.GetBytes(bluetoothServiceGuid.LeastSignificantBits));
            uuidAsBytes.AddRange(BitConverter.GetBytes(bluetoothServiceGuid.MostSignificantBits));
            _uuidToSearchAsText = BitConverter.ToString(uuidAsBytes.ToArray()).Replace("-", "");
            _uuidToSearchAsText += "0303F5FE0C09415041";

            AnimateText();
            
            DoDiscovery();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Stops whichever scan DoDiscovery started, then unregisters the receiver and ends the
            // AnimateText loop.
            if (_btAdapter != null)
            {
                if (_oldBtMode)
                {
                    _btAdapter.StopLeScan(this);
                }
                else
                {
                    _btAdapter.CancelDiscovery();
                }
            }
            
            UnregisterReceiver(_receiver);
            
            animationActive = false;
        }
        void DoDiscovery()
        {
            SetProgressBarIndeterminateVisibility(true);
            SetTitle(Resource.String.scanning);

            // A discovery already running is cancelled so a fresh pass starts, and _foundDevices
            // is emptied so old LE timestamps do not carry over.
            if (_btAdapter.IsDiscovering)
                _btAdapter.CancelDiscovery();

            _foundDevices.Clear();

            if (!_oldBtMode)
            {
                _btAdapter.StartDiscovery();
            }
            else
            {
                _btAdapter.StartLeScan(this);
            }
        }

        private void DeviceListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Scanning is stopped before anything else, in whichever mode is active.
            if (_oldBtMode)
            {
                _btAdapter.StopLeScan(this);
            }
            else
            {
                _btAdapter.CancelDiscovery();
            }

            string deviceIdString = ((TextView) e.View).Text;
            // Only device rows hold name and address on separate lines; the placeholder row
            // picks nothing.
            if (deviceIdString != null && deviceIdString.Contains('\n'))
            {
                // For a classic row "name\naddress\nrssi dBm" the third part is ignored; LE rows
                // have only two parts.
                string[] data = deviceIdString.Split('\n');

                string nameOnly = data[0];
                string address = data[1];
                    
                var intent = new Intent();
                intent.PutExtra(EXTRA_DEVICE_ADDRESS, address);
                intent.PutExtra(EXTRA_DEVICE_NAME, nameOnly);
                    
                SaveSettings(nameOnly, address);
                    
                SetResult(Result.Ok, intent);
            }

            // Finish runs for the placeholder row too, which then ends with the Canceled result
            // set in OnCreate.
            Finish();
        }

        private void SaveSettings(string nameOnly, string address)
        {
            // Null inputs become empty strings, and visibility is turned on only when both name
            // and address are non-empty.
            string name = nameOnly ?? "";
            string addr = address ?? "";

            EventBus.ChangeVisibility(name != "" && addr != "");
            
            // The port is set to the same fixed value whichever scan mode found the device.
            SettingsManager.SetCommunicationPort("Bluetooth_LowEnergyService");
            SettingsManager.SetBluetoothDevice(name, addr);
        }
        
        /// <summary>
        /// LE scan callback that records matching devices with the current time, then on every
        /// callback reconciles the visible list against those times.
        /// </summary>
        public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
        {
            try
            {
                // The raw advertisement is logged as uppercase hex together with the address and
                // RSSI.
                string scanRecord_Text = BitConverter.ToString(scanRecord.ToArray()).Replace("-", "");
                Console.WriteLine($"{device.Address} {rssi} {scanRecord_Text}");

                if (device.BondState != Bond.Bonded)
                {
                    if (device.BluetoothClass.MajorDeviceClass == MajorDeviceClass.Uncategorized)
                    {
                        // Only names starting with "apa" in any letter case pass, and the prefix
                        // is cut off: "APA123" at address A becomes row "123\nA" under key
                        // "123_A".
                        if (device.Name != null && device.Name.ToUpperInvariant().StartsWith("apa".ToUpperInvariant()))
                        {
                            string entry = device.Name.Substring("apa".Length) + "\n" + device.Address;
                            string key = device.Name.Substring("apa".Length) + "_" + device.Address;
                            Tuple<string, DateTime> value = new Tuple<string, DateTime>(entry, DateTime.Now);
                            // Each sighting overwrites the stored time, so it records when the
                            // device was last heard.
                            if (!_foundDevices.ContainsKey(key))
                            {
                                _foundDevices.Add(key, value);
                            }
                            else
                            {
                                _foundDevices[key] = value;
                            }
                        }
                    }
                }

                // Rows are added when not shown and seen under 4 s ago, and removed when shown and
                // unseen for 5 s or more; between 4 and 5 s nothing changes. Removal happens only
                // when some LE callback fires, and within one pass new rows are added in key
                // order.
                foreach (var pair in _foundDevices)
                {
                    string entry = pair.Value.Item1;
                    DateTime timeLastSeen = pair.Value.Item2;
                    if (NewDevicesArrayAdapter.GetPosition(entry) == -1)
                    {
                        var timeElapsedSinceLastSeen = DateTime.Now.Subtract(timeLastSeen);
                        if (timeElapsedSinceLastSeen.TotalSeconds < 4)
                        {
                            NewDevicesArrayAdapter.Add(entry);    
                        }
                    }
                    else
                    {
                        var timeElapsedSinceLastSeen = DateTime.Now.Subtract(timeLastSeen);
                        if (timeElapsedSinceLastSeen.TotalSeconds >= 5)
                        {
                            NewDevicesArrayAdapter.Remove(entry);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure while handling one advertisement is logged and only that callback is
                // abandoned; scanning goes on.
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Cycles the scanning text through the suffixes " ", " .", " .." and " ..." every 500 ms
        /// until OnDestroy clears animationActive.
        /// </summary>
        private async void AnimateText()
        {
            string text  =  Resources.GetString(Resource.String.scanning);
            string[] dots = { " ", " .", " ..", " ..." };
            int dotIndex = 0;

            while (animationActive)
            {
                textView.Text = text + dots[dotIndex];
                dotIndex = (dotIndex + 1) % dots.Length;
                await System.Threading.Tasks.Task.Delay(500);
            }
        }
        
    }
}
