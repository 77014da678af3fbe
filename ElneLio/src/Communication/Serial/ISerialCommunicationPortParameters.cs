/*
 * Typed serial-port settings layered on the string-keyed parameter contract, using System.IO.Ports
 * types for handshake, parity and stop bits.
 */
using System.IO.Ports;

namespace ElneLio.Communication.Serial
{
    public interface ISerialCommunicationPortParameters : ICommunicationPortParameters
    {
        string PortName { get; set; }
        int ReadTimeout { get; set; }
        /// <summary>
        /// Gap allowed between received bytes, in milliseconds, as the READ_INTERVAL_TIMEOUT
        /// comment states.
        /// </summary>
        int ReadIntervalTimeout { get; set; }
        int WriteTimeout { get; set; }
        Handshake Handshake { get; set; }
        bool DtrEnable { get; set; }
        bool RtsEnable { get; set; }
        int BaudRate { get; set; }
        Parity Parity { get; set; }
        StopBits StopBits { get; set; }
        int DataBits { get; set; }
        string NewLine { get; set; }
    }
}
