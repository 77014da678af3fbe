// Stand-in for a DLMS/COSEM meter (device side): what the meter is started with.
using System;
using System.Text;

namespace Meter
{
    public sealed class MeterOptions
    {
        /// <summary>
        /// Port 4059 is the port registered for DLMS/COSEM. A real meter speaks the wrapper
        /// protocol over TCP on that port, but this stub reads HDLC frames and probe commands from
        /// the TCP stream instead.
        /// </summary>
        public int Port = 4059;
        /// <summary>Low-level password (ASCII).</summary>
        public byte[] Password = Encoding.ASCII.GetBytes("12345678");
        /// <summary>HLS-GMAC authentication key (AK).</summary>
        public byte[] AuthenticationKey = Convert.FromHexString("D0D1D2D3D4D5D6D7D8D9DADBDCDDDEDF");
        /// <summary>HLS-GMAC global unicast encryption key (EK).</summary>
        public byte[] UnicastKey = Convert.FromHexString("000102030405060708090A0B0C0D0E0F");
        /// <summary>The meter's system title (8 bytes, or 9 as a client derives it from the logical device name).</summary>
        public byte[] SystemTitle = Convert.FromHexString("4D54520000BC614E");
        public string LogicalDeviceName = "MTR0000012345678";
        public string ProbeFirmware = "OPTO 1.07";
        public string ProbeBattery = "3.92V";

        public const string Usage = "Meter [port] [--password <text>] [--ak <hex 16 bytes>] [--ek <hex 16 bytes>] [--title <hex 8 or 9 bytes>] [--ldn <text>] [--probe-firmware <text>] [--probe-battery <text>]";

        public static MeterOptions Parse(string[] args)
        {
            var o = new MeterOptions();
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i].StartsWith("--") && value == null) throw new ArgumentException(args[i] + " needs a value. Usage: " + Usage);
                switch (args[i])
                {
                    case "--password": o.Password = Encoding.ASCII.GetBytes(value); i++; break;
                    case "--ak": o.AuthenticationKey = Key(value, 16); i++; break;
                    case "--ek": o.UnicastKey = Key(value, 16); i++; break;
                    case "--title": o.SystemTitle = Key(value, value.Length == 18 ? 9 : 8); i++; break;
                    case "--ldn": o.LogicalDeviceName = value; i++; break;
                    case "--probe-firmware": o.ProbeFirmware = value; i++; break;
                    case "--probe-battery": o.ProbeBattery = value; i++; break;
                    default:
                        if (!int.TryParse(args[i], out o.Port)) throw new ArgumentException("Unknown argument " + args[i] + ". Usage: " + Usage);
                        break;
                }
            }
            return o;
        }

        private static byte[] Key(string hex, int length)
        {
            byte[] key = Convert.FromHexString(hex ?? "");
            if (key.Length != length) throw new ArgumentException("Expected " + length + " bytes in hex: " + hex);
            return key;
        }
    }
}
