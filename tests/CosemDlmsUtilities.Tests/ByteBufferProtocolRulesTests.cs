using System;
using CosemDlmsUtilities.CosemTypes;

namespace CosemDlmsUtilities.Tests
{
    /// <summary>
    /// The protocol rules of ByteBuffer that the HDLC and APDU code of DlmsAPI rests on.
    /// </summary>
    public class ByteBufferProtocolRulesTests
    {
        [Theory]
        [InlineData(0x00010011u, "00020023")]   // server: logical 1, physical 17
        [InlineData(0x00100123u, "00200447")]   // server: logical 16, physical 0x123
        [InlineData(0x10u, "21")]               // client 16 (public)
        public void HdlcAddressIsWrittenAndReadBack(uint address, string hex)
        {
            ByteBuffer buffer = new ByteBuffer();

            Assert.Equal(hex.Length / 2, buffer.AddAddress(address, false, true));
            Assert.Empty(buffer);
            Assert.Equal(hex.Length / 2, buffer.AddAddress(address, true, true));
            Assert.Equal(hex, buffer.ToString());

            Assert.Equal(address, buffer.ParseAddress());
            Assert.Equal(0x00010011u, new ByteBuffer("0223").ParseAddress());
        }

        [Fact]
        public void HdlcFrameCheckSequenceIsCrc16X25()
        {
            // DISC from client 0x10 to server logical 1, physical 17.
            ByteBuffer frame = new ByteBuffer("7EA00A0002002321" + "53");
            frame.AddHdlcChecksum();
            frame.AddUInt8(0x7E);
            Assert.Equal("7EA00A00020023215314B77E", frame.ToString());

            frame.ParseUInt8();
            frame.ParseUInt16();
            frame.ParseAddress();
            frame.ParseAddress();
            frame.ParseUInt8();
            Assert.True(frame.ParseHdlcChecksum());
            Assert.Empty(frame.ParseData(false, 3));

            ByteBuffer damaged = new ByteBuffer("7EA00A00020023215314B67E");
            for (int i = 0; i < 8; i++)
            {
                damaged.ParseUInt8();
            }
            Assert.False(damaged.ParseHdlcChecksum());
        }

        [Theory]
        [InlineData(0x7F, "7F")]
        [InlineData(0x80, "8180")]
        [InlineData(0x1FF, "8201FF")]
        public void BerLengthIsWrittenAndReadBack(int length, string hex)
        {
            ByteBuffer buffer = new ByteBuffer();
            buffer.AddLength8182(length);
            Assert.Equal(hex, buffer.ToString());
            buffer.AddRange(new byte[length]);
            buffer.AddUInt8(0xAA);

            Assert.Equal(length, buffer.ParseData(true).Count);
            Assert.Equal(0xAA, buffer.ParseUInt8());
            Assert.False(buffer.NotEnd());
            Assert.Throws<IndexOutOfRangeException>(() => new ByteBuffer(hex).ParseData(true));
        }

        [Fact]
        public void OneAxdrElementIsReadWhole()
        {
            // structure { long-unsigned 1, array [ octet-string AA BB, bit-string 10 bits ] }, then a trailing byte.
            ByteBuffer buffer = new ByteBuffer("0202" + "120001" + "0102" + "0902AABB" + "040AFFC0" + "11");

            Assert.Equal("0202120001" + "01020902AABB040AFFC0", buffer.ParseMultipleData().ToString());
            Assert.Equal(0x11, buffer.ParseUInt8());

            Assert.ThrowsAny<Exception>(() => new ByteBuffer("020212000109").ParseMultipleData());
        }

        [Fact]
        public void LlcIsPutInFrontAndTakenOff()
        {
            ByteBuffer request = new ByteBuffer("C001C1");
            request.AddLLC();
            Assert.Equal("E6E600C001C1", request.ToString());

            ByteBuffer response = new ByteBuffer("E6E700C401C100");
            response.RemoveLLC();
            Assert.Equal("C401C100", response.ToString());
            response.RemoveLLC();
            Assert.Equal("C401C100", response.ToString());
        }
    }
}
