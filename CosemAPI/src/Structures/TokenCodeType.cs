namespace CosemAPI.Structures
{
    /// <summary>
    /// Type of a token code, taken from the high nibble of the second byte of the token result
    /// record (the low nibble holds the rate id).
    /// </summary>
    public enum TokenCodeType : byte
    {
        ONE_RATE = 0x10,
        BOTH_RATES = 0x20,
        RESET_CREDIT = 0x30,
        UNLOCK_COMMUNICATION = 0x40,
        VALIDATION_RESULT_FAILURE = 0x50
    }
}
