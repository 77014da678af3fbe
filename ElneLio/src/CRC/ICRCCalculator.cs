/*
 * Contract for a checksum calculator whose polynomial, initial value, final XOR and byte order can
 * all be set.
 */
namespace ElneLio.CRC
{
    public interface ICRCCalculator
    {
        uint Polynomial { get; set; }
        uint FinalXor { get; set; }
        uint InitialValue { get; set; }
        EndiannessType Endianess { get; set; }
        byte Length { get; }

        byte[] ComputeCheckSum(byte[] bytes);

    }
}
