namespace CosemDlmsUtilities
{
    /// <summary>
    /// Type of cosem member.
    /// </summary>
    public enum CosemMemberType : byte
    {

        /// <summary>
        /// Cosem object's attribute.
        /// </summary>
        ATTRIBUTE = 0x00,

        /// <summary>
        /// Cosem object's method.
        /// </summary>
        METHOD = 0x01,

        /// <summary>
        /// Cosem object.
        /// </summary>
        OBJECT = 0x02
    }
}
