using System;

namespace CosemDlmsUtilities.Exceptions
{
    /// <summary>
    /// Represents an error that occurs when a given value representation e.g. string representation, xml representation, etc... is not invalid.
    /// </summary>
    public sealed class WrongValueRepresentationException : Exception
    {
        /// <summary>
        /// Representation of a value which causesd an exception.
        /// </summary>
        public String Value { get; set; }

        /// <summary>
        /// Initializes a new instance of the WrongValueRepresentationException class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="value">Representation of a value which causesd an exception.</param>
        public WrongValueRepresentationException(String message, String value) : base(message)
        {
            // Value holds the offending text apart from Message so a caller can show or log it. It
            // can also be replaced later through its public setter.
            this.Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the WrongValueRepresentationException class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="value">Representation of a value which causesd an exception.</param>
        /// <param name="ex">Exception causing an exception.</param>
        public WrongValueRepresentationException(String message, String value, Exception ex) : base(message, ex)
        {
            // As above, with ex passed on as InnerException.
            this.Value = value;
        }
    }
}
