using System.Xml.Serialization;

using CosemDlmsUtilities.CosemTypes;


namespace DlmsAPI.DlmsAPDU
{
    /// <summary>
    /// Service-specific globally ciphered APDU (glo-get-request and the like): its glo_ tag and
    /// the ciphered content (security control, invocation counter, ciphertext and tag), which
    /// only the keys can read.
    /// </summary>
    [XmlRoot(IsNullable = true)]
    public class GloCiphering : IDlmsApdu
    {
        [XmlElement(Order = 1)]
        public PDU Tag { get; set; }

        [XmlElement(Order = 2, DataType = "hexBinary", IsNullable = false)]
        public byte[] CipheredContent { get; set; }

        /// <summary>
        /// Takes the tag as it comes, then one length-prefixed octet string.
        /// </summary>
        public void Parse(ByteBuffer byteRepresentation)
        {
            Tag = (PDU)byteRepresentation.ParseUInt8();
            CipheredContent = byteRepresentation.ParseData(true).ToByteArray();
        }

        public byte[] ConvertToByteRepresentation()
        {
            ByteBuffer GloCipheringByteArray = new ByteBuffer();
            GloCipheringByteArray.AddUInt8((byte)Tag);
            GloCipheringByteArray.AddLength8182(CipheredContent.Length);
            GloCipheringByteArray.AddRange(CipheredContent);

            return GloCipheringByteArray.ToByteArray();
        }
    }
}
