/*
 * Tests of the COSEM date and time types: DateTimeType, Date and Time are built from text, from
 * system DateTime values and from octet-string hex, then checked against their string forms, Unix
 * seconds, system DateTime values and DLMS encodings. Most cases also round-trip a value back into
 * an equal object. Further cases cover weekday numbering, status descriptions, refused malformed
 * text and a date-time whose unspecified year blocks conversion to Unix time.
 */
using System;
using CosemDlmsUtilities.CosemTypes;
using Types = CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types;

namespace CosemDlmsUtilities.Tests
{
    /// <summary>
    /// Convert COSEM dates and times.
    /// </summary>
    public class DateTimeConversionTests
    {
        [Fact]
        public void DateTimeWithDeviationConvertsToStringsUnixTimeAndOctetString()
        {
            DateTimeType dateTime = new DateTimeType("2022-03-16 03:37:57+01:00");

            Assert.Equal(60, dateTime.Deviation);
            // The string form is date-weekday time:hundredths;deviation;status; weekday and
            // hundredths print FF when the text gave none, and a deviation of 60 minutes prints as
            // 0x003C.
            Assert.Equal("2022-03-16-FF 03:37:57:FF;0x003C;0xFF", dateTime.ToString());
            Assert.Equal("2022-03-16 03:37:57+01:00", dateTime.ToSimpleString());
            // 03:37:57 at +01:00 is 02:37:57 UTC, which is 1647398277; ToUnix adds the 3600 s
            // deviation, so it counts local seconds.
            Assert.Equal(1647398277u, dateTime.ToUtcUnix());
            Assert.Equal(1647398277u + 3600u, dateTime.ToUnix());
            Assert.Equal(new DateTime(2022, 3, 16, 2, 37, 57, DateTimeKind.Utc), dateTime.ToUtcDateTime());
            Assert.Equal(new DateTimeOffset(2022, 3, 16, 3, 37, 57, TimeSpan.FromHours(1)), dateTime.ToDateTime());

            byte[] octetString = CosemDataTypesConverter.ConvertValueFromDateTimeTypeToDlms(dateTime, true);
            // 09 is the octet-string tag and 0C the length 12; then come year 07E6 (2022), month
            // 03, day 10 (16), weekday FF, hour 03, minute 25 (37), second 39 (57), hundredths FF,
            // deviation 003C and status FF.
            Assert.Equal("090C07E60310FF032539FF003CFF", Convert.ToHexString(octetString));

            DateTimeType back = new DateTimeType();
            // FromOctetString is handed the hex of the whole encoding, tag and length bytes
            // included.
            back.FromOctetString(Convert.ToHexString(octetString));
            Assert.Equal(dateTime, back);
            Assert.Equal(dateTime, new DateTimeType(dateTime.ToString()));
        }

        [Fact]
        public void AddedTimeKeepsHundredthsDeviationAndStatus()
        {
            // Wednesday 23:59:30 plus 45 s is Thursday, day 4.
            DateTimeType dateTime = new DateTimeType("2022-03-16-03 23:59:30:50;0x003C;0x80");

            // 23:59:30 plus 45 s rolls over to 00:00:15 the next day; weekday goes from 03 to 04,
            // while hundredths 50, deviation and status 0x80 stay as they were.
            dateTime.AddSeconds(45);

            Assert.Equal("2022-03-17-04 00:00:15:50;0x003C;0x80", dateTime.ToString());
        }

        [Fact]
        public void DateTimeIsTakenFromSystemDateTime()
        {
            // 16 March 2024 is a Saturday, day 6 when Monday is 1.
            DateTimeType dateTime = new DateTimeType(new DateTime(2024, 3, 16, 12, 30, 45, 670, DateTimeKind.Utc));

            // 670 ms becomes 67 hundredths; a UTC DateTime gives deviation 0 and status FF.
            Assert.Equal("2024-03-16-06 12:30:45:67;0x0000;0xFF", dateTime.ToString());
        }

        [Theory]
        [InlineData("2024-03-17 00:00:00", 7)]
        [InlineData("2024-03-18 00:00:00", 1)]
        public void WeekdayRunsFromMondayToSunday(string text, byte dayOfWeek)
        {
            // The system DateTime numbers Sunday 0, but the expected COSEM weekday for Sunday 17
            // March is 7 and for Monday 18 March is 1.
            DateTimeType dateTime = new DateTimeType(DateTime.SpecifyKind(DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc));

            Assert.Equal(dayOfWeek, dateTime.Date.DayOfWeek);
        }

