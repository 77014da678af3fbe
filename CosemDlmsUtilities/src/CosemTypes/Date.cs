using ElneLio;
using CosemDlmsUtilities.Properties;
using System;

namespace CosemDlmsUtilities.CosemTypes
{
    /// <summary>
    /// Class which describes simple Date.
    /// 
    /// Year YY-YY x 2 octets; with the undefined value FF FF
    /// Month MM x 1 octet
    ///     1..12  : Gregorian calendar month
    ///     253 : Daylight saving end
    ///     254 : Daylight saving start
    ///     255: Not specified
    /// Day of month DD x 1 octet
    ///     1..31 : Gregorian calendar month day
    ///     32..252 : Reserved
    ///     253 : The day given by the fourth last octet. This value shall show that date
    ///           which is applicable for the second last day in the month without the need
    ///           to know how many days this month has. The validity check of the date is
    ///           done by the server application.
    /// 
    ///     254 : Last day of a month (01, 10, 11, 2N,...). Depending on the application,
    ///           this may be the last day of a specific month or the last day of the same month
    ///           like peviously captured or monitored
    /// 
    ///     255 : Not specified
    /// Day of week WW (1 octet)
    ///     1..7 : Monday..Sunday
    ///     255 : Not specified
    /// </summary>
    public sealed class Date
    {
        #region Private fileds

        /// <summary>
        /// All five bytes start at 0xFF, so a fresh Date is fully unspecified. The YearHigh and
        /// YearLow setters do no range check.
        /// </summary>
        private byte _yearHi = 0xFF;
        private byte _yearLo = 0xFF;
        private byte _month = 0xFF;
        private byte _monthDay = 0xFF;
        private byte _weekDay = 0xFF;

        #endregion

        #region Public properties

        /// <summary>
        /// Field indicates whether provided data should be converted from octet string or string. False - will convert from string, True - will convert from octet string
        /// </summary>
        public bool IsOctetString;

        /// <summary>
        /// High part of 2 octets of Year. 
        /// Range from 0x07 - 0xFF. 0xFF means that year is not defined.
        /// </summary>
        public byte YearHigh
        {
            get
            {
                return _yearHi;
            }
            set
            {
                _yearHi = value;
            }
        }

        /// <summary>
        /// Low part of 2 octets of Year.
        /// Range from 0x07 - 0xFF. 0xFF means that year is not defined.
        /// </summary>
        public byte YearLow
        {
            get
            {
                return _yearLo;
            }
            set
            {
                _yearLo = value;
            }
        }

        /// <summary>
        /// Year.
        /// Range from 0x0007 - 0xFFFF. 0xFFFF means that year is not defined.
        /// </summary>
        public ushort Year
        {
            get
            {
                // The year is stored big-endian across two octets. For example, 0x07 and 0xE6 give
                // 0x07E6 = 2022.
                return (ushort)((ushort)(YearHigh << 8) | YearLow);
            }
            set
            {
                // Splits the year into high and low octets: 2022 becomes 0x07 and 0xE6, and 65535
                // becomes 0xFF and 0xFF.
                _yearHi = (byte)(Convert.ToUInt16(value) >> 8);
                _yearLo = (byte)(Convert.ToUInt16(value) & 0xFF);
            }
        }

        /// <summary>
        /// Month.
        /// Range: [1:12, 0xFD, 0xFE, 0xFF]
        ///     1..12: Gregorian calendar month
        ///     0xFD: Daylight saving end
        ///     0xFE: Daylight saving start
        ///     0xFF: Not specified
        /// </summary>
        public byte Month
        {
            get
            {
                return _month;
            }
            set
            {
                // Only 1..12 and 0xFD..0xFF are accepted. Any other value throws and leaves the
                // stored month unchanged.
                if ((value >= 1 && value <= 12) || value == 0xFD || value == 0xFE || value == 0xFF)
                {
                    _month = value;
                    return;
                }

                throw new ArgumentOutOfRangeException("Month", value, string.Format(Messages.msgValueOutOfRange, "[1:12, 0xFD, 0xFE, 0xFF]"));
            }
        }

