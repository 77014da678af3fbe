/*
 * Reads and writes the normal form of an action request, which names one method by class id,
 * instance id and method id and may carry encoded invocation parameters. Parse expects the buffer
 * to be already past the tag and subtype bytes, so it starts at the invoke-id byte.
 * ConvertToByteRepresentation emits the whole APDU in this order: the buffer from
 * ActionRequest.GetHeader, subtype 1, the invoke id, the method descriptor, then a flag saying
 * whether parameters follow.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using DlmsAPI.Exceptions;

using CosemDlmsUtilities.CosemTypes;


namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class ActionRequestNormal : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.actionRequest;
        /// <summary>
        /// ConvertToByteRepresentation writes this right after the header, but Parse never reads it
        /// back, because the buffer it gets already starts at the invoke id.
        /// </summary>
        internal const int SubType = 1;

        [XmlElement(Order = 1)]
        public byte InvokeIdAndPriority;

        public PDU Tag => _tag;

        [XmlElement(Order = 2)]
        public MethodDescriptor MethodDescriptor;

        [XmlElement(Order = 3, DataType = "hexBinary")]
        public byte[] MethodInvocationParameters { get; set; }

        public void Parse(ByteBuffer byteRepresentation)
        {
            InvokeIdAndPriority = byteRepresentation.ParseUInt8();
            MethodDescriptor = new MethodDescriptor
            {
                ClassId = byteRepresentation.ParseUInt16(),
                InstanceId = byteRepresentation.ParseObis().GetBytes(),
                MethodId = byteRepresentation.ParseUInt8()
            };
            // Only a flag of exactly 1 reads parameters; 0 or any other value leaves
            // MethodInvocationParameters as it was, which is null on a new instance.
            var methodInvocationParametersPresentFlag = byteRepresentation.ParseUInt8();
            if (methodInvocationParametersPresentFlag == 1)
            {
                MethodInvocationParameters = byteRepresentation.ParseData().ToByteArray();
            }
        }

        public byte[] ConvertToByteRepresentation()
        {
            ByteBuffer ActionRequestNormalByteArray = ActionRequest.GetHeader();
            ActionRequestNormalByteArray.AddUInt8(SubType);
            ActionRequestNormalByteArray.AddUInt8(InvokeIdAndPriority);
            // MethodDescriptor and its InstanceId are both required; the instance id bytes are
            // appended exactly as stored, with no length prefix.
            if (MethodDescriptor != null)
            {
                ActionRequestNormalByteArray.AddUInt16(MethodDescriptor.ClassId);
                if (null != MethodDescriptor.InstanceId)
                {
                    ActionRequestNormalByteArray.AddRange(MethodDescriptor.InstanceId);
                }
                else
                {
                    throw new ArgumentNullException(string.Format(Properties.Messages.CanTBeNull, "InstanceId"));
                }

                ActionRequestNormalByteArray.AddMethodId(MethodDescriptor.MethodId);
            }
            else
            {
                throw new ArgumentNullException(string.Format(Properties.Messages.CanTBeNull, "MethodDescriptor"));
            }

            // Parameters go out as already-encoded bytes after flag 0x01, and only null writes
            // flag 0x00, so an empty array still counts as present.
            if (null != MethodInvocationParameters)
            {
                ActionRequestNormalByteArray.AddUInt8(0x01);
                ActionRequestNormalByteArray.AddRange(MethodInvocationParameters);
            }
            else
            {
                ActionRequestNormalByteArray.AddUInt8(0x00);
            }

            return ActionRequestNormalByteArray.ToArray();
        }
    }
}
