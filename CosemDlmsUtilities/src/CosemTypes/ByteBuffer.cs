using System;
using System.Collections.Generic;
using System.Xml;
using ElneLio;
using CosemDlmsUtilities.Properties;

namespace CosemDlmsUtilities.CosemTypes
{
    /// <summary>
    /// Buffer of bytes used to build and read DLMS/COSEM and HDLC frames.
    /// The bytes are kept as a list, so Count and the indexer always address the whole buffer
    /// from its first byte. Add* methods append at the end (multi-byte numbers big-endian),
    /// Parse* methods read from the read position and move it forward.
    /// </summary>
    public class ByteBuffer : List<byte>
    {
        #region private members

        /// <summary>
        /// Index of the next byte returned by the Parse* methods.
        /// </summary>
        private int _position;

        /// <summary>
        /// Logical link control header that a client puts before an APDU.
        /// </summary>
        private static readonly byte[] _llcRequest = { 0xE6, 0xE6, 0x00 };

        /// <summary>
        /// Logical link control header that a server puts before an APDU.
        /// </summary>
        private static readonly byte[] _llcResponse = { 0xE6, 0xE7, 0x00 };

        #endregion

        #region constructors

        /// <summary>
        /// Creates an empty buffer.
        /// </summary>
        public ByteBuffer()
        {
        }

        /// <summary>
        /// Creates a buffer holding a copy of the given bytes.
        /// </summary>
        /// <param name="bytes">Bytes to copy.</param>
        public ByteBuffer(byte[] bytes) : base(bytes)
        {
        }

        /// <summary>
        /// Creates a buffer from a hex string, e.g. "444E563031323335".
        /// </summary>
        /// <param name="hexString">Two hex digits per byte; spaces and dashes are skipped.</param>
        public ByteBuffer(string hexString)
        {
            FromString(hexString);
        }

        #endregion

        #region writers

        /// <summary>
        /// Adds one byte.
        /// </summary>
        public void AddUInt8(byte value)
        {
            Add(value);
        }

        /// <summary>
        /// Adds two bytes, high byte first.
        /// </summary>
        public void AddUInt16(UInt16 value)
        {
            Add((byte)(value >> 8));
            Add((byte)value);
        }

        /// <summary>
        /// Adds four bytes, high byte first.
        /// </summary>
        public void AddUInt32(UInt32 value)
        {
            Add((byte)(value >> 24));
            Add((byte)(value >> 16));
            Add((byte)(value >> 8));
            Add((byte)value);
        }

        /// <summary>
        /// Adds a length in the BER form as ConvertComplexTypeSizeToDlms writes it: below 0x80 one
        /// byte, up to 0xFF 0x81 and one byte, above 0x82 and two bytes (high byte first).
        /// </summary>
        /// <param name="length">Length to write.</param>
        public void AddLength8182(int length)
        {
            AddRange(CosemDataTypesConverter.ConvertComplexTypeSizeToDlms(length));
        }

        /// <summary>
        /// Adds a COSEM class id (two bytes).
        /// </summary>
        public void AddClassId(UInt16 classId)
        {
            AddUInt16(classId);
        }

        /// <summary>
        /// Adds a COSEM attribute id (one byte).
        /// </summary>
        public void AddAttributeId(byte attributeId)
        {
            Add(attributeId);
        }

        /// <summary>
        /// Adds a COSEM method id (one byte).
        /// </summary>
        public void AddMethodId(byte methodId)
        {
            Add(methodId);
        }

        /// <summary>
        /// Adds the six bytes of an OBIS code (logical name) without a type or length.
        /// </summary>
        public void AddObis(CosemObisCode obis)
        {
            AddRange(obis.GetBytes());
        }

