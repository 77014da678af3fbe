/*
 * Contract for a communication log that writes text lines and byte buffers under a named section,
 * with optional timestamps and explicit section begin and end markers.
 */
namespace ElneLio.Communication.Logging
{
    public interface ICommunicationLog
    {
        void WriteLine(string section, string text);
        
        void WriteLine(string section, string text, bool includeTimeStamp);

        void WriteByteBuffer(string section, byte[] byteBuffer);

        void WriteByteBuffer(string section, byte[] byteBuffer, bool includeTimeStamp);

        void WriteRawByteBuffer(string section, byte[] byteBuffer);

        void WriteRawByteBuffer(string section, byte[] byteBuffer, bool includeTimeStamp);

        void WriteSectionEnd();

        void WriteSectionBegin(string section);
    }
}
