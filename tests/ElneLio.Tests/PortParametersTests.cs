/*
 * Checks the serial, TCP/IP and Bluetooth parameter sets. It covers four areas: string setters
 * validated per ParameterId, loading from XML files (plus a save and load for serial), falling
 * back to defaults with a logged message when a file can't be read, and Clone producing
 * independent copies. xUnit builds a new instance for each test, so every test gets its own
 * temporary folder, created in the constructor and removed in Dispose.
 */
using System;
using System.IO;
using System.IO.Ports;
using ElneLio.Communication;
using ElneLio.Communication.Bluetooth;
using ElneLio.Communication.Serial;
using ElneLio.Communication.TcpIp;

namespace ElneLio.Tests
{
    /// <summary>
    /// Job: keep port parameters (serial, TCP/IP, Bluetooth): values checked by ParameterId,
    /// XML files and clones.
    /// </summary>
    public sealed class PortParametersTests : IDisposable
    {
        /// <summary>
        /// This folder is per instance, so files written by one test never meet those of another.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "elnelio-par-" + Guid.NewGuid().ToString("N"));

        public PortParametersTests()
        {
            Directory.CreateDirectory(_directory);
        }

        public void Dispose()
        {
            Directory.Delete(_directory, true);
        }

        /// <summary>
        /// Builds the XML by plain concatenation with no escaping, so ids and values must not
        /// contain quotes or angle brackets. For example, WriteFile("TcpIpParameters",
        /// ("PORT_NUMBER", "4059")) writes &lt;TcpIpParameters&gt;&lt;Parameter Id="PORT_NUMBER"
        /// Value="4059" /&gt;&lt;/TcpIpParameters&gt;.
        /// </summary>
        private string WriteFile(string root, params (string Id, string Value)[] parameters)
        {
            // A random name lets one test write several files into the same folder.
            string path = Path.Combine(_directory, Guid.NewGuid().ToString("N") + ".xml");
            string xml = "<" + root + ">";
            foreach (var p in parameters)
            {
                xml += "<Parameter Id=\"" + p.Id + "\" Value=\"" + p.Value + "\" />";
            }
            File.WriteAllText(path, xml + "</" + root + ">");
            return path;
        }

        private static ICommunicationPortParameters Create(string set)
        {
            // Any name other than "serial" gives the Bluetooth set.
            return set == "serial" ? new SerialCommunicationPortParameters() : new BluetoothCommunicationPortParameters();
        }

        /// <summary>
        /// Each row is a value the chosen set must reject. The null row checks that the message
        /// prints the word null.
        /// </summary>
        [Theory]
        [InlineData("serial", ParameterId.BAUD_RATE, "fast")]
        [InlineData("serial", ParameterId.DTR_ENABLE, "yes")]
        [InlineData("serial", ParameterId.HANDSHAKE, "Sometimes")]
        [InlineData("serial", ParameterId.STOP_BITS, "Three")]
        [InlineData("serial", ParameterId.PORT_NAME, null)]
        [InlineData("bluetooth", ParameterId.ADDRESS, "")]
        [InlineData("bluetooth", ParameterId.READ_TIMEOUT, "1s")]
        [InlineData("bluetooth", ParameterId.STOP_BITS, "2")]
        public void Wrong_value_is_refused_and_the_old_one_stays(string set, ParameterId id, string value)
        {
            var parameters = Create(set);
            // The value is read before the failed set so it can be compared afterwards.
            string before = parameters.GetParameter(id);

            var error = Assert.Throws<ArgumentException>(() => parameters.SetParameter(id, value));

            // The id is formatted by its enum name. So BAUD_RATE with "fast" must give "Incorrect
            // value 'fast' of parameter BAUD_RATE.", and a null value must give 'null' in the
            // quotes.
            Assert.Equal(string.Format("Incorrect value '{0}' of parameter {1}.", value ?? "null", id), error.Message);
            // A refused value leaves the earlier one in place.
            Assert.Equal(before, parameters.GetParameter(id));
        }

