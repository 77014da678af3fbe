using System;

namespace CosemAPI.Exceptions
{
    /// <summary>
    ///     Exception that is thrown when an attempt is made to create <see cref="ICosemAssociation" />
    ///     with wrong OBIS code specified. The OBIS code can be correct for one COSEM interface class
    ///     and wrong for another.
    /// </summary>
    public sealed class WrongObisCodeException : Exception
    {
        /// <summary>
        ///     Initializes a new instance of
        ///     <see cref="CosemAPI.Exceptions.WrongObisCodeException" />
        ///     with the specified message.
        /// </summary>
        /// <param name="message">The message that describes exclusion.</param>
        public WrongObisCodeException(string message) : base(message)
        {
        }
    }
}
