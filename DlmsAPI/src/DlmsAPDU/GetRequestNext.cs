/*
 * Reads and writes a get-request-next, which asks for a block of a multi-block response by its
 * number. Parse starts after the tag and subtype bytes. ConvertToByteRepresentation writes the
 * header, subtype 2, the invoke id and the block number.
 */
using CosemDlmsUtilities.CosemTypes;

using System;
using System.Xml.Serialization;


namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class GetRequestNext : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.getRequest;
        internal const int SubType = 2;

        [XmlElement(Order = 1)]
        public byte InvokeIdAndPriority;

        public PDU Tag => _tag;

        [XmlElement(Order = 2)]
        public UInt32 BlockNumber { get; set; }

        public void Parse(ByteBuffer byteRepresentation)
        {
            InvokeIdAndPriority = byteRepresentation.ParseUInt8();
            // The block number always takes exactly four bytes after the invoke id.
            BlockNumber = byteRepresentation.ParseUInt32();
        }

        public byte[] ConvertToByteRepresentation()
        {
            ByteBuffer GetRequestNextByteArray = GetRequest.GetHeader();
            GetRequestNextByteArray.AddUInt8(SubType);
            GetRequestNextByteArray.AddUInt8(InvokeIdAndPriority);
            GetRequestNextByteArray.AddUInt32(BlockNumber);
            return GetRequestNextByteArray.ToArray();
        }
    }
}
