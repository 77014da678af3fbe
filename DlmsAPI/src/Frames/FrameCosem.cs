/*
 * COSEM-level frame that adds PDU type and invoke-id-and-priority tracking to Frame, plus global
 * ciphering of requests and replies. Requests enter through set or setDeprecated, which can
 * decrypt a glo request, and parseSend then reads the first plain byte as the PDU type. getSend
 * wraps get, set and action requests in their glo tag when a Ciphering object is given. setRecv
 * unwraps and decrypts ciphered replies, handing the meter system title and invocation counter to
 * that object. ToXml adds PDU types and invoke ids as attributes, and FromXml reads the invoke ids
 * back.
 */
using CosemDlmsUtilities.CosemTypes;
using CosemDlmsUtilities;
using System;
using System.Collections.Generic;
using System.Xml;


namespace DlmsAPI.Frames
{
    /// <summary>
    /// Because IFrame is listed again, calls through IFrame reach the new ToXml below rather than
    /// Frame.ToXml.
    /// </summary>
    public class FrameCosem : Frame, IFrame
    {
        public PDU cosemTypeSend;
        public PDU cosemTypeRecv;
        protected byte invokeIdAndPrioritySend;
        protected byte invokeIdAndPriorityRecv;

        public CosemDlmsUtilities.CosemMember eventNotificationObject;
        public CosemDlmsUtilities.CosemTypes.ByteBuffer eventNotificationData;

        public uint dataNotificationLongInvokeIdAndPriority;
        public CosemDlmsUtilities.CosemTypes.OctetString dataNotificationDateTime;
        public CosemDlmsUtilities.CosemTypes.ByteBuffer dataNotificationBody;

        /// <summary>
        /// Only counted by ToXml, and clear resets both lists to null.
        /// </summary>
        private List<CosemDlmsUtilities.CosemMember> objectsToSend;
        private List<Selective> selectiveAccessDescriptorsToSend;

        protected void parseInvokeIdAndPrioritySend()
        {
            invokeIdAndPrioritySend = sendBytes.ParseUInt8();
        }

        protected void parseInvokeIdAndPriorityRecv()
        {
            invokeIdAndPriorityRecv = receivedBytes.ParseUInt8();
        }

        protected void prepareInvokeIdAndPrioritySend()
        {
            // Zero means no value has been set, so the default 0xC1 is written and kept for later
            // ToXml output.
            if (invokeIdAndPrioritySend == 0)
                invokeIdAndPrioritySend = (byte)0xC1;
            sendBytes.Add(invokeIdAndPrioritySend);
        }

        public FrameCosem()
        {
            clearWithBuffers();
        }

        protected void clear()
        {
            objectsToSend = null;
            selectiveAccessDescriptorsToSend = null;
            cosemTypeSend = PDU.none;
            cosemTypeRecv = PDU.none;
            invokeIdAndPrioritySend = 0;
            invokeIdAndPriorityRecv = 0;
        }

        /// <summary>
        /// clear resets only the parsed fields; this also empties both byte buffers.
        /// </summary>
        protected void clearWithBuffers()
        {
            clear();
            sendBytes.Clear();
            receivedBytes.Clear();
        }

        public void setDeprecated(ByteBuffer send, ByteBuffer recv, Ciphering ciphering)
        {
            clear();

            // Only these four ciphered request tags are unwrapped; any other first byte is taken
            // as a plain request.
            if (send[0] == (byte)PDU.glo_actionRequest ||
                send[0] == (byte)PDU.glo_getRequest ||
                send[0] == (byte)PDU.glo_setRequest ||
                send[0] == (byte)PDU.glo_readRequest)
            {
                // The fields are read in order: tag, length, one byte, a 4-byte invocation
                // counter, then the ciphered data.
                send.ParseUInt8();  // general global cipher.
                send.ParseLength8182();
                send.ParseUInt8();
                uint invocationCounter = send.ParseUInt32();
                ByteBuffer encryptedData = send.ParseData(false, 0);

                // Without ciphering the whole original buffer is kept, still ciphered.
                sendBytes = ciphering == null ? send.Clone() : ciphering.DecryptSendWithSystemTitle(encryptedData, invocationCounter);
            }
            else
            {
                sendBytes = send.Clone();
            }

            // Reads the PDU type from the first byte of the kept or decrypted request.
            parseSend();
        }

