/*
 * Declares the client contract for a DLMS/COSEM device: connecting and disconnecting, reading,
 * writing and invoking attributes or methods by OBIS code, class id and index or by descriptor
 * objects, and sending a raw PDU.
 */
using System.Collections.Generic;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI.Structures;

namespace DlmsAPI.Client
{
    public interface IDlmsClient
    {
        void Connect();
        void Disconnect();
        bool IsConnected();
        CosemProtocol Protocol { get; set; }
        uint InvocationCounterValue { get; set; }

        CosemResult ReadCosemAttribute(string obis, ushort classId, byte id);

        /// <summary>
        /// The Selective overloads pass selective-access parameters along with the attribute
        /// address.
        /// </summary>
        CosemResult ReadCosemAttribute(string obis, ushort classId, byte id, Selective selective);
        CosemResult ReadCosemAttribute(CosemAttribute attribute);

        CosemResult ReadCosemAttribute(CosemAttribute attribute, Selective selective);
        /// <summary>
        /// Reads several attributes in one call and returns one list of results.
        /// </summary>
        List<CosemResult> ReadCosemAttributes(List<MultipleReference> attributes);

        CosemResult WriteCosemAttribute(string obis, ushort classId, byte id, byte[] cosemValue);
        CosemResult WriteCosemAttribute(CosemAttribute attribute, byte[] cosemValue);

        CosemResult InvokeCosemMethod(string obis, ushort classId, byte id, byte[] cosemValue);
        CosemResult InvokeCosemMethod( CosemMethod method, byte[] cosemValue);
        /// <summary>
        /// Returns a list, so one raw PDU may produce several results.
        /// </summary>
        List<CosemResult> ExecuteFreeRequest(byte[] cosemPdu);
        
    }
}
