using System;
using System.Net.Sockets;
using System.Text;

namespace ElneLio
{
    public static class CommonMethods
    {
        /// <summary>
        /// The message of the exception followed by the messages of all its inner exceptions.
        /// </summary>
        public static string GetCompleteExceptionMessage(this Exception ex)
        {
            StringBuilder message = new StringBuilder();

            for (Exception current = ex; current != null; current = current.InnerException)
            {
                if (message.Length > 0)
                {
                    message.Append(" ");
                }
                message.Append(current.Message);
            }

            return message.ToString();
        }

        /// <summary>
        /// True when the exception or one of its inner exceptions is a TimeoutException or a
        /// SocketException for would-block (10035), timed out (10060) or refused (10061).
        /// </summary>
        public static bool IsTimeoutException(this Exception ex)
        {
            for (Exception current = ex; current != null; current = current.InnerException)
            {
                if (current is TimeoutException)
                {
                    return true;
                }

                if (current is SocketException socketException &&
                    (socketException.SocketErrorCode == SocketError.WouldBlock ||
                     socketException.SocketErrorCode == SocketError.TimedOut ||
                     socketException.SocketErrorCode == SocketError.ConnectionRefused))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
