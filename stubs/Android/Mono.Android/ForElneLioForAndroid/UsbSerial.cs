// Stand-in for USB serial on Android: Android.Hardware.Usb.UsbManager (the "usb" system service) and the
// UsbSerialForAndroid library (Hoho.Android.UsbSerial: Driver.IUsbSerialPort, Parity, StopBits and
// Util.SerialInputOutputManager) that ElneLio.ForAndroid drives. A USB serial adapter plugged into the phone is a
// `usb | name | far end host:port` line of the devices file; its serial line is a TCP connection to that far end.
using System;
using System.Linq;
using System.Net.Sockets;
using AndroidStandIn;

namespace Android.Hardware.Usb
{
    public partial class UsbManager : Java.Lang.Object
    {
        internal UsbManager()
        {
        }

        /// <summary>Far end (host:port) of the USB serial device of that name plugged in now; null when it is not.</summary>
        internal string FarEnd(string deviceName)
        {
            if (Neighbourhood.File == null)
            {
                Neighbourhood.File = Neighbourhood.FindDefault();
            }
            var line = Neighbourhood.Lines("usb").FirstOrDefault(f => f.Length >= 2 && f[0] == deviceName);
            return line == null || line[1].Length == 0 || line[1] == "-" ? null : line[1];
        }
    }
}

namespace AndroidStandIn
{
    public static partial class Phone
    {
        static partial void MoreSystemService(string name, ref Java.Lang.Object service)
        {
            if (name == Android.Content.Context.UsbService)
            {
                service = new Android.Hardware.Usb.UsbManager();
            }
        }
    }
}

namespace Hoho.Android.UsbSerial.Driver
{
    public enum Parity
    {
        NotSet = -1,
        None = 0,
        Odd = 1,
        Even = 2,
        Mark = 3,
        Space = 4
    }

    public enum StopBits
    {
        NotSet = -1,
        One = 1,
        Two = 2,
        OnePointFive = 3
    }

    /// <summary>A serial port of a USB serial device.</summary>
    public partial interface IUsbSerialPort
    {
        /// <summary>Name of the USB device the port belongs to.</summary>
        string DeviceName { get; }
    }

    /// <summary>The (only) serial port of a USB serial device plugged into the phone, named as in the devices file.</summary>
    public partial class UsbSerialPort : IUsbSerialPort
    {
        public UsbSerialPort(string deviceName)
        {
            DeviceName = deviceName;
        }

        public string DeviceName { get; }
    }
}

namespace Hoho.Android.UsbSerial.Util
{
    using Hoho.Android.UsbSerial.Driver;

    /// <summary>
    /// Opens a USB serial port with the line settings given and reads and writes it synchronously. The line itself is
    /// the TCP connection to the device's far end; bytes that arrive are kept until read.
    /// </summary>
    public partial class SerialInputOutputManager : IDisposable
    {
        private readonly IUsbSerialPort _port;
        private readonly object _sync = new object();
        private TcpClient _line;

        public SerialInputOutputManager(IUsbSerialPort port)
        {
            _port = port;
        }

        public int BaudRate { get; set; } = 9600;
        public int DataBits { get; set; } = 8;
        public Parity Parity { get; set; } = Parity.None;
        public StopBits StopBits { get; set; } = StopBits.One;

        /// <summary>Milliseconds a read waits for the first byte (0 or less: forever).</summary>
        public int ReadTimeout { get; set; }

        public bool IsOpen
        {
            get { lock (_sync) { return _line != null; } }
        }

        /// <summary>Opens the port; Java.IO.IOException when the device is not plugged in or its line does not answer.</summary>
        public void Open(global::Android.Hardware.Usb.UsbManager usbManager, int bufferSize = 4096)
        {
            lock (_sync)
            {
                if (_line != null)
                {
                    throw new InvalidOperationException("Already open");
                }
                if (usbManager == null || _port == null)
                {
                    throw new Java.IO.IOException("No USB device");
                }
                if (BaudRate <= 0 || DataBits < 5 || DataBits > 8 || Parity == Parity.NotSet || StopBits == StopBits.NotSet)
                {
                    throw new Java.IO.IOException("Invalid line settings: " + BaudRate + " " + DataBits + " " + Parity + " " + StopBits);
                }
                string farEnd = usbManager.FarEnd(_port.DeviceName);
                if (farEnd == null)
                {
                    throw new Java.IO.IOException("USB device " + _port.DeviceName + " is not attached");
                }
                int colon = farEnd.LastIndexOf(':');
                var line = new TcpClient();
                try
                {
                    line.Connect(farEnd.Substring(0, colon), int.Parse(farEnd.Substring(colon + 1)));
                    line.NoDelay = true;
                    line.ReceiveBufferSize = Math.Max(bufferSize, 1);
                }
                catch (SocketException e)
                {
                    line.Dispose();
                    throw new Java.IO.IOException("Cannot open USB device " + _port.DeviceName, e);
                }
                _line = line;
            }
        }

        public void Close()
        {
            TcpClient line;
            lock (_sync)
            {
                line = _line;
                _line = null;
            }
            line?.Close();
        }

        public void WriteSync(byte[] data)
        {
            Line().GetStream().Write(data, 0, data.Length);
        }

        /// <summary>Reads what arrived, waiting up to ReadTimeout for the first byte.</summary>
        public int ReadSync(byte[] buffer, int offset, int count)
        {
            return ReadSync(buffer, offset, count, ReadTimeout);
        }

        /// <summary>Reads what arrived (at most count bytes), waiting up to timeout ms for the first; TimeoutException when none came.</summary>
        public int ReadSync(byte[] buffer, int offset, int count, int timeout)
        {
            var line = Line();
            if (count == 0)
            {
                return 0;
            }
            line.ReceiveTimeout = timeout > 0 ? timeout : 0;
            try
            {
                int n = line.GetStream().Read(buffer, offset, count);
                if (n == 0)
                {
                    throw new Java.IO.IOException("USB device detached");
                }
                return n;
            }
            catch (System.IO.IOException e) when (e.InnerException is SocketException s && s.SocketErrorCode == SocketError.TimedOut)
            {
                throw new TimeoutException("No data within " + timeout + " ms", e);
            }
        }

        private TcpClient Line()
        {
            lock (_sync)
            {
                return _line ?? throw new Java.IO.IOException("Port not open");
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
