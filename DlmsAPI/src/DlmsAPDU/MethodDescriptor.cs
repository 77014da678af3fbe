/*
 * Identifies a COSEM method by class id, instance id and method id for XML serialization. Setting
 * InstanceId also builds an XML comment with the bytes in dotted decimal. The element orders place
 * that comment between ClassId and the hex-encoded InstanceId.
 */
using System.Xml;
using System.Xml.Serialization;

namespace DlmsAPI.DlmsAPDU
{
    public class MethodDescriptor
    {
        private byte[] _instanceId;

        [XmlAnyElement(Order = 2)]
        public XmlComment InstanceIdComment { get; set; }

        /// <summary>
        /// Obligatory
        /// </summary>
        [XmlElement(Order = 1)]
        public ushort ClassId;

        [XmlElement(Order = 3, DataType = "hexBinary")]
        public byte[] InstanceId
        {
            get
            {
                return _instanceId;
            }
            set
            {
                // _instanceId is set before anything can throw, and any exception while building
                // the comment is ignored.
                try
                {
                    _instanceId = value;
                    // Setting null clears the backing field but leaves any earlier
                    // InstanceIdComment in place.
                    if (value == null)
                        return;
                    // Bytes are joined as decimal numbers, so {1, 0, 0, 3, 0, 255} gives
                    // "1.0.0.3.0.255".
                    var s = string.Join(".", value);
                    InstanceIdComment = new XmlDocument().CreateComment(s);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Obligatory
        /// </summary>
        [XmlElement(Order = 4)]
        public byte MethodId;
    }
}
