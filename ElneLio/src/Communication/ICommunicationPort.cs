/*
 * Transport-neutral port contract: settings are read and written as strings keyed by ParameterId,
 * and raw bytes move through Write and Read between Open and Close.
 */
namespace ElneLio.Communication
{
    public interface ICommunicationPort
    {
        string Name { get; }

        string GetCommunicationParameter(ParameterId parameterId);
        void SetCommunicationParameter(ParameterId parameterId, string parameterValue);

        void Open();
        void Close();
        bool IsOpened();

        void Write(byte[] buffer);
        void Write(byte[] buffer, bool waitEstimatedTransmitTime);
        byte[] Read();
        byte[] Read(int numberOfExpectedBytes);
        void ClearBuffers();

        int NumberOfAvailableBytes();
    }
}
