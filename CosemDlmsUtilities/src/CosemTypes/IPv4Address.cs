using ElneLio;
using CosemDlmsUtilities.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Text;

namespace CosemDlmsUtilities.CosemTypes
{
    /// <summary>
    /// IPv4 address class
    /// </summary>
    public sealed class IPv4Address
    {
        #region Private fields

        byte _a;
        byte _b;
        byte _c;
        byte _d;

        #endregion


        #region Public properties

        /// <summary>
        /// Element A of IPv4
        /// </summary>
        public byte A
        {
            get
            {
                return _a;
            }
            set
            {
                _a = value;
            }
        }

        /// <summary>
        /// Element B of IPv4
        /// </summary>
        public byte B
        {
            get
            {
                return _b;
            }
            set
            {
                _b = value;
            }
        }

        /// <summary>
        /// Element C of IPv4
        /// </summary>
        public byte C
        {
            get
            {
                return _c;
            }
            set
            {
                _c = value;
            }
        }

        /// <summary>
        /// Element D of IPv4
        /// </summary>
        public byte D
        {
            get
            {
                return _d;
            }
            set
            {
                _d = value;
            }
        }

        #endregion


        #region Constructors

        public IPv4Address(string ipv4Address)
        {
            if (string.IsNullOrEmpty(ipv4Address) || ipv4Address.ToUpper() == "NULL") return;

            if (IPv4Address.CheckIfIsIPv4Address(ipv4Address))
            {
                // Spaces also count as separators, so 192 168 1 10 is read the same as
                // 192.168.1.10.
                string[] fields = StringHelper.Split(ipv4Address, new char[] { '.', ' ' }, true);

                A = Convert.ToByte(fields[0]);
                B = Convert.ToByte(fields[1]);
                C = Convert.ToByte(fields[2]);
                D = Convert.ToByte(fields[3]);
            }
        }

        /// <summary>
        /// Nothing is checked first, so fewer than four elements, or a value that is not a number
        /// from 0 to 255, makes this constructor throw.
        /// </summary>
        public IPv4Address(string[] fieldsValues)
        {
            A = Convert.ToByte(fieldsValues[0]);
            B = Convert.ToByte(fieldsValues[1]);
            C = Convert.ToByte(fieldsValues[2]);
            D = Convert.ToByte(fieldsValues[3]);
        }

        public IPv4Address(byte a, byte b, byte c, byte d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        #endregion


        #region Static methods

        public static bool CheckIfIsIPv4Address(string ipv4Address)
        {
            if (string.IsNullOrEmpty(ipv4Address) || ipv4Address.ToUpper() == "NULL") return false;
            
            try
            {
                string[] fields = StringHelper.Split(ipv4Address, new char[] { '.', ' ' }, true);
                if(fields.Length != 4) return false;
                for (int i = 0; i < fields.Length; i++)
                    Convert.ToByte(fields[i]);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static IPv4Address ConvertFromNumber(uint ipv4Address)
        { 
            var response = BitConverter.GetBytes(ipv4Address);
            if (BitConverter.IsLittleEndian)
            {
                response = TypeHelper.RevertSequenceOfBytes(response);
            }

            return new IPv4Address(response[0], response[1], response[2], response[3]);
        }

        public static uint ConvertToNumber(IPv4Address ipv4Address)
        {
            var response = new List<byte>() { ipv4Address.A, ipv4Address.B, ipv4Address.C, ipv4Address.D };
            if (BitConverter.IsLittleEndian)
            {
                response.Reverse();
            }

            return BitConverter.ToUInt32(response.ToArray(), 0);
        }

        #endregion
        #region Public methods
        public override string ToString()
        {
            string resultString = "";

            // Iterates the public properties by reflection, so any public property added later
            // would also appear in the output. Each value is followed by a dot and the last dot is
            // cut off, giving for example 192.168.1.10.
            PropertyInfo[] attributes = this.GetType().GetProperties();
            foreach (PropertyInfo attribute in attributes)
            {
                string attributeString = attribute.GetValue(this, null).ToString();
                resultString += attributeString + ".";
            }
            resultString = resultString.Remove(resultString.Length - 1, 1);
            return resultString;
        }
        #endregion
    }
}
