/*
 * Reads five attributes in one request and checks that one result comes back per attribute, in
 * request order. Successes and refusals can be mixed in a single reply, and only successful
 * entries carry a value. Each request entry pairs an attribute with optional selective access;
 * here only the profile buffer uses it. The constructor connects a new client per test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CosemDlmsUtilities;
using DlmsAPI;
using DlmsAPI.Client;
using DlmsAPI.Structures;
using Meter;

namespace MeterSession.Tests
{
    public class ReadListTests : IClassFixture<MeterLine>, IDisposable
    {
        private readonly DlmsClient _client;

        public ReadListTests(MeterLine line)
        {
            _client = line.Client(MeterLine.NoSecurity());
            _client.Connect();
        }

        public void Dispose()
        {
            _client.Disconnect();
        }

        [Fact]
        public void ReadsOneResultPerAttributeInOrder()
        {
            // The entries are the energy value, a denied attribute, the energy scaler and unit,
            // one cell of the profile buffer, and an undefined object.
            var attributes = new List<MultipleReference>
            {
                new MultipleReference(new CosemAttribute("1.0.1.8.0.255", 3, 0, 2), null),
                new MultipleReference(new CosemAttribute("0.0.40.0.0.255", 15, 0, 7), null),
                new MultipleReference(new CosemAttribute("1.0.1.8.0.255", 3, 0, 3), null),
                new MultipleReference(new CosemAttribute("1.0.99.1.0.255", 7, 1, 2), new CosemDlmsUtilities.CosemTypes.Selective(8, 8, 2, 2)),
                new MultipleReference(new CosemAttribute("0.0.99.98.0.255", 7, 1, 2), null)
            };

            List<CosemResult> results = _client.ReadCosemAttributes(attributes);

            // Each result's Member echoes the requested attribute at the same position.
            Assert.Equal(attributes.Select(a => a.Attribute), results.Select(r => r.Member));
            Assert.Equal(new COSEM_DATA_ACCESS_RESULT?[]
            {
                COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS,
                COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_READ_WRITE_DENIED,
                COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS,
                COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS,
                COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_OBJECT_UNDEFINED
            }, results.Select(r => r.AccessResult));
            Assert.Equal(new byte[] { 0x06, 0x00, 0x01, 0xE2, 0x40 }, results[0].MemberValue);
            Assert.Null(results[1].MemberValue);
            // A two-member structure holding integer 0 (0x0F 0x00) and enum 30 (0x16 0x1E).
            Assert.Equal(new byte[] { 0x02, 0x02, 0x0F, 0x00, 0x16, 0x1E }, results[2].MemberValue);
            // The selected cell holds 123456, the same figure as the energy register.
            Assert.Equal(123456UL, Assert.Single(Assert.Single(Axdr.Read(results[3].MemberValue).Items).Items).Unsigned());
            Assert.Null(results[4].MemberValue);
        }
    }
}
