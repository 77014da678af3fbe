/*
 * Exception type for ciphering frame counter failures; it carries only a message.
 */
using System;

namespace DlmsAPI.Exceptions
{
    public class CipheringFrameCounterException : Exception
    {
        public CipheringFrameCounterException(string message)
            : base(message)
        {
        }
    }
}
