/*
 * Implements the HDLC link layer for COSEM exchanges over an ICommunicationPort. Outgoing payloads
 * are queued as segments no larger than the negotiated information field. DoTransaction then sends
 * each segment, reads its reply, and polls with RR frames until the reply's last segment arrives.
 * Every sent and received pair is kept in _frames, so the caller's response can be reassembled
 * from the frames of that exchange. Connect must run first: it opens the port, sends DISC, then
 * sends SNRM to negotiate sizes. The send and receive sequence numbers carried from frame to frame
 * are taken from each received frame.
 */
using System;
using System.Collections.Generic;
using log4net;
using ElneLio.Communication;
using ElneLio.Communication.Logging;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Exceptions;
using DlmsAPI.Frames;
using DlmsAPI.Properties;
using DlmsAPI.Structures;

namespace DlmsAPI.TransportProtocol
{ 
    public class TransportProtocolHdlc : ITransportProtocol
    {
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(TransportProtocolHdlc));
        public const int FrameSizeWithoutInfoField = 14;

        private readonly List<FrameHDLC> _frames = new List<FrameHDLC>();
        /// <summary>
        /// One queued outgoing segment: its control type, its slice of the payload, and whether it
        /// ends the payload, which is passed to the frame when it is built.
        /// </summary>
        private record HDLCFrameToSend(HDLC_CONTROL Control, CosemDlmsUtilities.CosemTypes.ByteBuffer Data, bool IsLastSegment);
        private readonly List<HDLCFrameToSend> _framesToSend = new List<HDLCFrameToSend>();

        /// <summary>
        /// Caps the RR polls per sent segment. After 100 the loop stops even if the reply is still
        /// incomplete.
        /// </summary>
        private const int MaxRequestNextCount = 100;

        private byte _clientAddress;
        /// <summary>
        /// Packs the logical address into the upper 16 bits and the physical address into the lower
        /// 16; for example, logical 1 and physical 0x11 give 0x00010011.
        /// </summary>
        private readonly uint _serverAddress;

        protected ICommunicationPort CommunicationPort;

        /// <summary>
        /// Sequence numbers for the next frame, taken from the last exchanged frame.
        /// </summary>
        private int _sssHdlcSequenceNext;
        private int _rrrHdlcSequenceNext;

        private const int SizeOfInfoFieldsInBytes = 2;
        /// <summary>
        /// The first two sizes are proposed in SNRM. _negoMaxInfoFieldSizeToSend is the negotiated
        /// value that governs segmentation. It starts at 128 so the DISC and SNRM sent before
        /// negotiation can be queued.
        /// </summary>
        private ushort _maxInfoFieldSizeToSend = 128;
        private ushort _maxInfoFieldSizeToReceive = 240;
        private ushort _negoMaxInfoFieldSizeToSend = 128;
        /// <summary>
        /// Set by a UA reply to SNRM and cleared by a UA or DM reply to DISC.
        /// </summary>
        protected bool IsHdlcConnected;

        public ICommunicationPort Port => CommunicationPort;

        public TransportMode Mode => TransportMode.HDLC;

        public TransportProtocolHdlc(ICommunicationPort port, ushort serverLogicalAddress, ushort serverPhysicalAddress)
        {
            _serverAddress = ((uint)serverLogicalAddress << 16) | serverPhysicalAddress;
            CommunicationPort = port;
        }

        /// <summary>
        /// These values are only sent in SNRM, so they take effect at the next connect.
        /// </summary>
        public void SetFrameWindowSizes(ushort maxInfoFieldSizeToSend, ushort maxInfoFieldSizeToReceive)
        {
            _maxInfoFieldSizeToReceive = maxInfoFieldSizeToReceive;
            _maxInfoFieldSizeToSend = maxInfoFieldSizeToSend;
        }

