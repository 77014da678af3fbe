using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Resources;
using System.Threading;
using AndroidStandIn;
using DlmsAPI;
using DlmsAPI.Client;
using DlmsAPI.TransportProtocol;
using ElneLio;
using ElneLio.Communication;
using ElneLio.Communication.Bluetooth;
using ElneLio.ForAndroid.Bluetooth;
using ElneLio.ForAndroid.Communication.Bluetooth.LowEnergyService;
using ElneLio.ForAndroid.Communication.Bluetooth.PluginSerialPortGattClient;
using Meter;

namespace ElneLioForAndroid.Tests
{
    /// <summary>The BLE optical probe of the stand-in phone, over Android's GATT and over Plugin.BluetoothLE, in front of the meter stand-in.</summary>
    [Collection("FarEnd")]
    public class ProbeJobsTests
    {
        /// <summary>
        /// Logical name of the token gateway object of class 115; method 1 enters a token and
        /// attribute 6 holds its status.
        /// </summary>
        private const string TokenGateway = "0.0.19.40.0.255";
        /// <summary>
        /// Not listed in the FarEnd devices file, so opening it fails as unreachable.
        /// </summary>
        private const string AbsentAddress = "00:1A:7D:DA:71:99";
        private readonly FarEnd _farEnd;

        public ProbeJobsTests(FarEnd farEnd)
        {
            _farEnd = farEnd;
        }

        /// <summary>
        /// MeterBaudRate is the optical speed the probe is set to when the port opens, later seen
        /// on OpticalProbe.BaudRate; ReadTimeout is in milliseconds.
        /// </summary>
        private static NonPairedBluetoothCommunicationPortXamarin ProbePort(string address, int meterBaudRate, int readTimeout = 3000)
        {
            var parameters = new BluetoothCommunicationPortParameters { Address = address, MeterBaudRate = meterBaudRate, MtuSize = 247, ReadTimeout = readTimeout };
            return new NonPairedBluetoothCommunicationPortXamarin(parameters, BluetoothManagerHelper.GetBluetoothManager(Android.App.Application.Context));
        }

        /// <summary>
        /// The association is the same one FarEnd.ReadMeterClock uses (managed client, low-level
        /// password, LN, HDLC client 1 and server 17), but carried by TransportProtocolHdlcOverBle.
        /// </summary>
        private static DlmsClient Client(ICommunicationPort port) => new DlmsClient(new CosemProtocol(new CosemProtocolParameters
        {
            Client = COSEM_CLIENT.MANAGED,
            PasswordType = PASSWORD_TYPE.LOW_LEVEL_SECURITY,
            Password = System.Text.Encoding.ASCII.GetBytes("12345678"),
            ContexType = COSEM_CONTEXT.LN
        }, new TransportProtocolHdlcOverBle(port, true, 1, 17)));

        /// <summary>The meter's clock as it answers it: an octet string of 12 bytes within a minute of now.</summary>
        private static void AssertClockRead(DlmsClient client)
        {
            CosemResult clock = client.ReadCosemAttribute("0.0.1.0.0.255", 8, 2);
            Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, clock.AccessResult);
            Assert.InRange(Axdr.ParseDateTime(Axdr.Read(clock.MemberValue).Bytes).Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }

        [Fact]
        public void Dlms_ThroughTheProbe_ReadsTheClockAndEntersAToken()
        {
            var port = ProbePort(FarEnd.MeterBleAddress, 19200);
            var client = Client(port);
            // A token in the meter stand-in's format: number, type and rate, two charges, check byte.
            byte[] token = { 201, 0x11, 0, 0, 0, 250, 0, 0, 0, 0, 0 };
            // The check byte is the low byte of the sum of the first ten bytes: 201 + 17 + 250 =
            // 468, and 468 - 256 = 212.
            token[10] = (byte)token.Take(10).Sum(b => b);

            client.Connect();
            AssertClockRead(client);
            CosemResult entered = client.InvokeCosemMethod(TokenGateway, 115, 1, Axdr.Octets(token));
            // The status is read after the invoke and before the disconnect, on the same
            // association.
            byte[] status = client.ReadCosemAttribute(TokenGateway, 115, 6).MemberValue;
            client.Disconnect();

            Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, entered.AccessResult);
            // token_status { enum 3: execution OK, ... }
            Assert.Equal(new byte[] { 0x02, 0x02, 0x16, 0x03 }, status.Take(4));
            // Disconnect also closes the BLE port.
            Assert.False(port.IsOpened());
        }

        [Fact]
        public void ProbePort_SlowModeFor9600_FastFor19200()
        {
            foreach (int baudRate in new[] { 9600, 19200 })
            {
                var port = ProbePort(FarEnd.MeterBleAddress, baudRate);
                port.Open();
                Assert.True(FarEnd.Eventually(() => _farEnd.Meter.Probe.BaudRate == baudRate), "optical speed " + _farEnd.Meter.Probe.BaudRate);
                port.Close();
            }
        }

