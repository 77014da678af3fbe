/*
 * Stores the chosen communication port and Bluetooth device in the app's private shared
 * preferences, fetched anew from the application context at each access. Writes use Apply, which
 * updates the in-memory values at once and saves to disk in the background, so a read right after
 * a write sees the new value. Getters return an empty string when nothing is stored, which callers
 * treat as no device chosen.
 */
using Android.App;
using Android.Content;

namespace QuaviRix
{
    /// <summary>
    /// The app's stored settings, kept in the shared preferences of the application context.
    /// </summary>
    public static class SettingsManager
    {
        private const string PreferencesName = "QuaviRix.Settings";
        private const string CommunicationPortKey = "CommunicationPort";
        private const string BluetoothDeviceNameKey = "BluetoothDeviceName";
        private const string BluetoothDeviceAddressKey = "BluetoothDeviceAddress";

        private static ISharedPreferences Preferences => Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private);

        public static void SetCommunicationPort(string communicationPort)
        {
            Preferences.Edit().PutString(CommunicationPortKey, communicationPort).Apply();
        }

        public static void SetBluetoothDevice(string name, string address)
        {
            Preferences.Edit().PutString(BluetoothDeviceNameKey, name).PutString(BluetoothDeviceAddressKey, address).Apply();
        }

        public static string GetBluetoothDeviceName()
        {
            return Preferences.GetString(BluetoothDeviceNameKey, "");
        }

        public static string GetBluetoothDeviceAddress()
        {
            return Preferences.GetString(BluetoothDeviceAddressKey, "");
        }
    }
}
