/*
 * Contract for a transport frame that holds its sent and received bytes and converts to and from
 * an XmlDocument.
 */
using System.Collections.Generic;
using System.Xml;
using CosemDlmsUtilities.CosemTypes;

namespace DlmsAPI.Frames
{
    public interface IFrame
    {
        int Set(IFrame frame);

        ByteBuffer GetSendBytes();
        ByteBuffer GetReceivedBytes();
        void FromXml(XmlDocument doc);
        XmlDocument ToXml();
        List<IFrame> GetParentFrames();
    }
}
