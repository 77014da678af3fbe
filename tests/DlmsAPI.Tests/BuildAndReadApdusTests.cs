/*
 * Drives CosemProtocol over a ScriptedTransport that replays fixed reply APDUs and records each
 * request. The tests then compare the requests with expected hex and read the results the protocol
 * returns. Association tests check the AARQ bytes and how refused or error replies surface as
 * exceptions. Get tests check the returned data, access results and error APDUs. The remaining
 * tests parse APDUs directly, through ApduFactory or AssociationResponse, and check that each one
 * encodes back to the bytes it came from.
 */
using System;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.DlmsAPDU;
using DlmsAPI.Exceptions;
using DlmsAPI.Structures;

namespace DlmsAPI.Tests
{
    public class BuildAndReadApdusTests
    {
        /// <summary>
        /// Internal, so the cipher and offline tests build their expected bytes from the same
        /// values.
        /// </summary>
        internal const string InitiateRequestUserInformation = "BE10040E01000000065F1F040000FFFFFFFF";
        internal const string AareAccepted = "6129A109060760857405080101A203020100A305A103020100BE10040E0800065F1F040000FFFF04000007";
        internal const string GetClockRequest = "C001C100080000010000FF0200";
        internal const string ClockValue = "090C07E8010F010C000000FF8800";

        /// <summary>
        /// Every protocol here is a public client in the LN context; password type and password
        /// default to none and null, and only the low-level password test sets them.
        /// </summary>
        private static CosemProtocol Protocol(ScriptedTransport transport, PASSWORD_TYPE passwordType = PASSWORD_TYPE.NONE, byte[] password = null)
        {
            return new CosemProtocol(new CosemProtocolParameters
            {
                Client = COSEM_CLIENT.PUBLIC,
                ContexType = COSEM_CONTEXT.LN,
                PasswordType = passwordType,
                Password = password
            }, transport);
        }

        [Fact]
        public void AssociateThenGetClock()
        {
            // Replies are dequeued in order: the first answers the AARQ sent by Connect and the
            // second answers the get request.
            var transport = new ScriptedTransport(ScriptedTransport.Reply(AareAccepted), ScriptedTransport.Reply("C401C100" + ClockValue));
            var protocol = Protocol(transport);

            protocol.Connect(false);
            var result = protocol.DoTransactionGetRequest(CosemMember.Create("0-0:1.0.0.255", 8, 0, 2, CosemMemberType.ATTRIBUTE), null);

            // The AARQ length byte 0x1D is 29: the 11 bytes that follow it plus the 18 bytes of
            // InitiateRequestUserInformation.
            Assert.Equal("601DA109060760857405080101" + InitiateRequestUserInformation, Hex.Of(transport.Sent[0]));
            Assert.Equal(GetClockRequest, Hex.Of(transport.Sent[1]));
            // Expected to be true after AareAccepted, whose negotiated conformance AareIsRead
            // reads as 0xFFFF.
            Assert.True(protocol.SupportMultiplReferences());
            Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, result.ResponseStatus);
            Assert.Equal(ClockValue, Hex.Of(result.ResponseData));
        }

        /// <summary>
        /// With a static password the AARQ grows to 0x36, which is 54 bytes: the 11 leading bytes,
        /// then 4, 9 and 12 bytes for the three inserted fields, then the 18-byte constant. The
        /// password bytes appear unchanged at the end of the third field.
        /// </summary>
        [Fact]
        public void AarqWithLowLevelPasswordCarriesMechanismAndPassword()
        {
            var transport = new ScriptedTransport(ScriptedTransport.Reply(AareAccepted));
            Protocol(transport, PASSWORD_TYPE.STATIC, Hex.Bytes("3132333435363738")).Connect(false);

            Assert.Equal("6036A109060760857405080101" + "8A020780" + "8B0760857405080201" + "AC0A80083132333435363738" + InitiateRequestUserInformation,
                Hex.Of(transport.Sent[0]));
        }

        [Fact]
        public void ReleaseBeforeAssociationSendsRlrq()
        {
            // Connect(true) sends a release request before associating, so the first scripted
            // reply answers the RLRQ and the second answers the AARQ that follows it.
            var transport = new ScriptedTransport(ScriptedTransport.Reply("6303800100"), ScriptedTransport.Reply(AareAccepted));
            Protocol(transport).Connect(true);

            Assert.Equal("6203800100", Hex.Of(transport.Sent[0]));
            Assert.StartsWith("60", Hex.Of(transport.Sent[1]));
        }

