/*
 * Exception that keeps a message plus the result byte cast to ConfirmedServiceError; a byte with
 * no named member is still stored as that number.
 */
using System;


namespace DlmsAPI.Exceptions
{
    public class ConfirmedServiceErrorException : Exception
    {
        public ConfirmedServiceError ConfirmedServiceError;

        public ConfirmedServiceErrorException(string message, byte result) : base(message) 
        {
            ConfirmedServiceError = (ConfirmedServiceError)result;
        }
    }
}
