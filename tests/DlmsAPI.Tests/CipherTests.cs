/*
 * Checks the ciphering paths of CosemProtocol, FrameCosem and OnlyAuthenticatedCiphering against
 * AES-GCM results computed by the Gcm helper. Replies from the meter are sealed under ServerTitle,
 * and requests are expected under ClientTitle, each with its own invocation counter. The tests
 * cover global ciphering of a get request, replayed and tampered replies, an HLS-GMAC association
 * with proofs from both sides, and authentication-only protection.
 */
using System;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Exceptions;
using DlmsAPI.Frames;

namespace DlmsAPI.Tests
{
    public class CipherTests
    {
        private static readonly byte[] Ek = Hex.Bytes("000102030405060708090A0B0C0D0E0F");
        private static readonly byte[] Ak = Hex.Bytes("D0D1D2D3D4D5D6D7D8D9DADBDCDDDEDF");
        private static readonly byte[] ClientTitle = Hex.Bytes("444E563031323335");
        private static readonly byte[] ServerTitle = Hex.Bytes("4D4D4D0000BC614E");
        /// <summary>
        /// The plain get reply that GloGetReply seals and that deciphering must give back.
        /// </summary>
        private const string GetReply = "C401C100" + BuildAndReadApdusTests.ClockValue;

        /// <summary>
        /// With an empty title the nonce helper yields just the four big-endian counter bytes,
        /// which is how the counter appears in frames; 100 becomes 00000064.
        /// </summary>
        private static byte[] Counter(uint counter) => Gcm.Nonce(new byte[0], counter);

        /// <summary>
        /// Seals an empty plaintext, so the result is only the 12-byte tag over 0x10, Ak and the
        /// data; this is the value used for HLS proofs and by OnlyAuthenticatedCiphering.
        /// </summary>
        private static byte[] Gmac(byte[] title, uint counter, byte[] data) =>
            Gcm.Seal(Ek, title, counter, Hex.Concat(new byte[] { 0x10 }, Ak, data), new byte[0]);

        private static byte[] GloGetReply(uint counter, bool tampered)
        {
            // The body is the byte 0x30, four counter bytes, then ciphertext and tag: 1 + 4 + 18 +
            // 12 = 35 bytes, which fits the single length byte below. Index 8 is the fourth
            // ciphertext byte, so flipping it breaks the tag check and leaves the counter intact.
            var body = Hex.Concat(new byte[] { 0x30 }, Counter(counter), Gcm.Seal(Ek, ServerTitle, counter, Hex.Concat(new byte[] { 0x30 }, Ak), Hex.Bytes(GetReply)));
            if (tampered) body[8] ^= 0x01;
            return Hex.Concat(new byte[] { (byte)PDU.glo_getResponse, (byte)body.Length }, body);
        }

        private static ProtocolWithCiphering CipheredProtocol()
        {
            var protocol = new ProtocolWithCiphering(new CosemProtocolParameters
            {
                Client = COSEM_CLIENT.MANAGED,
                ContexType = COSEM_CONTEXT.LN_CIPHERING,
                UnicastKey = Ek,
                AuthenticationKey = Ak
            });
            // Replies are sealed under ServerTitle, so reading them needs this title.
            protocol.SetMeterTitle(ServerTitle);
            // Starting at 99, the first ciphered request carries counter 100 and the counter then
            // reads 101, as the first test asserts.
            protocol.SetInvocationCounterSendInitialValue(99);
            return protocol;
        }

        [Fact]
        public void GetRequestIsCipheredAndItsReplyDeciphered()
        {
            var protocol = CipheredProtocol();

            var sent = protocol.Encrypt(protocol.CurrentCiphering, new ByteBuffer(Hex.Bytes(BuildAndReadApdusTests.GetClockRequest))).ToArray();
            var frame = new FrameCosem();
            frame.setRecv(new ByteBuffer(GloGetReply(5, false)), protocol.CurrentCiphering);

            // The first seven bytes are the tag, a length byte counting everything after the first
            // two bytes, the security byte 0x30 and counter 100 written as 00000064; the rest is
            // ciphertext and tag.
            Assert.Equal("C8" + (sent.Length - 2).ToString("X2") + "3000000064", Hex.Of(sent[..7]));
            // Decrypting with ClientTitle, counter 100 and the 0x30-Ak associated data checks the
            // nonce and the associated data the protocol used, even though CipheredProtocol never
            // sets a client title.
            Assert.Equal(BuildAndReadApdusTests.GetClockRequest, Hex.Of(Gcm.Open(Ek, ClientTitle, 100, Hex.Concat(new byte[] { 0x30 }, Ak), sent[7..])));
            Assert.Equal(101u, protocol.GetInvocationCounterSendActualValue());
            Assert.Equal(GetReply, Hex.Of(frame.GetReceivedBytes()));
        }

        /// <summary>
        /// Both replies share one Ciphering, which keeps counter 5 from the first reply. The same
        /// counter again is refused as a replay, while counter 6 passes that check and the flipped
        /// byte then fails the tag.
        /// </summary>
        [Theory]
        [InlineData(5u, false, typeof(CipheringFrameCounterException))]
        [InlineData(6u, true, typeof(CipheringMessageAuthenticationCodeCheckingException))]
        public void ReplayedOrTamperedReplyIsRefused(uint secondCounter, bool tampered, Type expected)
        {
            var protocol = CipheredProtocol();
            new FrameCosem().setRecv(new ByteBuffer(GloGetReply(5, false)), protocol.CurrentCiphering);

            var error = Record.Exception(() => new FrameCosem().setRecv(new ByteBuffer(GloGetReply(secondCounter, tampered)), protocol.CurrentCiphering));

            Assert.IsType(expected, error);
        }

