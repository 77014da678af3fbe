/*
 * Decodes the DLMS initiate-response APDU, giving the negotiated version, conformance block,
 * server maximum receive PDU size and VaaName. Only decoding is supported, since
 * ConvertToByteRepresentation throws. The ShouldSerialize methods let XmlSerializer omit fields
 * that are null.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Exceptions;
using static DlmsAPI.DlmsAPDU.InitiateRequest;
using DlmsAPI.Properties;

namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class InitiateResponse : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.initiateResponse;

        [XmlElement(Order = 1)]
        public byte? NegotiatedDlmsVersionNumber;

        [XmlElement(Order = 2)]
        public CONFORMANCE_BLOCK? NegotiatedConformance;

        [XmlElement(Order = 3)]
        public ushort? ServerMaxReceivePduSize;

        [XmlElement(Order = 4)]
        public ushort? VaaName;

        public bool ShouldSerializeNegotiatedDlmsVersionNumber() { return NegotiatedDlmsVersionNumber != null; }
        public bool ShouldSerializeNegotiatedConformance() { return NegotiatedConformance != null; }
        public bool ShouldSerializeServerMaxReceivePduSize() { return ServerMaxReceivePduSize != null; }
        public bool ShouldSerializeVaaName() { return VaaName != null; }

        public PDU Tag { get { return _tag; } }

        /// <summary>
        /// Wypełnia pola komunikatu na podstawie bufora z bajtami odebranymi od liczniika
        /// </summary>
        public void Parse(ByteBuffer byteRepresentation)
        {
            var pduType = byteRepresentation.ParseUInt8();
            if (Tag != (PDU)pduType)
                throw new InvalidEnumArgumentException("Invalid PDU type: " + pduType);

            // The byte after the tag is read and not kept; the variable is reused later while the
            // conformance marker is parsed.
            var constant = byteRepresentation.ParseUInt8();
            NegotiatedDlmsVersionNumber = byteRepresentation.ParseUInt8();

            // Conformance defaults to None, so after Parse it is never null even when no block is
            // present.
            NegotiatedConformance = CONFORMANCE_BLOCK.None;
            // Both 5F 1F 04 and 5F 04 are accepted before the 32-bit value. If the first byte is
            // not 0x5F, it is still consumed and conformance stays None.
            if (byteRepresentation.ParseUInt8() == 0x5F)
            {
                constant = byteRepresentation.ParseUInt8();
                if (constant == 0x1F)
                {
                    constant = byteRepresentation.ParseUInt8(); // dlms 9.06
                }

                if (constant == 0x04)
                {
                    NegotiatedConformance = (CONFORMANCE_BLOCK)byteRepresentation.ParseUInt32();
                }
            }

            ServerMaxReceivePduSize = byteRepresentation.ParseUInt16();
            // VaaName is built big-endian, with the first byte moved into the high half. For
            // example, 00 07 becomes 0x0000 after the shift and then 0x0007 after the OR.
            VaaName = (ushort)byteRepresentation.ParseUInt8();
            VaaName = (ushort)(VaaName << 8);

            // The second VaaName byte must be the last byte of the buffer; any extra byte after it
            // throws the wrong-length exception.
            if (byteRepresentation.NotEnd())
            {
                VaaName = (ushort?)((int?)VaaName | byteRepresentation.ParseUInt8());
                if (byteRepresentation.NotEnd())
                {
                    throw new FrameCosemException(Messages.msgWrongLength);
                }
            }
            else
            {
                // In this branch no byte remains, so the check is false and a missing second
                // VaaName byte ends in the wrong-length exception.
                if (byteRepresentation.NotEnd())
                {
                    VaaName = (ushort?)((int?)VaaName | byteRepresentation.ParseUInt8());
                }
                else
                {
                    throw new FrameCosemException(Messages.msgWrongLength);
                }
            }
        }

        public byte[] ConvertToByteRepresentation()
        {
            throw new NotImplementedException(this.ToString() + ".ConvertToByteRepresentation()");
        }
    }
}
