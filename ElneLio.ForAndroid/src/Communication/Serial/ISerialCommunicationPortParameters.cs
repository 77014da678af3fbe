/*
 * Declares the settable settings of a serial port on top of the shared port parameters: name,
 * timeouts, flow control, control lines, framing, baud rate and line terminator.
 */
using ElneLio.Communication;
using Hoho.Android.UsbSerial.Driver;

namespace ElneLio.ForAndroid.Communication.Serial
{
    public interface ISerialCommunicationPortParameters : ICommunicationPortParameters
    {
        #region Public Properties
        
        string PortName { get; set; }
        int ReadTimeout { get; set; }
        int ReadIntervalTimeout { get; set; }
        int WriteTimeout { get; set; }
        /// <summary>
        /// Resolves to the Handshake enum in the enclosing Communication namespace, which is found
        /// before the imported namespaces.
        /// </summary>
        Handshake Handshake { get; set; }
        bool DtrEnable { get; set; }
        bool RtsEnable { get; set; }
        int BaudRate { get; set; }
        Parity Parity { get; set; }
        StopBits StopBits { get; set; }
        int DataBits { get; set; }
        string NewLine { get; set; }

        #endregion Public Properties
    }
}
