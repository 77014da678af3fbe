/*
 * Factory contract that returns an ICommunicationLog from each Create call.
 */
namespace ElneLio.Communication.Logging
{
    public interface ICommunicationLogCreator
    {
        ICommunicationLog Create();
    }
}
