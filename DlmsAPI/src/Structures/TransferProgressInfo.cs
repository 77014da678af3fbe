/*
 * Reports where decoding stopped in the buffer, plus the decoded and total counts of array items.
 */
namespace DlmsAPI.Structures 
{ 
    public class TransferProgressInfo
    {
        public int CurrentPosition { get; set; }
        public int ActualNumberOfItems { get; set; }
        public int TotalNumberOfItems { get; set; }
    }
}
