// Stand-in for classic Bluetooth RFCOMM sockets of Mono.Android (BluetoothDevice.CreateRfcommSocketToServiceRecord,
// BluetoothSocket) and the Java stream plumbing under them (Java.IO.InputStream, Android.Runtime.InputStreamInvoker
// and OutputStreamInvoker, System.IO.AndroidExtensions.IsDataAvailable). A socket to a device of the devices file
// is a TCP connection to that device's far end (loopback host:port where the meter stand-in listens).
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using AndroidStandIn;

namespace Android.Bluetooth
{
    public sealed partial class BluetoothDevice
    {
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid)
        {
            return new BluetoothSocket(this, uuid);
        }
    }

    public sealed partial class BluetoothSocket : Java.Lang.Object
    {
        /// <summary>What Android says when an RFCOMM connection cannot be made or breaks.</summary>
        internal const string ConnectFailed = "read failed, socket might closed or timeout, read ret: -1";

        private readonly object _sync = new object();
        private TcpClient _client;
        private Stream _input;
        private Stream _output;
        private bool _closed;

        internal BluetoothSocket(BluetoothDevice device, Java.Util.UUID uuid)
        {
            RemoteDevice = device;
            Uuid = uuid;
        }

        public BluetoothDevice RemoteDevice { get; }

        internal Java.Util.UUID Uuid { get; }

        public bool IsConnected
        {
            get
            {
                lock (_sync)
                {
                    return _client != null && !_closed && _client.Connected;
                }
            }
        }

        /// <summary>Connects to the device's far end; throws Java.IO.IOException when the device is not near or does not answer.</summary>
        public void Connect()
        {
            lock (_sync)
            {
                if (_closed)
                {
                    throw new Java.IO.IOException("socket closed");
                }
                if (_client != null)
                {
                    throw new Java.IO.IOException("already connected");
                }
            }
            // The device must be near the phone now (its line in the devices file) and have a far end.
            var near = Neighbourhood.Bluetooth().FirstOrDefault(d => string.Equals(d.Address, RemoteDevice.Address, StringComparison.OrdinalIgnoreCase));
            string farEnd = near?.FarEnd;
            if (string.IsNullOrEmpty(farEnd))
            {
                throw new Java.IO.IOException(ConnectFailed);
            }
            int colon = farEnd.LastIndexOf(':');
            var client = new TcpClient();
            try
            {
                client.Connect(farEnd.Substring(0, colon), int.Parse(farEnd.Substring(colon + 1)));
                client.NoDelay = true;
            }
            catch (SocketException e)
            {
                client.Dispose();
                throw new Java.IO.IOException(ConnectFailed, e);
            }
            lock (_sync)
            {
                _client = client;
                _input = new Android.Runtime.InputStreamInvoker(new SocketInputStream(client));
                _output = new Android.Runtime.OutputStreamInvoker(client.GetStream());
            }
        }

        public Stream InputStream
        {
            get { lock (_sync) { return _input ?? throw new Java.IO.IOException("socket not connected"); } }
        }

        public Stream OutputStream
        {
            get { lock (_sync) { return _output ?? throw new Java.IO.IOException("socket not connected"); } }
        }

        public void Close()
        {
            TcpClient client;
            lock (_sync)
            {
                _closed = true;
                client = _client;
            }
            client?.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }

        /// <summary>The Java input stream of a connected socket.</summary>
        private sealed class SocketInputStream : Java.IO.InputStream
        {
            private readonly TcpClient _client;

            public SocketInputStream(TcpClient client)
            {
                _client = client;
            }

            public override int Available()
            {
                try
                {
                    return _client.Available;
                }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
                {
                    throw new Java.IO.IOException(ConnectFailed, e);
                }
            }

            public override int Read(byte[] b, int off, int len)
            {
                try
                {
                    int n = _client.GetStream().Read(b, off, len);
                    return n == 0 && len > 0 ? -1 : n;
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    throw new Java.IO.IOException(ConnectFailed, e);
                }
            }

            public override void Close()
            {
                _client.Close();
            }
        }
    }
}

namespace Java.IO
{
    public abstract partial class InputStream : Java.Lang.Object
    {
        /// <summary>Bytes that can be read now without blocking.</summary>
        public virtual int Available() => 0;

        /// <summary>Reads up to len bytes, blocking until at least one arrives; -1 at the end of the stream.</summary>
        public abstract int Read(byte[] b, int off, int len);

        public virtual void Close()
        {
        }
    }
}

namespace Android.Runtime
{
    /// <summary>A System.IO.Stream over a Java.IO.InputStream, as Mono.Android hands Java input streams to .NET code.</summary>
    public partial class InputStreamInvoker : Stream
    {
        public InputStreamInvoker(Java.IO.InputStream stream)
        {
            BaseInputStream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        public Java.IO.InputStream BaseInputStream { get; }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = BaseInputStream.Read(buffer, offset, count);
            return n < 0 ? 0 : n;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override void Close()
        {
            BaseInputStream.Close();
            base.Close();
        }
    }

    /// <summary>A System.IO.Stream that writes to the Java output side of a connection.</summary>
    public partial class OutputStreamInvoker : Stream
    {
        private readonly Stream _stream;

        /// <summary>
        /// This stub takes a .NET stream and writes straight to it, unlike Mono.Android's
        /// OutputStreamInvoker, which wraps a Java.IO.OutputStream and hands each write to it.
        /// </summary>
        internal OutputStreamInvoker(Stream stream)
        {
            _stream = stream;
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            try
            {
                _stream.Write(buffer, offset, count);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                throw new Java.IO.IOException("Broken pipe", e);
            }
        }

        public override void Flush() => _stream.Flush();

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        /// <summary>
        /// Closing here leaves the wrapped stream open, unlike Mono.Android's OutputStreamInvoker,
        /// which also closes the Java output stream under it. The socket's own Close still ends the
        /// TCP connection.
        /// </summary>
        public override void Close()
        {
            base.Close();
        }
    }
}

namespace System.IO
{
    public static partial class AndroidExtensions
    {
        /// <summary>True when the Java stream under this stream has bytes to read now.</summary>
        public static bool IsDataAvailable(this Stream stream)
        {
            if (stream is Android.Runtime.InputStreamInvoker invoker)
            {
                return invoker.BaseInputStream.Available() > 0;
            }
            throw new NotSupportedException("The stream wraps no Java input stream.");
        }
    }
}
