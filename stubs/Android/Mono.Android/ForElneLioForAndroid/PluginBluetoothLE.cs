// Stand-in for the Plugin.BluetoothLE 6.x library (CrossBleAdapter, IAdapter, IDevice, IGattCharacteristic,
// IGattDescriptor, their GATT results and extension methods) that ElneLio.ForAndroid's PluginSerialPortGattClient
// uses. It works over the stand-in's Android GATT client (BluetoothGatt with the probe of the devices file), as the
// real plugin works over Android's: known devices by the MAC-derived Guid 00000000-0000-0000-0000-AABBCCDDEEFF,
// connection, service and descriptor discovery, reads, writes, notifications and MTU requests, each answered as an
// observable that emits on another thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Bluetooth;

namespace Plugin.BluetoothLE
{
    public static class CrossBleAdapter
    {
        private static IAdapter _current;

        /// <summary>The phone's Bluetooth LE adapter.</summary>
        public static IAdapter Current
        {
            get => _current ?? (_current = new StandInAdapter());
            set => _current = value;
        }
    }

    public interface IAdapter
    {
        /// <summary>The device with that id (emitted once) when it is near the phone; nothing when it is not.</summary>
        IObservable<IDevice> GetKnownDevice(Guid deviceId);
    }

    public enum ConnectionStatus
    {
        Disconnected = 0,
        Disconnecting = 1,
        Connected = 2,
        Connecting = 3
    }

    public interface IDevice
    {
        ConnectionStatus Status { get; }
        int MtuSize { get; }
        void Connect();
        void CancelConnection();
        IObservable<ConnectionStatus> WhenStatusChanged();
        IObservable<int> RequestMtu(int size);
        IObservable<int> WhenMtuChanged();
        IObservable<IGattCharacteristic> GetCharacteristicsForService(Guid serviceUuid);
    }

    /// <summary>
    /// Only three property bits are named in this stub, while the plugin's enum also names Read,
    /// Notify, Broadcast and others. A characteristic's other bits still pass through the cast in
    /// Properties, unnamed, so a test like CanIndicate works only on the three named here.
    /// </summary>
    [Flags]
    public enum CharacteristicProperties
    {
        WriteWithoutResponse = 4,
        Write = 8,
        Indicate = 32
    }

    public interface IGattCharacteristic
    {
        Guid Uuid { get; }
        CharacteristicProperties Properties { get; }
        byte[] Value { get; }
        bool IsNotifying { get; }
        IObservable<IGattDescriptor> DiscoverDescriptors();
        IObservable<CharacteristicGattResult> EnableNotifications(bool useIndicationsIfAvailable = false);
        IObservable<CharacteristicGattResult> WhenNotificationReceived();
        IObservable<CharacteristicGattResult> Write(byte[] value);
        IObservable<CharacteristicGattResult> WriteWithoutResponse(byte[] value);
    }

    public interface IGattDescriptor
    {
        Guid Uuid { get; }
        string Description { get; }
        IObservable<DescriptorGattResult> Read();
    }

    public class CharacteristicGattResult
    {
        public CharacteristicGattResult(IGattCharacteristic characteristic, byte[] data)
        {
            Characteristic = characteristic;
            Data = data;
        }

        public IGattCharacteristic Characteristic { get; }
        public byte[] Data { get; }
    }

    public class DescriptorGattResult
    {
        public DescriptorGattResult(IGattDescriptor descriptor, byte[] data)
        {
            Descriptor = descriptor;
            Data = data;
        }

        public IGattDescriptor Descriptor { get; }
        public byte[] Data { get; }
    }

    public static class Extensions
    {
        /// <summary>Connects and emits the device once it is connected (its services discovered).</summary>
        public static IObservable<IDevice> ConnectWait(this IDevice device)
        {
            return Observable.Create<IDevice>(observer =>
            {
                var alreadyConnected = new Subject<IDevice>();
                var subscription = device.WhenStatusChanged()
                    .Where(status => status == ConnectionStatus.Connected)
                    .Select(status => device)
                    .Merge(alreadyConnected)
                    .Take(1)
                    .Subscribe(observer);
                if (device.Status != ConnectionStatus.Connected)
                {
                    device.Connect();
                }
                else
                {
                    StandInRx.Later.Schedule(() => alreadyConnected.OnNext(device));
                }
                return subscription;
            });
        }

