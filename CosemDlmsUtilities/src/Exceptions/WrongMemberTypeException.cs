using System;
using CosemDlmsUtilities.Properties;
using CosemDlmsUtilities.CosemTypes;

namespace CosemDlmsUtilities.Exceptions
{
    /// <summary>
    /// Represents an error that occurs when a given member is not of a proper type.
    /// </summary>
    public sealed class WrongMemberTypeException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the WrongMemberTypeException class.
        /// </summary>
        /// <param name="memberType">Type of a member which caused an error.</param>
        /// <param name="expectedMemberValueType">The type of a member that was expected.</param>
        public WrongMemberTypeException(CosemMemberType memberType, Type expectedMemberValueType) : 
            base(string.Format(Messages.msgWrongMemberValueType, memberType, expectedMemberValueType.Name)) { }

        /// <summary>
        /// Initializes a new instance of the WrongMemberTypeException class.
        /// </summary>
        /// <param name="memberType">Type of a member which caused an error.</param>
        /// <param name="expectedMemberValueType">The type of a member that was expected.</param>
        /// <param name="message">A message to be returned giving adiitional exceptions details.</param>
        public WrongMemberTypeException(CosemMemberType memberType, Type expectedMemberValueType, string message) :
            base(string.Format(Messages.msgWrongMemberValueType + " " + message, memberType, expectedMemberValueType.Name)) { }

        /// <summary>
        /// Initializes a new instance of the WrongMemberTypeException class.
        /// </summary>
        /// <param name="memberType">Type of a member which caused an error.</param>
        public WrongMemberTypeException(CosemMemberType memberType) :
            base(memberType == CosemMemberType.ATTRIBUTE ? 
                Messages.msgWrongAttributeType : 
                Messages.msgWrongMethodType) { }

        /// <summary>
        /// Initializes a new instance of the WrongMemberTypeException class.
        /// </summary>
        /// <param name="message">A message giving additional exception details.</param>
        public WrongMemberTypeException(string message) :
            base(Messages.msgWrongValueType + " " + message)
        { }

        /// <summary>
        /// Initializes a new instance of the WrongMemberTypeException class.
        /// </summary>
        /// <param name="memberType">Type of a member which caused an error.</param>
        /// <param name="message">A message giving additional exception details.</param>
        public WrongMemberTypeException(CosemMemberType memberType, string message) :
                    base((memberType == CosemMemberType.ATTRIBUTE ? Messages.msgWrongAttributeType : Messages.msgWrongMethodType) + " " + message)
        { }


        /// <summary>
        /// Initializes a new instance of the WrongMemberTypeException class.
        /// </summary>
        /// <param name="memberType">Type of a member which caused an error.</param>
        /// <param name="currentCosemMemberType">Type of a member which caused an exception.</param>
        /// <param name="expectedCosemMemberType">Type of a member which was expected.</param>
        public WrongMemberTypeException(CosemMemberType memberType, CosemDataTypes.Types currentCosemMemberType, 
            CosemDataTypes.Types expectedCosemMemberType) :
                    base((memberType == CosemMemberType.ATTRIBUTE ? Messages.msgWrongAttributeType : Messages.msgWrongMethodType) + " " + 
                    string.Format(Messages.msgExpectedVsReceived, expectedCosemMemberType, currentCosemMemberType))
        { }

        /// <summary>
        /// Initializes a new instance of the WrongMemberTypeException class.
        /// </summary>
        /// <param name="memberType">Type of a member which caused an error.</param>
        /// <param name="currentCosemMemberType">Type of a member which caused an exception.</param>
        /// <param name="expectedCosemMemberType">Type of a member which was expected.</param>
        /// <param name="ex">Exception referring to.</param>
        public WrongMemberTypeException(CosemMemberType memberType, CosemDataTypes.Types currentCosemMemberType,
            CosemDataTypes.Types expectedCosemMemberType, Exception ex) :
                    base((memberType == CosemMemberType.ATTRIBUTE ? Messages.msgWrongAttributeType : Messages.msgWrongMethodType) + " " +
                    string.Format(Messages.msgExpectedVsReceived, expectedCosemMemberType, currentCosemMemberType), ex)
        { }
    }
}
