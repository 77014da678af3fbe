using CosemAPI.Properties;
using CosemDlmsUtilities;
using System;

namespace CosemAPI.Exceptions
{
    /// <summary>
    ///     Exception that is thrown when an attempt is made to get or set an attribute/method
    ///     with the wrong name.
    /// </summary>
    /// <remarks>
    ///     The name of the attribute/method must not include prefix <c>_</c> additionally
    ///     used for CamelCase naming convention.
    /// </remarks>
    public sealed class WrongMemberNameException : Exception
    {
        /// <summary>
        ///     Initializes a new instance of
        ///     <see cref="CosemAPI.Exceptions.WrongMemberNameException" />
        ///     with the message that says:
        ///     "Wrong attribute/method name: {name}."
        /// </summary>
        /// <param name="memberType">Type of the member (attribute or method).</param>
        /// <param name="memberName">Name of the member (attribute or method).</param>
        public WrongMemberNameException(CosemMemberType memberType, string memberName) :
            base(string.Format(
                (memberType == CosemMemberType.ATTRIBUTE) ? Messages.msgWrongAttributeName : Messages.msgWrongMethodName,
                memberName))
        {
        }
    }
}
