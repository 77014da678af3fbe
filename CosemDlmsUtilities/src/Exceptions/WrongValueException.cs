using System;
using CosemDlmsUtilities.Properties;

namespace CosemDlmsUtilities.Exceptions
{
    /// <summary>
    /// Represents an error that occurs when a value is wrong.
    /// </summary>
    public sealed class WrongValueException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the WrongValueException class.
        /// </summary>
        /// <param name="message">Additional value details.</param>
        public WrongValueException(string message) :
            base(Messages.msgWrongValue + " " + message)
        { }
    }
}
