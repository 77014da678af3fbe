// Stand-in for the KMK optical probe in front of the meter (device side): it answers the probe's
// own command frames FE FE 42 4C 55 45 30 38 4E 31 <cmd> FF that arrive on the same line as the
// meter's HDLC frames: 0xA0 firmware version, 0xA1 battery voltage (both answered as text),
// 0x30..0x36 optical speed 300..19200 baud, 0x40..0x44 framing 7E1, 8N1, 8E1, 8O1, 8N2 (no answer).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Meter
{
    public sealed class OpticalProbe
    {
        public const int CommandLength = 12;
        private static readonly byte[] Prefix = { 0xFE, 0xFE, 0x42, 0x4C, 0x55, 0x45, 0x30, 0x38, 0x4E, 0x31 };
        private static readonly int[] Speeds = { 300, 600, 1200, 2400, 4800, 9600, 19200 };
        private static readonly string[] Framings = { "7E1", "8N1", "8E1", "8O1", "8N2" };

        private readonly MeterOptions _options;
        private readonly Action<string> _log;

        public OpticalProbe(MeterOptions options, Action<string> log)
        {
            _options = options;
            _log = log;
        }

        /// <summary>Optical side speed the probe was last set to.</summary>
        public int BaudRate { get; private set; } = 9600;

        /// <summary>Optical side framing the probe was last set to.</summary>
        public string Framing { get; private set; } = "8N1";

        /// <summary>True when the bytes at the start could still become a probe command.</summary>
        public static bool MayBeCommand(IList<byte> data)
        {
            for (int i = 0; i < Math.Min(data.Count, Prefix.Length); i++)
            {
                if (data[i] != Prefix[i]) return false;
            }
            return data.Count < CommandLength || data[CommandLength - 1] == 0xFF;
        }

        /// <summary>Carries out one whole command; returns the answer or null.</summary>
        public byte[] Handle(byte[] command)
        {
            byte code = command[Prefix.Length];
            lock (this)
            {
                if (code == 0xA0)
                {
                    _log("probe: firmware version -> " + _options.ProbeFirmware);
                    return Encoding.ASCII.GetBytes(_options.ProbeFirmware);
                }
                if (code == 0xA1)
                {
                    _log("probe: battery voltage -> " + _options.ProbeBattery);
                    return Encoding.ASCII.GetBytes(_options.ProbeBattery);
                }
                if (code >= 0x30 && code < 0x30 + Speeds.Length)
                {
                    BaudRate = Speeds[code - 0x30];
                    _log("probe: speed " + BaudRate);
                }
                else if (code >= 0x40 && code < 0x40 + Framings.Length)
                {
                    Framing = Framings[code - 0x40];
                    _log("probe: framing " + Framing);
                }
                else
                {
                    _log("probe: command 0x" + code.ToString("X2") + " not known, ignored");
                }
                return null;
            }
        }
    }
}
