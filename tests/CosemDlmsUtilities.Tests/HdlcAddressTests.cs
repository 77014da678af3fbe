using CosemDlmsUtilities.CosemTypes;

namespace CosemDlmsUtilities.Tests
{
    /// <summary>
    /// The HDLC address rule of ByteBuffer that the frames of DlmsAPI rest on; only server
    /// addresses below 128 reach it through the frame and meter tests.
    /// </summary>
    public class HdlcAddressTests
    {
        [Fact]
        public void HdlcAddressOverSevenBitsIsSplitAndReadBack()
        {
            // Server logical 16, physical 0x123: each half goes out in two 7-bit bytes.
            const uint address = 0x00100123u;
            ByteBuffer buffer = new ByteBuffer();

            Assert.Equal(4, buffer.AddAddress(address, false, true));
            Assert.Empty(buffer);
            Assert.Equal(4, buffer.AddAddress(address, true, true));
            Assert.Equal("00200447", buffer.ToString());

            Assert.Equal(address, buffer.ParseAddress());
            Assert.Equal(0x00010011u, new ByteBuffer("0223").ParseAddress());
        }
    }
}
