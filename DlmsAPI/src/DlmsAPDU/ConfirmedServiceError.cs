/*
 * Reads and writes a confirmed-service-error APDU: a tag byte, a service byte, then a ServiceError
 * whose own Parse and ConvertToByteRepresentation handle the remaining bytes. Unlike the subtype
 * classes, Parse here consumes and checks the tag itself. ErrorDetailsAsString turns the parsed
 * values into a message for display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using CosemDlmsUtilities.CosemTypes;

using DlmsAPI.Exceptions;


namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class ConfirmedServiceError : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.confirmedServiceError;

        public PDU Tag => _tag;

        [XmlElement(Order = 1)]
        public byte Service;

        [XmlElement(Order = 2)]
        public ServiceError ServiceError;

        public void Parse(ByteBuffer byteRepresentation)
        {
            byte pduType = byteRepresentation.ParseUInt8();
            // A wrong first byte throws before any field is assigned, so the object keeps its
            // earlier values.
            if ((byte)Tag != pduType) throw new InvalidEnumArgumentException("Invalid PDU type: " + pduType.ToString());

            Service = byteRepresentation.ParseUInt8();
            ServiceError = new ServiceError();
            ServiceError.Parse(byteRepresentation);
        }

        public byte[] ConvertToByteRepresentation()
        {
            if (ServiceError == null)
                throw new ArgumentNullException(string.Format(Properties.Messages.CanTBeNull, nameof(ServiceError)));

            ByteBuffer ConfirmedServiceErrorByteArray = new ByteBuffer();
            ConfirmedServiceErrorByteArray.AddUInt8((byte)Tag);
            ConfirmedServiceErrorByteArray.AddUInt8(Service);
            byte[] serviceError = ServiceError.ConvertToByteRepresentation();
            ConfirmedServiceErrorByteArray.AddRange(new ByteBuffer(serviceError));
            return ConfirmedServiceErrorByteArray.ToByteArray();
        }

        public string ErrorDetailsAsString()
        {
            if (ServiceError == null)
                throw new ArgumentNullException(string.Format(Properties.Messages.CanTBeNull, nameof(ServiceError)));

            // Service 1 with an Initiate error of Other is reported as an association failure with
            // a hint about keys; every other combination falls through to the generic text below.
            if (Service == 1 && ServiceError.Initiate.HasValue)
            {
                Initiate? init = ServiceError.Initiate;
                if (init != null && init == Initiate.Other)
                    return Properties.Messages.msgAssociationError + " " + Properties.Messages.msgProbablyWrongKeys;
            }

            // Service is cast to the outer DlmsAPI.ConfirmedServiceError enum to get its name; a
            // value with no named member prints as its number.
            return PDU.confirmedServiceError.ToString() + " : " + ((DlmsAPI.ConfirmedServiceError)this.Service).ToString() + " : " + this.ServiceError.ErrorDetailsAsString();
        }
    }
}
