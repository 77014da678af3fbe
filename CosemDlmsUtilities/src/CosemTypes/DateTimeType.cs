/*
 * Models a COSEM date-time as a Date, a Time, a signed deviation in minutes held as two bytes, and
 * a status byte. It converts this value to and from several text forms, the 12-byte octet-string
 * encoding, .NET DateTime and DateTimeOffset values, and Unix seconds. Text input goes through
 * FromString, which first tries an ISO-like form with an offset and then the 'date
 * time;deviation;status' form that ToString writes. Because the two round-trip, Clone, the copy
 * constructor, Equals and GetHashCode all rely on that text. Each conversion to .NET time first
 * passes VerifyIfCanBeConvertedToDateTime, and the deviation bytes 0x80 0x00 mean "not specified"
 * throughout.
 */
using ElneLio;
using CosemDlmsUtilities.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CosemDlmsUtilities.CosemTypes
{
    /// <summary>
    /// Class which describes simple time (in octet-string convention)
    /// 
    /// Date 5: YY-YY MM DD WW
    ///         Year YY-YY x 2 octets; with the undefined value FF FF
    ///         Month MM x 1 octet
    ///         1..12  : Gregorian calendar month
    ///         253 : Daylight saving end
    ///         254 : Daylight saving start
    ///         255: Not specified
    ///         Day of month DD x 1 octet
    ///         1..31 : Gregorian calendar month day
    ///         32..252 : Reserved
    ///         253 : The day given by the fourth last octet. This value shall show that date
    ///               which is applicable for the second last day in the month without the need
    ///               to know how many days this month has. The validity check of the date is
    ///               done by the server application.
    /// 
    ///         254 : Last day of a month (01,10,11,2N,...). Depending on the application,
    ///               this may be the last day of a specific month or the last day of the same month
    ///               like peviously captured or monitored
    /// 
    ///         255 : Not specified
    ///         Day of week WW
    ///         1..7 : Monday..Sunday
    ///         255 : Not specified
    /// 
    /// Time 4: HH MM SS hh
    ///         HH :Hour (1octet)
    ///         0..23 :The time in hours
    ///         24..252 : Reserved
    ///         253 : Time in minutes after start of hour given by previous octet
    ///         254 : Shall not be used
    ///         255 : Not specified
    ///         MM Minute (1octet)
    ///         0..59 :Time in minutes
    ///         60..252 :Reserved
    ///         253 : Time in 15-minute interval (0, 15, 30, 45) after start of minute given
    ///               by previous octet
    /// 
    ///         254 :Shall not be used
    ///         255 :Not specified
    ///         SS Seconds (1 octet)
    ///         0..59 : Time in seconds
    ///         60..252, 255 : Not specified
    ///         hh HundrethsOfSecond (1 octet)
    ///         0..99 : Time in hundreds of a second
    ///         255 : Not specified
    /// 
    /// </summary>
    public sealed class DateTimeType
    {
        #region Private fields

        /// <summary>
        /// Mirrors the flag that the IsOctetString setter also pushes into the Date and Time held
        /// at that moment.
        /// </summary>
        bool _isOctetString;
        /// <summary>
        /// High and low deviation bytes in big-endian order, read together as a signed 16-bit count
        /// of minutes; 0x80 0x00 is the not-specified marker.
        /// </summary>
        byte _deviationH;
        byte _deviationL;

        #endregion


        #region Public properties

        /// <summary>
        /// Element of class Date, contains information of Year, Month, DayOfMonth and DayOfWeek
        /// </summary>
        public Date Date { get; set; }

        /// <summary>
        /// Element of class Time, contains information of Hour, Minute, Second and HundrethsOfSecond
        /// </summary>
        public Time Time { get; set; }

        /// <summary>
        /// Day time saving deviation:
        ///     -720...720: Deviation in minutes
        ///     32768: Not specified
        /// </summary>
        public int Deviation
        {
            get
            {
                // Read as Int16, the marker 0x8000 would give -32768, so it is caught first and
                // reported as the sentinel 32768, which the setter accepts back.
                if (DeviationIsNotSpecified())
                {
                    return 32768;
                }

                // The bytes are stored big-endian and are swapped on little-endian hosts before
                // BitConverter reads them, so 0xFF 0xC4 gives -60.
                byte[] bytes = new byte[] { DeviationHigh, DeviationLow };
                if (BitConverter.IsLittleEndian)
                {
                    bytes = new byte[] { DeviationLow, DeviationHigh };
                }

                return BitConverter.ToInt16(bytes, 0);
            }
            set
            {
                // 32768 is the only value outside ±720 that is accepted, and it writes the
                // not-specified marker.
                if (value == 32768)
                {
                    DeviationHigh = 0x80;
                    DeviationLow = 0x00;
                    return;
                }

                if (value >= -720 && value <= 720)
                {
                    // Splits the two's-complement value: for -60 the Int16 is 0xFFC4, the
                    // arithmetic shift gives high byte 0xFF, and the mask gives low byte 0xC4.
                    DeviationHigh = (byte)(Convert.ToInt16(value) >> 8);
                    DeviationLow = (byte)(Convert.ToInt16(value) & 0xFF);
                    return;
                }

                throw new ArgumentOutOfRangeException("Deviation", value, string.Format(Messages.msgValueOutOfRange, "[-720:720, 0x8000]"));
            }
        }

        /// <summary>
        /// Field indicates whether provided data should be converted from octet string or string. False - will convert from string, True - will convert from octet string
        /// </summary>
        public bool IsOctetString
        {
            get
            {
                return _isOctetString;
            }
            set
            {
                // Only the Date and Time held right now receive the flag. SetDefaultValues,
                // FromString and the Add methods later assign new objects that do not carry it, so
                // set the flag after the value is loaded.
                _isOctetString = value;
                if (Date != null) Date.IsOctetString = value;
                if (Time != null) Time.IsOctetString = value;
            }
        }

        public byte DeviationHigh
        {
            get
            {
                return _deviationH;
            }
            set
            {
                _deviationH = value;
            }
        }

        public byte DeviationLow
        {
            get
            {
                return _deviationL;
            }
            set
            {
                _deviationL = value;
            }
        }


        /// <summary>
        /// Raw status byte; SetDefaultValues sets it to 0xFF, and GetStatusDescription decodes its
        /// bits through DateTimeStatusFlag.
        /// </summary>
        public byte Status { get; set; }

        #endregion


        #region Constructors

        public DateTimeType()
        {
            SetDefaultValues();
        }

        public DateTimeType(string dateTime)
        {
            FromString(dateTime);
        }

        /// <summary>
        /// FromDateTime fills every field, including the weekday and hundredths, and leaves the
        /// status not specified.
        /// </summary>
        public DateTimeType(DateTime dateTime)
        {
            FromDateTime(dateTime);
        }

        public DateTimeType(DateTimeType dateTime)
        {
            // Copies through the text form of ToString, so only Date, Time, deviation and status
            // carry over, and IsOctetString stays false.
            FromString(dateTime.ToString());
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Resets to a fully unspecified value: a fresh Date with all fields 0xFF, a fresh Time,
        /// deviation marker 0x8000 and status 0xFF.
        /// </summary>
        public void SetDefaultValues()
        {
            Date = new Date();
            Time = new Time();
            DeviationHigh = 0x80;
            DeviationLow = 0x00;
            Status = 0xFF;
        }

        public void FromString(string dateTime)
        {
            // Resetting first means that null, "NULL" and any part missing from the input leave
            // these not-specified defaults in place.
            SetDefaultValues();
            
            if (dateTime == null || dateTime.ToUpper() == "NULL") return;

            // Every exception raised inside, including the NotSupportedException for an unknown
            // number of parts, leaves as a FormatException that carries the input text.
            try
            {
                //2022-03-16 03:37:57+01:00
                if(dateTime.Contains("(UTC"))
                    dateTime = dateTime.Replace(" (UTC", "").Replace(")", "");
                // An input such as 2022-03-16 03:37:57 (UTC+01:00) has just been reduced to
                // 2022-03-16 03:37:57+01:00. The length check requires text after the seconds, so
                // only input with an offset takes this path, giving Date 2022-03-16 with weekday
                // 0xFF, Time 03:37:57 and Deviation 60.
                if (DateTimeOffset.TryParseExact(dateTime, "yyyy-MM-dd HH:mm:ssK", null, DateTimeStyles.None, out DateTimeOffset result) && dateTime.Length > "yyyy-MM-dd HH:mm:ss".Length)
                {
                    Date = new Date(result.ToString("yyyy-MM-dd"));
                    Time = new Time(result.ToString("HH:mm:ss"));
                    // Offsets beyond ±720 minutes make the Deviation setter throw, which ends as a
                    // FormatException.
                    Deviation = Convert.ToInt16(result.Offset.TotalMinutes);
                    return;
                }

                // Otherwise the input is read as 'date time;deviation;status', the shape ToString
                // writes, where the deviation and status parts are optional.
                string[] parts = StringHelper.Split(dateTime, new char[] { ';' }, true);

                string dateTimeString;
                string deviationH = "", deviationL = "", status = "";
                switch (parts.Length)
                {
                    case 1:
                        dateTimeString = parts[0];
                        break;
                    case 2:
                        dateTimeString = parts[0];
                        deviationH = parts[1];
                        break;
                    case 3:
                        dateTimeString = parts[0];
                        deviationH = parts[1];
                        status = parts[2];
                        break;
                    default:
                        throw new NotSupportedException(Messages.mshUnknownFormatOfDate + " " + string.Format("[DATE-TIME: {0}]", dateTime));
                }

                string dateString = "", timeString = "";
                string[] dateTimeParts = StringHelper.Split(dateTimeString, new char[] { ' ' }, true);
                switch (dateTimeParts.Length)
                {
                    case 1:
                        // A single 24-character token is read as 12 bytes of hex in the
                        // octet-string layout rather than as text.
                        if (dateTimeParts[0].Length == (24)) // "FFFF 12 31 06 08:25:50 8600 80"
                        {
                            FromOctetString(dateTimeParts[0]);
                            return;
                        }
                        {
                            // A lone token may be either a date or a time; whichever check
                            // succeeds fills that part, and the other part keeps its default.
                            if (Date.CheckIfIsDate(dateTimeString)) dateString = dateTimeParts[0];
                            if (Time.CheckIfIsTime(dateTimeString)) timeString = dateTimeParts[0];
                        }
                        break;
                    case 2:
                        dateString = dateTimeParts[0];
                        timeString = dateTimeParts[1];
                        break;
                    default:
                        throw new NotSupportedException(Messages.mshUnknownFormatOfDate + " " + string.Format("[DATE-TIME: {0}]", dateTime));
                }

                // Parsed values go into temporaries and are assigned only after every part has
                // parsed, so a failure leaves the instance at the defaults set above.
                Date tempDate = null;
                if (!string.IsNullOrEmpty(dateString))
                    tempDate = new Date(dateString);

                Time tempTime = null;
                if (!string.IsNullOrEmpty(timeString))
                    tempTime = new Time(timeString);

                byte? tempDeviationH = null;
                byte? tempDeviationL = null;
                if (!string.IsNullOrEmpty(deviationH))
                {
                    // The deviation is hex with an optional 0x prefix, high byte first, so 0x003C
                    // gives 0x00 and 0x3C, which is +60 minutes; fewer than two bytes throw on the
                    // index and end as a FormatException.
                    deviationH = deviationH.Replace("0x", "");

                    byte[] tempDeviation = TypeConverter.ConvertHexStringToBytes(deviationH);
                    tempDeviationH = tempDeviation[0];
                    tempDeviationL = tempDeviation[1];
                }

                byte? tempStatus = null;
                if (!string.IsNullOrEmpty(status))
                {
                    status = status.Replace("0x", "");
                    // Only the first byte of the status hex is used.
                    tempStatus = TypeConverter.ConvertHexStringToBytes(status)[0];
                }

                if(tempDate != null)
                    Date = tempDate;
                if (tempTime != null)
                    Time = tempTime;
                // Both deviation bytes are set straight from the hex, so the ±720 range check of
                // the Deviation setter is not applied on this path.
                if (tempDeviationH.HasValue)
                {
                    DeviationHigh = tempDeviationH.Value;
                    DeviationLow = tempDeviationL.Value;
                }

                if (tempStatus.HasValue)
                    Status = tempStatus.Value;
            }
            catch (Exception ex)
            {
                throw new FormatException(Messages.msgWrongValue + " " + Messages.msgWrongStringRepresentation + " " + string.Format("[DATE-TIME: {0}]", dateTime), ex);
            }
        }

        /// <summary>
        /// Method convertes ocet string (char byte[12]) to DateTime object.
        /// </summary>
        /// <param name="hexDateTime">string</param>
        public void FromOctetString(string hexDateTime)
        {
            // The whole hex text is decoded, including any leading tag and length bytes.
            byte[] dataBuffer = TypeConverter.ConvertHexStringToBytes(hexDateTime);

            int startIndex = 0;
            // Input starting with 090C carries the octet-string tag 0x09 and the length 12, so
            // reading starts at byte 2 to reach the date-time itself.
            if (hexDateTime.StartsWith("090C")) //octet-string (Tag:0x09, Length:12)
                startIndex = 2;

            // The converter builds a separate DateTimeType, and its parts are copied in, replacing
            // all five fields of this instance.
            DateTimeType temp = (DateTimeType)CosemDataTypesConverter.ConvertValueFromDlmsToDateTimeType(dataBuffer, ref startIndex, CosemDataTypes.Types.DATE_TIME);
            Date = temp.Date;
            Time = temp.Time;
            DeviationHigh = temp.DeviationHigh;
            DeviationLow = temp.DeviationLow;
            Status = temp.Status;
        }

        /// <summary>
        /// Converts from DateTime
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="defineWeekday"></param>
        /// <param name="defineHundreths"></param>
        /// <param name="defineStatus"></param>
        private void FromDateTime(DateTime dateTime, bool defineWeekday = true, bool defineHundreths = true, bool defineStatus = false)
        {
            // .NET numbers Sunday as 0 and Monday to Saturday as 1 to 6, while this type uses 1 to
            // 7 for Monday to Sunday, so only Sunday needs remapping to 7.
            Date newDate = new Date((ushort)dateTime.Year, (byte)dateTime.Month, (byte)dateTime.Day, defineWeekday ? (byte)(dateTime.DayOfWeek == System.DayOfWeek.Sunday ? 7 : (int)dateTime.DayOfWeek) : (byte)0xFF);
            // Hundredths come from milliseconds by integer division, so 457 ms becomes 45.
            Time newTime = new Time((byte)dateTime.Hour, (byte)dateTime.Minute, (byte)dateTime.Second, defineHundreths ? (byte)(dateTime.Millisecond / 10) : (byte)0xFF);
            var utcTime = dateTime.ToUniversalTime();
            // The deviation is local time minus UTC in whole minutes: a Local value at UTC+01:00
            // gives 60, a Utc value gives 0, and ToUniversalTime treats an Unspecified value as
            // local.
            int deviation = (int)(dateTime - utcTime).TotalMinutes;
            // Status carries the daylight-saving flag only when defineStatus is set; the
            // constructor uses the default false, so its status is always not specified.
            byte status = defineStatus ? (byte)(dateTime.IsDaylightSavingTime() ? DateTimeStatusFlag.DAYLIGHT_SAVING_ACTIVE : DateTimeStatusFlag.NOT_SPECIFIED) : (byte)DateTimeStatusFlag.NOT_SPECIFIED;

            Date = newDate;
            Time = newTime;
            Deviation = deviation;
            Status = status;
        }

        /// <summary>
        /// Convert to Unix Timestamp
        /// </summary>
        /// <returns></returns>
        public uint ToUnix()
        {
            try
            {
                // Only field ranges are checked there, so a day that its month lacks, such as 31
                // April, passes and makes the DateTime constructor throw instead, which is wrapped
                // the same way.
                if (!VerifyIfCanBeConvertedToDateTime(out string summary))
                {
                    throw new Exception("Conversion to unix time is not possible.");
                }

                // The fields are taken as they stand with Kind Unspecified, so the deviation is
                // ignored and hundredths are dropped: 1970-01-02 00:00:00 gives 86400 whatever the
                // offset.
                DateTime dateTime = new DateTime(Date.Year, Date.Month, Date.DayOfMonth, Time.Hour, Time.Minute, Time.Second, DateTimeKind.Unspecified);
                DateTime unixTimeRef = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);
                TimeSpan tempTime = dateTime - unixTimeRef;

                return (uint)tempTime.TotalSeconds;
            }
            catch (Exception ex)
            {
                throw new Exception($"Unsuccessful conversion to unix time.", ex);
            }
        }

        /// <summary>
        /// Convert to Unix Timestamp in UTC, taking deviation into account
        /// </summary>
        /// <returns></returns>
        public uint ToUtcUnix()
        {
            try
            {
                if (!VerifyIfCanBeConvertedToDateTime(out string summary))
                {
                    throw new Exception("Conversion to unix time is not possible.");
                }

                // The fields are local time at the stored deviation, so subtracting it yields UTC:
                // 2022-03-16 03:37:57 with deviation 60 becomes 02:37:57 UTC. An unspecified
                // deviation is taken as UTC already.
                DateTime dateTime = new DateTime(Date.Year, Date.Month, Date.DayOfMonth, Time.Hour, Time.Minute, Time.Second, DateTimeKind.Utc);
                if (DeviationIsSpecified())
                {
                    dateTime = dateTime.AddMinutes(-1 * Deviation);
                }

                DateTime unixTimeRef = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                TimeSpan tempTime = dateTime - unixTimeRef;

                return (uint)tempTime.TotalSeconds;
            }
            catch (Exception ex)
            {
                throw new Exception($"Unsuccessful conversion to unix time.", ex);
            }
        }

        /// <summary>
        /// Convert to DateTime
        /// </summary>
        /// <returns></returns>
        public DateTimeOffset ToDateTime()
        {
            try
            {
                if (!VerifyIfCanBeConvertedToDateTime(out string summary))
                {
                    throw new Exception("Conversion to date time is not possible.");
                }

                TimeSpan timeSpanDeviation = TimeSpan.Zero;
                // An unspecified deviation becomes offset zero, so the result reads as UTC.
                if (!DeviationIsNotSpecified())
                {
                    timeSpanDeviation = TimeSpan.FromMinutes(Deviation);
                }

                // Hundredths are not carried into the result.
                return new DateTimeOffset(Date.Year, Date.Month, Date.DayOfMonth, Time.Hour, Time.Minute, Time.Second, timeSpanDeviation);
            }
            catch (Exception ex)
            {
                throw new Exception($"Unsuccessful conversion to date time.", ex);
            }
        }

        /// <summary>
        /// Convert to Utc DateTime
        /// </summary>
        /// <returns></returns>
        public DateTime ToUtcDateTime()
        {
            try
            {
                if (!VerifyIfCanBeConvertedToDateTime(out string summary))
                {
                    throw new Exception("Conversion to unix time is not possible.");
                }

                // Applies the same shift as ToUtcUnix but returns a DateTime of Kind Utc instead
                // of seconds.
                DateTime dateTime = new DateTime(Date.Year, Date.Month, Date.DayOfMonth, Time.Hour, Time.Minute, Time.Second, DateTimeKind.Utc);
                if (DeviationIsSpecified())
                {
                    dateTime = dateTime.AddMinutes(-1 * Deviation);
                }

                return dateTime;
            }
            catch (Exception ex)
            {
                throw new Exception($"Unsuccessful conversion to unix time.", ex);
            }
        }

        /// <summary>
        /// Yyyy-MM-dd HH:mm:ssK
        /// </summary>
        /// <returns></returns>
        public string ToSimpleString()
        {
            // When the fields form a valid date and time, the output looks like 2022-03-16
            // 03:37:57+01:00, which FromString parses back. Otherwise, or when the day does not
            // exist in its month, the simple strings of Date and Time are joined instead.
            if (VerifyIfCanBeConvertedToDateTime(out string summary))
            {
                TimeSpan timeSpanDeviation = TimeSpan.Zero;
                if (DeviationIsSpecified())
                {
                    timeSpanDeviation = TimeSpan.FromMinutes(Deviation);
                }
                try
                {
                    DateTimeOffset resultDateTime = new DateTimeOffset(Date.Year, Date.Month, Date.DayOfMonth, Time.Hour, Time.Minute, Time.Second, timeSpanDeviation);
                    return resultDateTime.ToString("yyyy-MM-dd HH:mm:ssK");
                }
                catch
                {

                }
            }

            // This fallback keeps markers visible, for example FFFF-FF-FF for an unspecified date.
            return $"{this.Date.ToSimpleString()} {this.Time.ToSimpleString()}";
        }




        /// <summary>
        /// Yyyy-MM-dd HH:mm:ss (UTCK)
        /// </summary>
        /// <returns></returns>
        public string ToSimpleStringWithUtcPostfix()
        {
            if (VerifyIfCanBeConvertedToDateTime(out string summary))
            {
                TimeSpan timeSpanDeviation = TimeSpan.Zero;
                if (DeviationIsSpecified())
                {
                    timeSpanDeviation = TimeSpan.FromMinutes(Deviation);
                }
                DateTimeOffset resultDateTime = new DateTimeOffset(Date.Year, Date.Month, Date.DayOfMonth, Time.Hour, Time.Minute, Time.Second, timeSpanDeviation);
                // The offset is written in parentheses after the literal UTC, as in 2022-03-16
                // 03:37:57 (UTC+01:00), and FromString strips " (UTC" and ")" to read it back.
                return resultDateTime.ToString("yyyy-MM-dd HH:mm:ss (UTCK)");
            }

            return $"{this.Date.ToSimpleString()} {this.Time.ToSimpleString()}";
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // This text is the canonical form behind Equals, GetHashCode, Clone and the copy
            // constructor; defaults give FFFF-FF-FF-FF, then the Time text, then ;0x8000;0xFF.
            return $"{this.Date} {this.Time}" + ";" + $"0x{this.DeviationHigh:X2}{this.DeviationLow:X2}" + ";" + $"0x{this.Status:X2}";
        }

        public void AddSeconds(double numberOfSeconds)
        {
            // The shifted value keeps its offset, so the deviation and status stay unchanged.
            DateTimeOffset dt = ToDateTime();
            dt = dt.AddSeconds(numberOfSeconds);
            // This throws if the current value cannot be converted.
            FromShiftedDateTime(dt);
        }

        public void AddMinutes(double numberOfMinutes)
        {
            // Crossing midnight rolls the date, so 2022-03-31 23:30 plus 45 minutes gives
            // 2022-04-01 00:15.
            DateTimeOffset dt = ToDateTime();
            dt = dt.AddMinutes(numberOfMinutes);
            FromShiftedDateTime(dt);
        }
        public void AddHours(double numberOfHours)
        {
            // The offset stays fixed even when the shift crosses a daylight-saving change.
            DateTimeOffset dt = ToDateTime();
            dt = dt.AddHours(numberOfHours);
            FromShiftedDateTime(dt);
        }

        /// <summary>
        /// Sets the date and time of a shifted value and keeps the hundredths, deviation and
        /// status; a specified weekday becomes the weekday of the new date.
        /// </summary>
        private void FromShiftedDateTime(DateTimeOffset dt)
        {
            // The weekday is recomputed only if one was set: shifting Saturday 2022-03-19 by a day
            // gives Sunday, stored as 7, while 0xFF stays 0xFF.
            byte weekDay = Date.DayOfWeek == 0xFF ? (byte)0xFF : (byte)(dt.DayOfWeek == System.DayOfWeek.Sunday ? 7 : (int)dt.DayOfWeek);
            Date = new Date((ushort)dt.Year, (byte)dt.Month, (byte)dt.Day, weekDay);
            // Hundredths come from the old Time because ToDateTime dropped them.
            Time = new Time((byte)dt.Hour, (byte)dt.Minute, (byte)dt.Second, Time.Hundredths);
        }

        /// <summary>
        /// Makes a copy of this instance.
        /// </summary>
        /// <returns></returns>
        public DateTimeType Clone()
        {
            // Round-trips through ToString and FromString, so the copy gets new Date and Time
            // objects rather than shared ones, and IsOctetString is not copied.
            return new DateTimeType(this.ToString());
        }
        public override bool Equals(object comparedDateTime)
        {
            if (comparedDateTime == null)
            {
                return false;
            }

            if (!(comparedDateTime is DateTimeType))
            {
                return false;
            }

            return Equals((DateTimeType)comparedDateTime);
        }

        public bool Equals(DateTimeType comparedDate)
        {
            if (comparedDate == null)
            {
                return false;
            }

            // Compares the text forms, so IsOctetString does not affect equality, and GetHashCode
            // stays consistent with this comparison.
            return ToString() == comparedDate.ToString();
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }


        #endregion


        #region Static methods

        public static bool CheckIfIsInCorrectFormat(string dateTime)
        {
            try
            {
                DateTimeType dt = new DateTimeType();
                // FromString returns early on null and "NULL", so both count as correctly
                // formatted here.
                dt.FromString(dateTime);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public bool DeviationIsSpecified()
        { 
            return !DeviationIsNotSpecified();
        }

        public bool DeviationIsNotSpecified()
        {
            // Both bytes must match: 0x80 0x00 alone marks an unspecified deviation, while other
            // values starting with 0x80 are read as numbers.
            return DeviationHigh == 0x80 && DeviationLow == 0x00;
        }

        /// <summary>
        /// Each check throws with its own message so that the catch turns the first failure into
        /// summary; on success summary is empty. Month or day values 0xFD and 0xFE fail the range
        /// checks, so such dates never convert.
        /// </summary>
        public bool VerifyIfCanBeConvertedToDateTime(out string summary)
        {
            try
            {
                if(Date == null)
                    throw new Exception($"Date is not defined.");
                if (Date.Year == 0xFFFF)
                    throw new Exception($"Year is not defined.");
                if (Date.Month == 0xFF)
                    throw new Exception($"Month is not defined.");
                if (Date.Month < 1 || Date.Month > 12)
                    throw new Exception("Month is out of range." + $" [{Date.Month}]");
                if (Date.DayOfMonth == 0xFF)
                    throw new Exception($"Day is not defined.");
                if (Date.DayOfMonth < 1 || Date.DayOfMonth > 31)
                    throw new Exception("Day is out of range." + $" [{Date.DayOfMonth}]");
                
                if (Time == null)
                    throw new Exception($"Time is not defined.");
                if (Time.Hour == 0xFF)
                    throw new Exception($"Hour is not defined.");
                if (Time.Hour > 59)
                    throw new Exception("Hour is out of range." + $" [{Time.Hour}]");
                if (Time.Minute == 0xFF)
                    throw new Exception($"Minutes are not defined.");
                if (Time.Minute > 59)
                    throw new Exception("Minutes are out of range." + $" [{Time.Minute}]");
                if (Time.Second == 0xFF)
                    throw new Exception($"Seconds are not defined.");
                if (Time.Second > 59)
                    throw new Exception("Seconds are out of range." + $" [{Time.Second}]");

                summary = "";
                return true;
            }
            catch(Exception ex)
            {
                summary = CommonMethods.GetCompleteExceptionMessage(ex);
                return false;
            }
        }

        public static string GetStatusDescription(byte status)
        {
            string result = "";

            // The not-specified value returns its own name at once instead of being split into
            // flags.
            if(status == (byte)DateTimeStatusFlag.NOT_SPECIFIED)
            {
                return DateTimeStatusFlag.NOT_SPECIFIED.ToString();
            }

            foreach(var typeOfStatus in Enum.GetValues(typeof(DateTimeStatusFlag)))
            {
                byte value = (byte)typeOfStatus;
                // A flag is listed when all of its bits are set in status; the names are joined
                // with commas, and the trailing comma is removed below.
                if ((status & value) == value)
                {
                    result += Enum.GetName(typeof(DateTimeStatusFlag), typeOfStatus) + ",";
                }
            }

            if (!string.IsNullOrEmpty(result))
            {
                result = result.Remove(result.Length - 1);
            }

            // If no flag matched, the raw status is returned as a decimal number.
            if (string.IsNullOrEmpty(result))
            {
                result = $"{status}";
            }

            return result;
        }
        #endregion
    }
}
