/*
 * Finds Bluetooth serial (COM) ports and Bluetooth devices through WMI queries of Win32_PnPEntity,
 * and links a COM port name to the device behind it. A port is found by its name in parentheses
 * inside each port's Caption. The device is then found by matching the tail of a device's id
 * inside that port's DeviceID. The three name-based lookups catch any exception and return false
 * or null, so a failed WMI query, a null Caption and a constructor throw all look the same as "not
 * found".
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace ElneLio.Bluetooth
{
    /// Na Windows 7 plik, w którym znajdują się wpisy o Bluetooth jest:
    /// C:\Windows\System32\DriverStore\FileRepository\bth2.inf_x86_neutral_f78977f9022f7579
    /// Na Windows 10 plik, w którym znajdują się wpisy o Bluetooth jest: 
    /// C:\Windows\System32\DriverStore\FileRepository\bthmtpenum.inf_amd64_09072ccd21fe865f
    public class BluetoothManagerHelper
    {
        #region Prywatne

        /// <summary>
        /// Each call runs a new WMI query and nothing is cached. Exceptions from the search or from
        /// the BluetoothPort constructor reach the caller.
        /// </summary>
        public static List<BluetoothPort> GetBluetoothPorts()
        {
            // The BluetoothPort constructor repeats the Ports class check and the BTHENUM check,
            // and throws for a row that fails either one.
            var wql = "SELECT * FROM Win32_PnPEntity WHERE" +
                        " (Name LIKE '%COM%' AND" +
                        " PNPDeviceID LIKE '%BTHENUM%' AND" +
                        " PNPClass = 'Ports')";
            var searcher = new ManagementObjectSearcher(wql);
            var devices = searcher.Get();

            // An empty result gives a fresh empty list, never null.
            if (devices.Count == 0)
            {
                return new List<BluetoothPort>(); //empty list
            }

            var bluetoothPorts = new List<BluetoothPort>();
            foreach (ManagementObject obj in devices)
            {
                var bluetoothPort = new BluetoothPort(obj);
                bluetoothPorts.Add(bluetoothPort);
            }

            return bluetoothPorts;
        }

        /// <seealso href="https://superuser.com/questions/1114763/how-to-filter-bluetooth-devices-with-wmi">StackOverflow question</seealso>
        public static List<BluetoothDevice> GetBluetoothDevices()
        {
            // The C# literal puts two backslashes into the WQL text, which WQL reads as one
            // literal backslash, so the pattern matches ids containing BTHENUM\DEV. An empty
            // result falls through the loop and also gives an empty list.
            var wql = "SELECT * FROM Win32_PnPEntity WHERE" +
                        " (PNPClass = 'Bluetooth' AND" +
                        " PNPDeviceID LIKE '%BTHENUM\\\\" + "DEV%')";
            var searcher = new ManagementObjectSearcher(wql);
            var devices =  searcher.Get();

            var bluetoothDevices = new List<BluetoothDevice>();
            foreach (ManagementObject obj in devices)
            {
                var bluetoothDevice = new BluetoothDevice(obj);
                bluetoothDevices.Add(bluetoothDevice);
            }

            return bluetoothDevices;
        }

        #endregion

        #region Publiczne

        /// <summary>
        /// Takes port name and tells if the port is shown as Bluetooth Port.
        /// </summary>
        /// <param name="portName">Port name like "COM11"</param>
        /// <returns>True if given device can be obtained as Bluetooth Port. False - otherwise</returns>
        public static bool IsBluetoothPort(string portName)
        {
            try
            {
                var bluetoothPorts = GetBluetoothPorts();

                if (bluetoothPorts.Count == 0)
                {
                    return false;
                }

                // The port name must appear in parentheses, so "COM1" matches a Caption containing
                // "(COM1)" but not one containing "(COM11)". A port with a null Title throws here,
                // and the catch turns that into false for the whole call.
                if (bluetoothPorts.FindAll(bp => bp.Title.Contains("(" + portName + ")")).Count == 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
  
        public static BluetoothPort GetBluetoothPort(string portName)
        {
            try
            {
                var bluetoothPorts = GetBluetoothPorts();

                if (bluetoothPorts.Count == 0)
                {
                    return null;
                }

                // This uses the same parenthesised match as IsBluetoothPort. If several ports
                // match, the first one in WMI order is returned.
                var bluetoothPortList = bluetoothPorts.FindAll(bp => bp.Title.Contains("(" + portName + ")"));

                if (bluetoothPortList.Count == 0)
                {
                    return null;
                }

                return bluetoothPortList[0];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns bluetooth wireless device associated with given port name.
        /// </summary>
        public static BluetoothDevice GetAssociatedBluetoothDevice(string portName)
        {
            try
            {
                // This throw and the not-Bluetooth throw below are caught by this method's own
                // catch, so both cases reach the caller as null rather than as an exception.
                if (string.IsNullOrEmpty(portName))
                {
                    throw new Exception("Port name is not defined.");
                }

                // IsBluetoothPort and GetBluetoothPort each run their own port query, so one call
                // here can query WMI up to three times.
                if (!IsBluetoothPort(portName))
                {
                    throw new Exception("Given port is not bluetooth port. " + portName);
                }

                var bluetoothPort = GetBluetoothPort(portName);
                if (bluetoothPort == null)
                {
                    return null;
                }

                var bluetoothDevices = GetBluetoothDevices();
                if (bluetoothDevices == null || bluetoothDevices.Count == 0)
                {
                    return null;
                }

                foreach (var bluetoothDevice in bluetoothDevices)
                {
                    // Example: a device id "X\DEV_A1\Y_B2" gives "B2", and the first device whose
                    // short id occurs anywhere in the port's DeviceId is returned. A null device
                    // id makes Contains throw, which ends the whole search with null.
                    var devId = ExtractShortDeviceId(bluetoothDevice.DeviceId);

                    if (bluetoothPort.DeviceId.Contains(devId))
                    {
                        return bluetoothDevice;
                    }
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        
        /// <summary>
        /// Returns the text after the last underscore, so "A_B_C" gives "C". The input comes back
        /// unchanged when it is null, empty or has no underscore.
        /// </summary>
        private static string ExtractShortDeviceId(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                return deviceId;
            }

            var lastIndexOf = deviceId.LastIndexOf("_", StringComparison.Ordinal);
            if (lastIndexOf == -1)
            {
                return deviceId;
            }

            return deviceId.Substring(lastIndexOf + 1);
        }

        #endregion
    }
}
