/*
 * Sends raw request bytes through ExecuteFreeRequest on a session without security, and checks
 * that the single result holds the meter's reply bytes and success. Each test connects in the
 * constructor and disconnects in Dispose.
 */
using System;
using DlmsAPI;
using DlmsAPI.Client;

namespace MeterSession.Tests
{
    public class FreeRequestTests : IClassFixture<MeterLine>, IDisposable
    {
        private readonly DlmsClient _client;

        public FreeRequestTests(MeterLine line)
        {
            _client = line.Client(MeterLine.NoSecurity());
            _client.Connect();
        }

        public void Dispose()
        {
            _client.Disconnect();
        }

        [Theory]
        [InlineData("C001C1000301000108 00FF0200", "C401C1000600 01E240")]
        [InlineData("0501020A00", "D80202")]
        public void ReturnsTheMetersReply(string request, string reply)
        {
            // Spaces are stripped because Convert.FromHexString does not accept them.
            CosemResult result = Assert.Single(_client.ExecuteFreeRequest(Convert.FromHexString(request.Replace(" ", ""))));

            Assert.Equal(Convert.FromHexString(reply.Replace(" ", "")), result.MemberValue);
            Assert.Equal(COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS, result.AccessResult);
        }
    }
}
