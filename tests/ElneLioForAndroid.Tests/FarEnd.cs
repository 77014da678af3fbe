using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DlmsAPI;
using DlmsAPI.Client;
using DlmsAPI.TransportProtocol;
using ElneLio.Communication;
using Meter;

namespace ElneLioForAndroid.Tests
{
    /// <summary>
    /// The far end of the stand-in phone's devices for these tests: a TCP listener on 127.0.0.1 that echoes what it
    /// gets and records it, the meter stand-in on another loopback port, and the devices file naming both (for each a
    /// bonded classic device, a BLE probe and a USB adapter) and a bonded classic device out of reach.
    /// </summary>
    public sealed class FarEnd : IDisposable
    {
        public const string ClassicAddress = "98:D3:31:F5:2C:07";
        public const string BleAddress = "00:1A:7D:DA:71:13";
        public const string UsbName = "ftdi0";
        public const string MeterClassicAddress = "98:D3:31:F5:2C:08";
        public const string MeterBleAddress = "00:1A:7D:DA:71:15";
        public const string MeterUsbName = "ftdi1";
        /// <summary>Bonded, but out of reach (no far end).</summary>
        public const string GoneClassicAddress = "98:D3:31:F5:2C:09";

        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<byte> _received = new List<byte>();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly string _file;

        public FarEnd()
        {
            _listener.Start();
            int port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Meter = new MeterServer(new MeterOptions { Port = 0 });
            Meter.Start();
            _file = Path.Combine(Path.GetTempPath(), "elnelio-forandroid-tests-" + port + ".txt");
            File.WriteAllLines(_file, new[]
            {
                "bt | Echo SPP | " + ClassicAddress + " | Uncategorized | Bonded | -60 | 127.0.0.1:" + port,
                "bt | Echo probe | " + BleAddress + " | Uncategorized | None | -60 | 127.0.0.1:" + port,
                "usb | " + UsbName + " | 127.0.0.1:" + port,
                "bt | Meter SPP | " + MeterClassicAddress + " | Uncategorized | Bonded | -60 | 127.0.0.1:" + Meter.Port,
                "bt | Meter probe | " + MeterBleAddress + " | Uncategorized | None | -60 | 127.0.0.1:" + Meter.Port,
                "usb | " + MeterUsbName + " | 127.0.0.1:" + Meter.Port,
                "bt | Gone SPP | " + GoneClassicAddress + " | Uncategorized | Bonded | -95 | -"
            });
            // Read by the stand-in when it first looks for the devices near the phone.
            Environment.SetEnvironmentVariable("ANDROID_DEVICES_FILE", _file);
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>The meter stand-in (default options: password, keys and title of MeterOptions).</summary>
        public MeterServer Meter { get; }

        /// <summary>
        /// The meter's clock (0.0.1.0.0.255, class 8, attribute 2) read as a caller joins the chain: DLMS client, COSEM
        /// protocol with the low-level password, HDLC (client 1, server 17) over the port.
        /// </summary>
        public static DateTime ReadMeterClock(ICommunicationPort port)
        {
            var parameters = new CosemProtocolParameters
            {
                Client = COSEM_CLIENT.MANAGED,
                PasswordType = PASSWORD_TYPE.LOW_LEVEL_SECURITY,
                Password = System.Text.Encoding.ASCII.GetBytes("12345678"),
                ContexType = COSEM_CONTEXT.LN
            };
            var client = new DlmsClient(new CosemProtocol(parameters, new TransportProtocolHdlc(port, 1, 17)));
            client.Connect();
            try
            {
                var clock = client.ReadCosemAttribute("0.0.1.0.0.255", 8, 2);
                Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, clock.AccessResult);
                return Axdr.ParseDateTime(Axdr.Read(clock.MemberValue).Bytes).Value;
            }
            finally
            {
                client.Disconnect();
            }
        }

        /// <summary>Waits up to ten seconds (a loaded machine is slow) for what a far end does with bytes that get no answer.</summary>
        public static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 500 && !condition(); i++)
            {
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>Whether the far end echoes what it gets (else it only records it).</summary>
        public volatile bool Echo = true;

        public byte[] TakeReceived()
        {
            lock (_received)
            {
                var bytes = _received.ToArray();
                _received.Clear();
                return bytes;
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    lock (_clients)
                    {
                        _clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            var buffer = new byte[1024];
            try
            {
                var stream = client.GetStream();
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (_received)
                    {
                        for (int i = 0; i < n; i++)
                        {
                            _received.Add(buffer[i]);
                        }
                    }
                    if (Echo)
                    {
                        stream.Write(buffer, 0, n);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            client.Dispose();
        }

        /// <summary>Stops listening, closes the accepted connections and removes the devices file and its variable.</summary>
        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
            {
                foreach (var client in _clients)
                {
                    client.Dispose();
                }
                _clients.Clear();
            }
            Meter.Dispose();
            File.Delete(_file);
            Environment.SetEnvironmentVariable("ANDROID_DEVICES_FILE", null);
        }
    }

    [CollectionDefinition("FarEnd")]
    public class FarEndCollection : ICollectionFixture<FarEnd>
    {
    }
}
