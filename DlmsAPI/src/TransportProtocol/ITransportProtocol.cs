/*
 * Contract for the transport layer beneath the DLMS client: it opens and closes the link for a
 * given client, exchanges a sent buffer for a received buffer through DoTransaction, and exposes
 * the port and recorded frames.
 */
using System.Collections.Generic;
using ElneLio;
using ElneLio.Communication;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Frames;

namespace DlmsAPI.TransportProtocol
{
    public interface ITransportProtocol
    {
        void Connect(COSEM_CLIENT client);
        void Disconnect(bool withTransactionDisconnect);
        bool IsPortOpen();
        TransportMode Mode { get; }
        ByteBuffer DoTransaction(ByteBuffer dataToSend);
        ICommunicationPort Port { get; }
        List<IFrame> GetFrames();
    }
}
