/*
 * Makes a BLE serial-port service look like a blocking serial port, using Plugin.BluetoothLE
 * observables. Connect runs fixed steps in order: store the line settings, find and connect the
 * device, discover the service's characteristics and write the serial settings to them, negotiate
 * the MTU, then subscribe to RX notifications. Each asynchronous callback signals its own
 * AutoResetEvent, and the calling thread waits on that event with a timeout, so each step finishes
 * before the next begins. Received notification bytes are added to a locked byte queue that
 * ReadFromQueue drains by polling. Write waits for the TX write callback.
 */
using System;

using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Threading;
using Android.Util;
using Plugin.BluetoothLE;
using ElneLio.Communication.Bluetooth;

using System.Reactive.Linq;
using System.Threading.Tasks;
using System.IO.Ports;
using Android.Bluetooth;
using System.Reactive;
using System.Reactive.Subjects;
using SysTask = System.Threading.Tasks.Task;
using ElneLio.Communication.Logging;

namespace ElneLio.ForAndroid.Communication.Bluetooth.PluginSerialPortGattClient
{
    /// <summary>
    /// The public Connect, Write, ReadFromQueue and Disconnect calls block the calling thread while
    /// they wait for callbacks. The worst case is tens of seconds for Connect and several seconds
    /// for Disconnect.
    /// </summary>
    public class PluginSerialPortGattClient
    {
        #region Variables

        /// <summary>
        /// Log tag for every Android Log call in this class.
        /// </summary>
        public static readonly string TAG = "PluginSerialPortGattClient";


        public const string NOTIFICATION_UUID = "00002902-0000-1000-8000-00805f9b34fb";                                         // For notification subscription
        /// <summary>
        /// Primary service UUID whose characteristics are discovered during Connect. OnDiscovery
        /// compares the constants below with Guid.ToString(), which gives lowercase hyphenated
        /// text, so the constants must stay in that form to match.
        /// </summary>
        public const string UUID_SPS_SERVER = "194247d0-7cbc-11e9-089e-2a86e4085a59";
        public const string UUID_SPS_SERVER_TX = "07005991-b131-3396-014c-664c9867b918";
        public const string UUID_SPS_SERVER_RX = "07005991-b131-3396-014c-664c9867b913";
        public const string UUID_SPS_BAUD_RATE = "07005991-b131-3396-014c-664c9867b912";
        public const string UUID_SPS_STOP_BITS = "07005991-b131-3396-014c-664c9867b911";
        public const string UUID_SPS_PARITY = "07005991-b131-3396-014c-664c9867b910";
        public const string UUID_SPS_DATA_BITS = "07005991-b131-3396-014c-664c9867b909";


        /// <summary>
        /// Set by the GetKnownDevice callback before the connection completes. CancelConnection
        /// clears it to null, and SetMtu and ConfigureCharacteristics dereference it, so those run
        /// only after a successful connection.
        /// </summary>
        private IDevice _globalDevice;

        private string _address;
        private int _baudRate;
        private byte _dataBits;
        private byte _parity;
        private byte _stopBits;
        private int _readTimeout;
        /// <summary>
        /// True only after every Connect step has succeeded. It turns false again once
        /// CancelConnection sets the state to Disconnected.
        /// </summary>
        public bool IsReady => this.ConnectionState == Android.Bluetooth.State.On;


        /// <summary>
        /// Rebuilt as a new empty list on each discovery run. The Configure* methods and
        /// CharacteristicIsAvailable search it, so they throw NullReferenceException if called
        /// before the first discovery has created it.
        /// </summary>
        private List<IGattCharacteristic> _availableCharacteristics;
        private IGattCharacteristic _characteristicTx;
        private IGattCharacteristic _characteristicRx;

        
        /// <summary>
        /// Subscriptions kept so that Disconnect or a failed connection attempt can dispose them.
        /// </summary>
        private IDisposable _notifySubscription;
        private IDisposable _mtuChangedSubscription;
        private IDisposable _getCharacteristicsSubscription;
        private IDisposable _writeSubscription;
        private IDisposable _getKnownDeviceSubscription;
        private IDisposable _connectionSubscription;

        #endregion

        #region Variables

        #region Events

        /// <summary>
        /// Starts as Off. Connect sets On only at the very end, and CancelConnection sets
        /// Disconnected, so IsReady is false after any teardown.
        /// </summary>
        public Android.Bluetooth.State ConnectionState { get; set; } = Android.Bluetooth.State.Off;

