/*
 * Reads and writes the release request APDU, and fills one in for closing an association. Parse
 * keeps the reason and, when the user information carries the glo-initiate-request tag, its
 * ciphered content. ConvertToByteRepresentation writes those two back with the tag and a total
 * length. BuildFrame sets a normal reason and, when ciphering is given, stores the encrypted
 * initiate request as user information.
 */
using CosemDlmsUtilities.CosemTypes;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class ReleaseRequest : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.rlrq;

        [XmlElement(Order = 1)]
		public ReleaseRequestReason? Reason;

        /// <summary>
        /// Holds the ciphered content without its tag and length; ConvertToByteRepresentation adds
        /// both again.
        /// </summary>
        [XmlElement(Order = 3, DataType = "hexBinary", IsNullable = false)]
        public byte[] UserInformation { get; set; }

        /// <summary>
        /// Holds the tag byte found at the start of the user information; when it is null, the
        /// glo-initiate-request tag is written.
        /// </summary>
        [XmlIgnore]
        public byte? UserInformationTag;

        #region IDlmsApdu 成员

        public PDU Tag
        {
            get
            {
                return _tag;
            }
        }

        public bool ShouldSerializeReason()
        {
            return this.Reason != null;
        }

        /// <summary>
        /// As in the association request, each element is a tag byte with length-prefixed content,
        /// and unknown tags are skipped.
        /// </summary>
        public void Parse(ByteBuffer byteRepresentation)
        {
            var tag = byteRepresentation.ParseUInt8();
            if ((byte)this.Tag != tag)
            {
                throw new InvalidEnumArgumentException("Invalid PDU type: " + tag);
            }
            byteRepresentation.ParseLength8182();
            while (byteRepresentation.NotEnd())
            {
                var tagFrame = byteRepresentation.ParseUInt8();
                var frame = byteRepresentation.ParseData(true);
                switch (tagFrame)
                {
                    case 128:
                        // Only the first content byte is read as the reason.
                        var reason = frame.ParseUInt8();
                        this.Reason = (ReleaseRequestReason)reason;
                        break;
                    case 190:
                        if (frame.ParseUInt8() == 4)
                        {
                            frame = frame.ParseData(true);
                            this.UserInformationTag = frame.ParseUInt8();
                            // Under any other tag the content is not kept, though the tag itself
                            // is recorded.
                            if (this.UserInformationTag == (byte)PDU.glo_initiateRequest)
                            {
                                frame = frame.ParseData(true);
                                this.UserInformation = frame.ToByteArray();
                            }
                        }
                        break;

                    default: break;
                }
            }
        }

        public byte[] ConvertToByteRepresentation()
        {
            var wrapper = new ByteBuffer();
            wrapper.AddUInt8((byte)this.Tag);
            var data = new ByteBuffer();
            if (this.Reason != null)
            {
                data.AddUInt8(0x80);
                data.AddUInt8(1);
                data.AddUInt8((byte)this.Reason);
            }
            if (this.UserInformation != null)
            {
                data.AddUInt8((byte)0xBE);
                // The outer length adds 4 for the 0x04 tag, the inner length byte, the inner tag
                // and its length byte; the inner length adds 2 for the last two. A 20-byte value
                // gives 24 and 22.
                data.AddLength8182(this.UserInformation.Length + 4);
                data.AddUInt8((byte)0x04);
                data.AddLength8182(this.UserInformation.Length + 2);
                data.AddUInt8(this.UserInformationTag ?? (byte)PDU.glo_initiateRequest);
                data.AddLength8182(this.UserInformation.Length);
                data.AddRange(new ByteBuffer(this.UserInformation));
            }
            // The body was built in its own buffer so that its byte count can follow the tag.
            wrapper.AddLength8182(data.Count);
            wrapper.AddRange(data);
            return wrapper.ToByteArray();
        }
        #endregion

        internal void BuildFrame(COSEM_CONTEXT context, Ciphering ciphering, InitiateRequest currentInitiateRequest)
        {
            this.Reason = ReleaseRequestReason.Normal;
            // Without ciphering, only the reason is sent. With ciphering, the given initiate
            // request is serialized and encrypted.
            if (ciphering != null)
            {
                var rawApdu = currentInitiateRequest.ConvertToByteRepresentation();
                this.UserInformation = ciphering.EncryptWithAuthenticationAndEncryption(new ByteBuffer(rawApdu)).ToByteArray();
            }
        }
    }
}
