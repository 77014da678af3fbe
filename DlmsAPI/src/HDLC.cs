//---------------------------------------------------------------------
// This class is used to manage communication with meters.
// It works HDLC protocol. See DLMS Blue book, section 8.4.4.2
//---------------------------------------------------------------------
using ElneLio.Communication.Logging;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Exceptions;
using DlmsAPI.Structures;
using DlmsAPI.TransportProtocol;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace DlmsAPI
{
    /// <summary>
    /// Holds one HDLC frame. It is filled in one of two ways: by the field-wise Set followed by
    /// Prepare to produce bytes to send, or by Set(ByteBuffer) to parse a received frame. Both
    /// paths use the same control-byte layout, so a prepared frame can be parsed back.
    /// </summary>
    public class HDLC
    {
        protected static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(TransportProtocolHdlc));

        uint _destinationAddress;
        uint _sourceAddress;
        HDLC_CONTROL _control;
        /// <summary>
        /// -1 means the frame carries no such number. ToString and AddXmlElement then omit it, and
        /// for frame types without sequence numbers it stays -1.
        /// </summary>
        int _RSeq = -1;
        int _SSeq = -1;
        bool _PF;
        /// <summary>
        /// Defaults to true, so a frame never marked as segmented counts as the last one.
        /// </summary>
        bool _lastSegment = true;
        ByteBuffer _data;
        string _lastError = "";
        // If contains non null, the HDLC will be formed for negotiation with meter
        public HdlcNegotiationParameters NegotiationParameters { get; set; }

        /// <summary>
        /// Get the HDLC control field
        /// </summary>
        /// <returns></returns>
        public HDLC_CONTROL GetControl()
        {
            return (_control);
        }

        /// <summary>
        /// Get HDLC data field
        /// </summary>
        /// <returns></returns>
        public ByteBuffer GetData()
        {
            return (_data);
        }

        /// <summary>
        /// Get send sequence number. -1 if not present
        /// </summary>
        /// <returns></returns>
        public int GetSSeq()
        {
            return (_SSeq);
        }

        /// <summary>
        /// Get receive sequence number. -1 if not present
        /// </summary>
        /// <returns></returns>
        public int GetRSeq()
        {
            return (_RSeq);
        }

        public bool IsLastSegment()
        {
            return (_lastSegment);
        }

        /// <summary>
        /// Set HDLC elements to prepare a send frame. Set() of Send() function
        /// </summary>
        /// <param name="srcAddress">Source address</param>
        /// <param name="destAddress">Destination address</param>
        /// <param name="control">Control type.</param>
        /// <param name="RSeq">Receive sequency control number</param>
        /// <param name="SSeq">Send sequency control number</param>
        /// <param name="PF">Poll-finish bit</param>
        /// <param name="lastSegment">If more data will follow</param>
        /// <param name="data">Data to send</param>
        public void Set(uint srcAddress, uint destAddress, HDLC_CONTROL control, int RSeq, int SSeq, bool PF, bool lastSegment, ByteBuffer data)
        {
            _destinationAddress = destAddress;
            _sourceAddress = srcAddress;
            _control = control;
            // RSeq is stored only for I, RR and RNR, and SSeq only for I. For other types the
            // passed values are ignored and the fields keep what they held, which is -1 on a new
            // object.
            if (control == HDLC_CONTROL.I || control == HDLC_CONTROL.RR || control == HDLC_CONTROL.RNR)
            {
                _RSeq = RSeq;                
            }
            if (control == HDLC_CONTROL.I)
            {
                _SSeq = SSeq;
            }
            _PF = PF;
            _lastSegment = lastSegment;
            // Prepare reads _data.Count, so data must not be null, even for frames that carry no
            // information field.
            _data = data;
        }

        /// <summary>
        /// Parse frame HDLC bytes. Set() for received frames
        /// </summary>
        /// <param name="frame">Frame bytes</param>
        public void Set(ByteBuffer frame)
        {
            // Each Parse call below consumes bytes from frame in wire order. Any failed check
            // throws TransportProtocolException with a specific error code, leaving this object
            // partly filled.
            int len;
            int control;
            TransportProtocolException.ERROR error;
            if (frame == null || frame.Count == 0)
            {
                error = TransportProtocolException.ERROR.HDLC_NO_RESPONSE;
                throw new TransportProtocolException(Properties.Messages.msgNoResponse, error);
            }
            // Three bytes are the smallest frame this accepts: opening flag, address and closing
            // flag.
            if (frame.Count < 3) // flag+address+flag minimum size
            {
                error = TransportProtocolException.ERROR.HDLC_FRAME_INVALID_LENGTH;
                throw new TransportProtocolException(Properties.Messages.msgWrongResponseFromMeter + " " + string.Format(Properties.Messages.msgWrongNumberOfBytes, frame.Count, "3"), error);
            }
            if (frame.ParseUInt8() != 0x7E)
            {
                error = TransportProtocolException.ERROR.HDLC_NO_HEADER;
                throw new TransportProtocolException(Properties.Messages.msgWrongResponseFromMeter + " " + Properties.Messages.msgNoHeader, error);
            }
            // The 16-bit format field holds the type in the top 4 bits (0xA), the segmentation bit
            // at 0x0800 and the length in the low 11 bits. For example, 0xA019 gives type 0xA with
            // segmentation clear, so this is the last segment, and length 0x19 = 25.
            len = frame.ParseUInt16();
            _lastSegment = ((len & 0x0800) == 0);
            if ((len >> 12) != 0x0A)
            {
                error = TransportProtocolException.ERROR.HDLC_FRAME_INVALID;
                throw new TransportProtocolException(Properties.Messages.msgWrongResponseFromMeter + " " + Properties.Messages.msgInvalidFrame, error);
            }
            len &= 0x07FF;
            // The length excludes the two flag bytes. With length 25 the buffer must hold exactly
            // 27 bytes; otherwise the frame is rejected.
            if (len + 2 != frame.Count)
            {
                error = TransportProtocolException.ERROR.HDLC_FRAME_INVALID_LENGTH;
                throw new TransportProtocolException(Properties.Messages.msgWrongResponseFromMeter + " " + string.Format(Properties.Messages.msgWrongNumberOfBytes, frame.Count, (len + 2)), error);
            }

            // Addresses have variable length and are read by ParseAddress. The destination comes
            // first on the wire.
            _destinationAddress = frame.ParseAddress();
            _sourceAddress = frame.ParseAddress();

            control = frame.ParseUInt8();
            if ((control & 1) == 0)
            {
                _SSeq = (control >> 1) & 0x07;
                _RSeq = (control >> 5) & 0x07;
                _control = HDLC_CONTROL.I;
            }
            else if ((control & 0x0F) == 0x01)
            {
                _RSeq = (control >> 5) & 0x07;
                _control = HDLC_CONTROL.RR;
            }
            else if ((control & 0x0F) == 0x05)
            {
                _RSeq = (control >> 5) & 0x07;
                _control = HDLC_CONTROL.RNR;
            }
            else if ((control & 0xEF) == 0x83)
            {
                _control = HDLC_CONTROL.SNRM;
            }
            else if ((control & 0xEF) == 0x43)
            {
                _control = HDLC_CONTROL.DISC;
            }
            else if ((control & 0xEF) == 0x63)
            {
                _control = HDLC_CONTROL.UA;
            }
            else if ((control & 0xEF) == 0x0F)
            {
                _control = HDLC_CONTROL.DM;
            }
            else if ((control & 0xEF) == 0x87)
            {
                _control = HDLC_CONTROL.FRMR;
            }
            else if ((control & 0xEF) == 0x03)
            {
                _control = HDLC_CONTROL.UI;
            }
            // The P/F bit is bit 4 (0x10) in every frame type, so it is read after the type is
            // known.
            if ((control & 0x10) == 0)
            {
                _PF = false;
            }
            else
            {
                _PF = true;
            }
            // The header checksum comes straight after the control byte and is checked before the
            // information field is read.
            if (!frame.ParseHdlcChecksum())
            {
                error = TransportProtocolException.ERROR.HDLC_INVALID_HEADER_CHECKSUM;
                throw new TransportProtocolException(Properties.Messages.msgWrongResponseFromMeter + " " + Properties.Messages.msgBadHeaderChecksum, error);
            }
            _data = frame.ParseData(false, 3);
            // A frame checksum follows the information field only when that field is non-empty, as
            // Prepare writes it.
            if (_data.Count > 0)
            {
                if (!frame.ParseHdlcChecksum())
                {
                    error = TransportProtocolException.ERROR.HDLC_INVALID_DATA_CHECKSUM;
                    throw new TransportProtocolException(Properties.Messages.msgWrongResponseFromMeter + " " + Properties.Messages.msgBadDataChecksum, error);
                }
            }
            if (frame.ParseUInt8() != 0x7E)
            {
                error = TransportProtocolException.ERROR.HDLC_NO_TILE;
                throw new TransportProtocolException(Properties.Messages.msgWrongResponseFromMeter + " " + Properties.Messages.msgNoTile, error);
            }
            // A frame reject is parsed completely and passes every check, then is logged to both
            // the communication log and log4net and raised as an error.
            if (_control == HDLC_CONTROL.FRMR)
            {
                TransportProtocolException exception =
                    new TransportProtocolException("FRMR - Frame Reject response", TransportProtocolException.ERROR.HDLC_FRAME_REJECT_RESPONSE);
                Log("HDLC.RECEIVED", _control.ToString(), false);
                Logger.Error(exception);
                throw exception;
            }

            // A UA may carry the negotiated link parameters. An empty UA returns early and leaves
            // NegotiationParameters as it was, which is null on a new object.
            if (_control == HDLC_CONTROL.UA)
            {
                // If negotiation parameters are present, check PDU
                if (_data.Count == 0)
                {
                    return;
                }
                // The information field must start with the bytes 0x81 and 0x80; the parameter
                // group that follows is read as one length-prefixed block.
                if (_data.ParseUInt8() != 0x81)
                {
                    TransportProtocolException exception =
                        new TransportProtocolException("No UA header first tag", TransportProtocolException.ERROR.HDLC_INVALID_UA_HEADERS);
                    Log("HDLC.RECEIVED", exception.Message, false);
                    Logger.Error(exception);
                    throw exception;
                }
                if (_data.ParseUInt8() != 0x80)
                {
                    TransportProtocolException exception =
                        new TransportProtocolException("No UA header second tag", TransportProtocolException.ERROR.HDLC_INVALID_UA_HEADERS);
                    Log("HDLC.RECEIVED", exception.Message, false);
                    Logger.Error(exception);
                    throw exception;
                }
                NegotiationParameters = new HdlcNegotiationParameters();
                _data = _data.ParseData(true, 0);
                // Each entry is a tag byte followed by a length-prefixed value. Unknown tags, and
                // values of a length not handled, are skipped without error.
                while (_data.NotEnd())
                {
                    byte tag;
                    ByteBuffer parameter;
                    tag = _data.ParseUInt8();
                    parameter = _data.ParseData(true, 0);
                    switch (tag)
                    {
                        case 0x05:
                            switch (parameter.Count)
                            {
                                // Tag 0x05 is stored as MaxInfoFieldSizeToReceive and tag 0x06 as
                                // MaxInfoFieldSizeToTransmit, each from a 1-byte or 2-byte value.
                                case 1: NegotiationParameters.MaxInfoFieldSizeToReceive = parameter.ParseUInt8(); break;
                                case 2: NegotiationParameters.MaxInfoFieldSizeToReceive = parameter.ParseUInt16(); break;
                            }
                            break;
                        case 0x06:
                            switch (parameter.Count)
                            {
                                case 1: NegotiationParameters.MaxInfoFieldSizeToTransmit = parameter.ParseUInt8(); break;
                                case 2: NegotiationParameters.MaxInfoFieldSizeToTransmit = parameter.ParseUInt16(); break;
                            }
                            break;
                        case 0x07:
                            // Window sizes are accepted only as 4-byte values: tag 0x07 fills
                            // WindowSizeToReceive and tag 0x08 fills WindowSizeToTransmit.
                            if (parameter.Count == 4)
                            {
                                NegotiationParameters.WindowSizeToReceive = parameter.ParseUInt32();
                            }
                            break;
                        case 0x08:
                            if (parameter.Count == 4)
                            {
                                NegotiationParameters.WindowSizeToTransmit = parameter.ParseUInt32();
                            }
                            break;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Prepare data to send by HDLC. Use after Set
        /// </summary>
        /// <returns>Bytes to send directly by transport</returns>
        public ByteBuffer Prepare()
        {
            // The length for the format field is worked out before any byte is written; the first
            // two AddAddress calls are used only for the sizes they return. It counts flag 1,
            // format 2, addresses, control 1, header checksum 2, data plus 2 when there is data,
            // and closing flag 1, minus the 2 flags. With 1-byte addresses and no data that is 9-2
            // = 7, giving format 0xA007; with 10 data bytes it is 19, giving 0xA013.
            ByteBuffer framePdu = new ByteBuffer();
            int lenPayload = 0;
            lenPayload++;
            lenPayload += 2;
            lenPayload += framePdu.AddAddress(_destinationAddress, false, true);
            lenPayload += framePdu.AddAddress(_sourceAddress, false, false);
            lenPayload++;
            lenPayload += 2;
            if (_data.Count > 0)
            {
                lenPayload += _data.Count;
                lenPayload += 2;
            }
            lenPayload++;
            lenPayload -= 2;
            // Upper header
            framePdu.AddUInt8((byte)0x7E);
            // 0xA0 is format type 3 with the segmentation bit clear; 0xA8 sets that bit for a
            // frame that is not the last segment.
            byte framePduControl = (byte)0xA0;
            if (!_lastSegment)
            {
                framePduControl = (byte)0xA8;
            }
            // The high bits of the length are ORed into the low part of the first format byte, and
            // the low 8 bits follow as the second byte.
            framePdu.AddUInt8((byte)(framePduControl | (lenPayload >> 8)));
            framePdu.AddUInt8((byte)(lenPayload & 0xFF));
            framePdu.AddAddress(_destinationAddress, true, true);
            framePdu.AddAddress(_sourceAddress, true, false);
            byte framePduPF = 0;
            if (_PF)
            {
                framePduPF = 0x10;
            }
            // These encodings mirror the parsing in Set(ByteBuffer). Sequence numbers are expected
            // in 0 to 7, as the FrameHDLC helpers produce them, so the shifts stay inside their
            // 3-bit fields.
            if (_control == HDLC_CONTROL.I)
            {
                framePdu.AddUInt8((byte)((0 | (_SSeq << 1) | (_RSeq << 5) | framePduPF)));
            }
            else if (_control == HDLC_CONTROL.RR)
            {
                framePdu.AddUInt8((byte)((1 | (_RSeq << 5) | framePduPF)));
            }
            else if (_control == HDLC_CONTROL.RNR)
            {
                framePdu.AddUInt8((byte)((5 | (_RSeq << 5) | framePduPF)));
            }
            else if (_control == HDLC_CONTROL.SNRM)
            {
                framePdu.AddUInt8((byte)((0x83 | framePduPF)));
            }
            else if (_control == HDLC_CONTROL.DISC)
            {
                framePdu.AddUInt8((byte)((0x43 | framePduPF)));
            }
            else if (_control == HDLC_CONTROL.UA)
            {
                framePdu.AddUInt8((byte)((0x63 | framePduPF)));
            }
            else if (_control == HDLC_CONTROL.DM)
            {
                framePdu.AddUInt8((byte)((0x0F | framePduPF)));
            }
            else if (_control == HDLC_CONTROL.FRMR)
            {
                framePdu.AddUInt8((byte)((0x87 | framePduPF)));
            }
            else if (_control == HDLC_CONTROL.UI)
            {
                framePdu.AddUInt8((byte)((0x03 | framePduPF)));
            }
            // The header checksum follows the control byte. The data and its frame checksum are
            // written only when data is non-empty, matching the length counted above.
            framePdu.AddHdlcChecksum();
            if (_data.Count > 0)
            {
                framePdu.AddRange(_data);
                framePdu.AddHdlcChecksum();
            }
            framePdu.AddUInt8((byte)0x7E);

            // A mismatch between the bytes written and the precomputed length throws;
            // FrameHDLC.SetSend catches this and returns 1.
            if (framePdu.Count - 2 != lenPayload)
            {
                throw new TransportProtocolException(Properties.Messages.msgHDLCFrameCreatingError, TransportProtocolException.ERROR.HDLC_FRAME_INVALID_LENGTH);
            }

            return (framePdu);
        }

        public void AddXmlElement(XmlElement element)
        {
            element.SetAttribute("dest_address", _destinationAddress.ToString());
            element.SetAttribute("src_address", _sourceAddress.ToString());
            element.SetAttribute("control", _control.ToString());
            element.SetAttribute("last_segment", _lastSegment.ToString());
            // Sequence numbers are written only when present (not -1).
            if (_SSeq >= 0)
            {
                element.SetAttribute("s_seq", _SSeq.ToString());
            }
            if (_RSeq >= 0)
            {
                element.SetAttribute("r_seq", _RSeq.ToString());
            }
            if (_lastError != "")
            {
                element.SetAttribute("error", _lastError);
            }
        }

        public override string ToString()
        {
            StringBuilder value = new StringBuilder();

            value.Append(_control);
            if (_SSeq >= 0 || _RSeq >= 0)
            {
                value.Append('(');
                if (_SSeq >= 0)
                {
                    value.Append(_SSeq);
                    if (_RSeq >= 0)
                    {
                        value.Append(',');
                    }
                }
                if (_RSeq >= 0)
                {
                    value.Append(_RSeq);
                }
                if (!_lastSegment)
                {
                    value.Append(",segment");
                }
                value.Append(')');
            }
            if (_control == HDLC_CONTROL.SNRM)
            {
                if (NegotiationParameters != null)
                {
                    value.AppendFormat(" info_field_size_to_transmit={0} info_field_size_to_receive={1}",
                        NegotiationParameters.MaxInfoFieldSizeToTransmit, NegotiationParameters.MaxInfoFieldSizeToReceive);
                }
            }
            else if (_control == HDLC_CONTROL.UA)
            {
                // UA values are printed with receive and transmit swapped, the reverse of how tags
                // 0x05 and 0x06 were stored, so the printed pair follows the same order as the
                // SNRM line.
                if (NegotiationParameters != null)
                {
                    value.AppendFormat(" info_field_size_to_transmit={0} info_field_size_to_receive={1}",
                        NegotiationParameters.MaxInfoFieldSizeToReceive, NegotiationParameters.MaxInfoFieldSizeToTransmit);
                }
            }
            value.AppendFormat(" data_len={0}", _data == null ? 0 : _data.Count);
            // The data preview needs at least 4 bytes and shows the first two and the last two in
            // hex. For example, 10 bytes starting 01 02 and ending 0A 0B appear as
            // "data=0x0102...0A0B".
            if (_data == null || _data.Count == 0 || _data.Count < 4)
            {
                return value.ToString();
            }
            string hexFirstBytes, hexLastBytes;
            byte[] bytes = _data.ToArray();
            hexFirstBytes = BitConverter.ToString(bytes, 0, 2).Replace("-", "");
            hexLastBytes = BitConverter.ToString(bytes, bytes.Length - 2, 2).Replace("-", "");

            value.AppendFormat(" data=0x{0}...{1}", hexFirstBytes, hexLastBytes);

            return (value.ToString());
        }

        /// <summary>
        /// Forwards to the shared communication log; only the FRMR and UA header errors in
        /// Set(ByteBuffer) write here.
        /// </summary>
        private static void Log(string section, string text, bool includeTimeStamp)
        {
            ElneLio.Communication.Logging.CommunicationLogManager.Log(section, text, includeTimeStamp);
        }
    }

    /// <summary>
    /// An immutable description of one frame to send: control type, payload and last-segment flag,
    /// all set once by the constructor.
    /// </summary>
    public struct HDLCFrameToSend
    {
        public readonly HDLC_CONTROL Control;
        public readonly ByteBuffer Data;
        public readonly bool IsLastSegment;

        public HDLCFrameToSend(HDLC_CONTROL control, ByteBuffer data, bool isLastSegment)
        {
            Control = control;
            Data = data;
            IsLastSegment = isLastSegment;
        }
    }
}
