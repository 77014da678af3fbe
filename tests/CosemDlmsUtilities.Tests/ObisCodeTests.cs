/*
 * Checks CosemObisCode. It parses OBIS codes from dashed, dotted, comma, hex, letter and short
 * notations into six group values, formats them in several styles, and compares them by value.
 * Malformed text must be refused with one fixed message, and the static check must refuse what is
 * not dotted decimal.
 */
using System;

namespace CosemDlmsUtilities.Tests
{
    /// <summary>
    /// Parse and format OBIS codes.
    /// </summary>
    public class ObisCodeTests
    {
        [Theory]
        [InlineData("1-0:1.8.0*255", false, "1.0.1.8.0.255")]
        [InlineData("1-0: 1.8.0 * 255", false, "1.0.1.8.0.255")]
        [InlineData("1.0.1.8.0.255", false, "1.0.1.8.0.255")]
        [InlineData("1,0,1,8,0,255", false, "1.0.1.8.0.255")]
        [InlineData("0100010800FF", false, "1.0.1.8.0.255")]
        [InlineData("0-0:C.1.0*255", false, "0.0.96.1.0.255")]
        [InlineData("0-0:c.f.0*255", false, "0.0.96.97.0.255")]
        [InlineData("1.8.0", false, "0.0.0.1.8.0")]
        [InlineData("1.8", true, "0.0.1.8.0.255")]
        [InlineData("L.P.2.3", true, "0.0.98.99.2.3")]
        [InlineData("1-0:1.8.0*255", true, "1.0.1.8.0.255")]
        public void ObisCodeIsParsedFromEveryForm(string text, bool shortAllowed, string expected)
        {
            CosemObisCode obis = new CosemObisCode(text, shortAllowed);

            Assert.Equal(expected, obis.ToString());
        }

        [Fact]
        public void ObisCodeIsFormatted()
        {
            CosemObisCode energy = new CosemObisCode("1-0:1.8.0*255");
            CosemObisCode clock = new CosemObisCode("0-0:C.1.0*255");

            // Groups C, D and E are padded with spaces to three characters.
            Assert.Equal("1-0:  1.  8.  0*255", energy.ToStringWithInterSpaces());
            // This form writes C back as a letter, and A and B are joined with ':' instead of '-'.
            Assert.Equal("0:0.C.1.0*255", clock.ToStringWithCasLetter());
            Assert.Equal("0000600100FF", clock.ToHexString());
            Assert.Equal("C.1.0", clock.ToStringFieldsCDEonly());
            Assert.Equal(new byte[] { 1, 0, 1, 8, 0, 255 }, energy.GetBytes());
            // A code parsed from its own hex form is equal to the original and hashes alike, so a
            // HashSet finds it.
            Assert.True(energy.Equals(new CosemObisCode(energy.ToHexString())));
            Assert.Contains(new CosemObisCode(energy.ToHexString()), new System.Collections.Generic.HashSet<CosemObisCode> { energy });
            Assert.True(energy.Contains("1.8.0"));
            Assert.True(CosemObisCode.CheckIfIsCosemObisCode(energy.ToString()));
        }

        [Theory]
        [InlineData("1-0:1.8.0*256")]
        [InlineData("1-0:X.8.0*255")]
        [InlineData("1-0:1.8..255")]
        [InlineData("ABCDEFGHIJKL")]
        [InlineData(null)]
        public void MalformedObisCodeIsRefused(string text)
        {
            Exception ex = Assert.ThrowsAny<Exception>(() => new CosemObisCode(text));

            // Every case, null included, ends with the same message.
            Assert.EndsWith("Wrong OBIS code string.", ex.Message);
        }

        [Theory]
        [InlineData("1-0:1.8.0*255")]
        [InlineData("1.0.1.8.0")]
        [InlineData("1.0.1.8.0.256")]
        public void CheckRefusesWhatIsNotDottedDecimal(string text)
        {
            Assert.False(CosemObisCode.CheckIfIsCosemObisCode(text));
        }
    }
}
