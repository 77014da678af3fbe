/*
 * Names three CRC direction variants: normal, reversed, reversed reciprocal.
 */
namespace ElneLio.CRC
{
    public enum CRCDirection
    {
        NORMAL,
        REVERSED,
        REVERSED_RECIPROCAL
    }
}
