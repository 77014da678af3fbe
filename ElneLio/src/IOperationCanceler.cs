/*
 * Contract for requesting, checking and clearing a cancellation flag.
 */
namespace ElneLio
{
    public interface IOperationCanceler
    {
        bool IsCancelRequested { get; }
        void RequestCancel();
        void ClearCancel();
    }
}
