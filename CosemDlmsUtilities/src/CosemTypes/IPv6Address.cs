/*
 * Holds an IPv6 address as eight 16-bit groups A to H and converts between that form and text. The
 * string constructor trims the input and validates it with CheckIfIsIPv6Address. It then hands the
 * text to one of two private fillers: full eight-group text is split on ':' and read as hex, while
 * text with "::" has its missing groups filled with zeros. The compressed-form filler and ToString
 * reach the groups through reflection, so they depend on GetProperties listing A to H in
 * declaration order. ToString writes all eight groups back as hex, joined by ':' and never
 * compressed.
 */
using System;
using System.Reflection;
using ElneLio;
using log4net;
using CosemDlmsUtilities.Properties;
using Messages = CosemDlmsUtilities.Properties.Messages;

namespace CosemDlmsUtilities.CosemTypes
{
    /// <summary>
    /// IPv6Address structure.
    /// </summary>
    public sealed class IPv6Address
    {
        #region private members

        /// <summary>
        /// The eight groups in address order, A first; each starts at zero, which is the value left
        /// by the default constructor and by null or "NULL" input.
        /// </summary>
        private ushort _a;
        private ushort _b;
        private ushort _c;
        private ushort _d;
        private ushort _e;
        private ushort _f;
        private ushort _g;
        private ushort _h;

        /// <summary>
        /// Property A of IPv6Address.
        /// </summary>
        public ushort A
        {
            get { return _a; }
            set { _a = value; }
        }

        /// <summary>
        /// Property B of IPv6Address.
        /// </summary>
        public ushort B
        {
            get { return _b; }
            set { _b = value; }
        }

        /// <summary>
        /// Property C of IPv6Address.
        /// </summary>
        public ushort C
        {
            get { return _c; }
            set { _c = value; }
        }

        /// <summary>
        /// Property D of IPv6Address.
        /// </summary>
        public ushort D
        {
            get { return _d; }
            set { _d = value; }
        }

        /// <summary>
        /// Property E of IPv6Address.
        /// </summary>
        public ushort E
        {
            get { return _e; }
            set { _e = value; }
        }

        /// <summary>
        /// Property F of IPv6Address.
        /// </summary>
        public ushort F
        {
            get { return _f; }
            set { _f = value; }
        }

        /// <summary>
        /// Property G of IPv6Address.
        /// </summary>
        public ushort G
        {
            get { return _g; }
            set { _g = value; }
        }

        /// <summary>
        /// Property H of IPv6Address.
        /// </summary>
        public ushort H
        {
            get { return _h; }
            set { _h = value; }
        }

        #endregion

        /// <summary>
        /// Default constructor. Sets all 8 fields to zero.
        /// </summary>
        public IPv6Address()
        {
        }

