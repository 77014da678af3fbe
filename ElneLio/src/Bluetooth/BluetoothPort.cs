using System;
using System.Management;

namespace ElneLio.Bluetooth
{
    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/aa394465
    /// </summary>
    public class BluetoothPort
    {
        #region Publiczne

        /// <summary>
        ///     The name of the device. The Name property is inherited from the
        ///     ManagedSystemElement class.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     A short description of the object—a one-line string.
        ///     The Caption property is inherited from the CIM_ManagedSystemElement class in
        ///     the Common Information Model (CIM) specification.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        ///     A textual description of the object. The Description property
        ///     is inherited from the ManagedSystemElement class.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///     The name of the organization responsible for producing the PnP
        ///     device. This property can be set, for example, to "(Standard system
        ///     devices)" for system devices that do not have an associated
        ///     manufacturer.
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        ///     The unique identifier of a Plug and Play (PnP) device. The format of
        ///     this string depends on the hardware bus type; for example:
        ///     PCI\CC_010100 PCI\VEN_ABCD&DEV_1234&SUBSYS_12345678&REV_02\2&1234
        ///     USB\ROOT_HUB\ 4&ABC1234&0
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        ///     An array of strings identifying hardware that is compatible with
        ///     the PnP device, arranged from best to worst.
        /// </summary>
        public string HardwareId { get; set; }

        /// <summary>
        ///     Date the entity was installed.
        /// </summary>
        public string InstallDate { get; set; }

        /// <summary>
        ///     The name of the service that supports the port.
        /// </summary>
        public string Service { get; set; }

        /// <summary>
        ///     Boolean indicating whether the PnP device is presently physically
        ///     connected to the computer system. If True, the device has been
        ///     enumerated by Plug and Play (or is a legacy device that cannot be
        ///     enumerated). If False, the device is not present. A False setting is the
        ///     result of Plug and Play detecting that the device was present when queried,
        ///     but is not able to verify the presence at a later time.
        /// </summary>
        public bool? Present { get; set; }

        /// <summary>
        /// Current status of the object. Various operational and nonoperational statuses
        /// can be defined.
        /// Operational statuses include: "OK," 
        /// "Degraded," and "Pred Fail" (an element, such as a SMART-enabled
        /// hard disk drive, may be functioning properly but predicting a failure
        /// in the near future). Nonoperational statuses include: "Error,"
        /// "Starting," "Stopping," and "Service." The latter, "EnabledButOffline," "InTest," and "Dormant" are
        /// used to indicate that the element is enabled but offline,
        /// or it is performing a test, or is in a power save state (but still functioning).
        /// 
        /// Values: "OK", "Error", "Degraded", "Unknown", "Pred Fail"
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Null when WMI has no value.
        /// </summary>
        public UInt16? StatusInfo { get; set; }

        #endregion

        #region Konstruktory

        /// <summary>
        /// Throws unless PNPClass is exactly "Ports" and DeviceID contains "bthenum" in any letter
        /// case.
        /// </summary>
        public BluetoothPort(ManagementObject bluetoothDeviceObject)
        {
            var properties = bluetoothDeviceObject.Properties;
            var pnpClass = PropertyManager.GetPropertyValue("PNPClass", properties);
            var deviceId = PropertyManager.GetPropertyValue("DeviceID", properties);

            if (pnpClass != "Ports")
            {
                throw new Exception("Wrong serial port type. " + pnpClass + " vs." + "Ports");
            }

            if (!deviceId.ToLowerInvariant().Contains("bthenum"))
            {
                throw new Exception("Wrong serial port. Bluetooth was expected.");
            }

            DeviceId = deviceId;

            var hardwareId = PropertyManager.GetPropertyValue("HardwareID", properties);
            HardwareId = hardwareId;

            var name = PropertyManager.GetPropertyValue("Name", properties);
            Name = name;

            var manufacturer = PropertyManager.GetPropertyValue("Manufacturer", properties);
            Manufacturer = manufacturer;

            var title = PropertyManager.GetPropertyValue("Caption", properties);
            Title = title;

            var description = PropertyManager.GetPropertyValue("Description", properties);
            Description = description;
            
            var installDate = PropertyManager.GetPropertyValue("InstallDate", properties);
            InstallDate = installDate;
            
            var presentStr = PropertyManager.GetPropertyValue("Present", properties);
            // bool.Parse accepts "True" and "False" in any case.
            bool? present = presentStr == null ? (bool?)null : bool.Parse(presentStr);
            Present = present;
            
            var status = PropertyManager.GetPropertyValue("Status", properties);
            Status = status;
            
            var statusInfoStr = PropertyManager.GetPropertyValue("StatusInfo", properties);
            UInt16? statusInfo = statusInfoStr == null ? (UInt16?) null : UInt16.Parse(statusInfoStr);
            StatusInfo = statusInfo;
            
            var service = PropertyManager.GetPropertyValue("Service", properties);
            Service = service;
        }

        #endregion
    }
}
