using System;
using System.IO;
using Android.App;
using AndroidStandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaviRix.Tests
{
    /// <summary>
    /// Starts the app on the Android stand-in with the Bluetooth neighbours given as devices-file
    /// lines, and reads the app's strings.
    /// </summary>
    internal static class PhoneRun
    {
        public static string DevicesFile(params string[] lines)
        {
            string path = Path.Combine(Path.GetTempPath(), "quavirix-devices-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(path, lines);
            return path;
        }

        public static void Start(params string[] deviceLines)
        {
            Phone.Start(devicesFile: DevicesFile(deviceLines));
        }

        public static string Text(int stringId)
        {
            return Phone.OnUi(() => Application.Context.Resources.GetString(stringId));
        }
    }
}
