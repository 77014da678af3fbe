/*
 * Builds set and action request frames with a null transport, so requests are prepared without a
 * meter and checked byte by byte, including the rule that a value must fit the APDU size passed
 * in.
 */
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;

namespace DlmsAPI.Tests
{
    public class PrepareRequestsOfflineTests
    {
        /// <summary>
        /// Null transport: only the generation methods are called, never one that sends.
        /// </summary>
        private static CosemProtocol Offline() => new CosemProtocol(new CosemProtocolParameters { Client = COSEM_CLIENT.MANAGED, ContexType = COSEM_CONTEXT.LN }, null);

        [Fact]
        public void SetAndActionRequestsArePreparedWithoutAMeter()
        {
            var protocol = Offline();

            var set = protocol.GenerateSetRequest(CosemMember.Create("0-0:1.0.0.255", 8, 0, 2, CosemMemberType.ATTRIBUTE),
                new ByteBuffer(Hex.Bytes(BuildAndReadApdusTests.ClockValue)), 100);
            var action = protocol.GenerateActionRequest(CosemMember.Create("0-0:10.0.0.255", 9, 0, 1, CosemMemberType.METHOD), null, 100);

            Assert.Single(set);
            Assert.Equal(PDU.setRequest, set[0].cosemTypeSend);
            Assert.Equal("C101C100080000010000FF0200" + BuildAndReadApdusTests.ClockValue, Hex.Of(set[0].GetSendBytes()));
            Assert.Single(action);
            Assert.Equal(PDU.actionRequest, action[0].cosemTypeSend);
            // With a null parameter the action request ends in a single 00 byte.
            Assert.Equal("C301C1000900000A0000FF0101" + "00", Hex.Of(action[0].GetSendBytes()));
        }

        /// <summary>
        /// ClockValue is 14 bytes. An APDU size of 15 yields one frame and 14 yields none, for set
        /// and action alike, without an exception.
        /// </summary>
        [Theory]
        [InlineData(15, 1)]
        [InlineData(14, 0)]
        public void ValueMustFitTheApduSize(ushort apduSize, int expectedFrames)
        {
            var protocol = Offline();
            var value = new ByteBuffer(Hex.Bytes(BuildAndReadApdusTests.ClockValue));

            Assert.Equal(expectedFrames, protocol.GenerateSetRequest(CosemMember.Create("0-0:1.0.0.255", 8, 0, 2, CosemMemberType.ATTRIBUTE), value, apduSize).Count);
            Assert.Equal(expectedFrames, protocol.GenerateActionRequest(CosemMember.Create("0-0:10.0.0.255", 9, 0, 1, CosemMemberType.METHOD), value, apduSize).Count);
        }
    }
}
