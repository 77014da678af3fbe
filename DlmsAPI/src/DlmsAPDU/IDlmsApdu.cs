/*
 * Contract for an APDU that parses itself from a ByteBuffer and encodes itself back to bytes.
 */
using System.Xml.Serialization;
using CosemDlmsUtilities.CosemTypes;

namespace DlmsAPI.DlmsAPDU;

/// <summary>
/// XmlInclude lets XmlSerializer handle these concrete types when it serializes through this
/// interface.
/// </summary>
[XmlInclude(typeof(GetResponse))]
[XmlInclude(typeof(GetResponseNormal))]
[XmlRoot(IsNullable = false)]
public interface IDlmsApdu
{
    PDU Tag { get; }

    void Parse(ByteBuffer byteRepresentation);
    byte[] ConvertToByteRepresentation();
}
