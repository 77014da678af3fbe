/*
 * Decodes and encodes the set-response-normal message, which carries an invoke-id byte and one
 * data-access-result byte. Parse expects the tag and subtype to be consumed already.
 * ConvertToByteRepresentation writes the header, then subtype 0x01, then both fields.
 */
using CosemDlmsUtilities.CosemTypes;
using System.Xml.Serialization;

namespace DlmsAPI.DlmsAPDU
{

    /**
     * Class representing SetResponseNormal message
     */
    [XmlRoot(IsNullable = true)]
    public class SetResponseNormal : IDlmsApdu
    {

        internal const int SubType = 0x01;//Normal

        private static readonly PDU _tag = PDU.setResponse;
        public PDU Tag { get { return _tag; } }

        [XmlElement(Order = 1)]
        public byte InvokeIdAndPriority;

        [XmlElement(Order = 2)]
        public DataAccessResult DataAccessResult;


        public void Parse(ByteBuffer byteRepresentation)
        {
            this.InvokeIdAndPriority = byteRepresentation.ParseUInt8();
            // A result byte with no named member is cast without error and stays an unnamed
            // DataAccessResult value.
            this.DataAccessResult = (DataAccessResult)byteRepresentation.ParseUInt8();
        }

        public byte[] ConvertToByteRepresentation()
        {
            ByteBuffer byteRepresentation = SetResponse.GetHeader();
            byteRepresentation.AddUInt8(SubType);
            byteRepresentation.AddUInt8(InvokeIdAndPriority);
            byteRepresentation.AddUInt8((byte)this.DataAccessResult);

            return byteRepresentation.ToArray();
        }
    }
}
