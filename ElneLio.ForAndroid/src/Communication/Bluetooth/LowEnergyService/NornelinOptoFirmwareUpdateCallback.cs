/*
 * Runs the firmware-update connection setup through GATT callbacks. Discovery requests the MTU,
 * and a successful MTU change starts notifier setup at index 0. Each descriptor-write callback
 * then enables the next characteristic in the chain, and the last one moves the service state from
 * Connected to On. The _index field is the only chain state, and it is written from the MTU,
 * disconnect and descriptor callbacks. The inherited write and read helpers search the
 * characteristic list that discovery fills before PostServicesDiscoveredMethod runs.
 */
using System;
using Android.Bluetooth;
using Android.Runtime;
using Java.Util;

namespace ElneLio.ForAndroid.Communication.Bluetooth.LowEnergyService
{
    /// <summary>
    /// Firmware-update link: after the MTU change it enables notifications on three characteristics
    /// one at a time, each started from the previous descriptor-write callback.
    /// </summary>
    public class NornelinOptoFirmwareUpdateCallback : NornelinOptoCallback
    {
        public static readonly string Tag = nameof(NornelinOptoFirmwareUpdateCallback);

        /// <summary>
        /// Current step of the notifier chain: 0 to 2 select the UUID in InitializeNotifiers, and 2
        /// is the step after which OnDescriptorWrite marks the link On.
        /// </summary>
        private int _index;
        private const int TotalIndexes = 3;
        
        /// <summary>
        /// No MTU is passed, so the base default of 512 applies, and that value is what
        /// PostServicesDiscoveredMethod requests.
        /// </summary>
        public NornelinOptoFirmwareUpdateCallback(NativeBleServiceForNornelin gapService, UUID uuidToRead) : base(gapService)
        {
        }
        /// <summary>
        /// Replaces the base step that marks the link On right after discovery. Setup continues
        /// only when the stack later reports a successful MTU change, because OnMtuChanged calls
        /// PostMtuChangedMethod only on success.
        /// </summary>
        protected override void PostServicesDiscoveredMethod(BluetoothGatt gatt)
        {
            bool mtuRequested = gatt.RequestMtu(MtuSize);
            Android.Util.Log.Debug(Tag, $"New MTU={MtuSize} requesting status = {mtuRequested}");
        }

        protected override void PostMtuChangedMethod(BluetoothGatt gatt)
        { 
            // Resets the chain to its first characteristic; OnDescriptorWrite advances _index.
            InitializeNotifiers(gatt, true, _index = 0);
        }

        /// <summary>
        /// Maps index to a UUID and scans every discovered service for the first matching
        /// characteristic. It writes that characteristic's first descriptor and sets the local
        /// notification flag, then returns true. It returns false when no characteristic matches.
        /// </summary>
        internal bool InitializeNotifiers(BluetoothGatt gatt, bool turnOn, int index)
        {
            UUID uuidToNotify;
            switch (index)
            {
                case 0:
                    uuidToNotify = UUID.FromString("f000ffc5-0451-4000-b000-000000000000");
                    break;
                case 1:
                    uuidToNotify = UUID.FromString("f000ffc1-0451-4000-b000-000000000000");
                    break;
                case 2:
                    uuidToNotify = UUID.FromString("f000ffc2-0451-4000-b000-000000000000");
                    break;
                default:
                    // Indexes outside 0 to 2 return false without touching any descriptor.
                    return false;
            }

            if (uuidToNotify == null)
            {
                throw new System.Exception("Invalid UUID for id:" + index);
            }
            
            // Throws if discovery has not filled the list yet.
            foreach (var item in GattServicesAndCharacteristics)
            {
                foreach (BluetoothGattCharacteristic characteristicToNotify in item)
                {
                    // look for generic characteristic, modify in the future
                    if (characteristicToNotify.Uuid != null && characteristicToNotify.Uuid.CompareTo(uuidToNotify) != 0) continue;

                    GattProperty characteristicToNotifyProperties = characteristicToNotify.Properties;
                    byte[] enableNotificationByte = { 0, 0 };
                    // With turnOn and a Notify property, the value written is
                    // EnableNotificationValue[0] followed by 0. With Indicate only, the first byte
                    // comes from EnableIndicationValue instead.
                    if (turnOn)
                    {
                        //either notify can be used
                        if ((characteristicToNotifyProperties & GattProperty.Notify) > 0)
                        {
                            enableNotificationByte[0] = BluetoothGattDescriptor.EnableNotificationValue[0];
                        }
                        else if ((characteristicToNotifyProperties & GattProperty.Indicate) > 0)
                        {
                            enableNotificationByte[0] = BluetoothGattDescriptor.EnableIndicationValue[0];
                        }
                        else
                        {
                            throw new System.Exception("Unexpected properties to set " + characteristicToNotifyProperties);
                        }
                    }

                    if (characteristicToNotify.Descriptors == null) return false;
                    foreach (BluetoothGattDescriptor descriptor in characteristicToNotify.Descriptors)
                    {
                        byte[] notificationValue = { enableNotificationByte[0], 0 };
                        descriptor.SetValue(notificationValue);
                        // The descriptor write completes asynchronously in OnDescriptorWrite,
                        // which is what advances the chain to the next index.
                        gatt.WriteDescriptor(descriptor);
                        gatt.SetCharacteristicNotification(characteristicToNotify,  turnOn);
                        break;
                    }
                    return true;
                }
            }
            return false;
        }
        
        protected override void CleanUpNotifiers(BluetoothGatt gatt)
        {
            // Only index 0 is disabled here; the other two are left as they are.
            InitializeNotifiers(gatt, false, _index = 0);
        }
        
        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor,
            [GeneratedEnum] GattStatus status)
        {
            // Records the status for other code to check; the chain below does not consult it.
            GapService.DescriptorWriteConfirmed = (status == GattStatus.Success);
            UUID uuid = UUID.FromString("f000ffc2-0451-4000-b000-000000000000");
            bool comparedUuid = descriptor.Uuid.CompareTo(uuid) == 0;
            Android.Util.Log.Debug(Tag, "onDescriptorWrite "+
                descriptor.Uuid + " " + BitConverter.ToString(descriptor.GetValue()).Replace("-","") 
                                            + " "+ status.ToString() + " (0x" + status.ToString("X") + ")");
            if (GapService.DescriptorWriteConfirmed) {}
            // Any client-configuration descriptor write moves the chain on, whatever its status;
            // after index 2 the link goes On. A lost callback stops the chain.
            if (descriptor.Uuid.ToString() == UUID.FromString("00002902-0000-1000-8000-00805f9b34fb").ToString())
            {
                // Example: after the MTU change _index is 0. The first descriptor callback raises
                // it to 1 and enables ffc1, and the second raises it to 2 and enables ffc2. The
                // third callback finds 2 and sets the state On.
                if (_index != 2)
                {
                    InitializeNotifiers(gatt, true, ++_index);
                }
                else
                {
                    // Only a Connected link is promoted, so a Disconnected state set meanwhile by
                    // OnConnectionStateChange is not overwritten.
                    if (GapService.ConnectionState == Android.Bluetooth.State.Connected)
                    {
                        GapService.ConnectionState = Android.Bluetooth.State.On;
                    }
                }
            }
        }
    }
}
