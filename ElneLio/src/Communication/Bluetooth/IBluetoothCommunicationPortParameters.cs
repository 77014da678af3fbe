using System.IO.Ports;

namespace ElneLio.Communication.Bluetooth
{
    /// <summary>
    /// Typed view of the Bluetooth link settings; MeterLdn and MtuSize sit beside the settings
    /// reachable through GetParameter and SetParameter.
    /// </summary>
    public interface IBluetoothCommunicationPortParameters : ICommunicationPortParameters
    {
        string MeterLdn { get; set; }
        int MtuSize { get; set; }
        string Address { get; set; }
        int ReadTimeout { get; set; }
        int WriteTimeout { get; set; }
        int ReadIntervalTimeout { get; set; }
        int MeterBaudRate { get; set; }
        int DataBits { get; set; }
        Parity Parity { get; set; }
        StopBits StopBits { get; set; }
    }
}
