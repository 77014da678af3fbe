/*
 * Carries two item counts for an array: how many are decoded so far and how many are expected in
 * total.
 */
namespace DlmsAPI.Structures 
{ 
    internal class ChildsInfo
    {
        public int ActualNumberOfChilds { get; set; }
        public int TotalNumberOfChilds { get; set; }
    }
}