        /// <summary>
        /// Takes a plain request to send, without a reply and without ciphering.
        /// </summary>
        public void setDeprecated(ByteBuffer send)
        {
            setDeprecated(send, null, null);
        }

        public void set(IFrame f)
        {
            // Earlier PDU types and invoke ids are dropped before the copy, so only the new
            // request bytes decide cosemTypeSend.
            clearWithBuffers();
            base.Set(f);
            parseSend();
        }

        public ByteBuffer getSend(Ciphering ciphering)
        {
            // Only plain get, set and action requests have a glo tag here; other types, or a null
            // ciphering, send the stored bytes unchanged.
            PDU pduForSend = PDU.none;
            if (cosemTypeSend == PDU.getRequest)
                pduForSend = PDU.glo_getRequest;
            if (cosemTypeSend == PDU.setRequest)
                pduForSend = PDU.glo_setRequest;
            if (cosemTypeSend == PDU.actionRequest)
                pduForSend = PDU.glo_actionRequest;

            if (pduForSend != PDU.none && ciphering != null)
            {
                ByteBuffer pdu = sendBytes.Clone();

                pdu = ciphering.Encrypt(pdu.Clone());

                // Wrapped form: glo tag, then the ciphertext length written by AddLength8182, then
                // the ciphertext. For example, 20 ciphertext bytes give the tag, a length of 20,
                // and those 20 bytes.
                ByteBuffer wrappedPdu = new ByteBuffer();
                wrappedPdu.AddUInt8((byte)pduForSend);
                wrappedPdu.AddLength8182(pdu.Count);
                wrappedPdu.AddRange(pdu);

                return wrappedPdu;
            }

            return sendBytes.Clone();
        }

        public virtual void setRecv(ByteBuffer recv, Ciphering ciphering)
        {
            // Each of these tags marks a ciphered reply; after the tag, the layout follows the
            // request layout in setDeprecated, with system-title fields added for the dedicated
            // and general-glo forms.
            if (recv[0] == (byte)PDU.glo_initiateResponse ||
                recv[0] == (byte)PDU.glo_actionResponse ||
                recv[0] == (byte)PDU.glo_setResponse ||
                recv[0] == (byte)PDU.glo_getResponse ||
                recv[0] == (byte)PDU.glo_readResponse ||
                recv[0] == (byte)PDU.general_glo_ciphering ||
                recv[0] == (byte)PDU.ge_dedMessage ||
                recv[0] == (byte)PDU.glo_get_or_read_dedicatedResponse)
            {
                recv.ParseUInt8();  // general global cipher.

                // The indexer is absolute, so this still checks the tag.
                if (recv[0] == (byte)PDU.glo_get_or_read_dedicatedResponse)
                {
                    ByteBuffer meterSystemTitle = new ByteBuffer();
                    // The dedicated form carries a fixed 8-byte system title right after the tag.
                    // It is consumed even without ciphering so that the following fields line up.
                    for (int i = 0; i < 8; i++)
                        meterSystemTitle.AddUInt8(recv.ParseUInt8());
                    if (ciphering != null)
                        ciphering.SetMeterName(meterSystemTitle);
                }

                // general-glo-ciphering gives the sender's system title ahead of the ciphered content.
                if (recv[0] == (byte)PDU.general_glo_ciphering)
                    ciphering.SetMeterName(recv.ParseData(true));

                recv.ParseLength8182();
                recv.ParseUInt8();
                uint invocationCounter = recv.ParseUInt32();
                ByteBuffer encryptedData = recv.ParseData(false, 0);


                // The two counter setters are picked by the tag: dedicated replies start a new
                // counter sequence.
                if (recv[0] != (byte)PDU.glo_get_or_read_dedicatedResponse && recv[0] != (byte)PDU.ge_dedMessage)
                    ciphering.SetConsecutiveInvocationCounterReceived(invocationCounter);
                else
                    ciphering.SetFirstInvocationCounterReceived(invocationCounter);

                // Replaces the received bytes with the plaintext, so receivedBytes and the recv
                // XML element hold the decrypted reply.
                receivedBytes = ciphering.Decrypt(encryptedData);
            }
            else
            {
                receivedBytes = recv.Clone();
            }
        }

