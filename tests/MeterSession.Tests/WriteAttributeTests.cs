/*
 * Writes attributes over a low-level-security association. One test writes the clock and reads it
 * back. The other writes a read-only register, is refused, and finds the old value still there.
 * The constructor connects a new client per test.
 */
using System;
using System.Linq;
using DlmsAPI;
using DlmsAPI.Client;
using Meter;

namespace MeterSession.Tests
{
    public class WriteAttributeTests : IClassFixture<MeterLine>, IDisposable
    {
        private readonly DlmsClient _client;

        public WriteAttributeTests(MeterLine line)
        {
            _client = line.Client(MeterLine.LowLevel());
            _client.Connect();
        }

        public void Dispose()
        {
            _client.Disconnect();
        }

        [Fact]
        public void WritesTheClock()
        {
            // The date-time is wrapped as an octet string, the same form in which the clock
            // returns it.
            byte[] time = Axdr.Octets(Axdr.DateTimeBytes(new DateTime(2030, 6, 1, 12, 0, 0, DateTimeKind.Utc)));

            CosemResult written = _client.WriteCosemAttribute("0.0.1.0.0.255", 8, 2, time);
            CosemResult read = _client.ReadCosemAttribute("0.0.1.0.0.255", 8, 2);

            Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, written.AccessResult);
            // The write result gives back the bytes that were written.
            Assert.Equal(time, written.MemberValue);
            DateTime meterTime = Axdr.ParseDateTime(Axdr.Read(read.MemberValue).Bytes).Value;
            // The one-minute window allows for the clock moving on between the write and the read.
            Assert.InRange(meterTime, new DateTime(2030, 6, 1, 12, 0, 0), new DateTime(2030, 6, 1, 12, 1, 0));
        }

        [Fact]
        public void ReadOnlyAttributeIsRefused()
        {
            CosemResult result = _client.WriteCosemAttribute(new CosemDlmsUtilities.CosemAttribute("1.0.1.8.0.255", 3, 0, 2), Axdr.U32(1));

            Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_READ_WRITE_DENIED, result.AccessResult);
            // The register still reads 123456 after the refused write.
            Assert.Equal(new byte[] { 0x06, 0x00, 0x01, 0xE2, 0x40 }, _client.ReadCosemAttribute("1.0.1.8.0.255", 3, 2).MemberValue);
        }
    }
}
