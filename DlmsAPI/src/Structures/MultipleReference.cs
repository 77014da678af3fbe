/*
 * Pairs a COSEM member with a Selective value. Both are set once in the constructor and exposed
 * read-only, so an instance cannot be pointed elsewhere afterwards.
 */
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;

namespace DlmsAPI.Structures 
{ 
    public class MultipleReference
    {
        private readonly CosemMember _attribute;
        private readonly Selective _selective;

        public CosemMember Attribute => _attribute;

        public Selective Selective => _selective;

        public MultipleReference(CosemMember attribute, Selective selective)
        {
            _attribute = attribute;
            _selective = selective;
        }
    } // class
}
