/*
 * Drives SerialCommunicationPort on one pty end against a System.IO.Ports.SerialPort peer on the
 * other. Each test gets a new PtyPair and peer, and Dispose closes the peer before killing socat.
 * The tests cover reading a fixed count, reading a whole burst, timeouts, discarding stale input
 * on write, changing a parameter on an open port, and the messages of failed operations.
 */
using System;
using System.IO.Ports;
using System.Threading;
using ElneLio.Communication;
using ElneLio.Communication.Serial;

namespace ElneLio.Tests
{
    /// <summary>
    /// Job: talk over a serial port (SerialCommunicationPort on a pty linked by socat to a peer).
    /// </summary>
    public sealed class SerialPortTalkTests : IDisposable
    {
        private readonly PtyPair _pty = new PtyPair();
        private readonly SerialPort _peer;

        public SerialPortTalkTests()
        {
            // A 2000 ms timeout makes PeerRead throw TimeoutException instead of hanging when the
            // port never writes.
            _peer = new SerialPort(_pty.PeerName, 9600) { DtrEnable = false, RtsEnable = false, ReadTimeout = 2000 };
            _peer.Open();
        }

        public void Dispose()
        {
            _peer.Close();
            _pty.Dispose();
        }

        /// <summary>
        /// By default the read timeout is 500 ms and the gap that ends a burst is 100 ms.
        /// </summary>
        private SerialCommunicationPort OpenPort(int readTimeout = 500, int readIntervalTimeout = 100)
        {
            var parameters = new SerialCommunicationPortParameters
            {
                PortName = _pty.PortName,
                BaudRate = 9600,
                DtrEnable = false,
                RtsEnable = false,
                ReadTimeout = readTimeout,
                ReadIntervalTimeout = readIntervalTimeout
            };
            var port = new SerialCommunicationPort(parameters);
            port.Open();
            return port;
        }

        /// <summary>
        /// SerialPort.Read may return fewer bytes than asked, so the loop keeps reading until count
        /// bytes have arrived.
        /// </summary>
        private byte[] PeerRead(int count)
        {
            var buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                offset += _peer.Read(buffer, offset, count - offset);
            }
            return buffer;
        }

