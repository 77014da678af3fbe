/*
 * Connects and disconnects DlmsClient against the meter on the shared MeterLine fixture at no, low
 * and high security. It checks the association status, the final HDLC frame and the invocation
 * counter written back to the client. Parameters maps each theory string to a MeterLine factory.
 * WrongSecrets pairs a parameter set with the reason the meter gives for refusing it.
 */
using System.Linq;
using DlmsAPI;
using DlmsAPI.Exceptions;

namespace MeterSession.Tests
{
    public class AssociateAndReleaseTests : IClassFixture<MeterLine>
    {
        private readonly MeterLine _line;

        public AssociateAndReleaseTests(MeterLine line)
        {
            _line = line;
        }

        public static TheoryData<string> Securities => new TheoryData<string> { "none", "low", "high" };

        /// <summary>
        /// Any string other than "none" or "low" picks HighLevel.
        /// </summary>
        private static CosemProtocolParameters Parameters(string security) =>
            security == "none" ? MeterLine.NoSecurity() : security == "low" ? MeterLine.LowLevel() : MeterLine.HighLevel();

        [Theory]
        [MemberData(nameof(Securities))]
        public void ConnectAssociatesAndDisconnectReleases(string security)
        {
            var client = _line.Client(Parameters(security));
            // Set before Connect. After Disconnect it must equal the protocol's current send
            // counter, which shows the session's counter is written back to the client.
            client.InvocationCounterValue = 77;

            client.Connect();

            Assert.True(client.IsConnected());
            // association_status: associated (2), for HLS only after pass 3 and 4.
            Assert.Equal(new byte[] { 0x16, 0x02 }, client.ReadCosemAttribute("0.0.40.0.0.255", 15, 8).MemberValue);

            client.Disconnect();

            Assert.False(client.IsConnected());
            // The last recorded frame is the release: DISC sent, UA received.
            var last = (FrameHDLC)client.Protocol.TransportProtocol.GetFrames().Last();
            Assert.Equal((HDLC_CONTROL.DISC, HDLC_CONTROL.UA), (last.GetSendControl(), last.GetRecvControl()));
            Assert.Equal(client.Protocol.GetInvocationCounterSendActualValue(), client.InvocationCounterValue);
        }

        /// <summary>
        /// The low-level row uses a different password and expects AUTHENTICATION_FAILURE. The
        /// high-level row uses a 16-byte key and expects NO_DIAGNOSTICS_PROVIDED.
        /// </summary>
        public static TheoryData<CosemProtocolParameters, CosemProtocolAssociationException.ACSE_SERVICE_USER> WrongSecrets =>
            new TheoryData<CosemProtocolParameters, CosemProtocolAssociationException.ACSE_SERVICE_USER>
            {
                { MeterLine.LowLevel("87654321"), CosemProtocolAssociationException.ACSE_SERVICE_USER.AUTHENTICATION_FAILURE },
                { MeterLine.HighLevel(new byte[16]), CosemProtocolAssociationException.ACSE_SERVICE_USER.NO_DIAGNOSTICS_PROVIDED }
            };

        [Theory]
        [MemberData(nameof(WrongSecrets))]
        public void WrongPasswordOrKeyIsRefused(CosemProtocolParameters parameters, CosemProtocolAssociationException.ACSE_SERVICE_USER reason)
        {
            var client = _line.Client(parameters);
            try
            {
                var refused = Assert.Throws<CosemProtocolAssociationException>(() => client.Connect());
                Assert.Equal(reason, refused._associationErrorReason);
            }
            finally
            {
                // Runs even after the refused Connect, so the line is released for the next test
                // sharing the fixture.
                client.Disconnect();
            }
        }
    }
}
