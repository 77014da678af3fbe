/*
 * Exception for failed message authentication code checks; it passes its text straight to
 * Exception.
 */
using System;

namespace DlmsAPI.Exceptions
{
    public class CipheringMessageAuthenticationCodeCheckingException : Exception
    {
        public CipheringMessageAuthenticationCodeCheckingException(string exMessage) : base (exMessage)
        {
        }
    }
}
