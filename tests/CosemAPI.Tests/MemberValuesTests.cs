/*
 * Checks how attribute and method parameter values move between native values, text and A-XDR
 * bytes. Values are set directly, from text and from DLMS bytes, then read back or written for one
 * member or the whole object. Round trips must reproduce the input bytes exactly, enum bytes
 * outside the enum stay raw, and null-data clears a value. A type tag other than the attribute's
 * own is refused with WrongValueRepresentationException.
 */
using System;
using System.Collections.Generic;
using CosemAPI;
using CosemAPI.Attributes;
using CosemAPI.Enums;
using CosemAPI.InterfaceClasses;
using CosemAPI.Structures;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using CosemDlmsUtilities.Exceptions;

namespace CosemAPI.Tests
{
    /// <summary>Read and write attribute and method values in their DLMS (A-XDR) form.</summary>
    public class MemberValuesTests
    {
        private static byte[] Hex(string hex) => Convert.FromHexString(hex);

        [Fact]
        public void CreditAttributesAndMethodAreSetFromAndConvertedToDlms()
        {
            CosemClass credit = CosemClassFactory.CreateCosemClass(112, 0, new CosemObisCode("0.0.19.10.0.255"));

            credit.SetAttributeValue(2, 1500);                                  // double-long
            credit.SetAttrValueFromDLMSRepresentation(3, Hex("1601"));          // enum
            credit.SetAttrValueFromStringRepresentation(4, "2");                // unsigned
            credit.SetAttrValueFromDLMSRepresentation(7, Hex("0408A8"));        // bit-string
            credit.SetAttrValueFromDLMSRepresentation(8, Hex("1603"));          // enum
            credit.SetMethodValueFromStringRepresentation(1, "-25");            // method parameter

            Assert.Equal(1500, credit.GetAttributeValue(2));
            Assert.Equal(CreditType.RESERVED_CREDIT, credit.GetAttributeValue(3));
            Assert.Equal(CreditStatus.IN_USE, credit.GetAttributeValue(8));
            Assert.Equal(-25, credit.GetMethodParameterValue(1));
            // The whole credit object is written as its 11 attributes in order, then its 3 method
            // parameters. The logical name is a 6-byte octet-string, 0x5DC is 1500, and the enums
            // and the unsigned appear as set. Each unset member is null-data 00, and -25 is
            // double-long 0xFFFFFFE7.
            Assert.Equal(
                "09060000130A00FF" + "05000005DC" + "1601" + "1102" + "00" + "00" + "0408A8" + "1603" + "00" + "00" + "00"
                + "05FFFFFFE7" + "00" + "00",
                Convert.ToHexString(credit.ConvertToDlmsRepresentation()));
        }

        /// <summary>
        /// The date-time reads as 0x07EA = 2026, month 12, day 14, weekday 1, 13:30:00.00,
        /// deviation 0xFF88, status 0x80. 0xFFC4 is -60 as a long, and the token status is enum 7
        /// followed by a 32-bit bit-string.
        /// </summary>
        [Theory]
        [InlineData(8u, 2u, "090C07EA0C0E010D1E0000FF8880")]             // simple: date-time in an octet-string
        [InlineData(8u, 3u, "10FFC4")]                                  // simple: long
        [InlineData(8u, 9u, "1603")]                                    // enum
        [InlineData(115u, 4u, "01020902010209023132")]                  // array of octet-strings
        [InlineData(115u, 6u, "0202160704200011000A")]                    // structure (token status)
        [InlineData(1u, 2u, "020312000A0FFE01020903414243090100")]      // XML: structure holding an array
        public void AttributeValueSurvivesDlmsReadAndWrite(uint classId, uint attributeId, string dlms)
        {
            CosemClass cosemClass = CosemClassFactory.CreateCosemClass(classId, 0);

            cosemClass.SetAttrValueFromDLMSRepresentation(attributeId, Hex(dlms));

            // Writing the attribute back must give the very bytes that were read, so nothing may
            // be reordered or re-encoded on the way.
            Assert.Equal(dlms, Convert.ToHexString(cosemClass.GetAttributeById(attributeId).ConvertToDLMSRepresentation()));
        }

