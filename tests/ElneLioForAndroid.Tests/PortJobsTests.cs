using System;
using System.Diagnostics;
using System.Threading;
using ElneLio.Communication.Bluetooth;
using ElneLio.ForAndroid;
using ElneLio.ForAndroid.Bluetooth;
using ElneLio.ForAndroid.Communication.Bluetooth;
using ElneLio.ForAndroid.Communication.Bluetooth.LowEnergyService;
using ElneLio.ForAndroid.Communication.Serial;

namespace ElneLioForAndroid.Tests
{
    [Collection("FarEnd")]
    public class PortJobsTests
    {
        private static readonly byte[] Snrm = { 0x7E, 0xA0, 0x07, 0x03, 0x21, 0x93, 0x0F, 0x01, 0x7E };
        private readonly FarEnd _farEnd;

        public PortJobsTests(FarEnd farEnd)
        {
            _farEnd = farEnd;
            _farEnd.Echo = true;
            _farEnd.TakeReceived();
        }

        [Fact]
        public void ClassicBluetoothPort_WritesToTheBondedDeviceAndReadsItsAnswer_TimesOutOnSilence()
        {
            var context = Android.App.Application.Context;
            var device = BluetoothManagerHelper.GetBondedDeviceByAddress(FarEnd.ClassicAddress, context);
            var port = new BluetoothCommunicationPort(device, 1000, 1000, 10);

            port.Write(new byte[] { 1, 2, 3, 4, 5 });
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, port.Read(5));

            var silence = Assert.Throws<TimeoutException>(() => port.Read(1));
            Assert.True(AndroidHelper.IsTimeoutException(silence));
            port.Close();
            Assert.False(port.IsOpened());
        }

        [Fact]
        public void BleProbePort_SendsEachFrameOnceAndQueuesTheAnswer()
        {
            var parameters = new BluetoothCommunicationPortParameters { Address = FarEnd.BleAddress, MeterBaudRate = 9600, MtuSize = 247, ReadTimeout = 3000 };
            var port = new NonPairedBluetoothCommunicationPortXamarin(parameters, BluetoothManagerHelper.GetBluetoothManager(Android.App.Application.Context));
            port.Open();
            Assert.True(port.IsOpened());

            var watch = Stopwatch.StartNew();
            port.Write(Snrm);
            Assert.True(watch.ElapsedMilliseconds < 2000, "write waited " + watch.ElapsedMilliseconds + " ms");
            byte[] header = port.Read(3);
            byte[] rest = port.Read(((header[1] & 0x07) << 8 | header[2]) - 1);
            Thread.Sleep(300);
            port.Close();

            Assert.Equal(Snrm, Concat(header, rest));
            Assert.Equal(Snrm, _farEnd.TakeReceived());
        }

        [Fact]
        public void UsbSerialPort_ReadGathersTheAnswerUntilTheLineIsQuiet_FailsWhenNothingComes()
        {
            var usbManager = (Android.Hardware.Usb.UsbManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.UsbService);
            var parameters = new SerialCommunicationPortParameters { BaudRate = 9600, ReadTimeout = 500, ReadIntervalTimeout = 50 };
            var port = new SerialCommunicationPortXamarin(parameters, usbManager, new Hoho.Android.UsbSerial.Driver.UsbSerialPort(FarEnd.UsbName));
            port.Open();

            port.Write(new byte[] { 0x11, 0x22, 0x33 });
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33 }, port.Read());

            _farEnd.Echo = false;
            port.Write(new byte[] { 0x44 });
            Assert.Throws<TimeoutException>(() => port.Read());
            port.Close();
        }

        [Theory]
        [InlineData("timeout", true)]
        [InlineData("inner-rfcomm-closed", true)]
        [InlineData("inner-other-io", false)]
        [InlineData("other", false)]
        public void IsTimeoutException_TellsTimeoutsFromOtherFaults(string kind, bool expected)
        {
            Exception e = kind switch
            {
                "timeout" => new TimeoutException(),
                "inner-rfcomm-closed" => new Exception("outer", new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1")),
                "inner-other-io" => new Exception("outer", new Java.IO.IOException("Broken pipe")),
                _ => new InvalidOperationException()
            };
            Assert.Equal(expected, AndroidHelper.IsTimeoutException(e));
        }

        private static byte[] Concat(byte[] a, byte[] b)
        {
            var all = new byte[a.Length + b.Length];
            a.CopyTo(all, 0);
            b.CopyTo(all, a.Length);
            return all;
        }
    }
}
