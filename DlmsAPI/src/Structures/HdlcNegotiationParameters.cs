/*
 * Holds the HDLC link parameters agreed at connect time: the largest information field and the
 * window size for each direction.
 */
namespace DlmsAPI.Structures 
{ 
    public class HdlcNegotiationParameters
    {
        public ushort MaxInfoFieldSizeToReceive { get; set; }
        public ushort MaxInfoFieldSizeToTransmit { get; set; }
        public uint WindowSizeToReceive { get; set; }
        public uint WindowSizeToTransmit { get; set; }
    }
}