        /// <summary>
        /// Constructor sets values by parsing ipv6 address.
        /// </summary>
        public IPv6Address(string ipv6Address)
        {
            // Null or any casing of "NULL" is treated as no address: the constructor returns early
            // and every group stays zero.
            if (ipv6Address == null || ipv6Address.ToUpper() == "NULL")
                return;

            // Trimming happens after the null test, so surrounding spaces are allowed around an
            // address.
            ipv6Address = ipv6Address.Trim();

            // Invalid text throws rather than leaving a partly filled object; a valid string with
            // "::" goes to the zero-filling path, any other valid string to the eight-group path.
            if (CheckIfIsIPv6Address(ipv6Address))
            {
                bool isCompleteIPv6 = !ipv6Address.Contains("::");

                if (isCompleteIPv6)
                {
                    SetValuesFromCompleteIPv6Address(ipv6Address);
                    return;
                }

              if (!isCompleteIPv6)
                {
                    SetValuesFromNotCompleteIPv6Address(ipv6Address);
                    return;
                }
            }
            else
                throw new Exception(Messages.msgWrongValueOfIP6Address + " " + ipv6Address);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fieldsValues"> Array of 8 ushort number values. </param>
        public IPv6Address(string[] fieldsValues)
        {
            // Each entry is read as hexadecimal, so "ff" gives 255; the array needs at least eight
            // entries, and entries after the eighth are ignored.
            A = Convert.ToUInt16(fieldsValues[0], 16);
            B = Convert.ToUInt16(fieldsValues[1], 16);
            C = Convert.ToUInt16(fieldsValues[2], 16);
            D = Convert.ToUInt16(fieldsValues[3], 16);
            E = Convert.ToUInt16(fieldsValues[4], 16);
            F = Convert.ToUInt16(fieldsValues[5], 16);
            G = Convert.ToUInt16(fieldsValues[6], 16);
            H = Convert.ToUInt16(fieldsValues[7], 16);
        }

        /// <summary>
        /// Copies the eight groups in order, a to A through h to H, with no checks since any ushort
        /// is a valid group.
        /// </summary>
        public IPv6Address(ushort a, ushort b, ushort c, ushort d, ushort e, ushort f, ushort g, ushort h)
        {
            A = a;
            B = b;
            C = c;
            D = d;
            E = e;
            F = f;
            G = g;
            H = h;
        }

        /// <summary>
        /// Called only after validation found no "::" and exactly eight ':'-separated parts, so
        /// indexes 0 to 7 exist.
        /// </summary>
        private void SetValuesFromCompleteIPv6Address(string ipv6Address)
        {
            string[] fieldsValues = StringHelper.Split(ipv6Address, new[] { ':' }, true);

            A = Convert.ToUInt16(fieldsValues[0], 16);
            B = Convert.ToUInt16(fieldsValues[1], 16);
            C = Convert.ToUInt16(fieldsValues[2], 16);
            D = Convert.ToUInt16(fieldsValues[3], 16);
            E = Convert.ToUInt16(fieldsValues[4], 16);
            F = Convert.ToUInt16(fieldsValues[5], 16);
            G = Convert.ToUInt16(fieldsValues[6], 16);
            H = Convert.ToUInt16(fieldsValues[7], 16);
        }

        private void SetValuesFromNotCompleteIPv6Address(string ipv6Address)
        {
            // Cutting at "::" leaves the groups before the gap and those after it. The branches
            // below then work out where the zero groups belong from how many parts remain and
            // whether the input began with "::".
            string[] fields = ipv6Address.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries);

            // Text that is only "::" leaves no parts, so all eight groups are set to zero.
            if (fields.Length == 0)
                foreach (PropertyInfo pi in GetType().GetProperties())
                    pi.SetValue(this, (ushort) 0, null);

            // One part means the gap is at one end. For "::1" the part holds one group, seven are
            // skipped and the leading test is true, so A to G become 0 and H becomes 1; for
            // "fe80::" A becomes 0xFE80 and B to H become 0.
            if (fields.Length == 1)
            {
                string[] singleField = StringHelper.Split(fields[0], new[] { ':' }, true);
                int numberOfDefinedFields = singleField.Length;
                int numberOfSkippedFields = 8 - numberOfDefinedFields;
                // The input still holds "::", so a leading pair means the zeros come first.
                bool skippedAreInTheBeginning = ipv6Address.Substring(0, 2) == "::";

                if (skippedAreInTheBeginning)
                {
                    // properties[i] stands for group i, with A at index 0; the loops below write
                    // zeros into the first numberOfSkippedFields slots and then the parsed groups
                    // into the rest, with j walking singleField.
                    var properties = GetType().GetProperties();

                    for (int i = 0; i < numberOfSkippedFields; i++)
                    {
                        properties[i].SetValue(this, (ushort) 0, null);
                    }

                    int j = 0;

                    for (int i = numberOfSkippedFields; i < 8; i++)
                    {
                        var single = Convert.ToUInt16(singleField[j++], 16);
                        properties[i].SetValue(this, single, null);
                    }
                }

                if (!skippedAreInTheBeginning)
                {
                    var properties = GetType().GetProperties();
                    int j = 0;

                    // Without a leading gap the parsed groups fill A onward and the trailing slots
                    // get zeros.
                    for (int i = 0; i < numberOfDefinedFields; i++)
                    {
                        var single = Convert.ToUInt16(singleField[j++], 16);
                        properties[i].SetValue(this, single, null);
                    }

                    for (int i = numberOfDefinedFields; i < 8; i++)
                        properties[i].SetValue(this, (ushort) 0, null);
                }
            }

            // Two parts mean the gap is in the middle. For "2001:db8::1" the prefix has 2 groups
            // and the suffix 1, so num0 is 5: A=0x2001, B=0x0DB8, C to G are 0 and H=1.
            if (fields.Length == 2)
            {
                string[] prefField = StringHelper.Split(fields[0], new[] { ':' }, true);
                string[] sufField = StringHelper.Split(fields[1], new[] { ':' }, true);
                int lenPref = prefField.Length;
                int lenSuf = sufField.Length;
                int lenAll = lenPref + lenSuf;
                int num0 = 8 - lenAll;

                var properties = GetType().GetProperties();
                int j = 0;

                for (int i = 0; i < lenPref; i++)
                {
                    var single = Convert.ToUInt16(prefField[j++], 16);
                    properties[i].SetValue(this, single, null);
                }

                for (int i = lenPref; i < lenPref + num0; i++)
                {
                    properties[i].SetValue(this, (ushort) 0, null);
                }

                // j is reset so the suffix is read from its first group, placed right after the
                // zero run so that it ends at H.
                j = 0;

                for (int i = lenPref + num0; i < 8; i++)
                {
                    var single = Convert.ToUInt16(sufField[j++], 16);
                    properties[i].SetValue(this, single, null);
                }
            }
        }

        /// <summary>
        /// Method checks whether the parameter contains proper IPv6 address. 
        /// </summary>
        /// <param name="ipv6Address">In parameter ipv6Address class of type string.</param>
        /// <returns>True if ipv6Address parameter is IPv6 address.</returns>
        public static bool CheckIfIsIPv6Address(string ipv6Address)
        {
            // Null or "NULL" counts as valid, matching the constructor, which then leaves every
            // group zero.
            if (ipv6Address == null || ipv6Address.ToUpper() == "NULL")
                return true;

            try
            {
                // Each ':'-separated piece must parse as a 16-bit hex number; a piece that fails
                // throws, and the catch turns that into false.
                string[] splitIpv6Address = StringHelper.Split(ipv6Address, new[] {':'}, true);

                for (int idx = 0; idx < splitIpv6Address.Length; idx++)
                {
                    Convert.ToUInt16(splitIpv6Address[idx], 16);
                }

                // Without "::" exactly eight pieces are required; with it the count is not checked
                // here and the filler supplies the zeros.
                if (splitIpv6Address.Length != 8 && !ipv6Address.Contains("::"))
                    return false;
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
            string strIPv6Address = "";

            // Each group becomes two bytes, and BitConverter.ToString gives two uppercase hex
            // digits per byte; with the dashes removed every group prints as four digits with
            // leading zeros kept, e.g. 0 as "0000".
            foreach (PropertyInfo pi in GetType().GetProperties())
            {
                string atr = BitConverter.ToString(TypeHelper.RevertSequenceOfBytes(BitConverter.GetBytes((ushort) pi.GetValue(this, null))));
                atr = atr.Replace("-", "");
                strIPv6Address += atr + ":";
            }

            // Removes the ':' appended after the last group.
            strIPv6Address = strIPv6Address.Remove(strIPv6Address.Length - 1, 1);
            return strIPv6Address;
        }

        #endregion
    }
}
