using System;


namespace DlmsAPI.Exceptions
{
    /// <summary>
    ///     Исключение, возникающее в случае некорректного OBIS-кода.
    /// </summary>
    public class WrongCosemObisCodeException : Exception
    {
        /// <summary>
        /// Carries only a message describing the bad OBIS code.
        /// </summary>
        public WrongCosemObisCodeException(string message) : base(message)
        {
        }
    }
}