        [Fact]
        public void StructureMethodParameterIsReadFromDlms()
        {
            var clock = new IC8(new CosemObisCode("0.0.1.0.0.255"));
            string dlms = "0203" + "090C07EA0C0E010D1E0000FF8880" + "090C07EA0C0E010D000000FF8880" + "090C07EA0C0E010E000000FF8880";

            // Method 5 takes a structure of three date-times. The second one (hour 0D, minute 00)
            // becomes ValidityIntervalStart, as the string below shows.
            clock.SetMethodValueFromDLMSRepresentation(5, Hex(dlms));

            var data = Assert.IsType<PresetAdjustingTimeData>(clock.GetMethodParameterValue(5));
            Assert.Equal("2026-12-14-01 13:00:00:00;0xFF88;0x80", data.ValidityIntervalStart.ToString());
            Assert.Equal(dlms, Convert.ToHexString(clock.GetMethodById(5).ConvertToDLMSRepresentation()));
            // The simple methods 1-4 start with 0 as their parameter.
            Assert.Equal("0F00", Convert.ToHexString(clock.GetMethodById(1).ConvertToDLMSRepresentation()));
        }

        [Fact]
        public void ArrayOfStructuresIsBuiltFromTextAndDlms()
        {
            var attribute = new StructureArrayAttribute("method_access", 2, "", typeof(List<MethodAccess>), typeof(MethodAccess), new IC1());

            // Each MethodAccess becomes a two-field structure of an integer id and an enum mode.
            // So {2,0} is written as 02020F021600, inside an array of 3 (0103).
            attribute.SetValueFromStringRepresentation("[{1,1},{2,0},{3,2}]");

            Assert.Equal("010302020F01160102020F02160002020F031602", Convert.ToHexString(attribute.ConvertToDLMSRepresentation()));
            // Setting from DLMS replaces the whole list, leaving one entry: id 7 with mode 1.
            attribute.SetValueFromDLMSRepresentation(Hex("010102020F071601"));
            var entry = Assert.IsType<MethodAccess>(Assert.Single((System.Collections.IList)attribute.Value));
            Assert.Equal(7, entry.MethodId);
            Assert.Equal(MethodAccessMode.ACCESS, entry.AccessMode);
        }

        [Fact]
        public void EnumByteOutsideTheEnumIsKeptAsRawByte()
        {
            CosemClass clock = CosemClassFactory.CreateCosemClass(8, 0);

            // Enum byte 9 falls outside the attribute's enum, so the value stays a plain byte and
            // is written back unchanged.
            clock.SetAttrValueFromDLMSRepresentation(9, Hex("1609"));

            Assert.Equal((byte)9, clock.GetAttributeValue(9));
            Assert.Equal("1609", Convert.ToHexString(clock.GetAttributeById(9).ConvertToDLMSRepresentation()));
        }

        [Fact]
        public void NullDataClearsAttributeAndIsWrittenAsZero()
        {
            CosemClass clock = CosemClassFactory.CreateCosemClass(8, 0);
            clock.SetAttributeValue(3, (short)60);

            // Null-data (tag 00) overwrites the earlier 60 with null, and a null attribute is
            // written back as a single 00.
            clock.SetAttrValueFromDLMSRepresentation(3, Hex("00"));

            Assert.Null(clock.GetAttributeValue(3));
            Assert.Equal("00", Convert.ToHexString(clock.GetAttributeById(3).ConvertToDLMSRepresentation()));
        }

        /// <summary>
        /// Each row is well-formed but has the wrong type or shape. The rows give an unsigned where
        /// an enum belongs, an 8-bit integer where a 16-bit long belongs, a one-element structure
        /// where an array belongs, and a token status missing its bit-string.
        /// </summary>
        [Theory]
        [InlineData(8u, 9u, "1103")]                        // enum attribute given an unsigned
        [InlineData(8u, 3u, "0F01")]                        // long attribute given an integer
        [InlineData(115u, 4u, "020109023132")]              // array attribute given a structure
        [InlineData(115u, 6u, "02011607")]                  // structure with one field instead of two
        public void WrongDlmsTypeIsRefused(uint classId, uint attributeId, string dlms)
        {
            CosemClass cosemClass = CosemClassFactory.CreateCosemClass(classId, 0);

            Assert.Throws<WrongValueRepresentationException>(() => cosemClass.SetAttrValueFromDLMSRepresentation(attributeId, Hex(dlms)));
        }
    }
}
