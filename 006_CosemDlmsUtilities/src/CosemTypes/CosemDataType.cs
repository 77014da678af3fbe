namespace CosemDlmsUtilities.CosemTypes
{
    /// <summary>
    /// Tags of the COSEM data types written when a structure is built byte by byte.
    /// The values are the same as those of CosemDataTypes.Types.
    /// </summary>
    public enum CosemDataType : byte
    {
        /// <summary>
        /// 0x06 - four octet unsigned integer (CosemDataTypes.Types.DOUBLE_LONG_UNSIGNED).
        /// </summary>
        DoubleLongUnsigned = 0x06,

        /// <summary>
        /// 0x09 - octet string (CosemDataTypes.Types.OCTET_STRING).
        /// </summary>
        OctetString = 0x09,

        /// <summary>
        /// 0x0F - one octet signed integer (CosemDataTypes.Types.INTEGER).
        /// </summary>
        Integer = 0x0F,

        /// <summary>
        /// 0x12 - two octet unsigned integer (CosemDataTypes.Types.LONG_UNSIGNED).
        /// </summary>
        LongUnsigned = 0x12
    }
}
