/*
 * Two-value operation outcome stored in a byte: OK is 0 and ERROR is 1.
 */
namespace ElneLio.OperationResults
{
    public enum Status : byte
    {
        OK=0x00,
        ERROR=0x01
    }
}