        [Theory]
        [InlineData("2022-03-16", "2022-03-16-FF")]
        [InlineData("2022-03-16-03", "2022-03-16-03")]
        [InlineData("07E6031003", "2022-03-16-03")]
        [InlineData("FFFF-FF-FD-FF", "FFFF-FF-FD-FF")]
        [InlineData("NULL", "FFFF-FF-FF-FF")]
        public void DateIsReadFromItsStringForms(string text, string expected)
        {
            // Date accepts plain dates, dates with a weekday, bare hex of year, month, day and
            // weekday, wildcard bytes such as FD, and NULL, which becomes all FF.
            Date date = new Date(text);

            Assert.Equal(expected, date.ToString());
            Assert.Equal(date, new Date(date.ToString()));
        }

        [Theory]
        [InlineData("12:30:45", "12:30:45:FF")]
        [InlineData("12:30:45:50", "12:30:45:50")]
        [InlineData("0C1E2D32", "12:30:45:50")]
        [InlineData("FF:FF:FF:10", "FF:FF:FF:FF")]
        public void TimeIsReadFromItsStringForms(string text, string expected)
        {
            // In FF:FF:FF:10 the hundredths 10 are read back as FF, since hours, minutes and
            // seconds are unspecified.
            Time time = new Time(text);

            Assert.Equal(expected, time.ToString());
            Assert.Equal(time, new Time(time.ToString()));
        }

        [Fact]
        public void DateAndTimeEncodeAsTheirOwnTypesAndAsOctetStrings()
        {
            Date date = new Date(2022, 3, 16, 3);
            Time time = new Time(12, 30, 45, 50);

            // On their own, Date encodes with tag 1A and Time with tag 1B, with no length byte;
            // with true, the date is wrapped as octet string 09 with length 05.
            Assert.Equal("1A07E6031003", Convert.ToHexString(CosemDataTypesConverter.ConvertValueFromDateTimeTypeToDlms(date)));
            Assert.Equal("090507E6031003", Convert.ToHexString(CosemDataTypesConverter.ConvertValueFromDateTimeTypeToDlms(date, true)));
            Assert.Equal("1B0C1E2D32", Convert.ToHexString(CosemDataTypesConverter.ConvertValueFromDateTimeTypeToDlms(time)));

            byte[] octetString = CosemDataTypesConverter.ConvertSimpleValueFromStringToDlms("12:30:45:50", Types.OCTET_STRING, typeof(Time));
            Assert.Equal("09040C1E2D32", Convert.ToHexString(octetString));
            int offset = 1;
            // offset starts at 1, just past the 09 tag, and after the read it must point past the
            // last byte.
            Assert.Equal(time, CosemDataTypesConverter.ConvertValueFromDlmsToSimpleType(octetString, ref offset, Types.OCTET_STRING, typeof(Time)));
            Assert.Equal(octetString.Length, offset);
        }

        [Theory]
        [InlineData(0x80, "DAYLIGHT_SAVING_ACTIVE")]
        [InlineData(0x09, "INVALID_VALUE,INVALID_CLOCK_STATUS")]
        [InlineData(0x00, "0")]
        [InlineData(0xFF, "NOT_SPECIFIED")]
        public void StatusIsDescribed(byte status, string description)
        {
            // 0x80 names daylight saving, 0x09 sets bits 0 and 3 and names two flags, zero gives
            // "0", and FF gives not specified.
            Assert.Equal(description, DateTimeType.GetStatusDescription(status));
        }

        [Theory]
        [InlineData("2022-13-16 10:00:00")]
        [InlineData("2022-03-16 10:00:00;0x01")]
        [InlineData("2022-03-16 10:00:00+13:00")]
        [InlineData("a b c")]
        public void MalformedDateTimeIsRefused(string text)
        {
            // Each text fails the format check, and the constructor throws FormatException instead
            // of building a value.
            Assert.False(DateTimeType.CheckIfIsInCorrectFormat(text));
            Assert.Throws<FormatException>(() => new DateTimeType(text));
        }

        [Fact]
        public void UnspecifiedDateTimeCannotBecomeUnixTime()
        {
            DateTimeType dateTime = new DateTimeType("FFFF-03-16 10:00:00");

            // With year FFFF, ToSimpleString still prints the value, but the conversion check
            // reports the missing year and ToUnix throws a plain Exception.
            Assert.False(dateTime.VerifyIfCanBeConvertedToDateTime(out string summary));
            Assert.Equal("Year is not defined.", summary);
            Assert.Throws<Exception>(() => dateTime.ToUnix());
            Assert.Equal("FFFF-03-16 10:00:00", dateTime.ToSimpleString());
        }
    }
}
