/*
 * Holds address, port number and timeout settings for a TCP/IP connection, filled either from
 * built-in defaults or from an XML file of Parameter elements with Id and Value attributes.
 * Loading collects every element into a ParameterId-keyed dictionary, then validates each known
 * key and falls back per key when one is missing. Any exception during loading or validation is
 * logged, and all values are replaced with the defaults. GetParameter and SetParameter give string
 * access to the same five properties. Clone returns an instance rebuilt from an XML serialization
 * of this one.
 */
using System;
using System.Collections.Generic;
using ElneLio.Communication.Logging;
using System.Xml;
using ElneLio.Properties;

namespace ElneLio.Communication.TcpIp
{
    public class TcpIpCommunicationPortParameters : ITcpIpCommunicationPortParameters
    {
        #region ITcpIpCommunicationPortParameters Members

        public string AddressIp { get; set; }
        public int PortNumber { get; set; }
        public int ReceiveTimeout { get; set; }
        public int SendTimeout { get; set; }
        public int ReadIntervalTimeout { get; set; }
        #endregion

        public TcpIpCommunicationPortParameters()
        {
            InitializeByDefaultValues();
        }

        /// <summary>
        /// A missing file, malformed XML, unknown or duplicate Id, empty address or non-numeric
        /// number all end in the catch, which overwrites every property with the defaults,
        /// including values already read from the file.
        /// </summary>
        public TcpIpCommunicationPortParameters(string filePath)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(filePath);
                XmlNodeList parameterNodes = xmlDoc.SelectNodes("//Parameter");
                SetParametersValues(parameterNodes);
            }
            catch (Exception ex)
            {
                CommunicationLogManager.Log("TCP.PARAMETERS",
                    Messages.msgUnsuccessfulReadingOfTcpIpParametersFromFile + " " + ex.Message, true);
                InitializeByDefaultValues();
            }
        }

        private void SetParametersValues(XmlNodeList parametersNodes)
        {
            Dictionary<ParameterId, string> parameters = new Dictionary<ParameterId, string>();

            foreach (XmlNode node in parametersNodes)
            {
                if (node.Attributes != null && node.Attributes["Id"] != null && node.Attributes["Value"] != null)
                {
                    string id = node.Attributes["Id"].Value;
                    string value = node.Attributes["Value"].Value;
                    // Enum.Parse is case-sensitive here, so an Id must exactly match a ParameterId
                    // name; Ids for parameters other than the five below are accepted and ignored.
                    ParameterId parameterId = (ParameterId)Enum.Parse(typeof(ParameterId), id);

                    // Dictionary.Add throws on a repeated Id, which sends the whole load to the
                    // constructor's default fallback.
                    parameters.Add(parameterId, value);
                }
            }

            string addressIp = "";
            // A missing ADDRESS_IP leaves the address empty, while a present but empty value is
            // rejected.
            if (parameters.ContainsKey(ParameterId.ADDRESS_IP))
            {
                addressIp = parameters[ParameterId.ADDRESS_IP];
                if (addressIp == String.Empty)
                    throw new ArgumentException(string.Format(Messages.msgIncorrectParameter,
                        parameters[ParameterId.ADDRESS_IP], ParameterId.ADDRESS_IP));
            }
            this.AddressIp = addressIp;

            // Fallbacks for keys absent from the file are 81, 1000, 1000 and 10, so a file that
            // omits the timeouts yields 1000 ms, not the 30000 ms set by the parameterless
            // constructor.
            int portNumber = 81;
            if (parameters.ContainsKey(ParameterId.PORT_NUMBER)
                && !int.TryParse(parameters[ParameterId.PORT_NUMBER], out portNumber))
                throw new ArgumentException(string.Format(Messages.msgIncorrectParameter,
                    parameters[ParameterId.PORT_NUMBER], ParameterId.PORT_NUMBER));
            this.PortNumber = portNumber;

            int recTimeout = 1000;
            if (parameters.ContainsKey(ParameterId.RECEIVE_TIMEOUT)
                && !int.TryParse(parameters[ParameterId.RECEIVE_TIMEOUT], out recTimeout))
                throw new ArgumentException(string.Format(Messages.msgIncorrectParameter,
                    parameters[ParameterId.RECEIVE_TIMEOUT], ParameterId.RECEIVE_TIMEOUT));
            this.ReceiveTimeout = recTimeout;

            int sendTimeout = 1000;
            if (parameters.ContainsKey(ParameterId.SEND_TIMEOUT)
                && !int.TryParse(parameters[ParameterId.SEND_TIMEOUT], out sendTimeout))
                throw new ArgumentException(string.Format(Messages.msgIncorrectParameter,
                    parameters[ParameterId.SEND_TIMEOUT], ParameterId.SEND_TIMEOUT));
            this.SendTimeout = sendTimeout;

            int txRxIntervalTimeout = 10;
            if (parameters.ContainsKey(ParameterId.READ_INTERVAL_TIMEOUT)
                && !int.TryParse(parameters[ParameterId.READ_INTERVAL_TIMEOUT], out txRxIntervalTimeout))
                throw new ArgumentException(string.Format(Messages.msgIncorrectParameter,
                    parameters[ParameterId.READ_INTERVAL_TIMEOUT], ParameterId.READ_INTERVAL_TIMEOUT));
            this.ReadIntervalTimeout = txRxIntervalTimeout;
        }

        private void InitializeByDefaultValues()
        {
            AddressIp = "0.0.0.0";
            PortNumber = 81;
            ReceiveTimeout = 30000;
            SendTimeout = 30000;
            ReadIntervalTimeout = 10;
        }

        /// <summary>
        /// Unknown ids, including serial-only ones, return null.
        /// </summary>
        public string GetParameter(ParameterId parameterId)
        {
            switch (parameterId)
            {
            case ParameterId.ADDRESS_IP:
                return this.AddressIp;
            case ParameterId.PORT_NUMBER:
                return this.PortNumber.ToString();
            case ParameterId.RECEIVE_TIMEOUT:
                return this.ReceiveTimeout.ToString();
            case ParameterId.SEND_TIMEOUT:
                return this.SendTimeout.ToString();
            case ParameterId.READ_INTERVAL_TIMEOUT:
                return this.ReadIntervalTimeout.ToString();
            default:
                return null;
            }
        }

        /// <summary>
        /// Numeric values go through int.Parse, so a non-numeric string throws FormatException to
        /// the caller; unknown ids are ignored.
        /// </summary>
        public void SetParameter(ParameterId parameterId, string parameterValue)
        {
            switch (parameterId)
            {
            case ParameterId.ADDRESS_IP:
                this.AddressIp = parameterValue;
                break;
            case ParameterId.PORT_NUMBER:
                this.PortNumber = int.Parse(parameterValue);
                break;
            case ParameterId.RECEIVE_TIMEOUT:
                this.ReceiveTimeout = int.Parse(parameterValue);
                break;
            case ParameterId.SEND_TIMEOUT:
                this.SendTimeout = int.Parse(parameterValue);
                break;
            case ParameterId.READ_INTERVAL_TIMEOUT:
                this.ReadIntervalTimeout = int.Parse(parameterValue);
                break;
            default:
                break;
            }
        }

        public ICommunicationPortParameters Clone()
        {
            string xml = XmlHelper.Serialize<TcpIpCommunicationPortParameters>(this);
            return XmlHelper.Deserialize<TcpIpCommunicationPortParameters>(xml);
        }
    }
}
