/*
 * Reads and writes a normal get request for one attribute: an invoke id, the attribute address,
 * and an optional selective-access part made of a selector byte and encoded parameters. Parse
 * starts after the tag and subtype bytes. ConvertToByteRepresentation writes the header, subtype 1
 * and the fields in the same order, and throws ArgumentNullException when a required part is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using DlmsAPI.Exceptions;

using CosemDlmsUtilities.CosemTypes;


namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class GetRequestNormal : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.getRequest;
        internal const int SubType = 1;

        public PDU Tag => _tag;

        [XmlElement(Order = 1)]
        public byte InvokeIdAndPriority;
        [XmlElement(Order = 2)]
        public AttributeDescriptor AttributeDescriptor;
        [XmlElement(Order = 3, IsNullable = false)]
        public SelectiveAccessDescriptor SelectiveAccessDescriptor;

        public void Parse(ByteBuffer byteRepresentation)
        {
            InvokeIdAndPriority = byteRepresentation.ParseUInt8();
            // The instance id is read through ParseObis and stored as its bytes; assigning it also
            // builds the XML comment on AttributeDescriptor.
            AttributeDescriptor = new AttributeDescriptor
            {
                ClassId = byteRepresentation.ParseUInt16(),
                InstanceId = byteRepresentation.ParseObis().GetBytes(),
                AttributeId = byteRepresentation.ParseUInt8()
            };
            var accessSelectorPresentFlag = byteRepresentation.ParseUInt8();
            // Only a flag of exactly 1 reads a selector and parameters; otherwise
            // SelectiveAccessDescriptor keeps its earlier value, which is null on a new instance.
            if (accessSelectorPresentFlag == 1)
            {
                SelectiveAccessDescriptor = new SelectiveAccessDescriptor
                {
                    AccessSelector = byteRepresentation.ParseUInt8(),
                    AccessParameters = byteRepresentation.ParseData().ToByteArray()
                };
            }

        }

        public byte[] ConvertToByteRepresentation()
        {
            ByteBuffer GetRequestNormalByteArray = GetRequest.GetHeader();
            GetRequestNormalByteArray.AddUInt8(SubType);
            GetRequestNormalByteArray.AddUInt8(InvokeIdAndPriority);
            // AttributeDescriptor and its InstanceId are required; the instance id bytes go out as
            // stored, with no length prefix.
            if (AttributeDescriptor != null)
            {
                GetRequestNormalByteArray.AddUInt16(AttributeDescriptor.ClassId);
                if (AttributeDescriptor.InstanceId != null)
                {
                    GetRequestNormalByteArray.AddRange(AttributeDescriptor.InstanceId);
                }
                else
                {
                    throw new ArgumentNullException(Properties.Messages.InstanceIdCanTBeNull);
                }
                GetRequestNormalByteArray.AddAttributeId(AttributeDescriptor.AttributeId);
            }
            else
            {
                throw new ArgumentNullException(Properties.Messages.AttributeDescriptorCanTBeNull);
            }

            // A null selective access writes flag 0x00. When it is present, flag 0x01, the
            // selector and the already-encoded parameters follow, and null parameters throw
            // instead of writing an empty part.
            if (SelectiveAccessDescriptor == null)
            {
                GetRequestNormalByteArray.AddUInt8(0x00);
            }
            else
            {
                GetRequestNormalByteArray.AddUInt8(0x01);
                GetRequestNormalByteArray.AddUInt8(SelectiveAccessDescriptor.AccessSelector);
                if (SelectiveAccessDescriptor.AccessParameters != null)
                {
                    GetRequestNormalByteArray.AddRange(SelectiveAccessDescriptor.AccessParameters);
                }
                else
                {
                    throw new ArgumentNullException(Properties.Messages.AccessParametersCanTBeNull);
                }
            }
            return GetRequestNormalByteArray.ToArray();
        }
    }
}
