/*
 * Checks that attribute and method access rights are read from their text form (id, mode and, for
 * attributes, a bracketed selector list or null) and that malformed text throws. It also checks
 * that an AccessRight packs into a ulong and unpacks again. The unpacked rights are then given to
 * a clock from CosemClassFactory, so the bit layout must agree with the member numbering the
 * clock's checks use.
 */
using System;
using CosemAPI;
using CosemAPI.Enums;
using CosemAPI.Structures;

namespace CosemAPI.Tests
{
    /// <summary>Access rights from their text forms.</summary>
    public class AccessRightsTests
    {
        [Fact]
        public void AccessRightsAreReadFromText()
        {
            var attribute = new AttributeAccess(new[] { "2", "3", "[1,2]" });
            var attributeV2 = new AttributeAccessV2(new[] { "3", "2", "null" });
            var method = new MethodAccess(new[] { "1", "1" });

            Assert.Equal(2, attribute.AttributeId);
            Assert.Equal(AttributeAccessMode.READ_AND_WRITE, attribute.AccessMode);
            Assert.Equal(new sbyte[] { 1, 2 }, attribute.AccessSelectors);
            Assert.Equal(3, attributeV2.AttributeId);
            Assert.Equal(AttributeAccessModeV2.AUTHENTICATED_REQUEST, attributeV2.AccessMode);
            // Lowercase null yields no selector array at all, whereas "[]" in the next test yields
            // an empty one.
            Assert.Null(attributeV2.AccessSelectors);
            Assert.Equal(1, method.MethodId);
            Assert.Equal(MethodAccessMode.ACCESS, method.AccessMode);
        }

        [Theory]
        [InlineData("[]", new sbyte[0])]
        [InlineData("[1, 2, 4]", new sbyte[] { 1, 2, 4 })]
        public void SelectorsAreReadFromBrackets(string selectors, sbyte[] expected)
        {
            // Spaces after the commas are accepted.
            Assert.Equal(expected, new AttributeAccess(new[] { "2", "1", selectors }).AccessSelectors);
        }

        [Theory]
        [InlineData("300", "1")]
        [InlineData("2", "x")]
        public void WrongTextIsRefused(string id, string mode)
        {
            // Any exception type satisfies the check. Each row breaks only one field, either a too
            // large id or a mode that is not a number, and both constructors must refuse it.
            Assert.ThrowsAny<Exception>(() => new AttributeAccess(new[] { id, mode, "NULL" }));
            Assert.ThrowsAny<Exception>(() => new MethodAccess(new[] { id, mode }));
        }

        [Fact]
        public void AccessRightStartsFullAndPacksIntoBitsOfItsClass()
        {
            // A new AccessRight for 9 attributes and 6 methods starts at full access. 0xFFFFFF is
            // 24 set bits, as many as two per attribute and one per method.
            var rights = new AccessRight(9, 6);
            Assert.Equal(0xFFFFFFUL, AccessRight.ConvertAccessRightsToULong(rights, 8, 0));

            rights.AttributesAccess[1].AccessMode = AttributeAccessMode.READ_ONLY;
            rights.MethodsAccess[2].AccessMode = MethodAccessMode.NO_ACCESS;
            ulong packed = AccessRight.ConvertAccessRightsToULong(rights, 8, 0);
            AccessRight unpacked = AccessRight.ConvertULongToAccessRights(packed, 8, 0);

            // Compared with 0xFFFFFF, only bits 3 and 20 (0x100008) are cleared, one for each
            // changed entry. Attribute index 1 is attribute 2 and method index 2 is method 3, as
            // the clock checks below confirm.
            Assert.Equal(0xEFFFF7UL, packed);
            Assert.Equal(AttributeAccessMode.READ_ONLY, unpacked.AttributesAccess[1].AccessMode);
            Assert.Equal(AttributeAccessMode.READ_AND_WRITE, unpacked.AttributesAccess[8].AccessMode);
            Assert.Equal(MethodAccessMode.NO_ACCESS, unpacked.MethodsAccess[2].AccessMode);

            CosemClass clock = CosemClassFactory.CreateCosemClass(8, 0);
            clock.AccessRights = unpacked;
            Assert.True(clock.IsAttributeReadOnly(2));
            Assert.True(clock.IsAttributeReadWrite(3));
            Assert.True(clock.IsMethodDenied(3));
            Assert.True(clock.IsMethodAllowed(6));
        }
    }
}
