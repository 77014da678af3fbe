/*
 * Decodes a binary token record into a status, a code type, a tariff rate and two charge amounts,
 * and turns the decoded type and status into localized display text. Both constructors end in
 * Parse, which fills every backing field, so the read-only properties hold values only after
 * construction completes. The instance description methods forward to static overloads, which
 * switch on the decoded enums and take their strings from the Messages resources.
 */
using CosemAPI.Properties;

using CosemDlmsUtilities.CosemTypes;

using System;
using System.Linq;

namespace CosemAPI.Structures
{
    public class TokenDescriptor
    {
        private string _dataValue;

        public string DataValue
        {
            get => _dataValue;
        }

        private TokenCodeStatus _codeStatus;

        public TokenCodeStatus CodeStatus
        {
            get => _codeStatus;
        }

        private TokenCodeType _codeType;

        public TokenCodeType CodeType
        {
            get => _codeType;
        }

        private int _rateId;

        public int RateId
        {
            get => _rateId;
        }

        private int _charge1;

        public int ChargeRate1
        {
            get => _charge1;
        }

        private int _charge2;

        public int ChargeRate2
        {
            get => _charge2;
        }

        /// <summary>
        /// The bit string is first turned into bytes so that both constructors share the same
        /// decoding path.
        /// </summary>
        public TokenDescriptor(BitString dataValue)
        {
            byte[] tokenBytes = BitString.ConvertToByteArray(dataValue.Value);
            Parse(tokenBytes);
        }

        public TokenDescriptor(byte[] dataValue)
        {
            Parse(dataValue);
        }

        /// <summary>
        /// Needs at least ten bytes: index 0 holds the status, index 1 the type and rate, 2 to 5
        /// and 6 to 9 the two charges; a shorter array throws partway through, leaving earlier
        /// fields set.
        /// </summary>
        private void Parse(byte[] dataValue)
        {
            _dataValue = ElneLio.TypeConverter.ConvertBytesToHexString(dataValue);
            _codeStatus = (TokenCodeStatus)dataValue[0];
            // The high nibble is masked but not shifted, so only enum members whose values are
            // multiples of 16 can match; for example 0x21 gives type 0x20 and rate 1.
            _codeType = (TokenCodeType)(dataValue[1] & 0xf0);
            _rateId = dataValue[1] & 0x0f;
            var chargeRate1 = dataValue.ToList().GetRange(2, 4);
            // Reversing turns the big-endian byte order of the record into the order BitConverter
            // reads on little-endian hosts.
            chargeRate1.Reverse();
            var chargeRate2 = dataValue.ToList().GetRange(6, 4);
            chargeRate2.Reverse();
            // Integer division truncates, so the bytes 00 00 01 F7 (503) give a charge of 50.
            _charge1 = BitConverter.ToInt32(chargeRate1.ToArray(), 0) / 10;
            _charge2 = BitConverter.ToInt32(chargeRate2.ToArray(), 0) / 10;
        }

        public string GetCodeDescription()
        {
            return GetCodeDescription(this);
        }

        /// <summary>
        /// Static so that a caller holding any descriptor can get the text.
        /// </summary>
        public static string GetCodeDescription(TokenDescriptor tokenDescriptor)
        {
            string result;
            switch (tokenDescriptor.CodeType)
            {
                case TokenCodeType.ONE_RATE:
                    {
                        // ONE_RATE reports only the first charge, labelled with the rate id taken
                        // from the low nibble.
                        int rateId = tokenDescriptor.RateId;
                        int chargeRate1 = tokenDescriptor.ChargeRate1;
                        result = $"{Messages.txtRecharge}:\r\n- {Messages.txtTariffZone} {rateId}: {chargeRate1} kWh.";
                        break;
                    }
                case TokenCodeType.BOTH_RATES:
                    {
                        int chargeRate = tokenDescriptor.ChargeRate1;
                        int chargeRate2 = tokenDescriptor.ChargeRate2;
                        result = $"{Messages.txtRecharge}:\r\n- {Messages.txtTariffZone} 1: {chargeRate} kWh\r\n- {Messages.txtTariffZone} 2: {chargeRate2} kWh.";
                        break;
                    }
                case TokenCodeType.RESET_CREDIT:
                    result = Messages.txtResetCredit;
                    break;
                case TokenCodeType.UNLOCK_COMMUNICATION:
                    result = Messages.txtUnlockCommunication;
                    break;
                case TokenCodeType.VALIDATION_RESULT_FAILURE:
                    result = Messages.msgValidationResultFailure;
                    break;
                default:
                    // A type value with no enum member is printed by the enum's ToString, which
                    // yields its number.
                    result = $"{Messages.txtUnknown} ({tokenDescriptor.CodeType}).";
                    break;
            }
            return result;
        }

        public string GetCodeStatusDescription()
        {
            return GetCodeStatusDescription(CodeStatus);
        }

        /// <summary>
        /// Static so that a raw status can be described without building a descriptor.
        /// </summary>
        public static string GetCodeStatusDescription(TokenCodeStatus codeStatus)
        {
            string result;
            switch (codeStatus)
            {
                case TokenCodeStatus.OK:
                    result = Messages.msgCodeStatusOk;
                    break;
                case TokenCodeStatus.NOT_OK:
                    result = Messages.msgCodeStatusNotOk;
                    break;
                case TokenCodeStatus.OK_TOO_OLD:
                    result = Messages.msgCodeStatusTooOld;
                    break;
                case TokenCodeStatus.OK_USED:
                    result = Messages.msgCodeStatusUsed;
                    break;
                case TokenCodeStatus.OK_ABOVE_LIMIT:
                    result = Messages.msgCodeStatusAboveLimit;
                    break;
                case TokenCodeStatus.BLOCKED:
                    result = Messages.msgCodeStatusBlocked;
                    break;
                case TokenCodeStatus.ERROR:
                    result = Messages.msgCodeStatusError;
                    break;
                case TokenCodeStatus.PREPAID_OFF:
                    result = Messages.msgCodeStatusPrepaidOff;
                    break;
                default:
                    // A status byte with no matching member falls here and shows its numeric
                    // value.
                    result = $"{Messages.msgCodeStatusUnknown} ({codeStatus}).";
                    break;
            }
            return result;
        }
    }
}
