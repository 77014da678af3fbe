/*
 * Reads and writes a get request that addresses several attributes at once, each with its own
 * optional selective access. Parse starts after the tag and subtype bytes, reads a one-byte count,
 * then that many entries of class id, instance id, attribute id and access flag.
 * ConvertToByteRepresentation writes the header, subtype 3, invoke id, count and the entries in
 * list order. It throws ArgumentNullException if the list, or any required part of an entry, is
 * missing.
 */
using CosemDlmsUtilities.CosemTypes;

using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class GetRequestWithList : IDlmsApdu
    {
        static readonly PDU _tag = PDU.getRequest;
        internal const int SubType = 3;

        [XmlElement(Order = 1)]
        public byte InvokeIdAndPriority;

        public PDU Tag => _tag;

        [XmlArray(Order = 2)]
        [XmlArrayItem("AttributeDescriptorWithSelection")]
        public List<AttributeDescriptorWithSelection> AttributeDescriptorList;

        public void Parse(ByteBuffer byteRepresentation)
        {
            InvokeIdAndPriority = byteRepresentation.ParseUInt8();

            var numberOfInvokedAttributes = byteRepresentation.ParseUInt8();
            // The count byte limits a parsed list to 255 entries and also sets the list's initial
            // capacity; a count of 0 gives an empty list.
            AttributeDescriptorList = new List<AttributeDescriptorWithSelection>(numberOfInvokedAttributes);
            for (int i = 0; i < numberOfInvokedAttributes; i++)
            {
                AttributeDescriptorWithSelection attribute = new AttributeDescriptorWithSelection();
                AttributeDescriptor attributeDescriptor = new AttributeDescriptor
                {
                    ClassId = byteRepresentation.ParseUInt16(),
                    InstanceId = byteRepresentation.ParseObis().GetBytes(),
                    AttributeId = byteRepresentation.ParseUInt8()
                };

                var accessSelectorPresentFlag = byteRepresentation.ParseUInt8();
                // A flag of 1 reads the selector byte, then the parameters through
                // ParseMultipleData rather than ParseData as the normal request does; any other
                // flag leaves AccessSelection null.
                if (accessSelectorPresentFlag == 1)
                {
                    SelectiveAccessDescriptor descriptor = new SelectiveAccessDescriptor
                    {
                        AccessSelector = byteRepresentation.ParseUInt8()
                    };
                    ByteBuffer accessParameters = byteRepresentation.ParseMultipleData();
                    descriptor.AccessParameters = accessParameters.ToByteArray();
                    attribute.AccessSelection = descriptor;
                }
                // The descriptor is attached only after the access part is read, but the bytes
                // themselves are consumed in wire order: address first, then flag and access data.
                attribute.AttributeDescriptor = attributeDescriptor;
                AttributeDescriptorList.Add(attribute);
            }
        }

        public byte[] ConvertToByteRepresentation()
        {
            ByteBuffer GetRequestWithListByteArray = GetRequest.GetHeader();
            GetRequestWithListByteArray.AddUInt8(SubType);
            GetRequestWithListByteArray.AddUInt8(InvokeIdAndPriority);
            if (AttributeDescriptorList != null)
            {
                // Count is written as one byte, so the count matches the entries only for lists of
                // up to 255; 256 entries would write a count of 0 followed by all 256 entries.
                GetRequestWithListByteArray.AddUInt8((byte)AttributeDescriptorList.Count);
                foreach (AttributeDescriptorWithSelection attributeDescriptor in AttributeDescriptorList)
                {
                    // Entries are checked while they are written, so a throw part way through
                    // discards the partly filled local buffer.
                    if (attributeDescriptor.AttributeDescriptor != null)
                    {
                        GetRequestWithListByteArray.AddUInt16(attributeDescriptor.AttributeDescriptor.ClassId);
                        if (attributeDescriptor.AttributeDescriptor.InstanceId != null)
                        {
                            GetRequestWithListByteArray.AddRange(attributeDescriptor.AttributeDescriptor.InstanceId);
                        }
                        else
                        {
                            throw new ArgumentNullException(string.Format(Properties.Messages.CanTBeNull, "InstanceId"));
                        }
                        GetRequestWithListByteArray.AddAttributeId(attributeDescriptor.AttributeDescriptor.AttributeId);
                    }
                    else
                    {
                        throw new ArgumentNullException(string.Format(Properties.Messages.CanTBeNull, "AttributeDescriptor"));
                    }
                    // For each entry, a null AccessSelection writes flag 0x00; otherwise it writes
                    // flag 0x01, the selector, and pre-encoded parameters that must not be null.
                    if (attributeDescriptor.AccessSelection != null)
                    {
                        GetRequestWithListByteArray.AddUInt8(0x01);
                        GetRequestWithListByteArray.AddUInt8(attributeDescriptor.AccessSelection.AccessSelector);
                        if (attributeDescriptor.AccessSelection.AccessParameters != null)
                        {
                            GetRequestWithListByteArray.AddRange(attributeDescriptor.AccessSelection.AccessParameters);
                        }
                        else
                        {
                            throw new ArgumentNullException(string.Format(Properties.Messages.CanTBeNull, "AccessParameters"));
                        }
                    }
                    else
                    {
                        GetRequestWithListByteArray.AddUInt8(0x00);
                    }
                }
            }
            else
            {
                throw new ArgumentNullException(string.Format(Properties.Messages.CanTBeNull, "AttributeDescriptorList"));
            }
            
            return GetRequestWithListByteArray.ToArray();
        }
    }
}
