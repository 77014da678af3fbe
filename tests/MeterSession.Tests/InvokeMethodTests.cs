/*
 * Tests entering prepaid tokens by invoking method 1 of class 115 on the token gateway object over
 * a low-level-security association. Each test builds an 11-byte token with Token and sends it
 * through Enter. Enter then reads attribute 6 back and turns the returned structure into a
 * TokenDeliveryStatus. The tests compare that status with the last accepted code object and with
 * the credit register. The constructor connects a new client for each test and Dispose disconnects
 * it, while all tests in the class share one MeterLine fixture.
 */
using System;
using System.Linq;
using CosemAPI.Enums;
using CosemAPI.Structures;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI;
using DlmsAPI.Client;
using Meter;

namespace MeterSession.Tests
{
    public class InvokeMethodTests : IClassFixture<MeterLine>, IDisposable
    {
        private const string TokenGateway = "0.0.19.40.0.255";
        private readonly DlmsClient _client;

        public InvokeMethodTests(MeterLine line)
        {
            _client = line.Client(MeterLine.LowLevel());
            _client.Connect();
        }

        public void Dispose()
        {
            _client.Disconnect();
        }

        /// <summary>A token in the stand-in's format: number, type and rate, two charges, check byte.</summary>
        private static byte[] Token(byte number, byte typeAndRate, uint charge1)
        {
            // Layout: byte 0 is the number, byte 1 the type and rate, bytes 2 to 5 the first
            // charge, bytes 6 to 9 the second charge (left zero here), and byte 10 the check byte.
            byte[] token = new byte[11];
            token[0] = number;
            token[1] = typeAndRate;
            // BitConverter gives host byte order, and reversing it on a little-endian host writes
            // the charge big-endian. For example, 1234 = 0x000004D2 lands as 00 00 04 D2 in bytes
            // 2 to 5.
            BitConverter.GetBytes(charge1).Reverse().ToArray().CopyTo(token, 2);
            // The check byte is the sum of the first ten bytes, cut to its low eight bits. For
            // Token(5, 0x11, 1234) that is 5 + 17 + 4 + 210 = 236 = 0xEC.
            token[10] = (byte)token.Take(10).Sum(b => b);
            return token;
        }

        private TokenDeliveryStatus Enter(byte[] token)
        {
            // The token goes in as a single octet-string argument. The invoke must succeed before
            // the status attribute is worth reading.
            CosemResult entered = _client.InvokeCosemMethod(TokenGateway, 115, 1, Axdr.Octets(token));
            Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, entered.AccessResult);
            // token_status: structure { enum status_code, bit-string data_value }.
            byte[] status = _client.ReadCosemAttribute(TokenGateway, 115, 6).MemberValue;
            // The reply must open with structure (0x02), two members (0x02) and an enum tag
            // (0x16), so offset 3 points at the enum's value byte.
            Assert.Equal(new byte[] { 0x02, 0x02, 0x16 }, status.Take(3));
            int offset = 3;
            var code = (byte)CosemDataTypesConverter.ConvertValueFromDlmsToSimpleType(status, ref offset, CosemDataTypes.Types.ENUM, typeof(byte));
            // Skips the second member's tag byte, because the converter starts reading at the byte
            // after a tag, as it did for the enum at offset 3.
            offset++;
            var data = (BitString)CosemDataTypesConverter.ConvertValueFromDlmsToSimpleType(status, ref offset, CosemDataTypes.Types.BIT_STRING, typeof(BitString));
            return new TokenDeliveryStatus((TokenStatusCode)code, data);
        }

        [Fact]
        public void EnteredTokenShowsInStatusAndLastAcceptedCode()
        {
            TokenDeliveryStatus status = Enter(Token(5, 0x11, 1234));
            byte[] lastCode = Axdr.Read(_client.ReadCosemAttribute("0.0.19.132.1.255", 1, 2).MemberValue).Bytes;

            Assert.Equal(TokenStatusCode.TOKEN_EXECUTION_RESULT_OK, status.StatusCode);
            Assert.StartsWith("Kod został przyjęty przez licznik.", status.GetDescription());
            // The same expectations are checked twice: once on the bit string in the status, and
            // once on the bytes of attribute 2 of the last accepted code object 0.0.19.132.1.255.
            foreach (var code in new[] { new TokenDescriptor(status.DataValue), new TokenDescriptor(lastCode) })
            {
                Assert.Equal(TokenCodeStatus.OK, code.CodeStatus);
                Assert.Equal(TokenCodeType.ONE_RATE, code.CodeType);
                Assert.Equal(1, code.RateId);
                Assert.Equal(123, code.ChargeRate1);
            }
            // The credit register holds the token's charge of 1234 as an unsigned32.
            Assert.Equal(Axdr.U32(1234), _client.ReadCosemAttribute("0.0.19.10.1.255", 3, 2).MemberValue);
        }

        [Fact]
        public void UsedTokenIsReportedNotAccepted()
        {
            // The first entry uses up token 9, so the identical second entry is reported as used
            // and fails.
            Enter(Token(9, 0x12, 10));

            TokenDeliveryStatus status = Enter(Token(9, 0x12, 10));

            Assert.Equal(TokenStatusCode.TOKEN_EXECUTION_RESULT_FAILURE, status.StatusCode);
            Assert.Equal(TokenCodeStatus.OK_USED, new TokenDescriptor(status.DataValue).CodeStatus);
            Assert.StartsWith("Kod został wprowadzony, ale nie został przyjęty przez licznik.", status.GetDescription());
        }
    }
}