        /// <summary>
        /// Shared by the notification callback (AddToQueue), ReadFromQueue and ClearBuffers. Each
        /// of them locks on the queue itself.
        /// </summary>
        private readonly Queue<byte> _rxQueue = new Queue<byte>();
        /// <summary>
        /// Each event pairs one asynchronous callback, which calls Set, with one blocking WaitOne
        /// in the method that started the operation. AutoResetEvent clears itself when a single
        /// wait succeeds.
        /// </summary>
        private readonly AutoResetEvent _deviceConnected = new AutoResetEvent(false);
        private readonly AutoResetEvent _rxConfigured = new AutoResetEvent(false);
        private readonly AutoResetEvent _txConfigured = new AutoResetEvent(false);
        private readonly AutoResetEvent _mtuNegotiated = new AutoResetEvent(false);
        private readonly AutoResetEvent _mtuChanged = new AutoResetEvent(false);
        private readonly AutoResetEvent _baudRateConfigured = new AutoResetEvent(false);
        private readonly AutoResetEvent _parityConfigured = new AutoResetEvent(false);
        private readonly AutoResetEvent _dataBitsConfigured = new AutoResetEvent(false);
        private readonly AutoResetEvent _stopBitsConfigured = new AutoResetEvent(false);
        private readonly AutoResetEvent _byteSent = new AutoResetEvent(false);
        private readonly AutoResetEvent _byteReceived = new AutoResetEvent(false);

        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Defaults apply only until Connect overwrites them: 19200 baud, 8 data bits, Parity.None
        /// (written as byte 0) and StopBits.One (written as byte 1), with an 8000 ms read timeout.
        /// </summary>
        public PluginSerialPortGattClient()
        {
            _baudRate = 19200;
            _dataBits = 8;
            _parity = (byte)Parity.None;
            _stopBits = (byte)StopBits.One;
            _readTimeout = 8000;
        }
        #endregion

        #region Public methods



        #region Connect

        /// <summary>
        /// Parity and StopBits are passed on as the numeric values of their enums. Those numbers
        /// end up as the single byte written to each characteristic.
        /// </summary>
        public bool Connect(IBluetoothCommunicationPortParameters parameters)
        {
            return Connect(parameters.Address, parameters.MeterBaudRate, parameters.MtuSize, parameters.DataBits, (int)parameters.Parity, (int)parameters.StopBits, parameters.ReadTimeout);
        }

        /// <summary>
        /// Steps run in a fixed order, and each depends on the one before: discovery needs
        /// _globalDevice, and SubscribeRx needs _characteristicRx from discovery. Every failure
        /// after the device connects has already cancelled the connection by the time false is
        /// returned here.
        /// </summary>
        private bool Connect(string address, int meterBaudRate, int mtuSize, int dataBits, int parity, int stopBits, int readTimeout)
        {   
            // A null or empty address fails here before any Bluetooth activity, and the stored
            // settings stay unchanged.
            if (!InitializeParameters(address, meterBaudRate, dataBits, parity, stopBits, readTimeout))
            {
                return false;
            }

            if (!PerformBluetoothConnection())
            {
                return false;
            }

            if (!ConfigureCharacteristics())
            {
                return false;
            }

            if (!SetMtu(mtuSize))
            {
                return false;
            }
            
            // The RX notification subscription is set up only after the MTU exchange. Bytes that
            // arrive before this point are not queued.
            SubscribeRx(_characteristicRx);
            ConnectionState = Android.Bluetooth.State.On;
            Log.Info(TAG, $"[{GetTimeStamp()}] - Device configured!");

            return true;   
        }

        private bool InitializeParameters(string address, int meterBaudRate, int dataBits, int parity, int stopBits, int readTimeout)
        {
            if (string.IsNullOrEmpty(address))
            {
                Log.Error(TAG, "Bluetooth address not specified.");
                return false;
            }

            _address = address;
            _baudRate = meterBaudRate;
            _dataBits = (byte)dataBits;
            _parity = (byte)parity;
            _stopBits = (byte)stopBits;
            _readTimeout = readTimeout;

            return true;
        }

        /// <summary>
        /// Clears the event before starting so that an earlier signal cannot satisfy this wait. If
        /// the device has not connected within 15 s, this disposes both lookup subscriptions, tears
        /// down whatever device was found, and leaves the event unsignalled for the next attempt.
        /// </summary>
        private bool PerformBluetoothConnection()
        {
            _deviceConnected.Reset();
            PerformBluetoothConnection(_address);
            if (!_deviceConnected.WaitOne(15000))
            {
                Log.Error(TAG, $"[{GetTimeStamp()}] - Unable to connect to device {_address}.");
                _getKnownDeviceSubscription?.Dispose();
                _connectionSubscription?.Dispose();
                CancelConnection();
                _deviceConnected.Reset();
                return false;
            }

            return true;
        }


        /// <summary>
        /// A value of 17 characters or fewer is treated as a colon-separated MAC address and turned
        /// into a GUID: "AA:BB:CC:DD:EE:FF" becomes "00000000-0000-0000-0000-AABBCCDDEEFF". Longer
        /// values are passed to new Guid unchanged, and new Guid throws FormatException for text it
        /// cannot parse.
        /// </summary>
        private void PerformBluetoothConnection(string address)
        {
            Log.Info(TAG, $"[{GetTimeStamp()}] - Searching for device {address}...");

            if (address.Length <= 17) 
            {
                address = "00000000-0000-0000-0000-" + address.Replace(":", "");
            }

            var adapter = CrossBleAdapter.Current;

            // The lookup and the connect are nested. _globalDevice and _connectionSubscription are
            // assigned only from inside the callbacks, so both may still be null when the 15 s
            // wait above times out.
            _getKnownDeviceSubscription = adapter.GetKnownDevice(new Guid(address)).Subscribe(device =>
            {
                _globalDevice = device;
                
                _connectionSubscription = _globalDevice.ConnectWait().Subscribe(connectedDevice =>
                {
                    _deviceConnected.Set();
                });

            });
        }



