/*
 * A serial port for KMK Opto Bluetooth heads. After the base Open has opened the port and
 * discarded its buffers, it pushes the port's current frame format and then its baud rate to the
 * remote head as two KMK command arrays. The settings are read back from the port as strings,
 * parsed, and mapped to fixed commands. A combination with no matching command throws, and the
 * base Open wraps that throw in a CommunicationPortException, so the open then fails.
 */
using System;
using System.IO.Ports;
using System.Threading;
using ElneLio.Communication.Logging;

namespace ElneLio.Communication.Bluetooth.KmkOpto
{
    public class BluetoothCommunicationSerialPortKmkOpto : BluetoothCommunicationSerialPort
    {
        #region Constructor

        /// <summary>
        /// The base constructor fixes 8 data bits, no parity and one stop bit, so a port built this
        /// way sends Set8N1Command when it opens.
        /// </summary>
        public BluetoothCommunicationSerialPortKmkOpto(string portName, int baudRate, int readTimeout, int readIntervalTimeout)
            : base(portName, baudRate, readTimeout, readIntervalTimeout)
        {
            
        }

        /// <summary>
        /// Creates <see cref="ICommunicationPort">Communication Port</see>.
        /// </summary>
        /// <param name="portName">The port to use (for example, COM1)</param>
        public BluetoothCommunicationSerialPortKmkOpto(string portName, int baudRate, int dataBits, Parity parity, StopBits stopBits, int readTimeout, int readIntervalTimeout)
            : base(portName, baudRate, dataBits, parity, stopBits, readTimeout, readIntervalTimeout)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The base Open calls this once the port is open. The frame command is written first and
        /// the baud command second, and each write is followed by a 50 ms pause before the next
        /// step.
        /// </summary>
        protected override void ConfigureBluetoothRemoteDevice()
        {
            // The values come back as strings. int.Parse and the case-insensitive Enum.Parse throw
            // on text they cannot read, which stops the configuration before anything is written.
            var dataBits = int.Parse(GetCommunicationParameter(ParameterId.DATA_BITS));
            var parity = (Parity) Enum.Parse(typeof (Parity), GetCommunicationParameter(ParameterId.PARITY), true);
            var stopBits = (StopBits) Enum.Parse(typeof (StopBits), GetCommunicationParameter(ParameterId.STOP_BITS), true);
            // Example: 8 data bits, Parity.None and StopBits.One select Set8N1Command.
            var commandToSet = MapToAppropriateKmkCommand(dataBits, parity, stopBits);

            // The bytes go straight to the underlying SerialPort and are logged raw; no reply is
            // read at this point.
            _serialPort.Write(commandToSet, 0, commandToSet.Length);
            CommunicationLogManager.LogRaw("BLUETOOTH.WRITE", commandToSet);
            Thread.Sleep(50);
            // The values are joined with no separator, so 8, None and One are logged as
            // "8NoneOne".
            CommunicationLogManager.Log("BLUETOOTH.CONFIGURE", "Konfiguracja parametrów "
                                                               + dataBits + parity + stopBits);

            var baudRate = int.Parse(GetCommunicationParameter(ParameterId.BAUD_RATE));
            // A rate outside the seven supported values throws here. The frame command has already
            // been sent by then, but no speed command is written.
            var baudRateCommand = MapToAppropriateKmkCommand(baudRate);

            _serialPort.Write(baudRateCommand, 0, baudRateCommand.Length);
            CommunicationLogManager.LogRaw("BLUETOOTH.WRITE", baudRateCommand);
            Thread.Sleep(50);
            CommunicationLogManager.Log("BLUETOOTH.CONFIGURE", "Konfiguracja prędkości " + baudRate);

            CommunicationLogManager.Log("BLUETOOTH.CONFIGURE", "Port został skonfigurowany");
        }

        private void SetCommunicationPortParameter(ParameterId parameterId, string parameterValue)
        {
            if (_serialPort == null)
            {
                return;
            }

            switch (parameterId)
            {
                case ParameterId.PORT_NAME:
                    if (_serialPort.IsOpen)
                    {
                        _serialPort.Close();
                    }
                    _serialPort.PortName = parameterValue;
                    break;
                case ParameterId.BAUD_RATE:
                case ParameterId.DATA_BITS:
                case ParameterId.STOP_BITS:
                case ParameterId.PARITY:
                    if (GetCommunicationParameter(parameterId) == parameterValue)
                    {
                        return;
                    }

                    if (_serialPort.IsOpen)
                    {
                        _serialPort.Close();
                    }

                    switch (parameterId)
                    {
                        case ParameterId.BAUD_RATE:
                            _serialPort.BaudRate = int.Parse(parameterValue);
                            break;
                        case ParameterId.DATA_BITS:
                            _serialPort.DataBits = int.Parse(parameterValue);
                            break;

                        case ParameterId.STOP_BITS:
                            _serialPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), parameterValue, true);
                            break;

                        case ParameterId.PARITY:
                            _serialPort.Parity = (Parity)Enum.Parse(typeof(Parity), parameterValue, true);
                            break;
                    }

