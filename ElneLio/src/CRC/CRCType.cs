/*
 * Byte-backed CRC widths valued 1, 2 and 4, each a distinct bit.
 */
namespace ElneLio.CRC
{
    public enum CRCType : byte
    {
        CRC8 = 0x01,
        CRC16 = 0x02,
        CRC32 = 0x04
    }
}
