using System;

namespace CosemDlmsUtilities
{
    /// <summary>
    /// Class representing COSEM method.
    /// </summary>
    public class CosemMethod : CosemMember
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="obis">Methods OBIS code.</param>
        /// <param name="classId">Methods class id.</param>
        /// <param name="classVersion">Methods version.</param>
        /// <param name="methodId">Methods id.</param>
        public CosemMethod(string obis, UInt16 classId, UInt16 classVersion, byte methodId) : base(obis, classId, classVersion, methodId, CosemMemberType.METHOD) { }
    }
}
