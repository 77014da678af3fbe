using System;
using System.Reflection;
using ElneLio;
using CosemDlmsUtilities.Properties;
using Messages = CosemDlmsUtilities.Properties.Messages;

namespace CosemDlmsUtilities.CosemTypes
{
    /// <summary>
    /// Class MACAddress.
    /// </summary>
    public sealed class MACAddress
    {
        #region private members

        /// <summary>
        /// The six bytes in written order; ToString walks the properties in this declaration order.
        /// </summary>
        private byte _a;
        private byte _b;
        private byte _c;
        private byte _d;
        private byte _e;
        private byte _f;

        /// <summary>
        /// Property A of MACAddress.
        /// </summary>
        public byte A
        {
            get { return _a; }
            set { _a = value; }
        }

        /// <summary>
        /// Property B of MACAddress.
        /// </summary>
        public byte B
        {
            get { return _b; }
            set { _b = value; }
        }

        /// <summary>
        /// Property C of MACAddress.
        /// </summary>
        public byte C
        {
            get { return _c; }
            set { _c = value; }
        }

        /// <summary>
        /// Property D of MACAddress.
        /// </summary>
        public byte D
        {
            get { return _d; }
            set { _d = value; }
        }

        /// <summary>
        /// Property E of MACAddress.
        /// </summary>
        public byte E
        {
            get { return _e; }
            set { _e = value; }
        }

        /// <summary>
        /// Property F of MACAddress.
        /// </summary>
        public byte F
        {
            get { return _f; }
            set { _f = value; }
        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="a">A member of MACAddress.</param>
        /// <param name="b">B member of MACAddress.</param>
        /// <param name="c">C member of MACAddress.</param>
        /// <param name="d">D member of MACAddress.</param>
        /// <param name="e">E member of MACAddress.</param>
        /// <param name="f">F member of MACAddress.</param>
        public MACAddress(byte a, byte b, byte c, byte d, byte e, byte f)
        {
            A = a;
            B = b;
            C = c;
            D = d;
            E = e;
            F = f;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fieldsValues"> Array of 6 byte values. </param>
        public MACAddress(string[] fieldsValues)
        {
            // These strings are parsed as decimal, while the single-string constructor parses hex.
            A = Convert.ToByte(fieldsValues[0]);
            B = Convert.ToByte(fieldsValues[1]);
            C = Convert.ToByte(fieldsValues[2]);
            D = Convert.ToByte(fieldsValues[3]);
            E = Convert.ToByte(fieldsValues[4]);
            F = Convert.ToByte(fieldsValues[5]);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="macAddress">String representing MAC address.</param>
        public MACAddress(string macAddress)
        {
            // A null input or the text "NULL" in any letter case leaves all six bytes at zero.
            if (macAddress == null || macAddress.ToUpper() == "NULL")
                return;

            if (CheckIfIsMACAddress(macAddress))
            {
                // Both ':' and ' ' separate the bytes, so "00:1A:2B:3C:4D:5E" and "00 1A 2B 3C 4D
                // 5E" parse the same way.
                var splitMACAddress = StringHelper.Split(macAddress, new[] { ':', ' ' }, true);
                A = Convert.ToByte(splitMACAddress[0], 16);
                B = Convert.ToByte(splitMACAddress[1], 16);
                C = Convert.ToByte(splitMACAddress[2], 16);
                D = Convert.ToByte(splitMACAddress[3], 16);
                E = Convert.ToByte(splitMACAddress[4], 16);
                F = Convert.ToByte(splitMACAddress[5], 16);
            }
            else
                throw new Exception(Messages.msgWrongValueOfMACAddress + " " + macAddress);
        }

        /// <summary>
        /// Method checks whether the parameter contains proper MAC address.
        /// </summary>
        /// <param name="macAddress">In parameter macAddress class of type string.</param>
        /// <returns>True if macAddress parameter is MAC address.</returns>
        public static bool CheckIfIsMACAddress(string macAddress)
        {
            if (macAddress == null || macAddress.ToUpper() == "NULL")
                return true;

            try
            {
                var splitMACAddress = StringHelper.Split(macAddress, new[] { ':', ' ' }, true);
                // Only the first six parts are checked, so extra parts are accepted and ignored.
                // With fewer than six parts the indexing throws, and the method returns false.
                for (int i = 0; i < 6; i++)
                    Convert.ToByte(splitMACAddress[i], 16);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #region Overrided methods

        /// <summary>
        /// Overrided ToString method.
        /// </summary>
        /// <returns>String representing obj.</returns>
        public override string ToString()
        {
            string strMACAddress = "";

            foreach (PropertyInfo pi in GetType().GetProperties())
            {
                // Each byte becomes two uppercase hex digits and the bytes are joined with ':'.
                string atr = BitConverter.ToString(new[] { (byte)pi.GetValue(this, null) });
                atr = atr.Replace("-", "");
                strMACAddress += atr + ":";
            }

            strMACAddress = strMACAddress.Remove(strMACAddress.Length - 1, 1);
            return strMACAddress;
        }

        #endregion
    }
}
