/*
 * Wraps a byte array for an octet string value and builds it either from bytes or from text. The
 * string constructor keeps null as null and turns an empty string into a zero-length array. Text
 * that StringHelper.IsHexString accepts is read as hex bytes; any other text is taken as its ASCII
 * bytes. ToString writes the bytes back as hex through TypeConverter.
 */
using System;
using System.Text;
using ElneLio;
using CosemDlmsUtilities.Properties;
using Messages = CosemDlmsUtilities.Properties.Messages;

namespace CosemDlmsUtilities.CosemTypes
{
    /// <summary>
    /// Octed string.
    /// </summary>
    public sealed class OctetString
    {
        #region private members

        /// <summary>
        /// Octed string value.
        /// </summary>
        private byte[] _value;

        /// <summary>
        /// Octed string value.
        /// </summary>
        public byte[] Value
        {
            get { return _value; }
            set
            {
                if (value == null)
                {
                    _value = null;
                    return;
                }

                _value = value;
            }
        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="bytes">Value of octed string.</param>
        public OctetString(byte[] bytes)
        {
            // The array is stored as is, so later changes the caller makes to it show through
            // Value.
            _value = bytes;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="hexString">Value of octed string.</param>
        public OctetString(string hexString)
        {
            if (hexString == null)
            {
                _value = null;
                return;
            }

            // Empty text gives a zero-length array, kept distinct from null.
            if (hexString == "")
            {
                _value = new byte[0];
                return;
            }

            // Text that passes the hex test is read as hex even if it was meant as characters, so
            // text such as "1234" is converted by TypeConverter rather than taken as four ASCII
            // codes.
            if (StringHelper.IsHexString(hexString))
            {
                _value = TypeConverter.ConvertHexStringToBytes(hexString);
            }
            else
            {
                try
                {
                    _value = System.Text.Encoding.ASCII.GetBytes(hexString);
                }
                catch (Exception)
                {
                    throw new FormatException(string.Format(Messages.msgWrongValue, string.Format(Messages.msgExpectedVsReceived, "hex string e.g. \"415041300220313035\"", hexString)));
                }
            }
        }

        #region override methods

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>String representing class.</returns>
        public override string ToString()
        {
            return TypeConverter.ConvertBytesToHexString(_value);
        }

        #endregion
    }
}
