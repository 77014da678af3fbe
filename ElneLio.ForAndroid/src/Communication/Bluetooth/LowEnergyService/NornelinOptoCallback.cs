/*
 * Turns Android's asynchronous GATT callbacks into blocking read and write calls for one BLE
 * connection, and mirrors the connection state onto a shared service object. A successful connect
 * starts service discovery. A successful discovery rebuilds the per-service characteristic list
 * and then calls a hook; an MTU change calls a second hook. WriteGenericCharacteristic and
 * ReadGenericCharacteristic look up a characteristic in that list, start the operation and wait up
 * to 3000 ms on an AutoResetEvent that the matching callback sets. Received bytes are handed over
 * through the GapService queue, not through return values. The list is only assigned during a
 * successful discovery, so it must finish before either helper is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Bluetooth;
using Android.Runtime;
using Java.Util;

namespace ElneLio.ForAndroid.Communication.Bluetooth.LowEnergyService
{
    /// <summary>
    /// Subclasses customise behaviour through PostMtuChangedMethod, PostServicesDiscoveredMethod
    /// and CleanUpNotifiers; here the first two only promote Connected to On, and the third does
    /// nothing.
    /// </summary>
    public class NornelinOptoCallback : BluetoothGattCallback
    {
        public static readonly string Tag = nameof(NornelinOptoCallback);
        
        /// <summary>
        /// Holds one inner list per discovered service, in the order the stack reports them. It
        /// stays null until the first successful discovery and is replaced as a whole on each later
        /// one.
        /// </summary>
        public List<List<BluetoothGattCharacteristic>> GattServicesAndCharacteristics;

        /// <summary>
        /// Shared connection object: receives ConnectionState and ConnectionGattStatus updates and
        /// owns the byte queue that the read and notify callbacks fill.
        /// </summary>
        protected readonly NativeBleServiceForNornelin GapService;
        /// <summary>
        /// Set by OnCharacteristicWrite and waited on by WriteGenericCharacteristic. Being
        /// auto-reset, one Set releases one wait; a Set with no waiter stays signalled, so the next
        /// wait returns at once.
        /// </summary>
        public AutoResetEvent SentTimeoutEvent { get; }
        /// <summary>
        /// Set by the read and change callbacks even when no bytes arrived, so a released waiter
        /// can find the queue empty.
        /// </summary>
        public AutoResetEvent ReceiveTimeoutEvent { get; }
        /// <summary>
        /// Set only on a successful transition to Disconnected; nothing in this class waits on it.
        /// </summary>
        public AutoResetEvent DisconnectionTimeoutEvent { get; }
        /// <summary>
        /// Used by subclasses as the size passed to RequestMtu; the default is 512.
        /// </summary>
        protected readonly int MtuSize;

        public NornelinOptoCallback(NativeBleServiceForNornelin gapService, int mtuSize = 512)
        {
            GapService = gapService;
            _ = new AutoResetEvent(false);
            ReceiveTimeoutEvent = new AutoResetEvent(false);
            SentTimeoutEvent = new AutoResetEvent(false);
            DisconnectionTimeoutEvent = new AutoResetEvent(false);
            MtuSize = mtuSize;
        }

        /// <summary>
        /// A non-success status forces Disconnected and returns early, so ConnectionGattStatus is
        /// written only when status is Success. Other newState values, such as connecting, change
        /// nothing but that status.
        /// </summary>
        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            Android.Util.Log.Debug(Tag, $"device:{gatt.Device.Name} status:{status.ToString()} state:{newState}");
            if (status != GattStatus.Success)
            {
                GapService.ConnectionState = Android.Bluetooth.State.Disconnected;
                return;
            }

            if (newState == ProfileState.Connected)
            {
                GapService.ConnectionState = Android.Bluetooth.State.Connected;
                Android.Util.Log.Info(Tag, "Connected to GATT server.");
                // DiscoverServices only starts discovery; the result arrives later in
                // OnServicesDiscovered, and the boolean returned here is only logged.
                Android.Util.Log.Info(NativeBleServiceForNornelin.Tag, "Attempting to start _gapService discovery:" +
                                                                     gatt.DiscoverServices());
            }
            else if (newState == ProfileState.Disconnected)
            {
                // Cleanup runs before the state becomes Disconnected and before
                // DisconnectionTimeoutEvent is set, so anything released by the event sees cleanup
                // already done.
                CleanUpNotifiers(gatt);

                Android.Util.Log.Info(Tag, "Disconnected from GATT server.");
                GapService.ConnectionState = Android.Bluetooth.State.Disconnected;
                
                DisconnectionTimeoutEvent.Set();
            }

            GapService.ConnectionGattStatus = status;
        }

        public override void OnMtuChanged(BluetoothGatt gatt, int mtu, [GeneratedEnum] GattStatus status)
        {
            Android.Util.Log.Debug(Tag, $"MTU changed to = {mtu} with status {status} (0x{status:X})");
            // A failed MTU change is only logged and never reaches the hook.
            if (status == GattStatus.Success)
            {
                PostMtuChangedMethod(gatt);
            }
        }
        /// <summary>
        /// Only a Connected state is promoted; a state that is already On or Disconnected is left
        /// unchanged.
        /// </summary>
        protected virtual void PostMtuChangedMethod(BluetoothGatt gatt)
        {
            if (GapService.ConnectionState == Android.Bluetooth.State.Connected)
            {
                GapService.ConnectionState = Android.Bluetooth.State.On;
            }
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            Android.Util.Log.Warn(Tag, "onServicesDiscovered received: " + status.ToString());
            // On failure the earlier characteristic list stays as it was (null if discovery never
            // succeeded), and no hook runs.
            if (status == GattStatus.Success)
            {
                AggregateGattServicesAndCharacteristics(gatt.Services);
                PostServicesDiscoveredMethod(gatt);
                return;
            }

            Android.Util.Log.Warn(NativeBleServiceForNornelin.Tag, "OnServicesDiscovered received: " +
                                                                  status.ToString());
        }
        protected virtual void PostServicesDiscoveredMethod(BluetoothGatt bluetoothGatt)
        {
            if (GapService.ConnectionState == Android.Bluetooth.State.Connected)
            {
                GapService.ConnectionState = Android.Bluetooth.State.On;
            }
        }
        /// <summary>
        /// Called from OnConnectionStateChange on a successful disconnect, before ConnectionState
        /// changes.
        /// </summary>
        protected virtual void CleanUpNotifiers(BluetoothGatt gatt)
        {}

        [Obsolete("Obsolete")]
        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic,
            [GeneratedEnum] GattStatus status)
        {
            // A failed read returns without setting ReceiveTimeoutEvent, so
            // ReadGenericCharacteristic then waits out its full 3000 ms and throws.
            if (status != GattStatus.Success) return;

            string handled_string = "";
            // The UUID check only chooses the log label; the data is handled the same way either
            // way.
            if (characteristic.Uuid?.ToString() == "07005991-b131-3396-014c-664c9867b977"){
                handled_string = "Firmware";
            }
            else{
                handled_string = characteristic.Uuid?.ToString() + " ??? ";

            }
            
            string sValue = "";
            byte[] data = characteristic.GetValue();
            // Null or empty values are not queued, yet the event is still set, so the reader gets
            // whatever the queue already holds.
            if (data != null && data.Length > 0)
            {
                GapService.AddToQueue(data);
                // Renders bytes as compact hex, e.g. {0x0A, 0xFF} becomes "0AFF".
                sValue = BitConverter.ToString(data).Replace("-", "");
            }
            
            Android.Util.Log.Debug(Tag, handled_string + " " + sValue);
            ReceiveTimeoutEvent.Set();
        }

        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            // Notification bytes join the same queue as read results. The event is set even when
            // the characteristic or its value is null.
            byte[] data = characteristic?.GetValue();
            if (data != null)
            {
                GapService.AddToQueue(data);
                Android.Util.Log.Debug(Tag, "OnCharacteristicChanged: " + characteristic.Uuid?.ToString() + " data: 0x" + BitConverter.ToString(data).Replace("-", ""));
            }
            ReceiveTimeoutEvent.Set();
        }
        
        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, 
            GattStatus status)
        {
            byte[] data = characteristic?.GetValue();
            if (data != null)
            {
                Android.Util.Log.Debug(Tag, "OnCharacteristicWrite: " + characteristic.Uuid?.ToString() + " data: 0x" + BitConverter.ToString(data).Replace("-", "") + " status: " + status.ToString() + " (0x" + status.ToString("X") + ")");
            }
            // Set whatever the status is, so a failed write still releases
            // WriteGenericCharacteristic as if it succeeded; the status is only logged.
            SentTimeoutEvent.Set();
        }

        /// <summary>
        /// Replaces the list before the null check, so a null input leaves an empty list and
        /// returns false. Any non-null input returns true, including zero services.
        /// </summary>
        protected bool AggregateGattServicesAndCharacteristics(
            IList<BluetoothGattService> gattServices)
        {
            GattServicesAndCharacteristics = new List<List<BluetoothGattCharacteristic>>();
            if (gattServices == null) return false;
            foreach (BluetoothGattService gattService in gattServices)
            {
                List<BluetoothGattCharacteristic> item =
                    new List<BluetoothGattCharacteristic>();
                if (gattService.Uuid != null) Console.WriteLine(gattService.Uuid.ToString ());
                foreach (BluetoothGattCharacteristic gattCharacteristic in gattService.Characteristics)
                {
                    item.Add(gattCharacteristic);
                    if (gattCharacteristic.Uuid != null) Console.WriteLine("   " + gattCharacteristic.Uuid?.ToString ());
                }
                GattServicesAndCharacteristics.Add(item);
            }
            return true;
        }

        /// <summary>
        /// Uses the first matching characteristic, searching the services in order. Throws if the
        /// UUID is absent, and returns false without writing if neither Write nor WriteNoResponse
        /// is set. Otherwise it starts the write and blocks up to 3000 ms for
        /// OnCharacteristicWrite.
        /// </summary>
        public virtual bool WriteGenericCharacteristic(BluetoothGatt gatt, UUID uuidToWrite, byte[] dataToWrite)
        {
            BluetoothGattCharacteristic characteristicToWrite = null;
            foreach (List<BluetoothGattCharacteristic> item in GattServicesAndCharacteristics)
            {
                BluetoothGattCharacteristic searchingForCharacteristic = item.Find(c =>
                    c.Uuid.CompareTo(uuidToWrite) == 0);
                if (searchingForCharacteristic == null) continue;
                characteristicToWrite = searchingForCharacteristic;
                break;
            }

            if (characteristicToWrite == null)
            {
                string message = $"Expected UUID {uuidToWrite} not found in service/characteristic list!";
                Android.Util.Log.Debug(NornelinOptoFirmwareUpdateCallback.Tag, message);
                throw new Exception(message);
            }

            GattProperty characteristicToWriteProperties = characteristicToWrite.Properties;
            if (!((characteristicToWriteProperties & GattProperty.Write) > 0 ||
                  (characteristicToWriteProperties & GattProperty.WriteNoResponse) > 0))
            {
                return false;
            }

            characteristicToWrite.SetValue(dataToWrite);
            // With a null gatt nothing is sent; the wait below then runs out and throws.
            gatt?.WriteCharacteristic(characteristicToWrite);

            if (!SentTimeoutEvent.WaitOne(3000))
            {
                string message = $"BT timeout during writing '{uuidToWrite}' characteristic";
                Android.Util.Log.Warn(Tag, message);
                throw new Exception(message);
            }

            return true;
        }
        
        /// <summary>
        /// The result of WriteGenericCharacteristic is ignored, so a non-writable characteristic
        /// still leads to waiting for a response. The wait starts only after the write is
        /// confirmed; a notification that arrived earlier has already left the event signalled.
        /// </summary>
        public virtual byte[] WriteGenericCharacteristicAndGetResponse(BluetoothGatt gatt, UUID uuidToWrite, byte[] dataToWrite)
        {
            WriteGenericCharacteristic(gatt, uuidToWrite, dataToWrite);
            
            if (ReceiveTimeoutEvent.WaitOne(3000))
            {
                // Drains the whole queue, so several notifications received before this point come
                // back joined in one array.
                byte[] message = GapService.GetAllBytesFromQueue();
                if (message == null || message.Length == 0) throw new InvalidDataException("No data in WriteGenericCharacteristicAndGetResponse()");
                return message;
            }

            string timeoutMessage = $"BT timeout during reading '{uuidToWrite}' characteristic";
            Android.Util.Log.Warn(Tag, timeoutMessage);
            throw new TimeoutException(timeoutMessage);
        }
        
        /// <summary>
        /// Returns null for a null gatt or a non-readable characteristic and throws for an unknown
        /// UUID.
        /// </summary>
        internal byte[] ReadGenericCharacteristic(string uuidToRead, BluetoothGatt gatt)
        {
            byte[] responseData = null;

            if (gatt == null)
            {
                return responseData;
            }

            UUID uuid = UUID.FromString(uuidToRead);
            if (uuid == null)
            {
                return responseData;
            }

            BluetoothGattCharacteristic characteristicToRead = null;
            foreach (List<BluetoothGattCharacteristic> item in GattServicesAndCharacteristics)
            {
                BluetoothGattCharacteristic searchingForCharacteristic = item.Find(c =>
                    c.Uuid != null && c.Uuid.CompareTo(uuid) == 0);
                 if (searchingForCharacteristic == null) continue;
                 characteristicToRead = searchingForCharacteristic;
                 break;
            }

            if (characteristicToRead == null)
            {
                string message = $"Expected UUID {uuid} not found in service/characteristic list!";
                Android.Util.Log.Debug(NornelinOptoFirmwareUpdateCallback.Tag, message);
                throw new Exception(message);
            }

            GattProperty characteristicToReadProperties = characteristicToRead.Properties;
            if (!((characteristicToReadProperties & GattProperty.Read) > 0))
            {
                // A characteristic without the Read property returns null without issuing any
                // read.
                return responseData;
            }

            if ((characteristicToReadProperties & GattProperty.Read) == 0)
            {
                throw new Exception("Unexpected properties to read " + characteristicToReadProperties);
            }
            
            // OnCharacteristicRead receives the result, queues its bytes and sets the event that
            // is awaited next.
            gatt.ReadCharacteristic(characteristicToRead);
            if (!ReceiveTimeoutEvent.WaitOne(3000))
            {
                string message = $"BT timeout during reading '{uuidToRead}' characteristic";
                Android.Util.Log.Warn(Tag, message);
                throw new TimeoutException(message);
            }

            // Returns the entire queue, which can also hold bytes that notifications queued before
            // this read.
            return GapService.GetAllBytesFromQueue();
        }
    }
}
