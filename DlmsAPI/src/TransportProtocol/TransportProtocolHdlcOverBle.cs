/*
 * Adapts the HDLC transport to a port whose lifetime can outlast the HDLC link. Connecting reuses
 * a port that is already open. Disconnecting closes the port only when the constructor was told
 * to. IsPortOpen reports the HDLC link state, not the port state.
 */
using System;
using ElneLio.Communication;

namespace DlmsAPI.TransportProtocol 
{ 
    public class TransportProtocolHdlcOverBle : TransportProtocolHdlc
    {
        /// <summary>
        /// False with the three-argument constructor, so the port stays open after Disconnect.
        /// </summary>
        private readonly bool _closePort;

        public TransportProtocolHdlcOverBle(ICommunicationPort port, ushort serverLogicalAddress, ushort serverPhysicalAddress) 
            : base(port, serverLogicalAddress, serverPhysicalAddress)
        {
            _closePort = false;
        }

        public TransportProtocolHdlcOverBle(ICommunicationPort port, bool closePort, ushort serverLogicalAddress, ushort serverPhysicalAddress) 
            : base(port, serverLogicalAddress, serverPhysicalAddress)
        {
            _closePort = closePort;
        }

        protected override void ConnectSpecific()
        {
            // Opens the port only when it is closed, then sends DISC as the base class does.
            if (!CommunicationPort.IsOpened())
            {
                CommunicationPort.Open();
            }
            DoTransactionDisconnect();
        }

        public override void Disconnect(bool withTransactionDisconnect)
        {
            Exception transactionDisconnectException = null;
            Exception portCloseExcpetion = null;
            try
            {
                if (withTransactionDisconnect)
                {
                    DoTransactionDisconnect();
                }
            }
            catch (Exception e)
            {
                transactionDisconnectException = e;
            }
            try
            {
                // Keeps the base class's error order: a DISC error is thrown in preference to a
                // close error.
                if (_closePort)
                {                
                    CommunicationPort.Close();
                }
            }
            catch (Exception e)
            {
                portCloseExcpetion = e;
            }
            if (transactionDisconnectException != null)
            {
                throw transactionDisconnectException;
            }
            if (portCloseExcpetion != null)
            {
                throw portCloseExcpetion;
            }
        }

        /// <summary>
        /// True only between a UA reply to SNRM and a UA or DM reply to DISC, whatever the port's
        /// own state.
        /// </summary>
        public override bool IsPortOpen()
        {
            return IsHdlcConnected;
        }
    } // TransportProtocolHDLCOverBLE class definition
}
