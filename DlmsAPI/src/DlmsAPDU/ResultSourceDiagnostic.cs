/*
 * Reads a result-source-diagnostic block to find an acse-service-user code. Parse checks a fixed
 * sequence of bytes: the 0xA1 tag, a length byte, then 0x02, then a byte that must equal 1. Only
 * when all of these match does it read the next byte as the code. On any mismatch it returns
 * early, which leaves ACSEServiceUser null and stops the buffer right after the byte that did not
 * match.
 */
using CosemDlmsUtilities.CosemTypes;
using System;
using System.Xml.Serialization;

namespace DlmsAPI.DlmsAPDU
{

    /**
     * Class representing A-ResultSourceDiagnostic message
     */
    [XmlRoot(IsNullable = true)]
    public class ResultSourceDiagnostic : IDlmsApdu
    {
        private static readonly PDU _tag;
        public PDU Tag { get { return _tag; } }

        [XmlElement(Order = 1)]
        public DlmsAPI.Exceptions.CosemProtocolAssociationException.ACSE_SERVICE_USER? ACSEServiceUser;

        /// <summary>
        /// Follows the XmlSerializer ShouldSerialize pattern, so a null code is left out of the
        /// XML.
        /// </summary>
        public bool ShouldSerializeACSEServiceUser()
        {
            return ACSEServiceUser != null;
        }

        public void Parse(ByteBuffer byteRepresentation)
        {
            byte tag = byteRepresentation.ParseUInt8();
            if (tag != 161)
            {//0xA1
                return;
            }
            byte fieldLength = byteRepresentation.ParseUInt8();
            //Sprawdzanie, czy zawsze występuje identyfikator 0x02
            byte fieldId = byteRepresentation.ParseUInt8();
            if (2 != fieldId)
            {
                return;
            }
            // This byte must be 1, or nothing more is read.
            ushort source = byteRepresentation.ParseUInt8();
            //acse-service-user [1] IMPLICIT INTEGER
            if (0x01 == source)
            {
                ACSEServiceUser = (DlmsAPI.Exceptions.CosemProtocolAssociationException.ACSE_SERVICE_USER)byteRepresentation.ParseUInt8();
            }
        }

        public byte[] ConvertToByteRepresentation()
        {
            throw new NotImplementedException(ToString() + ".ConvertToByteRepresentation()");
        }
    }
}