        /// <summary>
        /// 4800 is refused with ArgumentOutOfRangeException; for the absent address the expected
        /// message is the localized unreachable text formatted with an empty argument.
        /// </summary>
        public static IEnumerable<object[]> RefusedOpens() => new[]
        {
            new object[] { FarEnd.MeterBleAddress, 4800, new ArgumentOutOfRangeException("meterBaudRate") },
            new object[] { AbsentAddress, 9600, new Exception(string.Format(new ResourceManager("ElneLio.ForAndroid.Properties.Messages", typeof(NativeBleServiceForNornelin).Assembly).GetString("msgBtDeviceUnreachable"), "")) }
        };

        [Theory]
        [MemberData(nameof(RefusedOpens))]
        public void ProbePort_RefusesOtherBaudRatesAndAbsentDevices(string address, int baudRate, Exception expected)
        {
            var port = ProbePort(address, baudRate);

            var failure = Assert.Throws<CommunicationPortException>(() => port.Open());

            // Exception instances never compare equal, so the inner exception's type and message
            // are compared instead.
            Assert.IsType(expected.GetType(), failure.InnerException);
            Assert.Equal(expected.Message, failure.InnerException.Message);
            Assert.False(port.IsOpened());
        }

        [Fact]
        public void ProbePort_SilentFarEnd_ResendsTheFirstFrameOnceThenTimesOut()
        {
            // An HDLC frame between two 7E flags; its control byte 93 is SNRM.
            byte[] snrm = { 0x7E, 0xA0, 0x07, 0x03, 0x21, 0x93, 0x0F, 0x01, 0x7E };
            var port = ProbePort(FarEnd.BleAddress, 9600, readTimeout: 500);
            // With Echo off, the listener records bytes without answering; TakeReceived discards
            // anything left over from earlier tests.
            _farEnd.Echo = false;
            _farEnd.TakeReceived();
            try
            {
                port.Open();
                port.Write(snrm);

                // The 500 ms read timeout keeps the wait short; the final check shows the frame
                // was sent exactly twice before the timeout.
                Assert.Throws<TimeoutException>(() => port.Read(3));
                port.Close();
            }
            finally
            {
                // Restored in finally so later tests on the shared fixture get their echoes again.
                _farEnd.Echo = true;
            }

            // After the probe's line setting commands (no flag byte in them).
            Assert.Equal(snrm.Concat(snrm), _farEnd.TakeReceived().SkipWhile(b => b != 0x7E));
        }

        [Fact]
        public void ProbeCommands_TellFirmwareAndBattery_KeepTheSleepDelay()
        {
            var port = ProbePort(FarEnd.MeterBleAddress, 9600);

            string firmware = port.CheckFirmware();
            string battery = port.CheckBatteryLevel();
            // The delay is read back after being set, to show the probe keeps it.
            int before = port.GetSleepDelay().Value;
            port.SetSleepDelay(before + 30);

            Assert.Equal("01.00.00", firmware);
            Assert.Equal("100%", battery);
            Assert.Equal(before + 30, port.GetSleepDelay());
            // The service as Android creates it, with no Bluetooth manager handed in.
            Assert.Equal("01.00.00", new NativeBleServiceForNornelin().CheckFirmware(FarEnd.MeterBleAddress));
        }

        /// <summary>The stand-in's Android log lines written on the thread that made it.</summary>
        private sealed class ThreadTrace : System.Diagnostics.TraceListener
        {
            /// <summary>
            /// Captures the id of the thread that builds the listener, so lines from other threads
            /// are not recorded.
            /// </summary>
            private readonly int _thread = Environment.CurrentManagedThreadId;

            public List<string> Lines { get; } = new List<string>();

            /// <summary>
            /// Only whole lines from WriteLine are kept.
            /// </summary>
            public override void Write(string message) { }

            public override void WriteLine(string message)
            {
                if (Environment.CurrentManagedThreadId == _thread) Lines.Add(message);
            }
        }

        [Fact]
        public void ProbeCommands_AfterTheDlmsLineWasClosed_CloseTheirOwnConnection()
        {
            // Opening and closing first leaves the DLMS line closed, so CheckFirmware has to open
            // and close a connection of its own.
            var port = ProbePort(FarEnd.MeterBleAddress, 9600);
            port.Open();
            port.Close();
            var trace = new ThreadTrace();
            // Trace.Listeners is process-wide, so the listener is removed in finally.
            System.Diagnostics.Trace.Listeners.Add(trace);
            try
            {
                Assert.Equal("01.00.00", port.CheckFirmware());
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(trace);
            }

            // The disconnect is confirmed to the firmware check's own callback, and the connection closed.
            Assert.Contains("D/NativeBleServiceForNornelin: BT after disconnected", trace.Lines);
        }

        /// <summary>Records what the update reports; asks to cancel once a given byte offset is reported.</summary>
        private sealed class Progress : IProgressReporter, IProgressCanceler
        {
            /// <summary>
            /// Byte offset at which a cancel is asked for; the default int.MaxValue never triggers
            /// one.
            /// </summary>
            private readonly int _cancelAt;
            private bool _cancel;

            public Progress(int cancelAt = int.MaxValue)
            {
                _cancelAt = cancelAt;
            }

