/*
 * Pairs one attribute address with an optional selective-access descriptor, one entry of a
 * list-style get request.
 */
using System.Xml.Serialization;


namespace DlmsAPI.DlmsAPDU
{
    public class AttributeDescriptorWithSelection
    {
        [XmlElement(Order = 1)]
        public AttributeDescriptor AttributeDescriptor;

        [XmlElement(Order = 2)]
        public SelectiveAccessDescriptor AccessSelection;
    }
}
