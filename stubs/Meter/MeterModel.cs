// Stand-in for a DLMS/COSEM meter (device side): the meter's object model, which it really reads,
// writes and acts on.
//
// Objects (logical name, class):
//   0.0.1.0.0.255    Clock (8): time (2, writable), time_zone (3, writable), status (4), clock_base (9).
//   0.0.40.0.0.255   Association LN (15): secret (7, never readable), association_status (8),
//                    method 1 reply_to_HLS_authentication.
//   0.0.42.0.0.255   Data (1): logical device name, read-only.
//   0.0.96.1.0.255   Data (1): serial number, read-only.
//   1.0.1.8.0.255    Register (3): active energy import in Wh, value read-only, method 1 reset.
//   0.0.19.10.1.255  Register (3): credit of rate 1 in 0.1 kWh, filled by tokens.
//   0.0.19.10.2.255  Register (3): credit of rate 2 in 0.1 kWh, filled by tokens.
//   0.0.19.40.0.255  Token gateway (115): token (2), token_time (3), token_description (4),
//                    token_delivery_method (5), token_status (6), method 1 enter(octet-string).
//   0.0.19.132.1.255 Data (1): record of the last accepted code (octet-string, 10 bytes).
//   1.0.99.1.0.255   Profile generic (7): buffer (2, selective access by range and by entry),
//                    capture_objects (3), capture_period (4), sort_method (5), entries_in_use (7),
//                    profile_entries (8), method 1 reset, method 2 capture.
//
// Token format this meter accepts (11 bytes): token number, type<<4 | rate, charge 1 (4 bytes,
// 0.1 kWh), charge 2 (4 bytes, 0.1 kWh), check byte (sum of the first ten bytes, modulo 256).
// Types: 1 one rate (charge 1 into the given rate), 2 both rates, 3 reset credit, 4 unlock
// communication. A token number accepted before is refused as used.
// A 20-digit code (its ASCII digits, as the app's keypad sends it) is the same token in decimal:
// number (3 digits), type (1), rate (1), charge 1 (6), charge 2 (6), check byte (3);
// e.g. 00111000500000000007 is token 1, one rate into rate 1, 50.0 kWh.
// The code record: status (0 OK, 1 not OK, 3 used), type<<4 | rate, charge 1, charge 2.
using System;
using System.Collections.Generic;
using System.Linq;
using DlmsAPI;

namespace Meter
{
    /// <summary>What a client may do in its association.</summary>
    public interface IAccessContext
    {
        byte AssociationStatus { get; }
    }

    public abstract class MeterObject
    {
        public ushort ClassId;
        public byte[] Obis;

        protected MeterObject(ushort classId, string obis)
        {
            ClassId = classId;
            Obis = obis.Split('.').Select(byte.Parse).ToArray();
        }

        public string Name => string.Join(".", Obis);

        public abstract DataAccessResult Get(byte attribute, AccessSelection selection, IAccessContext context, out byte[] data);

        public virtual DataAccessResult Set(byte attribute, byte[] value, IAccessContext context)
        {
            return attribute >= 1 && attribute <= AttributeCount ? DataAccessResult.ReadWriteDenied : DataAccessResult.ObjectUndefined;
        }

        public virtual ActionResult Invoke(byte method, byte[] parameters, IAccessContext context, out byte[] returned)
        {
            returned = null;
            return ActionResult.ObjectUndefined;
        }

        protected abstract int AttributeCount { get; }

        protected byte[] LogicalName() => Axdr.Octets(Obis);
    }

    /// <summary>Selector and parameters of a selective GET.</summary>
    public sealed class AccessSelection
    {
        public byte Selector;
        public AxdrValue Parameters;
    }

    public sealed class DataObject : MeterObject
    {
        public byte[] Value;

        public DataObject(string obis, byte[] value) : base(1, obis) { Value = value; }

        protected override int AttributeCount => 2;

        public override DataAccessResult Get(byte attribute, AccessSelection selection, IAccessContext context, out byte[] data)
        {
            data = attribute == 1 ? LogicalName() : attribute == 2 ? Value : null;
            return data == null ? DataAccessResult.ObjectUndefined : DataAccessResult.Success;
        }
    }

    public sealed class RegisterObject : MeterObject
    {
        public uint Value;
        private readonly sbyte _scaler;
        private readonly byte _unit;

