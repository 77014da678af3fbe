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

        private static CosemProtocolParameters Parameters(string security) =>
            security == "none" ? MeterLine.NoSecurity() : security == "low" ? MeterLine.LowLevel() : MeterLine.HighLevel();

        [Theory]
        [MemberData(nameof(Securities))]
        public void ConnectAssociatesAndDisconnectReleases(string security)
        {
            var client = _line.Client(Parameters(security));
            client.InvocationCounterValue = 77;

            client.Connect();

            Assert.True(client.IsConnected());
            Assert.Contains("-> AARE accepted", _line.Meter.Journal.Last(l => l.StartsWith("AARQ")));
            if (security == "high")
            {
                Assert.Equal("ACTION IC15 0.0.40.0.0.255 #1 -> Success", _line.Meter.Journal.Last(l => l.StartsWith("ACTION")));
            }

            client.Disconnect();

            Assert.False(client.IsConnected());
            Assert.Equal("DISC -> UA", _line.Meter.Journal.Last(l => l.Contains("->")));
            Assert.Equal(client.Protocol.GetInvocationCounterSendActualValue(), client.InvocationCounterValue);
        }

        public static TheoryData<CosemProtocolParameters> WrongSecrets => new TheoryData<CosemProtocolParameters>
        {
            MeterLine.LowLevel("87654321"),
            MeterLine.HighLevel(new byte[16])
        };

        [Theory]
        [MemberData(nameof(WrongSecrets))]
        public void WrongPasswordOrKeyIsRefused(CosemProtocolParameters parameters)
        {
            var client = _line.Client(parameters);
            try
            {
                Assert.Throws<CosemProtocolAssociationException>(() => client.Connect());
            }
            finally
            {
                client.Disconnect();
            }
        }
    }
}
