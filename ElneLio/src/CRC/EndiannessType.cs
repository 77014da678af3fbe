/*
 * Byte-backed byte order choice: little, big or none, valued 0–2.
 */
namespace ElneLio.CRC
{
    public enum EndiannessType : byte
    {
        LITTLE_ENDIAN = 0x00,
        BIG_ENDIAN = 0x01,
        NONE = 0x02
    }
}
