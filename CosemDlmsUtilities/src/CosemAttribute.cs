using System;

namespace CosemDlmsUtilities
{
    /// <summary>
    /// Class representing COSEM attribute.
    /// </summary>
    public class CosemAttribute : CosemMember
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="obis">Attributes OBIS code.</param>
        /// <param name="classId">Attributes class id.</param>
        /// <param name="classVersion">Attributes version.</param>
        /// <param name="attributeId">Attributes id.</param>
        public CosemAttribute(string obis, UInt16 classId, UInt16 classVersion, byte attributeId) : base(obis, classId, classVersion, attributeId, CosemMemberType.ATTRIBUTE) { }
    }
}