            public List<string> Reports { get; } = new List<string>();

            public void Notify(string message) => Reports.Add(message);

            public void Notify(int percentage) => Reports.Add(percentage + "%");

            public void Notify(int percentage, string message) => Reports.Add(percentage + "% " + message);

            public void Notify(int itemId, int numberOfItems)
            {
                Reports.Add(itemId + "/" + numberOfItems);
                // Using |= keeps the request set once it has been raised.
                _cancel |= itemId >= _cancelAt;
            }

            public bool IsCancelationRequested() => _cancel;

            /// <summary>
            /// Recorded so the test can see when the update acted on the cancel.
            /// </summary>
            public void Cancel() => Reports.Add("cancel");
        }

        /// <summary>A firmware image of the length given, its length also in its header (offset 12).</summary>
        private static byte[] Image(int length, int seed)
        {
            var image = new byte[length];
            new Random(seed).NextBytes(image);
            // Four bytes of the length, in the machine's byte order, overwrite the random bytes at
            // offset 12.
            BitConverter.GetBytes(length).CopyTo(image, 12);
            return image;
        }

        [Fact]
        public void FirmwareUpdate_SendsTheImageBlockByBlockThroughOad()
        {
            byte[] image = Image(1000, 1);
            var progress = new Progress();

            bool updated = ProbePort(FarEnd.BleAddress, 9600).UpdateFirmware(image, progress, progress);

            Assert.True(updated);
            // Offsets step by 240: 1000 bytes make five blocks, with the last one only 40 bytes
            // long.
            Assert.Equal(new[] { "0%", "0/1000", "240/1000", "480/1000", "720/1000", "960/1000" }, progress.Reports);
            Assert.Equal(image, BleProbes.Image(FarEnd.BleAddress));
        }

        [Fact]
        public void FirmwareUpdate_Cancelled_StopsAndTheProbeKeepsItsImage()
        {
            byte[] running = BleProbes.Image(FarEnd.BleAddress);
            // The flag is raised when offset 480 is reported, so the 720 block is never sent and
            // "cancel" follows.
            var progress = new Progress(cancelAt: 480);
            var port = ProbePort(FarEnd.BleAddress, 9600);

            bool updated = port.UpdateFirmware(Image(1000, 2), progress, progress);

            Assert.False(updated);
            Assert.Equal(new[] { "0%", "0/1000", "240/1000", "480/1000", "cancel" }, progress.Reports);
            Assert.Equal(running, BleProbes.Image(FarEnd.BleAddress));
            // Back in its serial mode on its old image.
            Assert.Equal("01.00.00", port.CheckFirmware());
        }

        [Fact]
        public void FirmwareUpdate_ImageLargerThanTheProbeTakes_IsRefusedAndTheProbeKeepsItsImage()
        {
            byte[] running = BleProbes.Image(FarEnd.BleAddress);
            var progress = new Progress();
            var port = ProbePort(FarEnd.BleAddress, 9600);

            // A 60 KiB image is refused with OAD_AUTH_FAIL before any progress is reported.
            var refused = Assert.Throws<System.IO.InvalidDataException>(() => port.UpdateFirmware(Image(60 * 1024, 3), progress, progress));

            Assert.Equal("OAD_AUTH_FAIL", refused.Message);
            Assert.Empty(progress.Reports);
            Assert.Equal(running, BleProbes.Image(FarEnd.BleAddress));
            Assert.Equal("01.00.00", port.CheckFirmware());
        }

        [Fact]
        public void Dlms_ThroughPluginBluetoothLE_SetsTheLineOnTheProbeAndReadsTheClock()
        {
            // The framing 8N2 is given through DataBits, Parity and StopBits.
            var port = new BluetoothCommunicationPortPluginSpc(new BluetoothCommunicationPortParameters
            {
                Address = FarEnd.MeterBleAddress, MeterBaudRate = 9600, MtuSize = 247, ReadTimeout = 3000,
                DataBits = 8, Parity = Parity.None, StopBits = StopBits.Two
            });
            var client = Client(port);

            client.Connect();
            // Connecting sets the probe to the configured 9600 baud and 8N2 framing.
            Assert.True(FarEnd.Eventually(() => _farEnd.Meter.Probe.BaudRate == 9600 && _farEnd.Meter.Probe.Framing == "8N2"));
            port.SetCommunicationParameter(ParameterId.BAUD_RATE, "19200");
            port.SetCommunicationParameter(ParameterId.STOP_BITS, "One");
            port.SetCommunicationParameter(ParameterId.DATA_BITS, "7");
            port.SetCommunicationParameter(ParameterId.PARITY, "Even");
            // After all four parameter changes, the probe must show 19200 baud and 7E1 framing,
            // and the clock is then read on the changed line.
            Assert.True(FarEnd.Eventually(() => _farEnd.Meter.Probe.BaudRate == 19200 && _farEnd.Meter.Probe.Framing == "7E1"));
            AssertClockRead(client);
            client.Disconnect();

            // Disconnect also closes the port.
            Assert.False(port.IsOpened());
        }
    }
}
