/*
 * Wraps a DLMS action-request APDU that carries one normal method invocation. Parse checks the tag
 * byte, reads a choice byte and passes the rest of the buffer to ActionRequestNormal.
 * ConvertToByteRepresentation takes its bytes entirely from ActionRequestNormal.
 * GenerateApdusForActionRequest builds the list of request APDUs for one method call, and
 * GetHeader starts a buffer with the tag byte.
 */
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Properties;
using DlmsAPI.Structures;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using static DlmsAPI.DlmsAPDU.InitiateRequest;

namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class ActionRequest : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.actionRequest;

        [XmlElement(Order = 1)]
        public ActionRequestNormal ActionRequestNormal;

        public PDU Tag { get { return _tag; } }

        /// <summary>
        /// Wypełnia pola komunikatu na podstawie bufora z bajtami odebranymi od liczniika
        /// </summary>
        public void Parse(ByteBuffer byteRepresentation)
        {
            var currentTag = byteRepresentation.ParseUInt8();
            // The first byte must be the actionRequest tag; any other value throws
            // InvalidEnumArgumentException before the choice byte is read.
            if (Tag != (PDU)currentTag)
                throw new InvalidEnumArgumentException("Invalid PDU type: " + currentTag);
            var choice = byteRepresentation.ParseUInt8();
            // Only the normal choice is decoded; any other choice byte throws
            // NotImplementedException.
            if (choice == ActionRequestNormal.SubType)
            {
                ActionRequestNormal = new ActionRequestNormal();
                ActionRequestNormal.Parse(byteRepresentation);
            }
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Tworzy bufor bajtów do wysłania do liczniika
        /// </summary>
        /// <returns>Tablica bajtów reprezentująca ramkę COSEM do wysłania</returns>
        public byte[] ConvertToByteRepresentation()
        {
            if (ActionRequestNormal != null)
            {
                // No tag or choice byte is added here; the result is exactly what
                // ActionRequestNormal produces, passed through a ByteBuffer.
                var byteBuffer = new ByteBuffer(ActionRequestNormal.ConvertToByteRepresentation());
                return byteBuffer.ToByteArray();
            }
            else
                throw new NotImplementedException();
        }

        public static List<IDlmsApdu> GenerateApdusForActionRequest(byte invokeAndPriority, MethodDescriptor methodDescriptor, byte[] methodParameters, ushort negoMaxApduSizeSendCorrected)
        {
            List<IDlmsApdu> generatedDlmsAPdus = new List<IDlmsApdu>();

            // if not set let's the exception handler do its work.
            if (methodDescriptor == null)
            {
                throw new ArgumentNullException(string.Format(Messages.CanTBeNull, "methodDescriptor"));
            }

            if (methodParameters == null)
            {
                throw new ArgumentNullException(string.Format(Messages.CanTBeNull, "value"));
            }

            ushort maxValueLengthToSend = negoMaxApduSizeSendCorrected;

            // One APDU is built only when the parameters are strictly shorter than the negotiated
            // limit. With a limit of 1024, 1023 bytes gives one APDU, while 1024 or more returns
            // an empty list because no other branch adds anything.
            if (methodParameters.Length < maxValueLengthToSend)
            {
                ActionRequest singleWrite = new ActionRequest
                {
                    ActionRequestNormal = new ActionRequestNormal
                    {
                        InvokeIdAndPriority = invokeAndPriority,
                        MethodDescriptor = methodDescriptor,
                        MethodInvocationParameters = methodParameters
                    }
                };
                generatedDlmsAPdus.Add(singleWrite);
            }

            return generatedDlmsAPdus;
        }

        /// <summary>
        /// Returns a new buffer holding only the actionRequest tag byte, so callers can append
        /// further fields.
        /// </summary>
        internal static ByteBuffer GetHeader()
        {
            var buffer = new ByteBuffer();
            buffer.AddUInt8((byte)_tag);
            return buffer;
        }
    }
}