        /// <summary>
        /// Day of Month.
        /// Range: [1:31, 0xFD, 0xFE, 0xFF]
        ///     1..31 : Gregorian calendar month day
        ///     32..252 : Reserved
        ///     253 : The day given by the fourth last octet. This value shall show that date
        ///           which is applicable for the second last day in the month without the need
        ///           to know how many days this month has. The validity check of the date is
        ///           done by the server application.
        /// 
        ///     254 : Last day of a month (01, 10, 11, 2N, ...). Depending on the application,
        ///           this may be the last day of a specific month or the last day of the same month
        ///           like peviously captured or monitored
        ///     255 : Not specified
        /// </summary>
        public byte DayOfMonth
        {
            get
            {
                return _monthDay;
            }
            set
            {
                // The reserved values 32..252 are rejected here as well, although they are listed
                // as reserved above.
                if ((value >= 1 && value <= 31) || value == 0xFD || value == 0xFE || value == 0xFF)
                {
                    _monthDay = value;
                    return;
                }

                throw new ArgumentOutOfRangeException("MonthDay", value, string.Format(Messages.msgValueOutOfRange, "[1:31, 0xFD, 0xFE, 0xFF]"));
            }
        }

        /// <summary>
        /// Day of week.
        /// Range: [1:7, 0xFF]
        ///     1..7 : Monday..Sunday
        ///     255 : Not specified
        /// </summary>
        public byte DayOfWeek
        {
            get
            {
                return _weekDay;
            }
            set
            {
                // Only 1..7 and 0xFF are accepted. Zero and 8..254 throw.
                if ((value >= 1 && value <= 7) || value == 0xFF)
                {
                    _weekDay = value;
                    return;
                }
                
                throw new ArgumentOutOfRangeException("WeekDay", value, string.Format(Messages.msgValueOutOfRange, "[1:7, 0xFF]"));
            }
        }

        #endregion
        

        #region Constructors

        public Date()
        {
            SetDefaultValues();
        }

        public Date(string date)
        {
            FromString(date);
        }

        /// <summary>
        /// This form has no weekday, so it is stored as not specified.
        /// </summary>
        public Date(ushort year, byte month, byte monthDay)
        {
            YearHigh = (byte)(Convert.ToUInt16(year) >> 8);
            YearLow = (byte)(Convert.ToUInt16(year) & 0xFF);
            Month = month;
            DayOfMonth = monthDay;
            DayOfWeek = 0xFF;
        }

        public Date(ushort year, byte month, byte monthDay, byte weekDay)
        {
            YearHigh = (byte)(Convert.ToUInt16(year) >> 8);
            YearLow = (byte)(Convert.ToUInt16(year) & 0xFF);
            Month = month;
            DayOfMonth = monthDay;
            DayOfWeek = weekDay;
        }

