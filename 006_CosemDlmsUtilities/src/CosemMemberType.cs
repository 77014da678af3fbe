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
        OBJECT = 0x02,

        /// <summary>
        /// Other spellings used by callers; the same values as above.
        /// </summary>
        Attribute = ATTRIBUTE,
        Method = METHOD,
        method = METHOD,

        /// <summary>
        /// Written by the structure method classes for a member that is a method.
        /// </summary>
        STRUCTURE = METHOD
    }
}
