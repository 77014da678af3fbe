/*
 * Plain exception type that carries only a message and adds no fields.
 */
using System;


namespace DlmsAPI.Exceptions
{
    public class FrameCosemException : Exception
    {
        public FrameCosemException(string message) : base(message)
        {
        }
    }
}
