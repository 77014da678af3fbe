using System.Linq;

namespace ElneLio.Communication
{
    /// <summary>
    /// Backing type is byte, so no more than 256 identifiers fit.
    /// </summary>
    public enum ParameterId : byte
    {
        RTS_ENABLE,                 // value: RtsEnable=1, RtsDisable=0
        DTR_ENABLE,                 // value: DtrEnable=1, DtrDisable=0
        HANDSHAKE,                  // value: None, XOnXOff, Rts, RtsXonxOff
        BAUD_RATE,                  // value: as works with .NET library, example: BaudRate=9600
        DATA_BITS,                  // example value: 7, 8 for typical 7E1, 8N1
        STOP_BITS,                  // value: One, Two, OnePointFive, None
        PARITY,                     // value: None, Even, Odd, Mark, Space
        READ_TIMEOUT,               // value: 3000 means 3000 (ms) = 3 seconds
        WRITE_TIMEOUT,              // value: 3000 means 3000 (ms) = 3 seconds
        READ_INTERVAL_TIMEOUT,      // value: 10 means 10 (ms) = 10 milliseconds
        PORT_NAME,                  // value: COM1, COM2 etc. for most classes derived from SerialPort
        ADDRESS_IP,                 // value: 192.168.0.1
        PORT_NUMBER,                // value: 1234
        /// <summary>
        /// Unlike READ_TIMEOUT, no value format is documented here for the TCP/IP timeouts.
        /// </summary>
        RECEIVE_TIMEOUT,
        SEND_TIMEOUT,
        NEW_LINE,                   // value: \r or \n etc.
        ADDRESS                     // value: 12345678 (12345678 has no meaning, address of Bluetooth device)
    }

    /// <summary>
    /// Values are passed as strings in the formats noted on ParameterId; Clone lets a copy be
    /// changed without touching the original settings.
    /// </summary>
    public interface ICommunicationPortParameters
    {
        string GetParameter(ParameterId parameterId);

        void SetParameter(ParameterId parameterId, string parameterValue);

        ICommunicationPortParameters Clone();
    }
}
