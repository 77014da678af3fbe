/*
 * Handles a set request in its normal form: Parse checks the tag and choice byte and hands the
 * rest of the buffer to SetRequestNormal, and ConvertToByteRepresentation lets that object write
 * the bytes. GenerateApdusForSetRequest builds a list of at most one request for writing one
 * attribute value, and GetHeader returns a buffer holding only the tag byte.
 */
using CosemDlmsUtilities.CosemHelpers;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Tracing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DlmsAPI.DlmsAPDU
{
    /// <summary>
    /// Set request; only the normal form, choice 1, is parsed or written.
    /// </summary>
    [XmlRoot(IsNullable = true)]
    public class SetRequest : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.setRequest;

        [XmlElement(Order = 1)]
        public SetRequestNormal SetRequestNormal;
        
        
        #region IDlmsApdu 成员

        public PDU Tag
        {
            get
            {
                return _tag;
            }
        }

        public void Parse(ByteBuffer byteRepresentation)
        {
            var tag = byteRepresentation.ParseUInt8();
            if ((byte)this.Tag != tag)
            {
                throw new InvalidEnumArgumentException("Invalid PDU type: " + tag);
            }
            // The choice byte is compared with SetRequestNormal.SubType; any other choice throws
            // before anything else is read.
            var i = byteRepresentation.ParseUInt8();
            if (i == SetRequestNormal.SubType)
            {
                this.SetRequestNormal = new SetRequestNormal();
                this.SetRequestNormal.Parse(byteRepresentation);
            }
            else
                throw new NotImplementedException();
        }

        public byte[] ConvertToByteRepresentation()
        {
            // With no normal form set there is nothing to write, so it throws.
            if (this.SetRequestNormal != null) 
            {
                var data = new ByteBuffer(this.SetRequestNormal.ConvertToByteRepresentation());
                return data.ToByteArray();
            }
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Builds the request list for writing one attribute. Null arguments throw.
        /// </summary>
        public static List<IDlmsApdu> GenerateApdusForSetRequest(byte invokeAndPriority, AttributeDescriptorWithSelection attributeDescriptor, byte[] value, ushort negoMaxApduSizeSendCorrected)
        {
            var setApdus = new List<IDlmsApdu>();
            if (attributeDescriptor == null)
                throw new ArgumentNullException(string.Format(Properties.Messages.CanTBeNull, "attributeDescriptor"));
            if (value == null)
                throw new ArgumentNullException(string.Format(Properties.Messages.CanTBeNull, "value"));
            // The value must be strictly smaller than the negotiated send size. A value at or
            // above that size yields an empty list, not an exception, so callers must check the
            // count.
            if (value.Length < negoMaxApduSizeSendCorrected)
            {
                // The descriptor is split into its attribute part and access selection, and the
                // value bytes are passed on unchanged; for example a 100-byte value with a send
                // size of 128 gives one request.
                var setRequest = new SetRequest()
                {
                    SetRequestNormal = new SetRequestNormal()
                    {
                        InvokeIdAndPriority = invokeAndPriority,
                        AttributeDescriptor = attributeDescriptor.AttributeDescriptor,
                        AccessSelection = attributeDescriptor.AccessSelection,
                        Value = value
                    }
                };
                setApdus.Add(setRequest);
            }
            return setApdus;
        }

        internal static ByteBuffer GetHeader()
        {
            // Callers append the rest of the request after this tag byte.
            var frame = new ByteBuffer();
            frame.AddUInt8((byte)SetRequest._tag);
            return frame;
        }
    }
}
