/*
 * Checks which class id and version pairs CosemClassFactory builds or refuses, and with what
 * messages. It also checks that a built object has the expected type, name, member counts and
 * logical name. Finally it checks that members are found by id and by name, and that out-of-range
 * ids and unknown names are rejected with the library's own exceptions.
 */
using System;
using CosemAPI;
using CosemAPI.Exceptions;
using CosemAPI.InterfaceClasses;
using CosemDlmsUtilities;

namespace CosemAPI.Tests
{
    /// <summary>Build the COSEM object model through CosemClassFactory.</summary>
    public class CosemObjectModelTests
    {
        /// <summary>
        /// Columns are class id, expected type, display name, OBIS code, attribute count and method
        /// count; every row is built at version 0.
        /// </summary>
        [Theory]
        [InlineData(1u, typeof(IC1), "Data", "0.0.96.1.0.255", 2, 0)]
        [InlineData(8u, typeof(IC8), "Clock", "0.0.1.0.0.255", 9, 6)]
        [InlineData(112u, typeof(IC112), "Credit", "0.0.19.10.0.255", 11, 3)]
        [InlineData(115u, typeof(IC115), "Token gateway", "0.0.19.40.0.255", 6, 1)]
        public void FactoryCreatesClassByIdAndVersionWithObis(uint classId, Type type, string name, string obis, int attributes, int methods)
        {
            CosemClass cosemClass = CosemClassFactory.CreateCosemClass(classId, 0, new CosemObisCode(obis));

            Assert.IsType(type, cosemClass);
            Assert.Equal(classId, cosemClass.ClassId);
            Assert.Equal(name, cosemClass.Name);
            Assert.Equal(attributes, cosemClass.AttributesCount);
            Assert.Equal(methods, cosemClass.MethodsCount);
            // Attribute 1 (logical_name) carries the OBIS code given to the factory.
            Assert.Equal(obis, cosemClass.GetAttributeValue(1).ToString());
            // There is one name per attribute, so the names list and the attribute count must
            // agree.
            Assert.Equal(cosemClass.AttributesCount, cosemClass.AttributesNames.Count);
        }

        /// <summary>
        /// Only version 0 of class 8 is supported among these rows; class 3 is refused outright and
        /// class 8 version 1 is refused for its version.
        /// </summary>
        [Theory]
        [InlineData(8u, 0u, true)]
        [InlineData(3u, 0u, false)]
        [InlineData(8u, 1u, false)]
        public void FactorySaysWhichClassesItSupports(uint classId, uint version, bool supported)
        {
            Assert.Equal(supported, CosemClassFactory.SupportCosemClass(classId, version));
        }

        [Fact]
        public void FactoryRefusesUnknownClassAndVersion()
        {
            // Unknown class and unknown version throw the same exception type and differ only in
            // their message.
            var unknownClass = Assert.Throws<NotImplementedException>(() => CosemClassFactory.CreateCosemClass(3, 0));
            Assert.Equal("Class not implemented.", unknownClass.Message);

            var unknownVersion = Assert.Throws<NotImplementedException>(() => CosemClassFactory.CreateCosemClass(8, 1));
            Assert.Equal("Class version not implemented.", unknownVersion.Message);
        }

        [Fact]
        public void MembersAreFoundByIdAndNameAndWrongOnesAreRefused()
        {
            CosemClass clock = CosemClassFactory.CreateCosemClass(8, 0, new CosemObisCode("0.0.1.0.0.255"));

            Assert.Equal(9u, clock.GetAttributeByName("clock_base").Id);
            // Method names carry their parameter in brackets, and a lookup by name must use that
            // full text.
            Assert.Equal("shift_time(data)", clock.GetMethodName(6));
            Assert.Equal(5u, clock.GetMethodId("preset_adjusting_time(data)"));

            // Ids 10 and 7 are one past the highest ids used above (attribute 9, method 6). The
            // messages also state the class's member counts.
            var wrongAttribute = Assert.Throws<WrongMemberIdException>(() => clock.GetAttributeById(10));
            Assert.Equal("Wrong attribute id: 10. The interface class has 9 attributes.", wrongAttribute.Message);
            var wrongMethod = Assert.Throws<WrongMemberIdException>(() => clock.GetMethodById(7));
            Assert.Equal("Wrong method id: 7. The interface class has 6 methods.", wrongMethod.Message);
            var wrongName = Assert.Throws<WrongMemberNameException>(() => clock.GetAttributeByName("no_such"));
            Assert.Equal("Wrong attribute name: no_such.", wrongName.Message);
        }
    }
}
