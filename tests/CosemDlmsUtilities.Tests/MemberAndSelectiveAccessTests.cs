/*
 * Checks CosemMember creation for attributes, methods and whole objects, their XML form, and
 * reading that XML back. It also checks the A-XDR that Selective builds for entry access and for
 * range access, where the profile version decides whether each object descriptor carries a data
 * index.
 */
using System.Collections.Generic;
using System.Xml;
using CosemDlmsUtilities.CosemTypes;

namespace CosemDlmsUtilities.Tests
{
    /// <summary>
    /// Describe members and selective access.
    /// </summary>
    public class MemberAndSelectiveAccessTests
    {
        [Theory]
        [InlineData(CosemMemberType.ATTRIBUTE, "<cosem_object class=\"3\" obis=\"1-0:1.8.0*255\" attribute=\"2\" />", "class=3;obis=1-0:1.8.0*255;attribute=2")]
        [InlineData(CosemMemberType.METHOD, "<cosem_object class=\"3\" obis=\"1-0:1.8.0*255\" method=\"2\" />", "class=3;obis=1-0:1.8.0*255;method=2")]
        [InlineData(CosemMemberType.OBJECT, "<cosem_object class=\"3\" obis=\"1-0:1.8.0*255\" />", "class=3;obis=1-0:1.8.0*255;")]
        public void MemberMakesAnXmlRoundTrip(CosemMemberType memberType, string xml, string text)
        {
            // The index 2 becomes the attribute or method number, and the object form leaves it
            // out.
            CosemMember member = CosemMember.Create("1-0:1.8.0*255", 3, 1, 2, memberType);

            XmlDocument doc = member.ToXml();
            // The XML writes the OBIS code in dash, colon and star notation and names the index
            // after the member kind.
            Assert.Equal(xml, doc.OuterXml);

            CosemMember back = CosemMember.CreateFromXml(doc);
            Assert.Equal(text, back.ToString());
            Assert.Equal(member.MemberType, back.MemberType);
            // Reading the XML back gives the same member kind and the same subclass that Create
            // returned.
            Assert.Equal(member.GetType(), back.GetType());
        }

        [Fact]
        public void XmlWithoutMemberGivesDefaultObject()
        {
            XmlDocument doc = new XmlDocument();
            // The root element is not cosem_object, so its class attribute is not used.
            doc.LoadXml("<other class=\"3\" />");

            CosemMember member = CosemMember.CreateFromXml(doc);

            Assert.IsType<CosemObject>(member);
            // The result falls back to an object with class 0 and an all-zero OBIS code.
            Assert.Equal("class=0;obis=0.0.0.0.0.0;", member.ToString());
        }

        [Fact]
        public void EntrySelectionIsEncoded()
        {
            Selective selective = new Selective(1, 10, 1, 0);

            // Selector 02 is followed by a structure of four fields: from and to entries as
            // double-long-unsigned (1 and 10), then from and to columns as long-unsigned (1 and
            // 0).
            Assert.Equal("02" + "0204" + "0600000001" + "060000000A" + "120001" + "120000",
                         selective.GetByteBuffer().ToString());
        }

        [Theory]
        [InlineData(1, "0204" + "120008" + "0906" + "0000010000FF" + "0F02" + "120000")]
        [InlineData(0, "0203" + "120008" + "0906" + "0000010000FF" + "0F02")]
        public void RangeSelectionIsEncoded(ushort profileVersion, string restrictingObject)
        {
            CosemMember clock = CosemMember.Create("0-0:1.0.0*255", 8, 0, 2, CosemMemberType.ATTRIBUTE);
            CosemMember energy = CosemMember.Create("1-0:1.8.0*255", 3, 0, 2, CosemMemberType.ATTRIBUTE);
            // The result starts with the octet-string tag and length 090C. Year 0x07E8 and month
            // 03 are followed by day 0x10 = 16, and FF fills the weekday and the hundredths.
            byte[] from = CosemDataTypesConverter.ConvertValueFromDateTimeTypeToDlms(new DateTimeType("2024-03-16 00:00:00"), true);
            byte[] to = CosemDataTypesConverter.ConvertValueFromDateTimeTypeToDlms(new DateTimeType("2024-03-17 00:00:00"), true);

            Selective selective = new Selective(clock, from, to, new List<CosemMember> { clock, energy }, profileVersion);

            string selectedClock = restrictingObject;
            // Each selected column uses the same layout as the restricting object, with its own
            // class id and logical name bytes.
            string selectedEnergy = restrictingObject.Replace("120008" + "0906" + "0000010000FF", "120003" + "0906" + "0100010800FF");
            // Selector 01 is followed by a structure of four fields: the restricting object, the
            // from end, the to end, and an array of two column descriptors.
            Assert.Equal("01" + "0204" + restrictingObject +
                         "090C07E80310FF000000FF8000FF" + "090C07E80311FF000000FF8000FF" +
                         "0102" + selectedClock + selectedEnergy,
                         selective.GetByteBuffer().ToString());
        }

        [Fact]
        public void RangeSelectionWithoutColumnsHasEmptyArray()
        {
            CosemMember clock = CosemMember.Create("0-0:1.0.0*255", 8, 0, 2, CosemMemberType.ATTRIBUTE);

            // The range ends are already A-XDR and are copied in unchanged, and a null column list
            // is written as the empty array 0100.
            Selective selective = new Selective(clock, new byte[] { 0x06, 0, 0, 0, 1 }, new byte[] { 0x06, 0, 0, 0, 9 }, null, 1);

            Assert.EndsWith("0600000001" + "0600000009" + "0100", selective.GetByteBuffer().ToString());
        }
    }
}
