/*
 * Parses an association response from its tagged byte form into nullable fields and nested
 * objects. Parse checks the leading tag, skips the overall length, then reads each item's tag,
 * takes its value as a separate sub-buffer and dispatches on the tag. The result source
 * diagnostic, initiate response and confirmed service error are each parsed by their own class
 * from the item's sub-buffer, while a ciphered initiate response is only copied into an internal
 * field. Writing back to bytes is not supported.
 */
using CosemDlmsUtilities.CosemTypes;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DlmsAPI.DlmsAPDU
{
    /// <summary>
    /// Association response; it can only be parsed, and converting it to bytes always throws.
    /// </summary>
    [XmlRoot(IsNullable = true)]
    public class AssociationResponse : IDlmsApdu
    {
        /// <summary>
        /// The only tag Parse accepts as the first byte; Tag returns it.
        /// </summary>
        private static readonly PDU _tag = PDU.aare;

        [XmlElement(Order = 1)]
        public COSEM_CONTEXT? ApplicationContextName;
        /// <summary>
        /// Stays null unless item 162 is present and its content starts with bytes 2 then 1.
        /// </summary>
        [XmlElement(Order = 2)]
        public byte? AssociationResult;
        [XmlElement(Order = 3)]
        public ResultSourceDiagnostic ResultSourceDiagnostic;
        [XmlElement(Order = 4, DataType = "hexBinary", IsNullable = false)]
        public byte[] RespondingAPTitle { get; set; }
        /// <summary>
        /// Holds the value after its unused bits are shifted out; null unless item 136 appears, and
        /// then ShouldSerializeResponderACSERequirement keeps it out of the XML.
        /// </summary>
        [XmlElement(Order = 5)]
        public byte? ResponderACSERequirement;
        [XmlElement(Order = 6)]
        public PASSWORD_TYPE? MechanismName;
        [XmlElement(Order = 7, DataType = "hexBinary", IsNullable = false)]
        public byte[] RespondingAuthenticationValue { get; set; }
        [XmlElement(Order = 8)]
        public ConfirmedServiceError ConfirmedServiceError;
        [XmlElement(Order = 9)]
        public InitiateResponse InitiateResponse;

        /// <summary>
        /// No byte of the user-information content is consumed before this copy, unlike the request
        /// parser, which reads the tag and length first; XmlIgnore keeps it out of the XML.
        /// </summary>
        [XmlIgnore]
        internal byte[] _gloInitiateResponse;

        #region IDlmsApdu 成员

        public PDU Tag
        {
            get
            {
                return _tag;
            }
        }

        /// <summary>
        /// XmlSerializer calls a public ShouldSerialize method named after a member to decide
        /// whether to write it, so a null mechanism is left out.
        /// </summary>
        public bool ShouldSerializeMechanismName()
        {
            return this.MechanismName != null;
        }

        public bool ShouldSerializeResponderACSERequirement()
        {
            return this.ResponderACSERequirement != null;
        }

        /// <summary>
        /// Walks the tagged items the same way as the request parser; unknown tags are skipped.
        /// </summary>
        public void Parse(ByteBuffer byteRepresentation)
        {
            var tag = byteRepresentation.ParseUInt8();
            if ((byte)this.Tag != tag)
            {
                throw new InvalidEnumArgumentException("Invalid PDU type: " + tag);
            }
            // The declared total length is read only to move past it; the loop below stops at the
            // end of the buffer instead.
            byteRepresentation.ParseLength8182();
            while (byteRepresentation.NotEnd())
            {
                var tagFrame = byteRepresentation.ParseUInt8();
                var frame = byteRepresentation.ParseData(true);
                switch (tagFrame)
                {
                    case 161:
                        // The item must hold byte 6 followed by a length-prefixed identifier;
                        // otherwise the context stays null.
                        if (frame.ParseUInt8() == 6)
                        {
                            frame = frame.ParseData(true);
                            // Unlike the request parser there is no length check here; the last
                            // byte of the identifier is always taken.
                            this.ApplicationContextName = (COSEM_CONTEXT)frame[frame.Count - 1];
                        }
                        break;
                    case 162:
                        // Both checks must pass, read in order, before the third byte is taken as
                        // the result; otherwise AssociationResult stays null.
                        if (frame.ParseUInt8() == 2 && frame.ParseUInt8() == 1)
                        {
                            this.AssociationResult = frame.ParseUInt8();
                        }
                        break;
                    case 163:
                        // The diagnostic receives the whole item sub-buffer, since no inner byte
                        // is read here first.
                        this.ResultSourceDiagnostic = new ResultSourceDiagnostic();
                        this.ResultSourceDiagnostic.Parse(frame);
                        break;
                    case 164:
                        // The title is kept only when the inner byte is 4; the length-prefixed
                        // value after it is copied.
                        if (frame.ParseUInt8() == 4)
                        {
                            frame = frame.ParseData(true);
                            RespondingAPTitle = frame.ToByteArray();
                        }
                        break;
                    case 170:
                        // Kept only when the inner byte is 128, then copied from the
                        // length-prefixed value that follows.
                        if (frame.ParseUInt8() == 128)
                        {
                            this.RespondingAuthenticationValue = frame.ParseData(true).ToByteArray();
                        }
                        break;
                    case 136:
                        {
                            // Same shift rule as the request: 7 unused bits and a byte of 0x80
                            // give 1.
                            var unusedBits = frame.ParseUInt8();
                            this.ResponderACSERequirement = (byte)(frame.ParseUInt8() >> unusedBits);
                        }
                        break;
                    case 137:
                        // Takes the last byte of the mechanism identifier whatever its length.
                        this.MechanismName = (PASSWORD_TYPE)frame[frame.Count - 1];
                        break;
                    case 190:// User Information
                        // User information must start with byte 4 and a length-prefixed content;
                        // otherwise the item is ignored.
                        if (frame.ParseUInt8() == 4)
                        {
                            frame = frame.ParseData(true);
                            // The first byte picks the inner reply type; anything other than an
                            // initiate response, its ciphered form (kept whole for the protocol to
                            // decrypt) or a service error throws NotSupportedException.
                            var pdu = (PDU)frame[0];
                            switch (pdu)
                            {
                                case PDU.initiateResponse:
                                    if (frame.NotEnd())
                                    {
                                        this.InitiateResponse = new InitiateResponse();
                                        this.InitiateResponse.Parse(frame);
                                    }
                                    break;
                                case PDU.glo_initiateResponse:
                                    this._gloInitiateResponse = frame.ToByteArray();
                                    break;
                                case PDU.confirmedServiceError:
                                    this.ConfirmedServiceError = new ConfirmedServiceError();
                                    this.ConfirmedServiceError.Parse(frame);
                                    break;
                                default:
                                    throw new NotSupportedException(pdu.ToString());
                            }
                        }
                        break;
                    default: break;
                }
            }
        }

        public byte[] ConvertToByteRepresentation()
        {
            // The message is built from the default ToString, which gives the full type name,
            // since the class does not override it.
            throw new NotImplementedException(ToString() + ".ConvertToByteRepresentation()");
        }

        #endregion
    }
}
