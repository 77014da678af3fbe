/*
 * Wraps a USB serial port from the Android USB serial library as an ICommunicationPort that opens,
 * closes, writes and reads with logging. Settings are kept as strings in a parameters object,
 * which is the single store read by the typed properties. While a SerialInputOutputManager exists,
 * each setter also pushes the change to it, closing and reopening the port around the change. The
 * manager is created lazily by Open from the stored parameters, and Close disposes and discards
 * it, so the next Open rebuilds it from whatever parameters are stored then. Reads either collect
 * bytes until a read times out after data has arrived, or block until an exact count has been
 * filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Hardware.Usb;
using ElneLio.Communication;
using ElneLio.Communication.Logging;
using log4net;
using Hoho.Android.UsbSerial.Driver;
using Hoho.Android.UsbSerial.Util;
using Java.IO;
using Exception = System.Exception;


namespace ElneLio.ForAndroid.Communication.Serial
{
    public class SerialCommunicationPortXamarin : ICommunicationPort
    {
        /// <summary>
        /// USB port handed to the manager when it is first created in InitializePort.
        /// </summary>
        private readonly IUsbSerialPort _usbPort;
        /// <summary>
        /// Needed by every Open call on the manager, including the reopen after a parameter change.
        /// </summary>
        private readonly UsbManager _usbManager;
        /// <summary>
        /// Null until the first Open and again after Close; most I/O methods dereference it without
        /// a null check, so Open must come first.
        /// </summary>
        private SerialInputOutputManager _serialPort;

        /// <summary>
        /// Holds every setting, including those the manager has no property for; Read takes its
        /// interval timeout from here on each call.
        /// </summary>
        private ISerialCommunicationPortParameters _parameters;

        /// <summary>
        /// Gets port name.
        /// </summary>
        public string Name => GetCommunicationParameter(ParameterId.PORT_NAME);

        /// <summary>
        /// Gets or sets name of the port.
        /// </summary>
        public string PortName
        {
            get => GetCommunicationParameter(ParameterId.PORT_NAME);
            set => SetCommunicationParameter(ParameterId.PORT_NAME, value);
        }

        /// <summary>
        /// Gets or sets transmission speed in bits per second.
        /// </summary>
        public int BaudRate
        {
            // int.Parse throws if the stored value is missing or not numeric, for example when no
            // parameters object exists and GetCommunicationParameter returns null.
            get => int.Parse(GetCommunicationParameter(ParameterId.BAUD_RATE));
            set => SetCommunicationParameter(ParameterId.BAUD_RATE, value.ToString());
        }

        /// <summary>
        /// Gets or sets read timeout in milliseconds.
        /// </summary>
        public int ReadTimeout
        {
            get => int.Parse(GetCommunicationParameter(ParameterId.READ_TIMEOUT));
            set => SetCommunicationParameter(ParameterId.READ_TIMEOUT, value.ToString());
        }

        /// <summary>
        /// Gets or sets write timeout in milliseconds.
        /// </summary>
        public int WriteTimeout
        {
            get => int.Parse(GetCommunicationParameter(ParameterId.WRITE_TIMEOUT));
            set => SetCommunicationParameter(ParameterId.WRITE_TIMEOUT, value.ToString());
        }

        /// <summary>
        /// Gets or sets read interval timeout in milliseconds.
        /// </summary>
        public int ReadIntervalTimeout
        {
            get => int.Parse(GetCommunicationParameter(ParameterId.READ_INTERVAL_TIMEOUT));
            set => SetCommunicationParameter(ParameterId.READ_INTERVAL_TIMEOUT, value.ToString());
        }

        /// <summary>
        /// Builds parameters only; no USB manager or port is stored here.
        /// </summary>
        public SerialCommunicationPortXamarin()
        {
            _parameters = new SerialCommunicationPortParameters() {PortName = ""};
        }

        public SerialCommunicationPortXamarin(ISerialCommunicationPortParameters parameters, UsbManager usbManager, IUsbSerialPort usbPort)
        {
            _usbManager = usbManager;
            _usbPort = usbPort;

            _parameters = parameters;
        }

        /// <summary>
        /// Only the read timeout and interval timeout are set here; the other settings keep the
        /// parameters object's own defaults.
        /// </summary>
        public SerialCommunicationPortXamarin(UsbManager usbManager, IUsbSerialPort usbPort, int readTimeout, int readIntervalTimeout)
        {
            _usbManager = usbManager;
            _usbPort = usbPort;

            _parameters = new SerialCommunicationPortParameters()
            {
                ReadTimeout = readTimeout,
                ReadIntervalTimeout = readIntervalTimeout
            };
        }

        /// <summary>
        /// Returns null instead of throwing when no parameters object exists.
        /// </summary>
        public string GetCommunicationParameter(ParameterId parameterId)
        {
            if (_parameters == null)
            {
                return null;
            }
            return _parameters.GetParameter(parameterId);
        }

        /// <summary>
        /// Stores the value first so it survives a Close, then mirrors it onto the live manager if
        /// there is one.
        /// </summary>
        public void SetCommunicationParameter(ParameterId parameterId, string parameterValue)
        {
            if (_parameters == null)
            {
                _parameters = new SerialCommunicationPortParameters();
            }
            _parameters.SetParameter(parameterId, parameterValue);
            SetCommunicationPortParameter(parameterId, parameterValue);
        }

        /// <summary>
        /// Does nothing before the first Open or after Close; the stored value is applied later
        /// when InitializePort builds the manager.
        /// </summary>
        private void SetCommunicationPortParameter(ParameterId parameterId, string parameterValue)
        {
            if (_serialPort == null)
            {
                return;
            }
            bool portIsOpen = _serialPort.IsOpen;

            // Settings are applied only while closed, so an open port is closed here and reopened
            // after the switch with the same 4096 buffer size Open uses.
            if (portIsOpen)
            {
                _serialPort.Close();
            }

            // PORT_NAME, WRITE_TIMEOUT, READ_INTERVAL_TIMEOUT and any other id fall through
            // unchanged, so they only live in the parameters object.
            switch (parameterId)
            {
                case ParameterId.BAUD_RATE:
                    _serialPort.BaudRate = int.Parse(parameterValue);
                    break;
                case ParameterId.DATA_BITS:
                    _serialPort.DataBits = int.Parse(parameterValue);
                    break;
                case ParameterId.STOP_BITS:
                    // Parsing ignores case, so "one" and "One" both match; an unknown name throws
                    // and leaves the port closed if it was open.
                    _serialPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), parameterValue, true);
                    break;
                case ParameterId.PARITY:
                    _serialPort.Parity = (Parity)Enum.Parse(typeof(Parity), parameterValue, true);
                    break;
                case ParameterId.READ_TIMEOUT:
                    _serialPort.ReadTimeout = int.Parse(parameterValue);
                    break;
            }

            if (portIsOpen)
            {
                _serialPort.Open(_usbManager, 4096);
            }
        }

        /// <summary>
        /// Opens interface communication port.
        /// </summary>
        public void Open()
        {
            try
            {
                // Lazy creation uses the parameters as they stand now, so settings changed before
                // Open take effect here.
                if (_serialPort == null)
                {
                    InitializePort();
                }

                // Opening an already open port is not an error; it only logs.
                if (!_serialPort.IsOpen)
                {
                    _serialPort.Open(_usbManager, 4096);
                    CommunicationLogManager.Log("SERIAL.OPEN", ElneLio.ForAndroid.Properties.Messages.msgPortIsOpen, true);
                }
                else
                {
                    CommunicationLogManager.Log("SERIAL.OPEN", "Port komunikacyjny jest już otwarty.", true);
                }
            }
            catch (IOException e)
            {
                // Only Java.IO.IOException is caught and wrapped in CommunicationPortException;
                // other exceptions escape unchanged.
                CommunicationLogManager.Log("SERIAL.OPEN", ElneLio.ForAndroid.Properties.Messages.msgUnsuccessfulPortOpening + " " + e, true);
                throw new CommunicationPortException(ElneLio.ForAndroid.Properties.Messages.msgUnsuccessfulPortOpening, e);
            }
        }

        /// <summary>
        /// Closes interface communication port.
        /// </summary>
        public void Close()
        {
            // Failures while closing are logged and swallowed so that the disposal below still
            // runs.
            try
            {
                if (_serialPort != null && _serialPort.IsOpen)
                {
                    _serialPort.Close();
                    CommunicationLogManager.Log("SERIAL.CLOSE", ElneLio.ForAndroid.Properties.Messages.msgPortIsClosed, true);
                }
                else
                {
                    CommunicationLogManager.Log("SERIAL.CLOSE", "Port jest już zamknięty.", true);
                }
            }
            catch (Exception e)
            {
                CommunicationLogManager.Log("SERIAL.CLOSE", ElneLio.ForAndroid.Properties.Messages.msgUnsuccessfulPortClosing + " " + e, true);
            }

            // Dropping the manager forces Open to rebuild it through InitializePort next time.
            _serialPort?.Dispose();
            _serialPort = null;
        }

        /// <summary>
        /// Defines if interface communication port is opened.
        /// </summary>
        public bool IsOpened()
        {
            return _serialPort != null && _serialPort.IsOpen;
        }

        /// <summary>
        /// Writes data to interface port.
        /// </summary>
        /// <param name="buffer">Bytes collection to send.</param>
        public void Write(byte[] buffer)
        {
            Write(buffer, false);
        }

        /// <summary>
        /// Writes data to interface port.
        /// </summary>
        /// <param name="buffer">Bytes collection to send.</param>
        /// <param name="waitEstimatedTransmitTime">Determines if internal thread should be suspended to wait for transmiting data.</param>
        public void Write(byte[] buffer, bool waitEstimatedTransmitTime = false)
        {
            try
            {
                // Throws if called before Open, because _serialPort is still null; that error is
                // wrapped below like any other.
                _serialPort.WriteSync(buffer);
                CommunicationLogManager.LogRaw("SERIAL.SEND", buffer, false);

                if (waitEstimatedTransmitTime)
                {
                    // Sleeps about as long as the bytes take on the wire: at 9600 baud one
                    // character is 10000 / 9600 ≈ 1.0417 ms, so 100 bytes give 104.17, cast to
                    // 104, plus 1 = 105 ms.
                    System.Threading.Thread.Sleep((int) (GetOneCharTransmittingTimeInMillis(_serialPort.BaudRate) * buffer.Length) + 1);
                }
                CommunicationLogManager.LogCurrentSectionEnd();
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred during writing data through interface.", e);
                CommunicationLogManager.Log("SERIAL.SEND", ElneLio.ForAndroid.Properties.Messages.msgUnsuccessfulDataSending + " " + e, true);
                throw new CommunicationPortException(ElneLio.ForAndroid.Properties.Messages.msgUnsuccessfulDataSending, e);
            }
        }

        /// <summary>
        /// Reads data from interface communication port core that contents no more insignificant bytes in result
        /// </summary>
        /// <returns></returns>
        public byte[] Read()
        {
            // Collects chunks across iterations until a timeout ends the message.
            var bytes = new List<byte>();
            try
            {
                while (true)
                {
                    try
                    {
                        var buffer = new byte[100];
                        // Each chunk is at most 100 bytes and waits at most ReadIntervalTimeout,
                        // so a pause of that length in the stream marks the end of the data.
                        var numberOfReadedBytes = _serialPort.ReadSync(buffer, 0, buffer.Length, _parameters.ReadIntervalTimeout);

                        var readedBytes = buffer.Take(numberOfReadedBytes);
                        bytes.AddRange(readedBytes);

                        // The pause between chunks lets more bytes arrive before the next read.
                        System.Threading.Thread.Sleep(_parameters.ReadIntervalTimeout);
                    }
                    catch (Exception e) // timeout
                    {
                        // A timeout with data already read is the normal end: for chunks of 30 and
                        // 12 bytes followed by a timeout, 42 bytes are returned. A timeout with
                        // nothing read, or any other error, is rethrown to the outer handlers.
                        if (AndroidHelper.IsTimeoutException(e))
                        {
                            if (bytes.Count > 0)
                            {
                                break;
                            }
                        }
                        throw;
                    }
                }
            }
            catch (System.TimeoutException toe)
            {
                // A rethrown System.TimeoutException keeps its type so callers can tell "no
                // answer" apart from a port failure.
                Logger.Error("Error occurred during reading data through interface.", toe);
                CommunicationLogManager.Log("SERIAL.RECEIVED", ElneLio.ForAndroid.Properties.Messages.msgUnsuccessfulDataReceiving + " " + toe.Message, true);
                throw new System.TimeoutException(ElneLio.ForAndroid.Properties.Messages.msgUnsuccessfulDataReceiving, toe);
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred during reading data through interface.", e);
                // Other failures log the bytes gathered so far as one hex string without dashes
                // before wrapping the error.
                CommunicationLogManager.Log("SERIAL.RECEIVED", ElneLio.ForAndroid.Properties.Messages.msgUnsuccessfulDataReceiving + " " + e.Message + Environment.NewLine + "Odczytane dane: " + BitConverter.ToString(bytes.ToArray()).Replace("-", "") , true);
                throw new CommunicationPortException(ElneLio.ForAndroid.Properties.Messages.msgUnsuccessfulDataReceiving, e);
            }

            CommunicationLogManager.LogRaw("SERIAL.RECEIVED", bytes.ToArray(), true);

            return bytes.ToArray();
        }

        /// <summary>
        /// Reads exact number of bytes.
        /// </summary>
        /// <returns>Exact number of bytes.</returns>
        public byte[] Read(int numberOfExpectedBytes)
        {
            // Bytes are written straight into this array at the running offset, so partial reads
            // accumulate in order.
            var result = new byte[numberOfExpectedBytes];

            int totalNumberOfReadedBytes = 0;

            try
            {
                while (totalNumberOfReadedBytes < numberOfExpectedBytes)
                {
                    // Asks only for the bytes still missing: expecting 10, a first read of 4 makes
                    // the next request 6 bytes at offset 4.
                    totalNumberOfReadedBytes += _serialPort.ReadSync(result, totalNumberOfReadedBytes, numberOfExpectedBytes - totalNumberOfReadedBytes);
                    if (totalNumberOfReadedBytes >= numberOfExpectedBytes)
                    {
                        break;
                    }

                    // Waits ReadIntervalTimeout between partial reads; the loop has no overall
                    // limit and ends only when the count is reached or ReadSync throws.
                    System.Threading.Thread.Sleep(_parameters.ReadIntervalTimeout);
                }
            }
            catch (System.TimeoutException te)
            {
                Logger.Error("Error occurred during reading data through interface.", te);
                CommunicationLogManager.Log("SERIAL.RECEIVED", ElneLio.ForAndroid.Properties.Messages.msgUnsuccessfulDataReceiving + " " + te.Message, true);
                throw new System.TimeoutException(ElneLio.ForAndroid.Properties.Messages.msgUnsuccessfulDataReceiving, te);
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred during reading data through interface.", e);
                // On failure the whole array is logged as hex, so unfilled positions show as zero
                // bytes.
                CommunicationLogManager.Log("SERIAL.RECEIVED", ElneLio.ForAndroid.Properties.Messages.msgUnsuccessfulDataReceiving + " " + e.Message + Environment.NewLine + "Odczytane dane: " + BitConverter.ToString(result.ToArray()).Replace("-", ""), true);
                throw new CommunicationPortException(ElneLio.ForAndroid.Properties.Messages.msgUnsuccessfulDataReceiving, e);
            }

            CommunicationLogManager.LogRaw("SERIAL.RECEIVED", result, false);

            // Returns a copy holding exactly numberOfExpectedBytes bytes.
            var resultList = new List<byte>();
            for (int i = 0; i < numberOfExpectedBytes; i++)
            {
                resultList.Add(result[i]);
            }
            return resultList.ToArray();
        }

        /// <summary>
        /// Clears I/O buffers.
        /// </summary>
        public void ClearBuffers()
        {
            try
            {
                CommunicationLogManager.Log("SERIAL.CLEAR", ElneLio.ForAndroid.Properties.Messages.msgIOBuffersResetting, true);
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred during clearing buffers.", e);
                CommunicationLogManager.Log("SERIAL.CLEAR", ElneLio.ForAndroid.Properties.Messages.msgUnsuccessfulIOBuffersResetting + " " + e, true);
            }
        }

        /// <summary>
        /// Uses the instance parameters; the parameter of the overload below is not read there.
        /// </summary>
        private void InitializePort()
        {
            InitializePort(_parameters);
        }

        private void InitializePort(ISerialCommunicationPortParameters parameters)
        {
            Logger.Debug("Initializing port...");

            // A new manager is configured before it is opened, so no close and reopen is needed in
            // this branch.
            if (_serialPort == null)
            {
                _serialPort = new SerialInputOutputManager(_usbPort)
                                         {
                                             BaudRate = _parameters.BaudRate,
                                             DataBits = _parameters.DataBits,
                                             Parity = _parameters.Parity,
                                             StopBits = _parameters.StopBits,
                                             ReadTimeout = _parameters.ReadTimeout
                                         };
            }
            else
            {
                // Reconfiguring an existing manager follows the same close, set, reopen order as
                // SetCommunicationPortParameter.
                bool portIsOpened = _serialPort.IsOpen;
                if (portIsOpened)
                {
                    _serialPort.Close();
                }

                _serialPort.BaudRate = _parameters.BaudRate;
                _serialPort.DataBits = _parameters.DataBits;
                _serialPort.Parity = _parameters.Parity;
                _serialPort.StopBits = StopBits.One;
                _serialPort.ReadTimeout = _parameters.ReadTimeout;

                if (portIsOpened)
                {
                    _serialPort.Open(_usbManager, 4096);
                }
            }

            CommunicationLogManager.Log("SERIAL.INIT", ElneLio.ForAndroid.Properties.Messages.msgPortParametersInitialization, true);
            Logger.Debug("Initialization finished.");
        }

        /// <summary>
        /// Gets number of available bytes in buffer.
        /// </summary>
        public int NumberOfAvailableBytes()
        {
            if (!IsOpened())
            {
                return 0;
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Assumes 10 bits per character (start, 8 data, stop): 1 / baudRate seconds per bit times
        /// 10 bits times 1000 ms gives 1 / baudRate * 10000 ms.
        /// </summary>
        public static float GetOneCharTransmittingTimeInMillis(int baudRate)
        {
            return 1F / baudRate * 10000;
        }

        /// <summary>
        /// One logger for the class, shared by all instances.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SerialCommunicationPortXamarin));
    }
}
