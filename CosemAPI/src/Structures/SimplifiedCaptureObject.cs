using System;
using CosemDlmsUtilities.CosemTypes;

namespace CosemAPI.Structures
{
    /// <summary>
    /// A class id, logical name and attribute index without a data index. RangeDescriptor gives
    /// these objects data index 0.
    /// </summary>
    public class SimplifiedCaptureObject
    {
        #region Fields

        /// <summary>
        /// Id of COSEM class, to which object should conform.
        /// </summary>
        protected ushort _classId;

        /// <summary>
        /// Logical name (obis code) of COSEM object.
        /// </summary>
        protected CosemDlmsUtilities.CosemObisCode _logicalName;

        /// <summary>
        /// Attribute index of COSEM object.
        /// </summary>
        protected sbyte _attributeIndex;

        #endregion

        #region Properties

        /// <summary>
        /// Id of COSEM class, to which object should conform.
        /// </summary>
        public ushort ClassId
        {
            get { return _classId; }
            set { _classId = value; }
        }

        /// <summary>
        /// Logical name (obis code) of COSEM object.
        /// </summary>
        public CosemDlmsUtilities.CosemObisCode LogicalName
        {
            get { return _logicalName; }
            set { _logicalName = value; }
        }

        /// <summary>
        /// Attribute index of COSEM object.
        /// </summary>
        public sbyte AttributeIndex
        {
            get { return _attributeIndex; }
            set { _attributeIndex = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public SimplifiedCaptureObject()
        {
        }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="classId">
        /// Id of COSEM class, to which object should conform.
        /// </param>
        /// <param name="obis">
        /// Logical name (obis code) of COSEM object.
        /// </param>
        /// <param name="attributeId">
        /// Attribute id of COSEM object.
        /// </param>
        public SimplifiedCaptureObject(ushort classId, CosemDlmsUtilities.CosemObisCode obis, sbyte attributeId)
        {
            ClassId = classId;
            LogicalName = obis;
            AttributeIndex = attributeId;
        }

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        public SimplifiedCaptureObject Clone()
        {
            // The logical name is cloned, so the copy is independent. After the default
            // constructor LogicalName is null, and this throws NullReferenceException.
            return new SimplifiedCaptureObject(ClassId, LogicalName.Clone(), AttributeIndex);
        }

        #endregion

        #region Conversion Methods
        /// <summary>
        /// Creates a new instance, using the string array.
        /// </summary>
        /// <param name="fieldsValues">Elements of object attribute descriptor.</param>
        public SimplifiedCaptureObject(string[] fieldsValues)
        {
            // Entries are class id (0..65535), obis and attribute index (-128..127), in that
            // order. Fewer than three throws. The obis text goes straight to the CosemObisCode
            // constructor without the CheckIfIsCosemObisCode call the XML readers make.
            ClassId = Convert.ToUInt16(fieldsValues[0]);
            LogicalName = new CosemDlmsUtilities.CosemObisCode(fieldsValues[1], false);
            AttributeIndex = Convert.ToSByte(fieldsValues[2]);
        }
        #endregion
    }
}
