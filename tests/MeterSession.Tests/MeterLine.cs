using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using DlmsAPI;
using DlmsAPI.Client;
using DlmsAPI.TransportProtocol;
using ElneLio.Communication.Serial;
using Meter;

namespace MeterSession.Tests
{
    /// <summary>
    /// The meter stand-in on a free loopback port and a serial device (socat pty) that reaches it.
    /// </summary>
    public sealed class MeterLine : IDisposable
    {
        /// <summary>
        /// The password and keys are handed to the meter in the default constructor and reused by
        /// LowLevel and HighLevel, so both sides agree unless a test passes other values.
        /// </summary>
        public const string Password = "12345678";
        public static readonly byte[] AuthenticationKey = Convert.FromHexString("D0D1D2D3D4D5D6D7D8D9DADBDCDDDEDF");
        public static readonly byte[] UnicastKey = Convert.FromHexString("000102030405060708090A0B0C0D0E0F");

        private readonly Process _socat;

        public MeterLine() : this(new MeterOptions { Port = 0, Password = System.Text.Encoding.ASCII.GetBytes(Password), AuthenticationKey = AuthenticationKey, UnicastKey = UnicastKey })
        {
        }

        /// <summary>The meter started with these options (their port 0 takes a free one).</summary>
        internal MeterLine(MeterOptions options)
        {
            Meter = new MeterServer(options);
            Meter.Start();
            // Eight hex characters of a new GUID make the link path unique, so two fixtures never
            // share a device path.
            PortName = Path.Combine(Path.GetTempPath(), "meter-line-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            // socat makes a raw pty without echo, links it at PortName, and joins it to the
            // meter's TCP port. Meter.Port is read after Start, so it is the port that was
            // actually taken.
            _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={PortName} tcp:127.0.0.1:{Meter.Port}") { UseShellExecute = false });
            // Polls at most 200 times 50 ms, about ten seconds. It stops early only once both the
            // link and the journal's "line connected" entry are there.
            for (int i = 0; i < 200 && !(File.Exists(PortName) && Meter.Journal.Contains("line connected")); i++)
            {
                Thread.Sleep(50);
            }
            // Only a missing link counts as failure; a missing journal entry still lets the
            // constructor return. Dispose runs first so the meter and socat are not left running.
            if (!File.Exists(PortName))
            {
                Dispose();
                throw new InvalidOperationException("socat did not make " + PortName);
            }
        }

        public MeterServer Meter { get; }

        public string PortName { get; }

        /// <summary>Serial settings a pty accepts: DTR and RTS off and a finite read timeout.</summary>
        public SerialCommunicationPortParameters SerialParameters()
        {
            return new SerialCommunicationPortParameters
            {
                PortName = PortName,
                BaudRate = 9600,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One,
                DtrEnable = false,
                RtsEnable = false,
                ReadTimeout = 2000,
                ReadIntervalTimeout = 20
            };
        }

        /// <summary>The client chain as a caller joins it: DLMS client, COSEM protocol, HDLC, serial port.</summary>
        public DlmsClient Client(CosemProtocolParameters parameters)
        {
            // Each call builds a new chain with its own serial port on the same pty, so every
            // client opens and closes the device itself.
            return new DlmsClient(new CosemProtocol(parameters, new TransportProtocolHdlc(new SerialCommunicationPort(SerialParameters()), 1, 17)));
        }

        /// <summary>Waits up to ten seconds (a loaded machine is slow) for what the meter does with a command that gets no answer.</summary>
        public static bool Eventually(Func<bool> condition)
        {
            // Checks up to 500 times 20 ms, then once more so the result shows the state at the
            // deadline. The condition may run hundreds of times, so it should only read state.
            for (int i = 0; i < 500 && !condition(); i++)
            {
                Thread.Sleep(20);
            }
            return condition();
        }

        public static CosemProtocolParameters NoSecurity() => new CosemProtocolParameters
        {
            Client = COSEM_CLIENT.PUBLIC,
            PasswordType = PASSWORD_TYPE.NONE,
            ContexType = COSEM_CONTEXT.LN
        };

        /// <summary>
        /// A different password argument lets a test ask for an association the meter should
        /// refuse.
        /// </summary>
        public static CosemProtocolParameters LowLevel(string password = Password) => new CosemProtocolParameters
        {
            Client = COSEM_CLIENT.MANAGED,
            PasswordType = PASSWORD_TYPE.LOW_LEVEL_SECURITY,
            Password = System.Text.Encoding.ASCII.GetBytes(password),
            ContexType = COSEM_CONTEXT.LN
        };

        /// <summary>
        /// A null key falls back to the fixture's unicast key; the authentication key is always the
        /// fixture's.
        /// </summary>
        public static CosemProtocolParameters HighLevel(byte[] unicastKey = null) => new CosemProtocolParameters
        {
            Client = COSEM_CLIENT.MANAGED,
            PasswordType = PASSWORD_TYPE.HIGH_LEVEL_SECURITY_GMAC,
            AuthenticationKey = AuthenticationKey,
            UnicastKey = unicastKey ?? UnicastKey,
            ContexType = COSEM_CONTEXT.LN
        };

        public void Dispose()
        {
            try
            {
                // Kill on a process that exits in the meantime throws InvalidOperationException.
                // It is swallowed so the meter and link still get cleaned up.
                if (!_socat.HasExited)
                {
                    _socat.Kill();
                    _socat.WaitForExit(2000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            _socat.Dispose();
            Meter.Dispose();
            // File.Delete does not throw when the link is already gone.
            File.Delete(PortName);
        }
    }
}
