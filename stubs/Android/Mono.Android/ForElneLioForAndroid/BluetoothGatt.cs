// Stand-in for Android.Bluetooth's GATT client (BluetoothGatt, BluetoothGattCallback, services, characteristics,
// descriptors) as ElneLio.ForAndroid uses it, and for the BLE optical probe on the other side of the link
// (GattProbe). A GATT connection goes to a device of the devices file; the probe forwards what is written to its TX
// characteristic to the device's far end (the meter stand-in on loopback host:port) and notifies what comes back
// on its RX characteristic; a change of its line settings (baud rate or slow mode, data bits, parity, stop bits) is
// passed to the far end as the optical probe's speed and framing command frames. Firmware version, battery, sleep
// delay and the TI OAD firmware download (GattOad) are the probe's own: it answers them from its state. Written
// to its OAD reset characteristic, it restarts into its download mode (only the OAD service) once the link is
// down, and back into its serial mode when the next link goes down (running the new image if it was received
// whole and enabled, else its old one). Callbacks arrive asynchronously, each on its own thread, as the code
// relies on; notifications come in order from the thread that reads the far end.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using AndroidStandIn;
using Java.Util;

namespace Android.Bluetooth
{
    public enum GattStatus
    {
        Success = 0,
        ReadNotPermitted = 2,
        WriteNotPermitted = 3,
        Failure = 257
    }

    [Flags]
    public enum GattProperty
    {
        Read = 2,
        WriteNoResponse = 4,
        Write = 8,
        Notify = 16,
        Indicate = 32
    }

    public enum GattWriteType
    {
        NoResponse = 1,
        Default = 2
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connected = 2
    }

    public enum ProfileType
    {
        Gatt = 7
    }

