using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using ElneLio.Communication;
using ElneLio.Communication.Bluetooth;
using ElneLio.ForAndroid;
using ElneLio.ForAndroid.Bluetooth;
using ElneLio.ForAndroid.Communication.Bluetooth;
using ElneLio.ForAndroid.Communication.Bluetooth.KmkOpto;
using ElneLio.ForAndroid.Communication.Serial;
using UsbSerialPort = Hoho.Android.UsbSerial.Driver.UsbSerialPort;

namespace ElneLioForAndroid.Tests
{
    [Collection("FarEnd")]
    public class PortJobsTests
    {
        /// <summary>
        /// xUnit hands every test the single FarEnd shared by the collection.
        /// </summary>
        private readonly FarEnd _farEnd;

        /// <summary>
        /// Runs before each test: echo is switched back on and leftover received bytes are dropped,
        /// so a previous test's traffic can't leak into this one.
        /// </summary>
        public PortJobsTests(FarEnd farEnd)
        {
            _farEnd = farEnd;
            _farEnd.Echo = true;
            _farEnd.TakeReceived();
        }

        private static Android.Content.Context Context => Android.App.Application.Context;

        [Fact]
        public void ClassicBluetooth_DlmsClientReadsTheMeterClock()
        {
            var parameters = new BluetoothCommunicationPortParameters { Address = FarEnd.MeterClassicAddress, ReadTimeout = 2000, ReadIntervalTimeout = 5 };
            var port = new BluetoothCommunicationPort(parameters, Context);

            // The port is not opened here; the clock read itself connects and disconnects over it.
            DateTime clock = FarEnd.ReadMeterClock(port);

            Assert.InRange(clock, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            // After the DLMS disconnect the port is left closed.
            Assert.False(port.IsOpened());
        }

        [Fact]
        public void KmkProbe_SendsFramingAndSpeedOnConnectAndAgainWhenTheyChange()
        {
            var device = BluetoothManagerHelper.GetBondedDeviceByAddress(FarEnd.MeterClassicAddress, Context);
            // 4800 baud, 7 data bits, even parity and one stop bit, which the probe must report as
            // framing "7E1".
            var port = new BluetoothCommunicationPortKmkOpto(device, 4800, 7, Parity.Even, StopBits.One, 1000, 1000, 5);

            port.Open();
            Assert.True(FarEnd.Eventually(() => _farEnd.Meter.Probe.Framing == "7E1" && _farEnd.Meter.Probe.BaudRate == 4800));

            // Changing data bits to 8 turns the framing into "8E1", and the new speed must reach
            // the probe too.
            port.SetCommunicationParameter(ParameterId.DATA_BITS, "8");
            port.SetCommunicationParameter(ParameterId.BAUD_RATE, "19200");
            Assert.True(FarEnd.Eventually(() => _farEnd.Meter.Probe.Framing == "8E1" && _farEnd.Meter.Probe.BaudRate == 19200));
            port.Close();
        }

        [Fact]
        public void UsbSerial_DlmsClientReadsTheMeterClock()
        {
            var port = UsbPort(FarEnd.MeterUsbName, 2000, 5);

            DateTime clock = FarEnd.ReadMeterClock(port);

            Assert.InRange(clock, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }

        // ---- rules and error paths of the ports ----

        [Theory]
        [InlineData("98:D3:31:F5:2C:99")] // no such bonded device
        [InlineData(FarEnd.GoneClassicAddress)] // bonded, but out of reach: five connects fail
        public void ClassicBluetooth_UnknownOrUnreachableDeviceFailsToOpen(string address)
        {
            var port = new BluetoothCommunicationPort(new BluetoothCommunicationPortParameters { Address = address }, Context);

            Assert.Throws<CommunicationPortException>(() => port.Open());
            Assert.False(port.IsOpened());
        }

        [Fact]
        public void ClassicBluetooth_ReadTimesOutOnSilenceAndOnAShortAnswer()
        {
            var device = BluetoothManagerHelper.GetBondedDeviceByAddress(FarEnd.ClassicAddress, Context);
            // The device comes from the bonded list, and its far end is the echo listener.
            var port = new BluetoothCommunicationPort(device, 300, 1000, 5);

            var silence = Assert.Throws<TimeoutException>(() => port.Read(1));
            port.Write(new byte[] { 1, 2, 3 });
            // Only the three echoed bytes come back, so asking for five times out.
            var shortAnswer = Assert.Throws<TimeoutException>(() => port.Read(5));
            port.Close();

            // Both timeouts raised by this port are recognised by the helper.
            Assert.True(AndroidHelper.IsTimeoutException(silence));
            Assert.True(AndroidHelper.IsTimeoutException(shortAnswer));
            // The far end recorded exactly the bytes written.
            Assert.Equal(new byte[] { 1, 2, 3 }, _farEnd.TakeReceived());
        }

        [Fact]
        public void KmkProbe_UnsupportedFramingIsRefused()
        {
            var device = BluetoothManagerHelper.GetBondedDeviceByAddress(FarEnd.MeterClassicAddress, Context);
            var port = new BluetoothCommunicationPortKmkOpto(device, 9600, 8, Parity.None, StopBits.One, 1000, 1000, 5);
            port.Open();
            // The test waits for the speed line sent on connect, then notes the journal length so
            // that only lines written after the change are checked.
            Assert.True(FarEnd.Eventually(() => _farEnd.Meter.Journal.Last() == "probe: speed 9600"));
            int journal = _farEnd.Meter.Journal.Length;

            // Mark parity is not a supported framing, so no probe line may follow; the 200 ms
            // pause gives any such line time to appear.
            port.SetCommunicationParameter(ParameterId.PARITY, "Mark");
            Thread.Sleep(200);
            port.Close();

            Assert.False(port.ConfigurationIsSupported(8, Parity.Mark, StopBits.One));
            Assert.DoesNotContain(_farEnd.Meter.Journal.Skip(journal), line => line.StartsWith("probe:"));
            var unsupported = new BluetoothCommunicationPortKmkOpto(device, 9600, 7, Parity.None, StopBits.One, 1000, 1000, 5);
            // 7 data bits with no parity is not supported either, so opening fails.
            Assert.Throws<CommunicationPortException>(() => unsupported.Open());
            unsupported.Close();
        }

        [Fact]
        public void UsbSerial_ReadWithNothingComingTimesOut_AndAnAbsentAdapterFailsToOpen()
        {
            var port = UsbPort(FarEnd.UsbName, 300, 20);
            port.Open();

            // With echo off nothing comes back, so both the count read and the burst read time
            // out.
            _farEnd.Echo = false;
            port.Write(new byte[] { 0x44 });
            Assert.Throws<TimeoutException>(() => port.Read(1));
            Assert.Throws<TimeoutException>(() => port.Read());
            port.Close();

            // No adapter named "ftdi9" is in the devices file.
            var absent = UsbPort("ftdi9", 300, 20);
            Assert.Throws<CommunicationPortException>(() => absent.Open());
        }

        [Theory]
        [InlineData("timeout", true)]
        [InlineData("inner-rfcomm-closed", true)]
        [InlineData("inner-other-io", false)]
        [InlineData("other", false)]
        public void IsTimeoutException_TellsTimeoutsFromOtherFaults(string kind, bool expected)
        {
            // Only a TimeoutException, or an inner Java IOException with the RFCOMM read-failed
            // message, counts as a timeout; "Broken pipe" and unrelated exceptions do not.
            Exception e = kind switch
            {
                "timeout" => new TimeoutException(),
                "inner-rfcomm-closed" => new Exception("outer", new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1")),
                "inner-other-io" => new Exception("outer", new Java.IO.IOException("Broken pipe")),
                _ => new InvalidOperationException()
            };
            Assert.Equal(expected, AndroidHelper.IsTimeoutException(e));
        }

        /// <summary>The port of the USB serial adapter of that name, as a caller builds it from the "usb" system service.</summary>
        private static SerialCommunicationPortXamarin UsbPort(string name, int readTimeout, int readIntervalTimeout)
        {
            // The USB manager is fetched from the context's "usb" system service and passed to the
            // port with the named adapter.
            var usbManager = (Android.Hardware.Usb.UsbManager)Context.GetSystemService(Android.Content.Context.UsbService);
            var parameters = new SerialCommunicationPortParameters { BaudRate = 9600, ReadTimeout = readTimeout, ReadIntervalTimeout = readIntervalTimeout };
            return new SerialCommunicationPortXamarin(parameters, usbManager, new UsbSerialPort(name));
        }
    }
}