        /// <summary>
        /// Called once per characteristic found in the service, on the plugin's callback thread.
        /// Every characteristic is added to the list before the switch, so the Configure* methods
        /// called from the switch can find the one just discovered.
        /// </summary>
        private void OnDiscovery(IGattCharacteristic characteristic)
        {


            if (characteristic == null)
            {
                return;
            }
            _availableCharacteristics.Add(characteristic);

            switch (characteristic.Uuid.ToString())
            {
                case UUID_SPS_SERVER_RX:
                    Log.Info(TAG, $"[{GetTimeStamp()}] - Found characteristic UUID_SPS_SERVER_RX");
                    _characteristicRx = characteristic;

                    // RX counts as configured only after its notification descriptor is found and
                    // read. If the characteristic has no descriptor with NOTIFICATION_UUID,
                    // _rxConfigured is never set and Connect fails when the RX wait times out.
                    var discoverDescriptors = _characteristicRx.DiscoverDescriptors();
                    discoverDescriptors.Subscribe(descriptor =>
                    {

                        if (descriptor == null)
                        {
                            Log.Info(TAG, $"[{GetTimeStamp()}] - No descriptor for 07005991-b131-3396-014c-664c9867b913");
                            return;
                        }

                        string descriptorDescription;

                        descriptorDescription = descriptor.Description;
                        if (descriptorDescription != null)
                        {
                            Log.Info(TAG, $"[{GetTimeStamp()}] - Descriptor={descriptorDescription}");
                        }

                        // NOTIFICATION_UUID is the standard Client Characteristic Configuration
                        // descriptor. Its two-byte value is 01-00 when notifications are on and
                        // 02-00 when indications are on.
                        if (descriptor.Uuid.Equals(new Guid(NOTIFICATION_UUID)))
                        {
                            var readData = descriptor.Read();
                            readData.Subscribe(result =>
                            {
                                // A value that is null or not exactly two bytes is only logged. RX
                                // is never signalled in that case, so configuration fails on
                                // timeout.
                                if (result.Data == null || result.Data.Length != 2)
                                {
                                    Log.Error(TAG, "Unexpected NOTIFICATION descriptor's length");
                                    return;
                                }
                                if (result.Data[0] == 2 && result.Data[1] == 0)
                                {
                                    Log.Debug(TAG, $"[{GetTimeStamp()}] - Indication already enabled");
                                    _rxConfigured.Set();
                                    return;
                                }
                                if (result.Data[0] == 1 && result.Data[1] == 0)
                                {
                                    Log.Debug(TAG, $"[{GetTimeStamp()}] - Notification already enabled");
                                    _rxConfigured.Set();
                                    return;

                                }
                                Log.Debug(TAG, $"[{GetTimeStamp()}] - Notification/Indication is disabled (0x{BitConverter.ToString(result.Data)})");
                                Log.Debug(TAG, $"[{GetTimeStamp()}] - Enabling notification...");
                                // Asks for indications when the characteristic supports them, and
                                // for plain notifications otherwise. RX is signalled only from the
                                // success callback.
                                _characteristicRx.EnableNotifications(_characteristicRx.CanIndicate()).Subscribe(result =>
                                {
                                    Log.Debug(TAG, $"[{GetTimeStamp()}] - Notification/Indication enabled now");

                                    Log.Info(TAG, $"[{GetTimeStamp()}] - RX configured");
                                    Log.Info(TAG, "RX IsNotify " + _characteristicRx.IsNotifying.ToString());
                                    _rxConfigured.Set();

                                });

                            });
                        }
                    });
                        
                    break;

                case UUID_SPS_SERVER_TX:
                    Log.Info(TAG, $"[{GetTimeStamp()}] - Found characteristic UUID_SPS_SERVER_TX");
                    // TX needs no further setup; the characteristic is stored and signalled as
                    // soon as it is found.
                    _characteristicTx = characteristic;
                    Log.Info(TAG, $"[{GetTimeStamp()}] - TX configured");
                    _txConfigured.Set();
                    break;

                case UUID_SPS_BAUD_RATE:
                    Log.Info(TAG, $"[{GetTimeStamp()}] - Found characteristic UUID_SPS_BAUD_RATE");

                    // Each serial-setting characteristic is written as soon as it is discovered,
                    // using the values stored by InitializeParameters or the constructor defaults.
                    ConfigureBaudRate(_baudRate);
                    break;

                case UUID_SPS_DATA_BITS:
                    Log.Info(TAG, $"[{GetTimeStamp()}] - Found characteristic UUID_SPS_DATA_BITS");
                    ConfigureDataBits(_dataBits);
                    
                    break;

                case UUID_SPS_STOP_BITS:
                    Log.Info(TAG, $"[{GetTimeStamp()}] - Found characteristic UUID_SPS_STOP_BITS");
                    ConfigureStopBits(_stopBits);
                    break;

                case UUID_SPS_PARITY:
                    Log.Info(TAG, $"[{GetTimeStamp()}] - Found characteristic UUID_SPS_PARITY");
                    ConfigureParity(_parity);
                   
                    break;
            }
        }


