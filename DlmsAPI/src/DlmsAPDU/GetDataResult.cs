/*
 * Holds a get or action result: encoded data on success, otherwise a DataAccessResult code.
 * Serializers pick which one to write from DataAccessResult.
 */
using System.Xml.Serialization;


namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class GetDataResult
    {
        [XmlElement(Order = 1, IsNullable = false)]
        public DataAccessResult DataAccessResult { get; set; }
        [XmlElement(Order = 2, DataType = "hexBinary", IsNullable = false)]
        public byte[] Data { get; set; }
    }
}
