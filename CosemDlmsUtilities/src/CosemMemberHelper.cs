using System;

namespace CosemDlmsUtilities
{
    /// <summary>
    /// Utilities on COSEM object members.
    /// </summary>
    public class CosemMemberHelper
    {
        /// <summary>
        /// Checks attribute type.
        /// </summary>
        /// <param name="classId">Id of class for which attribute is used.</param>
        /// <param name="attributeIndex">Attributes index.</param>
        /// <returns>True in case of attribtue is equal to value, false - otherwise.</returns>
        public static bool IsValueAttribute(uint classId, uint attributeIndex)
        {
            // Index 2 counts in every class, so this is also true for pairs matched by the
            // narrower checks below, such as class 47 attribute 2 or class 70 attribute 2. Class 5
            // attribute 3 is added and also matches IsLastAverageValueAttribute.
            return attributeIndex == 2 || (classId == 5 && attributeIndex == 3);
        }

        /// <summary>
        /// Checks attribute type.
        /// </summary>
        /// <param name="classId">Id of class for which attribute is used.</param>
        /// <param name="attributeIndex">Attribute index.</param>
        /// <returns>True in case of attribtue is equal to capture time (CosemDateTime), false - otherwise.</returns>
        public static bool IsCaptureTimeAttribute(uint classId, uint attributeIndex)
        {
            // Only these two pairs match. Both classes are the ones ContainsCaptureTime accepts,
            // and every other class returns false.
            return (classId == 4 && attributeIndex == 5) || (classId == 5 && attributeIndex == 6);
        }

        /// <summary>
        /// Checks attribute type for a given index in a given class.
        /// </summary>
        /// <param name="classId">Id of a class.</param>
        /// <param name="attributeIndex">Attribute index.</param>
        /// <returns>True in case of attribute is equal to LastAverageValue, false - otherwise.</returns>
        public static bool IsLastAverageValueAttribute(uint classId, uint attributeIndex)
        {
            // This is the same pair as the extra case in IsValueAttribute, so both checks are true
            // for it.
            return classId == 5 && attributeIndex == 3;
        }
        
        /// <summary>
        /// Checks attribute type for a given index in a given class.
        /// </summary>
        /// <param name="classId">Id of a class.</param>
        /// <param name="attributeIndex">Attribute index.</param>
        /// <returns>True in case of attribute is equal to NetworkOperatorAttribute, false - otherwise.</returns>
        public static bool IsNetworkOperatorAttribute(uint classId, uint attributeIndex)
        {
            // Exact match on class and index. All checks below share this form and return false
            // for any other class, even one using the same index.
            return classId == 47 && attributeIndex == 2;
        }

        /// <summary>
        /// Checks attribute type for a given index in a given class.
        /// </summary>
        /// <param name="classId">Id of a class.</param>
        /// <param name="attributeIndex">Attribute index.</param>
        /// <returns>True in case of attribute is equal to IsNetworkStatusAttribute, false - otherwise.</returns>
        public static bool IsNetworkStatusAttribute(uint classId, uint attributeIndex)
        {
            return classId == 47 && attributeIndex == 3;
        }
        /// <summary>
        /// Checks attribute type for a given index in a given class.
        /// </summary>
        /// <param name="classId">Id of a class.</param>
        /// <param name="attributeIndex">Attribute index.</param>
        /// <returns>True in case of attribute is equal to IsPackageSwitchingStatus, false - otherwise.</returns>
        public static bool IsPackageSwitchingStatusAttribute(uint classId, uint attributeIndex)
        {
            return classId == 47 && attributeIndex == 5;
        }

        /// <summary>
        /// Checks attribute type for a given index in a given class.
        /// </summary>
        /// <param name="classId">Id of a class.</param>
        /// <param name="attributeIndex">Attribute index.</param>
        /// <returns>True in case of attribute is equal to RelayPhysicalStateAttribute, false - otherwise.</returns>
        public static bool IsRelayPhysicalStateAttribute(uint classId, uint attributeIndex)
        {
            // Also true in IsValueAttribute, since the index is 2.
            return classId == 70 && attributeIndex == 2;
        }

        /// <summary>
        /// Checks attribute type for a given index in a given class.
        /// </summary>
        /// <param name="classId">Id of a class.</param>
        /// <param name="attributeIndex">Attribute index.</param>
        /// <returns>True in case of attribute is equal to RelayLogicalStateAttribute, false - otherwise.</returns>
        public static bool IsRelayLogicalStateAttribute(uint classId, uint attributeIndex)
        {
            return classId == 70 && attributeIndex == 3;
        }

        /// <summary>
        /// Checks attribute type for a given index in a given class.
        /// </summary>
        /// <param name="classId">Id of a class.</param>
        /// <param name="attributeIndex">Attribute index.</param>
        /// <returns>True in case of attribute is equal to LimiterActiveThresholdValue, false - otherwise.</returns>
        public static bool IsLimiterActiveThresholdValueAttribute(uint classId, uint attributeIndex)
        {
            // Index 3 of class 71 is not covered by IsValueAttribute.
            return classId == 71 && attributeIndex == 3;
        }

        /// <summary>
        /// Checks attribute type for a given index in a given class.
        /// </summary>
        /// <param name="classId">Id of a class.</param>
        /// <param name="attributeIndex">Attribute index.</param>
        /// <returns>True in case of attribute is equal to PlcSNRAttribute, false - otherwise.</returns>
        public static bool IsPlcSNRAttribute(uint classId, uint attributeIndex)
        {
            // This is the only index recognised for class 85; other indexes return false.
            return classId == 85 && attributeIndex == 6;
        }

        /// <summary>
        /// Checks method type for a given index in a given class.
        /// </summary>
        /// <param name="classId">Id of a class.</param>
        /// <param name="methodIndex">Method index.</param>
        /// <returns>True in case of mehtod is equal to Ic7CaptureMethod, false - otherwise.</returns>
        public static bool IsIc7CaptureMethod(uint classId, uint methodIndex)
        {
            // Method indexes are compared here, not attribute indexes, so method 2 of class 7 is
            // unrelated to attribute 2.
            return classId == 7 && methodIndex == 2;
        }

        /// <summary>
        /// Checks method type for a given index in a given calss.
        /// </summary>
        /// <param name="classId">Id of a class.</param>
        /// <param name="methodIndex">Method index.</param>
        /// <returns>True in case of method is equal to CalendarActivateMethod, false - otherwise.</returns>
        public static bool IsCalendarActivateMethod(uint classId, uint methodIndex)
        {
            return classId == 20 && methodIndex == 1;
        }

        /// <summary>
        /// Checks class type for a given class id.
        /// </summary>
        /// <param name="classId">Id of class.</param>
        /// <returns>True in case of called type is:
        /// - 4 (i.e. so called extended register, or
        /// - 5 (i.e. so called demand register).</returns>
        public static bool ContainsCaptureTime(uint classId)
        {
            // Must stay in step with IsCaptureTimeAttribute, which recognises capture time only in
            // these two classes.
            return classId == 4 || classId == 5;
        }
    }
}
