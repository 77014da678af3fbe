using System;

namespace CosemDlmsUtilities
{
    /// <summary>
    /// Class representing COSEM onject.
    /// </summary>
    public class CosemObject : CosemMember
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="obis">COSEM objects OBIS code.</param>
        /// <param name="classId">COSEM objects class id.</param>
        /// <param name="classVersion">COSEM objects version.</param>
        public CosemObject(string obis, UInt16 classId, UInt16 classVersion) : base(obis, classId, classVersion, 0, CosemMemberType.OBJECT) { }
    }
}