        [Fact]
        public void Parameter_outside_a_set_is_refused_or_ignored()
        {
            // An id outside a set is handled three ways. Serial throws NotImplementedException and
            // Bluetooth throws ArgumentOutOfRangeException. TCP/IP accepts the call silently, and
            // the baud rate still reads back as null.
            Assert.Throws<NotImplementedException>(() => new SerialCommunicationPortParameters().SetParameter(ParameterId.ADDRESS_IP, "127.0.0.1"));
            Assert.Throws<ArgumentOutOfRangeException>(() => new BluetoothCommunicationPortParameters().SetParameter(ParameterId.PORT_NAME, "COM1"));

            var tcp = new TcpIpCommunicationPortParameters();
            tcp.SetParameter(ParameterId.BAUD_RATE, "9600");
            Assert.Null(tcp.GetParameter(ParameterId.BAUD_RATE));
        }

        [Fact]
        public void Serial_parameters_save_to_their_file_and_load_back()
        {
            var saved = new SerialCommunicationPortParameters
            {
                PortName = "/dev/ttyUSB7",
                BaudRate = 4800,
                DataBits = 7,
                Parity = Parity.Even,
                StopBits = StopBits.One,
                ReadTimeout = 1500,
                WriteTimeout = 700,
                ReadIntervalTimeout = 25,
                NewLine = "\n",
                Handshake = Handshake.RequestToSend,
                DtrEnable = false
            };
            string path = Path.Combine(_directory, "serial.xml");
            // The file is written by Save and read back through the path constructor, so this
            // checks both directions of the serial file format.
            saved.Save(path);

            var loaded = new SerialCommunicationPortParameters(path);

            Assert.Equal(("/dev/ttyUSB7", 4800, 7, Parity.Even, StopBits.One), (loaded.PortName, loaded.BaudRate, loaded.DataBits, loaded.Parity, loaded.StopBits));
            Assert.Equal((1500, 700, 25, "\n"), (loaded.ReadTimeout, loaded.WriteTimeout, loaded.ReadIntervalTimeout, loaded.NewLine));
            Assert.Equal((Handshake.RequestToSend, false), (loaded.Handshake, loaded.DtrEnable));
        }

        [Fact]
        public void Tcp_and_Bluetooth_parameters_load_from_their_files()
        {
            // The root element names are TcpIpParameters here and BluetoothParameters below; the
            // serial set uses SerialPortParameters.
            var tcp = new TcpIpCommunicationPortParameters(WriteFile("TcpIpParameters",
                ("ADDRESS_IP", "127.0.0.1"), ("PORT_NUMBER", "4059"), ("RECEIVE_TIMEOUT", "5000")));
            // Lines missing from the file take the file fallbacks, not the defaults.
            Assert.Equal(("127.0.0.1", 4059, 5000, 1000, 10), (tcp.AddressIp, tcp.PortNumber, tcp.ReceiveTimeout, tcp.SendTimeout, tcp.ReadIntervalTimeout));

            var bluetooth = new BluetoothCommunicationPortParameters(WriteFile("BluetoothParameters",
                ("ADDRESS", "00:11:22:33:44:55"), ("BAUD_RATE", "9600"), ("DATA_BITS", "7"), ("PARITY", "Even"),
                ("STOP_BITS", "One"), ("READ_TIMEOUT", "3000"), ("WRITE_TIMEOUT", "2000"), ("READ_INTERVAL_TIMEOUT", "30")));
            // In the Bluetooth set the BAUD_RATE id maps to MeterBaudRate.
            Assert.Equal(("00:11:22:33:44:55", 9600, 7, Parity.Even, StopBits.One), (bluetooth.Address, bluetooth.MeterBaudRate, bluetooth.DataBits, bluetooth.Parity, bluetooth.StopBits));
            Assert.Equal((3000, 2000, 30), (bluetooth.ReadTimeout, bluetooth.WriteTimeout, bluetooth.ReadIntervalTimeout));
        }