        /// <summary>
        /// Polls at most 500 times at 20 ms, about ten seconds. It returns quietly even if the
        /// count is never reached, leaving the caller's assertion to fail.
        /// </summary>
        private static void WaitForAvailable(SerialCommunicationPort port, int count)
        {
            for (int i = 0; i < 500 && port.NumberOfAvailableBytes() < count; i++)
            {
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void Port_writes_reads_a_count_and_a_burst_times_out_and_closes()
        {
            var port = OpenPort();
            Assert.True(port.IsOpened());
            Assert.Equal(_pty.PortName, port.Name);

            port.Write(new byte[] { 0x7E, 0xA0, 0x07 });
            Assert.Equal(new byte[] { 0x7E, 0xA0, 0x07 }, PeerRead(3));

            _peer.Write(new byte[] { 1, 2, 3, 4, 5, 6 }, 0, 6);
            // Read(count) returns exactly count bytes and leaves the rest pending: of 6 bytes, 4
            // come now and 2 on the next call.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, port.Read(4));
            Assert.Equal(new byte[] { 5, 6 }, port.Read(2));

            // A burst sent in pieces with short gaps comes back as one answer.
            var sender = new Thread(() =>
            {
                _peer.Write(new byte[] { 0x10, 0x11 }, 0, 2);
                Thread.Sleep(30);
                _peer.Write(new byte[] { 0x12 }, 0, 1);
                Thread.Sleep(30);
                _peer.Write(new byte[] { 0x13, 0x14 }, 0, 2);
            });
            sender.Start();
            // Read() with no count gathers until a gap longer than the interval. The 30 ms gaps
            // are under 100 ms, so all five bytes arrive as one array.
            Assert.Equal(new byte[] { 0x10, 0x11, 0x12, 0x13, 0x14 }, port.Read());
            sender.Join();

            // Nothing more is sent, so Read() waits out the 500 ms read timeout and throws.
            Assert.Throws<TimeoutException>(() => port.Read());

            _peer.Write(new byte[] { 9, 9, 9 }, 0, 3);
            WaitForAvailable(port, 3);
            Assert.Equal(3, port.NumberOfAvailableBytes());
            // The three pending bytes are dropped.
            port.ClearBuffers();
            Assert.Equal(0, port.NumberOfAvailableBytes());

            port.Close();
            Assert.False(port.IsOpened());
            // A closed port reports zero available bytes rather than throwing.
            Assert.Equal(0, port.NumberOfAvailableBytes());
        }

        [Fact]
        public void Write_discards_stale_input_so_the_next_read_is_the_reply()
        {
            var port = OpenPort();
            _peer.Write(new byte[] { 0xEE, 0xEE }, 0, 2);
            WaitForAvailable(port, 2);
            Assert.Equal(2, port.NumberOfAvailableBytes());

            // Writing discards the pending 0xEE 0xEE, so the next Read() returns only the reply.
            port.Write(new byte[] { 0x01 });
            // Waiting for the peer to receive the request keeps the reply from being sent before
            // the write.
            PeerRead(1);
            _peer.Write(new byte[] { 0x02 }, 0, 1);

            Assert.Equal(new byte[] { 0x02 }, port.Read());
            port.Close();
        }

        [Fact]
        public void Read_of_a_count_times_out_when_too_few_bytes_come()
        {
            var port = OpenPort(readTimeout: 300, readIntervalTimeout: 20);
            _peer.Write(new byte[] { 1, 2 }, 0, 2);

            // Only 2 of the 5 bytes ever come, so the read fails after the 300 ms timeout.
            Assert.Throws<TimeoutException>(() => port.Read(5));
            port.Close();
        }

        [Fact]
        public void Read_restores_the_read_timeout_after_a_burst()
        {
            // The burst shortens the timeout to the interval; the next wait for an answer must
            // again last the full read timeout.
            var port = OpenPort(readTimeout: 1500, readIntervalTimeout: 50);
            // After this burst the port waits with the 50 ms interval. The reply below comes about
            // 400 ms later, so it is read only if the full 1500 ms timeout is back in force.
            _peer.Write(new byte[] { 1 }, 0, 1);
            Assert.Equal(new byte[] { 1 }, port.Read());

            var sender = new Thread(() =>
            {
                Thread.Sleep(400);
                _peer.Write(new byte[] { 2, 3 }, 0, 2);
            });
            sender.Start();
            Assert.Equal(new byte[] { 2, 3 }, port.Read());
            sender.Join();
            port.Close();
        }

        [Fact]
        public void Parameter_set_on_an_open_port_reaches_the_port()
        {
            var port = OpenPort();
            // The value is given as a string and is parsed and applied to the open port.
            port.SetCommunicationParameter(ParameterId.READ_TIMEOUT, "200");
            Assert.Equal(200, port.ReadTimeout);

            var started = DateTime.UtcNow;
            Assert.Throws<TimeoutException>(() => port.Read(1));
            // The bound is generous so that a slow machine does not fail the test.
            Assert.True(DateTime.UtcNow - started < TimeSpan.FromMilliseconds(1500));
            port.Close();
        }

        [Fact]
        public void Failures_are_reported_as_communication_port_exceptions()
        {
            var missing = new SerialCommunicationPort(new SerialCommunicationPortParameters
            {
                PortName = _pty.PortName + "-missing",
                DtrEnable = false,
                RtsEnable = false
            });
            // A path with no device behind it fails to open with a fixed message and keeps the
            // underlying error as the inner exception.
            var openError = Assert.Throws<CommunicationPortException>(() => missing.Open());
            Assert.NotNull(openError.InnerException);
            Assert.Equal("Unsuccessful port opening.", openError.Message);

            // This port is built from a name only and never opened, so writing fails.
            var notOpened = new SerialCommunicationPort(_pty.PortName);
            var writeError = Assert.Throws<CommunicationPortException>(() => notOpened.Write(new byte[] { 1 }));
            Assert.Equal("Unsuccessful data sending.", writeError.Message);
        }
    }
}
