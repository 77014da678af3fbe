/*
 * Holds serial port settings as strings in a dictionary keyed by ParameterId. Typed properties
 * convert the text on each get and validate it through VerifyParameter on each set. Every
 * constructor first fills all twelve settings with defaults, and the file constructor then
 * overrides them from the Id/Value attributes of Parameter elements in an XML file. Save writes
 * the settings back in that same shape, CopyTo copies them property by property, and Clone goes
 * through XmlHelper. Because the getters parse stored text, the defaults ensure no typed getter
 * meets a missing entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Xml;
using ElneLio.Communication.Logging;
using ElneLio.Properties;

namespace ElneLio.Communication.Serial
{
    public class SerialCommunicationPortParameters : ISerialCommunicationPortParameters
    {
        /// <summary>
        /// Values are kept as text, the form in which they arrive from XML. A missing key makes
        /// GetParameter return null, which the numeric and bool getters cannot parse.
        /// </summary>
        private readonly Dictionary<ParameterId, string> _parameters = new Dictionary<ParameterId, string>();

        public SerialCommunicationPortParameters()
        {
            InitializeByDefaultValues();
        }

        /// <summary>
        /// Any failure (an unreadable file, bad XML, trouble reading an id, or a value rejected by
        /// VerifyParameter) is logged and all settings go back to defaults. Values already taken
        /// from the file are discarded rather than kept in part. The log line appears only when
        /// CommunicationLogManager logging is enabled.
        /// </summary>
        public SerialCommunicationPortParameters(string filePath)
        {
            try
            {
                InitializeByDefaultValues();
                XmlDocument document = new XmlDocument();
                document.Load(filePath);

                // Matches Parameter elements at any depth. Because SetParameter overwrites, the
                // last element with a given id wins.
                XmlNodeList nodes = document.SelectNodes("//Parameter");
                SetParametersValues(nodes);
            }
            catch (Exception ex)
            {
                CommunicationLogManager.Log("SERIAL.PORT.PARAMETERS", Messages.msgUnsuccessfulReadingOfPortParametersFromFile + " " + ex.Message);
                InitializeByDefaultValues();
            }
        }

        private void SetParametersValues(XmlNodeList parametersNodes)
        {
            foreach (XmlNode node in parametersNodes)
            {
                // Elements without an Id or Value attribute are skipped, leaving that setting at
                // its current value.
                if (node.Attributes != null && (node.Attributes["Id"] != null && node.Attributes["Value"] != null))
                {
                    string idText = node.Attributes["Id"].Value;
                    string parameterValue = node.Attributes["Value"].Value;

                    ParameterId parameterId = EnumHelper.GetValue<ParameterId>(idText);
                    SetParameter(parameterId, parameterValue);
                }
            }
        }

        /// <summary>
        /// Assigns through the property setters, so each value passes VerifyParameter and the
        /// dictionary ends up holding all twelve keys.
        /// </summary>
        private void InitializeByDefaultValues()
        {
            Handshake = Handshake.None;
            DtrEnable = true;
            RtsEnable = true;
            BaudRate = 9600;
            Parity = Parity.None;
            StopBits = StopBits.Two;
            DataBits = 8;
            ReadTimeout = -1;
            WriteTimeout = -1;
            ReadIntervalTimeout = 0;
            PortName = "";
            NewLine = "\r\n";
        }

        #region ISerialCommunicationPortParameters
        public string GetParameter(ParameterId parameterId)
        {
            return _parameters.ContainsKey(parameterId) ? _parameters[parameterId] : null;
        }

        /// <summary>
        /// Validation runs before storing, so a rejected value throws and leaves the previous value
        /// in place.
        /// </summary>
        public void SetParameter(ParameterId parameterId, string parameterValue)
        {
            VerifyParameter(parameterId, parameterValue);

            if (_parameters.ContainsKey(parameterId))
            {
                _parameters[parameterId] = parameterValue;
            }
            else
            {
                _parameters.Add(parameterId, parameterValue);
            }
        }

        /// <summary>
        /// Only checks that the text can be read as the setting's type; ranges are not checked, so
        /// a baud rate of "0" passes. An id without a case here throws NotImplementedException,
        /// which reaches the caller of SetParameter.
        /// </summary>
        private static void VerifyParameter(ParameterId parameterId, string parameterValue)
        {
            switch (parameterId)
            {
                case ParameterId.PORT_NAME:
                    // Port name and line ending only have to be non-null; an empty string, such as
                    // the default port name, is accepted.
                    if (parameterValue == null)
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue ?? "null", ParameterId.PORT_NAME));
                    }

                    break;
                case ParameterId.NEW_LINE:
                    if (parameterValue == null)
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue ?? "null", ParameterId.NEW_LINE));
                    }

                    break;
                case ParameterId.BAUD_RATE:
                case ParameterId.DATA_BITS:
                case ParameterId.READ_TIMEOUT:
                case ParameterId.WRITE_TIMEOUT:
                case ParameterId.READ_INTERVAL_TIMEOUT:
                    // Needs text that int.TryParse accepts: "9600" and "0009600" pass, while
                    // "9600.0" and "" fail.
                    if (!int.TryParse(parameterValue, out int _))
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue, parameterId));
                    }

                    break;
                case ParameterId.RTS_ENABLE:
                case ParameterId.DTR_ENABLE:

                    // bool.TryParse ignores case, so both "True", as written by bool.ToString, and
                    // "true" pass.
                    if (!bool.TryParse(parameterValue, out bool _))
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue, parameterId));
                    }

                    break;
                case ParameterId.HANDSHAKE:
                    if (!EnumHelper.ValueExist<System.IO.Ports.Handshake>(parameterValue))
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue, ParameterId.HANDSHAKE));
                    }

                    break;
                // Save writes stop bits as a number, such as "2" for StopBits.Two, which may fail
                // the EnumHelper check. Enum.Parse is then tried; it accepts names in any case and
                // numeric text.
                case ParameterId.STOP_BITS:
                    if (!EnumHelper.ValueExist<System.IO.Ports.StopBits>(parameterValue))
                    {
                        try
                        {
                            System.IO.Ports.StopBits stopBits = (System.IO.Ports.StopBits)Enum.Parse(typeof(System.IO.Ports.StopBits), parameterValue, true);
                        }
                        catch (Exception)
                        {
                            throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue, ParameterId.STOP_BITS));
                        }
                    }

                    break;
                case ParameterId.PARITY:
                    if (!EnumHelper.ValueExist<System.IO.Ports.Parity>(parameterValue))
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue, ParameterId.PARITY));
                    }

                    break;
                default:
                    throw new NotImplementedException(parameterId.ToString());
            }
        }

        /// <summary>
        /// Writes every parameter, so all of them read back when the file is loaded again.
        /// Failures are rethrown wrapped with the original exception as inner exception.
        /// </summary>
        public void Save(string filePath)
        {
            try
            {
                // append is false, so an existing file is replaced; the text is written as UTF-8.
                using (StreamWriter streamWriter = new StreamWriter(filePath, false, Encoding.UTF8))
                {
                    using (XmlTextWriter textWriter = new XmlTextWriter(streamWriter))
                    {
                        textWriter.Formatting = Formatting.Indented;
                        textWriter.WriteStartDocument();

                        textWriter.WriteStartElement("SerialPortParameters");

                        textWriter.WriteStartElement("Parameter");
                        textWriter.WriteAttributeString("Id", ParameterId.BAUD_RATE.ToString());
                        textWriter.WriteAttributeString("Value", BaudRate.ToString());
                        textWriter.WriteEndElement();

                        textWriter.WriteStartElement("Parameter");
                        textWriter.WriteAttributeString("Id", ParameterId.DATA_BITS.ToString());
                        textWriter.WriteAttributeString("Value", DataBits.ToString());
                        textWriter.WriteEndElement();

                        textWriter.WriteStartElement("Parameter");
                        textWriter.WriteAttributeString("Id", ParameterId.STOP_BITS.ToString());
                        // Stop bits are written as a number, while the other enum settings are
                        // written by name. The StopBits getter reads either form back through
                        // Enum.Parse.
                        textWriter.WriteAttributeString("Value", ((int)(StopBits)).ToString());
                        textWriter.WriteEndElement();

                        textWriter.WriteStartElement("Parameter");
                        textWriter.WriteAttributeString("Id", ParameterId.PARITY.ToString());
                        textWriter.WriteAttributeString("Value", Parity.ToString());
                        textWriter.WriteEndElement();

                        textWriter.WriteStartElement("Parameter");
                        textWriter.WriteAttributeString("Id", ParameterId.READ_TIMEOUT.ToString());
                        textWriter.WriteAttributeString("Value", ReadTimeout.ToString());
                        textWriter.WriteEndElement();

                        textWriter.WriteStartElement("Parameter");
                        textWriter.WriteAttributeString("Id", ParameterId.WRITE_TIMEOUT.ToString());
                        textWriter.WriteAttributeString("Value", WriteTimeout.ToString());
                        textWriter.WriteEndElement();

                        textWriter.WriteStartElement("Parameter");
                        textWriter.WriteAttributeString("Id", ParameterId.READ_INTERVAL_TIMEOUT.ToString());
                        textWriter.WriteAttributeString("Value", ReadIntervalTimeout.ToString());
                        textWriter.WriteEndElement();

                        textWriter.WriteStartElement("Parameter");
                        textWriter.WriteAttributeString("Id", ParameterId.PORT_NAME.ToString());
                        textWriter.WriteAttributeString("Value", PortName);
                        textWriter.WriteEndElement();

                        textWriter.WriteStartElement("Parameter");
                        textWriter.WriteAttributeString("Id", ParameterId.NEW_LINE.ToString());
                        textWriter.WriteAttributeString("Value", NewLine);
                        textWriter.WriteEndElement();

                        textWriter.WriteStartElement("Parameter");
                        textWriter.WriteAttributeString("Id", ParameterId.HANDSHAKE.ToString());
                        textWriter.WriteAttributeString("Value", Handshake.ToString());
                        textWriter.WriteEndElement();

                        textWriter.WriteStartElement("Parameter");
                        textWriter.WriteAttributeString("Id", ParameterId.RTS_ENABLE.ToString());
                        textWriter.WriteAttributeString("Value", RtsEnable.ToString());
                        textWriter.WriteEndElement();

                        textWriter.WriteStartElement("Parameter");
                        textWriter.WriteAttributeString("Id", ParameterId.DTR_ENABLE.ToString());
                        textWriter.WriteAttributeString("Value", DtrEnable.ToString());
                        textWriter.WriteEndElement();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Saving serial port parameters didn't succeed.", ex);
            }
        }

        /// <summary>
        /// Reads each typed getter here and assigns through the destination's setters, so every
        /// value is parsed and validated again. A null destination throws on the first assignment.
        /// </summary>
        public void CopyTo(SerialCommunicationPortParameters destinationObject)
        {
            destinationObject.Handshake = this.Handshake;
            destinationObject.DtrEnable = this.DtrEnable;
            destinationObject.RtsEnable = this.RtsEnable;
            destinationObject.BaudRate = this.BaudRate;
            destinationObject.Parity = this.Parity;
            destinationObject.StopBits = this.StopBits;
            destinationObject.DataBits = this.DataBits;
            destinationObject.ReadTimeout = this.ReadTimeout;
            destinationObject.WriteTimeout = this.WriteTimeout;
            destinationObject.ReadIntervalTimeout = this.ReadIntervalTimeout;
            destinationObject.PortName = this.PortName;
            destinationObject.NewLine = this.NewLine;
        }

        /// <summary>
        /// Serializes this object with XmlHelper and reads the text back into a new
        /// SerialCommunicationPortParameters.
        /// </summary>
        public ICommunicationPortParameters Clone()
        {
            return XmlHelper.Deserialize<SerialCommunicationPortParameters>(XmlHelper.Serialize(this));
        }

        public string PortName
        {
            get => GetParameter(ParameterId.PORT_NAME);
            set => SetParameter(ParameterId.PORT_NAME, value);
        }

        /// <summary>
        /// The numeric getters parse the stored text on every read; a value stored as "0009600"
        /// reads back as 9600.
        /// </summary>
        public int ReadTimeout
        {
            get => int.Parse(GetParameter(ParameterId.READ_TIMEOUT));
            set => SetParameter(ParameterId.READ_TIMEOUT, value.ToString());
        }

        public int WriteTimeout
        {
            get => int.Parse(GetParameter(ParameterId.WRITE_TIMEOUT));
            set => SetParameter(ParameterId.WRITE_TIMEOUT, value.ToString());
        }

        public int ReadIntervalTimeout
        {
            get => int.Parse(GetParameter(ParameterId.READ_INTERVAL_TIMEOUT));
            set => SetParameter(ParameterId.READ_INTERVAL_TIMEOUT, value.ToString());
        }

        public int BaudRate
        {
            get => int.Parse(GetParameter(ParameterId.BAUD_RATE));
            set => SetParameter(ParameterId.BAUD_RATE, value.ToString());
        }

        public int DataBits
        {
            get => int.Parse(GetParameter(ParameterId.DATA_BITS));
            set => SetParameter(ParameterId.DATA_BITS, value.ToString());
        }

        /// <summary>
        /// Parity and Handshake are stored by name through ToString and read back through
        /// EnumHelper.GetValue.
        /// </summary>
        public Parity Parity
        {
            get => EnumHelper.GetValue<Parity>(GetParameter(ParameterId.PARITY));
            set => SetParameter(ParameterId.PARITY, value.ToString());
        }

        /// <summary>
        /// Enum.Parse with ignoreCase true accepts the name from ToString as well as the numeric
        /// form that Save writes.
        /// </summary>
        public StopBits StopBits
        {
            get => (StopBits)Enum.Parse(typeof(StopBits), GetParameter(ParameterId.STOP_BITS), true);
            set => SetParameter(ParameterId.STOP_BITS, value.ToString());
        }

        /// <summary>
        /// Stored as "True" or "False" by bool.ToString; bool.Parse also accepts other casings from
        /// a file.
        /// </summary>
        public bool RtsEnable
        {
            get => bool.Parse(GetParameter(ParameterId.RTS_ENABLE));
            set => SetParameter(ParameterId.RTS_ENABLE, value.ToString());
        }

        public bool DtrEnable
        {
            get => bool.Parse(GetParameter(ParameterId.DTR_ENABLE));
            set => SetParameter(ParameterId.DTR_ENABLE, value.ToString());
        }

        public Handshake Handshake
        {
            get => EnumHelper.GetValue<Handshake>(GetParameter(ParameterId.HANDSHAKE));
            set => SetParameter(ParameterId.HANDSHAKE, value.ToString());
        }

        public string NewLine
        {
            get => GetParameter(ParameterId.NEW_LINE);
            set => SetParameter(ParameterId.NEW_LINE, value);
        }
        #endregion
    }
}