        /// <summary>
        /// Writes one byte holding the Parity enum value; Parity.None is written as 0x00. The write
        /// is sent only if the characteristic supports write-without-response. Otherwise nothing is
        /// sent and _parityConfigured stays unset, so a parity characteristic that was discovered
        /// makes ConfigureCharacteristics fail.
        /// </summary>
        public void ConfigureParity(byte parity)
        {
            Log.Debug(TAG, $"Setting parity to {(Parity)parity}...");

            IGattCharacteristic parityCharacteristic = _availableCharacteristics.Find(c => c.Uuid.ToString() == UUID_SPS_PARITY);

            if (parityCharacteristic == null)
            {
                Log.Debug(TAG, "No characteristic of parity");
                return;
            }

            if (parityCharacteristic.CanWriteWithoutResponse())
            {
                byte[] valueBytes = { parity };

                parityCharacteristic.WriteWithoutResponse(valueBytes).Subscribe(result =>
                {
                    byte[] writtenData = result.Data;
                    if (writtenData != null && writtenData.Length != 0)
                    {   
                        Log.Debug(TAG, "Parity=" + BitConverter.ToString(writtenData).Replace("-", ""));
                    }

                    // A write error goes to the error handler below instead, and the event is not
                    // set.
                    _parityConfigured.Set();
                    Log.Debug(TAG, $"[{GetTimeStamp()}] - Parity configured");
                },
                    exception =>
                    {
                        Log.Error(TAG, exception.Message + " @Parity=" + BitConverter.ToString(valueBytes).Replace("-", ""));
                    });
            }
        }
        

        /// <summary>
        /// Same pattern as ConfigureParity, using the StopBits enum value as a single byte;
        /// StopBits.One is written as 0x01.
        /// </summary>
        public void ConfigureStopBits(byte stopBits)
        {
            Log.Debug(TAG, $"Setting stopBits to {(StopBits)stopBits}...");
            IGattCharacteristic stopBitsCharacteristic = _availableCharacteristics.Find(c => c.Uuid.ToString() == UUID_SPS_STOP_BITS);

            if (stopBitsCharacteristic == null)
            {
                Log.Debug(TAG, "No characteristic of stopBits");
                return;
            }
            
            if (stopBitsCharacteristic.CanWriteWithoutResponse())
            {
                byte[] valueBytes = { stopBits };
                stopBitsCharacteristic.WriteWithoutResponse(valueBytes).Subscribe(result =>
                {
                    byte[] writtenData = result.Data;
                    if (writtenData != null && writtenData.Length != 0)
                    {
                        Log.Debug(TAG, "StopBits=" + BitConverter.ToString(writtenData).Replace("-", ""));
                    }

                    _stopBitsConfigured.Set();
                    Log.Debug(TAG, $"[{GetTimeStamp()}] - StopBits configured");
                },
                    exception =>
                    {
                        Log.Error(TAG, exception.Message + " @StopBits=" + BitConverter.ToString(valueBytes).Replace("-", ""));
                    });
            }
        }
        

