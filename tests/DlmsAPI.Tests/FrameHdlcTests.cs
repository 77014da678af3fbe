/*
 * Tests FrameHDLC, HDLC and TransportProtocolHdlc on raw frames. The tests cover fixed DISC and UA
 * frames, a full connect and segmented exchange through a ScriptedPort, and sequence-number
 * wraparound. They also cover frames refused for a bad checksum, a missing flag or a wrong length.
 * Server frames are built with the HDLC class itself, so the tests rest on its encoder and check
 * the parsing and sequencing around it.
 */
using System.Collections.Generic;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Exceptions;
using DlmsAPI.TransportProtocol;

namespace DlmsAPI.Tests
{
    public class FrameHdlcTests
    {
        private const uint Client = 0x10;
        /// <summary>
        /// The upper 16 bits hold 1 and the lower 16 bits hold 17, the same pair given to
        /// TransportProtocolHdlc below; the value is 65553.
        /// </summary>
        private const uint Server = (1 << 16) | 17;
        private const string DiscToServer = "7EA00A00020023215314B77E";
        private const string UaToClient = "7EA00A2100020023734CE77E";

        /// <summary>
        /// Builds a frame from server to client; its last flag tells the client whether more
        /// segments follow.
        /// </summary>
        private static byte[] ServerFrame(HDLC_CONTROL control, int rSeq, int sSeq, bool last, string data)
        {
            var hdlc = new HDLC();
            hdlc.Set(Server, Client, control, rSeq, sSeq, true, last, new ByteBuffer(Hex.Bytes(data)));
            return hdlc.Prepare().ToArray();
        }

        private static HDLC Parse(byte[] frame)
        {
            var hdlc = new HDLC();
            hdlc.Set(new ByteBuffer(frame));
            return hdlc;
        }

        [Fact]
        public void DiscAndUaMatchTheWire()
        {
            var frame = new FrameHDLC();
            frame.SetSend(Client, Server, HDLC_CONTROL.DISC, 0, 0, true, true, new ByteBuffer());
            frame.SetRecv(new ByteBuffer(Hex.Bytes(UaToClient)));

            Assert.Equal(DiscToServer, Hex.Of(frame.GetSendBytes()));
            Assert.Equal(HDLC_CONTROL.UA, frame.GetRecvControl());
        }

        [Fact]
        public void SegmentedExchangeOverTheTransport()
        {
            const string setClock = "C101C100080000010000FF0200090C07E8010F010C000000FF8800";
            const string reply = "C401C100090C07E8010F010C000000FF8800";
            // One answer per written frame, in write order: DISC gets a UA, and SNRM gets a UA
            // with parameters. The first request segment gets an RR, and the last segment gets the
            // first reply segment. The RR the client then sends gets the final reply segment.
            var port = new ScriptedPort(new List<byte[]>
            {
                Hex.Bytes(UaToClient),
                ServerFrame(HDLC_CONTROL.UA, 0, 0, true, "818014" + "05020080" + "06020010" + "070400000001" + "080400000001"),
                ServerFrame(HDLC_CONTROL.RR, 1, 0, true, ""),
                ServerFrame(HDLC_CONTROL.I, 2, 0, false, "E6E700" + reply.Substring(0, 14)),
                ServerFrame(HDLC_CONTROL.I, 2, 1, true, reply.Substring(14)),
            });
            var transport = new TransportProtocolHdlc(port, 1, 17);

            transport.Connect(COSEM_CLIENT.PUBLIC);
            var answer = transport.DoTransaction(new ByteBuffer(Hex.Bytes(setClock)));

            Assert.Equal(reply, Hex.Of(answer));
            // Connect sends DISC before SNRM, so the first write is the same DISC frame as in the
            // first test.
            Assert.Equal(DiscToServer, Hex.Of(port.Written[0]));
            Assert.Equal(HDLC_CONTROL.SNRM, Parse(port.Written[1]).GetControl());
            var first = Parse(port.Written[2]);
            var second = Parse(port.Written[3]);
            var next = Parse(port.Written[4]);
            Assert.Equal((HDLC_CONTROL.I, 0, 0, false), (first.GetControl(), first.GetSSeq(), first.GetRSeq(), first.IsLastSegment()));
            Assert.Equal((HDLC_CONTROL.I, 1, 0, true), (second.GetControl(), second.GetSSeq(), second.GetRSeq(), second.IsLastSegment()));
            Assert.Equal((HDLC_CONTROL.RR, 1), (next.GetControl(), next.GetRSeq()));
            // The 30 bytes of E6E600 plus the 27-byte request split into segments of 16 and 14
            // bytes.
            Assert.Equal(16, first.GetData().Count);
            Assert.Equal("E6E600" + setClock, Hex.Of(first.GetData()) + Hex.Of(second.GetData()));
        }

        /// <summary>
        /// Sequence numbers count modulo 8: the sent frame and the received one both use send
        /// sequence 7, so both next values come back to 0.
        /// </summary>
        [Fact]
        public void SequenceNumbersWrapAfterSeven()
        {
            var frame = new FrameHDLC();
            frame.SetSend(Client, Server, HDLC_CONTROL.I, 6, 7, true, true, new ByteBuffer(Hex.Bytes("E6E600C0")));
            frame.SetRecv(new ByteBuffer(ServerFrame(HDLC_CONTROL.I, 0, 7, true, "E6E700C4")));

            Assert.Equal(0, frame.GetNextSSeq());
            Assert.Equal(0, frame.GetNextRSeq());
        }

        /// <summary>
        /// Flipping a bit at index 9 must show as a header checksum error and at index 12 as a data
        /// checksum error; changing the last or first byte removes the closing or opening flag.
        /// </summary>
        [Theory]
        [InlineData(9, TransportProtocolException.ERROR.HDLC_INVALID_HEADER_CHECKSUM)]
        [InlineData(12, TransportProtocolException.ERROR.HDLC_INVALID_DATA_CHECKSUM)]
        [InlineData(-1, TransportProtocolException.ERROR.HDLC_NO_TILE)]
        [InlineData(0, TransportProtocolException.ERROR.HDLC_NO_HEADER)]
        public void CorruptFrameIsRefused(int index, TransportProtocolException.ERROR expected)
        {
            var frame = ServerFrame(HDLC_CONTROL.I, 1, 0, true, "E6E700C401C100090431323334");
            frame[index < 0 ? frame.Length + index : index] ^= 0x01;

            var error = Assert.Throws<TransportProtocolException>(() => new FrameHDLC().SetRecv(new ByteBuffer(frame)));
            Assert.Equal(expected, error.Error);
        }

        [Fact]
        public void FrameOfWrongLengthIsRefused()
        {
            // Removes the final checksum byte and keeps the closing flag, so the frame is one byte
            // shorter than its length field states.
            var frame = Hex.Bytes(UaToClient.Substring(0, UaToClient.Length - 4) + "7E");

            var error = Assert.Throws<TransportProtocolException>(() => new FrameHDLC().SetRecv(new ByteBuffer(frame)));
            Assert.Equal(TransportProtocolException.ERROR.HDLC_FRAME_INVALID_LENGTH, error.Error);
        }
    }
}