        public RegisterObject(string obis, uint value, sbyte scaler, byte unit) : base(3, obis)
        {
            Value = value;
            _scaler = scaler;
            _unit = unit;
        }

        protected override int AttributeCount => 3;

        public override DataAccessResult Get(byte attribute, AccessSelection selection, IAccessContext context, out byte[] data)
        {
            data = attribute switch
            {
                1 => LogicalName(),
                2 => Axdr.U32(Value),
                3 => Axdr.Struct(Axdr.I8(_scaler), Axdr.En(_unit)),
                _ => null
            };
            return data == null ? DataAccessResult.ObjectUndefined : DataAccessResult.Success;
        }

        public override ActionResult Invoke(byte method, byte[] parameters, IAccessContext context, out byte[] returned)
        {
            returned = null;
            if (method != 1) return ActionResult.ObjectUndefined;
            Value = 0;
            return ActionResult.Success;
        }
    }

    public sealed class ClockObject : MeterObject
    {
        private TimeSpan _offset;
        private short _timeZone;

        public ClockObject() : base(8, "0.0.1.0.0.255") { }

        public DateTime Now => DateTime.UtcNow + _offset;

        protected override int AttributeCount => 9;

        public override DataAccessResult Get(byte attribute, AccessSelection selection, IAccessContext context, out byte[] data)
        {
            data = attribute switch
            {
                1 => LogicalName(),
                2 => Axdr.Octets(Axdr.DateTimeBytes(Now)),
                3 => Axdr.I16(_timeZone),
                4 => Axdr.U8(0x00),
                9 => Axdr.En(1),
                _ => null
            };
            if (data != null) return DataAccessResult.Success;
            // Attributes 5 to 8 (the daylight-saving settings) are not kept and answer
            // ObjectUnavailable, and status is always 0. A standard Clock object supports all of
            // these.
            return attribute <= AttributeCount ? DataAccessResult.ObjectUnavailable : DataAccessResult.ObjectUndefined;
        }

        public override DataAccessResult Set(byte attribute, byte[] value, IAccessContext context)
        {
            AxdrValue v = Axdr.Read(value);
            if (attribute == 2)
            {
                DateTime? t = v.Tag == Axdr.OctetString ? Axdr.ParseDateTime(v.Bytes) : null;
                if (t == null) return DataAccessResult.TypeUnmatched;
                _offset = t.Value - DateTime.UtcNow;
                return DataAccessResult.Success;
            }
            if (attribute == 3)
            {
                if (v.Tag != Axdr.Long) return DataAccessResult.TypeUnmatched;
                _timeZone = (short)v.Unsigned();
                return DataAccessResult.Success;
            }
            return base.Set(attribute, value, context);
        }
    }

    public sealed class AssociationObject : MeterObject
    {
        public AssociationObject() : base(15, "0.0.40.0.0.255") { }

        /// <summary>The low-level password; method 1 (reply_to_HLS_authentication) is answered by the association itself.</summary>
        public byte[] Secret;

        protected override int AttributeCount => 11;

        public override DataAccessResult Get(byte attribute, AccessSelection selection, IAccessContext context, out byte[] data)
        {
            data = attribute switch
            {
                1 => LogicalName(),
                8 => Axdr.En(context.AssociationStatus),
                _ => null
            };
            if (data != null) return DataAccessResult.Success;
            // The secret is never given out; other attributes are not kept by this meter.
            if (attribute == 7) return DataAccessResult.ReadWriteDenied;
            // Only the logical name and association_status are served. object_list and the other
            // Association LN attributes, which the standard class provides, answer
            // ObjectUnavailable here.
            return attribute <= AttributeCount ? DataAccessResult.ObjectUnavailable : DataAccessResult.ObjectUndefined;
        }

        public override DataAccessResult Set(byte attribute, byte[] value, IAccessContext context)
        {
            if (attribute != 7) return base.Set(attribute, value, context);
            AxdrValue v = Axdr.Read(value);
            if (v.Tag != Axdr.OctetString) return DataAccessResult.TypeUnmatched;
            Secret = v.Bytes;
            return DataAccessResult.Success;
        }
    }

    public sealed class TokenGatewayObject : MeterObject
    {
        private readonly MeterModel _model;
        private byte[] _token = Array.Empty<byte>();
        private DateTime? _tokenTime;
        private byte _statusCode;
        private byte[] _statusData = Array.Empty<byte>();
        private readonly HashSet<byte> _usedTokenNumbers = new HashSet<byte>();