        public Date(byte yearHigh, byte yearLow, byte month, byte monthDay, byte weekDay)
        {
            YearHigh = yearHigh;
            YearLow = yearLow;
            Month = month;
            DayOfMonth = monthDay;
            DayOfWeek = weekDay;
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Converts from formatted string.
        /// 
        ///     Formatted string should be [YYYY-MM-DD-00], where:
        ///     YYYY - Year [0007-FFFF]
        ///     MM - Month [1:12, FD, FE, FF]
        ///     DD - Day of Month [1:31, FD, FE, FF]
        ///     00 - Day of week [1:7, FF]
        /// </summary>
        /// <param name="date"></param>
        public void FromString(string date)
        {
            // The reset comes first so that parts missing from the input stay 0xFF. If a later
            // part fails to parse, parts assigned before it keep their new values.
            SetDefaultValues();

            // Null or any casing of "NULL" leaves the date fully unspecified, without an error.
            if (date == null || date.ToUpper() == "NULL") return;

            try
            {
                string[] partsOfDate = StringHelper.Split(date, new char[] { '-' }, true);

                // This is the undashed hex form of five octets, YYYYMMDDWW. For example,
                // "07E6031003" gives 2022, March, 16, weekday 3. The 14-character input drops its
                // first four characters and is then read the same way.
                if (partsOfDate.Length == 1 && (date.Length == 10 || date.Length == 14))
                {
                    if (date.Length == 14)
                    {
                        date = date.Substring(4);
                        partsOfDate[0] = date;
                    }

                    // Each field is read as hex and then goes through the validating setters. A
                    // month of "0D" (13) throws and is reported as a FormatException.
                    byte[] year = TypeConverter.ConvertHexStringToBytes(partsOfDate[0].Substring(0, 4));
                    YearHigh = year[0];
                    YearLow = year[1];

                    byte[] month = TypeConverter.ConvertHexStringToBytes(partsOfDate[0].Substring(4, 2));
                    Month = month[0];

                    byte[] dayOfMonth = TypeConverter.ConvertHexStringToBytes(partsOfDate[0].Substring(6, 2));
                    DayOfMonth = dayOfMonth[0];

                    byte[] dayOfWeek = TypeConverter.ConvertHexStringToBytes(partsOfDate[0].Substring(8, 2));
                    DayOfWeek = dayOfWeek[0];

                    return;
                }
                else if ((partsOfDate.Length == 3 || partsOfDate.Length == 4) && date.Contains("-"))
                {
                    // The dashed form is decimal, except that the uppercase tokens FFFF, FF, FE
                    // and FD stand for the special values. For example, "2022-03-16" or
                    // "FFFF-FF-FD-FF".
                    if (partsOfDate[0] == "FFFF")
                        partsOfDate[0] = "65535";
                    // Convert.ToUInt16 throws on non-digits or values above 65535. The catch below
                    // rewraps that as a FormatException.
                    YearHigh = (byte)(Convert.ToUInt16(partsOfDate[0]) >> 8);
                    YearLow = (byte)(Convert.ToUInt16(partsOfDate[0]) & 0xFF);

                    if (partsOfDate[1] == "FF")
                        partsOfDate[1] = "255";
                    if (partsOfDate[1] == "FE")
                        partsOfDate[1] = "254";
                    if (partsOfDate[1] == "FD")
                        partsOfDate[1] = "253";
                    Month = Convert.ToByte(partsOfDate[1]);


                    if (partsOfDate[2] == "FF")
                        partsOfDate[2] = "255";
                    if (partsOfDate[2] == "FE")
                        partsOfDate[2] = "254";
                    if (partsOfDate[2] == "FD")
                        partsOfDate[2] = "253";
                    DayOfMonth = Convert.ToByte(partsOfDate[2]);

                    // With only three parts, the weekday stays not specified.
                    if (partsOfDate.Length == 4)
                    {
                        if (partsOfDate[3] == "FF")
                            partsOfDate[3] = "255";
                        DayOfWeek = Convert.ToByte(partsOfDate[3]);
                    }
                    else
                        DayOfWeek = 0xFF;

                    return;
                }
            }
            catch (Exception ex)
            {
                // Every parse or range failure comes out as a FormatException that carries the
                // input text and the original exception.
                throw new FormatException(Messages.msgWrongValue + " " + Messages.msgWrongStringRepresentation + " " + string.Format("[DATE: {0}]", date), ex);
            }

            // This line is reached only when no form matched, for example two dashed parts or an
            // undashed string of 12 characters. It sits outside the try, so it is not rewrapped.
            throw new NotSupportedException(Messages.mshUnknownFormatOfDate + " " + string.Format("[DATE: {0}]", date));
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // This output uses the same tokens FromString expects, so it parses back to the same
            // five bytes. For example "2022-03-16-03", or "FFFF-FF-FF-FF" for defaults.
            string year = GetYear(Year);
            string month = GetMonth(Month);
            string monthDay = GetDayOfMonth(DayOfMonth);
            string weekDay = GetDayOfWeek(DayOfWeek);

            return $"{year}-{month}-{monthDay}-{weekDay}";
        }

        /// <summary>
        /// There is no weekday part, so parsing this text back gives weekday 0xFF.
        /// </summary>
        public string ToSimpleString()
        {
            string year = GetYear(Year);
            string month = GetMonth(Month);
            string monthDay = GetDayOfMonth(DayOfMonth);

            return $"{year}-{month}-{monthDay}";
        }

        /// <summary>
        /// Method sets default values of Date.
        /// Year - 0xFF
        /// Month - 0xFF
        /// DayOfMonth - 0xFF
        /// DayOfWeek - 0xFF
        /// </summary>
        public void SetDefaultValues()
        {
            YearHigh = 0xFF;
            YearLow = 0xFF;
            Month = 0xFF;
            DayOfMonth = 0xFF;
            DayOfWeek = 0xFF;
        }

        public override bool Equals(object comparedDate)
        {
            if (comparedDate == null)
                return false;

            if (!(comparedDate is Date))
                return false;

            return Equals((Date)comparedDate);
        }

        public bool Equals(Date comparedData)
        {
            // The text form is distinct for every combination of the five bytes, so this is
            // equivalent to comparing all of them.
            return ToString() == comparedData.ToString();
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }


        public bool Contains(string searchedData)
        {
            // This is a plain substring test on the ToString text. "-03-" matches March and also a
            // day of month 3.
            return ToString().Contains(searchedData);
        }

        #endregion


        #region Static methods

        /// <summary>
        /// Method verifies if string content is correctly formatted date time.
        /// </summary>
        /// <param name="stringDate"></param>
        /// <returns></returns>
        public static bool CheckIfIsDate(string stringDate)
        {
            try
            {
                // Null and empty return false here, even though FromString itself accepts null.
                if (string.IsNullOrEmpty(stringDate)) return false;

                Date date = new Date();

                date.FromString(stringDate);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static string GetYearDescription(ushort year)
        {
            if (year == 0xFFFF)
                return "not specified";

            return $"{year:D4}";
        }

        public static string GetMonthDescription(byte month)
        {
            if (month >= 1 && month <= 12)
                return $"{month:D2}";

            if (month == 0xFD)
                return "daylight savings end";

            if (month == 0xFE)
                return "daylight savings begin";

            if (month == 0xFF)
                return "not specified";

            return "out of range";
        }

        public static string GetDayOfMonthDescription(byte dayOfMonth)
        {
            if (dayOfMonth >= 1 && dayOfMonth <= 31)
                return $"{dayOfMonth:D2}";
            
            if (dayOfMonth == 0xFD)
                return "2nd last day of month";

            if (dayOfMonth == 0xFE)
                return "last day of month";

            // Only 0xE0..0xFC are described as reserved. Values 32..0xDF fall through to "out of
            // range".
            if (dayOfMonth >= 0xE0 && dayOfMonth <= 0xFC)
                return "reserved";

            if (dayOfMonth == 0xFF)
                return "not specified";

            return "out of range";
        }

        public static string GetDayOfWeekDescription(byte dayOfWeek)
        {
            // The weekday is shown as its two-digit number, for example "03", not as a name.
            if (dayOfWeek >= 1 && dayOfWeek <= 7)
                return $"{dayOfWeek:D2}";

            if (dayOfWeek == 0xFF)
                return "not specified";

            return "out of range";
        }

        /// <summary>
        /// Method return Year as string
        /// If year is 0xFFFF, string is equal to "FFFF"
        /// In another case, string is equal to 4 decimal digits "0000"
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        public static string GetYear(ushort year)
        {
            // Special values are written in hex so that FromString recognises them. All other
            // values are written in decimal.
            if (year == 0xFFFF)
                return $"{year:X4}";

            return $"{year:D4}";
        }

        /// <summary>
        /// Method return Month as string
        /// If month is 0xFD, 0xFE or 0xFF string is equal to "FD", "FE" or "FF"
        /// In another case, string is equal to 2 decimal digits "00"
        /// </summary>
        /// <param name="month"></param>
        /// <returns></returns>
        public static string GetMonth(byte month)
        {
            if (month == 0xFD || month == 0xFE || month == 0xFF)
                return $"{month:X2}";

            return $"{month:D2}";
        }

        /// <summary>
        /// Method return Day of Month as string
        /// If day is 0xFD, 0xFE or 0xFF string is equal to "FD", "FE" or "FF"
        /// In another case, string is equal to 2 decimal digits "00"
        /// </summary>
        /// <param name="dayOfMonth"></param>
        /// <returns></returns>
        public static string GetDayOfMonth(byte dayOfMonth)
        {
            if (dayOfMonth == 0xFD || dayOfMonth == 0xFE || dayOfMonth == 0xFF)
                return $"{dayOfMonth:X2}";

            return $"{dayOfMonth:D2}";
        }

        /// <summary>
        /// Method return Day of Week as string
        /// If day is 0xFF string is equal to "FF"
        /// In another case, string is equal to 2 decimal digits "00"
        /// </summary>
        /// <param name="dayOfWeek"></param>
        /// <returns></returns>
        public static string GetDayOfWeek(byte dayOfWeek)
        {
            if (dayOfWeek == 0xFF)
                return $"{dayOfWeek:X2}";
            return $"{dayOfWeek:D2}";
        }

        #endregion
    }
}
