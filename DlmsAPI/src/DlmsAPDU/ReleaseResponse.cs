/*
 * Decodes and encodes the A-RELEASE response (RLRE). Parse checks the tag, skips the overall
 * length, then walks tagged fields until the buffer ends: 0x80 gives the reason, and 0xBE gives
 * user information wrapped in an octet string. Only user information tagged as a
 * glo-initiateResponse is kept. ConvertToByteRepresentation writes the same fields back, and
 * Reason is written to XML only when set.
 */
using CosemDlmsUtilities.CosemTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DlmsAPI.DlmsAPDU
{

    /**
     * Class representing A-RELEASE response message
     */
    [XmlRoot(IsNullable = true)]
    public class ReleaseResponse : IDlmsApdu
    {

        /// <summary>
        /// The same tag is shared by every instance, and Parse rejects any other first byte.
        /// </summary>
        private static readonly PDU _tag = PDU.rlre;
        public PDU Tag { get { return _tag; } }

        [XmlElement(Order = 1)]
        public ReleaseResponseReason? Reason;

        /// <summary>
        /// Kept out of XML, yet ConvertToByteRepresentation needs it whenever UserInformation is
        /// set.
        /// </summary>
        [XmlIgnore]
        public byte? UserInformationTag;
        [XmlElement(Order = 3, DataType = "hexBinary", IsNullable = false)]
        public byte[] UserInformation { get; set; }

        public bool ShouldSerializeReason()
        {
            return Reason != null;
        }

        public void Parse(ByteBuffer byteRepresentation)
        {
            byte pduTag = byteRepresentation.ParseUInt8();
            if ((byte)Tag != pduTag)
            {
                throw new InvalidEnumArgumentException("Invalid PDU type: " + pduTag);
            }
            byteRepresentation.ParseLength8182();
            while (byteRepresentation.NotEnd())
            {
                byte fieldid = byteRepresentation.ParseUInt8();
                // The field's data is taken whole, so an unknown field id is skipped and the loop
                // moves on to the next field.
                ByteBuffer fieldData = byteRepresentation.ParseData(true);

                if (fieldid == 0x80)
                {
                    //reason[0] EXPLICIT Release-response-reason OPTIONAL
                    byte reasonId = fieldData.ParseUInt8();
                    Reason = (ReleaseResponseReason)reasonId;
                }
                else if (fieldid == 190) //[30] EXPLICIT Association-information OPTIONAL
                {
                    // 0x04 is the BER OCTET STRING tag. With any other inner tag the field is
                    // dropped, and both user-information members stay unset.
                    if (fieldData.ParseUInt8() == 4)//04
                    {
                        fieldData = fieldData.ParseData(true);
                        UserInformationTag = fieldData.ParseUInt8();
                        // For any other tag, UserInformationTag is kept but UserInformation stays
                        // null.
                        if (UserInformationTag == (byte)PDU.glo_initiateResponse)
                        {
                            fieldData = fieldData.ParseData(true);
                            UserInformation = fieldData.ToByteArray();//decode next
                        }                        
                    }
                }
            }
        }

        public byte[] ConvertToByteRepresentation()
        {
            ByteBuffer rv = new ByteBuffer();
            rv.AddUInt8((byte)Tag);

            ByteBuffer tmpRv = new ByteBuffer();

            if (Reason != null)
            {
                tmpRv.AddUInt8((byte)0x80);
                tmpRv.AddUInt8(0x01);
                tmpRv.AddUInt8((byte)Reason);
            }
            if (UserInformation != null)
            {
                tmpRv.AddUInt8(0xbe);
                // The +4 covers the 0x04 tag, its length, the inner tag and the inner length, each
                // counted as one byte. Example: 10 bytes of user information give outer length 14
                // and inner length 12.
                tmpRv.AddLength8182(UserInformation.Length + 4);
                tmpRv.AddUInt8(0x04);
                tmpRv.AddLength8182(UserInformation.Length + 2);
                // Throws InvalidOperationException when UserInformationTag is null.
                tmpRv.AddUInt8(UserInformationTag.Value);
                tmpRv.AddLength8182(UserInformation.Length);
                tmpRv.AddRange(new ByteBuffer(UserInformation));
            }

            // The total length is written only after every field has been built, since it depends
            // on them.
            rv.AddLength8182(tmpRv.Count);
            rv.AddRange(tmpRv);

            return rv.ToByteArray();
        }
    }
}
