/*
 * Exception that wraps an underlying failure with a descriptive message.
 */
using System;

namespace ElneLio.Communication;

public class CommunicationPortException : Exception
{
    /// <summary>
    /// Hands the causing exception to the base class as InnerException.
    /// </summary>
    public CommunicationPortException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