        /// <summary>
        /// Adds an HDLC address field. Every byte carries 7 address bits shifted left by one;
        /// the low bit is set only in the last byte.
        /// An address below 0x80 (a client address, or a server given by one byte) takes one byte.
        /// A server address made as logical &lt;&lt; 16 | physical takes four bytes: the logical
        /// (upper) address in two bytes, then the physical (lower) address in two bytes.
        /// The form depends on the value only, so the same call serves a frame from the client
        /// (destination = server) and a frame from the server (destination = client).
        /// </summary>
        /// <param name="address">Address to write.</param>
        /// <param name="add">False only measures the field and adds nothing.</param>
        /// <param name="isDestination">True for the destination field, false for the source field.</param>
        /// <returns>Number of bytes of the address field.</returns>
        public int AddAddress(uint address, bool add, bool isDestination)
        {
            byte[] field;
            if (address < 0x80)
            {
                field = new byte[] { (byte)((address << 1) | 0x01) };
            }
            else
            {
                uint upper = address >> 16;
                uint lower = address & 0xFFFF;
                if (upper > 0x3FFF || lower > 0x3FFF)
                {
                    throw new ArgumentOutOfRangeException(nameof(address), address, Messages.msgValueOutOfRange);
                }
                field = new byte[]
                {
                    (byte)(((upper >> 7) & 0x7F) << 1),
                    (byte)((upper & 0x7F) << 1),
                    (byte)(((lower >> 7) & 0x7F) << 1),
                    (byte)(((lower & 0x7F) << 1) | 0x01)
                };
            }
            if (add)
            {
                AddRange(field);
            }
            return field.Length;
        }

        /// <summary>
        /// Adds the HDLC check sequence (CRC-16/X.25, low byte first) computed over all bytes
        /// after the opening flag, i.e. from index 1 to the end.
        /// </summary>
        public void AddHdlcChecksum()
        {
            UInt16 crc = ComputeCrc16X25(1, Count - 1);
            Add((byte)crc);
            Add((byte)(crc >> 8));
        }

        /// <summary>
        /// Puts the client LLC header E6 E6 00 in front of the buffer.
        /// </summary>
        public void AddLLC()
        {
            InsertRange(0, _llcRequest);
        }

        #endregion

        #region readers

        /// <summary>
        /// Reads one byte.
        /// </summary>
        public byte ParseUInt8()
        {
            CheckAvailable(1);
            return this[_position++];
        }

        /// <summary>
        /// Reads two bytes, high byte first.
        /// </summary>
        public UInt16 ParseUInt16()
        {
            CheckAvailable(2);
            UInt16 value = (UInt16)((this[_position] << 8) | this[_position + 1]);
            _position += 2;
            return value;
        }

        /// <summary>
        /// Reads four bytes, high byte first.
        /// </summary>
        public UInt32 ParseUInt32()
        {
            CheckAvailable(4);
            UInt32 value = ((UInt32)this[_position] << 24) | ((UInt32)this[_position + 1] << 16) |
                           ((UInt32)this[_position + 2] << 8) | this[_position + 3];
            _position += 4;
            return value;
        }

        /// <summary>
        /// Reads a BER length: one byte below 0x80, else 0x80 + n followed by n bytes (high byte first).
        /// </summary>
        public int ParseLength8182()
        {
            byte first = ParseUInt8();
            if (first < 0x80)
            {
                return first;
            }
            int numberOfBytes = first & 0x7F;
            if (numberOfBytes == 0 || numberOfBytes > 3)
            {
                throw new FormatException(Messages.msgWrongBinaryRepresentation + " " + Messages.msgWrongNumberOfBytes);
            }
            int length = 0;
            for (int i = 0; i < numberOfBytes; i++)
            {
                length = (length << 8) | ParseUInt8();
            }
            return length;
        }

        /// <summary>
        /// Reads a part of the buffer as a new buffer.
        /// With withLength a BER length is read first and then that many bytes.
        /// Without it the rest of the buffer is read except the last leaveAtEnd bytes; when nothing
        /// is left the result is empty.
        /// </summary>
        /// <param name="withLength">True when the data is preceded by its BER length.</param>
        /// <param name="leaveAtEnd">Number of bytes at the end that are not read (without length only).</param>
        /// <returns>New buffer with the bytes read, read position at 0.</returns>
        public ByteBuffer ParseData(bool withLength = false, int leaveAtEnd = 0)
        {
            int length;
            if (withLength)
            {
                length = ParseLength8182();
                CheckAvailable(length);
            }
            else
            {
                length = Math.Max(0, Count - _position - leaveAtEnd);
            }
            ByteBuffer result = GetRangeBuffer(_position, length);
            _position += length;
            return result;
        }

