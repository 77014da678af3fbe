using System.Linq;
using AndroidStandIn;
using ElneLio.ForAndroid.Bluetooth;

namespace ElneLioForAndroid.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time and share a single FarEnd, so its devices
    /// file is in place for them all.
    /// </summary>
    [Collection("FarEnd")]
    public class BluetoothManagerJobsTests
    {
        private static Android.Content.Context Context => Android.App.Application.Context;

        [Fact]
        public void ManagesTheAdapterAndTheBondedDevices()
        {
            try
            {
                Assert.True(BluetoothManagerHelper.ContainsBluetoothAdapter(Context));
                Assert.True(BluetoothManagerHelper.BluetoothAdapterIsTurnedOn(Context));
                Assert.False(BluetoothManagerHelper.BluetoothAdapterIsTurnedOff(Context));
                Assert.True(BluetoothManagerHelper.BluetoothAdapterIsConnectable(Context));
                Assert.True(BluetoothManagerHelper.IsLowEnergySupported(Context));

                var bonded = BluetoothManagerHelper.GetBondedDevices(Context).Select(d => d.Address).ToList();
                Assert.Contains(FarEnd.MeterClassicAddress, bonded);
                // The BLE probe has bond state None in the devices file, so it is not among the
                // bonded devices.
                Assert.DoesNotContain(FarEnd.MeterBleAddress, bonded);
                Assert.Equal(FarEnd.MeterClassicAddress, BluetoothManagerHelper.GetBondedDeviceByName("Meter SPP", Context).Address);
                Assert.Equal("Meter SPP", BluetoothManagerHelper.GetBondedDeviceByAddress(FarEnd.MeterClassicAddress, Context).Name);

                // Removing the out-of-reach device by address and the echo device by name both
                // report success, and neither is found afterwards.
                Assert.True(BluetoothManagerHelper.RemoveBondedDeviceByAddress(FarEnd.GoneClassicAddress, Context));
                Assert.True(BluetoothManagerHelper.RemoveBondedDeviceByName("Echo SPP", Context));
                Assert.False(BluetoothManagerHelper.DeviceWithGivenAddressIsBonded(FarEnd.GoneClassicAddress, Context));
                Assert.Null(BluetoothManagerHelper.GetBondedDeviceByName("Echo SPP", Context));
                Assert.True(BluetoothManagerHelper.DeviceWithGivenNameIsBonded("Meter SPP", Context));
            }
            finally
            {
                // This runs in finally, so the bonds come back for later tests even when an
                // assertion above fails.
                Phone.Stop(); // the phone forgets the removed bonds
            }
        }

        [Fact]
        public void NoContextMeansNoAdapter_UnknownDevicesAreNotFoundAndCountAsRemoved()
        {
            // With a null context there is no adapter: it counts as off, not connectable, with no
            // bonded devices and no low energy support.
            Assert.False(BluetoothManagerHelper.ContainsBluetoothAdapter(null));
            Assert.True(BluetoothManagerHelper.BluetoothAdapterIsTurnedOff(null));
            Assert.False(BluetoothManagerHelper.BluetoothAdapterIsConnectable(null));
            Assert.Empty(BluetoothManagerHelper.GetBondedDevices(null));
            Assert.False(BluetoothManagerHelper.IsLowEnergySupported(null));

            Assert.Null(BluetoothManagerHelper.GetBondedDeviceByAddress(FarEnd.MeterBleAddress, Context));
            Assert.Null(BluetoothManagerHelper.GetBondedDeviceByName(null, Context));
            // This address is not in the devices file, yet removing it still returns true.
            Assert.True(BluetoothManagerHelper.RemoveBondedDeviceByAddress("98:D3:31:F5:2C:99", Context));
        }
    }
}
