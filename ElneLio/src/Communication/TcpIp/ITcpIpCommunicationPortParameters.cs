/*
 * Typed TCP/IP endpoint and timeout settings layered on the string-keyed
 * ICommunicationPortParameters contract.
 */
namespace ElneLio.Communication.TcpIp
{
    public interface ITcpIpCommunicationPortParameters : ICommunicationPortParameters
    {
        string AddressIp { get; set; }
        int PortNumber { get; set; }
        int ReceiveTimeout { get; set; }
        int ReadIntervalTimeout { get; set; }
        int SendTimeout { get; set; }
    }
}
