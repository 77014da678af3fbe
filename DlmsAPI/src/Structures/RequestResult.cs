/*
 * Carries the outcome of one COSEM request: the member requested, the data-access status, the
 * returned data and the PDU type of the reply. CheckResponseStatus turns any non-success status
 * into a CosemDataAccessResultException with a formatted message, while IsSuccess only tests the
 * status. The static helpers write statuses to the communication log under the COSEM.RECEIVED
 * section.
 */
using System;
using ElneLio.Communication.Logging;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Exceptions;
using DlmsAPI.Properties;

namespace DlmsAPI.Structures 
{ 
    public class RequestResult
    {
        public CosemMember RequestMember;
        public COSEM_DATA_ACCESS_RESULT? ResponseStatus;
        public ByteBuffer ResponseData;
        public PDU ResponsePduType;
        public COSEM_DATA_ACCESS_RESULT? ActionResponseReturnParametersStatus;
        
        public RequestResult()
        {
            // A default instance starts as a failure, so IsSuccess stays false until a status is
            // assigned. The other constructors leave the status null, which also does not count as
            // success.
            ResponseStatus = COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_OTHER_REASON;
        }

        public RequestResult(CosemMember requestMember, ByteBuffer responseData)
        {
            RequestMember = requestMember;
            ResponseData = responseData;
        }

        public RequestResult(CosemMember requestMember, PDU responsePduType, ByteBuffer responseData)
        {
            RequestMember = requestMember;
            ResponseData = responseData;
            ResponsePduType = responsePduType;
        }

        public void CheckResponseStatus()
        {
            if (ResponseStatus == COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS)
            {
                return;
            }
            // Attributes and methods use different message templates; both are given the member
            // id, its OBIS code and this method's name.
            string message = string.Format(RequestMember.IsAttribute() ? Messages.msgAttributeAccessError : Messages.msgMethodAccessError, RequestMember.Id, RequestMember.Obis, nameof(CheckResponseStatus));
            // When a PDU type is known, its upper-case name and one space prefix the message. The
            // status byte is passed in the exception.
            string pdu = (ResponsePduType == PDU.none) ? "" : ResponsePduType.ToString().ToUpperInvariant();
            throw new CosemDataAccessResultException((string.IsNullOrEmpty(pdu) ? pdu : pdu + " ") + message, (byte)ResponseStatus.Value);
        }

        public bool IsSuccess()
        {
           return ResponseStatus == COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS;
        }

        /// <summary>
        /// Shows the byte as its enum name plus two hex digits. A byte with no matching enum member
        /// shows its number in place of a name.
        /// </summary>
        public static void WriteResponseStatusToLog(byte responseStatus)
        {
            var responseStatusAsHex = ((COSEM_DATA_ACCESS_RESULT)responseStatus).ToString() + " (0x" + responseStatus.ToString("X2") + ")";
            Log("COSEM.RECEIVED", "received_frame_status=" + responseStatusAsHex, false);
        }

        public static void WriteSafeQueueRequestResultToLog(RequestResult? result, uint index)
        {
            if (result == null)
            {
                return;
            }
            if (result.ResponseStatus == COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS)
            {
                return;
            }
            // Skips null results and successes. A null status is logged as 0xFF; any other status
            // is logged as its name with its numeric value in hex.
            var responseStatusAsByte = 0xff;  // Can be DataAccessResult or ret DataAccessResult
            if (result.ResponseStatus != null)
            {
                responseStatusAsByte = (int)result.ResponseStatus;
            }
            var responseStatus = (COSEM_DATA_ACCESS_RESULT)responseStatusAsByte;
            var responseStatusAsHex = responseStatus.ToString() + " (0x" + responseStatusAsByte.ToString("X2") + ")";
            var methodOrAttribute = result.RequestMember.ToString();
                var text = $"SafeQueueResults[{index}]=" + result.ResponsePduType.ToString() + " " + responseStatusAsHex + " " + methodOrAttribute;
            Log("COSEM.RECEIVED", text, false);
        }

        /// <summary>
        /// All entries from this class go to the shared communication log without a timestamp.
        /// </summary>
        private static void Log(string section, string text, bool includeTimeStamp)
        {
            CommunicationLogManager.Log(section, text, includeTimeStamp);
        }
    } // class
}
