using System;

namespace ElneLio.OperationResults
{
    /// <summary>
    /// Outcome of an operation that reports failure in its result instead of throwing. Status
    /// starts as OK; on failure the caller sets Status.ERROR, the caught Error and a Description.
    /// </summary>
    public class OperationResult
    {
        public Status Status { get; set; } = Status.OK;

        public Exception Error { get; set; }

        public string Description { get; set; }
    }
}
