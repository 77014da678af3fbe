/*
 * Reads and writes the normal form of an action response: an invoke id, an action result byte, and
 * optional return parameters holding either encoded data or a data-access error code. Parse starts
 * after the tag and subtype bytes. ConvertToByteRepresentation builds the whole APDU from
 * ActionResponse.GetHeader, subtype 1 and the fields in that same order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using DlmsAPI.Exceptions;

using CosemDlmsUtilities.CosemTypes;


namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class ActionResponseNormal : IDlmsApdu
    {
        private static readonly PDU _tag = PDU.actionResponse;
        internal const int SubType = 1;

        [XmlElement(Order = 1)]
        public byte InvokeIdAndPriority;

        public PDU Tag => _tag;

        [XmlElement(Order = 2)]
        public ActionResult Result;

        [XmlElement(Order = 3)]
        public GetDataResult ReturnParameters;

        public void Parse(ByteBuffer byteRepresentation)
        {
            InvokeIdAndPriority = byteRepresentation.ParseUInt8();
            Result = (ActionResult)byteRepresentation.ParseUInt8();
            // The return-parameters part is optional at the end of the buffer: if nothing follows
            // the result byte, ReturnParameters stays null, and it also stays null when the
            // present flag is 0.
            if (byteRepresentation.NotEnd())
            {
                var returnParametersPresentFlag = byteRepresentation.ParseUInt8();
                if (returnParametersPresentFlag == 0) return;
                ReturnParameters = new GetDataResult();
                // Choice 0 means encoded data follows. Any other choice byte is treated as an
                // error, so Data stays null and DataAccessResult takes the next byte.
                var returnParametersType = byteRepresentation.ParseUInt8();
                if (returnParametersType == 0)
                {
                    ReturnParameters.Data = byteRepresentation.ParseData().ToByteArray();
                }
                else
                {
                    ReturnParameters.DataAccessResult = (DataAccessResult)byteRepresentation.ParseUInt8();
                }
            }
        }

        public byte[] ConvertToByteRepresentation()
        {
            ByteBuffer ActionResponseNormalByteArray = ActionResponse.GetHeader();
            ActionResponseNormalByteArray.AddUInt8(SubType);
            ActionResponseNormalByteArray.AddUInt8(InvokeIdAndPriority);
            ActionResponseNormalByteArray.AddUInt8((byte)Result);
            if (null != ReturnParameters)
            {
                ActionResponseNormalByteArray.AddUInt8(0x01);
                // A DataAccessResult of 0 writes choice 0 followed by the Data bytes; any other
                // value writes choice 1 followed by the DataAccessResult byte.
                if (ReturnParameters.DataAccessResult == DataAccessResult.Success)
                {
                    ActionResponseNormalByteArray.AddUInt8(0x00);
                    if (ReturnParameters.Data != null)
                    {
                        ActionResponseNormalByteArray.AddRange(ReturnParameters.Data);
                    }
                }
                else
                {
                    ActionResponseNormalByteArray.AddUInt8(0x01);
                    ActionResponseNormalByteArray.AddUInt8((byte)ReturnParameters.DataAccessResult);
                }
            }
            else
            {
                // A null ReturnParameters writes present flag 0 and nothing more, which is the
                // shape Parse reads back as absent.
                ActionResponseNormalByteArray.AddUInt8(0x00);
            }

            return ActionResponseNormalByteArray.ToArray();
        }
    }
}