        public TokenGatewayObject(MeterModel model) : base(115, "0.0.19.40.0.255") { _model = model; }

        protected override int AttributeCount => 6;

        public override DataAccessResult Get(byte attribute, AccessSelection selection, IAccessContext context, out byte[] data)
        {
            data = attribute switch
            {
                1 => LogicalName(),
                2 => Axdr.Octets(_token),
                3 => Axdr.Octets(_tokenTime == null ? new byte[0] : Axdr.DateTimeBytes(_tokenTime.Value)),
                4 => Axdr.Arr(_statusData.Length == 0 ? new List<byte[]>() : new List<byte[]> { Axdr.Octets(_statusData) }),
                5 => Axdr.En(1),
                6 => Axdr.Struct(Axdr.En(_statusCode), Axdr.Bits(_statusData)),
                _ => null
            };
            return data == null ? DataAccessResult.ObjectUndefined : DataAccessResult.Success;
        }

        public override ActionResult Invoke(byte method, byte[] parameters, IAccessContext context, out byte[] returned)
        {
            returned = null;
            if (method != 1) return ActionResult.ObjectUndefined;
            AxdrValue v = parameters == null ? null : Axdr.Read(parameters);
            if (v == null || v.Tag != Axdr.OctetString) return ActionResult.TypeUnmatched;
            Enter(v.Bytes);
            return ActionResult.Success;
        }

        /// <summary>Checks and carries out one token; the result is left in token_status.</summary>
        private void Enter(byte[] token)
        {
            _token = token;
            _tokenTime = _model.Clock.Now;
            if (token.Length == 20 && token.All(b => b >= '0' && b <= '9')) token = FromDigits(token);
            if (token.Length != 11)
            {
                Status(4, new byte[0]);                                  // token format failure
                return;
            }
            byte sum = 0;
            for (int i = 0; i < 10; i++) sum += token[i];
            byte typeAndRate = token[1];
            uint charge1 = BigEndian(token, 2), charge2 = BigEndian(token, 6);
            if (sum != token[10])
            {
                Status(5, Record(1, typeAndRate, 0, 0));                 // authentication failure
                return;
            }
            int type = typeAndRate >> 4, rate = typeAndRate & 0x0F;
            if (type < 1 || type > 4 || (type == 1 && (rate < 1 || rate > 2)))
            {
                Status(6, Record(1, typeAndRate, 0, 0));                 // validation failure
                return;
            }
            if (_usedTokenNumbers.Contains(token[0]))
            {
                Status(7, Record(3, typeAndRate, charge1, charge2));     // execution failure: used
                return;
            }
            switch (type)
            {
                case 1: (rate == 1 ? _model.Credit1 : _model.Credit2).Value += charge1; break;
                case 2: _model.Credit1.Value += charge1; _model.Credit2.Value += charge2; break;
                case 3: _model.Credit1.Value = 0; _model.Credit2.Value = 0; break;
                case 4: _model.CommunicationUnlocked = true; break;
            }
            _usedTokenNumbers.Add(token[0]);
            byte[] record = Record(0, typeAndRate, charge1, charge2);
            _model.LastAcceptedCode.Value = Axdr.Octets(record);
            Status(3, record);                                           // execution OK
        }

        private void Status(byte code, byte[] data)
        {
            _model.Log("token " + Convert.ToHexString(_token) + " -> token_status " + code + " " + Convert.ToHexString(data));
            _statusCode = code;
            _statusData = data;
        }

        private static byte[] Record(byte status, byte typeAndRate, uint charge1, uint charge2)
        {
            return new[] { status, typeAndRate,
                (byte)(charge1 >> 24), (byte)(charge1 >> 16), (byte)(charge1 >> 8), (byte)charge1,
                (byte)(charge2 >> 24), (byte)(charge2 >> 16), (byte)(charge2 >> 8), (byte)charge2 };
        }

        /// <summary>The 11-byte form of a 20-digit code; a number or check byte over 255 leaves the digits (a format failure).</summary>
        private static byte[] FromDigits(byte[] digits)
        {
            string d = System.Text.Encoding.ASCII.GetString(digits);
            int number = int.Parse(d.Substring(0, 3)), check = int.Parse(d.Substring(17, 3));
            if (number > 255 || check > 255) return digits;
            uint charge1 = uint.Parse(d.Substring(5, 6)), charge2 = uint.Parse(d.Substring(11, 6));
            byte[] token = Record((byte)number, (byte)((d[3] - '0') << 4 | (d[4] - '0')), charge1, charge2);
            return token.Append((byte)check).ToArray();
        }

