/*
 * Lists the two protocol choices, DLMS and MODE_E, as enum values.
 */
namespace QuaviRix
{
    public enum CommunicationProtocol
    {
        DLMS,
        MODE_E,
    }
}
