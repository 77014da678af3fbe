namespace CosemDlmsUtilities
{
    /// <summary>
    /// Date and time status flag type.
    /// </summary>
    public enum DateTimeStatusFlag : byte
    {
        /// <summary>
        /// Indicates that the value of the attribute is not valid.
        /// </summary>
        INVALID_VALUE = 0x01,

        /// <summary>
        /// Indicates that the value of the attribute could be corrupted.
        /// </summary>
        DOUBTFUL_VALUE = 0x02,

        /// <summary>
        /// Indicates that a different clock base is used.
        /// </summary>
        DIFFERENT_CLOCK_BASE = 0x04,

        /// <summary>
        /// if set: indicates that the server's clock status is invalid.
        /// </summary>
        INVALID_CLOCK_STATUS = 0x08,

        /// <summary>
        /// Reserved for future use.
        /// </summary>
        RESERVED_1 = 0x10,

        /// <summary>
        /// Reserved for future use.
        /// </summary>
        RESERVED_2 = 0x20,

        /// <summary>
        /// Reserved for future use.
        /// </summary>
        RESERVED_3 = 0x40,

        /// <summary>
        /// Is set if daylight saving is active, is not set when daylight saving is not active.
        /// </summary>
        DAYLIGHT_SAVING_ACTIVE = 0x80,

        /// <summary>
        /// Status is not specified.
        /// </summary>
        NOT_SPECIFIED = 0xFF
    }
}
