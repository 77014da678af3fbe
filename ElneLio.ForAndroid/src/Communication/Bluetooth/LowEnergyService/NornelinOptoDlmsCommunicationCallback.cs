/*
 * Adapts the generic callback to a DLMS link that uses separate transmit and receive
 * characteristics: incoming frames arrive as notifications on the Rx characteristic and are queued
 * on the shared service. Setup is a chain of callbacks. Successful discovery requests the MTU; a
 * successful MTU change writes the slow-mode flag. Confirmation of that write enables Rx
 * notifications, and the descriptor-write confirmation promotes Connected to On. On disconnect,
 * notifications are switched off and the largest received frame length is logged.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Runtime;
using ElneLio.Communication.Logging;
using Java.Util;

namespace ElneLio.ForAndroid.Communication.Bluetooth.LowEnergyService
{
    internal class NornelinOptoDlmsCommunicationCallback : NornelinOptoCallback
    {
        public static readonly string Tag = nameof(NornelinOptoDlmsCommunicationCallback);

        private readonly UUID _uuidRx;
        private readonly UUID _uuidTx;
        private readonly UUID _uuidNotification;
        private readonly UUID _uuidSlowMode;
        private readonly Boolean _slowMode;
        /// <summary>
        /// Largest Rx notification length seen since the last MTU change; it is reset in
        /// PostMtuChangedMethod and logged in CleanUpNotifiers.
        /// </summary>
        private int receivedFrameMaxLength;

        /// <summary>
        /// Only two baud rates are accepted: 9600 gives slow mode true, 19200 gives false, and any
        /// other value throws ArgumentOutOfRangeException before the object exists.
        /// </summary>
        public NornelinOptoDlmsCommunicationCallback(NativeBleServiceForNornelin gapService, int meterBaudRate, int mtuSize) : base(gapService, mtuSize)
        {
            _uuidTx = UUID.FromString("07005991-b131-3396-014c-664c9867b918") ??
                      throw new InvalidOperationException();
            _uuidRx = UUID.FromString("07005991-b131-3396-014c-664c9867b913") ??
                      throw new InvalidOperationException();
            _uuidNotification = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb") ??
                                throw new InvalidOperationException();
            _uuidSlowMode = UUID.FromString("07005991-b131-3396-014c-664c9867b912") ??
                            throw new InvalidOperationException();
            switch (meterBaudRate)
            {
                case 9600:
                    _slowMode = true;
                    break;
                case 19200:
                    _slowMode = false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(meterBaudRate));
            }

        }
        /// <summary>
        /// Replaces the base promotion to On; here On is reached later, from OnDescriptorWrite. The
        /// outcome of RequestMtu arrives in OnMtuChanged.
        /// </summary>
        protected override void PostServicesDiscoveredMethod(BluetoothGatt gatt)
        {
            int mtuSize = MtuSize;
            bool mtuRequested = gatt.RequestMtu(mtuSize);
            Android.Util.Log.Debug(Tag, $"New MTU={mtuSize} requesting status = {mtuRequested}");
        }

        protected override void PostMtuChangedMethod(BluetoothGatt gatt)
        {
            // BitConverter.GetBytes(bool) gives one byte: 9600 baud writes {1} and 19200 writes
            // {0}.
            byte[] item = BitConverter.GetBytes(_slowMode);
            // Blocks up to 3000 ms until OnCharacteristicWrite sets SentTimeoutEvent; that same
            // callback, on seeing this UUID, enables the notifiers.
            WriteGenericCharacteristic(gatt, _uuidSlowMode, item);

            receivedFrameMaxLength = 0;
        }

        /// <summary>
        /// Acts only on the first characteristic that passes the Rx filter and only on its first
        /// descriptor. It writes {enable byte, 0}, or {0, 0} when turning off, then toggles
        /// notification locally. Returns true once that is done and false for a missing list, no
        /// match or null descriptors. Turning on throws if neither Notify nor Indicate is set.
        /// </summary>
        internal bool InitializeNotifiers(BluetoothGatt gatt, Boolean turnOn)
        {
            if (GattServicesAndCharacteristics == null) return false;
            if (!turnOn) turnOn = turnOn;
            foreach (List<BluetoothGattCharacteristic> item in GattServicesAndCharacteristics)
            {
                foreach (BluetoothGattCharacteristic characteristicToNotify in item)
                {
                    // look for generic characteristic, modify in the future
                    if (characteristicToNotify.Uuid != null && characteristicToNotify.Uuid.CompareTo(_uuidRx) != 0) continue;

                    GattProperty characteristicToNotifyProperties = characteristicToNotify.Properties;
                    byte[] enableNotificationByte = { 0, 0 };
                    if (turnOn)
                    {
                        //either notify can be used
                        if ((characteristicToNotifyProperties & GattProperty.Notify) > 0)
                        {
                            // Notify is chosen over Indicate when a characteristic supports both.
                            enableNotificationByte[0] = BluetoothGattDescriptor.EnableNotificationValue[0];
                        }
                        else if ((characteristicToNotifyProperties & GattProperty.Indicate) > 0)
                        {
                            enableNotificationByte[0] = BluetoothGattDescriptor.EnableIndicationValue[0];
                        }
                        else
                        {
                            throw new Exception("Unexpected properties to set " + characteristicToNotifyProperties);
                        }
                    }

                    if (characteristicToNotify.Descriptors == null) return false;
                    foreach (BluetoothGattDescriptor descriptor in characteristicToNotify.Descriptors)
                    {
                        byte[] notificationValue = { enableNotificationByte[0], 0 };
                        descriptor.SetValue(notificationValue);
                        // The outcome of this write arrives in OnDescriptorWrite, which records it
                        // and may promote the connection state.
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
            // Turning off skips the property check, so this path never throws for unexpected
            // properties.
            InitializeNotifiers(gatt, false);
            
            Android.Util.Log.Debug(Tag, "DLMS Rcv FrameMaxLength= " + receivedFrameMaxLength);
        }

        [Obsolete]
        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            // A null UUID returns without setting ReceiveTimeoutEvent, so a waiting reader times
            // out.
            if (characteristic.Uuid == null) return;

            byte[] data = characteristic.GetValue();
            string stringData = "";
            if (data == null)
            {
                stringData = "NULL";
            }
            
            if (characteristic.Uuid.CompareTo(_uuidRx) == 0)
            {
                if (data == null)
                {
                    Android.Util.Log.Debug(Tag, "DLMS Rcv= " + stringData);
                    return;
                }
                CommunicationLogManager.LogRaw("BLUETOOTH.READ", data, true);
                // Empty arrays are still logged and queued but leave the maximum unchanged.
                GapService.AddToQueue(data);
                if (data.Length > 0)
                {
                    // For frames of 20, 244 and 100 bytes, the maximum ends at 244.
                    if (receivedFrameMaxLength < data.Length) receivedFrameMaxLength = data.Length;
                    Android.Util.Log.Debug(Tag, $"DLMS len={data.Length} Rcv= " + BitConverter.ToString(data).Replace("-", ""));
                }
            }
            else
            {
                Android.Util.Log.Debug(Tag, characteristic.Uuid?.ToString() + " ??? " + stringData);
            }
            
            // Set for Rx data and for notifications on any other UUID alike.
            ReceiveTimeoutEvent.Set();
        }

        [Obsolete("Obsolete")]
        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic,
            [GeneratedEnum] GattStatus status)
        {
            // A null UUID returns without setting SentTimeoutEvent, so the blocked writer times
            // out and throws.
            if (characteristic.Uuid == null) return;

            if (characteristic.Uuid.CompareTo(_uuidTx) == 0)
            {
                // Only Tx writes update TxWriteConfirmed; a failed status stores false here, but
                // SentTimeoutEvent is still set below.
                GapService.TxWriteConfirmed = status == GattStatus.Success;
                byte[] data = characteristic.GetValue();
                CommunicationLogManager.LogRaw("BLUETOOTH.WRITE", data, true);
                if (data != null && data.Length > 0)
                {
                    Android.Util.Log.Debug(Tag, "DLMS len=" + data.Length + " Sent= " + BitConverter.ToString(data).Replace("-", ""));
                }
            }
            else if (characteristic.Uuid.CompareTo(_uuidSlowMode) == 0)
            {
                // Enables notifications whatever the status of the slow-mode write was.
                InitializeNotifiers(gatt, true);
            }
            // Also releases the wait in PostMtuChangedMethod, since its slow-mode write is
            // confirmed through this callback.
            SentTimeoutEvent.Set();
        }

        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor,
            [GeneratedEnum] GattStatus status)
        {
            if (descriptor.Uuid == null) return;
           
            // Records the status for every descriptor with a non-null UUID, not only the one
            // written by InitializeNotifiers.
            GapService.DescriptorWriteConfirmed = (status == GattStatus.Success); 
            Android.Util.Log.Debug(Tag, "onDescriptorWrite "+
                descriptor.Uuid.ToString() + " " + BitConverter.ToString(descriptor.GetValue()).Replace("-","") 
                                           + " "+ status.ToString() + " (0x" + status.ToString("X") + ")");
            if (GapService.DescriptorWriteConfirmed) {}
            // A write on a descriptor with either UUID promotes Connected to On; writes on any
            // other descriptor leave the state unchanged.
            if (descriptor.Uuid.CompareTo(_uuidNotification) == 0)
            {
                if (GapService.ConnectionState == Android.Bluetooth.State.Connected)
                {
                    GapService.ConnectionState = Android.Bluetooth.State.On;
                }
            }
            if (descriptor.Uuid.CompareTo(_uuidRx) == 0)
            {
                if (GapService.ConnectionState == Android.Bluetooth.State.Connected)
                {
                    GapService.ConnectionState = Android.Bluetooth.State.On;
                }
            }
        }
    }
}
