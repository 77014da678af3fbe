namespace ElneLio.OperationResults
{
    /// <summary>
    /// Operation result that also carries the text value the operation read.
    /// </summary>
    public class StringOperationResult : OperationResult
    {
        public string Value { get; set; }
    }
}
