/*
 * Lists two transport kinds, Serial and BluetoothLowEnergyService, as enum values.
 */
namespace QuaviRix
{
    public enum CommunicationType
    {
        Serial,
        BluetoothLowEnergyService,
    }
}
