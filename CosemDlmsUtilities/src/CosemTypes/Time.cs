using ElneLio;
using CosemDlmsUtilities.Properties;
using System;

namespace CosemDlmsUtilities.CosemTypes
{
    /// <summary>
    /// Time of day where 0xFF in any field means not specified.
    /// </summary>
    public sealed class Time
    {
        #region private members

        private byte _hour;
        private byte _minute;
        private byte _second;
        private byte _hundredths;

        /// <summary>
        /// This public field is not read by any code here.
        /// </summary>
        public bool IsOctetString = false;

        /// <summary>
        /// parameter Hour of Time class.
        /// </summary>
        public byte Hour
        {
            get { return _hour; }
            set
            {
                // Valid hours are 0 to 23, or 0xFF for not specified; any other value throws.
                if ((value <= 23) || (value == 0xFF))
                {
                    _hour = value;
                }
                else
                    throw new ArgumentOutOfRangeException("Hour", value, string.Format(Messages.msgValueOutOfRange, "[0:23, 0xFF]"));
            }
        }

        /// <summary>
        /// parameter Minute of Time class.
        /// </summary>
        public byte Minute
        {
            get { return _minute; }
            set
            {
                if ((value <= 59) || (value == 0xFF))
                {
                    _minute = value;
                }
                else
                    throw new ArgumentOutOfRangeException("Minute", value, string.Format(Messages.msgValueOutOfRange, "[0:59, 0xFF]"));
            }
        }

        /// <summary>
        /// parameter Second of Time class.
        /// </summary>
        public byte Second
        {
            get { return _second; }
            set
            {
                if ((value <= 59) || (value == 0xFF))
                {
                    _second = value;
                }
                else
                    throw new ArgumentOutOfRangeException("Second", value, string.Format(Messages.msgValueOutOfRange, "[0:59, 0xFF]"));
            }
        }

