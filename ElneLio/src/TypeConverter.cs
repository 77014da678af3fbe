using System;
using System.Text;

namespace ElneLio
{
    /// <summary>
    /// Conversions between bytes, hex strings and text. Hex strings are upper case with no
    /// separators, two characters per byte, e.g. "0A1B".
    /// </summary>
    public static class TypeConverter
    {
        /// <summary>
        /// A null buffer gives an empty string.
        /// </summary>
        public static string ConvertBytesToHexString(byte[] bytes)
        {
            if (bytes == null)
            {
                return "";
            }

            return Convert.ToHexString(bytes);
        }

        /// <summary>
        /// Throws FormatException on an odd length or a character that is not a hex digit.
        /// </summary>
        public static byte[] ConvertHexStringToBytes(string hexString)
        {
            return Convert.FromHexString(hexString);
        }

        /// <summary>
        /// True when the hex string decodes to bytes that are all printable ASCII characters.
        /// </summary>
        public static bool HexStringCanBeConvertedToNormalString(string hexString)
        {
            if (!StringHelper.IsHexString(hexString))
            {
                return false;
            }

            foreach (byte b in ConvertHexStringToBytes(hexString))
            {
                if (b < 0x20 || b > 0x7E)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Decodes the hex string and reads its bytes as ASCII text.
        /// </summary>
        public static string ConvertHexStringToNormalString(string hexString)
        {
            return Encoding.ASCII.GetString(ConvertHexStringToBytes(hexString));
        }
    }
}
