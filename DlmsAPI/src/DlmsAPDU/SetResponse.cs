/*
 * Decodes set responses in normal form and reports their outcome. Parse accepts only the normal
 * form. ProcessResponseApdus turns each SetResponse in a sequence into a RequestResult that holds
 * only an access status, and stops on an exception response. CheckResponseStatus tests a single
 * APDU for success.
 */
using CosemDlmsUtilities.CosemHelpers;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Exceptions;
using DlmsAPI.Structures;
using DlmsAPI.Tracing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class SetResponse : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.setResponse;

        [XmlElement(Order = 1)]
        public SetResponseNormal SetResponseNormal;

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
            // The choice byte must equal SetResponseNormal.SubType; any other form throws
            // NotImplementedException.
            var i = byteRepresentation.ParseUInt8();
            if (i == SetResponseNormal.SubType)
            {
                this.SetResponseNormal = new SetResponseNormal();
                this.SetResponseNormal.Parse(byteRepresentation);
            }
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Writes only the normal form and throws without it.
        /// </summary>
        public byte[] ConvertToByteRepresentation()
        {
            if (this.SetResponseNormal != null)
            {
                var data = new ByteBuffer(this.SetResponseNormal.ConvertToByteRepresentation());
                return data.ToByteArray();
            }
            throw new NotImplementedException();
        }
        #endregion

        /// <summary>
        /// Results carry no data, only a status. APDUs that are neither ExceptionResponse nor
        /// SetResponse are skipped, so the result count can be smaller than the input count.
        /// </summary>
        public static List<RequestResult> ProcessResponseApdus(List<IDlmsApdu> dlmsApdus, bool isSetWithList = false)
        {
            var ret = new List<RequestResult>();
            RequestResult lastResult = null;
            foreach (var apdu in dlmsApdus)
            {
                if (apdu.GetType() == typeof(ExceptionResponse))
                {
                    throw new FrameCosemException(((ExceptionResponse)apdu).GetReadableMessage());
                }
                if (apdu.GetType() == typeof(SetResponse))
                {
                    var setResponse = (SetResponse)apdu;

                    if (setResponse.SetResponseNormal != null)
                    {
                        lastResult = new RequestResult(null, PDU.setResponse, null)
                        {
                            ResponseStatus = (COSEM_DATA_ACCESS_RESULT)setResponse.SetResponseNormal.DataAccessResult
                        };
                        ret.Add(lastResult);
                        lastResult = null;
                    }
                    else
                        throw new NotImplementedException();
                }
            }
            if (lastResult != null)
                ret.Add(lastResult);
            return ret;
        }

        /// <summary>
        /// Returns true only for a SetResponse in normal form whose result is Success. Any other
        /// APDU type gives false, and a SetResponse without the normal form throws.
        /// </summary>
        public static bool CheckResponseStatus(IDlmsApdu dlmsAPdu, bool isSetWithList = false)
        {
            if (dlmsAPdu.GetType() == typeof(SetResponse))
            {
                var setResponse = (SetResponse)dlmsAPdu;

                if (setResponse.SetResponseNormal != null)
                {
                    return setResponse.SetResponseNormal.DataAccessResult == DataAccessResult.Success;
                }
                else
                    throw new NotImplementedException();
            }
            return false;
        }

        /// <summary>
        /// Returns a buffer holding only the tag byte, for a caller to append the rest.
        /// </summary>
        internal static ByteBuffer GetHeader()
        {
            var frame = new ByteBuffer();
            frame.AddUInt8((byte)SetResponse._tag);
            return frame;
        }
    }
}
