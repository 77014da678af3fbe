// Stand-in for the radio world around the phone: the devices file lists the Bluetooth (and other) devices near it.
// Default stubs/Android/devices.txt (found walking up from the current folder and from this assembly's folder),
// or the file named by the environment variable ANDROID_DEVICES_FILE, or the one given to Phone.Start.
// Lines: kind | fields...; '#' starts a comment. Bluetooth:
//   bt | name | address | major class (name or number) | bond (None/Bonding/Bonded) | rssi dBm | far end host:port
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Bluetooth;

namespace AndroidStandIn
{
    public static class Neighbourhood
    {
        public const string FileVariable = "ANDROID_DEVICES_FILE";

        private static readonly HashSet<string> Unbonded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The phone forgets its pairing with the device (until the next Phone.Start): its bond reads None.</summary>
        internal static void Unbond(string address)
        {
            lock (Unbonded)
            {
                Unbonded.Add(address);
            }
        }

        internal static void ForgetUnbonds()
        {
            lock (Unbonded)
            {
                Unbonded.Clear();
            }
        }

        /// <summary>The devices file in use (null when there is none: nothing is near the phone).</summary>
        public static string File { get; internal set; }

        internal static string FindDefault()
        {
            string env = System.Environment.GetEnvironmentVariable(FileVariable);
            if (!string.IsNullOrEmpty(env))
            {
                return env;
            }
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    string candidate = Path.Combine(d.FullName, "stubs", "Android", "devices.txt");
                    if (System.IO.File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }

        /// <summary>The field lists of the file's lines of one kind ("bt", "usb" ...), read now.</summary>
        public static IReadOnlyList<string[]> Lines(string kind)
        {
            var result = new List<string[]>();
            string file = File;
            if (file == null || !System.IO.File.Exists(file))
            {
                return result;
            }
            foreach (string raw in System.IO.File.ReadAllLines(file))
            {
                string line = raw;
                int hash = line.IndexOf('#');
                if (hash >= 0)
                {
                    line = line.Substring(0, hash);
                }
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                string[] fields = line.Split('|').Select(f => f.Trim()).ToArray();
                if (string.Equals(fields[0], kind, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(fields.Skip(1).ToArray());
                }
            }
            return result;
        }

        /// <summary>The Bluetooth devices near the phone now.</summary>
        public static List<BluetoothDevice> Bluetooth()
        {
            var devices = new List<BluetoothDevice>();
            foreach (var f in Lines("bt"))
            {
                if (f.Length < 6)
                {
                    throw new FormatException("Devices file " + File + ": a bt line needs name | address | class | bond | rssi | far end: " + string.Join(" | ", f));
                }
                var major = int.TryParse(f[2], out int n) ? (MajorDeviceClass)n : Enum.Parse<MajorDeviceClass>(f[2], true);
                var bond = Enum.Parse<Bond>(f[3], true);
                lock (Unbonded)
                {
                    if (Unbonded.Contains(f[1]))
                    {
                        bond = Bond.None;
                    }
                }
                short rssi = short.Parse(f[4].Replace("dBm", "").Trim());
                string farEnd = f[5].Length == 0 || f[5] == "-" ? null : f[5];
                devices.Add(new BluetoothDevice(f[0].Length == 0 ? null : f[0], f[1].ToUpperInvariant(), major, bond, rssi, farEnd));
            }
            return devices;
        }
    }
}