        /// <summary>
        /// Same pattern as ConfigureParity, writing the data-bit count itself as one byte; 8 is
        /// written as 0x08. A value above 255 would already have been cut to its low byte in
        /// InitializeParameters.
        /// </summary>
        public void ConfigureDataBits(byte dataBits)
        {
            Log.Debug(TAG, $"Setting dataBits to {dataBits}...");
            IGattCharacteristic dataBitsCharacteristic = _availableCharacteristics.Find(c => c.Uuid.ToString() == UUID_SPS_DATA_BITS);
            
            if (dataBitsCharacteristic == null)
            {
                Log.Debug(TAG, "No characteristic of dataBits");
                return;
            }
            
            if (dataBitsCharacteristic.CanWriteWithoutResponse())
            {
                byte[] valueBytes = { dataBits };
                   
                dataBitsCharacteristic.WriteWithoutResponse(valueBytes).Subscribe(result =>
                {
                    byte[] writtenData = result.Data;
                    if (writtenData != null && writtenData.Length != 0)
                    {
                        Log.Debug(TAG, "DataBits=" + BitConverter.ToString(writtenData).Replace("-", ""));
                    }

                    _dataBitsConfigured.Set();
                    Log.Debug(TAG, $"[{GetTimeStamp()}] - DataBits configured");
                },
                    exception =>
                    {
                        Log.Error(TAG, exception.Message + " @ DataBits=" + BitConverter.ToString(valueBytes).Replace("-", ""));
                    });
            }      
        }

        
        /// <summary>
        /// The baud rate is written as the four bytes from BitConverter.GetBytes, in platform byte
        /// order. On a little-endian device, 19200 (0x4B00) is written as 00-4B-00-00.
        /// </summary>
        public void ConfigureBaudRate(int baudRate)
        {
            Log.Debug(TAG, $"Setting baudRate to {baudRate}...");
            IGattCharacteristic baudRateCharacteristic = _availableCharacteristics.Find(c => c.Uuid.ToString() == UUID_SPS_BAUD_RATE);

            if (baudRateCharacteristic == null)
            {
                Log.Debug(TAG, "No characteristic of baudRate");
                return;
            }
            
            if (baudRateCharacteristic.CanWriteWithoutResponse())
            {
                byte[] valueBytes = BitConverter.GetBytes(baudRate);

                baudRateCharacteristic.WriteWithoutResponse(valueBytes).Subscribe(result =>
                {
                    byte[] writtenData = result.Data;
                    if (writtenData != null && writtenData.Length != 0)
                    {
                        Log.Debug(TAG, "BaudRate=" + BitConverter.ToString(writtenData).Replace("-", ""));
                    }
                    _baudRateConfigured.Set();
                    // _baudRate is updated only once the write succeeds, so a failed later call
                    // leaves the stored value as it was.
                    _baudRate = baudRate;
                    Log.Debug(TAG, $"[{GetTimeStamp()}] - BaudRate configured to {baudRate}");
                },
                    exception =>
                    {
                        Log.Error(TAG, exception.Message + " @BaudRate=" + BitConverter.ToString(valueBytes).Replace("-", ""));
                    });
            }
        }

        /// <summary>
        /// Applies to the next ReadFromQueue call. It sets both the wait for the first notification
        /// and the polling budget for each byte.
        /// </summary>
        public void SetReadTimeout(int readTimeout)
        {
            _readTimeout = readTimeout;
        }

        #endregion

        #region Disconnect and close

        public void Close()
        {
            Disconnect();
        }

        /// <summary>
        /// Returns without doing anything until an RX characteristic has been discovered at least
        /// once. _characteristicRx is never cleared, so after the first successful discovery this
        /// check always passes.
        /// </summary>
        public void Disconnect()
        {   
            Log.Info(TAG, $"[{GetTimeStamp()}] - Disconnecting...");

            if (_characteristicRx == null)
            {
                Log.Warn(TAG, "_characteristicRx == null");
                return;

            }
            // The connection is torn down before the subscriptions are disposed, so the
            // notification subscription is still live while the disconnect runs.
            CancelConnection();
            
            DisposeVariables();
            Log.Info(TAG, $"[{GetTimeStamp()}] - Disconnected");
        }

        #endregion
        #region Read data

        /// <summary>
        /// Reads exactly as many bytes as the queue holds at this moment. An empty queue returns an
        /// empty array without waiting. If the count is exactly 3, the overload also runs its wait
        /// for a notification first.
        /// </summary>
        public byte[] ReadFromQueue()
        {
            return ReadFromQueue(_rxQueue.Count);
        }

        /// <summary>
        /// Only a request for exactly 3 bytes first waits up to _readTimeout for a notification
        /// signal and then clears it. Each byte is then polled every 100 ms: with an 8000 ms
        /// timeout a byte gets 80 tries before TimeoutException. Bytes taken before a timeout are
        /// dropped along with the array.
        /// </summary>
        public byte[] ReadFromQueue(int numberOfBytes)
        {
            if (numberOfBytes == 3)
            {
                if (!_byteReceived.WaitOne(_readTimeout))
                {
                    throw new TimeoutException("No RX data in queue");
                }
                _byteReceived.Reset();
            }

            byte[] data = new byte[numberOfBytes];

            for (int i = 0; i < data.Length; i++)
            {
                // Each byte gets the full timeout again, so an n-byte read can take up to about n
                // times _readTimeout. A timeout of zero or less skips the loop entirely and throws
                // for the first byte, even when data is queued.
                int remainingTime = _readTimeout;

                while (remainingTime > 0)
                {
                    lock (_rxQueue)
                    {
                        if (_rxQueue.Count > 0)
                        {
                            data[i] = _rxQueue.Dequeue();
                            break;
                        }
                    }
                    // The sleep happens outside the lock so that AddToQueue can add bytes during
                    // the wait.
                    remainingTime -= 100;
                    Thread.Sleep(100);
                }
                if (remainingTime < 1)
                {
                    throw new TimeoutException("No complete RX data in queue");
                }
            }

            return data;
        }
        #endregion
        #region Send and receive of data

        /// <summary>
        /// Called from the RX notification callback. Adds bytes in arrival order under the same
        /// lock that readers use, so a reader never sees half of a notification's bytes.
        /// </summary>
        public void AddToQueue(byte[] bytes)
        {
            lock (_rxQueue)
            {
                foreach (byte b in bytes)
                {
                    _rxQueue.Enqueue(b);
                }
            }
        }

