/*
 * Drives a Bluetooth LE GATT link from an Android Service for three kinds of job: a data session
 * opened by Connect, one-shot characteristic reads and writes (firmware version, battery level,
 * sleep delay), and a block-by-block firmware image download. Every job resolves an adapter and
 * remote device, calls ConnectGatt with a fresh callback object, and then polls ConnectionState
 * until other code reports the link as On or Disconnected, throwing on timeout. The session path
 * sends frames through Write and reads from a receive queue that AddToQueue fills and the read
 * methods drain. The one-shot jobs release the link in a finally block. The static GATT handle and
 * the four callback fields are the shared state that Disconnect, Close and GetActiveCallback act
 * on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using ElneLio.ForAndroid.Properties;
using Thread = System.Threading.Thread;

namespace ElneLio.ForAndroid.Communication.Bluetooth.LowEnergyService
{
	/// <summary>
	/// OnBind returns null, so no client can bind to this service. Work happens through direct
	/// calls to its public methods, which block the calling thread with sleeps and waits.
	/// </summary>
	public class NativeBleServiceForNornelin : Service
	{
		public NativeBleServiceForNornelin()
		{
			// Connection wait budget in milliseconds: 30000 below Android N and 15000 on N and
			// later. WaitForConnectionResultOrThrowTimeoutException spends it in 100 ms steps.
			ConnectionTimeout = (int) Build.VERSION.SdkInt < (int) BuildVersionCodes.N ? 30000 : 15000;
		}

		/// <summary>
		/// Lets a caller supply the manager, so Initialize and the one-shot jobs skip the
		/// GetSystemService lookup.
		/// </summary>
		public NativeBleServiceForNornelin(BluetoothManager bluetoothManager) : this()
		{
			_bluetoothManager = bluetoothManager;
		}

		/// <summary>
		/// Derived from ConnectionState: true only in the On state.
		/// </summary>
		public bool IsReady
		{
			get => ConnectionState == State.On;
			internal set { }
		}

		/// <summary>
		/// Optional hooks used by UpdateFirmware. Either may be null, because Report,
		/// IsCancellationRequested and Cancel check for that.
		/// </summary>
		public IProgressReporter Reporter { get; set; }
		public IProgressCanceler Canceler { get; set; }

		#region Service ancestor

		public override IBinder OnBind(Intent intent) { return null; }

		#endregion

		public const string NOTIFICATION_UUID = "00002902-0000-1000-8000-00805f9b34fb";
		public const string UUID_SPS_SERVER = "194247d0-7cbc-11e9-089e-2a86e4085a59";
		public const string UUID_SPS_SERVER_TX = "07005991-b131-3396-014c-664c9867b918";
		public const string UUID_SPS_SERVER_RX = "07005991-b131-3396-014c-664c9867b913";
		public const string UUID_SPS_SLOW_MODE = "07005991-b131-3396-014c-664c9867b912";
		public const string UUID_SPS_SLEEP_DELAY = "07005991-b131-3396-014c-664c9867b920";
		public const string UUID_SPS_FW_VERSION = "07005991-b131-3396-014c-664c9867b977";
		public const string UUID_BATTERY_LEVEL = "00002a19-0000-1000-8000-00805f9b34fb";
		public const string UUID_SPS_FWU_OAD_START_OR_RESET = "f000ffd1-0451-4000-b000-000000000000";
		public const string UUID_SPS_FWU_OAD_IMAGE_IDENT = "f000ffc1-0451-4000-b000-000000000000";
		public const string UUID_SPS_FWU_OAD_IMAGE_BLOCK = "f000ffc2-0451-4000-b000-000000000000";
		public const string UUID_SPS_FWU_OAD_EXTENDED_CONTROL = "f000ffc5-0451-4000-b000-000000000000";

		public static readonly string Tag = nameof(NativeBleServiceForNornelin);

		private readonly int ConnectionTimeout;

		private BluetoothManager _bluetoothManager;
		private BluetoothAdapter _bluetoothAdapter;
		private string _bluetoothDeviceAddress;

		#region BT communication global variables

		/// <summary>
		/// Each job sets the field for its own kind of callback. Disconnect reaches the current one
		/// through GetActiveCallback.
		/// </summary>
		private NornelinOptoCallback _optoDlmsCommunicationCallback;
		private NornelinOptoCallback _readCharacteristicCallback;
		private NornelinOptoCallback _writeCharacteristicCallback;
		private NornelinOptoCallback _fwuCallback;

		public State ConnectionState { get; set; } = State.Off;

		/// <summary>
		/// Static, so the open GATT client is shared by every instance of this class. Close nulls
		/// it after releasing it.
		/// </summary>
		private static BluetoothGatt _bluetoothGatt;
		/// <summary>
		/// Receive buffer: AddToQueue appends incoming bytes in arrival order, and ReadFromQueue,
		/// GetFromQueue and GetAllBytesFromQueue remove them from the front.
		/// </summary>
		private readonly Queue<byte> _rxQueue = new Queue<byte>();
		private int _readTimeout;
		private BluetoothDevice device;
		/// <summary>
		/// True from Initialize until the first receive timeout in ReadFromQueue. While it holds,
		/// Write keeps a copy of each outgoing frame in _txBuffer for the single resend that this
		/// timeout triggers.
		/// </summary>
		private bool _isFirstTime;
		private byte[] _txBuffer;

		#endregion

		/// <summary>
		/// Prepares the data session: it resets the resend flag, stores the wait in milliseconds
		/// that ReadFromQueue uses, and resolves the adapter. Returns false when no manager or
		/// adapter can be had. Connect needs a prior successful call, because it rejects a null
		/// adapter.
		/// </summary>
		public bool Initialize(int parametersReadTimeout)
		{
			_isFirstTime = true;
			_readTimeout = parametersReadTimeout;
			// for safety purpose. After connection in discover service listener it will be set to true.
			IsReady = false;

			// For API level 18 and above, get a reference to BluetoothAdapter through
			// BluetoothManager.
			if (_bluetoothManager == null)
			{
				_bluetoothManager = (BluetoothManager) GetSystemService(BluetoothService);

				if (_bluetoothManager == null)
				{
					Log.Error(Tag, "Unable to initialize BluetoothManager.");
					return false;
				}
			}

			_bluetoothAdapter = _bluetoothManager.Adapter;

			if (_bluetoothAdapter != null) 
				return true;
			
			Log.Error(Tag, "Unable to obtain a BluetoothAdapter.");
			return false;
		}

		/// <summary>
		/// Opens the data session with a DLMS callback built from the baud rate and MTU size.
		/// Returns false on a missing adapter, a null address or an unknown device. Otherwise it
		/// returns true only once the link is On, and throws when the wait fails.
		/// </summary>
		public bool Connect(String address, int meterBaudRate, int mtuSize)
		{
			if (_bluetoothAdapter == null || address == null) 
			{
				Log.Warn(Tag, "BluetoothAdapter not initialized or unspecified address.");
				return false;
			}

			device = _bluetoothAdapter.GetRemoteDevice(address);
			if (device == null) 
			{
				Log.Warn(Tag, "Device not found.  Unable to connect.");
				return false;
			}
			// We want to directly connect to the device, so we are setting the autoConnect
			// parameter to false.
			_optoDlmsCommunicationCallback = new NornelinOptoDlmsCommunicationCallback(this, meterBaudRate, mtuSize);
			_bluetoothManager.GetConnectionState(device, ProfileType.Gatt);
			var connectedDevices = _bluetoothManager.GetConnectedDevices(ProfileType.Gatt);
			// When the system already lists this address as GATT-connected and a client exists,
			// that link is torn down and closed before a new client is opened.
			var connectedDevice = connectedDevices.FirstOrDefault(a => a.Address == address);

			if (connectedDevice != null && _bluetoothGatt != null)
				Disconnect();

			Log.Debug(Tag, "Trying to create a new connection.");
			_bluetoothGatt = device.ConnectGatt(this, false, _optoDlmsCommunicationCallback);
			// Blocks the calling thread. On failure the client is closed and an exception
			// propagates, so false never reports a failed connection.
			WaitForConnectionResultOrThrowTimeoutException();
			return true;
		}

		/// <summary>
		/// Polls ConnectionState every 100 ms, and another thread has to change the state, since
		/// this one only sleeps. The decrement happens before the test, so a 15000 ms budget gives
		/// 149 sleeps (14900, 14800, …, 100). On returns at once. Disconnected zeroes the budget,
		/// so the next test ends the loop and the failure path runs.
		/// </summary>
		private void WaitForConnectionResultOrThrowTimeoutException()
		{
			// Set here as well as by the one-shot jobs, so an On left over from an earlier link
			// cannot end the wait after the first sleep.
			ConnectionState = State.Connecting;
			var timeout = ConnectionTimeout;
			while ((timeout -= 100) > 0)
			{
				System.Threading.Thread.Sleep(100);
				switch (ConnectionState)
				{
					case State.Disconnected:
						timeout = 0;
						break;
					case State.On:
						return;
					default:
						break;
				}
			}
			// NOTE: cannot use 'device' instance here, because before DiscoverServices method is used Service class doesn't propagate its name...
			var deviceName = _bluetoothGatt.Device.Name;
			// A non-empty name is quoted for the message; an empty or null name is passed through
			// as it is.
			if(!String.IsNullOrEmpty(deviceName))
				deviceName = "'" + deviceName + "'";
			_bluetoothDeviceAddress = _bluetoothGatt.Device.Address;
			var str = String.Format(Messages.msgBtDeviceUnreachable, deviceName); 
			Log.Warn(Tag, str);
			// The client of a connection that did not come up is released before the failure is
			// reported.
			Close();
			throw new Exception(str);
		}

		/// <summary>
		/// Starts a disconnect and waits up to 3000 ms on the active callback's
		/// DisconnectionTimeoutEvent. On timeout it returns without Close, leaving the client and
		/// callbacks set. closeGatt false keeps them too, which UpdateFirmware uses between its two
		/// connections. DescriptorWriteConfirmed is cleared so the next connection starts
		/// unconfirmed.
		/// </summary>
		public void Disconnect(bool closeGatt = true)
		{
			if (_bluetoothAdapter == null || _bluetoothGatt == null)
			{
				Log.Warn(Tag, "BluetoothAdapter not initialized");
				return;
			}
			Log.Debug(Tag, "BT Before disconnecting...");
			ConnectionState = State.Disconnecting;
			DescriptorWriteConfirmed = false;
			_bluetoothGatt.Disconnect();
			if (!GetActiveCallback().DisconnectionTimeoutEvent.WaitOne(3000))
			{
				Log.Debug(Tag, "BT timeout during disconnecting from Serial Port Server");
				return;
			}
			Log.Debug(Tag, "BT after disconnected");
			if (closeGatt)
				Close();
		}

		/// <summary>
		/// Picks the first non-null callback in a fixed order: DLMS, read, write, firmware update.
		/// Close clears them, so this is the callback of the open connection; it throws when none
		/// exist.
		/// </summary>
		private NornelinOptoCallback GetActiveCallback()
		{
			NornelinOptoCallback callback;
			if (_optoDlmsCommunicationCallback != null)
				callback = _optoDlmsCommunicationCallback;
			else if (_readCharacteristicCallback != null)
				callback = _readCharacteristicCallback;
			else if (_writeCharacteristicCallback != null)
				callback = _writeCharacteristicCallback;
			else if (_fwuCallback != null)
				callback = _fwuCallback;
			else
				throw new System.Exception("Callback invalid state");
			return callback;
		}

		/// <summary>
		/// Written by other code. Write reads TxWriteConfirmed after each send, and
		/// WriteToOadStartOrResetCharacteristic clears it.
		/// </summary>
		public bool DescriptorWriteConfirmed { get; set; }

		public bool TxWriteConfirmed { get; set; }

		public GattStatus ConnectionGattStatus { get; set; }

		/// <summary>
		/// Drops all four callbacks before the client, so GetActiveCallback throws after Close
		/// until a new job creates a callback. A second call finds a null client and returns.
		/// </summary>
		public void Close()
		{
			_optoDlmsCommunicationCallback = _readCharacteristicCallback = _writeCharacteristicCallback = _fwuCallback = null;
			if (_bluetoothGatt == null)
				return;
			_bluetoothGatt.Close();
			_bluetoothGatt = null;
		}

		/// <summary>
		/// Reads exactly numberOfBytes from the receive queue. A request for 3 bytes first waits up
		/// to _readTimeout ms for the callback's receive signal and resets the signal afterwards;
		/// other sizes read only what is already queued. Dequeue throws InvalidOperationException
		/// if fewer bytes are queued than asked for.
		/// </summary>
		internal byte[] ReadFromQueue(int numberOfBytes)
		{
			if (numberOfBytes == 3) 
			{
				var callback = GetActiveCallback();
				if (!callback.ReceiveTimeoutEvent.WaitOne(_readTimeout))
				{
					// Only the first timeout after Initialize resends the frame that Write saved
					// and waits once more, and the call still throws whatever that wait yields.
					// _isFirstTime stays false afterwards, so _txBuffer stops being updated.
					if (_isFirstTime)
					{
						_isFirstTime = false;
						callback.ReceiveTimeoutEvent.Reset();
						Write(_txBuffer);
						callback.ReceiveTimeoutEvent.WaitOne(_readTimeout);
						throw new TimeoutException("No RX data in queue");
					}

					throw new TimeoutException("No RX data in queue");
				}
				callback.ReceiveTimeoutEvent.Reset();
			}
			var outBuffer = new byte[numberOfBytes];
			for (var i = 0; i < outBuffer.Length; i++) 
			{
				outBuffer[i] = _rxQueue.Dequeue();
			}
			// For every size except 3, anything left after the requested bytes is drained and
			// logged as hex. A 10-byte read with 12 bytes queued returns 10 and discards the last
			// 2.
			if (numberOfBytes != 3 && _rxQueue.Count > 0)
			{
				var leftoverBytes = new byte[_rxQueue.Count];
				for (var i = 0; i < leftoverBytes.Length; i++) 
				{
					leftoverBytes[i] = _rxQueue.Dequeue();
				}
				Log.Error(Tag, "UNEXPECTED RX bytes!!! 0x" + BitConverter.ToString(leftoverBytes).Replace("-", ""));
			}
			return outBuffer;
		}

		/// <summary>
		/// Works like ReadFromQueue without the wait, the resend or the leftover drain: it removes
		/// just numberOfBytes, and a count of zero returns an empty array.
		/// </summary>
		internal byte[] GetFromQueue(int numberOfBytes)
		{
			var outBuffer = new byte[numberOfBytes];
			for (var i = 0; i < outBuffer.Length; i++) 
			{
				outBuffer[i] = _rxQueue.Dequeue();
			}
			return outBuffer;
		}

		/// <summary>
		/// Appends bytes at the tail of the queue in array order; an empty array changes nothing.
		/// </summary>
		internal void AddToQueue(byte[] bytes)
		{
			foreach (var t in bytes)
			{
				_rxQueue.Enqueue(t);
			}
		}

		/// <summary>
		/// Sends one frame on the TX characteristic through the DLMS callback, so it needs the
		/// callback that Connect creates.
		/// </summary>
		public void Write(byte[] buffer)
		{
			if (_isFirstTime)
			{
				// Cloned so that later changes the caller makes to its array do not alter the
				// frame that ReadFromQueue may resend.
				_txBuffer = (byte[]) buffer.Clone();
			}
			if (_bluetoothGatt != null)
			{
				_bluetoothManager.GetConnectionState(device, ProfileType.Gatt);
				var connectedDevices = _bluetoothManager.GetConnectedDevices(ProfileType.Gatt);
				if (_bluetoothDeviceAddress != null)
				{
					var connectedDevice = connectedDevices.FirstOrDefault(a => a.Address == _bluetoothDeviceAddress);
				}
			}
			_optoDlmsCommunicationCallback.WriteGenericCharacteristic(_bluetoothGatt, Java.Util.UUID.FromString(UUID_SPS_SERVER_TX), buffer);
			var count = 0;
			const int timeout = 3000;
			// The write above already waited up to 3 s for the callback; a frame it did not
			// confirm is sent once more.
			if (!TxWriteConfirmed)
			{
				Log.Warn(Tag, "BT timeout during writing to DSPS server");
				_optoDlmsCommunicationCallback.WriteGenericCharacteristic(_bluetoothGatt, Java.Util.UUID.FromString(UUID_SPS_SERVER_TX), buffer);
				if (count++ > 1)
				{
					throw new TimeoutException("BT timeout during writing to DSPS server");
				}
			}
		}

		/// <summary>
		/// Returns false when there is no client; otherwise it returns the platform's result of
		/// starting service discovery.
		/// </summary>
		public bool DiscoverServices()
		{
			return _bluetoothGatt != null  &&  _bluetoothGatt.DiscoverServices();
		}

		/// <summary>
		/// Count of bytes that are queued and not yet read.
		/// </summary>
		public int NumberOfAvailableBytes()
		{
			return _rxQueue.Count;
		}

		#region Firmware update

		/// <summary>
		/// One-shot job: connects with a read callback, reads the firmware version characteristic
		/// and disconnects in the finally block. The bytes become dotted hex, so {0x01, 0x02, 0x0A}
		/// gives "01-02-0A" and then "01.02.0A". Returns null for a null address or a missing
		/// manager, adapter or device; a failed connection throws from the wait.
		/// </summary>
		public string CheckFirmware(string address)
		{
			IsReady = false;

			if (address == null)
			{
				Log.Warn(Tag, "unspecified address.");
				return null;
			}

			// For API level 18 and above, get a reference to BluetoothAdapter through
			// BluetoothManager.
			if (_bluetoothManager == null)
			{
				_bluetoothManager = (BluetoothManager)GetSystemService(BluetoothService);

				if (_bluetoothManager == null)
				{
					Log.Error(Tag, "Unable to initialize BluetoothManager.");
					return null;
				}
			}

			_bluetoothAdapter = _bluetoothManager.Adapter;

			if (_bluetoothAdapter == null)
			{
				Log.Error(Tag, "Unable to obtain a BluetoothAdapter.");
				return null;
			}

			device = _bluetoothAdapter.GetRemoteDevice(address);

			if (device == null)
			{
				Log.Warn(Tag, "Device not found.  Unable to connect.");
				return null;
			}

			// We want to directly connect to the device, so we are setting the autoConnect
			// parameter to false.
			_readCharacteristicCallback = new NornelinOptoCallback(this, 512);
			_bluetoothGatt = device.ConnectGatt(this, false, _readCharacteristicCallback);
			ConnectionState = State.Connecting;
			Log.Debug(Tag, "Trying to create a new connection.");
			WaitForConnectionResultOrThrowTimeoutException();

			string result = null;
			try
			{
				result = BitConverter.ToString(_readCharacteristicCallback.ReadGenericCharacteristic(UUID_SPS_FW_VERSION, _bluetoothGatt)).Replace('-', '.');
				return result;
			}
			catch (Exception) { throw; }
			finally { Disconnect(true); }
		}

		/// <summary>
		/// Same connect, read and disconnect pattern, here for the battery level characteristic.
		/// Only the first byte is used, so 0x4B yields "75%", and an empty value yields "?".
		/// </summary>
		public string CheckBatteryLevel(string address)
		{
			IsReady = false;

			if (address == null)
			{
				Log.Warn(Tag, "unspecified address.");
				return null;
			}

			// For API level 18 and above, get a reference to BluetoothAdapter through
			// BluetoothManager.
			if (_bluetoothManager == null) 
			{
				_bluetoothManager = (BluetoothManager) GetSystemService(BluetoothService);

				if (_bluetoothManager == null)
				{
					Log.Error(Tag, "Unable to initialize BluetoothManager.");
					return null;
				}
			}

			_bluetoothAdapter = _bluetoothManager.Adapter;

			if (_bluetoothAdapter == null)
			{
				Log.Error(Tag, "Unable to obtain a BluetoothAdapter.");
				return null;
			}

			device = _bluetoothAdapter.GetRemoteDevice(address);

			if (device == null)
			{
				Log.Warn(Tag, "Device not found.  Unable to connect.");
				return null;
			}

			// We want to directly connect to the device, so we are setting the autoConnect
			// parameter to false.
			_readCharacteristicCallback = new NornelinOptoCallback(this, 512);
			_bluetoothGatt = device.ConnectGatt(this, false, _readCharacteristicCallback);
			ConnectionState = State.Connecting;
			Log.Debug(Tag, "Trying to create a new connection.");
			WaitForConnectionResultOrThrowTimeoutException();

			string result = "?";
			try
			{
				var res = _readCharacteristicCallback.ReadGenericCharacteristic(UUID_BATTERY_LEVEL, _bluetoothGatt);
				return res.Length > 0 ? res[0] + "%" : result;
			}
			catch (Exception) { throw; }
			finally { Disconnect(true); }
		}

		/// <summary>
		/// Searches every discovered service for the start/reset characteristic and writes the
		/// fixed six-byte value to it. Returns false when the characteristic is missing or has
		/// neither write property. Otherwise it waits up to 3000 ms for SentTimeoutEvent and throws
		/// on timeout; on success it clears TxWriteConfirmed and returns true.
		/// </summary>
		private bool WriteToOadStartOrResetCharacteristic(BluetoothGatt gatt, NornelinOptoCallback callback)
		{
			var value = new byte[] { 0x6F, 0xFA, 0xA4, 0x8A, 0x20, 0x07 };
			BluetoothGattCharacteristic currentCharacteristic = null;
			var expectedUuid = Java.Util.UUID.FromString(UUID_SPS_FWU_OAD_START_OR_RESET);
			foreach (var serviceCharacteristics in callback.GattServicesAndCharacteristics)
			{
				currentCharacteristic = serviceCharacteristics.Find(c => c.Uuid.CompareTo(expectedUuid) == 0);
				if (currentCharacteristic != null)
					break;
			}
			if (currentCharacteristic == null)
			{
				Log.Debug(NornelinOptoFirmwareUpdateCallback.Tag, "Expected. UUID " + expectedUuid + " not found in service/characteristic list!");
				return false;
			}
			var p = currentCharacteristic.Properties;
			// A masked flag of zero means the property is absent; either Write or WriteNoResponse
			// is enough.
			if (((p & GattProperty.Write) <= 0) && ((p & GattProperty.WriteNoResponse) <= 0))
				return false; // cannot write to this one
			Log.Debug(NornelinOptoFirmwareUpdateCallback.Tag, "Trying to send frame...");
			currentCharacteristic.SetValue(value);
			gatt?.WriteCharacteristic(currentCharacteristic);
			if (!callback.SentTimeoutEvent.WaitOne(3000))
			{
				var message = "BT timeout during writing AOD Start/Reset characteristic";
				Log.Warn(Tag, message);
				throw new Exception(message);
			}
			TxWriteConfirmed = false;
			return true;
		}
 
		/// <summary>
		/// Turns a hex string into bytes, two digits per byte with the high nibble first: "1F"
		/// gives 0x1F, and "0a10" gives {0x0A, 0x10}. An odd length throws, and an empty string
		/// gives an empty array.
		/// </summary>
		public static byte[] StringToByteArrayFastest(string hex)
		{
			if (hex.Length % 2 == 1)
				throw new Exception("The binary key cannot have an odd number of digits");
			var arr = new byte[hex.Length >> 1];
			for (var i = 0; i < hex.Length >> 1; ++i)
			{
				arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + GetHexVal(hex[(i << 1) + 1]));
			}
			return arr;
		}

		/// <summary>
		/// Maps one hex digit by its character code: '0'..'9' subtract 48, 'A'..'F' subtract 55 and
		/// 'a'..'f' subtract 87. So '9' gives 9, 'B' (66) gives 11 and 'b' (98) gives 11.
		/// </summary>
		public static int GetHexVal(char hex)
		{
			var val = (int)hex;
			return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
		}

		//Performs the OAD Image Transfer procedure:
		//1) Writes to start/reset characteristic to ensure target is in OAD mode
		//2) Reconnects to device in OAD mode and setup notification for OAD Image Block
		//3) Writes OAD Extended Block command to get block size
		//4) Writes OAD Image Identify with OAD Image Header
		//5) Writes OAD Start Download extended command
		//6) Writes OAD Image Blocks over multiple intervals until end of image is reached or an error occurs
		//7) Writes OAD Get Image status command
		//8) Writes OAD Enable Image command
		public bool UpdateFirmware(string address, byte[] imageBytes, IProgressReporter reporter, IProgressCanceler canceler)
		{
			// The reporter and canceler stay stored after the method returns. A null for either
			// one turns off progress reports or cancellation.
			Reporter = reporter;
			Canceler = canceler;
			IsReady = false;

			if (address == null) 
			{
				Log.Warn(Tag, "unspecified address.");
				return false;
			}

			// For API level 18 and above, get a reference to BluetoothAdapter through
			// BluetoothManager.
			if (_bluetoothManager == null) 
			{
				_bluetoothManager = (BluetoothManager) GetSystemService(BluetoothService);

				if (_bluetoothManager == null)
				{
					Log.Error(Tag, "Unable to initialize BluetoothManager.");
					return false;
				}
			}

			_bluetoothAdapter = _bluetoothManager.Adapter;

			if (_bluetoothAdapter == null)
			{
				Log.Error(Tag, "Unable to obtain a BluetoothAdapter.");
				return false;
			}

			device = _bluetoothAdapter.GetRemoteDevice(address);

			if (device == null)
			{
				Log.Warn(Tag, "Device not found.  Unable to connect.");
				return false;
			}

			//Initial connection to enter OAD process (get into active mode)
			try
			{
				// We want to directly connect to the device, so we are setting the autoConnect
				// parameter to false.
				_writeCharacteristicCallback = new NornelinOptoCallback(this, 512);
				_bluetoothGatt = device.ConnectGatt(this, false, _writeCharacteristicCallback);
				ConnectionState = State.Connecting;
				Log.Debug(Tag, "Trying to create a new connection and enter into OAD mode.");
				WaitForConnectionResultOrThrowTimeoutException();

				// The image identify characteristic is taken as the sign of OAD mode. Without it
				// the start/reset write is sent, and its false result is not checked.
				if (!IsDeviceInOadMode(_writeCharacteristicCallback, Java.Util.UUID.FromString(UUID_SPS_FWU_OAD_IMAGE_IDENT)))
					WriteToOadStartOrResetCharacteristic(_bluetoothGatt, _writeCharacteristicCallback);
				// Disconnects without Close, then waits 6000 ms before a second connection to the
				// same device with the firmware-update callback.
				Disconnect(false);
				System.Threading.Thread.Sleep(6000);
				// Clearing the write callback makes GetActiveCallback pick _fwuCallback for the
				// second link, as long as no DLMS or read callback is still set.
				_writeCharacteristicCallback = null;
				Log.Debug(Tag, "Trying to create a new connection in OAD mode.");
				_fwuCallback = new NornelinOptoFirmwareUpdateCallback(this,
					Java.Util.UUID.FromString(UUID_SPS_FWU_OAD_START_OR_RESET));
				_bluetoothGatt = device.ConnectGatt(this, false, _fwuCallback);
				Log.Debug(Tag, "Trying to create a new connection.");
				WaitForConnectionResultOrThrowTimeoutException();

				var data = new byte[] {(byte)OadCmd.GET_BLOCK_SIZE};
				var response = _fwuCallback.WriteGenericCharacteristicAndGetResponse(_bluetoothGatt,
					Java.Util.UUID.FromString(UUID_SPS_FWU_OAD_EXTENDED_CONTROL), data);
				var blockSize = 0;
				// The block size comes only from a response that echoes the command byte, reading
				// bytes 1-2 as a UInt16 in machine byte order. Otherwise it stays 0.
				if (response.Length != 0 && data[0] == response[0])
				{
					blockSize = BitConverter.ToUInt16(response, 1);
					Log.Debug(Tag, "BlockSize= " + blockSize);
				}

				const int identifyMessageLength = 32;
				// The header's length field at offset 12 is checked against the array, and on a
				// mismatch the array length wins: a header saying 40960 for a 40000-byte array
				// gives 40000.
				var imageLength = BitConverter.ToUInt32(imageBytes, 12);
				if (imageLength != imageBytes.Length)
					imageLength = (uint) imageBytes.Length;
				var imageBytesList = imageBytes.ToList();
				// The identify frame is the first 32 image bytes, with offset 12 overwritten by
				// the actual array length as four bytes. An image shorter than 32 bytes makes
				// GetRange throw.
				var identifyData = imageBytesList.GetRange(0, identifyMessageLength).ToArray();
				BitConverter.GetBytes(imageBytes.Length).CopyTo(identifyData, 12);

				response = _fwuCallback.WriteGenericCharacteristicAndGetResponse(_bluetoothGatt,
					Java.Util.UUID.FromString(UUID_SPS_FWU_OAD_IMAGE_IDENT), identifyData);
				var status = (OadStatus) response[0];
				Log.Debug(Tag, "Image Identify response: " + status + (response.Length > 1
					                                            ? " data=0x" +
					                                              BitConverter.ToString(response, 1)
					                                            : ""));
				// Any status other than success throws, and the message is always the
				// OAD_AUTH_FAIL name rather than the status received.
				if (status != OadStatus.OAD_SUCCESS)
					throw new InvalidDataException(OadStatus.OAD_AUTH_FAIL.ToString());

				Report(0);

				data = new byte[] {(byte)OadCmd.START_PROCESS};
				response = _fwuCallback.WriteGenericCharacteristicAndGetResponse(_bluetoothGatt,
					Java.Util.UUID.FromString(UUID_SPS_FWU_OAD_EXTENDED_CONTROL), data);
				// The start response is read as a command byte, a status byte and any remaining
				// data; a response shorter than two bytes makes these reads throw.
				var cmd = (OadCmd) response[0];
				status = (OadStatus) response[1];
				var responseData = new byte[response.Length - 2];
				Array.Copy(response, 2, responseData, 0, responseData.Length);
				Log.Debug(Tag, "Start process block response: Cmd=" + cmd + " status=" + status +
				               (responseData.Length > 0 ? " data=0x" + BitConverter.ToString(responseData) : ""));

				uint blockIndex = 0x0000;
				// Each block frame is a 4-byte index followed by payload, so the payload is the
				// reported size minus 4. With 244 reported, a 1000-byte image goes out as blocks
				// 0-3 of 240 bytes at offsets 0, 240, 480 and 720, and block 4 of 40 bytes at
				// offset 960.
				blockSize -= 4; //to account for the 4 byte blockIndex
				var iByte = 0;
				while (iByte < imageBytesList.Count && iByte < imageLength)
				{
					var currentBlockSize = blockSize;

					if (iByte + blockSize > imageLength)
						currentBlockSize = (int) (imageLength - iByte);

					// Progress is reported before each block as the byte offset out of the image
					// length.
					Report(iByte, (int) imageLength);

					// A requested cancellation ends the download; the finally block drops the link.
					if (IsCancellationRequested())
					{
						Cancel();
						return false;
					}
					var listforblock = BitConverter.GetBytes(blockIndex).ToList();
					listforblock.AddRange(imageBytesList.GetRange(iByte, currentBlockSize));
					response = _fwuCallback.WriteGenericCharacteristicAndGetResponse(_bluetoothGatt,
						Java.Util.UUID.FromString(UUID_SPS_FWU_OAD_IMAGE_BLOCK), listforblock.ToArray());
					// A valid block response has more than five bytes: a command byte, a status
					// byte and a 4-byte block index read from the data that follows. Anything
					// shorter throws.
					if (response.Length > 5)
					{
						cmd = (OadCmd) response[0];
						status = (OadStatus) response[1];
						responseData = new byte[response.Length - 2];
						Array.Copy(response, 2, responseData, 0, responseData.Length);
						var respBlockIndex = BitConverter.ToUInt32(responseData);
						Log.Debug(Tag, "Image block response: Cmd=" + cmd + " status=" + status +
						               (responseData.Length > 0 ? " data=0x" + BitConverter.ToString(responseData) : ""));
						// Leaving on a non-success status is also how a finished download ends,
						// since the completion status is not OAD_SUCCESS. The check after the loop
						// tells the two cases apart.
						if (status != OadStatus.OAD_SUCCESS) break;
						// An echoed index advances to the next block; any other index replaces the
						// counter with the one the target asks for, and the image offset follows it.
						if (respBlockIndex == blockIndex)
							blockIndex++;
						else
							blockIndex = respBlockIndex;
					}
					else
					{
						var msg = "Invalid Image block response: 0x" + BitConverter.ToString(response);
						Log.Debug(Tag, msg);
						throw new InvalidDataException(msg);
					}
					// The offset is recomputed from the block index instead of advanced by the
					// payload size, so a target-requested index moves the next read to that
					// block's start: index 3 with 240-byte payloads resumes at byte 720.
					iByte = (int) blockIndex * blockSize;
				}

				//See if we got to the end of the block transfer successfully
				if (status != OadStatus.OAD_DL_COMPLETE)
					throw new InvalidDataException(status.ToString());

				//Procedure complete, request image status
				data = new byte[] {(byte)OadCmd.GET_IMAGE_STATUS};
				response = _fwuCallback.WriteGenericCharacteristicAndGetResponse(_bluetoothGatt,
					Java.Util.UUID.FromString(UUID_SPS_FWU_OAD_EXTENDED_CONTROL), data);
				// The image status is only logged, and nothing later depends on it.
				if (data[0] == response[0] && response.Length > 1)
					Log.Debug(Tag, "IMAGE STATUS= " + (OadStatus) response[1]);

				data = new byte[] {(byte)OadCmd.ENABLE_IMAGE};
				response = _fwuCallback.WriteGenericCharacteristicAndGetResponse(_bluetoothGatt,
					Java.Util.UUID.FromString(UUID_SPS_FWU_OAD_EXTENDED_CONTROL), data);
				// The enable response is logged but not checked, so the method returns true
				// whatever status it carries.
				cmd = (OadCmd) response[0];
				status = (OadStatus) response[1];
				responseData = new byte[response.Length - 2];
				Array.Copy(response, 2, responseData, 0, responseData.Length);
				Log.Debug(Tag, "Enable image response: Cmd=" + cmd + " status=" + status +
				               (responseData.Length > 0 ? " data=0x" + BitConverter.ToString(responseData) : ""));
			}
			catch (Exception) { throw; }
			finally { Disconnect(true); }
			// Reached only when no step threw and no cancellation occurred; the finally block has
			// already closed the link.
			return true;
		}

		/// <summary>
		/// These helpers forward to Reporter and Canceler and do nothing when they are null.
		/// IsCancellationRequested returns false when there is no canceler.
		/// </summary>
		protected void Report(int itemId, int numberOfItems)
		{
			Reporter?.Notify(itemId, numberOfItems);
		}

		protected void Report(int percentage)
		{
			Reporter?.Notify(percentage);
		}

		protected bool IsCancellationRequested()
		{
			return Canceler != null && Canceler.IsCancelationRequested();
		}

		protected void Cancel()
		{
			Canceler?.Cancel();
		}

		/// <summary>
		/// True when any discovered service holds a characteristic with the given UUID. Select maps
		/// each service list to its match or null, and Any stops at the first non-null result.
		/// </summary>
		private bool IsDeviceInOadMode(NornelinOptoCallback callback, Java.Util.UUID expectedUuid)
		{
			return callback.GattServicesAndCharacteristics.Select(serviceCharacteristics =>
				serviceCharacteristics.Find(c => c.Uuid.CompareTo(expectedUuid) == 0)).Any(characteristic => characteristic != null);
		}

		/// <summary>
		/// Prints a hex dump to the console, 16 colon-separated bytes per line, with the Value
		/// label on the first line and padding on later lines. For 20 bytes it prints one 16-byte
		/// line and one 4-byte line. The inner loop runs once per line, because a line never holds
		/// more than 16 bytes.
		/// </summary>
		private void DumpBlock(List<byte> byteBuffer)
		{
			var packetBuffer = byteBuffer.ToList();
			for (var iByte = 0; iByte < packetBuffer.Count; iByte += 16)
			{
				var line = iByte == 0 ? " Value          : " : "                  ";
				var lineLength = packetBuffer.Count - iByte;
				if (lineLength > 16) lineLength = 16;
				var lineBytes = packetBuffer.GetRange(iByte, lineLength);
				for (var i = 0; i < lineBytes.Count; i += 16)
				{
					var count = lineBytes.Count - i;
					if (count > 16) count = 16;
					var s = BitConverter.ToString(lineBytes.GetRange(i, count).ToArray()).Replace("-", ":");
					line += s + " ";
				}
				System.Console.Out.WriteLine(line);
			}
		}

		/// <summary>
		/// Same dump for a characteristic's value, with its write type in the header, and it also
		/// returns the lines joined by newlines. An empty value prints nothing and returns an empty
		/// string.
		/// </summary>
		private string DumpBlock(BluetoothGattCharacteristic characteristic)
		{
			var log = "";
			var header = "-Type           : 0x" + characteristic.WriteType + "\n Value          : ";
			var packetBuffer = characteristic.GetValue().ToList();
			for (var iByte = 0; iByte < packetBuffer.Count; iByte += 16)
			{
				var line = iByte == 0 ? header : "                  ";
				var lineLength = packetBuffer.Count - iByte;
				if (lineLength > 16) lineLength = 16;
				var lineBytes = packetBuffer.GetRange(iByte, lineLength);
				for (var i = 0; i < lineBytes.Count; i += 16)
				{
					var count = lineBytes.Count - i;
					if (count > 16) count = 16;
					var s = BitConverter.ToString(lineBytes.GetRange(i, count).ToArray()).Replace("-", ":");
					line += s + " ";
				}
				System.Console.Out.WriteLine(line);
				log += line + "\n";
			}

			return log;
		}

		#endregion

		#region Sleep delay configure

		/// <summary>
		/// Connect, read and disconnect for the sleep delay characteristic. The first two bytes
		/// become a signed 16-bit value in machine byte order, so {0x2C, 0x01} gives 300 on a
		/// little-endian device. Returns null on the same early failures as the other one-shot
		/// jobs.
		/// </summary>
		public int? GetSleepDelay(string address)
		{
			IsReady = false;

			if (address == null)
			{
				Log.Warn(Tag, "unspecified address.");
				return null;
			}

			// For API level 18 and above, get a reference to BluetoothAdapter through
			// BluetoothManager.
			if (_bluetoothManager == null) 
			{
				_bluetoothManager = (BluetoothManager) GetSystemService(BluetoothService);

				if (_bluetoothManager == null)
				{
					Log.Error(Tag, "Unable to initialize BluetoothManager.");
					return null;
				}
			}

			_bluetoothAdapter = _bluetoothManager.Adapter;

			if (_bluetoothAdapter == null)
			{
				Log.Error(Tag, "Unable to obtain a BluetoothAdapter.");
				return null;
			}

			device = _bluetoothAdapter.GetRemoteDevice(address);

			if (device == null)
			{
				Log.Warn(Tag, "Device not found.  Unable to connect.");
				return null;
			}

			// We want to directly connect to the device, so we are setting the autoConnect
			// parameter to false.
			_readCharacteristicCallback = new NornelinOptoCallback(this, 512);
			_bluetoothGatt = device.ConnectGatt(this, false, _readCharacteristicCallback);
			ConnectionState = State.Connecting;
			Log.Debug(Tag, "Trying to create a new connection.");
			WaitForConnectionResultOrThrowTimeoutException();

			int? result = null;
			try
			{
				result = BitConverter.ToInt16(_readCharacteristicCallback.ReadGenericCharacteristic(UUID_SPS_SLEEP_DELAY, _bluetoothGatt));
			}
			catch (Exception) { throw; }
			finally { Disconnect(true); }
			return result;
		}

		/// <summary>
		/// Writes the delay as two bytes after a cast to UInt16, which wraps values outside
		/// 0..65535: 70000 is sent as 4464 and -1 as 65535. GetSleepDelay reads values above 32767
		/// back as negative numbers. Returns 1 once the write returns and null on early failures;
		/// exceptions from the write pass through after the disconnect.
		/// </summary>
		public int? SetSleepDelay(String address, int sleepDelay)
		{
			IsReady = false;

			if (address == null) 
			{
				Log.Warn(Tag, "unspecified address.");
				return null;
			}

			// For API level 18 and above, get a reference to BluetoothAdapter through
			// BluetoothManager.
			if (_bluetoothManager == null) 
			{
				_bluetoothManager = (BluetoothManager) GetSystemService(BluetoothService);

				if (_bluetoothManager == null)
				{
					Log.Error(Tag, "Unable to initialize BluetoothManager.");
					return null;
				}
			}

			_bluetoothAdapter = _bluetoothManager.Adapter;

			if (_bluetoothAdapter == null)
			{
				Log.Error(Tag, "Unable to obtain a BluetoothAdapter.");
				return null;
			}

			device = _bluetoothAdapter.GetRemoteDevice(address);

			if (device == null)
			{
				Log.Warn(Tag, "Device not found.  Unable to connect.");
				return null;
			}

			// We want to directly connect to the device, so we are setting the autoConnect
			// parameter to false.
			_writeCharacteristicCallback = new NornelinOptoCallback(this, 512);
			_bluetoothGatt = device.ConnectGatt(this, false, _writeCharacteristicCallback);
			ConnectionState = State.Connecting;
			Log.Debug(Tag, "Trying to create a new connection.");
			WaitForConnectionResultOrThrowTimeoutException();
			var txData = BitConverter.GetBytes((UInt16)sleepDelay);

			try
			{
				_writeCharacteristicCallback.WriteGenericCharacteristic(_bluetoothGatt, Java.Util.UUID.FromString(UUID_SPS_SLEEP_DELAY), txData);
			}
			catch (Exception) { throw; }
			finally { Disconnect(true); }
			return 1;
		}

		#endregion

		/// <summary>
		/// Drains the whole receive queue at once; an empty queue gives an empty array.
		/// </summary>
		public byte[] GetAllBytesFromQueue()
		{
			var outBuffer = new byte[_rxQueue.Count];
			for (var i = 0; i < outBuffer.Length; i++)
			{
				outBuffer[i] = _rxQueue.Dequeue();
			}
			return outBuffer;
		}
	}
}
