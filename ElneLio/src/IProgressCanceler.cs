namespace ElneLio
{
    /// <summary>
    /// Provides informing abaut cancelaltion of specyfic operation.
    /// </summary>
    /// <remarks>
    /// Example of usage:
    /// <code>
    /// if (operationCanceler.IsCancelRequested)
    /// {
    ///     return OperationResult(Status.CANCELED);
    /// }
    /// else if (this.IterationNumber % 25 == 0)
    /// {
    ///     Thread.Sleep(25);
    /// }
    /// </code>
    /// </remarks>
    public interface IProgressCanceler
    {
        /// <summary>
        /// Indicates if cancelation was requested.
        /// </summary>
        bool IsCancelationRequested();

        /// <summary>
        /// Requests cancelation.
        /// </summary>
        void Cancel();
    }
}