        #endregion
        #region Send & receive of data

        /// <summary>
        /// Blocks for up to 2 s waiting for the write callback. If the write fails, or TX supports
        /// neither write type, the callback never signals and this throws a plain Exception("TX
        /// timeout").
        /// </summary>
        public void Write(byte[] buffer)
        {
            WriteData(buffer);

            if (!_byteSent.WaitOne(2000))
            {
                Log.Error(TAG, "TX timeout");
                throw new Exception("TX timeout");
            }
        }

        /// <summary>
        /// Requires a completed Connect, since _characteristicTx is null until TX is discovered.
        /// Write-with-response is preferred; write-without-response is used only when the
        /// characteristic doesn't allow the former.
        /// </summary>
        private void WriteData(byte[] buffer)
        {
            if (_characteristicTx.CanWriteWithResponse())
            {
                _characteristicTx.Write(buffer).Subscribe(result =>
                {
                    byte[] writtenData = result.Data;
                    if (writtenData != null && writtenData.Length != 0)
                    {
                        // This check only picks the log label. A frame counts as DLMS when it is
                        // longer than 3 bytes, starts and ends with 0x7E, and byte 2 equals the
                        // length minus 2. A 10-byte frame, for example, needs writtenData[2] == 8.
                        if (writtenData.Length > 3 && writtenData[0] == 0x7e && writtenData[writtenData.Length - 1] == 0x7e && writtenData[2] == writtenData.Length - 2)
                        {
                            Log.Debug(TAG, $"[{GetTimeStamp()}] - DLMS DATA Sent=" + BitConverter.ToString(writtenData).Replace("-", ""));
                        }
                        else
                        {
                            Log.Debug(TAG, $"[{GetTimeStamp()}] - OTHER DATA Sent=" + BitConverter.ToString(writtenData).Replace("-", ""));
                        }
                        CommunicationLogManager.LogRaw("BLUETOOTH.WRITE", writtenData, true);
                    }
                    _byteSent.Set();
                },
                    exception =>
                    {
                        Log.Error(TAG, exception.Message + " DATA Sent=" + BitConverter.ToString(buffer).Replace("-", ""));
                    });
            }
            else if (_characteristicTx.CanWriteWithoutResponse())
            {
                // Only this branch keeps its subscription, and DisposeVariables disposes it.
                _writeSubscription = _characteristicTx.WriteWithoutResponse(buffer).Subscribe(result =>
                {
                    byte[] writtenData = result.Data;
                    if (writtenData != null && writtenData.Length != 0)
                    {
                        // Same frame test as the branch above; it only chooses the log label.
                        if (writtenData.Length > 3 && writtenData[0] == 0x7e && writtenData[writtenData.Length - 1] == 0x7e && writtenData[2] == writtenData.Length - 2)
                        {
                            Log.Debug(TAG, $"[{GetTimeStamp()}] - DLMS DATA Sent=" + BitConverter.ToString(writtenData).Replace("-", ""));
                        }
                        else
                        {
                            Log.Debug(TAG, $"[{GetTimeStamp()}] - OTHER DATA Sent=" + BitConverter.ToString(writtenData).Replace("-", ""));
                        }
                        CommunicationLogManager.LogRaw("BLUETOOTH.WRITE", writtenData, true);
                    }
                    _byteSent.Set();
                },
                    exception =>
                    {
                        Log.Error(TAG, exception.Message + " @ DATA Sent=" + BitConverter.ToString(buffer).Replace("-", ""));
                    });
            }
        }


        #endregion

        /// <summary>
        /// Reads Count without taking the lock. The value is a snapshot and can grow as soon as it
        /// is returned.
        /// </summary>
        public int NumberOfAvailableBytes()
        {
            return _rxQueue.Count;
        }

        #region Tools

        /// <summary>
        /// The format gives 12-hour hours, minutes, seconds, then the 24-hour hour. At 15:04:05 it
        /// produces "03:04:05:15".
        /// </summary>
        private static string GetTimeStamp()
        {
            return DateTime.Now.ToString("hh:mm:ss:HH");
        }

