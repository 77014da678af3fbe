/*
 * Checks HDLC segmentation against the shared MeterLine in both directions. One test reads a
 * buffer larger than the negotiated receive size. The other writes a 300-byte secret that has to
 * go out in several frames.
 */
using System.Linq;
using System.Text;
using DlmsAPI;
using DlmsAPI.Client;
using DlmsAPI.TransportProtocol;
using ElneLio.Communication.Serial;
using Meter;

namespace MeterSession.Tests
{
    public class HdlcSegmentationTests : IClassFixture<MeterLine>
    {
        private readonly MeterLine _line;

        public HdlcSegmentationTests(MeterLine line)
        {
            _line = line;
        }

        [Fact]
        public void SegmentedReplyIsFetchedWithReceiveReady()
        {
            var transport = new TransportProtocolHdlc(new SerialCommunicationPort(_line.SerialParameters()), 1, 17);
            // The client asks for small window sizes, so the buffer read below has to arrive in
            // several frames.
            transport.SetFrameWindowSizes(128, 64);
            var client = new DlmsClient(new CosemProtocol(MeterLine.NoSecurity(), transport));
            client.Connect();
            try
            {
                CosemResult buffer = client.ReadCosemAttribute("1.0.99.1.0.255", 7, 2);

                // The first recorded frame carries the negotiated parameters: receive 64 and
                // transmit 256.
                var ua = ((FrameHDLC)transport.GetFrames()[0]).GetNegotiatedParameters();
                Assert.Equal((64, 256), (ua.MaxInfoFieldSizeToReceive, ua.MaxInfoFieldSizeToTransmit));
                // More than 64 bytes came back, so the reply needed more than one frame.
                Assert.True(buffer.MemberValue.Length > 64);
                Assert.Equal(8, Axdr.Read(buffer.MemberValue).Items.Count);
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void LongRequestGoesOutInSegments()
        {
            // 300 bytes is longer than the negotiated field size, so the write is sent in
            // segments.
            byte[] longSecret = Encoding.ASCII.GetBytes(new string('p', 300));
            var client = _line.Client(MeterLine.LowLevel());
            client.Connect();
            try
            {
                CosemResult written = client.WriteCosemAttribute("0.0.40.0.0.255", 15, 7, Axdr.Octets(longSecret));

                Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, written.AccessResult);
                Assert.Equal(longSecret, _line.Meter.Model.Association.Secret);
            }
            finally
            {
                // Puts back MeterLine.Password, so later tests sharing the fixture can still log
                // in at low level.
                client.WriteCosemAttribute("0.0.40.0.0.255", 15, 7, Axdr.Octets(Encoding.ASCII.GetBytes(MeterLine.Password)));
                client.Disconnect();
            }
        }
    }
}