        /// <summary>
        /// Reads exactly one A-XDR data element (type tag and value, arrays and structures with all
        /// their nested elements).
        /// </summary>
        /// <returns>New buffer with the bytes of the element, type tag included.</returns>
        public ByteBuffer ParseMultipleData()
        {
            byte[] bytes = ToArray();
            int offset = _position;
            SkipDataElement(bytes, ref offset);
            ByteBuffer result = GetRangeBuffer(_position, offset - _position);
            _position = offset;
            return result;
        }

        /// <summary>
        /// Reads six bytes as an OBIS code.
        /// </summary>
        public CosemObisCode ParseObis()
        {
            CheckAvailable(6);
            CosemObisCode obis = new CosemObisCode(this[_position], this[_position + 1], this[_position + 2],
                                                   this[_position + 3], this[_position + 4], this[_position + 5]);
            _position += 6;
            return obis;
        }

        /// <summary>
        /// Reads an HDLC address field written by AddAddress. A one-byte field gives its 7-bit address,
        /// a two-byte field upper &lt;&lt; 16 | lower (7 bits each), a four-byte field
        /// upper &lt;&lt; 16 | lower (14 bits each).
        /// </summary>
        public uint ParseAddress()
        {
            List<uint> parts = new List<uint>();
            byte b;
            do
            {
                if (parts.Count == 4)
                {
                    throw new FormatException(Messages.msgWrongBinaryRepresentation + " " + Messages.msgWrongNumberOfBytes);
                }
                b = ParseUInt8();
                parts.Add((uint)(b >> 1));
            }
            while ((b & 0x01) == 0);

            switch (parts.Count)
            {
                case 1:
                    return parts[0];
                case 2:
                    return (parts[0] << 16) | parts[1];
                case 4:
                    return (((parts[0] << 7) | parts[1]) << 16) | (parts[2] << 7) | parts[3];
                default:
                    throw new FormatException(Messages.msgWrongBinaryRepresentation + " " + Messages.msgWrongNumberOfBytes);
            }
        }

        /// <summary>
        /// Checks the HDLC check sequence: the CRC-16/X.25 of the bytes from index 1 up to the read
        /// position is compared with the next two bytes (low byte first), which are consumed.
        /// </summary>
        /// <returns>True when the check sequence is right.</returns>
        public bool ParseHdlcChecksum()
        {
            UInt16 crc = ComputeCrc16X25(1, _position - 1);
            byte low = ParseUInt8();
            byte high = ParseUInt8();
            return crc == (UInt16)(low | (high << 8));
        }

        /// <summary>
        /// Tells whether bytes are left to read.
        /// </summary>
        public bool NotEnd()
        {
            return _position < Count;
        }

        /// <summary>
        /// Drops a leading LLC header (E6 E6 00 or E6 E7 00); a buffer without one is left as it is.
        /// </summary>
        public void RemoveLLC()
        {
            if (StartsWith(_llcRequest) || StartsWith(_llcResponse))
            {
                RemoveRange(0, 3);
                _position = Math.Max(0, _position - 3);
            }
        }

        #endregion

        #region other

        /// <summary>
        /// Copies all bytes into a new buffer whose read position is 0.
        /// </summary>
        public ByteBuffer Clone()
        {
            return new ByteBuffer(ToArray());
        }

        /// <summary>
        /// Copies count bytes from offset into a new buffer; a count that reaches past the end is cut
        /// at the end.
        /// </summary>
        public ByteBuffer GetRangeBuffer(int offset, int count)
        {
            int available = Math.Max(0, Count - offset);
            return new ByteBuffer(GetRange(offset, Math.Min(count, available)).ToArray());
        }

