/*
 * Checks the remaining value types: octet-strings from hex or text, bit-strings and their byte
 * form, the character sets of text strings, IPv4, MAC and IPv6 addresses carried as octet-strings,
 * BCD digits, and selective access by object id.
 */
using System;
using System.Collections.Generic;
using CosemDlmsUtilities.CosemTypes;
using CosemDlmsUtilities.Exceptions;
using Types = CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types;

namespace CosemDlmsUtilities.Tests
{
    /// <summary>
    /// The other value types.
    /// </summary>
    public class ValueTypeTests
    {
        [Theory]
        [InlineData("0102AB", "0102AB")]
        [InlineData("ABC", "414243")]
        [InlineData("", "")]
        public void OctetStringTakesHexOrText(string text, string hex)
        {
            OctetString octetString = new OctetString(text);

            Assert.Equal(hex, Convert.ToHexString(octetString.Value));
            Assert.Equal(hex, octetString.ToString());
        }

        [Fact]
        public void BitStringSetsBitsAndConvertsToBytes()
        {
            // PrepareBitString(10, false) gives ten bits, all off.
            BitString bits = new BitString(BitString.PrepareBitString(10, false));
            bits.TurnOnBit(0);
            bits.TurnOnBit(9);
            // Bit 12 lies beyond the ten bits, and the string stays ten digits long.
            bits.TurnOnBit(12);

            Assert.Equal("1000000001", bits.ToString());
            Assert.True(bits.BitIsOn(9));
            Assert.True(bits.BitIsOff(1));
            // The ten bits are packed from the high end of each byte, so bit 9 becomes 0x40 of the
            // second byte.
            Assert.Equal(new byte[] { 0x80, 0x40 }, BitString.ConvertToByteArray(bits.Value));
            // With true, the digits are grouped in fours, separated by spaces.
            Assert.Equal("1000 0000 0000 0001", BitString.ConvertFromByteArray(new byte[] { 0x80, 0x01 }, true));
            Assert.Throws<FormatException>(() => new BitString("10201"));
        }

        [Fact]
        public void TextStringsKeepTheirCharacterSets()
        {
            // A VisibleString gives "zł" back as "z??", while a Utf8String keeps it.
            Assert.Equal("z??", new VisibleString("zł").ToString());
            Assert.Equal("zł", new Utf8String("zł").ToString());
            // The text null in any letter case gives a null Value.
            Assert.Null(new VisibleString("null").Value);
            Assert.Null(new Utf8String("NULL").Value);
        }

        [Theory]
        [InlineData(typeof(IPv4Address), "192.168.1.10", "0904C0A8010A", "192.168.1.10")]
        [InlineData(typeof(MACAddress), "00:1a:2b:3c:4d:5e", "0906001A2B3C4D5E", "00:1A:2B:3C:4D:5E")]
        [InlineData(typeof(IPv6Address), "2001:db8:0:0:0:0:0:1", "091020010DB8000000000000000000000001", "2001:0DB8:0000:0000:0000:0000:0000:0001")]
        [InlineData(typeof(IPv6Address), "2001:db8::1", "091020010DB8000000000000000000000001", "2001:0DB8:0000:0000:0000:0000:0000:0001")]
        [InlineData(typeof(IPv6Address), "::1", "091000000000000000000000000000000001", "0000:0000:0000:0000:0000:0000:0000:0001")]
        [InlineData(typeof(IPv6Address), "fe80::", "0910FE800000000000000000000000000000", "FE80:0000:0000:0000:0000:0000:0000:0000")]
        public void AddressesEncodeAndDecode(Type addressType, string text, string dlmsHex, string formatted)
        {
            byte[] dlms = CosemDataTypesConverter.ConvertSimpleValueFromStringToDlms(text, Types.OCTET_STRING, addressType);
            Assert.Equal(dlmsHex, Convert.ToHexString(dlms));

            // Offset 1 skips the 09 tag byte, so reading starts at the length byte.
            int offset = 1;
            object address = CosemDataTypesConverter.ConvertValueFromDlmsToSimpleType(dlms, ref offset, Types.OCTET_STRING, addressType);
            Assert.IsType(addressType, address);
            Assert.Equal(formatted, address.ToString());
            Assert.Equal(formatted, CosemDataTypesConverter.ConvertValueFromStringToSimpleType(text, Types.OCTET_STRING, addressType).ToString());
        }

        [Fact]
        public void IPv4AddressConvertsToAndFromNumber()
        {
            // The number is read big-endian: 0xC0A8010A gives 192, 168, 1, 10.
            Assert.Equal("192.168.1.10", IPv4Address.ConvertFromNumber(0xC0A8010A).ToString());
            Assert.Equal(0xC0A8010Au, IPv4Address.ConvertToNumber(new IPv4Address("192.168.1.10")));
        }

        [Theory]
        [InlineData(typeof(IPv4Address), "192.168.1.256")]
        [InlineData(typeof(MACAddress), "00:1A:2B:3C:4D:GG")]
        [InlineData(typeof(IPv6Address), "2001:db8:1")]
        [InlineData(typeof(IPv6Address), "12345::1")]
        public void MalformedAddressesAreRefused(Type addressType, string text)
        {
            Assert.Throws<WrongValueRepresentationException>(() =>
                CosemDataTypesConverter.ConvertSimpleValueFromStringToDlms(text, Types.OCTET_STRING, addressType));
        }

        [Fact]
        public void AddressChecksCountTheFields()
        {
            Assert.False(IPv4Address.CheckIfIsIPv4Address("192.168.1"));
            Assert.False(MACAddress.CheckIfIsMACAddress("00:1A:2B"));
            Assert.False(IPv6Address.CheckIfIsIPv6Address("2001:db8:1"));
            // The MAC constructor throws exactly System.Exception when fields are missing.
            Assert.Throws<Exception>(() => new MACAddress("00:1A:2B"));
        }

        [Theory]
        [InlineData("00010010", 12)]
        [InlineData("100101110110", 976)]
        [InlineData("", 0)]
        public void BcdIsReadAsDecimal(string bcd, int value)
        {
            Assert.Equal((decimal)value, BinaryCodedDecimal.ConvertBCDStringToDecimal(bcd));
        }

        [Theory]
        [InlineData("1010")]
        [InlineData("101")]
        public void WrongBcdIsRefused(string bcd)
        {
            Assert.Throws<FormatException>(() => BinaryCodedDecimal.ConvertBCDStringToDecimal(bcd));
        }

        [Fact]
        public void ObjectIdsSelectObjects()
        {
            ObjectId clock = new ObjectId { ClassId = 8, LogicalName = new CosemObisCode("0-0:1.0.0*255") };
            ObjectId energy = new ObjectId { ClassId = 3, LogicalName = new CosemObisCode("1-0:1.8.0*255") };

            // Selector 04 is followed by a two-field structure: class id as long-unsigned and
            // logical name as an octet-string of six bytes.
            Assert.Equal("0402" + "02" + "120008" + "0906" + "0000010000FF",
                         new Selective(clock).GetByteBuffer().ToString());
            // For a list, selector 03 is followed by an array of two such structures, in list
            // order.
            Assert.Equal("0301" + "02" + "0202" + "120008" + "0906" + "0000010000FF" + "0202" + "120003" + "0906" + "0100010800FF",
                         new Selective(new List<ObjectId> { clock, energy }).GetByteBuffer().ToString());
        }
    }
}
