/*
 * Wraps a System.IO.Ports.SerialPort behind ICommunicationPort. The configuration lives in an
 * ISerialCommunicationPortParameters object, and the SerialPort itself is created from it lazily,
 * when Open or InitializePort runs. Property setters go through SetCommunicationParameter, which
 * stores the value in the parameters object and, once a SerialPort exists, also applies it to the
 * port, so settings changed after opening take effect live. Open must run before the read and
 * write methods, which use _serialPort directly. Close disposes the port and nulls it, so the next
 * Open builds a fresh one from the stored parameters. Sends, receives and most errors are reported
 * to CommunicationLogManager and log4net, and most failures are rethrown as
 * CommunicationPortException or TimeoutException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Xml;
using ElneLio.Communication.Logging;
using ElneLio.Properties;
using log4net;

namespace ElneLio.Communication.Serial
{
    public class SerialCommunicationPort : ICommunicationPort
    {
        /// <summary>
        /// Shared log4net logger that receives full exception details, while
        /// CommunicationLogManager receives the short per-operation entries.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SerialCommunicationPort));


        #region Fields

        /// <summary>
        /// Null until InitializePort runs, either directly or through Open, and set back to null by
        /// Close; most I/O methods dereference it without checking.
        /// </summary>
        protected SerialPort _serialPort;

        /// <summary>
        /// Source of truth for configuration: the property getters read it, InitializePort copies
        /// it onto the SerialPort, and Read() takes its ReadTimeout and ReadIntervalTimeout from
        /// here.
        /// </summary>
        protected ISerialCommunicationPortParameters _parameters;

        #endregion


        #region Properties

        /// <summary>
        /// Returns the same stored value as PortName.
        /// </summary>
        public string Name
        {
            get
            {
                return GetCommunicationParameter(ParameterId.PORT_NAME);
            }
        }

        public string PortName
        {
            get
            {
                return GetCommunicationParameter(ParameterId.PORT_NAME);
            }
            set
            {
                SetCommunicationParameter(ParameterId.PORT_NAME, value);
            }
        }

        /// <summary>
        /// Parameters are stored as strings, so the getter parses them back with int.Parse and the
        /// setter formats with ToString.
        /// </summary>
        public int BaudRate
        {
            get
            {
                return int.Parse(GetCommunicationParameter(ParameterId.BAUD_RATE));
            }
            set
            {
                SetCommunicationParameter(ParameterId.BAUD_RATE, value.ToString());
            }
        }

        public int ReadTimeout
        {
            get
            {
                return int.Parse(GetCommunicationParameter(ParameterId.READ_TIMEOUT));
            }
            set
            {
                SetCommunicationParameter(ParameterId.READ_TIMEOUT, value.ToString());
            }
        }

        public int WriteTimeout
        {
            get
            {
                return int.Parse(GetCommunicationParameter(ParameterId.WRITE_TIMEOUT));
            }
            set
            {
                SetCommunicationParameter(ParameterId.WRITE_TIMEOUT, value.ToString());
            }
        }

        /// <summary>
        /// This value is kept only in the parameters and is not pushed to the SerialPort, because
        /// Read() switches the port's ReadTimeout to it for the duration of one call.
        /// </summary>
        public int ReadIntervalTimeout
        {
            get
            {
                return int.Parse(GetCommunicationParameter(ParameterId.READ_INTERVAL_TIMEOUT));
            }
            set
            {
                SetCommunicationParameter(ParameterId.READ_INTERVAL_TIMEOUT, value.ToString());
            }
        }
        #endregion

        public SerialCommunicationPort()
        {
            // An empty name makes InitializePort fall back to the first name returned by
            // SerialPort.GetPortNames.
            this._parameters = new SerialCommunicationPortParameters { PortName = "" };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialCommunicationPort"/> class.
        /// </summary>
        /// <param name="portName">Name of the port.</param>
        public SerialCommunicationPort(String portName)
        {
            this._parameters = new SerialCommunicationPortParameters { PortName = portName };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialCommunicationPort"/> class.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public SerialCommunicationPort(ISerialCommunicationPortParameters parameters)
        {
            // A null argument is replaced by a default parameters object, so _parameters is never
            // null after this constructor.
            if (parameters == null)
                parameters = new SerialCommunicationPortParameters();
            this._parameters = parameters;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialCommunicationPort"/> class.
        /// </summary>
        /// <param name="doc">The doc.</param>
        public SerialCommunicationPort(XmlDocument doc)
        {
            // _parameters is still null at this point; the first property setter in FromXml goes
            // through SetCommunicationParameter, which creates a default parameters object before
            // storing the value.
            FromXml(doc);
        }

        /// <summary>
        /// Froms the XML.
        /// </summary>
        /// <param name="doc">The doc.</param>
        private void FromXml(XmlDocument doc)
        {
            // Takes the first serial_port element anywhere in the document. A missing name
            // attribute yields an empty string, which later triggers port auto-selection.
            // baud_rate must parse as an int. The two timeouts keep their defaults when they are
            // absent.
            var portData = (doc.SelectSingleNode("//serial_port")) as XmlElement;
            PortName = portData.GetAttribute("name");
            BaudRate = int.Parse(portData.GetAttribute("baud_rate"));
            if(portData.HasAttribute("read_timeout"))
                ReadTimeout = int.Parse(portData.GetAttribute("read_timeout"));
            if(portData.HasAttribute("read_interval_timeout"))
                ReadIntervalTimeout = int.Parse(portData.GetAttribute("read_interval_timeout"));
        }

        /// <summary>
        /// Converts to xml.
        /// </summary>
        /// <returns></returns>
        public XmlDocument ToXml()
        {
            // Writes a serial_port root element using the same attribute names FromXml reads, so
            // the result can be passed back to the XmlDocument constructor; WriteTimeout is not
            // among the attributes.
            XmlDocument doc = new XmlDocument();
            var portData = doc.CreateElement("serial_port");
            portData.SetAttribute("name", PortName);
            portData.SetAttribute("baud_rate", BaudRate.ToString());
            portData.SetAttribute("read_timeout", ReadTimeout.ToString());
            portData.SetAttribute("read_interval_timeout", ReadIntervalTimeout.ToString());
            doc.AppendChild(portData);
            return doc;
        }

        /// <summary>
        /// Opens this instance.
        /// </summary>
        /// <exception cref="CommunicationPortException"></exception>
        public virtual void Open()
        {
            try
            {
                // Builds the SerialPort from _parameters on the first Open and again after Close.
                if (_serialPort == null)
                    this.InitializePort();

                if (!_serialPort.IsOpen)
                {
                    _serialPort.Open();
                    CommunicationLogManager.Log("SERIAL.OPEN", "Communication port is opened.", true);
                }
                else
                {
                    CommunicationLogManager.Log("SERIAL.OPEN", "Communication port is already opened.", true);
                }
                // Runs both when the port was just opened and when it was already open, so every
                // Open starts with empty driver buffers.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred during opening communication port.", ex);
                CommunicationLogManager.Log("SERIAL.OPEN", "Error occurred during opening communication port. " + ex.Message, true);
                // Any failure, including one from InitializePort, reaches callers as
                // CommunicationPortException with the original exception as the inner exception.
                throw new CommunicationPortException(Messages.msgUnsuccessfulPortOpening, ex);
            }
        }

        /// <summary>
        /// Determines whether this instance is opened.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is opened; otherwise, <c>false</c>.
        /// </returns>
        public bool IsOpened()
        {
            return _serialPort != null && _serialPort.IsOpen;
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            try
            {
                // Throws NullReferenceException if the port was never opened or is already closed.
                // That throw is caught and logged below.
                if (_serialPort.IsOpen)
                {
                    _serialPort.DiscardInBuffer();
                    _serialPort.DiscardOutBuffer();

                    _serialPort.Close();
                    CommunicationLogManager.Log("SERIAL.CLOSE", "Communication port is closed.", true);
                }
                else
                {
                    CommunicationLogManager.Log("SERIAL.CLOSE", "Communication port was already closed.", true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred during closing port.", ex);
                CommunicationLogManager.Log("SERIAL.CLOSE", "Error occurred during closing port. " + ex, true);
            }
            // Runs even after a failure in the try block, so Close always leaves _serialPort null
            // and the next Open creates a new port.
            if (this._serialPort != null)
                this._serialPort.Dispose();
            this._serialPort = null;
        }

        /// <summary>
        /// Sends without waiting for the estimated line time.
        /// </summary>
        public void Write(byte[] buffer)
        {
            Write(buffer, false);
        }

        /// <summary>
        /// Writes data.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <exception cref="CommunicationPortException"></exception>
        public void Write(byte[] buffer, bool waitEstimatedTransmitTime)
        {
            try
            {
                Stopwatch stopwatch = null;
                // The stopwatch times the write call so that this time can be subtracted from the
                // estimated wire time below.
                if (waitEstimatedTransmitTime)
                {
                    stopwatch = new Stopwatch();
                    stopwatch.Start();
                }

                if (this._serialPort == null)
                    throw new NullReferenceException("_serialPort=null");

                // Drops unread input so that a reply read after this write does not contain
                // leftover bytes from earlier traffic.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();

                this._serialPort.Write(buffer, 0, buffer.Length);
                this._serialPort.BaseStream.Flush();

                if (waitEstimatedTransmitTime)
                    stopwatch.Stop();

                CommunicationLogManager.LogRaw("SERIAL.SEND", buffer, true);

                if (waitEstimatedTransmitTime)
                {
                    // (1/baud) x 10 x 1000 - time of transmission one character in miliseconds
                    int waitingTime = (int)(GetOneCharTransmittingTimeInMillis(this._serialPort.BaudRate) * buffer.Length) + 1;
                    // Example: 20 bytes at 9600 baud take 1.0417 ms each, giving 20.83 ms, which
                    // truncates to 20, plus 1 makes 21 ms. If the write took 5 ms, the thread
                    // sleeps 16 ms; at 21 ms or more it does not sleep.
                    if (waitingTime - stopwatch.ElapsedMilliseconds > 0)
                    {
                        waitingTime -= (int)(stopwatch.ElapsedMilliseconds);
                        Thread.Sleep(waitingTime);
                    }
                }
                CommunicationLogManager.LogCurrentSectionEnd();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred during writing data through communication port.", ex);
                CommunicationLogManager.Log("SERIAL.SEND", "Error occurred during writing data through communication port. " + ex, true);
                throw new CommunicationPortException(Messages.msgUnsuccessfulDataSending, ex);
            }
        }

        /// <summary>
        /// Writes the line.
        /// </summary>
        /// <param name="text">The text.</param>
        public void WriteLine(string text)
        {
            try
            {
                // Terminates the text with the SerialPort's NewLine, copied from the parameters in
                // InitializePort; unlike Write, this method discards no buffers first.
                this._serialPort.WriteLine(text);
                CommunicationLogManager.Log("SERIAL.SEND", text, true);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred during writing data through communication port.", ex);
                CommunicationLogManager.Log("SERIAL.SEND", "Error occurred during writing data through communication port. " + ex, true);
                throw new CommunicationPortException(Messages.msgUnsuccessfulDataSending, ex);
            }
        }

        /// <summary>
        /// Reads data.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="CommunicationPortException"></exception>
        public byte[] Read()
        {
            // Reads one frame of unknown length. The first byte waits up to the configured
            // ReadTimeout. The port's timeout is then shortened to ReadIntervalTimeout, and chunks
            // of up to 1000 bytes are gathered until a silence that long raises TimeoutException,
            // which ends the frame.
            List<byte> values = new List<byte>();
            Stopwatch stopwatch = new Stopwatch();
            try
            {
                byte[] buffer = new byte[1000];
                int bytesInBuffer = 0;
                do
                {
                    // If the port closes mid-frame, the bytes collected so far are returned.
                    if (!this._serialPort.IsOpen)
                        break;

                    if (values.Count == 0)
                    {
                        // Reading a single byte first confines the long initial timeout to the
                        // wait for the reply to begin.
                        bytesInBuffer = this._serialPort.Read(buffer, 0, 1);
                        stopwatch.Start();
                        CommunicationLogManager.LogSectionBegin("SERIAL.RECEIVED");
                        // For example, with ReadTimeout 30000 and ReadIntervalTimeout 50, a reply
                        // may take up to 30 s to start, but a 50 ms gap after that ends it.
                        _serialPort.ReadTimeout = _parameters.ReadIntervalTimeout;
                    }
                    else
                        bytesInBuffer = this._serialPort.Read(buffer, 0, buffer.Length);
                    if (bytesInBuffer > 0)
                    {
                        var data = buffer.Take(bytesInBuffer); //przytnij do przeczytanych rozmiarów
                        values.AddRange(data);
                    }
                }
                while (bytesInBuffer > 0);
            }
            catch (System.IO.IOException)
            {
                //jeśli nie ma odpowiedzi podczas Read(buffer,o,len) to dostaniemy IOException. 
            }
            catch (TimeoutException tex)
            {
                stopwatch.Stop();

                // A timeout after at least one byte is the normal end of a frame and falls through
                // to return the data; only a timeout before any byte is an error.
                if (values.Count == 0)
                {
                    Logger.Error("Error occurred during reading data through communication port.", tex);
                    CommunicationLogManager.Log("SERIAL.RECEIVED", "Error occurred during reading data through communication port. " + tex.Message, true);
                    throw new TimeoutException(Messages.msgUnsuccessfulDataReceiving, tex);
                }
            }
            catch (Exception ex)
            {
                // Partial data is logged as hex without separators; for example, bytes 0x01 and
                // 0xA2 become "01A2".
                string result = BitConverter.ToString(values.ToArray()).Replace("-", "");

                Logger.Error("Error occurred during reading data through communication port.", ex);
                CommunicationLogManager.Log("SERIAL.RECEIVED", "Error occurred during reading data through communication port. " + ex.Message + Environment.NewLine + "Received data: " + result, true);
                throw new CommunicationPortException(Messages.msgUnsuccessfulDataReceiving, ex);
            }
            finally
            {
                // Restores the long timeout on every exit path, so the next read starts from the
                // configured ReadTimeout rather than the interval value.
                this._serialPort.ReadTimeout = this._parameters.ReadTimeout;
            }

            CommunicationLogManager.LogRaw("SERIAL.RECEIVED", values.ToArray(), true);

            return values.ToArray();
        }

        /// <summary>
        /// Reads data.
        /// </summary>
        /// <param name="numberOfExpectedBytes">The number of expected bytes.</param>
        /// <returns>Bytes read from port.</returns>
        public byte[] Read(int numberOfExpectedBytes)
        {
            byte[] buffer = new byte[numberOfExpectedBytes];
            // With zero expected bytes the loop never runs and an empty array is returned.
            int offset = 0;

            try
            {
                // Loops because SerialPort.Read may return fewer bytes than requested. Each call
                // waits up to the port's ReadTimeout, and between partial reads the thread sleeps
                // for ReadIntervalTimeout.
                while (offset < numberOfExpectedBytes)
                {
                    // Example: when 10 bytes are expected and the first call returns 4, offset
                    // becomes 4 and the next call asks for the remaining 6 into buffer[4..9].
                    offset += this._serialPort.Read(buffer, offset, numberOfExpectedBytes - offset);
                    if (offset >= numberOfExpectedBytes)
                        break;
                    System.Threading.Thread.Sleep(this._parameters.ReadIntervalTimeout);
                }
            }
            catch (TimeoutException tex)
            {
                Logger.Error("Error occurred during reading data through communication port.", tex);
                CommunicationLogManager.Log("SERIAL.RECEIVED", "Error occurred during reading data through communication port. " + tex.Message, true);
                throw new TimeoutException(Messages.msgUnsuccessfulDataReceiving, tex);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred during reading data through port.", ex);
                // Logs the whole buffer, so positions not yet filled appear as zero bytes after
                // the received ones.
                string result = BitConverter.ToString(buffer).Replace("-", "");
                CommunicationLogManager.Log("SERIAL.RECEIVED", "Error occurred during reading data through port. " + ex.Message + Environment.NewLine + "Received data: " + result, true);
                throw new CommunicationPortException(Messages.msgUnsuccessfulDataReceiving, ex);
            }

            // On the normal path offset equals numberOfExpectedBytes, so the full buffer is
            // returned.
            var returnValue = buffer.Take(offset).ToArray();

            CommunicationLogManager.LogRaw("SERIAL.RECEIVED", returnValue, false);

            return returnValue;
        }

        /// <summary>
        /// Reads the line.
        /// </summary>
        /// <returns>
        /// read line of text
        /// </returns>
        public string ReadLine()
        {
            try
            {
                // Blocks until the NewLine sequence arrives or ReadTimeout expires; any failure,
                // not only a timeout, is rethrown as TimeoutException.
                string readText = this._serialPort.ReadLine();
                CommunicationLogManager.Log("SERIAL.RECEIVED", readText, true);
                return readText;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred during reading text through port.", ex);
                CommunicationLogManager.Log("SERIAL.RECEIVED", "Error occurred during reading text through port. " + ex.Message, true);
                throw new TimeoutException(Messages.msgUnsuccessfulDataReceiving, ex);
            }
        }

        /// <summary>
        /// Clears port buffers.
        /// </summary>
        public void ClearBuffers()
        {
            try
            {
                // Failures, such as the port not being initialized yet, are logged here but not
                // rethrown.
                this._serialPort.DiscardInBuffer();
                this._serialPort.DiscardOutBuffer();
                CommunicationLogManager.Log("SERIAL.CLEAR", "Buffers cleared", true);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred during clearing buffers.", ex);
                CommunicationLogManager.Log("SERIAL.CLEAR", "Error occurred during clearing buffers. " + ex.Message, true);
            }
        }

        /// <summary>
        /// Initializations the <see cref="SerialCommunicationPort"/> class with given or default parameters.
        /// </summary>
        public void InitializePort()
        {
            this.InitializePort(this._parameters);
        }

        /// <summary>
        /// Initializations the <see cref="SerialCommunicationPort"/> class with given or default parameters.
        /// </summary>
        public void InitializePort(ISerialCommunicationPortParameters parameters)
        {
            // When no name is configured, the first port the system lists is used; with no ports
            // present, systemPortName stays null or empty.
            string systemPortName = parameters.GetParameter(ParameterId.PORT_NAME);
            if (string.IsNullOrEmpty(systemPortName))
            {
                var systemPortNames = SerialPort.GetPortNames();

                if (systemPortNames.Length > 0)
                    systemPortName = systemPortNames[0];
            }

            // Three cases: no port yet creates one; a different configured name closes and
            // replaces the port; the same name updates the existing port in place, even while it
            // is open.
            if (this._serialPort == null)
            {
                this._serialPort = new SerialPort(systemPortName)
                {
                    BaudRate = parameters.BaudRate,
                    DataBits = parameters.DataBits,
                    Parity = parameters.Parity,
                    StopBits = parameters.StopBits,
                    ReadTimeout = parameters.ReadTimeout,
                    WriteTimeout = parameters.WriteTimeout,
                    DtrEnable = parameters.DtrEnable,
                    RtsEnable = parameters.RtsEnable,
                    Handshake = parameters.Handshake,
                    NewLine = parameters.NewLine
                };
            }
            else
            {
                // Compares against the configured name, not systemPortName, so an empty configured
                // name never matches an auto-selected port and this branch rebuilds the port on
                // each call.
                if (this._serialPort.PortName != parameters.PortName)
                {
                    if (this._serialPort.IsOpen)
                        this._serialPort.Close();

                    this._serialPort = new SerialPort(systemPortName)
                    {
                        BaudRate = parameters.BaudRate,
                        DataBits = parameters.DataBits,
                        Parity = parameters.Parity,
                        StopBits = parameters.StopBits,
                        ReadTimeout = parameters.ReadTimeout,
                        WriteTimeout = parameters.WriteTimeout,
                        DtrEnable = parameters.DtrEnable,
                        RtsEnable = parameters.RtsEnable,
                        Handshake = parameters.Handshake,
                        NewLine = parameters.NewLine
                    };
                }
                else
                {
                    this._serialPort.BaudRate = parameters.BaudRate;
                    this._serialPort.DataBits = parameters.DataBits;
                    this._serialPort.Parity = parameters.Parity;
                    this._serialPort.StopBits = parameters.StopBits;
                    this._serialPort.ReadTimeout = parameters.ReadTimeout;
                    this._serialPort.WriteTimeout = parameters.WriteTimeout;
                    this._serialPort.DtrEnable = parameters.DtrEnable;
                    this._serialPort.RtsEnable = parameters.RtsEnable;
                    this._serialPort.Handshake = parameters.Handshake;
                    this._serialPort.NewLine = parameters.NewLine;
                }
            }
            // Keeps the given parameters so that later getters, setters and Read timeouts use
            // them.
            this._parameters = parameters;

            CommunicationLogManager.Log("SERIAL.INIT", "Parameters initialized", true);
        }

        /// <summary>
        /// Ile danych jest dostepne w pamieci portu (0 - gdy port nie jest otwarty).
        /// </summary>
        public int NumberOfAvailableBytes()
        {
            if (!this.IsOpened())
                return 0;
            return this._serialPort.BytesToRead;
        }

        public string GetCommunicationParameter(ParameterId parameterId)
        {
            // Returns null when no parameters exist, in which case the int properties fail inside
            // int.Parse.
            if (_parameters == null)
                return null;
            return _parameters.GetParameter(parameterId);
        }
        public void SetCommunicationParameter(ParameterId parameterId, string parameterValue)
        {
            // Creating the parameters on demand is what lets the XmlDocument constructor set
            // properties before _parameters exists.
            if (_parameters == null)
                _parameters = new SerialCommunicationPortParameters();
            _parameters.SetParameter(parameterId, parameterValue);
            // The value is stored before it is applied to the live port, so if the port rejects
            // it, the exception comes after _parameters already holds the new value.
            SetCommunicationPortParameter(parameterId, parameterValue);
        }

        private void SetCommunicationPortParameter(ParameterId parameterId, string parameterValue)
        {
            // Before a port exists only _parameters changes; InitializePort later applies all the
            // values together.
            if (_serialPort == null)
                return;
            switch (parameterId)
            {
            case ParameterId.PORT_NAME:
                // SerialPort does not allow PortName to change while open, so the port is closed
                // first and stays closed until the next Open.
                if (this._serialPort.IsOpen)
                    this._serialPort.Close();
                this._serialPort.PortName = parameterValue;
                break;
            case ParameterId.BAUD_RATE:
                this._serialPort.BaudRate = int.Parse(parameterValue);
                break;
            case ParameterId.DATA_BITS:
                this._serialPort.DataBits = int.Parse(parameterValue);
                break;
            case ParameterId.STOP_BITS:
                // Enum names are matched case-insensitively; for example, "one" parses to
                // StopBits.One.
                this._serialPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), parameterValue, true);
                break;
            case ParameterId.PARITY:
                this._serialPort.Parity = (Parity)Enum.Parse(typeof(Parity), parameterValue, true);
                break;
            case ParameterId.READ_TIMEOUT:
                this._serialPort.ReadTimeout = int.Parse(parameterValue);
                break;
            case ParameterId.WRITE_TIMEOUT:
                this._serialPort.WriteTimeout = int.Parse(parameterValue);
                break;
            // Not applied here because Read() sets this timeout on the port itself for each call.
            case ParameterId.READ_INTERVAL_TIMEOUT:
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Gets One Char Transmitting Time in Millis.
        /// </summary>
        /// <param name="baudRate">The baud rate.</param>
        /// <returns></returns>
        public static float GetOneCharTransmittingTimeInMillis(int baudRate)
        {
            // Assumes 10 bits per character on the line: 10000 / 9600 gives 1.0417 ms, and 10000 /
            // 115200 gives about 0.0868 ms.
            return (float)((1.0 / baudRate) * 10 * 1000);
        }
    }
}