        /// <summary>Emits the device each time it becomes disconnected.</summary>
        public static IObservable<IDevice> WhenDisconnected(this IDevice device) =>
            device.WhenStatusChanged().Where(status => status == ConnectionStatus.Disconnected).Select(status => device);

        /// <summary>Android 5 and later can request a larger MTU.</summary>
        public static bool IsMtuRequestAvailable(this IDevice device) => true;

        public static bool CanIndicate(this IGattCharacteristic characteristic) =>
            (characteristic.Properties & CharacteristicProperties.Indicate) != 0;

        public static bool CanWriteWithResponse(this IGattCharacteristic characteristic) =>
            (characteristic.Properties & CharacteristicProperties.Write) != 0;

        public static bool CanWriteWithoutResponse(this IGattCharacteristic characteristic) =>
            (characteristic.Properties & CharacteristicProperties.WriteWithoutResponse) != 0;
    }

    /// <summary>Each answer is emitted on a thread of its own, as the plugin's come from Android's binder threads.</summary>
    internal static class StandInRx
    {
        public static readonly IScheduler Later = NewThreadScheduler.Default;

        /// <summary>Subscribing runs the body on another thread; what it throws goes to OnError.</summary>
        public static IObservable<T> Async<T>(Func<IObservable<T>> body) => Observable.Defer(body).SubscribeOn(Later);

        public static IDisposable FailLater<T>(this IObserver<T> observer, string message) =>
            Observable.Throw<T>(new InvalidOperationException(message), Later).Subscribe(observer);
    }

    internal sealed class StandInAdapter : IAdapter
    {
        private readonly Dictionary<string, StandInDevice> _devices = new Dictionary<string, StandInDevice>();

        public IObservable<IDevice> GetKnownDevice(Guid deviceId)
        {
            return StandInRx.Async(() =>
            {
                string hex = deviceId.ToString("N").Substring(20).ToUpperInvariant();
                string address = string.Join(":", Enumerable.Range(0, 6).Select(i => hex.Substring(i * 2, 2)));
                if (AndroidStandIn.Neighbourhood.File == null)
                {
                    AndroidStandIn.Neighbourhood.File = AndroidStandIn.Neighbourhood.FindDefault();
                }
                var device = AndroidStandIn.Neighbourhood.Bluetooth().FirstOrDefault(d => d.Address == address);
                if (device != null)
                {
                    StandInDevice known;
                    lock (_devices)
                    {
                        if (!_devices.TryGetValue(address, out known))
                        {
                            known = new StandInDevice(device);
                            _devices[address] = known;
                        }
                    }
                    return Observable.Return<IDevice>(known);
                }
                return Observable.Empty<IDevice>();
            });
        }
    }

    internal sealed class StandInDevice : BluetoothGattCallback, IDevice
    {
        private readonly BluetoothDevice _device;
        private readonly object _sync = new object();
        private readonly Subject<ConnectionStatus> _status = new Subject<ConnectionStatus>();
        private readonly Subject<int> _mtuChanged = new Subject<int>();
        private readonly Dictionary<BluetoothGattCharacteristic, StandInCharacteristic> _characteristics =
            new Dictionary<BluetoothGattCharacteristic, StandInCharacteristic>();
        private BluetoothGatt _gatt;
        private ConnectionStatus _state = ConnectionStatus.Disconnected;

        public StandInDevice(BluetoothDevice device)
        {
            _device = device;
        }

        public ConnectionStatus Status
        {
            get { lock (_sync) { return _state; } }
        }

        public int MtuSize
        {
            get { lock (_sync) { return _gatt?.Mtu ?? BluetoothGatt.DefaultMtu; } }
        }

        internal BluetoothGatt Gatt
        {
            get { lock (_sync) { return _gatt; } }
        }

        private void SetStatus(ConnectionStatus status)
        {
            lock (_sync)
            {
                _state = status;
            }
            _status.OnNext(status);
        }

        public void Connect()
        {
            lock (_sync)
            {
                if (_gatt != null)
                {
                    return;
                }
                _state = ConnectionStatus.Connecting;
                _gatt = _device.ConnectGatt(Android.App.Application.Context, false, this);
            }
            _status.OnNext(ConnectionStatus.Connecting);
        }

