namespace CosemDlmsUtilities.CosemTypes
{
    /// <summary>
    /// Object class id.
    /// </summary>
    public class ObjectId
    {
        /// <summary>
        /// Class id.
        /// </summary>
        public ushort ClassId { get; set; }

        /// <summary>
        /// Logical name of object.
        /// </summary>
        public CosemObisCode LogicalName { get; set; }
    }
}
