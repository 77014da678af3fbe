/*
 * Exception for a COSEM data access result: the result byte is cast to COSEM_DATA_ACCESS_RESULT,
 * and Message joins optional caller text with the result's enum name. Two static helpers search an
 * exception and its InnerException chain for one of these, so callers can spot a data-access
 * failure that is wrapped inside other exceptions.
 */
using System;
using CosemDlmsUtilities.CosemTypes;

namespace DlmsAPI.Exceptions
{
    public class CosemDataAccessResultException : Exception
    {
        #region private declarations
        /// <summary>
        /// Null when the one-argument constructor is used, and then Message falls back to the
        /// result name alone.
        /// </summary>
        private readonly string _message;
        #endregion
        #region public declarations

        public COSEM_DATA_ACCESS_RESULT Result;

        public CosemDataAccessResultException(byte result)
        {
            Result = (COSEM_DATA_ACCESS_RESULT)result;
        }

        public CosemDataAccessResultException(string message, byte result)
        {
            _message = message;
            Result = (COSEM_DATA_ACCESS_RESULT)result;
        }
        #endregion
        #region overridden members

        /// <summary>
        /// Built on each read from _message and Result, because neither constructor passes text to
        /// the base. For example, message "Read failed" gives "Read failed (" + result name + ")",
        /// and a byte with no named enum member prints as its number.
        /// </summary>
        public override string Message
        {
            get
            {
                if (string.IsNullOrEmpty(_message))
                {
                    return Result.ToString();
                }
                else
                {
                    return _message + " (" + Result.ToString() + ")";
                }
            }
        }
        #endregion
        #region public methods
        /// <summary>
        /// This method checks if given exception or any of the inner exceptions is of type CosemDataAccessResultException
        /// <param name="ex">The exception.</param>
        /// </summary>
        /// <returns>Return true/false</returns>
        public static bool IsCosemDataAccessResultException(Exception ex)
        {
            if (ex == null)
            {
                return false;
            }

            if (ex is CosemDataAccessResultException)
            {
                return true;
            }

            // Follows only InnerException links, one level at a time, until one matches or the
            // chain ends.
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                if (ex is CosemDataAccessResultException)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This method extracts CosemDataAccessResultException from any given exception.
        /// <param name="ex">Exception.</param>
        /// </summary>
        /// <returns>Extracted instance of CosemDataAccessResultException or null if it does not exist.</returns>
        public static CosemDataAccessResultException ExtractCosemDataAccessResultException(Exception ex)
        {
            if (ex == null)
            {
                return null;
            }

            // The outermost match is returned, so deeper instances in the same chain are never
            // reached.
            if (ex is CosemDataAccessResultException)
            {
                return ex as CosemDataAccessResultException;
            }

            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                if (ex is CosemDataAccessResultException)
                {
                    return ex as CosemDataAccessResultException;
                }
            }
            return null;
        }
        #endregion
    }
}