        /// <summary>
        /// Compares all bytes with another buffer.
        /// </summary>
        public bool IsEqual(ByteBuffer other)
        {
            if (other == null || other.Count != Count)
            {
                return false;
            }
            for (int i = 0; i < Count; i++)
            {
                if (this[i] != other[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns all bytes as an array.
        /// </summary>
        public byte[] ToByteArray()
        {
            return ToArray();
        }

        /// <summary>
        /// Replaces the content with the bytes of a hex string; the read position goes back to 0.
        /// </summary>
        /// <param name="hexString">Two hex digits per byte; spaces and dashes are skipped.</param>
        public void FromString(string hexString)
        {
            string digits = (hexString ?? "").Replace(" ", "").Replace("-", "").Replace("\r", "").Replace("\n", "").Replace("\t", "");
            if (digits.Length % 2 != 0)
            {
                throw new FormatException(Messages.msgWrongNumberOfCharsInHexString);
            }
            byte[] bytes = TypeConverter.ConvertHexStringToBytes(digits);
            Clear();
            AddRange(bytes);
            _position = 0;
        }

        /// <summary>
        /// Returns an XML element with the given name holding the bytes as hex text.
        /// </summary>
        public XmlElement ToXml(XmlDocument doc, string name)
        {
            XmlElement element = doc.CreateElement(name);
            element.InnerText = ToString();
            return element;
        }

        /// <summary>
        /// Returns the bytes as hex text, e.g. "7EA00A".
        /// </summary>
        public override string ToString()
        {
            return TypeConverter.ConvertBytesToHexString(ToArray());
        }

        #endregion

        #region private methods

        /// <summary>
        /// Throws when fewer than count bytes are left to read.
        /// </summary>
        private void CheckAvailable(int count)
        {
            if (count < 0 || _position + count > Count)
            {
                throw new IndexOutOfRangeException(Messages.msgNotEnoughDataAvailable + " " +
                                                   string.Format(Messages.msgExpectedVsReceived, count, Count - _position));
            }
        }

        private bool StartsWith(byte[] header)
        {
            if (Count < header.Length)
            {
                return false;
            }
            for (int i = 0; i < header.Length; i++)
            {
                if (this[i] != header[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves offset past one A-XDR data element, nested ones included.
        /// </summary>
        private static void SkipDataElement(byte[] bytes, ref int offset)
        {
            if (offset >= bytes.Length)
            {
                throw new IndexOutOfRangeException(Messages.msgNotEnoughDataAvailable);
            }
            CosemDataTypes.Types type = (CosemDataTypes.Types)bytes[offset++];
            int size;
            if (type == CosemDataTypes.Types.ARRAY ||
                type == CosemDataTypes.Types.COMPACT_ARRAY ||
                type == CosemDataTypes.Types.STRUCTURE)
            {
                int numberOfItems = CosemDataTypesConverter.GetCosemComplexTypeSize(bytes, ref offset);
                for (int i = 0; i < numberOfItems; i++)
                {
                    SkipDataElement(bytes, ref offset);
                }
                return;
            }
            if (type == CosemDataTypes.Types.BIT_STRING)
            {
                // The length of a bit string counts bits.
                size = (CosemDataTypesConverter.GetCosemComplexTypeSize(bytes, ref offset) + 7) / 8;
            }
            else if (CosemDataTypes.CheckIfCosemTypeIsSimpleAndVariableLength(type))
            {
                size = CosemDataTypesConverter.GetCosemComplexTypeSize(bytes, ref offset);
            }
            else
            {
                size = CosemDataTypes.GetCosemSimpleTypeSize(type);
            }
            if (offset + size > bytes.Length)
            {
                throw new IndexOutOfRangeException(Messages.msgNotEnoughDataAvailable + " " +
                                                   string.Format(Messages.msgExpectedVsReceived, size, bytes.Length - offset));
            }
            offset += size;
        }

        /// <summary>
        /// CRC-16/X.25 (HDLC frame check sequence): reflected polynomial 0x8408, initial value
        /// 0xFFFF, final XOR 0xFFFF.
        /// </summary>
        private UInt16 ComputeCrc16X25(int start, int count)
        {
            UInt16 crc = 0xFFFF;
            for (int i = start; i < start + count; i++)
            {
                crc ^= this[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x0001) != 0 ? (UInt16)((crc >> 1) ^ 0x8408) : (UInt16)(crc >> 1);
                }
            }
            return (UInt16)(crc ^ 0xFFFF);
        }

        #endregion
    }
}
