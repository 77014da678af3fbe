/*
 * Exception for communication port failures that keeps the underlying error as its inner
 * exception.
 */
using System;
using CosemDlmsUtilities.CosemTypes;

namespace DlmsAPI.Exceptions
{
    public class CommunicationPortException : Exception
    {
        public CommunicationPortException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
