/*
 * Exception tagged with an ERROR code, with helpers that search an exception and its
 * InnerException chain for one, either to test for it or to get the first match.
 */
using System;


namespace DlmsAPI.Exceptions
{
    public class TransportProtocolException : Exception
    {
        /// <summary>
        /// The code passed to the constructor; read it instead of parsing the message text.
        /// </summary>
        public ERROR Error;

        public TransportProtocolException(string message, ERROR error) : base(message)
        {
            Error = error;
        }

        public static bool IsTransportProtocolException(Exception ex)
        {
            if (ex == null) return false;
            if (ex is TransportProtocolException) return true;

            ex = ex.InnerException;
            while (ex != null)
            {
                if (ex is TransportProtocolException) return true;
                ex = ex.InnerException;
            }

            return false;
        }

        public static TransportProtocolException GetTransportProtocolException(Exception ex)
        {
            if (ex == null) return null;
            // Returns the outermost match, so transport errors nested further in are ignored; null
            // input or no match gives null.
            if (ex is TransportProtocolException) return ex as TransportProtocolException;

            ex = ex.InnerException;
            while (ex != null)
            {
                if (ex is TransportProtocolException) return ex as TransportProtocolException;
                ex = ex.InnerException;
            }

            return null;
        }

        /// <summary>
        /// Members have implicit values counting up from 0 in listed order, so inserting or
        /// reordering a member changes the numbers of every member after it.
        /// </summary>
        public enum ERROR
        {
            HDLC_NO_RESPONSE,
            HDLC_FRAME_INVALID,
            HDLC_NO_HEADER,
            HDLC_FRAME_INVALID_LENGTH,
            HDLC_INVALID_HEADER_CHECKSUM,
            HDLC_INVALID_DATA_CHECKSUM,
            HDLC_NO_TILE,
            HDLC_SPACE_FOR_PAYLOAD_NOT_NEGOTIATED,
            HDLC_NO_FRAMES_TO_SEND,
            HDLC_INVALID_UA_HEADERS,
            HDLC_FRAME_REJECT_RESPONSE,
            WRAPPER_HEAD_BAD_LENGTH,
            WRAPPER_DATA_BAD_LENGTH
        }
    }
}
