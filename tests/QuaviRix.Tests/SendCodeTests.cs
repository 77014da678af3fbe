using System;
using System.IO;
using AndroidStandIn;
using Meter;

namespace QuaviRix.Tests
{
    /// <summary>
    /// Sending the entered code as a token to the chosen BLE probe's meter (the meter
    /// stand-in on a loopback port).
    /// </summary>
    public class SendCodeTests : IDisposable
    {
        private const string NotAccepted = "Kod został wprowadzony, ale nie został przyjęty przez licznik.";
        private readonly MeterServer _meter = new MeterServer(new MeterOptions { Port = 0 });

        public SendCodeTests()
        {
            _meter.Start();
        }

        public void Dispose()
        {
            PhoneRun.Clean();
            _meter.Dispose();
        }

        /// <summary>Starts the app with one LE probe whose far end is the meter, chosen by scanning unless not;
        /// an unreachable probe leaves the phone's neighbourhood once chosen.</summary>
        private void StartWithProbe(bool chosen, bool reachable = true)
        {
            string devices = PhoneRun.DevicesFile("bt | apaQ-Probe 0417 | 00:1A:7D:DA:71:13 | Uncategorized | None | -58 | 127.0.0.1:" + _meter.Port);
            Phone.Start(devicesFile: devices);
            if (chosen)
            {
                Phone.Tap("buttonScan");
                Phone.Item(0);
            }
            if (!reachable)
            {
                File.WriteAllText(devices, "");
            }
        }

        private static string Send(string digits)
        {
            foreach (char digit in digits)
            {
                Phone.Tap("button" + digit);
            }
            Phone.Tap("buttonSend");
            Phone.WaitUntil(() => Phone.View("buttonSend").Enabled, TimeSpan.FromSeconds(60));
            return Phone.Text("resultView");
        }

        [Fact]
        public void SendCode_MeterTakesTheToken_ScreenShowsStatusAndRecharge()
        {
            StartWithProbe(chosen: true);

            // Token 1, one rate into rate 1, 50.0 kWh.
            Send("00111000500000000007");

            Assert.Contains("  resultView: \"Kod został przyjęty przez licznik. Recharge: / - Tariff zone 1: 50 kWh. / "
                + PhoneRun.Text(Resource.String.LastAcceptedCode) + " Recharge: / - Tariff zone 1: 50 kWh.\"\n", Phone.Screen());
            Assert.Equal(500u, _meter.Model.Credit1.Value);
        }

        [Theory]
        [InlineData("00111000500000000008", true, true, 0)]
        [InlineData("0011100050", true, true, Resource.String.CodeTooShort)]
        [InlineData("00111000500000000007", false, true, Resource.String.NoDeviceChosen)]
        [InlineData("00111000500000000007", true, false, Resource.String.DeviceUnreachable)]
        public void SendCode_RefusedTooShortNoDeviceOrUnreachable_ScreenSaysSo(string digits, bool chosen, bool reachable, int message)
        {
            StartWithProbe(chosen, reachable);

            string result = Send(digits);

            if (message == 0)
            {
                // A wrong check byte: the meter refuses it, and no code was accepted before.
                Assert.Equal(NotAccepted + " AUTHENTICATION_RESULT_FAILURE\n" + PhoneRun.Text(Resource.String.LastAcceptedCode) + " Unknown (0).", result);
            }
            else
            {
                Assert.Equal(PhoneRun.Text(message), result);
                Assert.DoesNotContain("line connected", _meter.Journal);
            }
            Assert.Equal(0u, _meter.Model.Credit1.Value);
        }
    }
}
