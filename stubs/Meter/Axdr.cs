// Stand-in for a DLMS/COSEM meter (device side): A-XDR data as the meter writes and reads it.
using System;
using System.Collections.Generic;
using System.Text;

namespace Meter
{
    /// <summary>One decoded A-XDR data element: its tag, its raw value bytes, or its child elements.</summary>
    public sealed class AxdrValue
    {
        public byte Tag;
        public byte[] Bytes = Array.Empty<byte>();
        public List<AxdrValue> Items = new List<AxdrValue>();

        public ulong Unsigned()
        {
            ulong v = 0;
            foreach (byte b in Bytes) v = (v << 8) | b;
            return v;
        }
    }

    /// <summary>Writes and reads the A-XDR data types the meter's objects use.</summary>
    public static class Axdr
    {
        public const byte Array = 0x01, Structure = 0x02, BitString = 0x04, DoubleLongUnsigned = 0x06,
            OctetString = 0x09, VisibleString = 0x0A, Integer = 0x0F, Long = 0x10, Unsigned = 0x11,
            LongUnsigned = 0x12, Enum = 0x16;

        public static void Length(List<byte> o, int n)
        {
            if (n < 0x80) o.Add((byte)n);
            else if (n < 0x100) { o.Add(0x81); o.Add((byte)n); }
            else { o.Add(0x82); o.Add((byte)(n >> 8)); o.Add((byte)n); }
        }

        public static byte[] Octets(byte[] value)
        {
            var o = new List<byte> { OctetString };
            Length(o, value.Length);
            o.AddRange(value);
            return o.ToArray();
        }

        public static byte[] Visible(string text)
        {
            var o = new List<byte> { VisibleString };
            byte[] b = Encoding.ASCII.GetBytes(text);
            Length(o, b.Length);
            o.AddRange(b);
            return o.ToArray();
        }

        public static byte[] Bits(byte[] value)
        {
            var o = new List<byte> { BitString };
            Length(o, value.Length * 8);
            o.AddRange(value);
            return o.ToArray();
        }

        public static byte[] U32(uint v) => new byte[] { DoubleLongUnsigned, (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        public static byte[] U16(ushort v) => new byte[] { LongUnsigned, (byte)(v >> 8), (byte)v };
        public static byte[] I16(short v) => new byte[] { Long, (byte)(v >> 8), (byte)v };
        public static byte[] U8(byte v) => new byte[] { Unsigned, v };
        public static byte[] I8(sbyte v) => new byte[] { Integer, (byte)v };
        public static byte[] En(byte v) => new byte[] { Enum, v };

        public static byte[] Struct(params byte[][] items) => Compose(Structure, items);
        public static byte[] Arr(IList<byte[]> items) => Compose(Array, items);

        private static byte[] Compose(byte tag, IList<byte[]> items)
        {
            var o = new List<byte> { tag };
            Length(o, items.Count);
            foreach (byte[] item in items) o.AddRange(item);
            return o.ToArray();
        }

        /// <summary>COSEM date-time (12 bytes): the meter keeps UTC, so the deviation is 0.</summary>
        public static byte[] DateTimeBytes(DateTime t)
        {
            int dow = t.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)t.DayOfWeek;
            return new byte[] { (byte)(t.Year >> 8), (byte)t.Year, (byte)t.Month, (byte)t.Day, (byte)dow,
                (byte)t.Hour, (byte)t.Minute, (byte)t.Second, (byte)(t.Millisecond / 10), 0x00, 0x00, 0x00 };
        }

        /// <summary>Reads a COSEM date-time; unspecified fields (0xFF) count as their lowest value.</summary>
        public static DateTime? ParseDateTime(byte[] b)
        {
            if (b == null || b.Length != 12) return null;
            int year = (b[0] << 8) | b[1];
            if (year == 0xFFFF) year = 1;
            int Field(byte v, int low) => v == 0xFF ? low : v;
            try
            {
                // Only year, month, day and time are read. Day of week, deviation and clock status
                // are ignored. The COSEM month and day codes 0xFD and 0xFE (daylight-saving end
                // and begin, last and second-last day of the month) are not mapped, so the
                // DateTime constructor rejects them and the method gives null.
                var t = new DateTime(year, Field(b[2], 1), Field(b[3], 1), Field(b[5], 0), Field(b[6], 0), Field(b[7], 0), DateTimeKind.Utc);
                if (b[8] != 0xFF) t = t.AddMilliseconds(b[8] * 10);
                return t;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>Reads one whole data element at pos and moves pos past it.</summary>
        public static AxdrValue Read(byte[] d, ref int pos)
        {
            var v = new AxdrValue { Tag = d[pos++] };
            switch (v.Tag)
            {
                case Array:
                case Structure:
                    int n = ReadLength(d, ref pos);
                    for (int i = 0; i < n; i++) v.Items.Add(Read(d, ref pos));
                    return v;
                case OctetString:
                case VisibleString:
                case 0x0C: // utf8-string
                    return Take(v, d, ref pos, ReadLength(d, ref pos));
                case BitString:
                    return Take(v, d, ref pos, (ReadLength(d, ref pos) + 7) / 8);
                case 0x00: return v;
                case 0x03: case Integer: case Unsigned: case Enum: return Take(v, d, ref pos, 1);
                case Long: case LongUnsigned: return Take(v, d, ref pos, 2);
                case 0x05: case DoubleLongUnsigned: case 0x17: return Take(v, d, ref pos, 4);
                case 0x14: case 0x15: case 0x18: return Take(v, d, ref pos, 8);
                case 0x19: return Take(v, d, ref pos, 12);
                case 0x1A: return Take(v, d, ref pos, 5);
                case 0x1B: return Take(v, d, ref pos, 4);
                // Tags 0x0D (bcd) and 0x13 (compact-array), both A-XDR data types, fall to this
                // default and throw in this stub, where a full A-XDR reader decodes them.
                default: throw new FormatException("A-XDR tag not known: 0x" + v.Tag.ToString("X2"));
            }
        }

        public static AxdrValue Read(byte[] d)
        {
            int pos = 0;
            AxdrValue v = Read(d, ref pos);
            if (pos != d.Length) throw new FormatException("Bytes left after the data element.");
            return v;
        }

        private static AxdrValue Take(AxdrValue v, byte[] d, ref int pos, int n)
        {
            if (pos + n > d.Length) throw new FormatException("Data element cut short.");
            v.Bytes = new byte[n];
            System.Array.Copy(d, pos, v.Bytes, 0, n);
            pos += n;
            return v;
        }

        public static int ReadLength(byte[] d, ref int pos)
        {
            int first = d[pos++];
            if (first < 0x80) return first;
            int n = 0;
            for (int i = 0; i < (first & 0x7F); i++) n = (n << 8) | d[pos++];
            return n;
        }
    }
}
