/*
 * Holds the class id, instance id and attribute id that address one attribute. When serialized to
 * XML, it also emits the instance id as a dotted decimal comment next to its hex form.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class AttributeDescriptor
    {
        [XmlElement(Order = 1, IsNullable = false)]
        public ushort ClassId { get; set; }

        [XmlAnyElement(Order = 2)]
        public XmlComment InstanceIdComment { get; set; }

        private byte[] _instanceId;

        [XmlElement(Order = 3, DataType = "hexBinary", IsNullable = false)]
        public byte[] InstanceId
        {
            get
            {
                return _instanceId;
            }
            set
            {
                // The array is stored before the comment is built, so it is kept even if building
                // the comment fails; a null value leaves any earlier comment in place. For bytes
                // {1, 2, 3} the comment reads 1.2.3.
                try
                {
                    _instanceId = value;
                    if (value != null)
                    {
                        string instanceIdString = String.Join(".", value);
                        InstanceIdComment = new XmlDocument().CreateComment(instanceIdString);
                    }
                }
                catch
                {
                }
            }
        }


        [XmlElement(Order = 4, IsNullable = false)]
        public byte AttributeId { get; set; }
    }
}
