using System;
using System.Collections.Generic;
using System.Linq;
using DlmsAPI;
using DlmsAPI.Client;
using DlmsAPI.Exceptions;
using Meter;

namespace MeterSession.Tests
{
    public class CipheredContextTests : IClassFixture<MeterLine>
    {
        /// <summary>The client's system title, as the AARQ sends it (calling AP title).</summary>
        private const string ClientTitle = "444E563031323335";
        private const string Clock = "0.0.1.0.0.255";
        private const string Energy = "1.0.1.8.0.255";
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
            parameters.AuthenticationKey = authenticationKey ?? MeterLine.AuthenticationKey;
            var client = _line.Client(parameters);
            client.InvocationCounterValue = LastCounterTaken() + 1;
            return client;
        }

        private uint LastCounterTaken()
        {
            lock (_line.Meter.Model.Sync)
            {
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
                uint next = client.Protocol.GetInvocationCounterSendActualValue();
                byte[] time = Axdr.Octets(Axdr.DateTimeBytes(new DateTime(2031, 2, 3, 4, 5, 6, DateTimeKind.Utc)));

                Assert.Equal(0x09, client.ReadCosemAttribute(Clock, 8, 2).MemberValue[0]);
                Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, client.WriteCosemAttribute(Clock, 8, 2, time).AccessResult);
                DateTime meterTime = Axdr.ParseDateTime(Axdr.Read(client.ReadCosemAttribute(Clock, 8, 2).MemberValue).Bytes).Value;
                Assert.Equal(Axdr.U32(123456), client.ReadCosemAttribute(Energy, 3, 2).MemberValue);
                Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, client.InvokeCosemMethod(Energy, 3, 1, new byte[] { 0x0F, 0x00 }).AccessResult);

                Assert.InRange(meterTime, new DateTime(2031, 2, 3, 4, 5, 6), new DateTime(2031, 2, 3, 4, 6, 6));
                // One counter per request, each taken by the meter.
                Assert.Equal(next + 5, client.Protocol.GetInvocationCounterSendActualValue());
                Assert.Equal(next + 4, LastCounterTaken());
                Assert.Contains(_line.Meter.Journal, l => l == "glo_actionRequest deciphered");

                client.Disconnect();
                uint kept = client.InvocationCounterValue;
                client.Connect();

                Assert.Equal(Axdr.U32(0), client.ReadCosemAttribute(Energy, 3, 2).MemberValue);
                // The reconnect goes on from the kept counter: AARQ, HLS pass 3 and the read.
                Assert.Equal(kept + 2, LastCounterTaken());
            }
            finally
            {
                client.Disconnect();
            }
        }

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
            replaying.InvocationCounterValue = LastCounterTaken() - 1;
            var client = Ciphered();
            try
            {
                Assert.Throws<ConfirmedServiceErrorException>(() => replaying.Connect());
                replaying.Disconnect();

                client.Connect();
                client.Protocol.SetInvocationCounterSendInitialValue(LastCounterTaken() - 1);
                var refused = Assert.Throws<FrameCosemException>(() => client.ReadCosemAttribute(Clock, 8, 2));

                Assert.Contains("InvocationCounterError", refused.Message);
            }
            finally
            {
                replaying.Disconnect();
                client.Disconnect();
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
