/*
 * Checks the static OBIS classifiers and code builders of CosemObisHelper and the unit tables of
 * CosemPhysicalUnits. The classifiers take OBIS text or a CosemObisCode, and the rows for null and
 * for non-OBIS text expect false rather than an exception. Builders turn one-based numbers into
 * codes. Unit lookups return symbol, name and quantity, and return the same message for a unit
 * they do not know.
 */
using CosemAPI;
using CosemAPI.Properties;
using CosemDlmsUtilities;

namespace CosemAPI.Tests
{
    /// <summary>Classify OBIS codes and physical units.</summary>
    public class ObisAndUnitsTests
    {
        [Fact]
        public void ObisCodesAreClassified()
        {
            Assert.True(CosemObisHelper.IsClock(CosemObisHelper.ClockObis));
            Assert.True(CosemObisHelper.IsTimeStamp("0.0.1.1.0.255"));
            Assert.True(CosemObisHelper.IsMeterIdentifier(new CosemObisCode("0.0.96.1.2.255")));
            Assert.True(CosemObisHelper.IsFirmwareIdentifier(new CosemObisCode(CosemObisHelper.NornelinFirmwareSignatureObis)));
            // The same code counts as both a load profile and a technical profile, so these checks
            // are not mutually exclusive.
            Assert.True(CosemObisHelper.IsLoadProfile("1.0.99.2.0.255"));
            Assert.True(CosemObisHelper.IsTechnicalProfile("1.0.99.2.0.255"));
            Assert.True(CosemObisHelper.IsEventsRegister("0.0.99.98.3.255"));
            Assert.True(CosemObisHelper.IsActiveErrorsOrAlarmsRegister(new CosemObisCode(CosemObisHelper.ActiveAlarmsObis)));
            Assert.True(CosemObisHelper.IsLastAcceptedCodeDescription("0.0.19.132.1.255"));
            Assert.True(CosemObisHelper.IsCurrentReadout("0.0.21.0.11.255"));
            Assert.False(CosemObisHelper.IsClock(CosemObisHelper.TokenGatewayObis));
            Assert.False(CosemObisHelper.IsTimeStamp(null));
        }

        /// <summary>
        /// An F group of 101 counts only when archival copies are accepted. The last row shows the
        /// E group still has to match: E = 1 is refused even then, while E = 128 with F = 7 passes.
        /// </summary>
        [Theory]
        [InlineData("0.0.1.1.0.101", false, false)]
        [InlineData("0.0.1.1.0.101", true, true)]
        [InlineData("0.0.1.1.128.7", true, true)]
        [InlineData("0.0.1.1.1.101", true, false)]
        public void ArchivalCopiesAreUnixTimeOnlyWhenAccepted(string obis, bool acceptArchival, bool expected)
        {
            Assert.Equal(expected, CosemObisHelper.IsUnixTime(obis, acceptArchival));
        }

        [Theory]
        [InlineData("0.0.13.0.4.255", true, false, false)]      // every calendar number
        [InlineData("0.0.11.0.1.255", false, true, false)]      // every special-days table
        [InlineData("0.0.98.2.7.255", false, false, true)]      // billing periods on D = 1 and 2
        [InlineData("0.0.98.3.0.255", false, false, false)]
        [InlineData("not an obis", false, false, false)]        // bad text is not an error
        public void NumberedObjectsMatchWhateverTheirNumber(string obis, bool calendar, bool holiday, bool billing)
        {
            Assert.Equal(calendar, CosemObisHelper.IsCalendar(obis));
            Assert.Equal(holiday, CosemObisHelper.IsHoliday(obis));
            Assert.Equal(billing, CosemObisHelper.IsBillingsPeriod(obis));
        }

        [Fact]
        public void NumberedCodesAreBuiltFromOneBasedNumbers()
        {
            // Numbers are one-based while the code groups count from zero. Push 2 gives B = 1, and
            // billing period 3 gives E = 2.
            Assert.Equal(CosemObisHelper.CalendarObisNo2, CosemObisHelper.GetCalendarObis(2));
            Assert.Equal(CosemObisHelper.SpecialDaysObisNo2, CosemObisHelper.GetSpecialDaysObis(2));
            Assert.Equal(CosemObisHelper.MeterTypeObis, CosemObisHelper.GetDeviceIdentifierObis(3));
            Assert.Equal("0.1.25.9.0.255", CosemObisHelper.GetPushObis(2));
            Assert.Equal("0.0.98.1.2.255", CosemObisHelper.GetBillingPeriodObisCode(3).ToString());
            Assert.True(CosemObisHelper.IsPushScheduler(new CosemObisCode("0.3.15.0.4.255")));
        }

        [Theory]
        [InlineData(8, 2, "5.6.7.8.9.10", true)]        // clock time, whatever the name
        [InlineData(1, 2, "0.0.96.2.1.255", true)]      // data object listed as a raw date
        [InlineData(1, 2, "0.0.96.1.0.255", false)]
        [InlineData(3, 2, "0.0.1.0.0.255", false)]
        public void DateTimeInOctetStringDependsOnClassAttributeAndName(int classId, int attributeId, string obis, bool expected)
        {
            // Class and attribute decide first. Class 3 attribute 2 is refused even with the
            // clock's code 0.0.1.0.0.255, and for class 1 attribute 2 only the listed code
            // 0.0.96.2.1.255 passes.
            Assert.Equal(expected, CosemObisHelper.IsDateTimeInOctetString(new CosemObisCode(obis), classId, attributeId));
        }

        /// <summary>
        /// COUNT gives a single space for symbol, name and quantity, not an empty string.
        /// </summary>
        [Theory]
        [InlineData(CosemPhysicalUnits.Units.MINUTE, "min.", "minute", "time.")]
        [InlineData(CosemPhysicalUnits.Units.WATT_HOUR, "Wh", "watt-hour", "active energy")]
        [InlineData(CosemPhysicalUnits.Units.COUNT, " ", " ", " ")]
        public void UnitsHaveSymbolNameAndQuantity(CosemPhysicalUnits.Units unit, string symbol, string name, string quantity)
        {
            Assert.Equal(symbol, CosemPhysicalUnits.GetPhysicalUnit(unit));
            Assert.Equal(name, CosemPhysicalUnits.GetPhysicalUnitName(unit));
            Assert.Equal(quantity, CosemPhysicalUnits.GetPhysicalUnitQuantity(unit));
        }

        [Theory]
        [InlineData(250u)]
        public void UnknownUnitGivesTheUnknownUnitMessage(uint unit)
        {
            // This is asserted first so that the three equalities cannot pass merely because both
            // sides are empty.
            Assert.False(string.IsNullOrEmpty(Messages.msgUnknownPhysicalUnit));
            // The test casts 250 to Units as a unit the tables do not know, and symbol, name and
            // quantity must all fall back to the same message.
            Assert.Equal(Messages.msgUnknownPhysicalUnit, CosemPhysicalUnits.GetPhysicalUnit((CosemPhysicalUnits.Units)unit));
            Assert.Equal(Messages.msgUnknownPhysicalUnit, CosemPhysicalUnits.GetPhysicalUnitName((CosemPhysicalUnits.Units)unit));
            Assert.Equal(Messages.msgUnknownPhysicalUnit, CosemPhysicalUnits.GetPhysicalUnitQuantity((CosemPhysicalUnits.Units)unit));
        }
    }
}
