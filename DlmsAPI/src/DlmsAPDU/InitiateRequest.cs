/*
 * Models the DLMS initiate-request APDU, which proposes dedicated key, response-allowed, quality
 * of service, DLMS version, conformance block and client maximum receive PDU size. Every field is
 * nullable, and the ShouldSerialize methods let XmlSerializer omit unset fields.
 * ConvertToByteRepresentation writes the tag and then each field in fixed order, with one-byte
 * presence flags before the first three components. Parse reads the tag, takes a block through
 * ParseData and reads the same field sequence from that block.
 */
using ElneLio;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using System.ComponentModel;
using System.Xml.Serialization;
using static DlmsAPI.DlmsAPDU.InitiateRequest;

namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class InitiateRequest : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.initiateRequest;

        [XmlElement(Order = 1)]
        public byte? DedicatedKeyComponent;

        [XmlElement(Order = 2)]
        public byte? ResponseAllowedComponent;

        [XmlElement(Order = 3)]
        public byte? ProposedQualityOfServiceComponent;

        [XmlElement(Order = 4)]
        public byte? ProposedDlmsVersionNumber;

        [XmlElement(Order = 5)]
        public CONFORMANCE_BLOCK? ProposedConformance;

        [XmlElement(Order = 6)]
        public ushort? ClientMaxReceivePduSize;

        /// <summary>
        /// By XmlSerializer convention, a ShouldSerializeX method returning false leaves element X
        /// out of the XML.
        /// </summary>
        public bool ShouldSerializeDedicatedKeyComponent() { return DedicatedKeyComponent != null; }
        public bool ShouldSerializeResponseAllowedComponent() { return ResponseAllowedComponent != null; }
        public bool ShouldSerializeProposedQualityOfServiceComponent() { return ProposedQualityOfServiceComponent != null; }
        public bool ShouldSerializeProposedDlmsVersionNumber() { return ProposedDlmsVersionNumber != null; }
        public bool ShouldSerializeProposedConformance() { return ProposedConformance != null; }
        public bool ShouldSerializeClientMaxReceivePduSize() { return ClientMaxReceivePduSize != null; }

        /// <summary>
        /// Tworzy bufor bajtów do wysłania do liczniika
        /// </summary>
        /// <returns>Tablica bajtów reprezentująca ramkę COSEM do wysłania</returns>
        public byte[] ConvertToByteRepresentation()
        {
            ByteBuffer buffer = new ByteBuffer();
            // The tag comes first and is followed directly by the fields; no length byte is
            // written here.
            buffer.AddUInt8((byte)Tag);

            // Id and parameter length field - begin
            if (DedicatedKeyComponent != null)
            {
                // Each of the first three components is written as flag 1 plus its value, or as a
                // lone 0 when null. For example, DedicatedKeyComponent 0x07 gives 01 07, and null
                // gives 00.
                buffer.AddUInt8(1);
                buffer.AddUInt8((byte)DedicatedKeyComponent);
            }
            else
            {
                buffer.AddUInt8(0);
            }

            if (ResponseAllowedComponent != null)
            {
                buffer.AddUInt8(1);
                buffer.AddUInt8((byte)ResponseAllowedComponent);
            }
            else
            {
                buffer.AddUInt8(0);
            }

            if (ProposedQualityOfServiceComponent != null)
            {
                buffer.AddUInt8(1);
                buffer.AddUInt8((byte)ProposedQualityOfServiceComponent);
            }
            else
            {
                buffer.AddUInt8(0);
            }

            if (ProposedDlmsVersionNumber != null)
            {
                // The version has no presence flag: its byte is written directly, with 0 standing
                // in when it is null.
                buffer.AddUInt8((byte)ProposedDlmsVersionNumber);
            }
            else
            {
                buffer.AddUInt8(0);
            }

            // Id and parameter length field - end
            if (ProposedConformance != null)
            {
                // The conformance block is written as marker 0x5f1f, length byte 4 and the 32-bit
                // value. When null, only a 16-bit zero is written, which Parse's marker check does
                // not match.
                buffer.AddUInt16(0x5f1f);
                buffer.AddUInt8(0x04);
                buffer.AddUInt32((uint)ProposedConformance);
            }
            else
            {
                buffer.AddUInt16(0);
            }

            if (ClientMaxReceivePduSize != null)
            {
                // A null size is written as a 16-bit zero.
                buffer.AddUInt16((ushort)ClientMaxReceivePduSize);
            }
            else
            {
                buffer.AddUInt16(0);
            }

            return buffer.ToByteArray();
        }

        public PDU Tag { get { return _tag; } }

        /// <summary>
        /// Wypełnia pola komunikatu na podstawie bufora z bajtami odebranymi od liczniika
        /// </summary>
        public void Parse(ByteBuffer byteRepresentation)
        {
            var pduType = byteRepresentation.ParseUInt8();
            if (Tag != (PDU)pduType)
                throw new InvalidEnumArgumentException("Invalid PDU type: " + pduType);

            // All field reads below consume the block returned by ParseData, not the outer buffer.
            var reminderBuffer = byteRepresentation.ParseData();

            // A flag byte of 1 means a value byte follows. Any other flag leaves the field
            // unchanged and reads nothing more for it.
            if (reminderBuffer.ParseUInt8() == 1)
            {   //Dedicated Key
                DedicatedKeyComponent = reminderBuffer.ParseUInt8();
            }

            if (reminderBuffer.ParseUInt8() == 1)
            {   //Response Allowed
                ResponseAllowedComponent = reminderBuffer.ParseUInt8();
            }

            if (reminderBuffer.ParseUInt8() == 1)
            {   //Proposed Quality Of Service
                ProposedQualityOfServiceComponent = reminderBuffer.ParseUInt8();
            }

            //Proposed DLMS version number
            ProposedDlmsVersionNumber = reminderBuffer.ParseUInt8();

            //Proposed conformance block
            if (reminderBuffer.ParseUInt16() == 0x5f1f)
            {
                if (reminderBuffer.ParseUInt8() == 0x04)
                {
                    ProposedConformance = (CONFORMANCE_BLOCK?)reminderBuffer.ParseUInt32();
                }
            }
            //Client max receive PDU size
            ClientMaxReceivePduSize = reminderBuffer.ParseUInt16();
        }
    }
}