        private static uint BigEndian(byte[] b, int at) => (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);
    }

    public sealed class ProfileObject : MeterObject
    {
        private readonly MeterModel _model;
        private readonly List<(DateTime Time, uint Energy)> _rows = new List<(DateTime, uint)>();
        private const uint CapturePeriod = 900;
        private const int ProfileEntries = 96;

        public ProfileObject(MeterModel model) : base(7, "1.0.99.1.0.255")
        {
            _model = model;
            // Eight quarter-hours of past consumption, the last one at the current quarter-hour.
            DateTime now = model.Clock.Now;
            // The readings are made up rather than captured: each row is 250 Wh below the next,
            // ending at the register's current value. With the starting 123456 Wh, the first row
            // holds 123456 - 7 × 250 = 121706.
            DateTime last = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute / 15 * 15, 0, DateTimeKind.Utc);
            for (int i = 7; i >= 0; i--)
            {
                _rows.Add((last.AddSeconds(-CapturePeriod * i), model.Energy.Value - (uint)(250 * i)));
            }
        }

        protected override int AttributeCount => 8;

        private (ushort ClassId, byte[] Obis, byte Attribute)[] Columns => new[]
        {
            ((ushort)8, _model.Clock.Obis, (byte)2),
            ((ushort)3, _model.Energy.Obis, (byte)2)
        };

        public override DataAccessResult Get(byte attribute, AccessSelection selection, IAccessContext context, out byte[] data)
        {
            data = null;
            if (selection != null && attribute != 2) return DataAccessResult.ObjectUnavailable;
            switch (attribute)
            {
                case 1: data = LogicalName(); break;
                case 2: return Buffer(selection, out data);
                case 3:
                    data = Axdr.Arr(Columns.Select(c => Axdr.Struct(Axdr.U16(c.ClassId), Axdr.Octets(c.Obis), Axdr.I8((sbyte)c.Attribute), Axdr.U16(0))).ToList());
                    break;
                // capture_period is reported as 900 s, but rows are only added by method 2
                // (capture). A standard profile with a nonzero period captures by itself once
                // every period.
                case 4: data = Axdr.U32(CapturePeriod); break;
                case 5: data = Axdr.En(1); break;
                case 6: data = Axdr.Struct(Axdr.U16(0), Axdr.Octets(new byte[6]), Axdr.I8(0), Axdr.U16(0)); break;
                case 7: data = Axdr.U32((uint)_rows.Count); break;
                case 8: data = Axdr.U32(ProfileEntries); break;
                default: return DataAccessResult.ObjectUndefined;
            }
            return DataAccessResult.Success;
        }

        private DataAccessResult Buffer(AccessSelection selection, out byte[] data)
        {
            data = null;
            var rows = _rows.AsEnumerable();
            int fromColumn = 1, toColumn = Columns.Length;
            var picked = Enumerable.Range(0, Columns.Length).ToList();
            if (selection != null)
            {
                AxdrValue p = selection.Parameters;
                if (p.Tag != Axdr.Structure) return DataAccessResult.TypeUnmatched;
                if (selection.Selector == 1 && p.Items.Count == 4)
                {
                    // range_descriptor: restricting object, from value, to value, selected values.
                    AxdrValue restricting = p.Items[0];
                    if (restricting.Items.Count < 3 || restricting.Items[1].Bytes.Length != 6) return DataAccessResult.TypeUnmatched;
                    int column = Array.FindIndex(Columns, c => c.ClassId == restricting.Items[0].Unsigned()
                        && c.Obis.SequenceEqual(restricting.Items[1].Bytes) && c.Attribute == restricting.Items[2].Unsigned());
                    if (column != 0) return DataAccessResult.ObjectUnavailable;
                    DateTime? from = Axdr.ParseDateTime(p.Items[1].Bytes), to = Axdr.ParseDateTime(p.Items[2].Bytes);
                    if (from == null || to == null) return DataAccessResult.TypeUnmatched;
                    rows = rows.Where(r => r.Time >= from.Value && r.Time <= to.Value);
                    if (p.Items[3].Items.Count > 0)
                    {
                        picked = Enumerable.Range(0, Columns.Length).Where(i => p.Items[3].Items.Any(s => s.Items.Count >= 3
                            && s.Items[0].Unsigned() == Columns[i].ClassId && s.Items[1].Bytes.SequenceEqual(Columns[i].Obis)
                            && s.Items[2].Unsigned() == Columns[i].Attribute)).ToList();
                    }
                }
                else if (selection.Selector == 2 && p.Items.Count == 4)
                {
                    // entry_descriptor: from_entry, to_entry (0 = last), from_column, to_column (0 = last).
                    int fromEntry = (int)p.Items[0].Unsigned(), toEntry = (int)p.Items[1].Unsigned();
                    if (toEntry == 0 || toEntry > _rows.Count) toEntry = _rows.Count;
                    if (fromEntry < 1) return DataAccessResult.OtherReason;
                    rows = rows.Skip(fromEntry - 1).Take(Math.Max(0, toEntry - fromEntry + 1));
                    fromColumn = (int)p.Items[2].Unsigned();
                    toColumn = (int)p.Items[3].Unsigned();
                    if (toColumn == 0 || toColumn > Columns.Length) toColumn = Columns.Length;
                    if (fromColumn < 1) return DataAccessResult.OtherReason;
                    picked = Enumerable.Range(fromColumn - 1, Math.Max(0, toColumn - fromColumn + 1)).ToList();
                }
                else
                {
                    return DataAccessResult.OtherReason;
                }
            }
            data = Axdr.Arr(rows.Select(r => Axdr.Struct(picked.Select(i => i == 0
                ? Axdr.Octets(Axdr.DateTimeBytes(r.Time)) : Axdr.U32(r.Energy)).ToArray())).ToList());
            return DataAccessResult.Success;
        }

