/*
 * Stores USB serial link settings as strings in one dictionary and exposes them through typed
 * properties that convert on every access. Each typed setter formats its value as a string and
 * calls SetParameter, which runs VerifyParameter before storing; each getter fetches the string
 * with GetParameter and parses it. The constructor gives every id that VerifyParameter accepts a
 * default value, so all getters work straight after construction. Clone copies through XML
 * serialization rather than through the dictionary.
 */
using System;
using System.Collections.Generic;
using ElneLio.Communication;
using ElneLio.ForAndroid.Properties;
using Hoho.Android.UsbSerial.Driver;

namespace ElneLio.ForAndroid.Communication.Serial
{
    /// <summary>
    /// Holds USB serial port settings as strings keyed by ParameterId, like ElneLio's
    /// SerialCommunicationPortParameters, but with the USB serial driver's Parity and StopBits and
    /// this library's Handshake. Every write goes through VerifyParameter, so a stored value always
    /// parses back through its typed property.
    /// </summary>
    public class SerialCommunicationPortParameters : ISerialCommunicationPortParameters
    {
        /// <summary>
        /// The dictionary is the only state; a missing key makes GetParameter return null, and the
        /// numeric, bool and enum getters then throw when they parse null.
        /// </summary>
        private readonly Dictionary<ParameterId, string> _parameters = new Dictionary<ParameterId, string>();

        public SerialCommunicationPortParameters()
        {
            // Without this call every typed getter except PortName and NewLine would throw on its
            // first read.
            InitializeByDefaultValues();
        }

        /// <summary>
        /// The same defaults as ElneLio's serial parameters.
        /// </summary>
        private void InitializeByDefaultValues()
        {
            Handshake = Handshake.None;
            DtrEnable = true;
            RtsEnable = true;
            BaudRate = 9600;
            Parity = Parity.None;
            // Stored as the member name from ToString, for example "Two", which the
            // case-insensitive Enum.Parse in the StopBits getter reads back.
            StopBits = StopBits.Two;
            DataBits = 8;
            // -1 passes VerifyParameter because only int parsing is checked, not a range.
            ReadTimeout = -1;
            WriteTimeout = -1;
            ReadIntervalTimeout = 0;
            // PORT_NAME only rejects null, so an empty name is accepted as the default.
            PortName = "";
            NewLine = "\r\n";
        }

        #region ISerialCommunicationPortParameters
        public string GetParameter(ParameterId parameterId)
        {
            // VerifyParameter rejects null for every id it handles, so a null result here means
            // the id was never set.
            return _parameters.ContainsKey(parameterId) ? _parameters[parameterId] : null;
        }

        /// <summary>
        /// Verification happens before storing, so a rejected value leaves the previous value in
        /// place.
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
                // Add is reached only for a key not yet present, so it cannot fail on a duplicate
                // key.
                _parameters.Add(parameterId, parameterValue);
            }
        }

        /// <summary>
        /// Checks that a string value can later be parsed by the matching typed getter. Any
        /// ParameterId without a case throws NotImplementedException.
        /// </summary>
        private static void VerifyParameter(ParameterId parameterId, string parameterValue)
        {
            switch (parameterId)
            {
                case ParameterId.PORT_NAME:
                case ParameterId.NEW_LINE:
                    // Only null is rejected; any other string, including an empty one, is stored
                    // as it stands.
                    if (parameterValue == null)
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, "null", parameterId));
                    }

                    break;
                case ParameterId.BAUD_RATE:
                case ParameterId.DATA_BITS:
                case ParameterId.READ_TIMEOUT:
                case ParameterId.WRITE_TIMEOUT:
                case ParameterId.READ_INTERVAL_TIMEOUT:
                    // For example "9600" and "-1" pass, while "9600.0", "abc" and null fail; no
                    // range is checked.
                    if (!int.TryParse(parameterValue, out int _))
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue, parameterId));
                    }

                    break;
                case ParameterId.RTS_ENABLE:
                case ParameterId.DTR_ENABLE:
                    // bool.TryParse ignores case, so "true" and "FALSE" both pass and later read
                    // back through bool.Parse.
                    if (!bool.TryParse(parameterValue, out bool _))
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue, parameterId));
                    }

                    break;
                // Names or numbers, as Enum.TryParse takes them, ignoring case.
                case ParameterId.HANDSHAKE:
                    // The Handshake getter uses the same case-insensitive parse, so any value
                    // accepted here also reads back.
                    if (!Enum.TryParse(parameterValue, true, out Handshake _))
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue, parameterId));
                    }

                    break;
                case ParameterId.STOP_BITS:
                    // The setter stores the name, for example "Two"; a value given directly
                    // through SetParameter may also be a number.
                    if (!Enum.TryParse(parameterValue, true, out StopBits _))
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue, parameterId));
                    }

                    break;
                case ParameterId.PARITY:
                    if (!Enum.TryParse(parameterValue, true, out Parity _))
                    {
                        throw new ArgumentException(string.Format(Messages.msgIncorrectParameter, parameterValue, parameterId));
                    }

                    break;
                default:
                    // Reached for a ParameterId with no case here; SetParameter then stores
                    // nothing.
                    throw new NotImplementedException(parameterId.ToString());
            }
        }

        /// <summary>
        /// Round-trips through XmlHelper; the result holds only what that serialization preserves.
        /// </summary>
        public ICommunicationPortParameters Clone()
        {
            return XmlHelper.Deserialize<SerialCommunicationPortParameters>(XmlHelper.Serialize(this));
        }

        public string PortName
        {
            get => GetParameter(ParameterId.PORT_NAME);
            // PortName and NewLine hand back the stored string unchanged, with no parsing.
            set => SetParameter(ParameterId.PORT_NAME, value);
        }

        public int ReadTimeout
        {
            // Parses the stored string on every read; for example, a stored "-1" reads as -1.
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

        public Parity Parity
        {
            get => (Parity)Enum.Parse(typeof(Parity), GetParameter(ParameterId.PARITY), true);
            // Written by name and read back with a case-insensitive parse, so "none" set through
            // SetParameter also reads as Parity.None.
            set => SetParameter(ParameterId.PARITY, value.ToString());
        }

        public StopBits StopBits
        {
            get => (StopBits)Enum.Parse(typeof(StopBits), GetParameter(ParameterId.STOP_BITS), true);
            set => SetParameter(ParameterId.STOP_BITS, value.ToString());
        }

        public bool RtsEnable
        {
            get => bool.Parse(GetParameter(ParameterId.RTS_ENABLE));
            // bool.ToString yields "True" or "False", both of which VerifyParameter accepts.
            set => SetParameter(ParameterId.RTS_ENABLE, value.ToString());
        }

        public bool DtrEnable
        {
            get => bool.Parse(GetParameter(ParameterId.DTR_ENABLE));
            set => SetParameter(ParameterId.DTR_ENABLE, value.ToString());
        }

        public Handshake Handshake
        {
            get => (Handshake)Enum.Parse(typeof(Handshake), GetParameter(ParameterId.HANDSHAKE), true);
            // Stored by name from ToString; the getter parses it with the same case-insensitive
            // rule VerifyParameter applied.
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
