/*
 * Holds a selective-access choice, a one-byte selector plus its raw parameter bytes, for XML and
 * SetRequestNormal.
 */
using System.Xml.Serialization;

namespace DlmsAPI.DlmsAPDU
{
    public class SelectiveAccessDescriptor
    {
        [XmlElement(Order = 1, IsNullable = false)]
        public byte AccessSelector { get; set; }

        [XmlElement(Order = 2, DataType = "hexBinary", IsNullable = false)]
        public byte[] AccessParameters { get; set; }
    }
}
