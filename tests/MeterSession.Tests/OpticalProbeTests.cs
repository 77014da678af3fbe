/*
 * Tests the optical probe client and the probe serial port against the meter across the fixture's
 * pty. The meter's Probe records the speed and framing that the probe was told to use. Those
 * settings are checked with MeterLine.Eventually, because the meter applies them after the
 * commands have been sent.
 */
using System.IO.Ports;
using ElneLio.Communication;
using ElneLio.Communication.Bluetooth.KmkOpto;
using ElneLio.Communication.Serial;
using ElneLio.OperationResults;

namespace MeterSession.Tests
{
    public class OpticalProbeTests : IClassFixture<MeterLine>
    {
        private readonly MeterLine _line;

        public OpticalProbeTests(MeterLine line)
        {
            _line = line;
        }

        [Fact]
        public void ClientReadsFirmwareAndBatteryAndSetsSpeedAndFraming()
        {
            // With DisconnectEachTime set, the client is disconnected again after each command,
            // which the last assertion checks.
            var probe = new KmkBluetoothOptoClient(new SerialCommunicationPort(_line.SerialParameters())) { DisconnectEachTime = true };

            StringOperationResult firmware = probe.GetFirmwareVersion();
            StringOperationResult battery = probe.GetBatteryVoltage();
            OperationResult speed = probe.Set2400Baud();
            OperationResult framing = probe.Set8O1TransmissionParameters();

            Assert.Equal((Status.OK, "OPTO 1.07"), (firmware.Status, firmware.Value));
            Assert.Equal((Status.OK, "3.92V"), (battery.Status, battery.Value));
            Assert.Equal(Status.OK, speed.Status);
            Assert.Equal(Status.OK, framing.Status);
            // The speed and framing requests must end up in the meter's probe state as 2400 baud
            // and 8O1.
            Assert.True(MeterLine.Eventually(() => _line.Meter.Probe.BaudRate == 2400 && _line.Meter.Probe.Framing == "8O1"));
            Assert.False(probe.IsConnected());
        }

        [Fact]
        public void ProbePortConfiguresTheProbeWhenItOpens()
        {
            // Asks for 19200 baud with 7 data bits, even parity and one stop bit, plus timeouts of
            // 2000 and 20 as in MeterLine.SerialParameters.
            var port = new BluetoothCommunicationSerialPortKmkOpto(_line.PortName, 19200, 7, Parity.Even, StopBits.One, 2000, 20);
            // A pty takes no DTR/RTS lines; the port applies the changed settings when initialized again.
            port.SetCommunicationParameter(ParameterId.DTR_ENABLE, "False");
            port.SetCommunicationParameter(ParameterId.RTS_ENABLE, "False");
            port.InitializePort();

            port.Open();
            try
            {
                // Opening the port alone sends the configuration. The meter should see the
                // constructor's 19200 and 7E1.
                Assert.True(MeterLine.Eventually(() => _line.Meter.Probe.BaudRate == 19200 && _line.Meter.Probe.Framing == "7E1"));
            }
            finally
            {
                // Closing in finally frees the pty even when the assertion fails.
                port.Close();
            }
        }
    }
}
