using System;
using System.Linq;
using ElneLio;
using CosemDlmsUtilities.Properties;

namespace CosemDlmsUtilities
{
    /// <summary>
    /// COSEM object, attribute or method OBIS code.
    /// </summary>
    public sealed class CosemObisCode : IComparable
    {
        /// <summary>
        /// OBIS code A field.
        /// </summary>
        public byte a;

        /// <summary>
        /// OBIS code B field.
        /// </summary>
        public byte b;

        /// <summary>
        /// OBIS code C field.
        /// </summary>
        public byte c;

        /// <summary>
        /// OBIS code D field.
        /// </summary>
        public byte d;

        /// <summary>
        /// OBIS code E field.
        /// </summary>
        public byte e;

        /// <summary>
        /// OBIS code F field.
        /// </summary>
        public byte f;

        /// <summary>
        /// Instance of an empty OBIS code i.e.: 0.0.0.0.0.0
        /// </summary>
        public static CosemObisCode Empty
        {
            get
            {
                // Every call hands back this one shared instance, not a copy.
                return _empty;
            }
        }

        /// <summary>
        /// OBIS code C field. In case of 'C' as a value of 'c' then equal to 0x60, in 'F' then C = 0x61, 'L' then 0x62 and 'P' then 0x63.
        /// </summary>
        public string C
        {
            get
            {
                // Values 0x60 to 0x63 come back as C, F, L, P and any other value as its decimal
                // text, so a field of 96 shows as "C", never "96".
                return intToString(c);
            }
        }

