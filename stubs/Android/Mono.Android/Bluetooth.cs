// Stand-in for Android.Bluetooth of Mono.Android: the phone's Bluetooth adapter over the devices listed in the
// stand-in's devices file (AndroidStandIn.Neighbourhood): bonded devices, classic discovery broadcasting ActionFound
// / ActionDiscoveryFinished on the UI thread, and the legacy LE scan calling OnLeScan once a second per device.
// A device's far end (where the meter stand-in listens on loopback) is BluetoothDevice.FarEnd.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AndroidStandIn;

namespace Android.Bluetooth
{
    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12
    }

    public enum MajorDeviceClass
    {
        Misc = 0,
        Computer = 256,
        Phone = 512,
        Networking = 768,
        AudioVideo = 1024,
        Peripheral = 1280,
        Imaging = 1536,
        Wearable = 1792,
        Toy = 2048,
        Health = 2304,
        Uncategorized = 7936
    }

    public partial class BluetoothClass : Java.Lang.Object
    {
        internal BluetoothClass(MajorDeviceClass major)
        {
            MajorDeviceClass = major;
        }

        public MajorDeviceClass MajorDeviceClass { get; }
    }

    public sealed partial class BluetoothDevice : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraRssi = "android.bluetooth.device.extra.RSSI";
        public const string ExtraName = "android.bluetooth.device.extra.NAME";

        internal BluetoothDevice(string name, string address, MajorDeviceClass major, Bond bond, short rssi, string farEnd)
        {
            Name = name;
            Address = address;
            BluetoothClass = new BluetoothClass(major);
            BondState = bond;
            Rssi = rssi;
            FarEnd = farEnd;
        }

        public string Name { get; }

        public string Address { get; }

        public BluetoothClass BluetoothClass { get; }

        public Bond BondState { get; internal set; }

        /// <summary>Signal strength the phone sees (dBm), from the devices file.</summary>
        internal short Rssi { get; }

        /// <summary>Stand-in only: loopback host:port where the device's far end listens (null when none).</summary>
        public string FarEnd { get; }

        public override string ToString() => Address;

        public override bool Equals(object obj) => obj is BluetoothDevice d && d.Address == Address;

        public override int GetHashCode() => Address.GetHashCode();
    }

    public sealed partial class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryStarted = "android.bluetooth.adapter.action.DISCOVERY_STARTED";
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";

        /// <summary>Spacing of ActionFound broadcasts in a classic discovery, and of LE advertising rounds.</summary>
        internal const int FoundIntervalMs = 200;
        internal const int AdvertisingIntervalMs = 1000;

        private readonly object _discovery = new object();
        private readonly object _leRound = new object();
        private readonly List<ILeScanCallback> _leCallbacks = new List<ILeScanCallback>();
        private bool _discovering;

        internal BluetoothAdapter()
        {
        }

        public static BluetoothAdapter DefaultAdapter => Phone.Bluetooth;

        public bool IsEnabled => true;

        public bool IsDiscovering
        {
            get { lock (_discovery) { return _discovering; } }
        }

        /// <summary>Devices paired with the phone: the lines of the devices file with bond Bonded.</summary>
        public ICollection<BluetoothDevice> BondedDevices => Neighbourhood.Bluetooth().Where(d => d.BondState == Bond.Bonded).ToList();

        public BluetoothDevice GetRemoteDevice(string address)
        {
            return Neighbourhood.Bluetooth().FirstOrDefault(d => string.Equals(d.Address, address, StringComparison.OrdinalIgnoreCase))
                ?? new BluetoothDevice(null, address.ToUpperInvariant(), MajorDeviceClass.Uncategorized, Bond.None, short.MinValue, null);
        }

        /// <summary>Inquiry: each listed device is found in turn (ActionFound with ExtraDevice and ExtraRssi), then ActionDiscoveryFinished.</summary>
        public bool StartDiscovery()
        {
            lock (_discovery)
            {
                if (_discovering)
                {
                    return false;
                }
                _discovering = true;
            }
            var devices = Neighbourhood.Bluetooth();
            Phone.Ui.Post(() => Phone.DeliverBroadcast(new Android.Content.Intent(ActionDiscoveryStarted)), 0, _discovery, true);
            int i = 1;
            foreach (var device in devices)
            {
                var found = new Android.Content.Intent(BluetoothDevice.ActionFound);
                found.PutExtra(BluetoothDevice.ExtraDevice, device);
                found.PutExtra(BluetoothDevice.ExtraName, device.Name);
                found.PutExtra(BluetoothDevice.ExtraRssi, device.Rssi);
                Phone.Ui.Post(() => Phone.DeliverBroadcast(found), FoundIntervalMs * i++, _discovery, true);
            }
            Phone.Ui.Post(FinishDiscovery, FoundIntervalMs * i, _discovery, true);
            return true;
        }

        private void FinishDiscovery()
        {
            lock (_discovery)
            {
                _discovering = false;
            }
            Phone.DeliverBroadcast(new Android.Content.Intent(ActionDiscoveryFinished));
        }

        /// <summary>Stops a running inquiry; like Android, ActionDiscoveryFinished is still broadcast.</summary>
        public bool CancelDiscovery()
        {
            lock (_discovery)
            {
                if (!_discovering)
                {
                    return true;
                }
            }
            Phone.Ui.Remove(_discovery);
            Phone.Ui.Post(FinishDiscovery, 0, _discovery, true);
            return true;
        }

        /// <summary>Legacy LE scan: every second each listed device advertises (name in the record), until StopLeScan.</summary>
        public bool StartLeScan(ILeScanCallback callback)
        {
            lock (_leCallbacks)
            {
                if (_leCallbacks.Contains(callback))
                {
                    return false;
                }
                _leCallbacks.Add(callback);
                if (_leCallbacks.Count == 1)
                {
                    Phone.Ui.Post(AdvertisingRound, 0, _leRound);
                }
            }
            return true;
        }

        public void StopLeScan(ILeScanCallback callback)
        {
            lock (_leCallbacks)
            {
                _leCallbacks.Remove(callback);
                if (_leCallbacks.Count == 0)
                {
                    Phone.Ui.Remove(_leRound);
                }
            }
        }

        private void AdvertisingRound()
        {
            ILeScanCallback[] callbacks;
            lock (_leCallbacks)
            {
                callbacks = _leCallbacks.ToArray();
            }
            if (callbacks.Length == 0)
            {
                return;
            }
            // The file is read again each round: a device taken out of it stops advertising.
            foreach (var device in Neighbourhood.Bluetooth())
            {
                foreach (var callback in callbacks)
                {
                    lock (_leCallbacks)
                    {
                        if (!_leCallbacks.Contains(callback))
                        {
                            continue;
                        }
                    }
                    callback.OnLeScan(device, device.Rssi, AdvertisingRecord(device));
                }
            }
            Phone.Ui.Post(AdvertisingRound, AdvertisingIntervalMs, _leRound);
        }

        /// <summary>An advertising record: flags (LE general discoverable, no BR/EDR) and the complete local name.</summary>
        private static byte[] AdvertisingRecord(BluetoothDevice device)
        {
            var record = new List<byte> { 0x02, 0x01, 0x06 };
            byte[] name = Encoding.UTF8.GetBytes(device.Name ?? "");
            if (name.Length > 0)
            {
                int n = Math.Min(name.Length, 27);
                record.Add((byte)(n + 1));
                record.Add(0x09);
                record.AddRange(name.Take(n));
            }
            while (record.Count < 62)
            {
                record.Add(0);
            }
            return record.ToArray();
        }

        public partial interface ILeScanCallback : Android.Runtime.IJavaObject
        {
            void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
        }
    }

    public partial class BluetoothManager : Java.Lang.Object
    {
        internal BluetoothManager()
        {
        }

        public BluetoothAdapter Adapter => Phone.Bluetooth;
    }
}
