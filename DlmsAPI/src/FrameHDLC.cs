/*
 * Pairs two HDLC objects, one for the frame sent and one for the frame received, on top of the raw
 * sendBytes and receivedBytes kept by the base Frame. SetSend builds and serializes an outgoing
 * frame and clears the received side. SetRecv then parses the answer into that received side.
 * Set(IFrame) rebuilds both sides from another frame's raw bytes. The sequence helpers derive the
 * next counters modulo 8 from that last exchange. Negotiation sizes stored by
 * SetNegotiationParameters are attached only when an SNRM is sent, and the UA reply's values come
 * back through GetNegotiatedParameters.
 */
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Frames;
using DlmsAPI.Structures;
using System.Collections.Generic;
using System.Xml;

namespace DlmsAPI
{
    public class FrameHDLC : Frame, IFrame
    {
        HDLC _sendHDLC;
        HDLC _receivedHDLC;
        /// <summary>
        /// Stays null until SetNegotiationParameters runs, so an SNRM sent before that carries no
        /// negotiation parameters.
        /// </summary>
        HdlcNegotiationParameters _parametersToNegotiate;

        /// <summary>
        /// Both properties need the matching HDLC object to exist; SetSend or Set(IFrame) creates
        /// both, and SetRecv creates the received one.
        /// </summary>
        public string SendHdlcAsString { get { return (_sendHDLC.ToString()); } }
        public string RecvHdlcAsString { get { return (_receivedHDLC.ToString()); } }

        /// <summary>
        /// Prepare the frame for sending
        /// </summary>
        /// <param name="srcAddress">Source address</param>
        /// <param name="destAddress">Dest address</param>
        /// <param name="control">HDLC control field</param>
        /// <param name="RSeq">Receive sequence number</param>
        /// <param name="SSeq">Send sequence number</param>
        /// <param name="PF">Poll-Final bit</param>
        /// <param name="lastSegment">This is the last segment in stream</param>
        /// <param name="data">Data bytes</param>
        /// <returns>0 if OK</returns>
        public int SetSend(uint srcAddress, uint destAddress, HDLC_CONTROL control, int RSeq, int SSeq, bool PF, bool lastSegment, ByteBuffer data)
        {
            int result = 0;
            _sendHDLC = new HDLC();
            // Only SNRM takes the stored negotiation parameters; every other control type is built
            // without them.
            if (control == HDLC_CONTROL.SNRM)
            {
                _sendHDLC.NegotiationParameters = _parametersToNegotiate;
            }
            _sendHDLC.Set(srcAddress, destAddress, control, RSeq, SSeq, PF, lastSegment, data);
            // Prepare throws when the bytes it writes do not match the length it computed first;
            // sendBytes is then left unassigned and 1 is returned.
            try
            {
                sendBytes = _sendHDLC.Prepare();
            }
            catch (System.Exception)
            {
                result = 1;
            }
            // A new empty received frame means this send is not paired with the reply to an
            // earlier request; SetRecv fills this object instead of creating one.
            _receivedHDLC = new HDLC(); // No received frame

            return result;
        }

        /// <summary>
        /// Parse HDLC received frame
        /// </summary>
        /// <param name="recvBuffer">Received bytes</param>
        /// <returns>0 if OK</returns>
        public int SetRecv(ByteBuffer recvBuffer)
        {

            // The raw bytes are kept as a clone taken before parsing, because HDLC.Set reads
            // through recvBuffer. Any TransportProtocolException from the parse is not caught
            // here, so the 0 below is returned only on success.
            receivedBytes = recvBuffer.Clone();
            if (_receivedHDLC == null)
            {
                _receivedHDLC = new HDLC();
            }
            _receivedHDLC.Set(recvBuffer);
            return 0;
        }
		
		public int Set(IFrame frame)
        {
            // Both HDLC objects are replaced even when the base copy fails, so no stale decode
            // survives.
            int result = base.Set(frame); // Copy bytes

            _sendHDLC = new HDLC();
            _receivedHDLC = new HDLC();

            if (result != 0)
            {
                return result;
            }

            // Each direction is parsed in its own try, so a bad received frame does not stop the
            // send frame from being decoded; the result is 1 if either parse fails.
            try
            {
                // If frame has not been set, it will produce an exception.
                _sendHDLC.Set(sendBytes);
            }
            catch
            {
                result = 1;
            }
            try
            {
                // If frame has not been set, it will produce an exception.
                _receivedHDLC.Set(receivedBytes);
            }
            catch
            {
                result = 1;
            }

            return result;
        }

        public bool IsLastSegmentReceived()
        {
            return _receivedHDLC.IsLastSegment();
        }

        public int GetNextSSeq()
        {
            if (_sendHDLC.GetControl() == HDLC_CONTROL.I)
            {
                return ((_sendHDLC.GetSSeq() + 1) % 8);
            }
            else
            {
                return (0);
            }
        }

