/*
 * Contract for a Bluetooth client that connects, reads the firmware version and battery voltage as
 * strings, and sets speed and framing with one method per option.
 */
using ElneLio.Communication.Serial;
using ElneLio.OperationResults;

namespace ElneLio.Communication.Bluetooth.KmkOpto
{
    public interface IKmkBluetoothOptoClient
    {
        void Connect();

        void Disconnect();

        bool IsConnected();

        StringOperationResult GetFirmwareVersion();

        StringOperationResult GetBatteryVoltage();

        OperationResult Set300Baud();

        OperationResult Set600Baud();

        OperationResult Set1200Baud();

        OperationResult Set2400Baud();

        OperationResult Set4800Baud();

        OperationResult Set9600Baud();

        OperationResult Set19200Baud();

        /// <summary>
        /// Names follow data bits, parity letter and stop bits, so 7E1 means seven data bits, even
        /// parity and one stop bit.
        /// </summary>
        OperationResult Set7E1TransmissionParameters();

        OperationResult Set8N1TransmissionParameters();

        OperationResult Set8E1TransmissionParameters();

        OperationResult Set8O1TransmissionParameters();

        OperationResult Set8N2TransmissionParameters();
    }
}
