namespace CosemAPI.Structures
{
    /// <summary>
    /// Status of a token code, taken from the first byte of the token result record.
    /// </summary>
    public enum TokenCodeStatus : byte
    {
        OK = 0,
        NOT_OK = 1,
        OK_TOO_OLD = 2,
        OK_USED = 3,
        OK_ABOVE_LIMIT = 4,
        BLOCKED = 5,
        ERROR = 6,
        PREPAID_OFF = 7
    }
}
