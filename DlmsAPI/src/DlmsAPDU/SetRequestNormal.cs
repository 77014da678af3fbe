/*
 * Decodes and encodes the set-request-normal message. Parse starts at the invoke-id byte, so the
 * caller has already consumed the tag and subtype. ConvertToByteRepresentation writes the header
 * and subtype itself, so its output begins two parts earlier than Parse's input. Encoding fails
 * with ArgumentNullException when the descriptor, instance id, selective parameters (if a
 * selection is given) or value is missing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Properties;

namespace DlmsAPI.DlmsAPDU
{

    /// <summary>
    /// Klasa reprezentująca wiadomość set-request [0xC1 0x01]
    /// </summary>
    [XmlRoot(IsNullable = true)]
    public class SetRequestNormal : IDlmsApdu
    {
        /// <summary>
        /// Written right after the header; Parse never reads it.
        /// </summary>
        internal const int SubType = 0x01;//Normal

        private static readonly PDU _tag = PDU.setRequest;
        public PDU Tag { get { return _tag; } }

        [XmlElement(Order = 1)]
        public byte InvokeIdAndPriority;

        [XmlElement(Order = 2)]
        public AttributeDescriptor AttributeDescriptor;

        [XmlElement(Order = 3)]
        public SelectiveAccessDescriptor AccessSelection;

        [XmlElement(Order = 4, DataType = "hexBinary", IsNullable = false)]
        public byte[] Value { get; set; }

        public void Parse(ByteBuffer byteRepresentation)
        {
            this.InvokeIdAndPriority = byteRepresentation.ParseUInt8();

            // The parts are read in the order they appear on the wire: class id, then OBIS
            // instance id, then attribute id.
            AttributeDescriptor = new AttributeDescriptor
            {
                ClassId = byteRepresentation.ParseUInt16(),
                InstanceId = byteRepresentation.ParseObis().GetBytes(),
                AttributeId = byteRepresentation.ParseUInt8()
            };

            byte selectiveAccessDescriptorPresent = byteRepresentation.ParseUInt8();
            // Only 0x01 means a selector follows. Any other byte is treated as absent and leaves
            // AccessSelection null.
            if (selectiveAccessDescriptorPresent == 0x01)
            {
                AccessSelection = new SelectiveAccessDescriptor
                {
                    AccessSelector = byteRepresentation.ParseUInt8()
                };
                ByteBuffer accessParameters = byteRepresentation.ParseMultipleData();
                AccessSelection.AccessParameters = accessParameters.ToByteArray();
            }
            // The value is taken as a single encoded Data item, so it has to be the last part of
            // the message.
            Value = byteRepresentation.ParseData(false, 0).ToByteArray();
        }

        public byte[] ConvertToByteRepresentation()
        {
            ByteBuffer byteRepresentation = SetRequest.GetHeader();
            byteRepresentation.AddUInt8(SubType);
            byteRepresentation.AddUInt8(InvokeIdAndPriority);

            if (AttributeDescriptor != null)
            {
                byteRepresentation.AddUInt16(AttributeDescriptor.ClassId);

                if (AttributeDescriptor.InstanceId != null)
                {
                    // The instance id bytes are added as they are, with no length check.
                    byteRepresentation.AddRange(AttributeDescriptor.InstanceId);
                }
                else
                {
                    throw new ArgumentNullException(string.Format(Messages.CanTBeNull, "InstanceId"));
                }

                byteRepresentation.AddAttributeId(AttributeDescriptor.AttributeId);

            }
            else
            {
                throw new ArgumentNullException(string.Format(Messages.CanTBeNull, "AttributeDescriptor"));
            }

            if (AccessSelection == null)
            {

                //no optional selective descriptor
                byteRepresentation.AddUInt8(0x00);
            }
            else
            {
                //optional selective descriptor
                byteRepresentation.AddUInt8(0x01);
                byteRepresentation.AddUInt8(AccessSelection.AccessSelector);
                if (AccessSelection.AccessParameters == null)
                {
                    throw new ArgumentNullException(string.Format(Messages.CanTBeNull, "AccessParameters"));
                } else
                {
                    // The parameter bytes are appended raw, so they must already be fully encoded.
                    byteRepresentation.AddRange(AccessSelection.AccessParameters);
                }
            }

            if (Value != null)
            {
                // Value must already hold a complete encoded Data item; it is appended without a
                // type tag or length.
                byteRepresentation.AddRange(Value);
            }
            else
            {
                throw new ArgumentNullException(string.Format(Messages.CanTBeNull, "Value"));
            }
            
            return byteRepresentation.ToArray();
        }
    }
}
