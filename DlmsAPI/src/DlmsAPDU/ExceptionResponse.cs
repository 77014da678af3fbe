/*
 * Reads and writes a three-byte exception-response APDU: tag, state error and service error, each
 * error stored as an enum cast from one byte. GetReadableMessage joins both enum names into one
 * line.
 */
using System.ComponentModel;
using System.Xml.Serialization;

using DlmsAPI.Exceptions;

using CosemDlmsUtilities.CosemTypes;


namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class ExceptionResponse : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.exceptionResponse;
        public PDU Tag => _tag;

        [XmlElement()]
        public ExceptionStateError StateError;

        [XmlElement()]
        public ExceptionServiceError ServiceError;

        public void Parse(ByteBuffer byteRepresentation)
        {
            byte pduType = byteRepresentation.ParseUInt8();
            // The tag is checked here, but the two bytes that follow are cast without range
            // checks, so unknown codes are kept as unnamed enum values.
            if ((byte)Tag != pduType) throw new InvalidEnumArgumentException("Invalid PDU type: " + pduType.ToString());

            StateError = (ExceptionStateError)byteRepresentation.ParseUInt8();
            ServiceError = (ExceptionServiceError)byteRepresentation.ParseUInt8();
        }

        public byte[] ConvertToByteRepresentation()
        {
            ByteBuffer ExceptionResponseByteArray = new ByteBuffer();
            ExceptionResponseByteArray.AddUInt8((byte)Tag);
            ExceptionResponseByteArray.AddUInt8((byte)StateError);
            ExceptionResponseByteArray.AddUInt8((byte)ServiceError);

            return ExceptionResponseByteArray.ToByteArray();
        }

        public string GetReadableMessage()
        {
            // An enum value with no named member prints as its number.
            return "ExceptionResponse : " + StateError.ToString() + " : " + ServiceError.ToString();
        }
    }
}
