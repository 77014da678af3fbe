/*
 * Checks that a COSEM object survives conversion to XML, to a text form and to A-XDR, and back
 * again, and that any A-XDR buffer can be explained as an XML tree. A token gateway (class 115) is
 * filled once from raw A-XDR. Each of its three exports is then read into a fresh IC115 and
 * compared with the source. The other tests cover partial XML updates on a clock, re-encoding a
 * structure from text with its old types, and the refusal of malformed text and of malformed
 * buffers.
 */
using System;
using System.Xml;
using CosemAPI;
using CosemAPI.InterfaceClasses;
using CosemDlmsUtilities;
using CosemDlmsUtilities.Exceptions;

namespace CosemAPI.Tests
{
    /// <summary>Objects as XML and as text and back, and any A-XDR buffer explained as XML.</summary>
    public class RepresentationTests
    {
        /// <summary>
        /// The source object and every IC115 that receives one of its representations share this
        /// logical name, so they can differ only in the member values they read back.
        /// </summary>
        private static readonly CosemObisCode TokenGateway = new CosemObisCode("0.0.19.40.0.255");

        /// <summary>
        /// Sets attributes 2, 4, 5 and 6 and the parameter of method 1 from A-XDR bytes. Attribute
        /// 3 stays unset and shows as NULL in the text form, which lists members in id order with
        /// the method parameter last.
        /// </summary>
        private static CosemClass FilledTokenGateway()
        {
            CosemClass gateway = CosemClassFactory.CreateCosemClass(115, 0, TokenGateway);
            // Tag 09 is octet-string and 0A is its length, so the ten bytes that follow are the
            // value; they appear as hex in the text form.
            gateway.SetAttrValueFromDLMSRepresentation(2, Convert.FromHexString("090A31323334353637383930"));
            // An array (tag 01) of two octet-strings, 0102 of two bytes and 414243 of three. The
            // text form shows it as [0102,414243].
            gateway.SetAttrValueFromDLMSRepresentation(4, Convert.FromHexString("0102090201020903414243"));
            gateway.SetAttrValueFromDLMSRepresentation(5, Convert.FromHexString("1602"));
            // A structure of two fields: enum 3, then a bit-string of 0x50 = 80 bits. The text
            // form writes that bit-string as 80 binary digits inside braces.
            gateway.SetAttrValueFromDLMSRepresentation(6, Convert.FromHexString("0202160304500011000004D2000000000000"));
            gateway.SetMethodValueFromDLMSRepresentation(1, Convert.FromHexString("0903010203"));
            return gateway;
        }

        [Fact]
        public void ObjectGoesToXmlAndTextAndBack()
        {
            CosemClass gateway = FilledTokenGateway();

            // The resulting XML document is the only input for fromXml below, so it must carry
            // every member the gateway holds.
            XmlDocument xml = gateway.ConvertToXMLRepresentation(true, true);
            string text = gateway.ConvertToStringRepresentation();

            Assert.Equal("Token gateway", xml.SelectSingleNode("/Class/@Name").Value);
            // XPath positions count from 1, so SimpleValue[2] is the second array item, the
            // octet-string 414243.
            Assert.Equal("414243", xml.SelectSingleNode("/Class/Attribute[@Id='4']/Array/SimpleValue[2]").InnerText);
            // Members are separated by ';' inside parentheses. Arrays use [], structures use {},
            // octet-strings are written as hex and the enum as its number.
            Assert.Equal("(0.0.19.40.0.255;31323334353637383930;NULL;[0102,414243];2;"
                + "{3,00000000000100010000000000000000000001001101001000000000000000000000000000000000};010203)", text);

            var fromXml = new IC115(TokenGateway);
            fromXml.SetFromXMLRepresentation(xml);
            var fromText = new IC115(TokenGateway);
            fromText.SetFromStringRepresentation(text);
            var fromDlms = new IC115(TokenGateway);
            fromDlms.SetFromDlmsRepresentation(gateway.ConvertToDlmsRepresentation());

            // Each receiver was filled from a different representation, so a failure here points
            // at the conversion pair that loses data.
            Assert.True(gateway.Equals(fromXml));
            Assert.True(gateway.Equals(fromText));
            Assert.True(gateway.Equals(fromDlms));
            // Beyond Equals, the XML round trip must reproduce the exact A-XDR bytes of the
            // source.
            Assert.Equal(gateway.ConvertToDlmsRepresentation(), fromXml.ConvertToDlmsRepresentation());
        }

        [Fact]
        public void XmlAttributesAreMatchedByIdAndAbsentOnesKeepTheirValues()
        {
            CosemClass clock = CosemClassFactory.CreateCosemClass(8, 0, new CosemObisCode("0.0.1.0.0.255"));
            clock.SetAttributeValue(3, (short)60);
            var xml = new XmlDocument();
            // The XML lists attribute 9 before 4, omits attribute 3 and gives no Type attributes.
            // Values are therefore matched by Id and typed from the clock class itself.
            xml.LoadXml("<Class Id=\"8\"><Attribute Id=\"9\"><SimpleValue>5</SimpleValue></Attribute>"
                + "<Attribute Id=\"4\"><SimpleValue>128</SimpleValue></Attribute><Method Id=\"1\"><SimpleValue>-3</SimpleValue></Method></Class>");

            clock.SetFromXMLRepresentation(xml);

            // Attribute 3 was absent from the XML, so it keeps the 60 set before the import.
            Assert.Equal((short)60, clock.GetAttributeValue(3));
            Assert.Equal((byte)128, clock.GetAttributeValue(4));
            // Attribute 9 takes 5 from the XML and reports it as the named value RADIO_CONTROLLED.
            Assert.Equal("RADIO_CONTROLLED", clock.GetAttributeValue(9).ToString());
            Assert.Equal((sbyte)-3, clock.GetMethodParameterValue(1));
        }