        public new XmlDocument ToXml()
        {
            XmlDocument doc = base.ToXml();

            XmlElement root_node = (XmlElement)doc.SelectSingleNode("frame");
            XmlElement send_node = (XmlElement)root_node.SelectSingleNode("send");
            XmlElement recv_node = (XmlElement)root_node.SelectSingleNode("recv");

            // Enum names describe the PDU types, and invoke ids are written as two hex digits; for
            // example, 0xC1 becomes "C1", which is the form FromXml parses.
            send_node.SetAttribute("cosem-type", cosemTypeSend.ToString());
            recv_node.SetAttribute("cosem-type", cosemTypeRecv.ToString());
            send_node.SetAttribute("invoke-id-and-priority", invokeIdAndPrioritySend.ToString("X2"));
            recv_node.SetAttribute("invoke-id-and-priority", invokeIdAndPriorityRecv.ToString("X2"));

            // One empty cosem_object element is appended per entry of the longer of the two lists,
            // with a null list counting as zero; "*" selects the frame root.
            int numberOfElements = 0;
            if ((objectsToSend != null) && (objectsToSend.Count > numberOfElements))
                numberOfElements = objectsToSend.Count;
            if ((selectiveAccessDescriptorsToSend != null) && (selectiveAccessDescriptorsToSend.Count > numberOfElements))
                numberOfElements = selectiveAccessDescriptorsToSend.Count;
            for (int i = 0; i < numberOfElements; i++)
            {
                XmlElement el_node = doc.CreateElement("cosem_object");

                doc.SelectSingleNode("*").AppendChild(el_node);
            }

            return doc;
        }

        public new void FromXml(XmlDocument doc)
        {
            // Resets everything first, so fields absent from the XML end up at their defaults,
            // such as PDU none and invoke id 0.
            clearWithBuffers();
            base.FromXml(doc);

            XmlNode frame = doc.SelectSingleNode("frame");

            XmlElement send_node = (XmlElement)frame.SelectSingleNode("send");
            if (send_node != null)
            {
                // A missing attribute gives an empty string, and a value above FF does not fit a
                // byte; either case throws here and leaves the id at 0.
                try
                {
                    invokeIdAndPrioritySend = Convert.ToByte(send_node.GetAttribute("invoke-id-and-priority"), 16);
                }
                catch { }
            }

            XmlElement recv_node = (XmlElement)frame.SelectSingleNode("recv");
            if (recv_node != null)
            {
                try
                {
                    invokeIdAndPriorityRecv = Convert.ToByte(recv_node.GetAttribute("invoke-id-and-priority"), 16);
                }
                catch { }
            }
        }

        public static List<IFrame> IFrameToCosemForDebug(List<IFrame> frames)
        {
            List<IFrame> res = new List<IFrame>();

            // Each frame is converted on its own; when set throws, the original frame is kept, so
            // the result has one entry per input frame in the same order.
            for (int i = 0; i < frames.Count; i++)
            {
                FrameCosem newFrame = new FrameCosem();
                try
                {
                    newFrame.set(frames[i]);
                    res.Add(newFrame);
                }
                catch (Exception)
                {
                    res.Add(frames[i]);
                }
            }

            return res;
        }

        private void parseSend()
        {
            try
            {
                // Consumes the first byte of sendBytes. On an empty or unreadable buffer the
                // exception is swallowed and cosemTypeSend stays at the PDU.none set by clear.
                cosemTypeSend = (PDU)sendBytes.ParseUInt8();
            }
            catch (Exception)
            { }
        }
    }
}
