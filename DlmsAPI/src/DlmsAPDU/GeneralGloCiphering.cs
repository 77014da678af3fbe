/*
 * Reads and writes a general-glo-ciphering APDU, which wraps an already-ciphered service together
 * with a system title. Both fields are byte strings with a length prefix. Parse checks the tag,
 * then reads the system title and then the ciphered service, and ConvertToByteRepresentation
 * writes them back in the same order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using DlmsAPI.Exceptions;

using CosemDlmsUtilities.CosemTypes;


namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class GeneralGloCiphering : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.general_glo_ciphering;
        public PDU Tag => _tag;

        [XmlElement(Order = 1, DataType = "hexBinary", IsNullable = false)]
        public byte[] SystemTitle { get; set; }
        [XmlElement(Order = 2, DataType = "hexBinary", IsNullable = false)]
        public byte[] CipheredService { get; set; }

        public void Parse(ByteBuffer byteRepresentation)
        {
            byte pduType = byteRepresentation.ParseUInt8();
            if ((byte)Tag != pduType) throw new InvalidEnumArgumentException("Invalid PDU type: " + pduType.ToString());

            // Both fields are read with ParseData(true), and the resulting bytes are stored as
            // they are, with no further decoding.
            SystemTitle = byteRepresentation.ParseData(true).ToByteArray();
            CipheredService = byteRepresentation.ParseData(true
            ).ToByteArray();
        }

        public byte[] ConvertToByteRepresentation()
        {
            ByteBuffer GeneralGloCipheringByteArray = new ByteBuffer();
            GeneralGloCipheringByteArray.AddUInt8((byte)Tag);

            // Each field is written as a length from AddLength8182 followed by its bytes; a null
            // field becomes a single zero byte in place of both length and content.
            if (SystemTitle != null)
            {
                GeneralGloCipheringByteArray.AddLength8182(SystemTitle.Length);
                GeneralGloCipheringByteArray.AddRange(SystemTitle);
            }
            else
            {
                GeneralGloCipheringByteArray.AddUInt8(0);
            }

            if (CipheredService != null)
            {
                GeneralGloCipheringByteArray.AddLength8182(CipheredService.Length);
                GeneralGloCipheringByteArray.AddRange(CipheredService);
            }
            else
            {
                GeneralGloCipheringByteArray.AddUInt8(0);
            }

            return GeneralGloCipheringByteArray.ToByteArray();
        }
    }
}