        #endregion
        /// <summary>
        /// RX and TX are each waited on for up to 10 s, one after the other. The four setting
        /// characteristics are required only if discovery has listed them: each then gets 1 s. A
        /// failure cancels the connection, and the log names every missing item, e.g. "RX, Parity".
        /// </summary>
        private bool ConfigureCharacteristics()
        {
            ResetCharacteristicsConfigurationEvents();
            ConfigureCharacteristics(_globalDevice);

            const int characteristicsConfigurationTimeout = 10000;

            bool noRxConfigurationConfirmationReceived = !_rxConfigured.WaitOne(characteristicsConfigurationTimeout);
            bool noTxConfigurationConfirmationReceived = !_txConfigured.WaitOne(characteristicsConfigurationTimeout);

            // The availability checks run after this pause. A setting characteristic discovered
            // later than that is treated as absent and not waited for.
            Thread.Sleep(500);

            bool noBaudRateConfigurationConfirmationReceived = CharacteristicIsAvailable(UUID_SPS_BAUD_RATE) && !_baudRateConfigured.WaitOne(1000);
            bool noParityConfigurationConfirmationReceived = CharacteristicIsAvailable(UUID_SPS_PARITY) && !_parityConfigured.WaitOne(1000);
            bool noDataBitsConfigurationConfirmationReceived = CharacteristicIsAvailable(UUID_SPS_DATA_BITS) && !_dataBitsConfigured.WaitOne(1000);
            bool noStopBitsConfigurationConfirmationReceived = CharacteristicIsAvailable(UUID_SPS_STOP_BITS) && !_stopBitsConfigured.WaitOne(1000);

            if (noRxConfigurationConfirmationReceived || noTxConfigurationConfirmationReceived || noBaudRateConfigurationConfirmationReceived || noDataBitsConfigurationConfirmationReceived || noParityConfigurationConfirmationReceived || noStopBitsConfigurationConfirmationReceived)
            {
                string erroneousCharacteristics = "";

                if (noRxConfigurationConfirmationReceived)
                    erroneousCharacteristics = "RX";
                if (noTxConfigurationConfirmationReceived)
                {
                    if (erroneousCharacteristics.Length > 0)         erroneousCharacteristics += ", ";
                    erroneousCharacteristics += "TX";
                }
                if (noBaudRateConfigurationConfirmationReceived)
                {
                    if (erroneousCharacteristics.Length > 0)         erroneousCharacteristics += ", ";
                    erroneousCharacteristics += "BaudRate";
                }
                if (noDataBitsConfigurationConfirmationReceived)
                {
                    if (erroneousCharacteristics.Length > 0)         erroneousCharacteristics += ", ";
                    erroneousCharacteristics += "DataBits";
                }
                if (noParityConfigurationConfirmationReceived)
                {
                    if (erroneousCharacteristics.Length > 0)         erroneousCharacteristics += ", ";
                    erroneousCharacteristics += "Parity";
                }
                if (noStopBitsConfigurationConfirmationReceived)
                {
                    if (erroneousCharacteristics.Length > 0)         erroneousCharacteristics += ", ";
                    erroneousCharacteristics += "StopBits";
                }
                Log.Error(TAG, $"[{GetTimeStamp()}] - Unable to configure device due to " + erroneousCharacteristics + " characteristic");
                CancelConnection();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matches by the same lowercase Guid text as OnDiscovery.
        /// </summary>
        private bool CharacteristicIsAvailable(string uuid)
        {
            IGattCharacteristic characteristic = _availableCharacteristics.Find(c => c.Uuid.ToString() == uuid);
            return (characteristic != null);
        }

        /// <summary>
        /// Starts discovery and returns at once; results arrive through OnDiscovery. An exception
        /// here is only logged, so the caller learns of it when its RX and TX waits time out.
        /// </summary>
        private void ConfigureCharacteristics(IDevice device)
        {
            try
            {
                Log.Info(TAG, $"[{GetTimeStamp()}] - Discovering characteristics...");
                _availableCharacteristics = new List<IGattCharacteristic>();

                _getCharacteristicsSubscription = device.GetCharacteristicsForService(Guid.Parse(UUID_SPS_SERVER)).Subscribe(OnDiscovery);

            }
            catch (Exception e)
            {

                string exceptionMessage = e.GetType() == typeof(NullReferenceException)
                    ? "BT device is probably connected to another client - exiting..."
                    : e.Message;

                Log.Error(TAG, exceptionMessage);
            }
        }

        /// <summary>
        /// Clears signals left from an earlier attempt so that they cannot satisfy this run's
        /// waits.
        /// </summary>
        private void ResetCharacteristicsConfigurationEvents()
        {
            _txConfigured.Reset();
            _rxConfigured.Reset();
            _baudRateConfigured.Reset();
            _parityConfigured.Reset();
            _dataBitsConfigured.Reset();
            _stopBitsConfigured.Reset();
        }


        /// <summary>
        /// Returns true when the platform cannot request an MTU. Otherwise it needs both the
        /// negotiation callback and enough MTU-change events, each within 10 s. If the current MTU
        /// already equals the request, two change events are required; otherwise one is enough.
        /// </summary>
        private bool SetMtu(int mtuSize)
        {
            if (!_globalDevice.IsMtuRequestAvailable())
            {
                return true;
            }
            int invocationCounter = 0;
            int invocationLimit = 1;
            int originalMtu = _globalDevice.MtuSize;

            if (originalMtu == mtuSize)
            {
                invocationLimit = 2;
            }

            // The change listener is subscribed before RequestMtu is sent, so a change reported in
            // answer to the request is counted. The counter lives only in this call's closure.
            _mtuChangedSubscription = _globalDevice.WhenMtuChanged()
                .Subscribe(
                    onNext: (newMtu) =>
                    {
                        Log.Debug(TAG, $"[{GetTimeStamp()}] - MtuSize changed to: " + newMtu);
                        if (++invocationCounter >= invocationLimit)
                            _mtuChanged.Set();
                    }
                );

            var requestMtuObservable = _globalDevice.RequestMtu(mtuSize);
            var requestMtuSubscription = requestMtuObservable.Subscribe(
            onNext: (negotiatedMtu) =>
            {
                var message = $"[{GetTimeStamp()}] - MtuSize proposed to {originalMtu}, requested to {mtuSize}, negotiated to {negotiatedMtu}";
                Log.Debug(TAG, message);
                CommunicationLogManager.Log("BLUETOOTH.OPEN", message, true);
                _mtuNegotiated.Set();
            });
            if (!_mtuNegotiated.WaitOne(10000))
            {
                Log.Error(TAG, "Unable to change MTU ");
                CancelConnection();
                return false;
            }
            if (!_mtuChanged.WaitOne(10000))
            {
                Log.Error(TAG, "Unable to change MTU ");
                CancelConnection();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each notification's bytes are logged, queued, and then _byteReceived is set. The event
        /// is set for empty or null data as well, so a 3-byte ReadFromQueue wait can end with
        /// nothing queued.
        /// </summary>
        private void SubscribeRx(IGattCharacteristic characteristic)
        {
            var notificationObservable = characteristic.WhenNotificationReceived();
            _notifySubscription = notificationObservable.Subscribe(result =>
            {
                // Compares the subscribed characteristic's UUID text with the RX constant after a
                // round trip through Java's UUID, which also prints in lowercase.
                if (characteristic.Uuid.ToString() == Java.Util.UUID.FromString(UUID_SPS_SERVER_RX)?.ToString())
                {

                    byte[] data = result.Characteristic.Value;

                    CommunicationLogManager.LogRaw("BLUETOOTH.READ", data, true);
                    
                    if (data != null && data.Length != 0)
                    {
                        AddToQueue(data);
                        string str = BitConverter.ToString(data).Replace("-", "");
                        if (data.Length > 3 && data[0] == 0x7e && data[data.Length - 1] == 0x7e && data[2] == data.Length - 2)
                        {
                            Log.Debug(TAG, $"[{GetTimeStamp()}] - DLMS DATA Receive={str}");
                        }
                        else
                        {
                            Log.Debug(TAG, $"[{GetTimeStamp()}] - OTHER DATA Receive={str}");
                        }
                    }
                    else
                    {
                        Log.Error(TAG, $"[{GetTimeStamp()}] - DATA Receive=NULL!!");
                    }
                    _byteReceived.Set();
                }
                else
                {
                    Log.Error(TAG, "Data received from another characteristic " + characteristic.Uuid.ToString());
                }
            });
        }


        /// <summary>
        /// Does nothing if no device was ever found. WhenDisconnected is subscribed before the
        /// cancel is issued so that the event is caught. After up to 8 s it carries on regardless,
        /// then releases the device and waits another 1.5 s, so teardown can take about 9.5 s.
        /// </summary>
        private void CancelConnection()
        {
            if (_globalDevice == null)
            {
                return;
            }
            Log.Info(TAG, $"[{GetTimeStamp()}] - Cancelling connection...");
            var deviceDisconnectedEvent = new AutoResetEvent(false);

            var whenDisconnectedObs = _globalDevice.WhenDisconnected();
            var whenDisconnectedSubscription  = whenDisconnectedObs.Subscribe(result =>
            {
                ConnectionState = Android.Bluetooth.State.Disconnected;
                Log.Info(TAG, $"[{GetTimeStamp()}] - Device disconnected");
                deviceDisconnectedEvent.Set();
            });

            _globalDevice.CancelConnection();
            
            if (!deviceDisconnectedEvent.WaitOne(8000))
            {
                Log.Info(TAG, $"[{GetTimeStamp()}] - Device disconnecting timeout");
            }

            whenDisconnectedSubscription.Dispose();
            (_globalDevice as IDisposable)?.Dispose();
            _globalDevice = null;

            Thread.Sleep(1500);
            ConnectionState = Android.Bluetooth.State.Disconnected;
            Log.Info(TAG, $"[{GetTimeStamp()}] - Connection cancelled");
        }

        /// <summary>
        /// Disposes only the discovery, MTU, notification and write subscriptions; the device
        /// lookup and connection subscriptions are left as they are.
        /// </summary>
        private void DisposeVariables()
        {
            _getCharacteristicsSubscription?.Dispose();
            _mtuChangedSubscription?.Dispose();
            _notifySubscription?.Dispose();
            _writeSubscription?.Dispose();
        }

        /// <summary>
        /// Empties the received-byte queue under the lock. _byteReceived is not reset, so a signal
        /// from an earlier notification can still satisfy the next 3-byte read's wait.
        /// </summary>
        public void ClearBuffers()
        {
            lock (_rxQueue)
            {
                _rxQueue.Clear();
            }
        }
        #endregion
    }
}