        [Fact]
        public void Unreadable_file_gives_the_defaults_and_is_logged()
        {
            // Logs go to a file only while this capture lives, which is what lets the messages
            // below be checked.
            using (var log = new LogCapture())
            {
                var tcp = new TcpIpCommunicationPortParameters(WriteFile("TcpIpParameters",
                    ("ADDRESS_IP", "127.0.0.1"), ("PORT_NUMBER", "abc")));
                Assert.Equal(("0.0.0.0", 81, 30000), (tcp.AddressIp, tcp.PortNumber, tcp.ReceiveTimeout));

                // Likewise, the valid 4800 is discarded because of the bad parity, leaving baud
                // 9600 and Parity.None.
                var serial = new SerialCommunicationPortParameters(WriteFile("SerialPortParameters",
                    ("BAUD_RATE", "4800"), ("PARITY", "Strange")));
                Assert.Equal((9600, Parity.None), (serial.BaudRate, serial.Parity));

                // A file that does not exist also gives the defaults, here a meter baud rate of
                // 19200.
                var bluetooth = new BluetoothCommunicationPortParameters(Path.Combine(_directory, "missing.xml"));
                Assert.Equal(19200, bluetooth.MeterBaudRate);

                string text = log.Text;
                // Each log entry is a bracketed section tag, a newline, a fixed text, and then the
                // same message SetParameter throws.
                Assert.Contains("[TCP.PARAMETERS]" + Environment.NewLine + "Unsuccessful reading of TCP/IP parameters from file. Incorrect value 'abc' of parameter PORT_NUMBER.", text);
                Assert.Contains("[SERIAL.PORT.PARAMETERS]" + Environment.NewLine + "Unsuccessful reading of port parameters from file. Incorrect value 'Strange' of parameter PARITY.", text);
                // For the missing Bluetooth file only the section tag is checked.
                Assert.Contains("[BLUETOOTH.PARAMETERS]", text);
            }
        }

        [Fact]
        public void Clones_are_independent_copies()
        {
            var serial = new SerialCommunicationPortParameters { PortName = "/dev/ttyS3", BaudRate = 2400, Parity = Parity.Odd, DtrEnable = false };
            // The clone keeps every value set above, and changing its baud rate to 300 leaves the
            // original at 2400.
            var serialClone = (SerialCommunicationPortParameters)serial.Clone();
            serialClone.BaudRate = 300;
            // NewLine was never set, so "\r\n" is the default carried into the clone.
            Assert.Equal(("/dev/ttyS3", 2400, 300, Parity.Odd, false, "\r\n"), (serialClone.PortName, serial.BaudRate, serialClone.BaudRate, serialClone.Parity, serialClone.DtrEnable, serialClone.NewLine));

            var tcp = new TcpIpCommunicationPortParameters { AddressIp = "127.0.0.1", PortNumber = 4059, SendTimeout = 1234 };
            var tcpClone = (TcpIpCommunicationPortParameters)tcp.Clone();
            tcpClone.PortNumber = 1;
            Assert.Equal(("127.0.0.1", 4059, 1, 1234), (tcpClone.AddressIp, tcp.PortNumber, tcpClone.PortNumber, tcpClone.SendTimeout));

            var bluetooth = new BluetoothCommunicationPortParameters { Address = "AA:BB:CC:DD:EE:FF", MtuSize = 180, MeterLdn = "MTR0001", StopBits = StopBits.Two };
            // The Bluetooth clone is usable through IBluetoothCommunicationPortParameters. Its
            // ReadTimeout of 1000 is the default, since it was not set.
            var bluetoothClone = (IBluetoothCommunicationPortParameters)bluetooth.Clone();
            bluetoothClone.Address = "11:22:33:44:55:66";
            Assert.Equal(("AA:BB:CC:DD:EE:FF", "11:22:33:44:55:66", 180, "MTR0001", StopBits.Two, 1000),
                (bluetooth.Address, bluetoothClone.Address, bluetoothClone.MtuSize, bluetoothClone.MeterLdn, bluetoothClone.StopBits, bluetoothClone.ReadTimeout));
        }
    }
}
