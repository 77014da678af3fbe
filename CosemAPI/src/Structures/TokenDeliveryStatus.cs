/*
 * Pairs a TokenStatusCode with a BitString data value and turns them into a Polish-language
 * message. GetDescription sends the four *_OK codes to GetMessageForSuccessDelivery, which decodes
 * DataValue through TokenDescriptor. It sends the failure codes and
 * TOKEN_RECEIVED_AND_NOT_YET_PROCESSED to GetMessageForUnsuccessDelivery. Any other code yields an
 * empty string.
 */
using CosemAPI.Enums;
using CosemDlmsUtilities.CosemTypes;

namespace CosemAPI.Structures
{
    public sealed class TokenDeliveryStatus
    {
        #region Fields

        private TokenStatusCode _statusCode;

        private BitString _dataValue;

        #endregion

        #region Properties

        public TokenStatusCode StatusCode
        {
            get { return _statusCode; }
            set { _statusCode = value; }
        }

        public BitString DataValue
        {
            get { return _dataValue; }
            set { _dataValue = value; }
        }

        #endregion

        #region Constructors

        public TokenDeliveryStatus()
        { }

        public TokenDeliveryStatus(TokenStatusCode statusCode, BitString dataValue)
        {
            StatusCode = statusCode;
            DataValue = dataValue;
        }

        public TokenDeliveryStatus(string[] fieldsValues)
        {
            // Enum.Parse here ignores case, so "token_format_failure" matches the enum value. An
            // unknown name throws ArgumentException, and fewer than two entries throw
            // IndexOutOfRangeException.
            StatusCode = (TokenStatusCode)System.Enum.Parse(typeof(TokenStatusCode), fieldsValues[0], true);
            DataValue = new BitString(fieldsValues[1]);
        }

        #endregion

        #region Description

        /// <summary>
        /// Gets description of the token delivery status.
        /// </summary>
        public string GetDescription()
        {
            return GetDescription(this);
        }

        /// <summary>
        /// Gets description of the token delivery status.
        /// </summary>
        /// <param name="deliveryStatus">Delivery status, for which information is required.</param>
        public static string GetDescription(TokenDeliveryStatus deliveryStatus)
        {
            string result = "";
            // A null deliveryStatus throws NullReferenceException here. Codes that are in neither
            // group leave result as the empty string.
            switch (deliveryStatus.StatusCode)
            {
                case TokenStatusCode.TOKEN_FORMAT_RESULT_OK:
                case TokenStatusCode.AUTHENTICATION_RESULT_OK:
                case TokenStatusCode.VALIDATION_RESULT_OK:
                case TokenStatusCode.TOKEN_EXECUTION_RESULT_OK:
                    result = GetMessageForSuccessDelivery(deliveryStatus);
                    break;

                case TokenStatusCode.TOKEN_FORMAT_FAILURE:
                case TokenStatusCode.AUTHENTICATION_RESULT_FAILURE:
                case TokenStatusCode.VALIDATION_RESULT_FAILURE:
                case TokenStatusCode.TOKEN_EXECUTION_RESULT_FAILURE:
                case TokenStatusCode.TOKEN_RECEIVED_AND_NOT_YET_PROCESSED:
                    result = GetMessageForUnsuccessDelivery(deliveryStatus);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns a message for situations, when delivery of authorization code was successful.
        /// </summary>
        private static string GetMessageForSuccessDelivery(TokenDeliveryStatus deliveryStatus)
        {
            // Only successful statuses decode DataValue into a TokenDescriptor; its code
            // description is appended after a fixed sentence.
            string tokenDescription = TokenDescriptor.GetCodeDescription(new TokenDescriptor(deliveryStatus.DataValue));
            return "Kod został przyjęty przez licznik. " + tokenDescription;
        }

        /// <summary>
        /// Returns a message for situations, when delivery of authorization code was not successful.
        /// </summary>
        /// <param name="deliveryStatus">Status of delivery of authorization code.</param>
        public static string GetMessageForUnsuccessDelivery(TokenDeliveryStatus deliveryStatus)
        {
            TokenStatusCode code = deliveryStatus.StatusCode;
            // Every result starts with this fixed base sentence; the switch below only appends a
            // suffix to it.
            string msg = "Kod został wprowadzony, ale nie został przyjęty przez licznik.";
            switch (code)
            {
                case TokenStatusCode.TOKEN_FORMAT_FAILURE:
                    msg = msg + " Status kodu: zły.";
                    break;

                case TokenStatusCode.TOKEN_EXECUTION_RESULT_FAILURE:
                    // Only an execution failure decodes DataValue, and the message then uses the
                    // descriptor's CodeStatus description.
                    TokenDescriptor tokenDescriptor = new TokenDescriptor(deliveryStatus.DataValue);
                    msg = msg + " " + TokenDescriptor.GetCodeStatusDescription(tokenDescriptor.CodeStatus);
                    break;

                case TokenStatusCode.TOKEN_RECEIVED_AND_NOT_YET_PROCESSED:
                    msg = msg + " Status kodu: nieznany.";
                    break;

                default:
                    // Other codes, for example AUTHENTICATION_RESULT_FAILURE or
                    // VALIDATION_RESULT_FAILURE, are appended as their enum name through ToString.
                    msg = msg + " " + deliveryStatus.StatusCode;
                    break;
            }

            return msg;
        }

        #endregion
    }
}
