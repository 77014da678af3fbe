/*
 * Reads and writes a normal get response: an invoke id, then a choice byte selecting either
 * encoded data or a data-access error code. Parse starts after the tag and subtype bytes and
 * always creates a Result. ConvertToByteRepresentation writes the header, subtype 1, the invoke id
 * and the result. GetDataAccessResult and GetData read straight from Result, so they fail with a
 * null reference until Result is set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using DlmsAPI.Exceptions;

using CosemDlmsUtilities.CosemTypes;


namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class GetResponseNormal : IDlmsApdu
    {
        static readonly PDU _tag = PDU.getResponse;
        internal const int SubType = 1;

        [XmlElement(Order = 1)]
        public byte InvokeIdAndPriority;

        public PDU Tag => _tag;

        [XmlElement(Order = 2)]
        public GetDataResult Result;

        public void Parse(ByteBuffer byteRepresentation)
        {
            InvokeIdAndPriority = byteRepresentation.ParseUInt8();

            byte choice = byteRepresentation.ParseUInt8();
            Result = new GetDataResult();
            // Choice 0 stores the data and leaves DataAccessResult at its default. Any other
            // choice stores the next byte as the error code and leaves Data null.
            if (choice == 0)
            {
                Result.Data = byteRepresentation.ParseData().ToByteArray();
            }
            else
            {
                Result.DataAccessResult = (DataAccessResult)byteRepresentation.ParseUInt8();
            }
        }

        public byte[] ConvertToByteRepresentation()
        {
            ByteBuffer GetResponseNormalByteArray = GetResponse.GetHeader();
            GetResponseNormalByteArray.AddUInt8(SubType);
            GetResponseNormalByteArray.AddUInt8(InvokeIdAndPriority);
            if (Result != null)
            {
                // On Success, the enum value itself is written as the choice byte, followed by
                // Data, which must be set. Any other code writes choice 0x01 and then the code.
                if (Result.DataAccessResult == DataAccessResult.Success)
                {
                    GetResponseNormalByteArray.AddUInt8((byte)Result.DataAccessResult);
                    if (null != Result.Data)
                    {
                        GetResponseNormalByteArray.AddRange(Result.Data);
                    }
                    else
                    {
                        throw new ArgumentNullException(string.Format(Properties.Messages.CanTBeNull, "DataAccessResult"));
                    }
                }
                else
                {
                    GetResponseNormalByteArray.AddUInt8(0x01);
                    GetResponseNormalByteArray.AddUInt8((byte)Result.DataAccessResult);
                }
            }
            else
            {
                throw new ArgumentNullException(string.Format(Properties.Messages.CanTBeNull, "Result"));
            }
            return GetResponseNormalByteArray.ToArray();
        }

        public DataAccessResult GetDataAccessResult()
        {
            return Result.DataAccessResult;
        }

        public byte[] GetData()
        {
            return Result.Data;
        }
    }
}