        [Fact]
        public void CipheredRequestIsReadBackWithTheClientTitle()
        {
            var protocol = CipheredProtocol();
            var sent = protocol.Encrypt(protocol.CurrentCiphering, new ByteBuffer(Hex.Bytes(BuildAndReadApdusTests.GetClockRequest)));

            var frame = new FrameCosem();
            // The request is read back: its security header is removed, and cosemTypeSend reports
            // the inner PDU as getRequest.
            frame.setDeprecated(sent, null, protocol.CurrentCiphering.Clone());

            Assert.Equal(PDU.getRequest, frame.cosemTypeSend);
            Assert.Equal(BuildAndReadApdusTests.GetClockRequest, Hex.Of(frame.GetSendBytes()));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HlsGmacAssociationProvesBothSides(bool meterProofTampered)
        {
            // The meter's 16-byte challenge, which the client must answer with a GMAC in its
            // action request.
            var stoc = Hex.Bytes("00112233445566778899AABBCCDDEEFF");
            byte[] challenge = null;
            byte[] pass3 = null;
            var transport = new ScriptedTransport(
                aarq =>
                {
                    // Finds the challenge field by its hex prefix, halves the character index to
                    // get a byte offset and skips the four prefix bytes; the last prefix byte,
                    // 0x40, matches the 64 bytes taken.
                    int at = Hex.Of(aarq).IndexOf("AC428040", StringComparison.Ordinal) / 2 + 4;
                    challenge = aarq[at..(at + 64)];
                    // The AARE hands the client ServerTitle and stoc, which it needs to build its
                    // own proof and to check the meter's.
                    return Hex.Bytes("6156A109060760857405080101A203020100A305A10302010E" + "A40A0408" + Hex.Of(ServerTitle)
                        + "88020780" + "890760857405080205" + "AA128010" + Hex.Of(stoc) + "BE10040E0800065F1F040000FFFF04000007");
                },
                action =>
                {
                    pass3 = action;
                    // The meter's proof is a GMAC of the client challenge under ServerTitle with
                    // counter 0x2A, the same counter written in clear in front of it.
                    var proof = Gmac(ServerTitle, 0x2A, challenge);
                    if (meterProofTampered) proof[0] ^= 0x01;
                    // The returned value is 0x11, that is 17 bytes: the byte 0x10, four counter
                    // bytes and the 12-byte tag.
                    return Hex.Bytes("C701C1000100091110" + "0000002A" + Hex.Of(proof));
                });
            var protocol = new CosemProtocol(new CosemProtocolParameters
            {
                Client = COSEM_CLIENT.MANAGED,
                ContexType = COSEM_CONTEXT.LN,
                PasswordType = PASSWORD_TYPE.HIGH_LEVEL_SECURITY_GMAC,
                UnicastKey = Ek,
                AuthenticationKey = Ak
            }, transport);

            var error = Record.Exception(() => protocol.Connect(false));

            Assert.Contains("A60A0408" + Hex.Of(ClientTitle) + "8A020780" + "8B0760857405080205" + "AC428040", Hex.Of(transport.Sent[0]));
            // The client's proof covers stoc under ClientTitle with counter 1. It is sent before
            // the meter's proof is checked, so this exact request is expected in both cases.
            Assert.Equal("C301C1000F0000280000FF0101" + "091110" + "00000001" + Hex.Of(Gmac(ClientTitle, 1, stoc)), Hex.Of(pass3));
            if (meterProofTampered)
                Assert.IsType<CosemProtocolAssociationException>(error);
            else
                Assert.Null(error);
        }

        [Fact]
        public void AuthenticatedOnlyDataIsTaggedAndChecked()
        {
            var oac = new OnlyAuthenticatedCiphering();
            oac.SetUnicastKey(Ek);
            oac.SetAuthenticationKey(Ak);
            oac.SetSystemTitle(ClientTitle);
            oac.SetMeterName(new ByteBuffer(ServerTitle));
            // Sending uses counter 3, and reading expects counter 9, the counter the meter's tag
            // below is computed with.
            oac.InvocationCounterSend = 3;
            oac.SetFirstInvocationCounterReceived(9);
            var fromMeter = Hex.Concat(Hex.Bytes(GetReply), Gmac(ServerTitle, 9, Hex.Bytes(GetReply)));

            // The expected output is 0x10, counter 3 as 00000003, the request in clear, then a
            // 12-byte tag.
            var sent = oac.Encrypt(new ByteBuffer(Hex.Bytes(BuildAndReadApdusTests.GetClockRequest)));
            var read = oac.Decrypt(new ByteBuffer(fromMeter));
            // The byte is flipped only after the first Decrypt, so read holds the good result; the
            // later Decrypt over the altered bytes may throw any exception type.
            fromMeter[0] ^= 0x01;

            Assert.Equal("1000000003" + BuildAndReadApdusTests.GetClockRequest + Hex.Of(Gmac(ClientTitle, 3, Hex.Bytes(BuildAndReadApdusTests.GetClockRequest))), Hex.Of(sent));
            Assert.Equal(GetReply, Hex.Of(read));
            Assert.ThrowsAny<Exception>(() => oac.Decrypt(new ByteBuffer(fromMeter)));
        }
    }
}
