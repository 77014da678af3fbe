using CosemAPI.Properties;
using CosemDlmsUtilities;
using System;

namespace CosemAPI.Exceptions
{
    /// <summary>
    ///     Exception that is thrown when an attempt is made to get or set an attribute/method
    ///     with identifier that is out of range.
    /// </summary>
    /// <remarks>
    ///     It is also possible that the attribute/method identifier has wrong mapping of
    ///     serial number to attribute type.
    /// </remarks>
    public sealed class WrongMemberIdException : Exception
    {
        /// <summary>
        ///     Initializes a new instance of
        ///     <see cref="CosemAPI.Exceptions.WrongMemberIdException" />
        ///     with the message that says:
        ///     "Wrong attribute/method id: {id}. The interface class has {count}
        ///     attributes/methods." or "Wrong attribute/method id: {id}. The interface class has
        ///     {count} attributes/methods. Mapping between the list of attributes/methods and attribute/method types
        ///     is possibly not valid.".
        /// </summary>
        /// <param name="memberType">Type of the member (attribute or method).</param>
        /// <param name="memberId">Identifier of the attribute/method, indexed from 1.</param>
        /// <param name="membersCount">Number of attributes/methods of the interface class.</param>
        public WrongMemberIdException(CosemMemberType memberType, uint memberId, int membersCount) :
            base(string.Format(
                (memberType == CosemMemberType.ATTRIBUTE) ? Messages.msgWrongAttributeId : Messages.msgWrongMethodId,
                memberId, membersCount))
        {
        }
    }
}
