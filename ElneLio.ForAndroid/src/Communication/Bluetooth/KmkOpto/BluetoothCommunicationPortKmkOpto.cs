/*
 * Specialises the Bluetooth communication port so that serial framing and baud rate are sent to
 * the remote device as predefined command byte arrays written over the connection. The data bits,
 * parity, stop bits and baud rate are read back as strings from the port's stored parameters,
 * parsed, and mapped to commands. The mapping methods throw on unsupported values, while
 * ConfigurationIsSupported answers the same framing question as a bool. When
 * SetCommunicationPortParameter is called for any of those four parameters, the whole
 * configuration is re-sent if the framing is supported. A call for the address closes an open port
 * and swaps the socket and device. The constructors only pass their arguments to the base class.
 */
using System;
using System.IO.Ports;
using System.Threading;
using ElneLio.Communication;
using ElneLio.Communication.Bluetooth;
using ElneLio.Communication.Bluetooth.KmkOpto;
using ElneLio.Communication.Logging;
using ElneLio.ForAndroid.Bluetooth;
using Android.Bluetooth;
using Android.Content;
using Java.Util;
using Encoding = System.Text.Encoding;

namespace ElneLio.ForAndroid.Communication.Bluetooth.KmkOpto
{
    public sealed class BluetoothCommunicationPortKmkOpto : BluetoothCommunicationPort
    {
        #region Constructors

        /// <summary>
        /// Inicjalizuje obiekt <see cref="BluetoothCommunicationPortKmkOpto"/>.
        /// </summary>
        /// <param name="device">Obiekt klasy <see cref="BluetoothDevice"/> reprezentujący urządzenie do którego będziemy się łączyć.</param>
        public BluetoothCommunicationPortKmkOpto(BluetoothDevice device)
            : base(device)
        {
        }

        /// <summary>
        /// Inicjalizuje obiekt <see cref="BluetoothCommunicationPortKmkOpto"/>.
        /// </summary>
        /// <param name="device">Obiekt klasy <see cref="BluetoothDevice"/> reprezentujący urządzenie do którego będziemy się łączyć.</param>
        /// <param name="readTimeout">Czas oczekiwania do zakończenia operacji odczytu w milisekundach
        /// Ustawienie wartości null powoduje oczekiwanie na zakończenie odczytu w nieskończoność.</param>
        /// <param name="writeTimeout">Czas oczekiwania do zakończenia operacji zapisu w milisekundach
        /// Ustawienie wartości null powoduje oczekiwanie na zakończenie odczytu w nieskończoność.</param>
        /// <param name="readIntervalTimeout">Minimalny czas w milisekundach oczekania na kolejny bajt konieczny do daty za zakończoną operację odczytu.</param>
        public BluetoothCommunicationPortKmkOpto(BluetoothDevice device, int readTimeout, int writeTimeout, int readIntervalTimeout)
            : base(device, readTimeout, writeTimeout, readIntervalTimeout)
        {
        }

        /// <summary>
        /// Inicjalizuje obiekt <see cref="BluetoothCommunicationPortKmkOpto"/>.
        /// </summary>
        /// <param name="device">Obiekt klasy <see cref="BluetoothDevice"/> reprezentujący urządzenie do którego będziemy się łączyć.</param>
        /// <param name="baudRate">Prędkość transmisji.</param>
        /// <param name="dataBits">Liczba bitów danych na bajt.</param>
        /// <param name="parity">Parzystość.</param>
        /// <param name="stopBits">Liczba bitów stopu.</param>
        /// <param name="readTimeout">Czas oczekiwania do zakończenia operacji odczytu w milisekundach
        /// Ustawienie wartości null powoduje oczekiwanie na zakończenie odczytu w nieskończoność.</param>
        /// <param name="writeTimeout">Czas oczekiwania do zakończenia operacji zapisu w milisekundach
        /// Ustawienie wartości null powoduje oczekiwanie na zakończenie odczytu w nieskończoność.</param>
        /// <param name="readIntervalTimeout">Minimalny czas w milisekundach oczekania na kolejny bajt konieczny do daty za zakończoną operację odczytu.</param>
        public BluetoothCommunicationPortKmkOpto(BluetoothDevice device
                                                 , int baudRate
                                                 , int dataBits
                                                 , Parity parity
                                                 , StopBits stopBits
                                                 , int readTimeout
                                                 , int writeTimeout
                                                 , int readIntervalTimeout)
            : base(device, baudRate, dataBits, parity, stopBits, readTimeout, writeTimeout, readIntervalTimeout)
        {
        }

