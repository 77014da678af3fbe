/*
 * Keeps Bluetooth link settings as strings in a dictionary, and the typed properties convert them
 * on each read and write. Every write goes through SetParameter, which runs VerifyParameter first.
 * The file constructor reads each Parameter element's Id and Value attributes, maps Id to a
 * ParameterId and stores the value through the same verified path. Any exception during loading
 * switches the instance to defaults. Clone builds its copy by serializing this instance to XML and
 * deserializing the result.
 */
using ElneLio.Properties;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Xml;

namespace ElneLio.Communication.Bluetooth
{
    /// <summary>
    /// Holds Bluetooth link settings as verified strings keyed by ParameterId. MeterLdn and MtuSize
    /// are plain properties outside that store and are never verified.
    /// </summary>
    public class BluetoothCommunicationPortParameters : IBluetoothCommunicationPortParameters
    {
        /// <summary>
        /// Values are held as text, so each typed getter parses on every read; an unset key yields
        /// null, and int.Parse then throws ArgumentNullException.
        /// </summary>
        private readonly Dictionary<ParameterId, string> _parameters = new Dictionary<ParameterId, string>();

        public BluetoothCommunicationPortParameters()
        {
            InitializeByDefaultValues();
        }

        public BluetoothCommunicationPortParameters(string filePath)
        {
            try
            {
                // Unlike the serial class, defaults are not set before loading, so parameters
                // missing from the file stay unset and their getters throw until set; defaults
                // apply only when loading fails.
                XmlDocument document = new XmlDocument();
                document.Load(filePath);

                XmlNodeList nodes = document.SelectNodes("//Parameter");
                SetParametersValues(nodes);
            }
            catch (Exception ex)
            {
                // On failure values already read are discarded and replaced by defaults.
                Communication.Logging.CommunicationLogManager.Log("BLUETOOTH.PARAMETERS", Messages.msgUnsuccessfulReadingOfTcpIpParametersFromFile + " " + ex.Message);
                InitializeByDefaultValues();
            }
        }

        private void SetParametersValues(XmlNodeList parametersNodes)
        {
            foreach (XmlNode node in parametersNodes)
            {
                // A node missing either attribute is skipped without error, so a partial file
                // still loads the parameters it does contain.
                if (node.Attributes != null && (node.Attributes["Id"] != null && node.Attributes["Value"] != null))
                {
                    string idText = node.Attributes["Id"].Value;
                    string parameterValue = node.Attributes["Value"].Value;

                    // The mapped id is verified like any setter call, so an id with no case in
                    // VerifyParameter throws and sends the constructor into its catch block.
                    ParameterId parameterId = EnumHelper.GetValue<ParameterId>(idText);
                    SetParameter(parameterId, parameterValue);
                }
            }
        }

        /// <summary>
        /// Address has no default, so it reads as null until set.
        /// </summary>
        private void InitializeByDefaultValues()
        {
            // Each assignment goes through its property setter and so through VerifyParameter; for
            // example 19200 is stored as the text "19200" and checked with int.TryParse.
            MeterBaudRate = 19200;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;

            ReadTimeout = 1000;
            WriteTimeout = 1000;
            ReadIntervalTimeout = 8;
        }

        #region IBluetoothCommunicationPortParameters

        public string MeterLdn { get; set; }
        public int MtuSize { get; set; }

        public string Address
        {
            get => GetParameter(ParameterId.ADDRESS);
            set => SetParameter(ParameterId.ADDRESS, value);
        }

        public int ReadTimeout
        {
            // Parsing cannot fail on a stored value, because the setter accepted it only after
            // int.TryParse succeeded; no range is checked, so "-5" is stored and read back as -5.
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

        public int MeterBaudRate
        {
            get => int.Parse(GetParameter(ParameterId.BAUD_RATE));
            set => SetParameter(ParameterId.BAUD_RATE, value.ToString());
        }

        public int DataBits
        {
            get => int.Parse(GetParameter(ParameterId.DATA_BITS));
            set => SetParameter(ParameterId.DATA_BITS, value.ToString());
        }

        public Parity Parity
        {
            // The setter stores the enum name from ToString, for example "None", which is the form
            // EnumHelper.ValueExist is asked to accept.
            get => EnumHelper.GetValue<Parity>(GetParameter(ParameterId.PARITY));
            set => SetParameter(ParameterId.PARITY, value.ToString());
        }

        public StopBits StopBits
        {
            // Parsing ignores case, so a stored "one" reads back as StopBits.One.
            get => (StopBits)Enum.Parse(typeof(StopBits), GetParameter(ParameterId.STOP_BITS), true);
            set => SetParameter(ParameterId.STOP_BITS, value.ToString());
        }

        public string GetParameter(ParameterId parameterId)
        {
            // Null stands for "never set", which is what Address returns after the default
            // constructor runs.
            return _parameters.ContainsKey(parameterId) ? _parameters[parameterId] : null;
        }

        public void SetParameter(ParameterId parameterId, string parameterValue)
        {
            // Verification comes before storage, so a rejected value throws and the earlier value
            // for that id stays in place.
            VerifyParameter(parameterId, parameterValue);

            // Update or insert keeps exactly one entry per id, so setting the same id twice keeps
            // only the last value.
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
        /// ADDRESS rejects only the empty string; null passes. Ids with no case here, such as the
        /// serial-only ones, throw ArgumentOutOfRangeException.
        /// </summary>
        public void VerifyParameter(ParameterId parameterId, string parameterValue)
        {
            switch (parameterId)
            {
                case ParameterId.ADDRESS:
                    if (parameterValue == string.Empty)
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue, parameterId));
                    }

                    break;
                case ParameterId.BAUD_RATE:
                case ParameterId.DATA_BITS:
                case ParameterId.READ_TIMEOUT:
                case ParameterId.WRITE_TIMEOUT:
                case ParameterId.READ_INTERVAL_TIMEOUT:
                    // The initial 1000 is always overwritten by TryParse; only the parse result
                    // matters.
                    int parameterIntValue = 1000;
                    // Whitespace or a value beyond the int range, such as "99999999999", fails
                    // TryParse and is rejected.
                    if (!int.TryParse(parameterValue, out parameterIntValue))
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue, parameterId));
                    }

                    break;
                // Unlike the serial class there is no numeric fallback, so a StopBits value is
                // accepted only if EnumHelper.ValueExist accepts it.
                case ParameterId.STOP_BITS:
                    if (!EnumHelper.ValueExist<System.IO.Ports.StopBits>(parameterValue))
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue, parameterId));
                    }

                    break;
                case ParameterId.PARITY:
                    if (!EnumHelper.ValueExist<System.IO.Ports.Parity>(parameterValue))
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue, parameterId));
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(parameterId), parameterId, null);
            }
        }

        public ICommunicationPortParameters Clone()
        {
            // Because the copy comes from deserialized text, it holds its own dictionary rather
            // than sharing this instance's dictionary.
            return XmlHelper.Deserialize<BluetoothCommunicationPortParameters>(XmlHelper.Serialize(this));
        }

        #endregion

    }
}