        /// <summary>
        /// Splits the payload into consecutive slices of the negotiated size and flags the slice
        /// that reaches the end. Example: 300 bytes with size 128 give slices at 0, 128 and 256;
        /// the last is flagged because 256 + 128 &gt;= 300. Empty data still yields one flagged
        /// slice, which is how DISC goes out with no payload. With size 0 nothing is queued, and
        /// the next DoTransaction throws for lack of frames.
        /// </summary>
        private void AddFramesToSend(HDLC_CONTROL frameType, ByteBuffer frameData)
        {
            if (_negoMaxInfoFieldSizeToSend == 0)
            {
                return;
            }
            for (int offset = 0; ; offset += _negoMaxInfoFieldSizeToSend)
            {
                bool isLastSegment = (offset + _negoMaxInfoFieldSizeToSend) >= frameData.Count;
                _framesToSend.Add(new HDLCFrameToSend(frameType, frameData.GetRangeBuffer(offset, _negoMaxInfoFieldSizeToSend), isLastSegment));
                if (isLastSegment)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns a new list, so callers cannot add to or remove from the internal history; the
        /// frame objects themselves are shared.
        /// </summary>
        public List<IFrame> GetFrames()
        {
            var framesCopy = new List<IFrame>();
            for (int i = 0; i < _frames.Count; i++)
            {
                framesCopy.Add(_frames[i]);
            }
            return framesCopy;
        }

        public void Connect(COSEM_CLIENT client)
        {
            // The client enum's value becomes the one-byte client address. Both lists are cleared
            // so leftovers from an earlier session are neither sent nor reassembled.
            _clientAddress = (byte)client;
            _framesToSend.Clear();
            _frames.Clear();
            ConnectSpecific();

            DoTransactionConnect();
        }

        /// <summary>
        /// Opens the port and sends DISC; Connect runs the SNRM exchange right after.
        /// </summary>
        protected virtual void ConnectSpecific()
        {
            CommunicationPort.Open();
            DoTransactionDisconnect();
        }

        /// <summary>
        /// Both steps always run, so the port is closed even when DISC fails. Afterwards a DISC
        /// error, if any, is thrown in preference to a close error.
        /// </summary>
        public virtual void Disconnect(bool withTransactionDisconnect)
        {
            Exception transactionDisconnectException = null;
            Exception portCloseExcpetion = null;
            try
            {
                if (withTransactionDisconnect)
                {
                    DoTransactionDisconnect();
                }
            }
            catch (Exception e)
            {
                transactionDisconnectException = e;
            }
            try
            {
                CommunicationPort.Close();
            }
            catch (Exception e)
            {
                portCloseExcpetion = e;
            }
            if (transactionDisconnectException != null)
            {
                throw transactionDisconnectException;
            }
            if (portCloseExcpetion != null)
            {
                throw portCloseExcpetion;
            }
        }

        public virtual bool IsPortOpen()
        {
            return CommunicationPort.IsOpened();
        }


        /// <summary>
        /// frameIndex marks where this exchange's frames start in _frames, so only replies to this
        /// request are reassembled. The LLC header is added to the buffer returned by Clone and
        /// stripped from the reassembled reply.
        /// </summary>
        public ByteBuffer DoTransaction(ByteBuffer dataToSend)
        {
            var frameIndex = _frames.Count;
            var dataToSendWithLLC = dataToSend.Clone();
            dataToSendWithLLC.AddLLC();
            AddFramesToSend(HDLC_CONTROL.I, dataToSendWithLLC);

            DoTransaction();// Perform the transanction

            var dataReceived = FrameHDLC.GetReceivedData(_frames.GetRange(frameIndex, _frames.Count - frameIndex));
            dataReceived.RemoveLLC();
            return dataReceived;
        }

        /// <summary>
        /// Sends a single RR with the current receive sequence and reads one reply. The sequence
        /// numbers are not updated, and both frame lists are emptied afterwards, so no history
        /// survives a keep-alive.
        /// </summary>
        public void KeepAlive()
        {
            var frame = new FrameHDLC();
            _frames.Add(frame);

            frame.SetSend(_clientAddress, _serverAddress, HDLC_CONTROL.RR, _rrrHdlcSequenceNext, 0, true, true, new ByteBuffer());
            Log("HDLC.SEND", frame.SendHdlcAsString, false);

            var keepAlive = frame.GetSendBytes().ToByteArray();
            CommunicationPort.Write(keepAlive);

            frame.SetRecv(ReceiveData());
            Log("HDLC.RECEIVED", frame.RecvHdlcAsString, false);

            _framesToSend.Clear();
            _frames.Clear();
        }

        /// <summary>
        /// Negotiates the link with SNRM. The lists are cleared first, so frameIndex is 0 and the
        /// SNRM exchange is the first recorded frame.
        /// </summary>
        protected virtual void DoTransactionConnect()
        {
            _framesToSend.Clear();
            _frames.Clear();

            var frameIndex = _frames.Count;
            var dataToSend = new ByteBuffer();

            dataToSend.Add(0x81);                               // Format ID and Group ID
            dataToSend.Add(0x80);
            
            // 20 bytes follow: two size parameters of 1 + 1 + 2 = 4 bytes each and two window
            // parameters of 1 + 1 + 4 = 6 bytes each, 8 + 12 = 20.
            dataToSend.Add(0x14);                               // length

            dataToSend.Add(0x05);                               // Maximum information field length, transmit
            dataToSend.Add((byte)SizeOfInfoFieldsInBytes);
            dataToSend.AddUInt16(_maxInfoFieldSizeToSend);

            dataToSend.Add(0x06);                               // Maximum information field length, receive
            dataToSend.Add((byte)SizeOfInfoFieldsInBytes); 
            dataToSend.AddUInt16(_maxInfoFieldSizeToReceive); 

            dataToSend.Add(0x07);                               // Window size, transmit
            dataToSend.Add(0x04);
            dataToSend.AddUInt32(1);

            dataToSend.Add(0x08);                               // Window size, receive
            dataToSend.Add(0x04);
            dataToSend.AddUInt32(1);

            AddFramesToSend(HDLC_CONTROL.SNRM, dataToSend);

            DoTransaction();// Perform the transanction
            // The negotiated values are read from the first frame of the exchange. Its transmit
            // maximum becomes the segment size for everything sent afterwards; a missing or zero
            // value would make segmentation impossible, so connect fails.
            HdlcNegotiationParameters? nego = _frames.GetRange(frameIndex, _frames.Count - frameIndex).ToArray()[0].GetNegotiatedParameters();
            _negoMaxInfoFieldSizeToSend = nego?.MaxInfoFieldSizeToTransmit ?? 0;
            if (_negoMaxInfoFieldSizeToSend == 0)
            {
                var exception = new TransportProtocolException(Messages.msgHdlc_SpaceForPayloadNotNegotiated, TransportProtocolException.ERROR.HDLC_SPACE_FOR_PAYLOAD_NOT_NEGOTIATED);
                Log("HDLC.RECEIVED", exception.Message, false);
                Logger.Error(exception);
                throw exception;
            }
        }

        /// <summary>
        /// Sends one DISC with no payload. This requires _negoMaxInfoFieldSizeToSend to be
        /// non-zero; otherwise no frame is queued and DoTransaction throws.
        /// </summary>
        protected void DoTransactionDisconnect()
        {
            AddFramesToSend(HDLC_CONTROL.DISC, new ByteBuffer());
            DoTransaction();
        }

        /// <summary>
        /// Reads one HDLC frame. It first reads the opening flag and the two-byte format field,
        /// whose low 11 bits give the frame length counted between the flags. The 2 format bytes
        /// are already read, so with the closing flag length - 1 bytes remain. Example: format
        /// 0xA019 gives length 25, so 24 more bytes are read and the buffer holds 27. A short
        /// header, a wrong flag or a zero length returns only what was read.
        /// </summary>
        private ByteBuffer ReceiveData()
        {
            const int headerLengthAndFlagOnly = 3;
            const byte hdlcFlag = 0x7E;
            var frameHeader = new ByteBuffer(CommunicationPort.Read(headerLengthAndFlagOnly));
            if (frameHeader.Count == headerLengthAndFlagOnly)
            {
                byte flag = frameHeader.ParseUInt8();
                if (flag == hdlcFlag)
                {
                    ushort frameLength = frameHeader.ParseUInt16();
                    int numberBytesToRead = frameLength & 0x07FF;
                    if (numberBytesToRead > 0)
                    {
                        // The header is rebuilt so the returned buffer starts with the flag and
                        // format field again.
                        frameHeader = new ByteBuffer();
                        frameHeader.AddUInt8(hdlcFlag);
                        frameHeader.AddUInt16(frameLength);
                        var frameData = new ByteBuffer(CommunicationPort.Read(numberBytesToRead - 1));
                        for (int i = 0; i < frameData.Count; i++)
                        {
                            frameHeader.AddUInt8(frameData.ParseUInt8());
                        }
                    }
                }
            }
            return frameHeader;
        }

        /// <summary>
        /// Sends each queued segment and waits for its reply before sending the next; connection
        /// state and sequence numbers are updated from every reply. The queue is emptied only at
        /// the end, so if anything throws, the unsent segments stay queued.
        /// </summary>
        private void DoTransaction()
        {
            if (_framesToSend == null)
            {
                return;
            }
            if (_framesToSend.Count == 0)
            {
                var exception = new TransportProtocolException(Messages.msgHdlc_NoHdlcFramesToSend, TransportProtocolException.ERROR.HDLC_NO_FRAMES_TO_SEND);
                Log("HDLC.SEND", exception.Message, false);
                Logger.Error(exception);
                throw exception;
            }
            for (int i = 0; i < _framesToSend.Count; i++)
            {
                var frame = new FrameHDLC();
                _frames.Add(frame);
                if (_framesToSend[i].Control == HDLC_CONTROL.SNRM)
                {
                    // Only SNRM frames carry the proposed sizes.
                    frame.SetNegotiationParameters(_maxInfoFieldSizeToSend, _maxInfoFieldSizeToReceive);
                }
                frame.SetSend(_clientAddress, _serverAddress, _framesToSend[i].Control, _rrrHdlcSequenceNext, _sssHdlcSequenceNext,
                              true, _framesToSend[i].IsLastSegment, _framesToSend[i].Data);
                Log("HDLC.SEND", frame.SendHdlcAsString, false);

                CommunicationPort.Write(frame.GetSendBytes().ToByteArray());

                frame.SetRecv(ReceiveData());
                Log("HDLC.RECEIVED", frame.RecvHdlcAsString, false);

                if (frame.GetSendControl() == HDLC_CONTROL.SNRM && frame.GetRecvControl() == HDLC_CONTROL.UA)
                {
                    IsHdlcConnected = true;
                }
                if (frame.GetSendControl() == HDLC_CONTROL.DISC && frame.GetRecvControl() == HDLC_CONTROL.UA)
                {
                    IsHdlcConnected = false;
                }
                if (frame.GetSendControl() == HDLC_CONTROL.DISC && frame.GetRecvControl() == HDLC_CONTROL.DM)
                {
                    IsHdlcConnected = false;
                }
                // Both sequence numbers come from the exchanged frame, so the next frame continues
                // the numbering.
                _sssHdlcSequenceNext = frame.GetNextSSeq();
                _rrrHdlcSequenceNext = frame.GetNextRSeq();

                // While the reply says more segments follow, an empty RR with the current
                // sequences requests the next one. Each reply is stored in _frames for reassembly,
                // and only the receive sequence is advanced.
                bool isLastSegment = frame.IsLastSegmentReceived();
                // Get all HDLC frames (response can be segmented so need to 'Request Next' until complete
                for (int n = 0; n < MaxRequestNextCount && !isLastSegment; n++)
                {
                    var frameNext = new FrameHDLC();
                    _frames.Add(frameNext);

                    frameNext.SetSend(_clientAddress, _serverAddress, HDLC_CONTROL.RR, _rrrHdlcSequenceNext, _sssHdlcSequenceNext, 
                                      true, true, new ByteBuffer());
                    Log("HDLC.SEND", frameNext.SendHdlcAsString, false);

                    CommunicationPort.Write(frameNext.GetSendBytes().ToByteArray());

                    frameNext.SetRecv(ReceiveData());
                    Log("HDLC.RECEIVED", frameNext.RecvHdlcAsString, false);

                    isLastSegment = frameNext.IsLastSegmentReceived();
                    _rrrHdlcSequenceNext = frameNext.GetNextRSeq();
                }
            }
            _framesToSend.Clear(); // All frames sent succesfully
        }
        
        protected static void Log(string section, string text, bool includeTimeStamp)
        {
            CommunicationLogManager.Log(section, text, includeTimeStamp);
        }
    } // TransportProtocolHDLC class definition
} // TransportProtocol namespace definition
