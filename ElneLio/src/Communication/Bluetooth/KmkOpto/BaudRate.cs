/*
 * Serial line speeds as enum members; their underlying values run from 0 to 6 and are not the
 * rates themselves.
 */
namespace ElneLio.Communication.Bluetooth.KmkOpto
{
    public enum BaudRate : ushort
    {
        Baud300,
        Baud600,
        Baud1200,
        Baud2400,
        Baud4800,
        Baud9600,
        Baud19200
    }
}