        [Fact]
        public void XmlValueAttributeKeepsItsTypesWhenSetFromText()
        {
            CosemClass data = CosemClassFactory.CreateCosemClass(1, 0, new CosemObisCode("0.0.96.1.0.255"));
            // A structure of three fields: long-unsigned 0x000A = 10, integer 0xFE = -2, and an
            // octet-string of three bytes.
            data.SetAttrValueFromDLMSRepresentation(2, Convert.FromHexString("020312000A0FFE0903414243"));
            Assert.Equal("{10,-2,414243}", data.GetAttributeById(2).ConvertToStringRepresentation());

            // The text carries no types and has spaces after the commas. Each field keeps the type
            // it already had: 11 stays long-unsigned (12000B), 3 stays integer (0F03), and 4142 is
            // read as two hex bytes of an octet-string (09024142).
            data.SetAttrValueFromStringRepresentation(2, "{11, 3, 4142}");

            Assert.Equal("020312000B0F0309024142", Convert.ToHexString(data.GetAttributeById(2).ConvertToDLMSRepresentation()));
        }

        [Theory]
        [InlineData("(0.0.1.0.0.255;NULL)")]        // fewer members than the clock has
        [InlineData("(0.0.1.0.0.255;NULL;x;NULL;NULL;NULL;NULL;NULL;NULL;0;0;0;0;NULL;NULL)")]  // not a long
        public void WrongTextIsRefused(string text)
        {
            CosemClass clock = CosemClassFactory.CreateCosemClass(8, 0, new CosemObisCode("0.0.1.0.0.255"));

            // A member count that does not match the class and a value that cannot be read as its
            // type both raise WrongValueRepresentationException.
            Assert.Throws<WrongValueRepresentationException>(() => clock.SetFromStringRepresentation(text));
        }

        [Fact]
        public void DlmsBufferIsExplainedAsXml()
        {
            // structure { long-unsigned 258, octet-string "ABC", array { integer 5, enum 3 } }, then a
            // visible-string, a double-long-unsigned, a bit-string of 12 bits and a null-data (one byte,
            // the last) after it.
            byte[] buffer = Convert.FromHexString("020312010209034142430102" + "0F05" + "1603" + "0A0548656C6C6F" + "06000004D2" + "040CABC0" + "00");

            // The root element holds one child per top-level A-XDR element, here five: the
            // structure, the visible-string 0A05 "Hello", the double-long-unsigned 0x04D2 = 1234,
            // the 12-bit bit-string and the null-data byte.
            XmlElement data = CosemAPIUtilities.ExplainDlmsData(buffer).DocumentElement;

            Assert.Equal("data", data.Name);
            Assert.Equal(5, data.ChildNodes.Count);
            XmlElement structure = (XmlElement)data.ChildNodes[0];
            // Complex elements report their item count in the Fields attribute, and their items
            // become child elements.
            Assert.Equal("3", structure.GetAttribute("Fields"));
            Assert.Equal("258", ((XmlElement)structure.ChildNodes[0]).GetAttribute("Value"));
            Assert.Equal("414243", ((XmlElement)structure.ChildNodes[1]).GetAttribute("HexValue"));
            // Octet-strings give their bytes as HexValue and their byte count as Length.
            Assert.Equal("3", ((XmlElement)structure.ChildNodes[1]).GetAttribute("Length"));
            XmlElement array = (XmlElement)structure.ChildNodes[2];
            Assert.Equal("2", array.GetAttribute("Fields"));
            Assert.Equal("5", ((XmlElement)array.ChildNodes[0]).GetAttribute("Value"));
            Assert.Equal("Hello", ((XmlElement)data.ChildNodes[1]).GetAttribute("Value"));
            Assert.Equal("1234", ((XmlElement)data.ChildNodes[2]).GetAttribute("Value"));
            // The bit-string declares 12 bits, yet HexValue holds both whole bytes ABC0, padding
            // included.
            Assert.Equal("ABC0", ((XmlElement)data.ChildNodes[3]).GetAttribute("HexValue"));
            Assert.Equal("NULL_DATA", data.ChildNodes[4].Name);
        }

        [Theory]
        [InlineData("")]            // nothing to explain
        [InlineData("0903AB")]      // octet-string shorter than its length
        public void UnexplainableBufferIsRefused(string hex)
        {
            // Assert.Throws demands exactly System.Exception, so a failure is wrapped in a plain
            // Exception that keeps the underlying error as its inner exception.
            var error = Assert.Throws<Exception>(() => CosemAPIUtilities.ExplainDlmsData(Convert.FromHexString(hex)));
            Assert.NotNull(error.InnerException);
        }
    }
}
