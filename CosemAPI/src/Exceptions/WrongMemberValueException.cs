using CosemAPI.Properties;
using CosemDlmsUtilities;
using System;

namespace CosemAPI.Exceptions
{
    /// <summary>
    ///     Exception that is thrown when an attempt is made to set an attribute/method
    ///     with the wrong value.
    /// </summary>
    public sealed class WrongMemberValueException : Exception
    {
        /// <summary>
        ///     Initializes a new instance of
        ///     <see cref="CosemAPI.Exceptions.WrongMemberValueException" />
        ///     with the message that says:
        ///     "Wrong attribute/method value: {value}."
        /// </summary>
        /// <param name="memberType">Type of the member (attribute or method).</param>
        /// <param name="message">The message that describes excluded value.</param>
        public WrongMemberValueException(CosemMemberType memberType, string message) :
            base(((memberType == CosemMemberType.ATTRIBUTE)
                ? Messages.msgWrongAttributeValue
                : Messages.msgWrongMethodValue) + " " + message)
        {
        }
    }
}