    public enum State
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3,
        Off = 10,
        On = 12
    }

    public enum ScanMode
    {
        Connectable = 21,
        ConnectableDiscoverable = 23
    }

    public sealed partial class BluetoothAdapter
    {
        /// <summary>The stand-in phone is connectable and discoverable.</summary>
        public ScanMode ScanMode => ScanMode.ConnectableDiscoverable;
    }

    public sealed partial class BluetoothDevice
    {
        /// <summary>removeBond, a hidden Android method apps reach through Java reflection: the phone forgets the pairing.</summary>
        internal bool RemoveBond()
        {
            if (BondState == Bond.None)
            {
                return false;
            }
            BondState = Bond.None;
            AndroidStandIn.Neighbourhood.Unbond(Address);
            return true;
        }

        /// <summary>Starts a GATT connection; the callback hears OnConnectionStateChange on another thread.</summary>
        public BluetoothGatt ConnectGatt(Android.Content.Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new BluetoothGatt(this, callback);
            gatt.Start();
            return gatt;
        }
    }

    public partial class BluetoothManager
    {
        public ProfileState GetConnectionState(BluetoothDevice device, ProfileType profile)
        {
            return device != null && BluetoothGatt.ConnectedAddresses().Contains(device.Address) ? ProfileState.Connected : ProfileState.Disconnected;
        }

        public IList<BluetoothDevice> GetConnectedDevices(ProfileType profile)
        {
            var addresses = BluetoothGatt.ConnectedAddresses();
            return Neighbourhood.Bluetooth().Where(d => addresses.Contains(d.Address)).ToList();
        }
    }

    public abstract partial class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }
        public virtual void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status) { }
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
    }

    public partial class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public IList<BluetoothGattCharacteristic> Characteristics { get; } = new List<BluetoothGattCharacteristic>();
    }

    public partial class BluetoothGattCharacteristic : Java.Lang.Object
    {
        private byte[] _value;

        internal BluetoothGattCharacteristic(UUID uuid, GattProperty properties)
        {
            Uuid = uuid;
            Properties = properties;
            WriteType = (properties & GattProperty.Write) == 0 && (properties & GattProperty.WriteNoResponse) != 0 ? GattWriteType.NoResponse : GattWriteType.Default;
        }

        public UUID Uuid { get; }

        public GattProperty Properties { get; }

        public GattWriteType WriteType { get; set; }

        public IList<BluetoothGattDescriptor> Descriptors { get; } = new List<BluetoothGattDescriptor>();

        /// <summary>Set by SetCharacteristicNotification on this side of the link.</summary>
        internal bool NotificationsEnabled;

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            _value = value == null ? null : (byte[])value.Clone();
            return true;
        }
    }

    public partial class BluetoothGattDescriptor : Java.Lang.Object
    {
        private byte[] _value;

        internal BluetoothGattDescriptor(UUID uuid, BluetoothGattCharacteristic characteristic)
        {
            Uuid = uuid;
            Characteristic = characteristic;
        }

        public static IList<byte> EnableNotificationValue => new byte[] { 0x01, 0x00 };

        public static IList<byte> EnableIndicationValue => new byte[] { 0x02, 0x00 };

        public UUID Uuid { get; }

        public BluetoothGattCharacteristic Characteristic { get; }

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            _value = value == null ? null : (byte[])value.Clone();
            return true;
        }
    }

    /// <summary>
    /// One GATT client connection to a device of the devices file. The device end is a GattProbe (one per address,
    /// kept between connections, so what was written to it stays).
    /// </summary>
    public partial class BluetoothGatt : Java.Lang.Object
    {
        /// <summary>Time a link takes to come up, and a service discovery to finish, over the air.</summary>
        internal const int ConnectMs = 150;
        internal const int DiscoveryMs = 50;

        /// <summary>Android's default ATT MTU and its largest one.</summary>
        internal const int DefaultMtu = 23;
        internal const int MaxMtu = 517;

        private static readonly List<BluetoothGatt> Open = new List<BluetoothGatt>();

        private readonly BluetoothGattCallback _callback;
        private readonly object _sync = new object();
        private GattProbe _probe;
        private List<BluetoothGattService> _services = new List<BluetoothGattService>();
        private bool _connected;
        private bool _closed;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            Device = device;
            _callback = callback;
        }

        public BluetoothDevice Device { get; }

        public IList<BluetoothGattService> Services
        {
            get { lock (_sync) { return _services.ToList(); } }
        }

        internal int Mtu { get; private set; } = DefaultMtu;

        internal static HashSet<string> ConnectedAddresses()
        {
            lock (Open)
            {
                return new HashSet<string>(Open.Where(g => g._connected).Select(g => g.Device.Address));
            }
        }

        /// <summary>Runs a callback on a thread of its own (the code waits inside callbacks for other callbacks).</summary>
        private void Callback(Action<BluetoothGattCallback> call)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    call(_callback);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("BluetoothGattCallback threw: " + e);
                }
            });
            thread.IsBackground = true;
            thread.Name = "GATT callback";
            thread.Start();
        }

        internal void Start()
        {
            Callback(callback =>
            {
                Thread.Sleep(ConnectMs);
                // Only a device that is near the phone (listed in the devices file) answers.
                bool near = Neighbourhood.Bluetooth().Any(d => string.Equals(d.Address, Device.Address, StringComparison.OrdinalIgnoreCase));
                lock (_sync)
                {
                    if (_closed)
                    {
                        return;
                    }
                    if (near)
                    {
                        _probe = GattProbe.For(Device);
                        _probe.Attach(this);
                        _connected = true;
                    }
                }
                if (!near)
                {
                    Thread.Sleep(1000 - ConnectMs);
                    // 133 is the GATT_ERROR Android reports when a direct connection cannot be made.
                    callback.OnConnectionStateChange(this, (GattStatus)133, ProfileState.Disconnected);
                    return;
                }
                lock (Open)
                {
                    Open.Add(this);
                }
                callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
            });
        }

        private bool Connected
        {
            get { lock (_sync) { return _connected && !_closed; } }
        }

        public bool DiscoverServices()
        {
            if (!Connected)
            {
                return false;
            }
            Callback(callback =>
            {
                Thread.Sleep(DiscoveryMs);
                lock (_sync)
                {
                    _services = _probe.BuildServices();
                }
                callback.OnServicesDiscovered(this, GattStatus.Success);
            });
            return true;
        }

        public bool RequestMtu(int mtu)
        {
            if (!Connected)
            {
                return false;
            }
            Callback(callback =>
            {
                int agreed = Math.Max(DefaultMtu, Math.Min(mtu, MaxMtu));
                Mtu = agreed;
                callback.OnMtuChanged(this, agreed, GattStatus.Success);
            });
            return true;
        }

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            if (characteristic == null || !Connected)
            {
                return false;
            }
            characteristic.NotificationsEnabled = enable;
            return true;
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (characteristic == null || !Connected ||
                (characteristic.Properties & (GattProperty.Write | GattProperty.WriteNoResponse)) == 0)
            {
                return false;
            }
            byte[] value = characteristic.GetValue() ?? new byte[0];
            Callback(callback =>
            {
                GattStatus status = _probe.Write(this, characteristic.Uuid, value, out Action answer);
                callback.OnCharacteristicWrite(this, characteristic, status);
                // What the probe answers by notification comes after the write is confirmed.
                answer?.Invoke();
            });
            return true;
        }

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (characteristic == null || !Connected || (characteristic.Properties & GattProperty.Read) == 0)
            {
                return false;
            }
            Callback(callback =>
            {
                byte[] value = _probe.Read(characteristic.Uuid);
                if (value == null)
                {
                    callback.OnCharacteristicRead(this, characteristic, GattStatus.ReadNotPermitted);
                    return;
                }
                characteristic.SetValue(value);
                callback.OnCharacteristicRead(this, characteristic, GattStatus.Success);
            });
            return true;
        }

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            if (descriptor == null || !Connected)
            {
                return false;
            }
            Callback(callback => callback.OnDescriptorWrite(this, descriptor, GattStatus.Success));
            return true;
        }

        /// <summary>Called by the probe: a notification of the characteristic, if this side enabled it (locally and in its CCCD).</summary>
        internal void Notify(UUID characteristicUuid, byte[] value)
        {
            BluetoothGattCharacteristic characteristic;
            lock (_sync)
            {
                if (!_connected || _closed)
                {
                    return;
                }
                characteristic = _services.SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Uuid.Equals(characteristicUuid));
            }
            if (characteristic == null || !characteristic.NotificationsEnabled)
            {
                return;
            }
            byte[] cccd = characteristic.Descriptors.FirstOrDefault(d => d.Uuid.Equals(GattProbe.Cccd))?.GetValue();
            if (cccd == null || cccd.Length == 0 || cccd[0] == 0)
            {
                return;
            }
            characteristic.SetValue(value);
            _callback.OnCharacteristicChanged(this, characteristic);
        }

        public void Disconnect()
        {
            bool was;
            lock (_sync)
            {
                was = _connected;
                _connected = false;
            }
            Detach();
            if (was)
            {
                Callback(callback => callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
            }
        }

        public void Close()
        {
            lock (_sync)
            {
                _closed = true;
                _connected = false;
            }
            Detach();
        }

        private void Detach()
        {
            lock (Open)
            {
                Open.Remove(this);
            }
            _probe?.Detach(this);
        }
    }

    /// <summary>
    /// The BLE optical probe a device of the devices file stands for: its GATT table (serial mode: serial port service
    /// with TX, RX, line settings, sleep delay and firmware version, battery service, OAD reset service; download
    /// mode: TI OAD service), the values written to it, and its optical side, a TCP connection to the device's far end.
    /// </summary>
    internal sealed class GattProbe
    {
        public static readonly UUID Cccd = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");
        private static readonly UUID UserDescription = UUID.FromString("00002901-0000-1000-8000-00805f9b34fb");

        public static readonly UUID SerialService = UUID.FromString("194247d0-7cbc-11e9-089e-2a86e4085a59");
        public static readonly UUID Tx = UUID.FromString("07005991-b131-3396-014c-664c9867b918");
        public static readonly UUID Rx = UUID.FromString("07005991-b131-3396-014c-664c9867b913");
        public static readonly UUID Baud = UUID.FromString("07005991-b131-3396-014c-664c9867b912");
        public static readonly UUID StopBits = UUID.FromString("07005991-b131-3396-014c-664c9867b911");
        public static readonly UUID ParityBit = UUID.FromString("07005991-b131-3396-014c-664c9867b910");
        public static readonly UUID DataBits = UUID.FromString("07005991-b131-3396-014c-664c9867b909");
        public static readonly UUID SleepDelay = UUID.FromString("07005991-b131-3396-014c-664c9867b920");
        public static readonly UUID FirmwareVersion = UUID.FromString("07005991-b131-3396-014c-664c9867b977");
        private static readonly UUID BatteryService = UUID.FromString("0000180f-0000-1000-8000-00805f9b34fb");
        public static readonly UUID BatteryLevel = UUID.FromString("00002a19-0000-1000-8000-00805f9b34fb");
        private static readonly UUID OadService = UUID.FromString("f000ffc0-0451-4000-b000-000000000000");
        public static readonly UUID OadImageIdentify = UUID.FromString("f000ffc1-0451-4000-b000-000000000000");
        public static readonly UUID OadImageBlock = UUID.FromString("f000ffc2-0451-4000-b000-000000000000");
        public static readonly UUID OadExtendedControl = UUID.FromString("f000ffc5-0451-4000-b000-000000000000");
        private static readonly UUID OadResetService = UUID.FromString("f000ffd0-0451-4000-b000-000000000000");
        public static readonly UUID OadStartOrReset = UUID.FromString("f000ffd1-0451-4000-b000-000000000000");

        private static readonly Dictionary<string, GattProbe> Probes = new Dictionary<string, GattProbe>();

        private readonly object _sync = new object();
        private readonly List<BluetoothGatt> _clients = new List<BluetoothGatt>();
        private readonly Dictionary<string, byte[]> _values = new Dictionary<string, byte[]>();
        private readonly GattOad _oad;
        private string _farEnd;
        private TcpClient _optical;
        private bool _downloadMode;
        private bool? _restartIntoDownloadMode;
        /// <summary>Optical speed and framing last passed to the far end on the current optical connection (null: not yet).</summary>
        private int? _toldSpeed;
        private string _toldFraming;

        /// <summary>The image the probe runs since its last download, or null.</summary>
        public byte[] Image { get; private set; }

        private GattProbe()
        {
            // What a new probe holds: slow mode (9600), 8N1, a sleep delay of 60 s, firmware 1.0.0, full battery.
            _values[Baud.ToString()] = new byte[] { 1 };
            _values[DataBits.ToString()] = new byte[] { 8 };
            _values[ParityBit.ToString()] = new byte[] { 0 };
            _values[StopBits.ToString()] = new byte[] { 1 };
            _values[SleepDelay.ToString()] = BitConverter.GetBytes((ushort)60);
            _values[FirmwareVersion.ToString()] = new byte[] { 1, 0, 0 };
            _values[BatteryLevel.ToString()] = new byte[] { 100 };
            _oad = new GattOad(this);
        }

        public static GattProbe For(string address)
        {
            lock (Probes)
            {
                return Probes.TryGetValue(address, out GattProbe probe) ? probe : null;
            }
        }

        public static GattProbe For(BluetoothDevice device)
        {
            lock (Probes)
            {
                if (!Probes.TryGetValue(device.Address, out GattProbe probe))
                {
                    probe = new GattProbe();
                    Probes[device.Address] = probe;
                }
                probe._farEnd = device.FarEnd;
                return probe;
            }
        }

        /// <summary>Each connection discovers its own copies of the probe's services.</summary>
        public List<BluetoothGattService> BuildServices()
        {
            lock (_sync)
            {
                if (_downloadMode)
                {
                    return new List<BluetoothGattService> { OadServiceTable() };
                }
            }
            var serial = Service(SerialService,
                Characteristic(Tx, GattProperty.Write | GattProperty.WriteNoResponse),
                Characteristic(Rx, GattProperty.Notify, Cccd),
                Characteristic(Baud, GattProperty.Read | GattProperty.Write | GattProperty.WriteNoResponse, UserDescription),
                Characteristic(StopBits, GattProperty.Read | GattProperty.Write | GattProperty.WriteNoResponse, UserDescription),
                Characteristic(ParityBit, GattProperty.Read | GattProperty.Write | GattProperty.WriteNoResponse, UserDescription),
                Characteristic(DataBits, GattProperty.Read | GattProperty.Write | GattProperty.WriteNoResponse, UserDescription),
                Characteristic(SleepDelay, GattProperty.Read | GattProperty.Write, UserDescription),
                Characteristic(FirmwareVersion, GattProperty.Read, UserDescription));
            var battery = Service(BatteryService, Characteristic(BatteryLevel, GattProperty.Read | GattProperty.Notify, Cccd));
            var reset = Service(OadResetService, Characteristic(OadStartOrReset, GattProperty.Write | GattProperty.WriteNoResponse));
            return new List<BluetoothGattService> { serial, battery, reset };
        }

        private static BluetoothGattService OadServiceTable()
        {
            return Service(OadService,
                Characteristic(OadImageIdentify, GattProperty.Write | GattProperty.WriteNoResponse | GattProperty.Notify, Cccd),
                Characteristic(OadImageBlock, GattProperty.Write | GattProperty.WriteNoResponse | GattProperty.Notify, Cccd),
                Characteristic(OadExtendedControl, GattProperty.Write | GattProperty.WriteNoResponse | GattProperty.Notify, Cccd));
        }

        /// <summary>Asked by the OAD reset characteristic (true) or by an enabled image (false): the mode after the link is down.</summary>
        public void RestartWhenDisconnected(bool intoDownloadMode, byte[] image = null)
        {
            lock (_sync)
            {
                _restartIntoDownloadMode = intoDownloadMode;
                if (image != null)
                {
                    Image = image;
                }
            }
        }

        private static BluetoothGattService Service(UUID uuid, params BluetoothGattCharacteristic[] characteristics)
        {
            var service = new BluetoothGattService(uuid);
            foreach (var c in characteristics)
            {
                service.Characteristics.Add(c);
            }
            return service;
        }

        private static BluetoothGattCharacteristic Characteristic(UUID uuid, GattProperty properties, params UUID[] descriptors)
        {
            var characteristic = new BluetoothGattCharacteristic(uuid, properties);
            foreach (var d in descriptors)
            {
                characteristic.Descriptors.Add(new BluetoothGattDescriptor(d, characteristic));
            }
            return characteristic;
        }

        public void Attach(BluetoothGatt gatt)
        {
            lock (_sync)
            {
                _clients.Add(gatt);
            }
        }

        public void Detach(BluetoothGatt gatt)
        {
            TcpClient optical = null;
            bool last;
            lock (_sync)
            {
                _clients.Remove(gatt);
                last = _clients.Count == 0;
                if (last)
                {
                    optical = _optical;
                    _optical = null;
                }
            }
            optical?.Close();
            if (!last)
            {
                return;
            }
            // With the link down a download not finished is dropped and the probe restarts: into its download mode if
            // that was asked for, else into its serial mode (on the image it runs).
            _oad.Abort();
            lock (_sync)
            {
                _downloadMode = _restartIntoDownloadMode ?? false;
                _restartIntoDownloadMode = null;
            }
        }

        public byte[] Read(UUID uuid)
        {
            lock (_sync)
            {
                return _values.TryGetValue(uuid.ToString(), out byte[] v) ? (byte[])v.Clone() : null;
            }
        }

        /// <summary>Takes a written value; an answer the probe notifies is left in <paramref name="answer"/>.</summary>
        public GattStatus Write(BluetoothGatt from, UUID uuid, byte[] value, out Action answer)
        {
            answer = null;
            if (uuid.Equals(Tx))
            {
                return SendToFarEnd(value) ? GattStatus.Success : GattStatus.Failure;
            }
            if (uuid.Equals(OadImageIdentify) || uuid.Equals(OadImageBlock) || uuid.Equals(OadExtendedControl) || uuid.Equals(OadStartOrReset))
            {
                return _oad.Write(uuid, value, out answer);
            }
            lock (_sync)
            {
                if (!_values.ContainsKey(uuid.ToString()) || uuid.Equals(FirmwareVersion) || uuid.Equals(BatteryLevel))
                {
                    return GattStatus.WriteNotPermitted;
                }
                _values[uuid.ToString()] = (byte[])value.Clone();
            }
            bool lineSetting = uuid.Equals(Baud) || uuid.Equals(DataBits) || uuid.Equals(ParityBit) || uuid.Equals(StopBits);
            return !lineSetting || SendToFarEnd(new byte[0]) ? GattStatus.Success : GattStatus.Failure;
        }

        /// <summary>
        /// The optical probe's command frames (FE FE 42 4C 55 45 30 38 4E 31 cmd FF) for the line settings not yet passed
        /// on over the current optical connection: speed 0x30..0x36 for 300..19200 baud, framing 0x40..0x44 for 7E1, 8N1, 8E1,
        /// 8O1, 8N2. The baud characteristic holds one byte of slow mode (1: 9600, 0: 19200) or the baud rate in four
        /// bytes; parity is 0 none, 1 odd, 2 even, 3 mark, 4 space; stop bits 1 or 2. Settings the optical side has no command for are kept only.
        /// </summary>
        private byte[] LineSettingCommands()
        {
            byte[] baud = _values[Baud.ToString()];
            int speed = baud.Length >= 4 ? BitConverter.ToInt32(baud, 0) : baud.Length == 1 ? (baud[0] != 0 ? 9600 : 19200) : 0;
            string framing = _values[DataBits.ToString()][0].ToString() + (_values[ParityBit.ToString()][0] < 5 ? "NOEMS"[_values[ParityBit.ToString()][0]] : '?') + _values[StopBits.ToString()][0];
            var commands = new List<byte>();
            // Called under _sync.
            int speedCode = Array.IndexOf(new[] { 300, 600, 1200, 2400, 4800, 9600, 19200 }, speed);
            if (speed != _toldSpeed && speedCode >= 0)
            {
                commands.AddRange(ProbeCommand((byte)(0x30 + speedCode)));
                _toldSpeed = speed;
            }
            int framingCode = Array.IndexOf(new[] { "7E1", "8N1", "8E1", "8O1", "8N2" }, framing);
            if (framing != _toldFraming && framingCode >= 0)
            {
                commands.AddRange(ProbeCommand((byte)(0x40 + framingCode)));
                _toldFraming = framing;
            }
            return commands.ToArray();
        }

        private static byte[] ProbeCommand(byte code) => new byte[] { 0xFE, 0xFE, 0x42, 0x4C, 0x55, 0x45, 0x30, 0x38, 0x4E, 0x31, code, 0xFF };

        /// <summary>Notifies every connected client (each one delivers only if it enabled the notification).</summary>
        public void Notify(UUID uuid, byte[] value)
        {
            BluetoothGatt[] clients;
            lock (_sync)
            {
                clients = _clients.ToArray();
            }
            foreach (var client in clients)
            {
                // A notification carries at most MTU - 3 bytes.
                int size = client.Mtu - 3;
                for (int offset = 0; offset < value.Length; offset += size)
                {
                    client.Notify(uuid, value.Skip(offset).Take(size).ToArray());
                }
            }
        }

        /// <summary>
        /// The optical side: bytes go to the far end, after the line settings it has not been told yet; a reader thread
        /// notifies RX with what comes back.
        /// </summary>
        private bool SendToFarEnd(byte[] data)
        {
            TcpClient optical;
            lock (_sync)
            {
                if (_optical == null)
                {
                    if (string.IsNullOrEmpty(_farEnd))
                    {
                        // No meter in front of the probe: the light goes nowhere.
                        return true;
                    }
                    int colon = _farEnd.LastIndexOf(':');
                    try
                    {
                        _optical = new TcpClient();
                        _optical.Connect(_farEnd.Substring(0, colon), int.Parse(_farEnd.Substring(colon + 1)));
                        _optical.NoDelay = true;
                    }
                    catch (SocketException)
                    {
                        _optical = null;
                        return true;
                    }
                    var started = _optical;
                    var reader = new Thread(() => ReadFarEnd(started)) { IsBackground = true, Name = "GATT probe optical reader" };
                    reader.Start();
                    _toldSpeed = null;
                    _toldFraming = null;
                }
                optical = _optical;
                data = LineSettingCommands().Concat(data).ToArray();
            }
            if (data.Length == 0)
            {
                return true;
            }
            try
            {
                optical.GetStream().Write(data, 0, data.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void ReadFarEnd(TcpClient optical)
        {
            var buffer = new byte[4096];
            try
            {
                var stream = optical.GetStream();
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    Notify(Rx, buffer.Take(n).ToArray());
                }
            }
            catch (Exception)
            {
                // The connection was closed.
            }
            lock (_sync)
            {
                if (_optical == optical)
                {
                    _optical = null;
                }
            }
        }
    }
}
