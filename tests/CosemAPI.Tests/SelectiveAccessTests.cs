/*
 * Checks CosemSelective.FromXml. It reads one selective-access descriptor element from an XML
 * document (range, entry, object id, object ids, class ids or no access rights), sets the matching
 * By* flag and fills that descriptor's parameters. Range ends are encoded to A-XDR according to
 * value_type, and octet-string ends may also be read as a date_time through formatted_as. Further
 * tests show that an entry descriptor wins over another descriptor, that a document without one
 * gives null, that malformed descriptors throw, and that the constructor refuses range ends of two
 * types.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using CosemAPI;
using CosemAPI.Structures;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;

namespace CosemAPI.Tests
{
    /// <summary>Selective access described from XML.</summary>
    public class SelectiveAccessTests
    {
        /// <summary>
        /// LoadXml throws on text that is not well-formed, so every case reaches FromXml with a
        /// parsed document.
        /// </summary>
        private static XmlDocument Xml(string text)
        {
            var doc = new XmlDocument();
            doc.LoadXml(text);
            return doc;
        }

        [Fact]
        public void RangeOfClockTimesIsReadFromXml()
        {
            // The descriptor is a child of the root element here, while other tests pass it as the
            // root itself; both forms are found.
            CosemSelective selective = CosemSelective.FromXml(Xml(
                "<request><range_descriptor obis=\"0.0.1.0.0.255\" class=\"8\" attribute=\"2\" value_type=\"octet_string\" formatted_as=\"date_time\""
                + " from_value=\"2026-12-01-02 00:00:00:00;0x8000;0xFF\" to_value=\"2026-12-14-01 13:30:00:00;0x8000;0xFF\"/></request>"));

            Assert.True(selective.ByRange);
            Assert.False(selective.ByEntry);
            // An octet-string of 0x0C = 12 bytes. Year 0x07EA = 2026, month 0x0C, day 01, weekday
            // 02, hour, minute, second and hundredths 00, deviation 8000 and status FF, all taken
            // in order from from_value.
            Assert.Equal("090C07EA0C0102000000008000FF", Convert.ToHexString(selective.RangeFrom));
            // The same layout for the to_value: day 0x0E = 14, weekday 01, 0x0D = 13 hours and
            // 0x1E = 30 minutes.
            Assert.Equal("090C07EA0C0E010D1E00008000FF", Convert.ToHexString(selective.RangeTo));
            Assert.Equal(8, selective.RestrictingObject.ClassId);
            Assert.Equal("0.0.1.0.0.255", selective.RestrictingObject.LogicalName.ToString());
            Assert.Equal(2, selective.RestrictingObject.AttributeIndex);
            // The XML names no columns, so the list of selected objects is empty rather than null.
            Assert.Empty(selective.SelectedObjects);
        }

        [Fact]
        public void RangeOfNumbersIsEncodedWithItsType()
        {
            CosemSelective selective = CosemSelective.FromXml(Xml(
                "<range_descriptor obis=\"0.0.1.1.0.255\" class=\"1\" attribute=\"2\" dataId=\"3\" value_type=\"double_long_unsigned\" from_value=\"100\" to_value=\"200\"/>"));

            // Tag 06 is double-long-unsigned with four big-endian bytes: 0x64 = 100 and 0xC8 =
            // 200.
            Assert.Equal("0600000064", Convert.ToHexString(selective.RangeFrom));
            Assert.Equal("06000000C8", Convert.ToHexString(selective.RangeTo));
            // The dataId attribute becomes DataIndex of the restricting object.
            Assert.Equal(3, selective.RestrictingObject.DataIndex);
        }

        [Fact]
        public void EntryObjectAndClassDescriptorsAreReadFromXml()
        {
            // from_selected_value and to_selected_value become FromColumn and ToColumn. A
            // to_selected_value of 0 is kept as 0.
            CosemSelective entries = CosemSelective.FromXml(Xml("<entry_descriptor from_entry=\"1\" to_entry=\"10\" from_selected_value=\"2\" to_selected_value=\"0\"/>"));
            CosemSelective objectId = CosemSelective.FromXml(Xml("<object_id_descriptor obis=\"0.0.1.0.0.255\" class=\"8\"/>"));
            CosemSelective objectsIds = CosemSelective.FromXml(Xml(
                "<objects_ids_descriptor><o obis=\"0.0.1.0.0.255\" class=\"8\"/><o obis=\"0.0.19.40.0.255\" class=\"115\"/></objects_ids_descriptor>"));
            // The ids list is bracketed and comma-separated, and spaces around the numbers are
            // tolerated.
            CosemSelective classIds = CosemSelective.FromXml(Xml("<class_ids_descriptor ids=\"[1, 8,115]\"/>"));
            CosemSelective noAccessRights = CosemSelective.FromXml(Xml("<no_access_rights_descriptor/>"));

            Assert.True(entries.ByEntry);
            // Entries are unsigned 32-bit numbers and columns are unsigned 16-bit numbers.
            Assert.Equal((1u, 10u, (ushort)2, (ushort)0), (entries.FromEntry, entries.ToEntry, entries.FromColumn, entries.ToColumn));
            Assert.True(objectId.ByObjectId);
            Assert.Equal((ushort)8, objectId.ObjectId.ClassId);
            Assert.True(objectsIds.ByObjectsIds);
            // The o elements keep their document order, so index 1 is the class 115 object.
            Assert.Equal("0.0.19.40.0.255", objectsIds.ObjectsIds[1].LogicalName.ToString());
            Assert.True(classIds.ByClassIds);
            Assert.Equal(new List<ushort> { 1, 8, 115 }, classIds.ClassIds);
            Assert.True(noAccessRights.ByNoAccessRights);
            Assert.False(noAccessRights.ByRange);
        }

        [Fact]
        public void EntryDescriptorWinsAndNoDescriptorGivesNull()
        {
            CosemSelective both = CosemSelective.FromXml(Xml(
                "<r><class_ids_descriptor ids=\"[1]\"/><entry_descriptor from_entry=\"5\" to_entry=\"6\"/></r>"));

            // With two descriptors present, only the entry descriptor is kept and the class-ids
            // flag stays false.
            Assert.True(both.ByEntry);
            Assert.False(both.ByClassIds);
            // A document without any descriptor gives null instead of an empty selective access.
            Assert.Null(CosemSelective.FromXml(Xml("<r/>")));
        }

        /// <summary>
        /// The cases are, in order: a non-number in ids, an OBIS code of five groups, a missing
        /// class, structure as a range value type, 70000 above the long-unsigned maximum of 65535,
        /// long as the format of an octet-string, and a missing to_value.
        /// </summary>
        [Theory]
        [InlineData("<class_ids_descriptor ids=\"[1,x]\"/>")]
        [InlineData("<object_id_descriptor obis=\"0.0.1.0.0\" class=\"8\"/>")]
        [InlineData("<object_id_descriptor obis=\"0.0.1.0.0.255\"/>")]
        [InlineData("<range_descriptor obis=\"0.0.1.1.0.255\" class=\"1\" attribute=\"2\" value_type=\"structure\" from_value=\"1\" to_value=\"2\"/>")]
        [InlineData("<range_descriptor obis=\"0.0.1.1.0.255\" class=\"1\" attribute=\"2\" value_type=\"long_unsigned\" from_value=\"1\" to_value=\"70000\"/>")]
        [InlineData("<range_descriptor obis=\"0.0.1.1.0.255\" class=\"1\" attribute=\"2\" value_type=\"octet_string\" formatted_as=\"long\" from_value=\"1\" to_value=\"2\"/>")]
        [InlineData("<range_descriptor obis=\"0.0.1.1.0.255\" class=\"1\" attribute=\"2\" value_type=\"long_unsigned\" from_value=\"1\"/>")]
        public void WrongDescriptorIsRefused(string xml)
        {
            // ThrowsAny accepts any exception type, because these cases fail in different ways.
            Assert.ThrowsAny<Exception>(() => CosemSelective.FromXml(Xml(xml)));
        }

        [Fact]
        public void RangeMustHaveEndsOfOneType()
        {
            var restricting = new CaptureObject(8, new CosemObisCode("0.0.1.0.0.255"), 2, 0);

            // The from end is long-unsigned and the to end is double-long-unsigned, so the
            // constructor refuses the pair.
            Assert.ThrowsAny<Exception>(() => new CosemSelective(restricting,
                new ChoiceValue(CosemDataTypes.Types.LONG_UNSIGNED, (ushort)1),
                new ChoiceValue(CosemDataTypes.Types.DOUBLE_LONG_UNSIGNED, 2u), null));
        }
    }
}