        public override ActionResult Invoke(byte method, byte[] parameters, IAccessContext context, out byte[] returned)
        {
            returned = null;
            switch (method)
            {
                case 1:
                    _rows.Clear();
                    return ActionResult.Success;
                case 2:
                    if (_rows.Count == ProfileEntries) _rows.RemoveAt(0);
                    _rows.Add((_model.Clock.Now, _model.Energy.Value));
                    return ActionResult.Success;
                default:
                    return ActionResult.ObjectUndefined;
            }
        }
    }

    /// <summary>The meter's objects and the settings it was started with.</summary>
    public sealed class MeterModel
    {
        public readonly object Sync = new object();
        public readonly MeterOptions Options;
        public readonly ClockObject Clock = new ClockObject();
        public readonly AssociationObject Association = new AssociationObject();
        /// <summary>
        /// The energy register starts at a fixed 123456 Wh, and in this file only its reset method
        /// changes it, whereas a real meter counts measured energy.
        /// </summary>
        public readonly RegisterObject Energy = new RegisterObject("1.0.1.8.0.255", 123456, 0, 30);
        public readonly RegisterObject Credit1 = new RegisterObject("0.0.19.10.1.255", 0, 2, 30);
        public readonly RegisterObject Credit2 = new RegisterObject("0.0.19.10.2.255", 0, 2, 30);
        public readonly DataObject LastAcceptedCode = new DataObject("0.0.19.132.1.255", Axdr.Octets(new byte[10]));
        public readonly List<MeterObject> Objects;
        public bool CommunicationUnlocked;
        /// <summary>Where the meter tells what it did.</summary>
        public Action<string> Log = line => { };
        /// <summary>The meter's own invocation counter (HLS pass 4, ciphered replies).</summary>
        public uint InvocationCounter;
        /// <summary>The last invocation counter taken from each client system title (hex); kept across associations.</summary>
        public readonly Dictionary<string, uint> InvocationCountersReceived = new Dictionary<string, uint>();

        public MeterModel(MeterOptions options)
        {
            Options = options;
            Association.Secret = options.Password;
            Objects = new List<MeterObject>
            {
                Clock, Association, Energy, Credit1, Credit2, LastAcceptedCode,
                new DataObject("0.0.42.0.0.255", Axdr.Octets(System.Text.Encoding.ASCII.GetBytes(options.LogicalDeviceName))),
                new DataObject("0.0.96.1.0.255", Axdr.Visible(options.LogicalDeviceName.Substring(Math.Max(0, options.LogicalDeviceName.Length - 8)))),
                new TokenGatewayObject(this)
            };
            Objects.Add(new ProfileObject(this));
        }

        public MeterObject Find(byte[] obis) => Objects.FirstOrDefault(o => o.Obis.SequenceEqual(obis));
    }
}
