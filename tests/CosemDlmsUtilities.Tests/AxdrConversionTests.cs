/*
 * Checks CosemDataTypesConverter and ByteBuffer against A-XDR. Simple values go from text to a tag
 * byte followed by their value, with a length for strings, and back to the same text. A plain
 * object becomes a structure through its public properties and is checked as bytes, text and typed
 * XML; that XML must encode back to the same bytes. The remaining tests cover the length prefix of
 * complex types, reading one whole element from a buffer, and the refusal of truncated data and
 * wrong XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using CosemDlmsUtilities.CosemTypes;
using CosemDlmsUtilities.Exceptions;
using Types = CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types;

namespace CosemDlmsUtilities.Tests
{
    /// <summary>
    /// Encode and decode A-XDR with CosemDataTypesConverter.
    /// </summary>
    public class AxdrConversionTests
    {
        /// <summary>
        /// Structure of a meter reading as a caller hands it to the converter: its public
        /// properties are the fields.
        /// </summary>
        public class Reading
        {
            /// <summary>
            /// The expected bytes show the structure fields in this order: Id as long-unsigned,
            /// Name as visible-string, then Values as an array of long.
            /// </summary>
            public UInt16 Id { get; set; }
            public VisibleString Name { get; set; }
            public List<Int16> Values { get; set; }
        }

        [Theory]
        [InlineData(Types.BOOLEAN, typeof(bool), "True", "0301")]
        [InlineData(Types.INTEGER, typeof(sbyte), "-1", "0FFF")]
        [InlineData(Types.LONG, typeof(Int16), "-2", "10FFFE")]
        [InlineData(Types.LONG_UNSIGNED, typeof(UInt16), "258", "120102")]
        [InlineData(Types.DOUBLE_LONG_UNSIGNED, typeof(UInt32), "305419896", "0612345678")]
        [InlineData(Types.LONG64, typeof(Int64), "-3", "14FFFFFFFFFFFFFFFD")]
        [InlineData(Types.FLOAT32, typeof(float), "2", "1740000000")]
        [InlineData(Types.ENUM, typeof(Enum), "3", "1603")]
        [InlineData(Types.VISIBLE_STRING, typeof(VisibleString), "ABC", "0A03414243")]
        [InlineData(Types.UTF8_STRING, typeof(Utf8String), "zł", "0C037AC582")]
        [InlineData(Types.OCTET_STRING, typeof(OctetString), "0102", "09020102")]
        [InlineData(Types.BIT_STRING, typeof(BitString), "10100000", "0408A0")]
        public void SimpleValuesEncodeAndDecode(Types type, Type systemType, string text, string dlmsHex)
        {
            byte[] dlms = CosemDataTypesConverter.ConvertSimpleValueFromStringToDlms(text, type, systemType);
            Assert.Equal(dlmsHex, Convert.ToHexString(dlms));

            // Decoding chooses the type from the tag byte alone and must give back the input text.
            Assert.Equal(text, CosemDataTypesConverter.ConvertFromDlmsToString(dlms));
        }

        [Fact]
        public void StructureWithArrayEncodesAndDecodesToTextAndXml()
        {
            Reading reading = new Reading
            {
                Id = 1,
                Name = new VisibleString("AB"),
                Values = new List<Int16> { -1, 300 }
            };

            byte[] dlms = CosemDataTypesConverter.ConvertToDLMSRepresentation(reading, Types.STRUCTURE, typeof(Reading));
            // The header 0203 opens a structure of three fields, and the list becomes array 0102
            // with -1 as FFFF and 300 as 0x012C.
            Assert.Equal("0203" + "120001" + "0A024142" + "0102" + "10FFFF" + "10012C", Convert.ToHexString(dlms));

            // The text form puts structures in braces and arrays in brackets, in field order.
            Assert.Equal("{1,AB,[-1,300]}", CosemDataTypesConverter.ConvertFromDlmsToString(dlms));

            XmlElement xml = CosemDataTypesConverter.ConvertFromDlmsToXml(dlms, true);
            // With true the XML records each value's type and each complex value's count, which is
            // what lets ConvertFromXmlToDlms rebuild the bytes.
            Assert.Equal("<Structure NumberOfFields=\"3\">" +
                         "<SimpleValue Type=\"LONG_UNSIGNED\">1</SimpleValue>" +
                         "<SimpleValue Type=\"VISIBLE_STRING\" NumberOfChars=\"2\">AB</SimpleValue>" +
                         "<Array NumberOfItems=\"2\">" +
                         "<SimpleValue Type=\"LONG\">-1</SimpleValue>" +
                         "<SimpleValue Type=\"LONG\">300</SimpleValue>" +
                         "</Array></Structure>", xml.OuterXml);

            Assert.Equal(dlms, CosemDataTypesConverter.ConvertFromXmlToDlms(xml));
        }

        [Fact]
        public void XmlOfAnAttributeIsEncoded()
        {
            XmlDocument doc = new XmlDocument();
            // The type name date_time is given in lowercase, and NullValue becomes null-data.
            doc.LoadXml("<Attribute Id=\"2\"><Array><SimpleValue Type=\"date_time\">2024-03-16-06 12:30:45:00;0x8000;0x00</SimpleValue>" +
                        "<NullValue/></Array></Attribute>");

            byte[] dlms = CosemDataTypesConverter.ConvertFromXmlToDlms(doc.DocumentElement);

            // Tag 0x19 date-time is followed by 12 bytes with no length: 0x07E8 = 2024, 03, 0x10 =
            // 16, weekday 06, 0x0C = 12, 0x1E = 30, 0x2D = 45, hundredths 00, deviation 8000,
            // status 00; the final 00 is the null-data.
            Assert.Equal("0102" + "19" + "07E80310060C1E2D00800000" + "00", Convert.ToHexString(dlms));
        }

        [Theory]
        [InlineData(127, "7F")]
        [InlineData(128, "8180")]
        [InlineData(300, "82012C")]
        public void SizesOfComplexTypesEncodeAndDecode(int size, string dlmsHex)
        {
            byte[] dlms = CosemDataTypesConverter.ConvertComplexTypeSizeToDlms(size);
            Assert.Equal(dlmsHex, Convert.ToHexString(dlms));

            int offset = 0;
            // Reading the size moves offset past all of its length bytes, which the next assertion
            // confirms.
            Assert.Equal(size, CosemDataTypesConverter.GetCosemComplexTypeSize(dlms, ref offset));
            Assert.Equal(dlms.Length, offset);
            Assert.Equal(size, new ByteBuffer(dlms).ParseLength8182());
        }

        [Fact]
        public void OneAxdrElementIsReadWhole()
        {
            // structure { long-unsigned 1, array [ octet-string AA BB, bit-string 10 bits ] }, then a trailing byte.
            ByteBuffer buffer = new ByteBuffer("0202" + "120001" + "0102" + "0902AABB" + "040AFFC0" + "11");

            // ParseMultipleData returns exactly one complete element, nested items included. The
            // 10-bit bit-string uses two bytes, so the trailing 0x11 is left for the next read.
            Assert.Equal("0202120001" + "01020902AABB040AFFC0", buffer.ParseMultipleData().ToString());
            Assert.Equal(0x11, buffer.ParseUInt8());

            // The second field of this structure is only the tag 09, with no length, so the read
            // fails.
            Assert.ThrowsAny<Exception>(() => new ByteBuffer("020212000109").ParseMultipleData());
        }

        [Theory]
        [InlineData("1201")]          // long-unsigned cut short
        [InlineData("0A05414243")]    // visible-string shorter than its length
        [InlineData("020212000112")]  // structure whose second field is cut
        public void TruncatedDataIsRefused(string dlmsHex)
        {
            // Each case ends before its declared content does: two bytes are missing from the
            // long-unsigned, two characters from the string, and the whole second field from the
            // structure.
            Assert.Throws<WrongValueRepresentationException>(() =>
                CosemDataTypesConverter.ConvertFromDlmsToString(Convert.FromHexString(dlmsHex)));
        }

        [Theory]
        [InlineData("<Unknown>1</Unknown>")]
        [InlineData("<SimpleValue>1</SimpleValue>")]
        [InlineData("<SimpleValue Type=\"LONG_UNSIGNED\">70000</SimpleValue>")]
        public void WrongXmlIsRefused(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            Assert.Throws<WrongValueRepresentationException>(() => CosemDataTypesConverter.ConvertFromXmlToDlms(doc.DocumentElement));
        }
    }
}