        public void CancelConnection()
        {
            BluetoothGatt gatt;
            lock (_sync)
            {
                gatt = _gatt;
            }
            if (gatt == null)
            {
                return;
            }
            SetStatus(ConnectionStatus.Disconnecting);
            gatt.Disconnect();
        }

        public IObservable<ConnectionStatus> WhenStatusChanged() => _status.AsObservable();

        public IObservable<int> WhenMtuChanged() => _mtuChanged.AsObservable();

        public IObservable<int> RequestMtu(int size)
        {
            return Observable.Create<int>(observer =>
            {
                var answer = _mtuChanged.Take(1).Subscribe(observer);
                if (Gatt == null || !Gatt.RequestMtu(size))
                {
                    answer.Dispose();
                    return observer.FailLater("MTU request failed");
                }
                return answer;
            });
        }

        public IObservable<IGattCharacteristic> GetCharacteristicsForService(Guid serviceUuid)
        {
            return StandInRx.Async(() =>
            {
                var gatt = Gatt ?? throw new InvalidOperationException("Not connected");
                var service = gatt.Services.FirstOrDefault(s => Guid.Parse(s.Uuid.ToString()) == serviceUuid);
                var characteristics = service?.Characteristics ?? Enumerable.Empty<BluetoothGattCharacteristic>();
                return characteristics.Select(c => (IGattCharacteristic)Wrap(c)).ToObservable();
            });
        }

        private StandInCharacteristic Wrap(BluetoothGattCharacteristic characteristic)
        {
            lock (_characteristics)
            {
                if (!_characteristics.TryGetValue(characteristic, out var wrapped))
                {
                    wrapped = new StandInCharacteristic(this, characteristic);
                    _characteristics[characteristic] = wrapped;
                }
                return wrapped;
            }
        }

        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            if (status == GattStatus.Success && newState == ProfileState.Connected)
            {
                // The plugin finds the services before it reports the connection.
                gatt.DiscoverServices();
                return;
            }
            lock (_sync)
            {
                if (_gatt == gatt)
                {
                    _gatt = null;
                }
            }
            lock (_characteristics)
            {
                _characteristics.Clear();
            }
            gatt.Close();
            SetStatus(ConnectionStatus.Disconnected);
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            SetStatus(status == GattStatus.Success ? ConnectionStatus.Connected : ConnectionStatus.Disconnected);
        }