                    break;
                case ParameterId.READ_TIMEOUT:
                    _serialPort.ReadTimeout = int.Parse(parameterValue);
                    break;
                case ParameterId.WRITE_TIMEOUT:
                    _serialPort.WriteTimeout = int.Parse(parameterValue);
                    break;
                case ParameterId.READ_INTERVAL_TIMEOUT:
                    break;
            }
        }

        /// <summary>
        /// Zwraca odpowiednią komendę KMK
        /// </summary>
        private byte[] MapToAppropriateKmkCommand(int dataBits, Parity parity, StopBits stopBits)
        {
            // Only five combinations have a command: 7E1, 8N1, 8N2, 8E1 and 8O1. Any other throws
            // ArgumentOutOfRangeException naming the first argument with no match. For example, 8
            // data bits with Parity.Even and StopBits.Two names "stopBits", and 7 data bits with
            // Parity.None names "parity".
            switch (dataBits)
            {
                case 7:
                    switch (parity)
                    {
                        case System.IO.Ports.Parity.Even:
                            switch (stopBits)
                            {
                                case System.IO.Ports.StopBits.One:
                                    return KmkBluetoothOptoCommands.Set7E1Command;

                                default:
                                    throw new ArgumentOutOfRangeException("stopBits", stopBits, null);
                            }

                        default:
                            throw new ArgumentOutOfRangeException("parity", parity, null);
                    }


                case 8:
                    switch (parity)
                    {
                        case System.IO.Ports.Parity.None:
                            switch (stopBits)
                            {
                                case System.IO.Ports.StopBits.One:
                                    return KmkBluetoothOptoCommands.Set8N1Command;

                                case System.IO.Ports.StopBits.Two:
                                    return KmkBluetoothOptoCommands.Set8N2Command;

                                default:
                                    throw new ArgumentOutOfRangeException("stopBits", stopBits, null);
                            }

                        case System.IO.Ports.Parity.Even:
                            switch (stopBits)
                            {
                                case System.IO.Ports.StopBits.One:
                                    return KmkBluetoothOptoCommands.Set8E1Command;

                                default:
                                    throw new ArgumentOutOfRangeException("stopBits", stopBits, null);
                            }

                        case System.IO.Ports.Parity.Odd:
                            switch (stopBits)
                            {
                                case System.IO.Ports.StopBits.One:
                                    return KmkBluetoothOptoCommands.Set8O1Command;

                                default:
                                    throw new ArgumentOutOfRangeException("stopBits", stopBits, null);
                            }

                        default:
                            throw new ArgumentOutOfRangeException("parity", parity, null);
                    }

                default:
                    throw new ArgumentOutOfRangeException("dataBits", dataBits, null);
            }
        }

        /// <summary>
        /// Maps each of 300, 600, 1200, 2400, 4800, 9600 and 19200 baud to its command. Any other
        /// rate, such as 38400, throws a plain Exception.
        /// </summary>
        private byte[] MapToAppropriateKmkCommand(int baudRate)
        {
            switch (baudRate)
            {
                case 300:
                    return KmkBluetoothOptoCommands.Set300BaudCommand;
                case 600:
                    return KmkBluetoothOptoCommands.Set600BaudCommand;
                case 1200:
                    return KmkBluetoothOptoCommands.Set1200BaudCommand;
                case 2400:
                    return KmkBluetoothOptoCommands.Set2400BaudCommand;
                case 4800:
                    return KmkBluetoothOptoCommands.Set4800BaudCommand;
                case 9600:
                    return KmkBluetoothOptoCommands.Set9600BaudCommand;
                case 19200:
                    return KmkBluetoothOptoCommands.Set19200BaudCommand;

                default:
                    throw new Exception("Podana prędkość transmisji nie jest obsługiwana.");
            }
        }

        #endregion
    }
}
