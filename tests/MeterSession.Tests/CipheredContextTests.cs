/*
 * Runs ciphered DLMS sessions against the meter on the shared MeterLine. The checks cover both
 * sides' invocation counters, the meter's journal of deciphered requests, pre-established clients,
 * and refused keys, counters and replies. The fixture's meter keeps the last counter it took for
 * each title across tests. For that reason, Ciphered reads that counter under the model's Sync
 * lock and starts the client one above it. Tests that need a counter the meter refuses move it
 * below that value on purpose. TamperingTransport wraps the HDLC transport so a test can corrupt
 * replies once the session is up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DlmsAPI;
using DlmsAPI.Client;
using DlmsAPI.Exceptions;
using DlmsAPI.Frames;
using DlmsAPI.TransportProtocol;
using CosemDlmsUtilities.CosemTypes;
using ElneLio.Communication;
using ElneLio.Communication.Serial;
using Meter;

namespace MeterSession.Tests
{
    public class CipheredContextTests : IClassFixture<MeterLine>
    {
        /// <summary>The client's system title, as the AARQ sends it (calling AP title).</summary>
        private const string ClientTitle = "444E563031323335";
        private const string Clock = "0.0.1.0.0.255";
        private const string Energy = "1.0.1.8.0.255";
        private const string Credit = "0.0.19.10.2.255";
        private readonly MeterLine _line;

        public CipheredContextTests(MeterLine line)
        {
            _line = line;
        }

        /// <summary>HLS-GMAC in the ciphered context; the counter goes on after the last one the meter took from this title.</summary>
        private DlmsClient Ciphered(byte[] unicastKey = null, byte[] authenticationKey = null)
        {
            CosemProtocolParameters parameters = MeterLine.HighLevel(unicastKey);
            parameters.ContexType = COSEM_CONTEXT.LN_CIPHERING;
            // A null authenticationKey falls back to MeterLine's, so only the tests for wrong keys
            // pass one.
            parameters.AuthenticationKey = authenticationKey ?? MeterLine.AuthenticationKey;
            var client = _line.Client(parameters);
            // For example, if the meter last took 40 from this title, the client starts at 41.
            client.InvocationCounterValue = LastCounterTaken() + 1;
            return client;
        }

        private uint LastCounterTaken()
        {
            lock (_line.Meter.Model.Sync)
            {
                // For a title the meter has not seen, GetValueOrDefault gives 0, so a fresh meter
                // starts the client at 1.
                return _line.Meter.Model.InvocationCountersReceived.GetValueOrDefault(ClientTitle);
            }
        }

        [Fact]
        public void CipheredSessionReadsWritesInvokesAndGoesOnAfterReconnect()
        {
            var client = Ciphered();
            client.Connect();
            try
            {
                // The counter after Connect is the baseline for the five requests that follow.
                uint next = client.Protocol.GetInvocationCounterSendActualValue();
                byte[] time = Axdr.Octets(Axdr.DateTimeBytes(new DateTime(2031, 2, 3, 4, 5, 6, DateTimeKind.Utc)));

                Assert.Equal(0x09, client.ReadCosemAttribute(Clock, 8, 2).MemberValue[0]);
                Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, client.WriteCosemAttribute(Clock, 8, 2, time).AccessResult);
                DateTime meterTime = Axdr.ParseDateTime(Axdr.Read(client.ReadCosemAttribute(Clock, 8, 2).MemberValue).Bytes).Value;
                Assert.Equal(Axdr.U32(123456), client.ReadCosemAttribute(Energy, 3, 2).MemberValue);
                Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, client.InvokeCosemMethod(Energy, 3, 1, new byte[] { 0x0F, 0x00 }).AccessResult);

                // The window is one minute wide because the meter's clock keeps running between
                // the write and the read-back.
                Assert.InRange(meterTime, new DateTime(2031, 2, 3, 4, 5, 6), new DateTime(2031, 2, 3, 4, 6, 6));
                // One counter per request, each taken by the meter.
                Assert.Equal(next + 5, client.Protocol.GetInvocationCounterSendActualValue());
                // Five requests use next through next+4, so the meter's last taken value is next+4
                // while the client already holds next+5.
                Assert.Equal(next + 4, LastCounterTaken());
                // The invoke went out as glo_actionRequest and the meter deciphered it.
                Assert.Contains(_line.Meter.Journal, l => l == "glo_actionRequest deciphered");

                client.Disconnect();
                // Disconnect has written the session's counter back to the client, so reconnecting
                // continues from it.
                uint kept = client.InvocationCounterValue;
                client.Connect();

                // Before the invoke the register read 123456, and after reconnecting it still
                // reads 0, so the invoke's change held across the session.
                Assert.Equal(Axdr.U32(0), client.ReadCosemAttribute(Energy, 3, 2).MemberValue);
                // The reconnect goes on from the kept counter: AARQ, HLS pass 3 and the read.
                Assert.Equal(kept + 2, LastCounterTaken());
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void GeneralGloSessionReadsWritesInvokes()
        {
            var client = Ciphered();
            // Set before Connect, so the association steps and every request go out general-glo
            // ciphered.
            client.Protocol.OnlyGeneralGloCipheringMode = true;
            client.Connect();
            try
            {
                byte[] time = Axdr.Octets(Axdr.DateTimeBytes(new DateTime(2032, 3, 4, 5, 6, 7, DateTimeKind.Utc)));

                Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, client.WriteCosemAttribute(Clock, 8, 2, time).AccessResult);
                Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, client.InvokeCosemMethod(Credit, 3, 1, new byte[] { 0x0F, 0x00 }).AccessResult);
                Assert.Equal(Axdr.U32(0), client.ReadCosemAttribute(Credit, 3, 2).MemberValue);
                // HLS pass 3 and the three requests.
                Assert.Equal(4, _line.Meter.Journal.Count(l => l == "general_glo_ciphering deciphered"));
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Theory]
        [InlineData(COSEM_CLIENT.PRE_ESTABLISHED)]
        [InlineData(COSEM_CLIENT.PREPAID_1_PRE_ESTABLISHED)]
        public void PreEstablishedClientTalksWithoutAssociation(COSEM_CLIENT preEstablished)
        {
            // A pre-established client uses the meter's own title as both meter and system title.
            // The meter's counter for it is stored under that title in hex.
            byte[] meterTitle = _line.Meter.Options.SystemTitle;
            var parameters = new CosemProtocolParameters
            {
                Client = preEstablished,
                PasswordType = PASSWORD_TYPE.NONE,
                ContexType = COSEM_CONTEXT.LN_CIPHERING,
                UnicastKey = MeterLine.UnicastKey,
                AuthenticationKey = MeterLine.AuthenticationKey
            };
            var client = _line.Client(parameters);
            client.Protocol.SetMeterTitle(meterTitle);
            client.Protocol.SetSystemTitle(meterTitle);
            lock (_line.Meter.Model.Sync)
            {
                // Convert.ToHexString gives uppercase hex, the same form as ClientTitle, so the
                // lookup finds the stored counter.
                client.InvocationCounterValue = _line.Meter.Model.InvocationCountersReceived.GetValueOrDefault(Convert.ToHexString(meterTitle)) + 1;
            }
            // If this AARQ count is the same after the test, Connect sent no association request.
            int aarqs = _line.Meter.Journal.Count(l => l.StartsWith("AARQ"));
            client.Connect();
            try
            {
                Assert.Equal(0x09, client.ReadCosemAttribute(Clock, 8, 2).MemberValue[0]);
                Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, client.InvokeCosemMethod(Credit, 3, 1, new byte[] { 0x0F, 0x00 }).AccessResult);
                Assert.Equal(aarqs, _line.Meter.Journal.Count(l => l.StartsWith("AARQ")));
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void PreEstablishedClientSetUpByLogicalDeviceNameReadsAndWrites()
        {
            // From a 16-character LDN the client derives the 9-byte title "024681357": the
            // character at index 6 and the last 8.
            const string ldn = "QVX0000024681357";
            // Uses its own MeterLine with options built from the LDN and title. The using block
            // disposes it, so the shared fixture is left untouched.
            using (var line = new MeterLine(MeterOptions.Parse(new[] { "0", "--ldn", ldn, "--title", "303234363831333537" })))
            {
                var client = line.Client(new CosemProtocolParameters { Client = COSEM_CLIENT.PRE_ESTABLISHED, ContexType = COSEM_CONTEXT.LN_CIPHERING });
                // The keys and the LDN come only through SetConnectionParameters. The LDN is the
                // last argument, from which the title is derived.
                client.Protocol.SetConnectionParameters(null, PASSWORD_TYPE.NONE, null, COSEM_CONTEXT.LN_CIPHERING, MeterLine.UnicastKey, MeterLine.AuthenticationKey, ldn);
                client.Connect();
                try
                {
                    byte[] time = Axdr.Octets(Axdr.DateTimeBytes(new DateTime(2033, 4, 5, 6, 7, 8, DateTimeKind.Utc)));

                    Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, client.WriteCosemAttribute(Clock, 8, 2, time).AccessResult);
                    DateTime meterTime = Axdr.ParseDateTime(Axdr.Read(client.ReadCosemAttribute(Clock, 8, 2).MemberValue).Bytes).Value;

                    Assert.InRange(meterTime, new DateTime(2033, 4, 5, 6, 7, 8), new DateTime(2033, 4, 5, 6, 8, 8));
                    // The read went out as glo_getRequest and the meter deciphered it.
                    Assert.Contains(line.Meter.Journal, l => l == "glo_getRequest deciphered");
                }
                finally
                {
                    client.Disconnect();
                }
            }
        }

        /// <summary>
        /// Each row replaces one key with a 16-byte array and keeps the other key from MeterLine.
        /// </summary>
        public static TheoryData<byte[], byte[]> WrongKeys => new TheoryData<byte[], byte[]>
        {
            { new byte[16], MeterLine.AuthenticationKey },
            { MeterLine.UnicastKey, new byte[16] }
        };

        [Theory]
        [MemberData(nameof(WrongKeys))]
        public void WrongUnicastOrAuthenticationKeyIsRefused(byte[] unicastKey, byte[] authenticationKey)
        {
            var client = Ciphered(unicastKey, authenticationKey);
            try
            {
                // The refusal comes during Connect as a confirmed service error with
                // InitiateError, not as an association exception.
                var refused = Assert.Throws<ConfirmedServiceErrorException>(() => client.Connect());
                Assert.Equal(ConfirmedServiceError.InitiateError, refused.ConfirmedServiceError);
                Assert.EndsWith("Unable to decode a received message, probably wrong keys!", refused.Message);
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void ReplayedCounterIsRefused()
        {
            var replaying = Ciphered();
            // Starts one below the last taken counter, so the meter refuses this client's
            // association.
            replaying.InvocationCounterValue = LastCounterTaken() - 1;
            // Created before the replay. Because the replay is refused, the meter's last taken
            // value does not move and this client's counter stays valid.
            var client = Ciphered();
            try
            {
                Assert.Throws<ConfirmedServiceErrorException>(() => replaying.Connect());
                replaying.Disconnect();

                client.Connect();
                // Once connected, the counter is moved below the last taken value, so the next
                // read is refused with a frame error, not at Connect.
                client.Protocol.SetInvocationCounterSendInitialValue(LastCounterTaken() - 1);
                var refused = Assert.Throws<FrameCosemException>(() => client.ReadCosemAttribute(Clock, 8, 2));

                Assert.Contains("InvocationCounterError", refused.Message);
            }
            finally
            {
                // Both clients are disconnected whatever happened. The replaying one gets a second
                // Disconnect here.
                replaying.Disconnect();
                client.Disconnect();
            }
        }

        [Fact]
        public void TamperedReplyIsRefused()
        {
            var parameters = MeterLine.HighLevel();
            parameters.ContexType = COSEM_CONTEXT.LN_CIPHERING;
            // Builds its own HDLC transport from MeterLine's serial parameters, so the tampering
            // wrapper can sit between the protocol and the port.
            var transport = new TamperingTransport(new TransportProtocolHdlc(new SerialCommunicationPort(_line.SerialParameters()), 1, 17));
            // Built without _line.Client, so the counter is set here, one above the meter's last
            // taken value.
            var client = new DlmsClient(new CosemProtocol(parameters, transport)) { InvocationCounterValue = LastCounterTaken() + 1 };
            client.Connect();
            try
            {
                // Switched on only after Connect, so the association goes through untouched.
                transport.Tamper = true;

                // The changed last byte makes the reply's authentication check fail on the client
                // side.
                Assert.Throws<CipheringMessageAuthenticationCodeCheckingException>(() => client.ReadCosemAttribute(Clock, 8, 2));
            }
            finally
            {
                client.Disconnect();
            }
        }

        /// <summary>The HDLC transport with the last byte of each reply flipped once asked to.</summary>
        private sealed class TamperingTransport : ITransportProtocol
        {
            private readonly ITransportProtocol _inner;
            /// <summary>
            /// Read on every DoTransaction, so setting it affects the next reply.
            /// </summary>
            public bool Tamper;

            public TamperingTransport(ITransportProtocol inner)
            {
                _inner = inner;
            }

            /// <summary>
            /// Everything except DoTransaction goes straight to the wrapped transport.
            /// </summary>
            public TransportMode Mode => _inner.Mode;
            public ICommunicationPort Port => _inner.Port;
            public void Connect(COSEM_CLIENT client) => _inner.Connect(client);
            public void Disconnect(bool withTransactionDisconnect) => _inner.Disconnect(withTransactionDisconnect);
            public bool IsPortOpen() => _inner.IsPortOpen();
            public List<IFrame> GetFrames() => _inner.GetFrames();

            public ByteBuffer DoTransaction(ByteBuffer dataToSend)
            {
                ByteBuffer reply = _inner.DoTransaction(dataToSend);
                if (Tamper)
                {
                    // XOR with 1 flips the lowest bit of the reply's last byte.
                    reply[reply.Count - 1] ^= 1;
                }
                return reply;
            }
        }

        [Fact]
        public void ReplayedMeterCounterIsRefused()
        {
            var client = Ciphered();
            client.Connect();
            try
            {
                lock (_line.Meter.Model.Sync)
                {
                    // Moves the meter's own send counter back, so its next reply carries a counter
                    // the client has already seen.
                    _line.Meter.Model.InvocationCounter--;
                }

                Assert.Throws<CipheringFrameCounterException>(() => client.ReadCosemAttribute(Clock, 8, 2));
            }
            finally
            {
                client.Disconnect();
            }
        }
    }
}