        public override void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status)
        {
            _mtuChanged.OnNext(mtu);
        }

        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            Wrap(characteristic).Written(status);
        }

        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            Wrap(characteristic).Notified(characteristic.GetValue());
        }

        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
            Wrap(descriptor.Characteristic).DescriptorWritten(status);
        }
    }

    internal sealed class StandInCharacteristic : IGattCharacteristic
    {
        private readonly StandInDevice _device;
        private readonly BluetoothGattCharacteristic _characteristic;
        private readonly Subject<CharacteristicGattResult> _notifications = new Subject<CharacteristicGattResult>();
        private readonly Queue<Tuple<IObserver<CharacteristicGattResult>, byte[]>> _writes = new Queue<Tuple<IObserver<CharacteristicGattResult>, byte[]>>();
        private readonly Queue<IObserver<CharacteristicGattResult>> _enables = new Queue<IObserver<CharacteristicGattResult>>();
        private byte[] _value;

        public StandInCharacteristic(StandInDevice device, BluetoothGattCharacteristic characteristic)
        {
            _device = device;
            _characteristic = characteristic;
            Uuid = Guid.Parse(characteristic.Uuid.ToString());
        }

        public Guid Uuid { get; }

        public CharacteristicProperties Properties => (CharacteristicProperties)(int)_characteristic.Properties;

        public byte[] Value => _value;

        public bool IsNotifying { get; private set; }

        public IObservable<IGattDescriptor> DiscoverDescriptors()
        {
            return StandInRx.Async(() => _characteristic.Descriptors.Select(d => (IGattDescriptor)new StandInDescriptor(d)).ToObservable());
        }

        public IObservable<CharacteristicGattResult> EnableNotifications(bool useIndicationsIfAvailable = false)
        {
            return Observable.Create<CharacteristicGattResult>(observer =>
            {
                var gatt = _device.Gatt;
                var cccd = _characteristic.Descriptors.FirstOrDefault(d => d.Uuid.Equals(GattProbe.Cccd));
                if (gatt == null || cccd == null)
                {
                    return observer.FailLater("Notifications cannot be enabled");
                }
                bool indicate = useIndicationsIfAvailable && this.CanIndicate();
                cccd.SetValue((indicate ? BluetoothGattDescriptor.EnableIndicationValue : BluetoothGattDescriptor.EnableNotificationValue).ToArray());
                lock (_enables)
                {
                    _enables.Enqueue(observer);
                }
                gatt.SetCharacteristicNotification(_characteristic, true);
                gatt.WriteDescriptor(cccd);
                return Disposable.Empty;
            });
        }

        internal void DescriptorWritten(GattStatus status)
        {
            IObserver<CharacteristicGattResult> observer;
            lock (_enables)
            {
                observer = _enables.Count > 0 ? _enables.Dequeue() : null;
            }
            if (observer == null)
            {
                return;
            }
            if (status != GattStatus.Success)
            {
                observer.OnError(new InvalidOperationException("Descriptor write failed: " + status));
                return;
            }
            IsNotifying = true;
            observer.OnNext(new CharacteristicGattResult(this, null));
            observer.OnCompleted();
        }

        public IObservable<CharacteristicGattResult> WhenNotificationReceived() => _notifications.AsObservable();

        internal void Notified(byte[] value)
        {
            _value = value;
            _notifications.OnNext(new CharacteristicGattResult(this, value));
        }

        public IObservable<CharacteristicGattResult> Write(byte[] value) => WriteAs(value, GattWriteType.Default);

        public IObservable<CharacteristicGattResult> WriteWithoutResponse(byte[] value) => WriteAs(value, GattWriteType.NoResponse);

        private IObservable<CharacteristicGattResult> WriteAs(byte[] value, GattWriteType type)
        {
            return Observable.Create<CharacteristicGattResult>(observer =>
            {
                var gatt = _device.Gatt;
                lock (_writes)
                {
                    _writes.Enqueue(Tuple.Create(observer, value));
                    _characteristic.WriteType = type;
                    _characteristic.SetValue(value);
                    if (gatt != null && gatt.WriteCharacteristic(_characteristic))
                    {
                        return Disposable.Empty;
                    }
                    _writes.Dequeue();
                }
                return observer.FailLater("Write failed");
            });
        }

        internal void Written(GattStatus status)
        {
            Tuple<IObserver<CharacteristicGattResult>, byte[]> write;
            lock (_writes)
            {
                write = _writes.Count > 0 ? _writes.Dequeue() : null;
            }
            if (write == null)
            {
                return;
            }
            if (status != GattStatus.Success)
            {
                write.Item1.OnError(new InvalidOperationException("Write failed: " + status));
                return;
            }
            _value = write.Item2;
            write.Item1.OnNext(new CharacteristicGattResult(this, write.Item2));
            write.Item1.OnCompleted();
        }
    }

    internal sealed class StandInDescriptor : IGattDescriptor
    {
        private readonly BluetoothGattDescriptor _descriptor;

        public StandInDescriptor(BluetoothGattDescriptor descriptor)
        {
            _descriptor = descriptor;
            Uuid = Guid.Parse(descriptor.Uuid.ToString());
        }

        public Guid Uuid { get; }

        /// <summary>The name of the descriptor's kind, as the plugin gives it for the known ones.</summary>
        public string Description =>
            Uuid == Guid.Parse("00002902-0000-1000-8000-00805f9b34fb") ? "Client Characteristic Configuration"
            : Uuid == Guid.Parse("00002901-0000-1000-8000-00805f9b34fb") ? "Characteristic User Description"
            : null;

        /// <summary>The configuration a new connection starts with is 00 00 (nothing enabled).</summary>
        public IObservable<DescriptorGattResult> Read()
        {
            // This stub answers with the value the descriptor object already holds, or 00 00 when
            // it holds none, and sends no read request over GATT. The plugin instead reads the
            // descriptor from the remote device.
            return StandInRx.Async(() => Observable.Return(new DescriptorGattResult(this, _descriptor.GetValue() ?? new byte[] { 0, 0 })));
        }
    }
}