        /// <summary>
        /// Assert.IsType matches the exact type, so the second case expects a plain Exception and
        /// would fail on any subclass. The first reply differs from AareAccepted in just two bytes.
        /// </summary>
        [Theory]
        [InlineData("6129A109060760857405080101A203020101A305A103020101BE10040E0800065F1F040000FFFF04000007", typeof(CosemProtocolAssociationException))]
        [InlineData("D80102", typeof(Exception))]
        [InlineData("0E010603", typeof(FrameCosemException))]
        public void RefusedAssociationThrows(string reply, Type expected)
        {
            var protocol = Protocol(new ScriptedTransport(ScriptedTransport.Reply(reply)));
            Assert.IsType(expected, Record.Exception(() => protocol.Connect(false)));
        }

        /// <summary>
        /// No Connect is made: the get request goes straight to the transport, and both error
        /// replies must come back as FrameCosemException.
        /// </summary>
        [Theory]
        [InlineData("D80102")]
        [InlineData("0E050302")]
        public void GetAnsweredWithErrorApduThrows(string reply)
        {
            var protocol = Protocol(new ScriptedTransport(ScriptedTransport.Reply(reply)));
            Assert.Throws<FrameCosemException>(() => protocol.DoTransactionGetRequest(CosemMember.Create("0-0:1.0.0.255", 8, 0, 2, CosemMemberType.ATTRIBUTE), null));
        }

        /// <summary>
        /// DoTransactionGetRequest does not throw on an access-result reply. Code 4 is only stored
        /// in ResponseStatus, and CheckResponseStatus is the call that turns it into a
        /// CosemDataAccessResultException.
        /// </summary>
        [Fact]
        public void GetAnsweredWithAccessResultReportsIt()
        {
            var protocol = Protocol(new ScriptedTransport(ScriptedTransport.Reply("C401C10104")));
            var result = protocol.DoTransactionGetRequest(CosemMember.Create("0-0:1.0.0.255", 8, 0, 2, CosemMemberType.ATTRIBUTE), null);

            Assert.Equal((COSEM_DATA_ACCESS_RESULT)4, result.ResponseStatus);
            Assert.Throws<CosemDataAccessResultException>(() => result.CheckResponseStatus());
        }

        /// <summary>
        /// Each frame is round-tripped: its first byte picks the APDU class through
        /// ApduFactory.Factory, Parse fills it, and ConvertToByteRepresentation must give back the
        /// exact input. Any field the parser drops or encodes differently fails here; the cases
        /// cover requests, responses, release and error APDUs.
        /// </summary>
        [Theory]
        [InlineData(GetClockRequest)]
        [InlineData("C401C100" + ClockValue)]
        [InlineData("C401C10104")]
        [InlineData("C101C100080000010000FF0200" + ClockValue)]
        [InlineData("C501C100")]
        [InlineData("C301C1000F0000280000FF0101" + "0903010203")]
        [InlineData("C701C100010009020A0B")]
        [InlineData("C701C100010104")]
        [InlineData("6203800100")]
        [InlineData("6303800100")]
        [InlineData("D80102")]
        [InlineData("0E050302")]
        public void ParsedApduIsBuiltBackToTheSameBytes(string hex)
        {
            var bytes = Hex.Bytes(hex);
            var apdu = ApduFactory.Factory((PDU)bytes[0]);
            apdu.Parse(new ByteBuffer(bytes));

            Assert.Equal(hex, Hex.Of(apdu.ConvertToByteRepresentation()));
        }

        [Fact]
        public void AareIsRead()
        {
            var aare = new AssociationResponse();
            aare.Parse(new ByteBuffer(Hex.Bytes(AareAccepted)));

            Assert.Equal(COSEM_CONTEXT.LN, aare.ApplicationContextName);
            Assert.Equal((byte)0, aare.AssociationResult);
            Assert.Equal(CosemProtocolAssociationException.ACSE_SERVICE_USER.NO_DIAGNOSTICS_PROVIDED, aare.ResultSourceDiagnostic.ACSEServiceUser);
            Assert.Equal((CONFORMANCE_BLOCK)0xFFFF, aare.InitiateResponse.NegotiatedConformance);
            Assert.Equal((ushort)0x400, aare.InitiateResponse.ServerMaxReceivePduSize);
            Assert.Equal((ushort)7, aare.InitiateResponse.VaaName);
        }

        /// <summary>
        /// A readable frame yields XML with its element names and class id, while for the bytes
        /// FF00 TryConvertToXml returns an empty string instead of throwing.
        /// </summary>
        [Fact]
        public void FrameIsExplainedAsXml()
        {
            var xml = ApduFactory.TryConvertToXml(Hex.Bytes(GetClockRequest));

            Assert.Contains("<GetRequest", xml);
            Assert.Contains("<ClassId>8</ClassId>", xml);
            Assert.Equal("", ApduFactory.TryConvertToXml(Hex.Bytes("FF00")));
        }
    }
}
