/*
 * Wraps the three forms of a get request (normal, next block and with list) and routes bytes to
 * whichever one applies. Parse checks the tag, reads the subtype byte and hands the rest of the
 * buffer to a new instance of the matching class. ConvertToByteRepresentation delegates to the
 * first form that is set. Each form starts its output from GetHeader, so the tag byte is written
 * exactly once.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using DlmsAPI.Exceptions;

using CosemDlmsUtilities.CosemTypes;


namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class GetRequest : IDlmsApdu
    {
        static readonly PDU _tag = PDU.getRequest;
        public PDU Tag => _tag;

        [XmlElement(Order = 1)]
        public GetRequestNormal GetRequestNormal;

        [XmlElement(Order = 2)]
        public GetRequestNext GetRequestNext;

        [XmlElement(Order = 3)]
        public GetRequestWithList GetRequestWithList;


        public void Parse(ByteBuffer byteRepresentation)
        {
            byte pduType = byteRepresentation.ParseUInt8();
            if ((byte)Tag != pduType) throw new InvalidEnumArgumentException("Invalid PDU type: " + pduType.ToString());

            var getRequestType = byteRepresentation.ParseUInt8();
            // Subtypes 1, 2 and 3 select normal, next and with-list; any other value throws
            // NotImplementedException after the tag and subtype have already been consumed.
            switch (getRequestType)
            {
                case GetRequestNormal.SubType:
                    {
                        GetRequestNormal = new GetRequestNormal();
                        GetRequestNormal.Parse(byteRepresentation);
                        break;
                    }
                case GetRequestNext.SubType:
                    {
                        GetRequestNext = new GetRequestNext();
                        GetRequestNext.Parse(byteRepresentation);
                        break;
                    }
                case GetRequestWithList.SubType:
                    {
                        GetRequestWithList = new GetRequestWithList();
                        GetRequestWithList.Parse(byteRepresentation);
                        break;
                    }
                default:
                    {
                        throw new NotImplementedException();
                    }
            }
        }

        /// <summary>
        /// Checks Normal, then Next, then WithList, so when more than one is set only the first is
        /// written; if none is set it throws NotImplementedException.
        /// </summary>
        public byte[] ConvertToByteRepresentation()
        {
            if (GetRequestNormal != null)
            {
                ByteBuffer buffer = new ByteBuffer(GetRequestNormal.ConvertToByteRepresentation());
                return buffer.ToByteArray();
            }
            if (GetRequestNext != null)
            {
                ByteBuffer buffer = new ByteBuffer(GetRequestNext.ConvertToByteRepresentation());
                return buffer.ToByteArray();
            }
            if (GetRequestWithList != null)
            {
                ByteBuffer buffer = new ByteBuffer(GetRequestWithList.ConvertToByteRepresentation());
                return buffer.ToByteArray();
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Starts a buffer holding only the get-request tag byte; each subtype then appends its
        /// subtype, invoke id and body. A next request with invoke id 0xC1 and block 5 gives the
        /// tag, 0x02, 0xC1, then four bytes of block number.
        /// </summary>
        internal static ByteBuffer GetHeader()
        {
            ByteBuffer GetRequestByteArray = new ByteBuffer();
            GetRequestByteArray.AddUInt8((byte)_tag);
            return GetRequestByteArray;
        }
    }
}
