/*
 * Reads single attributes over a no-security association. Successful values are decoded with Axdr,
 * refused reads come back as an access result with no value, and a read sent before any
 * association throws the exception response. The constructor connects a new client per test and
 * Dispose disconnects it.
 */
using System;
using CosemDlmsUtilities;
using DlmsAPI;
using DlmsAPI.Client;
using DlmsAPI.Exceptions;
using Meter;

namespace MeterSession.Tests
{
    public class ReadAttributeTests : IClassFixture<MeterLine>, IDisposable
    {
        private readonly MeterLine _line;
        private readonly DlmsClient _client;

        public ReadAttributeTests(MeterLine line)
        {
            _line = line;
            _client = line.Client(MeterLine.NoSecurity());
            _client.Connect();
        }

        public void Dispose()
        {
            _client.Disconnect();
        }

        [Fact]
        public void ReadsClockAndRegisterByObisAndByAttribute()
        {
            CosemResult clock = _client.ReadCosemAttribute("0.0.1.0.0.255", 8, 2);
            // Uses the CosemAttribute overload in place of OBIS, class and attribute; the result's
            // Member then gives back that OBIS.
            CosemResult energy = _client.ReadCosemAttribute(new CosemAttribute("1.0.1.8.0.255", 3, 0, 2));

            Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, clock.AccessResult);
            AxdrValue time = Axdr.Read(clock.MemberValue);
            Assert.Equal(Axdr.OctetString, time.Tag);
            // ParseDateTime returns a nullable value. The window of one minute either side of
            // UtcNow means the meter clock is expected to follow host UTC.
            DateTime meterTime = Axdr.ParseDateTime(time.Bytes).Value;
            Assert.InRange(meterTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));

            Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, energy.AccessResult);
            // 0x06 is the unsigned32 tag, and 00 01 E2 40 is 123456.
            Assert.Equal(new byte[] { 0x06, 0x00, 0x01, 0xE2, 0x40 }, energy.MemberValue);
            Assert.Equal("1.0.1.8.0.255", energy.Member.Obis);
        }

        [Theory]
        [InlineData("0.0.40.0.0.255", 15, 7, COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_READ_WRITE_DENIED)]
        [InlineData("0.0.99.98.0.255", 7, 2, COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_OBJECT_UNDEFINED)]
        [InlineData("0.0.1.0.0.255", 1, 2, COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_OBJECT_CLASS_INCONSISTENT)]
        public void RefusedAttributeGivesItsAccessResult(string obis, ushort classId, byte attribute, COSEM_DATA_ACCESS_RESULT expected)
        {
            CosemResult result = _client.ReadCosemAttribute(obis, classId, attribute);

            // The three cases are an attribute that is denied, an object the meter does not have,
            // and a class id that does not match the clock's class 8.
            Assert.Equal(expected, result.AccessResult);
            Assert.Null(result.MemberValue);
        }

        [Fact]
        public void ReadWithoutAssociationThrowsTheExceptionResponse()
        {
            var client = _line.Client(MeterLine.NoSecurity());
            // Only the protocol layer is connected, not DlmsClient.Connect, so the read goes out
            // with no association in place.
            client.Protocol.Connect();
            try
            {
                var error = Assert.Throws<FrameCosemException>(() => client.ReadCosemAttribute("0.0.1.0.0.255", 8, 2));
                Assert.Contains("ServiceNotAllowed", error.Message);
            }
            finally
            {
                // Disconnecting in finally releases the serial port for the next test, which opens
                // its own.
                client.Disconnect();
            }
        }
    }
}
