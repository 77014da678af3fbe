/*
 * Reads and writes the association request APDU as a series of tagged elements, and fills one in
 * for a client that opens an association. Parse walks the elements after the tag and total length,
 * fills the matching fields, and keeps a ciphered initiate request as raw bytes.
 * ConvertToByteRepresentation writes the fields that are set in a fixed order, then wraps them
 * with the tag and a total length. BuildFrame sets the context and the authentication fields, and
 * stores either a plain InitiateRequest or, for the ciphering context, an encrypted one in a
 * private field. Serialization throws unless one of those two is set.
 */
using CosemDlmsUtilities.CosemTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace DlmsAPI.DlmsAPDU
{
    /// <summary>
    /// The XML attributes give the element order for XmlSerializer; the ciphered initiate request
    /// and the BitString copy of the protocol version stay out of the XML.
    /// </summary>
    [XmlRoot(IsNullable = true)]
    public class AssociationRequest : IDlmsApdu
    {
        /// <summary>
        /// Every instance shares this tag. Parse rejects input whose first byte differs from it,
        /// and Tag and ConvertToByteRepresentation return it.
        /// </summary>
        private static readonly PDU _tag = PDU.aarq;

        [XmlElement(Order = 1)]
        public string ProtocolVersion { get; set; }
        [XmlElement(Order = 2)]
        public COSEM_CONTEXT? ApplicationContextName;
        [XmlElement(Order = 3, DataType = "hexBinary", IsNullable = false)]
        public byte[] CallingAPTitle { get; set; }
        [XmlElement(Order = 4, DataType = "hexBinary", IsNullable = false)]
        public byte[] CallingAEInvocationId { get; set; }
        /// <summary>
        /// Holds the value after the unused bits are shifted out, so a value of 1 travels as byte
        /// 0x80 with 7 unused bits.
        /// </summary>
        [XmlElement(Order = 5)]
        public byte? SenderACSERequirements;
        [XmlElement(Order = 6)]
        public PASSWORD_TYPE? MechanismName;
        [XmlElement(Order = 7, DataType = "hexBinary", IsNullable = false)]
        public byte[] CallingAuthenticationValue { get; set; }
        [XmlElement(Order = 8)]
        public InitiateRequest InitiateRequest;

        [XmlIgnore]
        private PDU? _gloInitiateRequestTag;
        /// <summary>
        /// Holds the ciphered initiate request without its tag and length. Parse and BuildFrame
        /// fill it, and ConvertToByteRepresentation wraps it again when InitiateRequest is null.
        /// </summary>
        [XmlIgnore]
        private byte[] _gloInitiateRequest;
        /// <summary>
        /// 0xFFFF is the largest value a ushort can hold, 65535.
        /// </summary>
        [XmlIgnore]
        public const ushort ClientMaxReceivePduSizeDefaultValue = 0xFFFF;

        #region IDlmsApdu 成员

        public PDU Tag
        {
            get
            {
                return _tag;
            }
        }

        /// <summary>
        /// XmlSerializer calls a ShouldSerializeX method by name to decide whether to write member
        /// X, so a null MechanismName writes no element.
        /// </summary>
        public bool ShouldSerializeMechanismName()
        {
            return this.MechanismName != null;
        }

        /// <summary>
        /// Follows the same naming convention, so a null SenderACSERequirements is left out of the
        /// XML.
        /// </summary>
        public bool ShouldSerializeSenderACSERequirements()
        {
            return this.SenderACSERequirements != null;
        }
        /// <summary>
        /// Keeps the bit string read by Parse; ConvertToByteRepresentation prefers it to one
        /// rebuilt from ProtocolVersion.
        /// </summary>
        [XmlIgnore]
        public BitString _protocolVersion { get; set; }

        /// <summary>
        /// The total length is read but not used to bound the loop, which runs to the end of the
        /// buffer. The buffer is therefore expected to hold only this APDU.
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
                // Each element is a tag byte followed by length-prefixed content, which
                // ParseData(true) takes as its own buffer. An unknown tag falls to the default
                // case with its content already consumed.
                var frame = byteRepresentation.ParseData(true);
                switch (tagFrame)
                {
                    case 161:
                        // The content must start with inner tag 6. The value after it must be
                        // seven bytes long, and its last byte is taken as the context; otherwise
                        // the field stays null.
                        if (frame.ParseUInt8() == 6)
                        {
                            frame = frame.ParseData(true);
                            if (frame.Count == 7)
                            {
                                this.ApplicationContextName = (COSEM_CONTEXT)frame[frame.Count - 1];
                            }
                        }
                        break;
                    case 166:
                        // Inner tag 4 is required, and the whole inner content becomes
                        // CallingAPTitle, matching the 0xA6/0x04 layout that
                        // ConvertToByteRepresentation writes.
                        if (frame.ParseUInt8() == 4)
                        {
                            frame = frame.ParseData(true);
                            CallingAPTitle = frame.ToByteArray();
                        }
                        break;
                    case 128:
                        {
                            // The first content byte counts the unused bits, and the second byte
                            // is shifted right by that count. For example, 2 unused bits and byte
                            // 0x84 give 0x21 before conversion to a bit string.
                            var unusedBits = frame.ParseUInt8();
                            var b = (byte)(frame.ParseUInt8() >> unusedBits);
                            var protocolVersion = BitString.ConvertFromByteArray(new[] { b }, false);
                            _protocolVersion = new BitString(protocolVersion);
                            ProtocolVersion = protocolVersion;
                        }
                        break;
                    case 138:
                        {
                            var unusedbits = frame.ParseUInt8();
                            // With 7 unused bits, as ConvertToByteRepresentation writes them, byte
                            // 0x80 becomes 1.
                            this.SenderACSERequirements = (byte)(frame.ParseUInt8() >> unusedbits);
                        }
                        break;
                    case 139:
                        // Only seven-byte content is accepted; any other length leaves
                        // MechanismName null and raises no error.
                        if (frame.Count == 7)
                        {
                            this.MechanismName = (PASSWORD_TYPE)frame[frame.Count - 1];
                        }
                        break;
                    case 172:
                        // Inner tag 128 (0x80) is required, as ConvertToByteRepresentation writes
                        // it.
                        if (frame.ParseUInt8() == 128)
                        {
                            frame = frame.ParseData(true);
                            this.CallingAuthenticationValue = frame.ToByteArray();
                        }
                        break;
                    case 169:
                        {
                            var aeIdLength = frame.ParseUInt8();
                            if (aeIdLength == 2 || aeIdLength == 4)
                            {
                                frame = frame.ParseData(true);
                                this.CallingAEInvocationId = frame.ToByteArray();
                            }
                        }
                        break;
                    case 190:
                        if (frame.ParseUInt8() == 4)
                        {
                            frame = frame.ParseData(true);
                            // User information must start with an initiateRequest tag, or the
                            // glo-initiate-request tag whose ciphered content is kept as it is; any
                            // other first byte fails the whole parse.
                            if (frame[0] == (byte)PDU.initiateRequest)
                            {
                                if (frame != null && frame.NotEnd())
                                {
                                    this.InitiateRequest = new InitiateRequest();
                                    this.InitiateRequest.Parse(frame);
                                }
                            }
                            else if (frame[0] == (byte)PDU.glo_initiateRequest)
                            {
                                // Skips the glo tag byte. The length-prefixed content after it is
                                // kept as it is, ready to be wrapped again on output.
                                frame.ParseUInt8();
                                _gloInitiateRequest = frame.ParseData(true).ToByteArray();
                            }
                            else
                            {
                                throw new Exception();
                            }
                        }
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Each element is written only when its field is set, and user information is required.
        /// The body is built in its own buffer first, so that its byte count can follow the tag.
        /// </summary>
        public byte[] ConvertToByteRepresentation()
        {
            var data = new ByteBuffer();
            if (this.ProtocolVersion != null)
            {
                data.AddUInt8(0x80);
                data.AddUInt8(2);
                // The version byte is shifted left by 2 unused bits, and Parse shifts right by the
                // stored count, so the two mirror each other. Content length 2 counts the
                // unused-bits byte and the value byte.
                var unusedBits = (byte)2;
                data.AddUInt8(unusedBits);
                // A BitString kept from Parse wins; otherwise one is built from the
                // ProtocolVersion string.
                var convertedProtocol = BitString.ConvertToByteArray((_protocolVersion ?? new BitString(this.ProtocolVersion)).Value);
                if (convertedProtocol.Length >= 1)
                {
                    data.AddUInt8((byte)(convertedProtocol[0] << unusedBits));
                }
            }
            if (this.ApplicationContextName != null)
            {
                // A fixed prefix is written and the context byte appended, so the element ends
                // with the byte that Parse reads back.
                data.AddRange(new ByteBuffer("A1090607608574050801"));
                data.AddUInt8((byte)this.ApplicationContextName);
            }
            if (this.CallingAPTitle != null)
            {
                data.AddUInt8(0xA6);
                // The outer length adds 2 for the inner 0x04 tag and the inner length byte; an
                // 8-byte title gives outer length 10 and inner length 8.
                data.AddLength8182(this.CallingAPTitle.Length + 2);
                data.AddUInt8(0x04);
                data.AddLength8182(this.CallingAPTitle.Length);
                data.AddRange(this.CallingAPTitle);
            }
            // Unlike the AP title, an empty invocation id writes no element.
            if (this.CallingAEInvocationId != null && this.CallingAEInvocationId.Length > 0)
            {
                data.AddUInt8(0xA9);
                data.AddLength8182(this.CallingAEInvocationId.Length + 2);
                data.AddUInt8(0x04);
                data.AddLength8182(this.CallingAEInvocationId.Length);
                data.AddRange(this.CallingAEInvocationId);
            }
            if (this.SenderACSERequirements != null)
            {
                // A fixed header is followed by 7 unused bits and the value shifted left by 7, so
                // a value of 1 goes out as 0x80.
                data.AddRange(new ByteBuffer("8A02"));
                var unusedbit = (byte)7;
                data.AddUInt8(unusedbit);
                data.AddUInt8((byte)(((byte)SenderACSERequirements) << unusedbit));
            }
            if (this.MechanismName != null)
            {
                // The mechanism byte ends the element, which is where Parse reads it from.
                data.AddRange(new ByteBuffer("8B07608574050802"));

                var mechanism = (byte)this.MechanismName;
                data.AddUInt8(mechanism);
            }
            if (this.CallingAuthenticationValue != null)
            {
                data.AddUInt8(0xAC);
                // The same +2 rule as the AP title applies: a 16-byte value gives outer length 18.
                data.AddLength8182(this.CallingAuthenticationValue.Length + 2);
                data.AddUInt8(0x80);
                data.AddLength8182(CallingAuthenticationValue.Length);
                data.AddRange(this.CallingAuthenticationValue);
            }
            // A plain InitiateRequest takes priority over the ciphered bytes when both are set;
            // with neither set, the method throws.
            if (_gloInitiateRequest != null || this.InitiateRequest != null)
            {
                data.AddUInt8(0xBE);
                var gloRepresentation = new ByteBuffer();
                // Here gloRepresentation holds a length followed by the encoded InitiateRequest
                // bytes.
                if (this.InitiateRequest != null)
                {
                    var initiateRequest = this.InitiateRequest.ConvertToByteRepresentation();
                    gloRepresentation.AddLength8182(initiateRequest.Length);
                    gloRepresentation.AddRange(initiateRequest);
                }
                else
                {
                    // The ciphered bytes are wrapped again with the glo tag and their own length.
                    // The +2 counts those two bytes, so 30 ciphered bytes give length 32.
                    gloRepresentation.AddLength8182(_gloInitiateRequest.Length + 2);
                    gloRepresentation.AddUInt8((byte)PDU.glo_initiateRequest);
                    gloRepresentation.AddLength8182(this._gloInitiateRequest.Length);
                    gloRepresentation.AddRange(_gloInitiateRequest);
                }
                // The +1 counts the 0x04 tag written next. For a 14-byte initiate request,
                // gloRepresentation holds 15 bytes and the outer length is 16.
                data.AddLength8182(gloRepresentation.Count + 1);
                data.AddUInt8((byte)4);
                data.AddRange(gloRepresentation);
            }
            else
            {
                throw new ArgumentNullException(string.Format(Properties.Messages.CanTBeNull, "_gloInitiateRequest and InitiateRequest"));
            }
            // The APDU tag and the body's byte count wrap the body, which is why the body was
            // built separately.
            var frame = new ByteBuffer();
            frame.AddUInt8((byte)this.Tag);
            frame.AddLength8182(data.Count);
            frame.AddRange(data);
            return frame.ToByteArray();
        }

        #endregion

        /// <summary>
        /// Fills this request for an association and returns the plain InitiateRequest, even when
        /// only its ciphered form is stored here; this is the type that ReleaseRequest.BuildFrame
        /// takes. Fields that this method does not assign keep their earlier values.
        /// </summary>
        internal InitiateRequest BuildFrame(COSEM_CONTEXT context, PASSWORD_TYPE passwordType, byte[] password, Ciphering ciphering, string userName, ushort proposedMaxPduSize)
        {
            this.ApplicationContextName = context;
            // A null or empty user name leaves CallingAEInvocationId as it was; otherwise the name
            // is encoded with the platform default encoding.
            if(!string.IsNullOrEmpty(userName))
                this.CallingAEInvocationId = Encoding.Default.GetBytes(userName);
            // With NONE, no ACSE requirement, mechanism or authentication value is set.
            if (passwordType != PASSWORD_TYPE.NONE)
            {
                this.SenderACSERequirements = 1;
                this.MechanismName = passwordType;
                // A static password goes on the wire unchanged as the authentication value.
                if (passwordType == PASSWORD_TYPE.STATIC)
                {
                    this.CallingAuthenticationValue = password;
                }
                else if (passwordType == PASSWORD_TYPE.HIGH_LEVEL_SECURITY_GMAC)
                {
                    var challenge = new ByteBuffer("503677524A323146");
                    var size = 64;
                    var randomBytes = new byte[size];
                    challenge.Clear();
                    // The challenge becomes 64 bytes from the cryptographic random generator. The
                    // buffer's initial content was cleared, so it is not part of the challenge.
                    RandomNumberGenerator.Fill(randomBytes);
                    for (int i = 0; i < size; i++)
                    {
                        challenge.Add(randomBytes[i]);
                    }
                    this.CallingAuthenticationValue = challenge.ToByteArray();
                    // The GMAC branch and the ciphering branch below assign the same fixed AP
                    // title.
                    this.CallingAPTitle = new ByteBuffer("444E563031323335").ToByteArray();
                }
                else
                {
                    // Mechanisms other than NONE, STATIC and HIGH_LEVEL_SECURITY_GMAC throw before
                    // any initiate request is built.
                    throw new NotImplementedException(passwordType.ToString());
                }
            }
            // The proposal offers get, set and action services with block transfer, selective
            // access and notifications, DLMS version 6, and the caller's maximum receive PDU size.
            var initiateRequest = new InitiateRequest()
            {
                ProposedConformance = CONFORMANCE_BLOCK.Attribute0SupportedWithSet
                    | CONFORMANCE_BLOCK.PriorityMgmtSupported
                    | CONFORMANCE_BLOCK.Attribute0SupportedWithGet
                    | CONFORMANCE_BLOCK.BlockTransferWithGetOrRead
                    | CONFORMANCE_BLOCK.BlockTransferWithSetOrWrite
                    | CONFORMANCE_BLOCK.BlockTransferWithAction
                    | CONFORMANCE_BLOCK.MultipleReferences
                    | CONFORMANCE_BLOCK.InformationReport
                    | CONFORMANCE_BLOCK.DataNotification
                    | CONFORMANCE_BLOCK.Access
                    | CONFORMANCE_BLOCK.ParametrizedAccess
                    | CONFORMANCE_BLOCK.Get
                    | CONFORMANCE_BLOCK.Set
                    | CONFORMANCE_BLOCK.SelectiveAccess
                    | CONFORMANCE_BLOCK.EventNotification
                    | CONFORMANCE_BLOCK.Action,
                ProposedDlmsVersionNumber = 0x06,
                ClientMaxReceivePduSize = proposedMaxPduSize
            };

            // Only the LN_CIPHERING context stores a ciphered initiate request. Every other
            // context stores the plain one, and the ciphering argument is not used.
            if (context != COSEM_CONTEXT.LN_CIPHERING)
            {

                this.InitiateRequest = initiateRequest;
            }
            else if (ciphering != null)
            {
                this.CallingAPTitle = new ByteBuffer("444E563031323335").ToByteArray();
                var initiateRequestBytes = initiateRequest.ConvertToByteRepresentation();
                // The initiate request is serialized and encrypted, while InitiateRequest keeps
                // its earlier value. ConvertToByteRepresentation therefore writes the ciphered
                // form only when InitiateRequest is null.
                _gloInitiateRequest = ciphering.EncryptWithAuthenticationAndEncryption(new ByteBuffer(initiateRequestBytes)).ToByteArray();
            }
            else
            {
                throw new ArgumentNullException(string.Format(Properties.Messages.CanTBeNull, "ciphering"));
            }
            return initiateRequest;
        }
    }
}
