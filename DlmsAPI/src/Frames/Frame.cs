/*
 * Base frame that holds the bytes sent and received in one exchange plus the frames it was built
 * from, and converts to and from an XML "frame" element. Parent frames are written recursively
 * under src_frames, so a tree of frames becomes nested XML. The static ToXml(List) puts several
 * frames under one "frames" root.
 */
using CosemDlmsUtilities.CosemTypes;
using System.Collections.Generic;
using System.Xml;


namespace DlmsAPI.Frames
{
    public class Frame: IFrame
    {
        protected ByteBuffer sendBytes;
        protected ByteBuffer receivedBytes;
        protected List<IFrame> framesParent;

        public Frame()
        {
            sendBytes     = new ByteBuffer();
            receivedBytes = new ByteBuffer();
            framesParent  = new List<IFrame>();
        }

        /// <summary>
        /// Takes clones of the other frame's byte buffers but shares its parent list object, and
        /// always returns 0.
        /// </summary>
        public int Set(IFrame frame)
        {
            sendBytes    = frame.GetSendBytes();
            receivedBytes = frame.GetReceivedBytes();
            framesParent = frame.GetParentFrames();

            return 0;
        }

        public ByteBuffer GetSendBytes()
        {
            return sendBytes.Clone();
        }

        public ByteBuffer GetReceivedBytes()
        {
            return receivedBytes.Clone();
        }

        /// <summary>
        /// Returns the stored list itself, so entries a caller adds show up in this frame's XML.
        /// </summary>
        public List<IFrame> GetParentFrames()
        {
            return framesParent;
        }

        public void FromXml(XmlDocument doc)
        {
            // The document root must be named frame; otherwise frameNode is null and the next call
            // throws NullReferenceException. A missing send or recv child leaves that buffer
            // unchanged.
            XmlNode frameNode = doc.SelectSingleNode("frame");
            XmlNode sendNode  = frameNode.SelectSingleNode("send");
            if (sendNode != null)
            {
                sendBytes.FromString(sendNode.InnerText);
            }
            XmlNode recvNode = frameNode.SelectSingleNode("recv");
            if (recvNode != null)
            {
                receivedBytes.FromString(recvNode.InnerText);
            }

        }

        public XmlDocument ToXml()
        {
            XmlDocument doc  = new XmlDocument();
            XmlElement  root = doc.CreateElement("frame");
            // When _debug is false, only empty send and recv elements are written.
            if (_debug)
            {
                root.AppendChild(sendBytes.ToXml(doc, "send"));
                root.AppendChild(receivedBytes.ToXml(doc,  "recv"));
            }
            else
            {
                root.AppendChild(doc.CreateElement("send"));
                root.AppendChild(doc.CreateElement("recv"));
            }

            if (framesParent.Count > 0)
            {
                XmlElement src_frames = doc.CreateElement("src_frames");
                src_frames.SetAttribute("items", framesParent.Count.ToString());
                for (int i = 0; i < framesParent.Count; i++)
                {
                    // Each parent builds its own document, so its node must be imported before it
                    // can be appended here.
                    XmlNode parentFrameNode = framesParent[i].ToXml().SelectSingleNode("frame");   // Parent already is "frame".
                    src_frames.AppendChild(doc.ImportNode(parentFrameNode, true));
                }
                root.AppendChild(src_frames);                
            }

            doc.AppendChild(root);

            return doc;
        }

        public static XmlDocument ToXml(List<IFrame> frames)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("frames");
            doc.AppendChild(root);

            for (int i = 0; i < frames.Count; i++)
            {
                XmlNode nd_frame = frames[i].ToXml().SelectSingleNode("frame");   // Parent already is "frame".
                root.AppendChild(doc.ImportNode(nd_frame, true));
            }

            return doc;
        }

        public override string ToString()
        {
            // Returns a formatted not-implemented message instead of any frame content.
            return string.Format(Properties.Messages.msgNotImplemented, "Frame.ToString()");
        }

        private bool _debug = true;
    }
}