        /// <summary>
        /// Inicjalizuje obiekt <see cref="BluetoothCommunicationPortKmkOpto"/>.
        /// </summary>
        /// <param name="parameters">Parametry połączenia bluetooth.</param>
        /// <param name="context">Kontekst activity.</param>
        public BluetoothCommunicationPortKmkOpto(BluetoothCommunicationPortParameters parameters, Context context)
            : base(parameters, context)
        {
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Sends two commands in a fixed order: framing first, then baud rate, each followed by a
        /// 50 ms pause. A parse failure or unsupported value throws before its own write, so
        /// earlier writes stay done. For example, a valid 8N1 framing with a baud rate of 115200
        /// sends the framing command, logs it, and then throws in the baud mapping.
        /// </summary>
        protected override void ConfigureBluetoothRemoteDevice()
        {
            // Parameters are stored as strings; int.Parse throws FormatException on non-numeric
            // text and ArgumentNullException on null.
            int dataBits = int.Parse(GetCommunicationParameter(ParameterId.DATA_BITS));
            // Enum.Parse with ignoreCase true accepts "even" as well as "Even". A numeric string
            // such as "2" also parses, to the member with that value.
            Parity parity = (Parity)Enum.Parse(typeof(Parity), GetCommunicationParameter(ParameterId.PARITY), true);
            StopBits stopBits = (StopBits)Enum.Parse(typeof(StopBits), GetCommunicationParameter(ParameterId.STOP_BITS), true);

            var configCommand = MapToAppropriateKmkCommand(dataBits, parity, stopBits);
            Write(configCommand);
            // Fixed 50 ms pause between the framing command and the baud-rate command; it blocks
            // the calling thread.
            Thread.Sleep(50);
            CommunicationLogManager.Log("BLUETOOTH.CONFIGURE", $"Konfiguracja parametrów {dataBits}{parity}{stopBits}", true);

            // Baud rate is parsed only after the framing command has already been written.
            int baudRate = int.Parse(GetCommunicationParameter(ParameterId.BAUD_RATE));
            var configBaudRateCommand = MapToAppropriateKmkCommand(baudRate);
            Write(configBaudRateCommand);
            Thread.Sleep(50);
            CommunicationLogManager.Log("BLUETOOTH.CONFIGURE", $"Konfiguracja prędkości {baudRate}", true);

            CommunicationLogManager.Log("BLUETOOTH.CONFIGURE", "Port został skonfigurowany", true);
        }

        /// <summary>
        /// parameterValue is used only for ADDRESS. For the four framing parameters the method
        /// rereads all stored values through GetCommunicationParameter instead of using
        /// parameterValue. Any other parameter id does nothing.
        /// </summary>
        protected override void SetCommunicationPortParameter(ParameterId parameterId, string parameterValue)
        {
            switch (parameterId)
            {
                case ParameterId.BAUD_RATE:
                case ParameterId.DATA_BITS:
                case ParameterId.PARITY:
                case ParameterId.STOP_BITS:
                {
                    // Any exception from parsing, mapping or writing is caught here, so the caller
                    // of this method gets no exception for a bad value or a failed write.
                    try
                    {
                        int dataBits = int.Parse(GetCommunicationParameter(ParameterId.DATA_BITS));
                        Parity parity = (Parity)Enum.Parse(typeof(Parity), GetCommunicationParameter(ParameterId.PARITY), true);
                        StopBits stopBits = (StopBits)Enum.Parse(typeof(StopBits), GetCommunicationParameter(ParameterId.STOP_BITS));

                        // Only a supported framing leads to reconfiguration; for example, 7 data
                        // bits with Parity.None returns false and nothing is sent. The baud rate
                        // is not prechecked, so an unsupported rate throws inside
                        // ConfigureBluetoothRemoteDevice and is caught above.
                        if (ConfigurationIsSupported(dataBits, parity, stopBits))
                        {
                            ConfigureBluetoothRemoteDevice();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                    break;
                case ParameterId.ADDRESS:
                {
                    // The lookup searches bonded devices only and returns null when the address is
                    // null or not among them.
                    BluetoothDevice bluetoothDevice = BluetoothManagerHelper.GetBondedDeviceByAddress(parameterValue, Context);
                    // An open connection is closed before the Socket field is replaced.
                    if (IsOpened()) Close();
                    UUID spp_UUID = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
                    // Creates an RFCOMM socket for the service record with this UUID; the socket
                    // is only assigned here, not connected, together with the device it belongs
                    // to.
                    Socket = bluetoothDevice.CreateRfcommSocketToServiceRecord(spp_UUID);
                    Device = bluetoothDevice;
                }
                    break;
            }
        }

        /// <summary>
        /// Accepts exactly five combinations, 7E1, 8N1, 8N2, 8E1 and 8O1, each mapped to its own
        /// command array. Any other value throws ArgumentOutOfRangeException naming the first
        /// argument found out of range: 7 data bits with Parity.Odd reports parity, and 8 data bits
        /// with Even parity and two stop bits reports stopBits. It accepts the same set as
        /// ConfigurationIsSupported, so the two must change together.
        /// </summary>
        private byte[] MapToAppropriateKmkCommand(int dataBits, Parity parity, StopBits stopBits)
        {
            switch (dataBits)
            {
                case 7:
                    if (parity == Parity.Even)
                    {
                        if (stopBits == StopBits.One)
                        {
                            return KmkBluetoothOptoCommands.Set7E1Command;
                        }
                        else
                        {
                            throw new ArgumentOutOfRangeException(nameof(stopBits), stopBits, null);
                        }
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(nameof(parity), parity, null);
                    }

                case 8:
                    switch (parity)
                    {
                        case Parity.None:
                            if (stopBits == StopBits.One)
                            {
                                return KmkBluetoothOptoCommands.Set8N1Command;
                            }
                            else if (stopBits == StopBits.Two)
                            {
                                return KmkBluetoothOptoCommands.Set8N2Command;
                            }
                            else
                            {
                                throw new ArgumentOutOfRangeException(nameof(stopBits), stopBits, null);
                            }

                        case Parity.Even:
                            if (stopBits == StopBits.One)
                            {
                                return KmkBluetoothOptoCommands.Set8E1Command;
                            }
                            else
                            {
                                throw new ArgumentOutOfRangeException(nameof(stopBits), stopBits, null);
                            }

                        case Parity.Odd:
                            if (stopBits == StopBits.One)
                            {
                                return KmkBluetoothOptoCommands.Set8O1Command;
                            }
                            else
                            {
                                throw new ArgumentOutOfRangeException(nameof(stopBits), stopBits, null);
                            }

                        // Mark, Space or any other parity with 8 data bits lands here.
                        default: throw new ArgumentOutOfRangeException(nameof(parity), parity, null);
                    }

                // Any data-bit count other than 7 or 8, such as 5 or 6, throws here before parity
                // is looked at.
                default:
                    throw new ArgumentOutOfRangeException(nameof(dataBits), dataBits, null);
            }
        }

        /// <summary>
        /// Only the seven listed rates from 300 to 19200 map to commands. Any other rate, such as
        /// 38400, throws a plain Exception, not ArgumentOutOfRangeException.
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
                default: throw new Exception("Podana prędkość transmisji nie jest obsługiwana.");
            }
        }

        /// <summary>
        /// Returns true for exactly the combinations that the framing overload of
        /// MapToAppropriateKmkCommand maps, so a true result means that overload will not throw.
        /// The baud rate is not checked here.
        /// </summary>
        public bool ConfigurationIsSupported(int dataBits, Parity parity, StopBits stopBits)
        {
            switch (dataBits)
            {
                case 7:
                    return parity == Parity.Even && stopBits == StopBits.One;

                case 8:
                    switch (parity)
                    {
                        case Parity.None:
                            if (stopBits == StopBits.One || stopBits == StopBits.Two) return true;
                            return false;

                        case Parity.Even:
                            return stopBits == StopBits.One;

                        case Parity.Odd:
                            return stopBits == StopBits.One;

                        default: return false;
                    }

                default: return false;
            }
        }

        #endregion Private Methods
    }
}
