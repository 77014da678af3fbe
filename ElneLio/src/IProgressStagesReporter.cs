/*
 * Contract for reporting the progress of staged operations as a percentage.
 */
namespace ElneLio
{
    public interface IProgressStagesReporter
    {
        void NotifyForStages(int percentage);
    }
}
