using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using AndroidStandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaviRix.Tests
{
    /// <summary>
    /// Starts the app on the Android stand-in with the Bluetooth neighbours given as devices-file
    /// lines, and reads the app's strings. Clean ends the app and deletes the devices files.
    /// </summary>
    internal static class PhoneRun
    {
        private static readonly List<string> Files = new List<string>();

        public static string DevicesFile(params string[] lines)
        {
            string path = Path.Combine(Path.GetTempPath(), "quavirix-devices-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(path, lines);
            Files.Add(path);
            return path;
        }

        public static void Clean()
        {
            Phone.Stop();
            foreach (string path in Files)
            {
                File.Delete(path);
            }
            Files.Clear();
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
