using System.Collections.Generic;
using System.Linq;
using ElneLio.Communication.Logging;
using Android.Bluetooth;
using Android.Content;

namespace ElneLio.ForAndroid.Bluetooth
{
    /// <summary>
    /// Static helpers for the Android Bluetooth adapter and bonded devices. Methods given a null
    /// context report no adapter, false or an empty list.
    /// </summary>
    public class BluetoothManagerHelper
    {
        #region Protected Fields

        protected static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(BluetoothManagerHelper));

        #endregion Protected Fields

        #region Public Methods

        /// <summary>
        /// Zwraca obiekt <see cref="BluetoothManager"/>
        /// </summary>
        /// <param name="context">Kontekst activity</param>
        /// <returns>Obiekt <see cref="BluetoothManager"/></returns>
        public static BluetoothManager GetBluetoothManager(Context context)
        {
            return context?.GetSystemService(Context.BluetoothService) as BluetoothManager;
        }

        /// <summary>
        /// Zwraca informację czy istanieje systemowa usługa bluetooth.
        /// </summary>
        /// <param name="context">Kontekst activity</param>
        /// <returns>Informacja czy istanieje systemowa usługa bluetooth.</returns>
        public static bool ContainsBluetoothAdapter(Context context)
        {
            return GetBluetoothAdapter(context) != null;
        }

        /// <summary>
        /// Zwraca obiekt <see cref="BluetoothAdapter"/> reprezentujący system bluetooth na urządzeniu
        /// </summary>
        /// <param name="context">Kontekst activity</param>
        /// <returns>Obiekt <see cref="BluetoothAdapter"/></returns>
        public static BluetoothAdapter GetBluetoothAdapter(Context context)
        {
            // From API 18 the adapter comes from the system BluetoothManager; older versions use
            // the default adapter, which does not need the context.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 18)
            {
                return (context?.GetSystemService(Context.BluetoothService) as BluetoothManager)?.Adapter;
            }
            else
            {
                return BluetoothAdapter.DefaultAdapter;
            }
        }

        /// <summary>
        /// Zwraca informację czy system bluetooth na urządzeniu jest wyłączony.
        /// </summary>
        /// <param name="context">Kontekst activity</param>
        /// <returns>Informacja czy system jest wyłączony</returns>
        public static bool BluetoothAdapterIsTurnedOff(Context context)
        {
            return !BluetoothAdapterIsTurnedOn(context);
        }

        /// <summary>
        /// Zwraca informację czy system bluetooth na urządzeniu jest włączony.
        /// </summary>
        /// <param name="context">Kontekst activity</param>
        /// <returns>Informacja czy system jest włączony</returns>
        public static bool BluetoothAdapterIsTurnedOn(Context context)
        {
            var bluetoothAdapter = GetBluetoothAdapter(context);

            if (bluetoothAdapter == null) return false;
            return bluetoothAdapter.IsEnabled;
        }

        /// <summary>
        /// Zwraca informację czy urządzenie jest widoczne dla innych urządzeń.
        /// UWAGA! Aby Urządzenie było widoczne wcześniej należy uruchomić usługę <see cref="BluetoothService"/>.
        /// </summary>
        /// <param name="context">Kontekst activity</param>
        /// <returns>Informacja czy urządzenie jest widoczne</returns>
        public static bool BluetoothAdapterIsConnectable(Context context)
        {
            var bluetoothAdapter = GetBluetoothAdapter(context);

            if (bluetoothAdapter == null) return false;
            var scanMode = bluetoothAdapter.ScanMode;
            // Connectable scan mode counts even when the device is not discoverable.
            return (scanMode == ScanMode.ConnectableDiscoverable || scanMode == ScanMode.Connectable);
        }

        /// <summary>
        /// Zwraca listę utworzonych połączeń z urządzeniami bluetooth.
        /// </summary>
        /// <param name="context">Kontekst activity</param>
        /// <returns>Lista połączonych urządzeń bluetooth</returns>
        public static List<BluetoothDevice> GetBondedDevices(Context context)
        {
            var bluetoothAdapter = GetBluetoothAdapter(context);
            //gdy adapter bluetooth nie istnieje zwracamy pustą listę
            if (bluetoothAdapter == null || bluetoothAdapter.BondedDevices == null) return new List<BluetoothDevice>();

            // Bonded devices are copied into a new list on each call, so each lookup below queries
            // the adapter again.
            return bluetoothAdapter.BondedDevices.ToList<BluetoothDevice>();
        }

        public static bool DeviceWithGivenNameIsBonded(string deviceName, Context context)
        {
            if (deviceName == null) return false;
            var bondedDevices = GetBondedDevices(context);

            if (bondedDevices == null || bondedDevices.Count == 0) return false;
            // Matches the first device whose name is exactly equal; names can repeat, addresses
            // identify a device.
            return bondedDevices.Find(d => d.Name == deviceName) != null;
        }

        public static bool DeviceWithGivenAddressIsBonded(string deviceAddress, Context context)
        {
            if (deviceAddress == null) return false;
            var bondedDevices = GetBondedDevices(context);

            if (bondedDevices == null || bondedDevices.Count == 0) return false;
            return bondedDevices.Find(d => d.Address == deviceAddress) != null;
        }

        public static BluetoothDevice GetBondedDeviceByName(string deviceName, Context context)
        {
            if (!DeviceWithGivenNameIsBonded(deviceName, context))
            {
                return null;
            }

            return GetBondedDevices(context).Find(d => d.Name == deviceName);
        }

        public static BluetoothDevice GetBondedDeviceByAddress(string deviceAddress, Context context)
        {
            if (!DeviceWithGivenAddressIsBonded(deviceAddress, context))
            {
                return null;
            }

            return GetBondedDevices(context).Find(d => d.Address == deviceAddress);
        }

        public static bool RemoveBondedDeviceByName(string deviceName, Context context)
        {
            // A device that is already absent counts as removed and returns true.
            if (!DeviceWithGivenNameIsBonded(deviceName, context))
                return true;

            var deviceToRemove = GetBondedDeviceByName(deviceName, context);

            try
            {
                // removeBond is not in the public SDK, so it is found and called through Java
                // reflection. Any failure returns false.
                var m = deviceToRemove.Class.GetMethod("removeBond", null);
                m.Invoke(deviceToRemove, null);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool RemoveBondedDeviceByAddress(string deviceAddress, Context context)
        {
            if (!DeviceWithGivenAddressIsBonded(deviceAddress, context))
                return true;

            var deviceToRemove = GetBondedDeviceByAddress(deviceAddress, context);

            try
            {
                var m = deviceToRemove.Class.GetMethod("removeBond", null);
                m.Invoke(deviceToRemove, null);
            }
            catch
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Zwraca informacje czy urządzenie obsługuje Bluetooth Low Energy
        /// </summary>
        /// <param name="context">Kontekst Activity</param>
        /// <returns></returns>
        public static bool IsLowEnergySupported(Context context)
        {
            // False when the context or its package manager is null.
            return context?.PackageManager != null && context.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureBluetoothLe);
        }

        #endregion Public Methods
    }
}
