/*
 * Reads the profile buffer 1.0.99.1.0.255 in three ways: the whole buffer, a range of entries, and
 * a range of clock times. The filtered reads are then checked against rows of the full read. Rows
 * does each read, asserts success and an array, and returns its rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI;
using DlmsAPI.Client;
using Meter;

namespace MeterSession.Tests
{
    public class SelectiveReadTests : IClassFixture<MeterLine>, IDisposable
    {
        private static readonly CosemAttribute Buffer = new CosemAttribute("1.0.99.1.0.255", 7, 1, 2);
        private static readonly CosemAttribute ClockTime = new CosemAttribute("0.0.1.0.0.255", 8, 0, 2);
        private static readonly CosemAttribute Energy = new CosemAttribute("1.0.1.8.0.255", 3, 0, 2);
        private readonly DlmsClient _client;

        public SelectiveReadTests(MeterLine line)
        {
            _client = line.Client(MeterLine.NoSecurity());
            _client.Connect();
        }

        public void Dispose()
        {
            _client.Disconnect();
        }

        private List<AxdrValue> Rows(Selective selective)
        {
            CosemResult result = _client.ReadCosemAttribute(Buffer, selective);
            Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, result.AccessResult);
            AxdrValue buffer = Axdr.Read(result.MemberValue);
            Assert.Equal(Axdr.Array, buffer.Tag);
            return buffer.Items;
        }

        [Fact]
        public void ReadsProfileByEntryAndByRange()
        {
            // This read gives all eight rows, each with two columns, as asserted below.
            List<AxdrValue> all = Rows(new Selective(1, 0, 1, 0));
            List<AxdrValue> entries = Rows(new Selective(2, 4, 2, 2));
            // The times of rows at indexes 2 and 4 are wrapped as octet strings to serve as the
            // bounds of the range.
            byte[] from = Axdr.Octets(all[2].Items[0].Bytes), to = Axdr.Octets(all[4].Items[0].Bytes);
            // Filters on the clock time and keeps only the energy column. Both bounds are
            // included, so rows at indexes 2 to 4 come back.
            List<AxdrValue> range = Rows(new Selective(ClockTime, from, to, new List<CosemMember> { Energy }, 1));

            Assert.Equal(8, all.Count);
            Assert.All(all, row => Assert.Equal(2, row.Items.Count));
            // Entries 2 to 4 (one-based) are Skip(1).Take(3). Each returned row holds only the
            // second column of the full read.
            Assert.Equal(all.Skip(1).Take(3).Select(r => r.Items[1].Unsigned()), entries.Select(r => Assert.Single(r.Items).Unsigned()));
            Assert.Equal(all.Skip(2).Take(3).Select(r => r.Items[1].Unsigned()), range.Select(r => Assert.Single(r.Items).Unsigned()));
        }
    }
}
