/*
 * Checks TokenDescriptor, which splits a 10-byte token record into code status, code type, tariff
 * zone and up to two charges and describes them in text. It also checks TokenDeliveryStatus, built
 * either from gateway attribute 6 or from a status name and an 80-digit bit string. Its
 * description puts a fixed accepted or not-accepted sentence before either the token description,
 * the code status or the status itself, depending on the delivery status.
 */
using System;
using CosemAPI;
using CosemAPI.Enums;
using CosemAPI.Structures;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;

namespace CosemAPI.Tests
{
    /// <summary>Explain token records and token delivery status.</summary>
    public class TokenExplanationTests
    {
        /// <summary>
        /// Accepted ends with a space because the token description follows it directly.
        /// NotAccepted has none, and the expected texts add the space themselves.
        /// </summary>
        private const string Accepted = "Kod został przyjęty przez licznik. ";
        private const string NotAccepted = "Kod został wprowadzony, ale nie został przyjęty przez licznik.";

        [Fact]
        public void TokenRecordIsExplained()
        {
            // status OK, one rate in zone 2, 123.4 kWh (kept in tenths), second charge unused
            var token = new TokenDescriptor(Convert.FromHexString("0012000004D200000000"));

            // DataValue gives the record back as uppercase hex, unchanged.
            Assert.Equal("0012000004D200000000", token.DataValue);
            Assert.Equal(TokenCodeStatus.OK, token.CodeStatus);
            // The second byte, 0x12, yields ONE_RATE together with zone 2 in RateId.
            Assert.Equal(TokenCodeType.ONE_RATE, token.CodeType);
            Assert.Equal(2, token.RateId);
            // Bytes 2 to 5, 0x000004D2 = 1234 tenths, give 123, because the tenth is dropped;
            // bytes 6 to 9 are zero.
            Assert.Equal(123, token.ChargeRate1);
            Assert.Equal(0, token.ChargeRate2);
            // Lines are joined with \r\n, and the last zone ends with a period.
            Assert.Equal("Recharge:\r\n- Tariff zone 2: 123 kWh.", token.GetCodeDescription());
            Assert.Equal("Code status: OK.", token.GetCodeStatusDescription());
        }

        [Theory]
        [InlineData("00200000271000004E20", "Recharge:\r\n- Tariff zone 1: 1000 kWh\r\n- Tariff zone 2: 2000 kWh.")]
        [InlineData("00300000000000000000", "Credit reset.")]
        [InlineData("00400000000000000000", "Communication unlocked.")]
        [InlineData("00500000000000000000", "Token validation failed.")]
        [InlineData("00F00000000000000000", "Unknown (240).")]
        public void EachCodeTypeHasItsDescription(string record, string description)
        {
            Assert.Equal(description, new TokenDescriptor(Convert.FromHexString(record)).GetCodeDescription());
        }

        [Theory]
        [InlineData(TokenCodeStatus.NOT_OK, "Code status: not OK.")]
        [InlineData(TokenCodeStatus.OK_USED, "Code status: OK, but already used.")]
        [InlineData(TokenCodeStatus.PREPAID_OFF, "Code status: prepaid is off.")]
        [InlineData((TokenCodeStatus)99, "Code status: unknown (99).")]
        public void CodeStatusHasItsDescription(TokenCodeStatus status, string description)
        {
            Assert.Equal(description, TokenDescriptor.GetCodeStatusDescription(status));
        }

        [Fact]
        public void ShortRecordIsRefused()
        {
            // Six bytes are fewer than the ten a record needs, so the constructor throws an
            // ArgumentException or a type derived from it.
            Assert.ThrowsAny<ArgumentException>(() => new TokenDescriptor(Convert.FromHexString("0011000004D2")));
        }

        [Fact]
        public void TokenStatusReadFromTheGatewayIsDescribed()
        {
            CosemClass gateway = CosemClassFactory.CreateCosemClass(115, 0, new CosemObisCode("0.0.19.40.0.255"));

            // A structure of enum 3 and a bit-string of 0x50 = 80 bits, whose ten bytes are the
            // token record, here in zone 1.
            gateway.SetAttrValueFromDLMSRepresentation(6, Convert.FromHexString("020216030450" + "0011000004D200000000"));

            // Attribute 6 is exposed as a TokenDeliveryStatus, not as the raw structure.
            var status = Assert.IsType<TokenDeliveryStatus>(gateway.GetAttributeValue(6));
            // The enum value 3 maps to TOKEN_EXECUTION_RESULT_OK.
            Assert.Equal(TokenStatusCode.TOKEN_EXECUTION_RESULT_OK, status.StatusCode);
            Assert.Equal(Accepted + "Recharge:\r\n- Tariff zone 1: 123 kWh.", status.GetDescription());
        }

        [Theory]
        [InlineData("token_format_result_ok", Accepted + "Recharge:\r\n- Tariff zone 1: 0 kWh.")]
        [InlineData("4", NotAccepted + " Status kodu: zły.")]
        [InlineData("TOKEN_EXECUTION_RESULT_FAILURE", NotAccepted + " Code status: OK, but already used.")]
        [InlineData("Token_Received_And_Not_Yet_Processed", NotAccepted + " Status kodu: nieznany.")]
        [InlineData("validation_result_failure", NotAccepted + " VALIDATION_RESULT_FAILURE")]
        public void DeliveryStatusIsDescribed(string statusCode, string description)
        {
            // code status OK_USED, one rate in zone 1, nothing charged
            var status = new TokenDeliveryStatus(new[] { statusCode, "00000011000100010000000000000000000000000000000000000000000000000000000000000000" });

            Assert.Equal(description, status.GetDescription());
        }
    }
}
