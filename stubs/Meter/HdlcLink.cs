// Stand-in for a DLMS/COSEM meter (device side): the meter's end of the HDLC link (frame format
// type 3, CRC-16/X.25 header and frame checks, SNRM/UA parameter negotiation, I-frames with
// sequence numbers and LLC E6 E7 00, segmentation both ways, RR, DISC).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Meter
{
    public sealed class HdlcLink
    {
        private const byte Flag = 0x7E;
        private const int ServerMaxInfoField = 256;
        private static readonly byte[] RequestLlc = { 0xE6, 0xE6, 0x00 };
        private static readonly byte[] ReplyLlc = { 0xE6, 0xE7, 0x00 };

        private readonly CosemSession _session;
        private readonly Action<string> _log;
        private bool _connected;
        private int _vs, _vr;
        private int _maxTransmit = 128;
        private readonly List<byte> _request = new List<byte>();
        private readonly Queue<byte[]> _segments = new Queue<byte[]>();
        private byte[] _serverAddress = { 0x03 };
        private byte[] _clientAddress = { 0x21 };

        public HdlcLink(CosemSession session, Action<string> log)
        {
            _session = session;
            _log = log;
        }

        /// <summary>Number of bytes the frame starting at data[0] (a flag) takes, or 0 if it is not known yet.</summary>
        public static int FrameLength(IList<byte> data)
        {
            if (data.Count < 3) return 0;
            return ((data[1] & 0x07) << 8 | data[2]) + 2;
        }

        /// <summary>Answers one whole frame (flag to flag); an empty list when the meter stays silent.</summary>
        public List<byte[]> Handle(byte[] frame)
        {
            var replies = new List<byte[]>();
            int pos = 3;
            if (frame.Length < 9 || frame[0] != Flag || frame[frame.Length - 1] != Flag || (frame[1] >> 4) != 0x0A) return replies;
            bool segmented = (frame[1] & 0x08) != 0;
            byte[] destination = ReadAddress(frame, ref pos);
            byte[] source = ReadAddress(frame, ref pos);
            if (destination == null || source == null || pos + 3 > frame.Length) return replies;
            byte control = frame[pos++];
            if (!Crc.Check(frame, 1, pos)) { _log("HDLC header check failed, frame dropped"); return replies; }
            pos += 2;
            byte[] info = new byte[0];
            if (frame.Length - 1 > pos)
            {
                if (!Crc.Check(frame, 1, frame.Length - 3)) { _log("HDLC frame check failed, frame dropped"); return replies; }
                info = frame.Skip(pos).Take(frame.Length - 3 - pos).ToArray();
            }
            // Any destination and source address is accepted and echoed back in the replies. The
            // stub does not compare the destination with an address of its own, whereas an HDLC
            // secondary station answers only frames addressed to it.
            _serverAddress = destination;
            _clientAddress = source;
            byte client = (byte)(source[0] >> 1);

            if ((control & 0x01) == 0)
            {
                if (!_connected) { replies.Add(Frame(0x1F, null, false)); return replies; }
                // The receive count is taken from the frame's own N(S) without checking it against
                // the expected value. The N(R) the client acknowledges is ignored here and in RR.
                // Lost or repeated frames therefore go undetected and are never retransmitted, as
                // full HDLC would do.
                _vr = ((control >> 1) + 1) & 0x07;
                _request.AddRange(info);
                if (segmented)
                {
                    replies.Add(Frame((byte)(0x11 | _vr << 5), null, false));
                    return replies;
                }
                byte[] data = _request.ToArray();
                _request.Clear();
                if (data.Length < 3 || !data.Take(3).SequenceEqual(RequestLlc))
                {
                    _log("I-frame without LLC E6 E6 00 dropped");
                    return replies;
                }
                byte[] reply = _session.Handle(data.Skip(3).ToArray(), client);
                if (reply == null)
                {
                    replies.Add(Frame((byte)(0x11 | _vr << 5), null, false));
                    return replies;
                }
                byte[] all = ReplyLlc.Concat(reply).ToArray();
                _segments.Clear();
                for (int offset = 0; offset < all.Length; offset += _maxTransmit)
                {
                    _segments.Enqueue(all.Skip(offset).Take(_maxTransmit).ToArray());
                }
                replies.Add(NextSegment());
                return replies;
            }
            switch (control & 0xEF)
            {
                case 0x83: // SNRM
                    Negotiate(info);
                    _connected = true;
                    _vs = _vr = 0;
                    _request.Clear();
                    _segments.Clear();
                    _session.Drop();
                    _log("SNRM -> UA (transmit " + _maxTransmit + ", receive " + ServerMaxInfoField + ")");
                    replies.Add(Frame(0x73, new byte[] { 0x81, 0x80, 0x14,
                        0x05, 0x02, (byte)(_maxTransmit >> 8), (byte)_maxTransmit,
                        0x06, 0x02, ServerMaxInfoField >> 8, ServerMaxInfoField & 0xFF,
                        0x07, 0x04, 0x00, 0x00, 0x00, 0x01,
                        0x08, 0x04, 0x00, 0x00, 0x00, 0x01 }, false));
                    break;
                case 0x43: // DISC
                    _log("DISC -> UA");
                    _connected = false;
                    _session.Drop();
                    replies.Add(Frame(0x73, null, false));
                    break;
                default:
                    if ((control & 0x0F) == 0x01) // RR
                    {
                        if (!_connected) replies.Add(Frame(0x1F, null, false));
                        else if (_segments.Count > 0) replies.Add(NextSegment());
                        else replies.Add(Frame((byte)(0x11 | _vr << 5), null, false));
                    }
                    break;
            }
            return replies;
        }

        private byte[] NextSegment()
        {
            byte[] segment = _segments.Dequeue();
            byte[] frame = Frame((byte)(_vs << 1 | _vr << 5 | 0x10), segment, _segments.Count > 0);
            _vs = (_vs + 1) & 0x07;
            return frame;
        }

        /// <summary>Reads the client's SNRM parameters; the meter sends no more than the client receives.</summary>
        private void Negotiate(byte[] info)
        {
            // Only the client's maximum receive length (tag 0x06) is read. Its transmit length and
            // both window sizes are ignored, so the UA always announces a receive length of 256
            // and windows of 1, rather than values lowered to the client's proposal.
            int clientReceive = 128;
            if (info.Length > 3 && info[0] == 0x81 && info[1] == 0x80)
            {
                for (int i = 3; i + 1 < info.Length;)
                {
                    byte tag = info[i], length = info[i + 1];
                    int value = 0;
                    for (int k = 0; k < length && i + 2 + k < info.Length; k++) value = value << 8 | info[i + 2 + k];
                    if (tag == 0x06) clientReceive = value;
                    i += 2 + length;
                }
            }
            _maxTransmit = Math.Max(32, Math.Min(clientReceive, ServerMaxInfoField));
        }

        private static byte[] ReadAddress(byte[] frame, ref int pos)
        {
            int start = pos;
            while (pos < frame.Length && pos - start < 4)
            {
                if ((frame[pos++] & 0x01) == 1) return frame.Skip(start).Take(pos - start).ToArray();
            }
            return null;
        }

        private byte[] Frame(byte control, byte[] info, bool segmented)
        {
            var f = new List<byte> { Flag, 0, 0 };
            f.AddRange(_clientAddress);
            f.AddRange(_serverAddress);
            f.Add(control);
            int length = f.Count - 1 + 2 + (info != null && info.Length > 0 ? info.Length + 2 : 0);
            f[1] = (byte)(0xA0 | (segmented ? 0x08 : 0) | (length >> 8) & 0x07);
            f[2] = (byte)length;
            f.AddRange(Crc.Compute(f, 1, f.Count));
            if (info != null && info.Length > 0)
            {
                f.AddRange(info);
                f.AddRange(Crc.Compute(f, 1, f.Count));
            }
            f.Add(Flag);
            return f.ToArray();
        }
    }

    /// <summary>CRC-16/X.25 as HDLC uses it, low byte first.</summary>
    public static class Crc
    {
        public static byte[] Compute(IList<byte> data, int from, int to)
        {
            ushort crc = 0xFFFF;
            for (int i = from; i < to; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++) crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
            }
            crc ^= 0xFFFF;
            return new[] { (byte)crc, (byte)(crc >> 8) };
        }

        /// <summary>True when the two bytes at 'to' are the CRC of data[from..to).</summary>
        public static bool Check(byte[] data, int from, int to)
        {
            byte[] crc = Compute(data, from, to);
            return to + 1 < data.Length && data[to] == crc[0] && data[to + 1] == crc[1];
        }
    }
}
