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
    /// <summary>
    /// Get response; only the normal form, choice 1, is handled.
    /// </summary>
    [XmlRoot(IsNullable = true)]
    public class GetResponse : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.getResponse;

        [XmlElement(Order = 1)]
        public GetResponseNormal GetResponseNormal;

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
            // This choice byte selects the response form; any value other than 1 throws.
            var i = byteRepresentation.ParseUInt8();
            if (i == 1)
            {
                this.GetResponseNormal = new GetResponseNormal();
                this.GetResponseNormal.Parse(byteRepresentation);
            }
            else
                throw new NotImplementedException();
        }

        public byte[] ConvertToByteRepresentation()
        {
            if (this.GetResponseNormal != null)
            {
                var data = new ByteBuffer(this.GetResponseNormal.ConvertToByteRepresentation());
                return data.ToByteArray();
            }
            throw new NotImplementedException();
        }
        #endregion

        /// <summary>
        /// Turns each response into one result holding its data and access status. An exception
        /// response stops the whole batch by throwing.
        /// </summary>
        public static List<RequestResult> ProcessResponseApdus(List<IDlmsApdu> dlmsApdus, bool isGetWithList = false)
        {
            var ret = new List<RequestResult>();
            RequestResult lastResult = null;
            foreach (var apdu in dlmsApdus)
            {
                if (apdu.GetType() == typeof(ExceptionResponse))
                {
                    throw new FrameCosemException(((ExceptionResponse)apdu).GetReadableMessage());
                }
                // Any other response type fails this cast with InvalidCastException.
                var getResponse = (GetResponse)apdu;

                if (getResponse.GetResponseNormal != null)
                {
                    ByteBuffer data = null;
                    if (getResponse.GetResponseNormal.GetData() != null)
                    {
                        data = new ByteBuffer(getResponse.GetResponseNormal.GetData());
                    }
                    lastResult = new RequestResult(null, PDU.getResponse, data)
                    {
                        ResponseStatus = (COSEM_DATA_ACCESS_RESULT)getResponse.GetResponseNormal.GetDataAccessResult()
                    };
                    ret.Add(lastResult);
                    // Each result is added right after it is built and lastResult is reset, so the
                    // check after the loop never adds anything.
                    lastResult = null;
                }
                else
                    throw new NotImplementedException();
            }
            if (lastResult != null)
                ret.Add(lastResult);
            return ret;
        }

        /// <summary>
        /// Returns a buffer holding only the response tag byte.
        /// </summary>
        internal static ByteBuffer GetHeader()
        {
            var frame = new ByteBuffer();
            frame.AddUInt8((byte)GetResponse._tag);
            return frame;
        }

        public uint? GetBlockNumber()
        {
            return null;
        }
    }
}