        /// <summary>
        /// OBIS code D field. In case of 'C' as a value of 'd' then equal to 0x60, in 'F' then d = 0x61, 'L' then 0x62 and 'P' then 0x63.
        /// </summary>
        public string D
        {
            get
            {
                return intToString(d);
            }
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="c">OBIS code C field. In case of 'C' is equal to 0x60, 'F' - then 0x61, 'L' - then 0x62 and 'P' - then 0x63.</param>
        /// <param name="d">OBIS code D field. In case of 'C' is equal to 0x60, 'F' - then 0x61, 'L' - then 0x62 and 'P' - then 0x63.</param>
        /// <param name="e">OBIS code E field.</param>
        /// <param name="f">OBIS code F field.</param>
        public CosemObisCode(byte c, byte d, byte e, byte f)
        {
            init(0, 0, c, d, e, f);
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="b">OBIS code B field. In case of 'C' is equal to 0x60, 'F' - then 0x61, 'L' - then 0x62 and 'P' - then 0x63.</param>
        /// <param name="c">OBIS code C field. In case of 'C' is equal to 0x60, 'F' - then 0x61, 'L' - then 0x62 and 'P' - then 0x63.</param>
        /// <param name="d">OBIS code D field. In case of 'C' is equal to 0x60, 'F' - then 0x61, 'L' - then 0x62 and 'P' - then 0x63.</param>
        /// <param name="e">OBIS code E field.</param>
        /// <param name="f">OBIS code F field.</param>
        public CosemObisCode(byte b, byte c, byte d, byte e, byte f)
        {
            init(0, b, c, d, e, f);
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="c">OBIS code field:
        /// - 'C' - c=0x60,
        /// - 'F' - c=0x61,
        /// - 'L' - c=0x62,
        /// - 'P' - c=0x63.
        /// </param>
        /// <param name="d">OBIS code D field. In case of 'C' is equal to 0x60, 'F' - then 0x61, 'L' - then 0x62 and 'P' - then 0x63.</param>
        /// <param name="e">OBIS code E field.</param>
        /// <param name="f">OBIS code F field.</param>
        public CosemObisCode(char c, byte d, byte e, byte f)
        {
            // Only C, F, L and P in either case are accepted. Any other char throws from charToInt
            // before any field is set.
            byte tmpC = charToInt(c);
            init(0, 0, tmpC, d, e, f);
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="b">OBIS code B field.</param>
        /// <param name="c">OBIS code C field:
        /// - 'C' - c=0x60,
        /// - 'F' - c=0x61,
        /// - 'L' - c=0x62,
        /// - 'P' - c=0x63.
        /// </param>
        /// <param name="d">OBIS code D field. In case of 'C' is equal to 0x60, 'F' - then 0x61, 'L' - then 0x62 and 'P' - then 0x63.</param>
        /// <param name="e">OBIS code E field.</param>
        /// <param name="f">OBIS code F field.</param>
        public CosemObisCode(byte b, char c, byte d, byte e, byte f)
        {
            byte tmpC = charToInt(c);
            init(0, b, tmpC, d, e, f);
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="c">OBIS code C field.</param>
        /// <param name="d">OBIS code D field. In case of 'C' is equal to 0x60, 'F' - then 0x61, 'L' - then 0x62 and 'P' - then 0x63.</param>
        /// <param name="e">OBIS code E field.</param>
        /// <param name="f">OBIS code F field.</param>
        public CosemObisCode(byte c, char d, byte e, byte f)
        {
            byte tmpD = charToInt(d);
            init(0, 0, c, tmpD, e, f);
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="c">OBIS code C field. In case of 'C' is equal to 0x60, 'F' - then 0x61, 'L' - then 0x62 and 'P' - then 0x63.</param>
        /// <param name="d">OBIS code D field. In case of 'C' is equal to 0x60, 'F' - then 0x61, 'L' - then 0x62 and 'P' - then 0x63.</param>
        /// <param name="e">OBIS code E field.</param>
        /// <param name="f">OBIS code F field.</param>
        public CosemObisCode(char c, char d, byte e, byte f)
        {
            byte tmpC = charToInt(c);
            byte tmpD = charToInt(d);
            init(0, 0, tmpC, tmpD, e, f);
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="a">OBIS code field.</param>
        /// <param name="b">OBIS code field.</param>
        /// <param name="c">OBIS code field.</param>
        /// <param name="d">OBIS code field.</param>
        /// <param name="e">OBIS code field.</param>
        /// <param name="f">OBIS code field.</param>
        public CosemObisCode(byte a, byte b, byte c, byte d, byte e, byte f)
        {
            init(a, b, c, d, e, f);
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="src">OBIS code to be copied.</param>
        public CosemObisCode(CosemObisCode src)
        {
            // A null source leaves all six fields at 0, the same values as Empty.
            if(src == null)
            {
                return;
            }

            init(src.a, src.b, src.c, src.d, src.e, src.f);
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="obis">OBIS code value. Each 'C' or 'F' or 'L' or 'P' OBIS field will be recognised during 
        /// object creation as 0x60, 0x61, 0x62 and 0x63 accordingly.</param>
        /// <param name="isShortObisAllowed">In case of true an OBIS code represented as field C and field D 
        /// e.g. 0:0.*255 will be accepted. In other case an OBIS code represented as field C and field D 
        /// (e.g. 0:0.*255) will raise an exception.</param>
        public CosemObisCode(string obis, bool isShortObisAllowed = false)
        {
            try
            {
                // Spaces are removed first, so "1-0: 1.8.0 * 255" parses like "1-0:1.8.0*255". All
                // five separators are treated alike and their position is not checked.
                string[] parts = obis.Replace(" ", "").Split(new char[] { '-', ':', '.', '*', ',' });

                // A single 12-character part with no separators is converted to bytes, and its
                // first six bytes fill A to F in order.
                if (parts.Length == 1 && parts[0].Length == 12)
                {
                    byte[] bytes = TypeConverter.ConvertHexStringToBytes(parts[0]);

                    a = bytes[0];
                    b = bytes[1];
                    c = bytes[2];
                    d = bytes[3];
                    e = bytes[4];
                    f = bytes[5];

                    return;
                }
                else if (isShortObisAllowed && parts.Length >= 2 && parts.Length <= 4)
                {
                    // With isShortObisAllowed, strings of two to four parts take this path; longer
                    // codes such as "1-0:1.8.0*255" are parsed by the long form below.
                    int id = 0;

                    // Only the first character decides between number and letter. For a letter the
                    // rest of the part is ignored, so "Cx" reads as 0x60. An empty part throws
                    // IndexOutOfRangeException.
                    if (parts[id][0] >= '0' && parts[id][0] <= '9')
                    {
                        c = byte.Parse(parts[id]);
                    }
                    else
                    {
                        c = charToInt(parts[id][0]);
                    }
                    id++;

                    if(parts[id][0] >= '0' && parts[id][0] <= '9')
                    {
                        d = byte.Parse(parts[id]);
                    }
                    else
                    {
                        d = charToInt(parts[id][0]);
                    }
                    // F is set before E and F are read, so "1.8" gives 0.0.1.8.0.255, "1.8.2"
                    // gives 0.0.1.8.2.255, and "C.F" gives C=0x60, D=0x61 with F=255.
                    f = 0xFF;

                    if (parts.Length >= 3)
                    {
                        id++;

                        if (parts[id][0] >= '0' && parts[id][0] <= '9')
                        {
                            e = byte.Parse(parts[id]);
                        }
                        else
                        {
                            e = charToInt(parts[id][0]);
                        }
                    
                        if (parts.Length >= 4)
                        {
                            id++;

                            if (parts[id][0] >= '0' && parts[id][0] <= '9')
                            {
                                f = byte.Parse(parts[id]);
                            }
                            else
                            {
                                f = charToInt(parts[id][0]);
                            }
                        }
                    }

                    return;
                }

                // Long form: fields are filled from the right, last part into F, so missing
                // leading fields stay 0. "1-0:1.8.0*255" gives 1.0.1.8.0.255, and "1.8.0" gives
                // D=1, E=8, F=0 with A, B and C at 0.
                if (parts.Length > 0)
                {
                    // F, E, B and A accept only decimal numbers; letters are recognised in C and D
                    // only.
                    f = byte.Parse(parts[parts.Length - 1]);
                }

                if (parts.Length > 1)
                {
                    e = byte.Parse(parts[parts.Length - 2]);
                }

                if (parts.Length > 2)
                {

                    if (parts[parts.Length - 3][0] >= '0' && parts[parts.Length - 3][0] <= '9')
                    {
                        d = byte.Parse(parts[parts.Length - 3]);
                    }
                    else
                    {
                        d = charToInt(parts[parts.Length - 3][0]);
                    }
                }

                if (parts.Length > 3)
                {
                    if (parts[parts.Length - 4][0] >= '0' && parts[parts.Length - 4][0] <= '9')
                    {
                        c = byte.Parse(parts[parts.Length - 4]);
                    }
                    else
                    {
                        c = charToInt(parts[parts.Length - 4][0]);
                    }
                }

                if (parts.Length > 4)
                {
                    b = byte.Parse(parts[parts.Length - 5]);
                }

                // With more than six parts, the leftmost extra parts are ignored.
                if (parts.Length > 5)
                {
                    a = byte.Parse(parts[parts.Length - 6]);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a null string, surfaces as a plain Exception whose
                // message is the original message followed by msgWrongObisString. The original
                // exception is not kept as InnerException.
                throw new Exception(ex.Message + " " + Messages.msgWrongObisString);
            }
        }

        private void init(byte a, byte b, byte c, byte d, byte e, byte f)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
            this.e = e;
            this.f = f;
        }

        /// <summary>
        /// Case-insensitive mapping of the four letters to 0x60..0x63; intToString reverses it for
        /// those values.
        /// </summary>
        private static byte charToInt(char c)
        {
            switch(c)
            {
                case 'C':
                case 'c':
                    return 0x60;
                case 'F':
                case 'f':
                    return 0x61;
                case 'L':
                case 'l':
                    return 0x62;
                case 'P':
                case 'p':
                    return 0x63;
                default:
                    throw new Exception(string.Format(Messages.msgWrongCharInObisCode, c));
            }
        }

        private static string intToString(int i)
        {
            switch (i)
            {
                case 0x60:
                    return "C";
                case 0x61:
                    return "F";
                case 0x62:
                    return "L";
                case 0x63:
                    return "P";
                default:
                    return i.ToString();
            }
        }
        
        /// <summary>
        /// Returns OBIS code as a string in the following format:
        /// d.d.d.d.d.d
        /// </summary>
        /// <returns>OBIS code string representation as d.d.d.d.d.d were each 'd' equals to single byte.</returns>
        public override string ToString()
        {
            return this.ToStringRawWithCommas();
        }

        /// <summary>
        /// Returns OBIS object as a string in the following format:
        /// d-d:d.d.d*d
        /// </summary>
        /// <returns>OBIS object as a string in the following format: d-d:d.d.d*d.</returns>
        public string ToStringWithInterSpaces()
        {
            if (a > 0)
            {
                // When A is above 0 all six fields are shown; otherwise B and F are shown only
                // when above 0. C, D, E and F are right-aligned to width 3, so 1.0.1.8.0.255 gives
                // "1-0:  1.  8.  0*255".
                return string.Format("{0,1:d}-{1,1:d}:{2,3}.{3,3}.{4,3}*{5,3}", a, b, C, D, e.ToString(), f.ToString());
            }

            if (b > 0 && f > 0)
            {
                return string.Format("{0,1:d}:{1,3}.{2,3}.{3,3}*{4,3}", b, C, D, e.ToString(), f.ToString());    
            }

            if (b > 0)
            {
                return string.Format("{0,1:d}:{1,3}.{2,3}.{3,3}", b, C, D, e.ToString());
            }

            if (f > 0)
            {
                return string.Format("{0,3}.{1,3}.{2,3}*{3,3}", C, D, e.ToString(), f.ToString());  
            }

            // With A, B and F all 0 and both C and D equal to 0x61, E is dropped, giving "  F.
            // F".
            if(c == 0x61 && d == 0x61)
            {
                return string.Format("{0,3}.{1,3}", C, D);
            }

            // Example: 0.0.1.8.0.0 gives "  1.  8.  0".
            return string.Format("{0,3}.{1,3}.{2,3}", C, D, e.ToString());
        }

        /// <summary>
        /// Returns OBIS object as a string in the following format:
        /// d.d.d.d.d.d
        /// </summary>
        /// <returns>OBIS object as a string in the following format: d.d.d.d.d.d.</returns>
        public string ToStringRawWithCommas()
        {
            return string.Format("{0}.{1}.{2}.{3}.{4}.{5}", this.a, this.b, this.c, this.d, this.e, this.f);
        }

        /// <summary>
        /// Returns OBIS object as a string in the following format:
        /// d:d.C.D.d*d, where fields C and D are given as letters 'C', 'F', 'L', 'P' when applicable.
        /// </summary>
        /// <returns>OBIS object as a string in the following format: d:d.C.D.d*d.</returns>
        public string ToStringWithCasLetter()
        {
            // Example: 0.0.96.1.0.255 gives "0:0.C.1.0*255", since 96 is 0x60.
            return string.Format("{0}:{1}.{2}.{3}.{4}*{5}", this.a, this.b, intToString(this.c), intToString(this.d), 
                this.e, this.f);
        }

        /// <summary>
        /// Returns OBIS code as string only with C,D, and E fields i.e.:
        /// d.d.d
        /// </summary>
        /// <returns>C.D.E OBIS code.</returns>
        public string ToStringFieldsCDEonly()
        {
            // A, B and F are dropped, so codes differing only in those fields give the same text.
            return string.Format("{0}.{1}.{2}", this.C, this.D, this.e.ToString());
        }

        /// <summary>
        /// Checks in a value given by parameter is alredy contained in this OBIS code.
        /// </summary>
        /// <param name="subObis">String representation of OBIS field c or d, or e or full OBIS code represented as a string.</param>
        /// <returns>True in case of string passed as a method parameter is contained in OBIS code, no matter if OBIS will be 
        /// represented as a string in one of the following formats:
        /// d, d.d.d.d.d.d, 'C', 'D', 'L', 'F', d.d.d, d.F.d.P.d, 1-1:1.2.1*123, 1:1.2.4, d.d.d*d, d-d:C.F.L.P*d.</returns>
        public bool Contains(string subObis)
        {
            // An empty string matches every code. Matching is a case-insensitive substring search
            // over several text forms, so "8.0" matches 1.0.1.8.0.255 and "c" matches any code
            // with a C or D field of 0x60.
            if(subObis.Equals(""))
            {
                return true;
            }

            if (ToString().ToLower().Contains(subObis.ToLower()))
            {
                return true;
            }

            if (ToStringRawWithCommas().ToLower().Contains(subObis.ToLower()))
            {
                return true;
            }

            if (ToStringWithCasLetter().ToLower().Contains(subObis.ToLower()))
            {
                return true;
            }

            if (ToStringWithInterSpaces().ToLower().Contains(subObis.ToLower()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Evaluates OBIS code.
        /// </summary>
        /// <param name="obis">OBIS code to be evalauted.</param>
        /// <returns>True in case of passed as parameter object is aplicable to CosemObisCode class, false in other case e.g. in case of null passed
        /// as a method parameter false will be returned.</returns>
        public override bool Equals(object obis)
        {
            if (obis == null)
            {
                return false;
            }

            if (!(obis is CosemObisCode))
            {
                return false;
            }

            return this.Equals((CosemObisCode)obis);
        }

        /// <summary>
        /// Returns a hash code consistent with Equals.
        /// </summary>
        /// <returns>Hash code of the OBIS code.</returns>
        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Evaluates two OBIS codes. OBIS code is equal only when elements A,B,C,D,E,F are equal.
        /// </summary>
        /// <param name="obis">OBIS code to be evalauted.</param>
        /// <returns>True in case when passed OBIS as a parameter is equal to the on executing method</returns>
        public bool Equals(CosemObisCode obis)
        {
            // If parameter is null return false.
            if (obis == null)
            {
                return false;
            }

            // Compares the dotted decimal text of all six fields, so two codes are equal exactly
            // when A to F match.
            return this.ToString().Equals(obis.ToString());
        }

        /// <summary>
        /// Checks if a given string represents COSEM OBIS code in following format xx.xx.xx.xx.xx.xx, where xx is byte value.
        /// </summary>
        /// <param name="stringObis">OBIS code represented as a string e.g.: 1.0.0.0.0.0.</param>
        /// <returns>True in case of decimal value is Obis code, false - otherwise.</returns>
        public static bool CheckIfIsCosemObisCode(string stringObis)
        {
            if(string.IsNullOrEmpty(stringObis))
            {
                return false;
            }

            // Exactly six dot-separated tokens are required, each parsing as a byte.
            // "1.0.1.8.0.255" passes, while "1-0:1.8.0*255" and "1.0.1.8.0.256" fail.
            string[] tokens = StringHelper.Split(stringObis, new char[] { '.' }, true);

            if (tokens.Length != 6)
            {
                return false;
            }

            foreach (string token in tokens)
            {
                byte result;

                if (!byte.TryParse(token, out result))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// <see cref="ICloneable"/>
        /// </summary>
        /// <returns>Copy of this OBIS code.</returns>
        public CosemObisCode Clone()
        {
            // Goes through the copy constructor, so the clone holds its own six fields.
            return new CosemObisCode(this);
        }

        /// <summary>
        /// <see cref="IComparable"/>
        /// </summary>
        /// <param name="comparedObis">OBIS code to be compared.</param>
        /// <returns>0 - if equal, 1 - this OBIS is greater, -1 - this OBIS is smaller.</returns>
        public int CompareTo(object comparedObis)
        {
            // Order is A, C, D, E, F and only then B, so 0.1.1.8.0.255 sorts before 0.0.2.8.0.255
            // because C decides first. A non-OBIS argument throws InvalidCastException and null
            // throws NullReferenceException.
            CosemObisCode tmp = (CosemObisCode)comparedObis;

            if (this.a > tmp.a)
            {
                return 1;
            }
            else if (this.a < tmp.a)
            {
                return -1;
            }
            if (this.c > tmp.c)
            {
                return 1;
            }
            else if (this.c < tmp.c)
            {
                return -1;
            }
            if (this.d > tmp.d)
            {
                return 1;
            }
            else if (this.d < tmp.d)
            {
                return -1;
            }
            if (this.e > tmp.e)
            {
                return 1;
            }
            else if (this.e < tmp.e)
            {
                return -1;
            }
            if (this.f > tmp.f)
            {
                return 1;
            }
            else if (this.f < tmp.f)
            {
                return -1;
            }
            else if (this.b > tmp.b)
            {
                return 1;
            }
            else if (this.b < tmp.b)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Compares two OBIS codes by fields C, D, E, F, then B and A.
        /// </summary>
        /// <param name="comparedObis">OBIS code to be evalauted.</param>
        /// <returns>0 - if given parameter is equal to a given OBIS, 1 - this OBIS is greater, -1 - this OBIS is smaller.</returns>
        public int CompareToWithCDEFfirstlyThenBAfields(object comparedObis)
        {
            // Order is C, D, E, F, B, A, with the same cast and null behaviour as CompareTo.
            CosemObisCode tmp = (CosemObisCode)comparedObis;
            if (this.c > tmp.c)
            {
                return 1;
            }
            else if (this.c < tmp.c)
            {
                return -1;
            }
            if (this.d > tmp.d)
            {
                return 1;
            }
            else if (this.d < tmp.d)
            {
                return -1;
            }
            if (this.e > tmp.e)
            {
                return 1;
            }
            else if (this.e < tmp.e)
            {
                return -1;
            }
            if (this.f > tmp.f)
            {
                return 1;
            }
            else if (this.f < tmp.f)
            {
                return -1;
            }
            else if (this.b > tmp.b)
            {
                return 1;
            }
            else if (this.b < tmp.b)
            {
                return -1;
            }
            if (this.a > tmp.a)
            {
                return 1;
            }
            else if (this.a < tmp.a)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Compares two OBIS codes by fields C, D, F, then B, E and A.
        /// </summary>
        /// <param name="comparedObis">OBIS code to be evalauted.</param>
        /// <returns>0 - if given parameter is equal to a given OBIS, 1 - this OBIS is greater, -1 - this OBIS is smaller.</returns>
        public int CompareToWithCDFfirstlyThenBEAfields(object comparedObis)
        {
            // Order is C, D, F, B, E, A. E only breaks ties after B, so 0.0.1.8.2.0 sorts before
            // 0.0.1.8.0.255 because F is compared first.
            CosemObisCode tmp = (CosemObisCode)comparedObis;
            if (this.c > tmp.c)
            {
                return 1;
            }
            else if (this.c < tmp.c)
            {
                return -1;
            }
            if (this.d > tmp.d)
            {
                return 1;
            }
            else if (this.d < tmp.d)
            {
                return -1;
            }
            if (this.f > tmp.f)
            {
                return 1;
            }
            else if (this.f < tmp.f)
            {
                return -1;
            }
            else if (this.b > tmp.b)
            {
                return 1;
            }
            else if (this.b < tmp.b)
            {
                return -1;
            }
            if (this.e > tmp.e)
            {
                return 1;
            }
            else if (this.e < tmp.e)
            {
                return -1;
            }
            if (this.a > tmp.a)
            {
                return 1;
            }
            else if (this.a < tmp.a)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Returns OBIS code valie as bytes. In case of 'C' as OBIS field, value of 0x60 is used. 'F' as OBIS field - 0x61.
        /// </summary>
        /// <returns>OBIS code represented as an array of bytes.</returns>
        public byte[] GetBytes()
        {
            // Six bytes in order A to F; letter fields come out as 0x60 to 0x63.
            return new byte[] { this.a, this.b, this.c, this.d, this.e, this.f };
        }

        /// <summary>
        /// Returns OBIS code as a hex string i.e.: 0101020800FF i.e. a-b.c.d.e*f i.e. 0:1.8.0*255.
        /// </summary>
        /// <returns>OBIS code as a hex string.</returns>
        public string ToHexString()
        {
            // Two upper-case hex digits per field, A first, so 1.0.1.8.0.255 gives "0100010800FF".
            return a.ToString("X2") + b.ToString("X2") + c.ToString("X2") + d.ToString("X2") + e.ToString("X2") + f.ToString("X2");
        }

        private static readonly CosemObisCode _empty = new CosemObisCode(0, 0, 0, 0, 0, 0);
    }
}