        public int GetNextRSeq()
        {
            if (_sendHDLC.GetControl() == HDLC_CONTROL.I || _sendHDLC.GetControl() == HDLC_CONTROL.RR)
            {
                return ((_receivedHDLC.GetSSeq() + 1) % 8);
            }
            else
            {
                return (0);
            }
        }

        public HDLC_CONTROL GetSendControl()
        {
            return (_sendHDLC.GetControl());
        }

        public HDLC_CONTROL GetRecvControl()
        {
            return (_receivedHDLC.GetControl());
        }

        public ByteBuffer GetReceivedData()
        {
            return (_receivedHDLC.GetData());
        }

        /// <summary>
        /// Concatenates the data fields in list order, which joins the segments of one response.
        /// </summary>
        public static ByteBuffer GetReceivedData(List<FrameHDLC> recvFrames)
        {
            ByteBuffer result = new ByteBuffer();

            for (int i = 0; i < recvFrames.Count; i++)
            {
                result.AddRange(recvFrames[i].GetReceivedData());
            }

            return result;
        }

        /// <summary>
        /// Hides the base ToXml. It expects the base document to have a "frame" node with "send"
        /// and "recv" children, and adds HDLC attributes to each side that exists.
        /// </summary>
        public new XmlDocument ToXml()
        {
            XmlDocument xmlDoc = base.ToXml();
            XmlNode frameNode;

            if (_sendHDLC != null)
            {
                frameNode = xmlDoc.SelectSingleNode("frame");
                _sendHDLC.AddXmlElement((XmlElement)frameNode.SelectSingleNode("send"));
            }
            if (_receivedHDLC != null)
            {
                frameNode = xmlDoc.SelectSingleNode("frame");
                _receivedHDLC.AddXmlElement((XmlElement)frameNode.SelectSingleNode("recv"));
            }
            return (xmlDoc);
        }

        public override string ToString()
        {
            // A side that is null prints as empty text around the separator.
            return ((_sendHDLC?.ToString()) + " | " + (_receivedHDLC?.ToString()));
        }

        public static List<IFrame> IFrameToHdlcForDebug(List<IFrame> frames)
        {
            List<IFrame> framesHDLC = new List<IFrame>();
            FrameHDLC frameHDLC;

            for (int i = 0; i < frames.Count; i++)
            {
                frameHDLC = new FrameHDLC();
                // A frame that fails to decode is kept in its original form, so the output has the
                // same count and order as the input.
                framesHDLC.Add(frameHDLC.Set(frames[i]) == 0 ? frameHDLC : frames[i]);
            }

            return (framesHDLC);
        }

        /// <summary>
        /// Unlike IFrameToHdlcForDebug, frames that fail to parse or convert are dropped here. LLC
        /// bytes are removed from both directions before the payloads are given to a FrameCosem
        /// with a new default Ciphering.
        /// </summary>
        public static List<IFrame> IFrameToHdlcCosemForDebug(List<IFrame> frames)
        {
            List<IFrame> framesHDLC = new List<IFrame>();
            FrameHDLC frameHDLC;
            FrameCosem frameCosemHDLC;
            ByteBuffer dataToSend;
            ByteBuffer dataReceived;

            for (int i = 0; i < frames.Count; i++)
            {
                frameHDLC = new FrameHDLC();
                if (frameHDLC.Set(frames[i]) == 0)
                {
                    try
                    {
                        frameCosemHDLC = new FrameCosem();

                        dataToSend = frameHDLC._sendHDLC.GetData();
                        dataToSend.RemoveLLC(); // Remove LLC from send data
                        dataReceived = frameHDLC._receivedHDLC.GetData();
                        dataReceived.RemoveLLC(); // Remove LLC from received data

                        frameCosemHDLC.setDeprecated(dataToSend, dataReceived, new Ciphering());
                        framesHDLC.Add(frameCosemHDLC);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }

            return (framesHDLC);
        }

        /// <summary>
        /// Null unless the received frame was a UA with a non-empty information field.
        /// </summary>
        public HdlcNegotiationParameters GetNegotiatedParameters()
        {
            return _receivedHDLC.NegotiationParameters;
        }

        /// <summary>
        /// The size to send is stored as MaxInfoFieldSizeToTransmit and the size to receive as
        /// MaxInfoFieldSizeToReceive.
        /// </summary>
        public void SetNegotiationParameters(ushort maxInfoFieldSizeToSend, ushort maxInfoFieldSizeToReceive)
        {
            _parametersToNegotiate = new HdlcNegotiationParameters();
            _parametersToNegotiate.MaxInfoFieldSizeToTransmit = maxInfoFieldSizeToSend;
            _parametersToNegotiate.MaxInfoFieldSizeToReceive = maxInfoFieldSizeToReceive;
        }
    }
}