        /// <summary>
        /// parameter Hundredths of Time class.
        /// </summary>
        public byte Hundredths
        {
            get { return _hundredths; }
            set
            {
                if ((value <= 99) || (value == 0xFF))
                {
                    _hundredths = value;
                }
                else
                    throw new ArgumentOutOfRangeException("Hundredths", value, string.Format(Messages.msgValueOutOfRange, "[0:99, 0xFF]"));
            }
        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
            public Time()
            {
                SetDefaultValues();
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="hour">Hour.</param>
            /// <param name="minute">Minute.</param>
            /// <param name="second">Second.</param>
            public Time(byte hour, byte minute, byte second)
            {
                Hour = hour;
                Minute = minute;
                Second = second;
                // The three-value constructor leaves hundredths as not specified.
                Hundredths = 0xFF;
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="hour">Hour.</param>
            /// <param name="minute">Minute.</param>
            /// <param name="second">Second.</param>
            /// <param name="hundredths">Hundredths.</param>
            public Time(byte hour, byte minute, byte second, byte hundredths)
            {
                Hour = hour;
                Minute = minute;
                Second = second;
                Hundredths = hundredths;
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="time">Time string.</param>
            public Time(string time)
            {
                FromString(time);
            }

            /// <summary>
            /// Parse string time and fill class fields.
            /// </summary>
            /// <param name="time">Time string.</param>
            public void FromString(string time)
            {
                // Every field is reset to 0xFF first, so null or "NULL" gives an all-unspecified
                // time.
                SetDefaultValues();

                if (time == null || time.ToUpper() == "NULL")
                    return;

                try
                {
                    var strings = StringHelper.Split(time, new[] { ':' }, true);

                    //jesli czas jest w ciągu znaków np. "22EE3BFF"
                    if ((strings.Length == 1) && ((time.Length == 8) || (time.Length == 14)) )
                    {
                        // For a 14-character string the first four characters are dropped before
                        // the fields below are read from strings[0].
                        if (time.Length == 14)
                          strings[0] = strings[0].Substring(4);

                        var intValue = TypeConverter.ConvertHexStringToBytes(strings[0].Substring(0, 2));
                        Hour = intValue[0];

                        intValue = TypeConverter.ConvertHexStringToBytes(strings[0].Substring(2, 2));
                        Minute = intValue[0];

                        intValue = TypeConverter.ConvertHexStringToBytes(strings[0].Substring(4, 2));
                        Second = intValue[0];

                        intValue = TypeConverter.ConvertHexStringToBytes(strings[0].Substring(6, 2));
                        Hundredths = intValue[0];

                        return;
                    }

                    // Colon parts are read as decimal, and only the exact text "FF" stands for
                    // 255.
                    if (((strings.Length == 3) || (strings.Length == 4)) && time.Contains(":"))
                    {
                        Hour = Convert.ToByte((strings[0] == "FF" ? "255" : strings[0]));
                        Minute = Convert.ToByte((strings[1] == "FF" ? "255" : strings[1]));
                        Second = Convert.ToByte((strings[2] == "FF" ? "255" : strings[2]));

                        if (strings.Length == 4)
                            Hundredths = Convert.ToByte((strings[3] == "FF" ? "255" : strings[3]));

                        // If hour, minute and second are all unspecified, hundredths is forced to
                        // unspecified as well.
                        Hundredths = (byte)((Hour == 255 && Second == 255 && Minute == 255) ? 255 : Hundredths);

                        return;
                    }
                }
                catch (Exception ex)
                {
                    throw new FormatException(Messages.msgWrongValue + " " + Messages.msgWrongStringRepresentation + " " +
                                        string.Format("[TIME: {0}]", time), ex);
                }

                // Input that fits neither the packed-hex form nor the colon form throws here.
                throw new NotSupportedException(Messages.mshUnknownFormatOfDate + " " + string.Format("[TIME: {0}]", time));
            }

            /// <summary>
            /// Overrided ToString method.
            /// </summary>
            /// <returns>String representing obj.</returns>
            public override string ToString()
            {
                string hour = GetHour(Hour);
                string minutes = GetMinutes(Minute);
                // Seconds are formatted with GetMinutes, which formats the same way as GetSeconds.
                string second = GetMinutes(Second);
                string hundredths = GetHundredths(Hundredths);

                string retval = string.Format("{0}:{1}:{2}:{3}",
                    hour, minutes, second, hundredths);

                return retval;
            }

            /// <summary>
            /// Overrided ToString simple without hundredths.
            /// </summary>
            /// <returns>String representing obj.</returns>
            public string ToSimpleString()
            {
                string hour = GetHour(Hour);
                string minutes = GetMinutes(Minute);
                string second = GetMinutes(Second);

                string retval = string.Format("{0}:{1}:{2}", hour, minutes, second);

                return retval;
            }

            /// <summary>
            /// Sets all values to 0xFF.
            /// </summary>
            public void SetDefaultValues()
            {
                Hour = 0xFF;
                Minute = 0xFF;
                Second = 0xFF;
                Hundredths = 0xFF;
            }

            /// <summary>
            /// Checks whether two class instance are equal. Overrided Equals method.
            /// </summary>
            /// <param name="comparedTime">Compared Time class instance.</param>
            /// <returns>True if equal, otherwise false.</returns>
            public override bool Equals(object comparedTime)
            {
                if (comparedTime == null)
                    return false;
                if (!(comparedTime is Time))
                    return false;

                return Equals(comparedTime as Time);
            }

            /// <summary>
            /// Checks whether two class instance are equal.
            /// </summary>
            /// <param name="comparedTime">Compared Time class instance.</param>
            /// <returns>True if equal, otherwise false.</returns>
            public bool Equals(Time comparedTime)
            {
                // Two times are equal when their strings are equal, so all four fields must match.
                return (this.ToString() == comparedTime.ToString());
            }

            /// <inheritdoc/>
            public override int GetHashCode()
            {
                return ToString().GetHashCode();
            }

            /// <summary>
            /// Check if the parameter value is time in correct format.
            /// </summary>
            /// <param name="stringTime">Parameter value.</param>
            /// <returns>True if the parameter is time, and false if it isn't time.</returns>
            public static bool CheckIfIsTime(string stringTime)
            {
                try
                {
                    // Null and empty text give false here, while FromString accepts null.
                    if (String.IsNullOrEmpty(stringTime))
                        return false;

                    Time time = new Time();
                    time.FromString(stringTime);
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Gets description of hour.
            /// </summary>
            /// <param name="hour">Value to check.</param>
            /// <returns>String description of value.</returns>
            public static string GetHourDescription(byte hour)
            {
                if (hour <= 23)
                    return string.Format("{0:D2}", hour);

                if (hour == 0xFF)
                    return "not specified";

                return "out of range";
            }

            /// <summary>
            /// Gets description of minute.
            /// </summary>
            /// <param name="minutes">Value to check.</param>
            /// <returns>String description of value.</returns>
            public static string GetMinutesDescription(byte minutes)
            {
                if (minutes <= 59)
                    return string.Format("{0:D2}", minutes);

                if (minutes == 0xFF)
                    return "not specified";

                return "out of range";
            }

            /// <summary>
            /// Gets description of second.
            /// </summary>
            /// <param name="seconds">Value to check.</param>
            /// <returns>String description of value.</returns>
            public static string GetSecondsDescription(byte seconds)
            {
                if (seconds <= 59)
                    return string.Format("{0:D2}", seconds);

                if (seconds == 0xFF)
                    return "not specified";

                return "out of range";
            }

            /// <summary>
            /// Gets description of hundredths.
            /// </summary>
            /// <param name="hundredths">Value to check.</param>
            /// <returns>String description of value.</returns>
            public static string GetHundredthsDescription(byte hundredths)
            {
                if (hundredths <= 99)
                    return string.Format("{0:D2}", hundredths);

                if (hundredths == 0xFF)
                    return "not specified";

                return "out of range";
            }

            /// <summary>
            /// Gets string representation of hour.
            /// </summary>
            /// <param name="hour">Value to check.</param>
            /// <returns>String representation of value.</returns>
            public static string GetHour(byte hour)
            {
                // 0xFF is written as "FF", so that ToString and FromString can pass it back and
                // forth.
                if (hour == 0xFF)
                    return string.Format("{0:X2}", hour);
                else
                    return string.Format("{0:D2}", hour);
            }

            /// <summary>
            /// Gets string representation of minute.
            /// </summary>
            /// <param name="minutes">Value to check.</param>
            /// <returns>String representation of value.</returns>
            public static string GetMinutes(byte minutes)
            {
                if (minutes == 0xFF)
                    return string.Format("{0:X2}", minutes);
                else
                    return string.Format("{0:D2}", minutes);
            }

            /// <summary>
            /// Gets string representation of second.
            /// </summary>
            /// <param name="seconds">Value to check.</param>
            /// <returns>String representation of value.</returns>
            public static string GetSeconds(byte seconds)
            {
                if (seconds == 0xFF)
                    return string.Format("{0:X2}", seconds);
                else
                    return string.Format("{0:D2}", seconds);
            }

            /// <summary>
            /// Gets string representation of hundredths.
            /// </summary>
            /// <param name="hundredths">Value to check.</param>
            /// <returns>String representation of value.</returns>
            public static string GetHundredths(byte hundredths)
            {
                if (hundredths == 0xFF)
                    return string.Format("{0:X2}", hundredths);
                else
                    return string.Format("{0:D2}", hundredths);
            }
    }
}
