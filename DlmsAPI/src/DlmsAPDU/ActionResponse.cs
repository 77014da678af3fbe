/*
 * Wraps the DLMS action-response APDU and turns received responses into RequestResult records.
 * Parse checks the tag, reads a choice byte and passes the rest to ActionResponseNormal.
 * ConvertToByteRepresentation emits only what ActionResponseNormal produces. ProcessResponseApdus
 * walks a list of decoded APDUs in order. It stops with an exception at an ExceptionResponse and
 * otherwise collects one result for each ActionResponse that has a normal body.
 */
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Exceptions;
using DlmsAPI.Structures;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using static DlmsAPI.DlmsAPDU.InitiateRequest;

namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class ActionResponse : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.actionResponse;

        [XmlElement(Order = 1)]
        public ActionResponseNormal ActionResponseNormal;

        public PDU Tag { get { return _tag; } }

        /// <summary>
        /// Wypełnia pola komunikatu na podstawie bufora z bajtami odebranymi od liczniika
        /// </summary>
        public void Parse(ByteBuffer byteRepresentation)
        {
            var currentTag = byteRepresentation.ParseUInt8();
            // Any first byte other than the actionResponse tag throws
            // InvalidEnumArgumentException.
            if (Tag != (PDU)currentTag)
                throw new InvalidEnumArgumentException("Invalid PDU type: " + currentTag);
            var choice = byteRepresentation.ParseUInt8();
            // Only the normal choice is decoded; other choice values throw
            // NotImplementedException.
            if (choice == ActionResponseNormal.SubType)
            {
                ActionResponseNormal = new ActionResponseNormal();
                ActionResponseNormal.Parse(byteRepresentation);
            }
            else
                throw new NotImplementedException();
        }

        public byte[] ConvertToByteRepresentation()
        {
            if (ActionResponseNormal != null)
            {
                var byteBuffer = new ByteBuffer(ActionResponseNormal.ConvertToByteRepresentation());
                return byteBuffer.ToByteArray();
            }
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Results keep the order of the input APDUs. Entries whose exact type is neither
        /// ExceptionResponse nor ActionResponse add nothing.
        /// </summary>
        public static List<RequestResult> ProcessResponseApdus(List<IDlmsApdu> dlmsAPdus, bool isActionWithList = false)
        {
            List<RequestResult> requestResult = new List<RequestResult>();
            RequestResult rr = null;

            foreach (IDlmsApdu pdu in dlmsAPdus)
            {
                // GetType is compared for exact equality, so subclasses do not match. An
                // ExceptionResponse anywhere in the list throws FrameCosemException, and no
                // results gathered before it are returned.
                if (pdu.GetType() == typeof(ExceptionResponse))
                {
                    throw new FrameCosemException(((ExceptionResponse)pdu).GetReadableMessage());
                }

                if (pdu.GetType() == typeof(ActionResponse))
                {
                    var value = (ActionResponse)pdu;
                    if (value.ActionResponseNormal != null)
                    {
                        // The constructor gets only the PDU kind. The action Result byte becomes
                        // ResponseStatus by a cast to COSEM_DATA_ACCESS_RESULT.
                        rr = new RequestResult(null, PDU.actionResponse, null)
                        {
                            ResponseStatus = (COSEM_DATA_ACCESS_RESULT)value.ActionResponseNormal.Result,
                        };

                        // Return parameters are optional. Without them,
                        // ActionResponseReturnParametersStatus and ResponseData keep
                        // RequestResult's defaults.
                        if (value.ActionResponseNormal.ReturnParameters != null)
                        {
                            var daResult = value.ActionResponseNormal.ReturnParameters.DataAccessResult;
                            var responseData = value.ActionResponseNormal.ReturnParameters.Data;

                            rr.ActionResponseReturnParametersStatus = (COSEM_DATA_ACCESS_RESULT)daResult;
                            rr.ResponseData = new ByteBuffer(responseData);
                        }
                        requestResult.Add(rr);
                        // Resetting rr after each add keeps the check after the loop from adding
                        // the same result a second time.
                        rr = null;
                    }
                    else
                        throw new NotImplementedException();
                }
            }

            if (rr != null)
                requestResult.Add(rr);
            return requestResult;
        }

        /// <summary>
        /// Returns a new buffer holding only the actionResponse tag byte.
        /// </summary>
        internal static ByteBuffer GetHeader()
        {
            var buffer = new ByteBuffer();
            buffer.AddUInt8((byte)_tag);
            return buffer;
        }
    }
}
