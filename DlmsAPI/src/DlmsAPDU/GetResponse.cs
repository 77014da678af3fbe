/*
 * Decodes get responses from a server and turns them into RequestResult entries. Parse reads the
 * tag and a choice byte, then fills either GetResponseNormal or the list of per-attribute results.
 * ProcessResponseApdus walks a sequence of parsed APDUs and stops on an exception response; it
 * gives one result for a normal response and one for each list entry. Only the normal form can be
 * written back.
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
    /// <summary>
    /// Get response; the normal form, choice 1, and the with-list form, choice 3, are handled.
    /// </summary>
    [XmlRoot(IsNullable = true)]
    public class GetResponse : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.getResponse;

        /// <summary>
        /// Parse sets this for choice 1 and leaves GetResponseWithList null.
        /// </summary>
        [XmlElement(Order = 1)]
        public GetResponseNormal GetResponseNormal;

        /// <summary>
        /// Parse fills this for choice 3, with one entry per attribute in wire order.
        /// </summary>
        [XmlArray(Order = 2)]
        public List<GetDataResult> GetResponseWithList;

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
            // This choice byte selects the response form; any value other than 1 or 3 throws.
            var i = byteRepresentation.ParseUInt8();
            if (i == GetResponseNormal.SubType)
            {
                this.GetResponseNormal = new GetResponseNormal();
                this.GetResponseNormal.Parse(byteRepresentation);
            }
            else if (i == 3)
            {
                // Invoke id, the count, then per attribute choice 0 and one data element, or
                // choice 1 and an access result.
                byteRepresentation.ParseUInt8();
                // With a count of 2, two results are read back to back, each starting with its own
                // choice byte, and the list keeps that order.
                var count = byteRepresentation.ParseLength8182();
                this.GetResponseWithList = new List<GetDataResult>();
                for (var n = 0; n < count; n++)
                {
                    var result = new GetDataResult();
                    if (byteRepresentation.ParseUInt8() == 0)
                        result.Data = byteRepresentation.ParseMultipleData().ToByteArray();
                    else
                        result.DataAccessResult = (DataAccessResult)byteRepresentation.ParseUInt8();
                    this.GetResponseWithList.Add(result);
                }
            }
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Only the normal form is serialized; a response holding just the with-list form throws
        /// NotImplementedException.
        /// </summary>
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
        /// Each APDU must be an ExceptionResponse, which stops processing with a
        /// FrameCosemException, or a GetResponse; any other type fails the cast. Results keep the
        /// order of the APDUs and of their list entries.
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
                var getResponse = (GetResponse)apdu;

                if (getResponse.GetResponseNormal != null)
                {
                    ByteBuffer data = null;
                    // A normal response without data gives a result with null data, and its status
                    // carries the outcome.
                    if (getResponse.GetResponseNormal.GetData() != null)
                    {
                        data = new ByteBuffer(getResponse.GetResponseNormal.GetData());
                    }
                    lastResult = new RequestResult(null, PDU.getResponse, data)
                    {
                        ResponseStatus = (COSEM_DATA_ACCESS_RESULT)getResponse.GetResponseNormal.GetDataAccessResult()
                    };
                    ret.Add(lastResult);
                    lastResult = null;
                }
                else if (getResponse.GetResponseWithList != null)
                {
                    foreach (var result in getResponse.GetResponseWithList)
                    {
                        // An entry with null Data gets a null buffer, and each entry's
                        // DataAccessResult becomes its status.
                        ret.Add(new RequestResult(null, PDU.getResponse, result.Data == null ? null : new ByteBuffer(result.Data))
                        {
                            ResponseStatus = (COSEM_DATA_ACCESS_RESULT)result.DataAccessResult
                        });
                    }
                }
                else
                    throw new NotImplementedException();
            }
            if (lastResult != null)
                ret.Add(lastResult);
            return ret;
        }

        /// <summary>
        /// Returns a buffer holding only the tag byte, for a caller to append the rest of a
        /// response.
        /// </summary>
        internal static ByteBuffer GetHeader()
        {
            var frame = new ByteBuffer();
            frame.AddUInt8((byte)GetResponse._tag);
            return frame;
        }

        /// <summary>
        /// Always returns null for this type.
        /// </summary>
        public uint? GetBlockNumber()
        {
            return null;
        }
    }
}
