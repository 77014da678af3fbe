using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ElneLio
{
    /// <summary>
    /// XmlSerializer round trip; the serializer is made for T, the static type at the call.
    /// Line breaks in values are written as character references and white space is kept when
    /// reading, so that a value such as a "\r\n" NewLine reads back unchanged.
    /// </summary>
    public static class XmlHelper
    {
        public static string Serialize<T>(T value)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize };

            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings))
                {
                    serializer.Serialize(xmlWriter, value);
                }

                return stringWriter.ToString();
            }
        }

        public static T Deserialize<T>(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using (StringReader stringReader = new StringReader(xml))
            using (XmlReader xmlReader = XmlReader.Create(stringReader))
            {
                return (T)serializer.Deserialize(xmlReader);
            }
        }
    }
}
