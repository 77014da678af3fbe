using System;
using System.Xml;
using System.Xml.Serialization;

namespace CosemDlmsUtilities
{
    /// <summary>
    /// COSEM attribute, method or object.
    /// </summary>
    public abstract class CosemMember
    {
        /// <summary>
        /// Attribute or method identifier.
        /// </summary>
        public byte Id { get; private set; }

        /// <summary>
        /// OIBS code. 
        /// </summary>
        public string Obis { get; private set; }

        /// <summary>
        /// Cosem class ID.
        /// </summary>
        public UInt16 ClassId { get; private set; }

        /// <summary>
        /// Cosem class version.
        /// </summary>
        public UInt16 ClassVersion { get; private set; }

        /// <summary>
        /// Cosem object, atribute or method.
        /// </summary>
        public CosemMemberType MemberType { get; private set; }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="obis">OBIS code of attribute or method or object.</param>
        /// <param name="classId">Class id of attribute or method or object.</param>
        /// <param name="classVersion">Class version of attribute or method or object.</param>
        /// <param name="id">Index of attribute or method:
        /// - equal to 0 should be used for object.
        /// - more than 0 for attribute or method.
        /// </param>
        /// <param name="memberType">Indicates type of member: attribute, method or object.</param>
        protected CosemMember(string obis, UInt16 classId, UInt16 classVersion, byte id, CosemMemberType memberType)
        {
            // Values are stored as given: obis is not parsed or checked, and an attribute or
            // method with Id 0 is accepted.
            Obis = obis;
            ClassId = classId;
            ClassVersion = classVersion;
            Id = id;
            MemberType = memberType;
        }

        /// <summary>
        /// If given member type is equal to:
        /// - CosemMemberType.ATTRIBUTE - new instance of CosemAttribute type is returned with default values like attribute index equal to 0.
        /// - CosemMemberType.METHOD - new instance of CosemMethod type is returned with default values like method index equal to 0.
        /// - CosemMemberType.OBJECT - new instance of CosemObject type is returned with default values like object OBIS code be equal to "0.0.0.0.0.0".
        /// </summary>
        /// <param name="memberType">Type of adding member like attribute, method or object.</param>
        /// <returns>New instance of CosemMember type.</returns>
        public static CosemMember Create(CosemMemberType memberType)
        {
            // Any value other than ATTRIBUTE and METHOD, including an undefined enum value, falls
            // through to a default CosemObject.
            switch (memberType)
            {
                case CosemMemberType.ATTRIBUTE: 
                {
                    return new CosemAttribute("0.0.0.0.0.0", 0, 0, 0);
                }
                case CosemMemberType.METHOD:
                {
                    return new CosemMethod("0.0.0.0.0.0", 0, 0, 0);
                }
                case CosemMemberType.OBJECT:
                default:
                {
                    return new CosemObject("0.0.0.0.0.0", 0, 0);
                }
            }
        }

        /// <summary>
        /// If given member type is equal to:
        /// - CosemMemberType.ATTRIBUTE - new instance of CosemAttribute type is returned with given values.
        /// - CosemMemberType.METHOD - new instance of CosemMethod type is returned with given values.
        /// - CosemMemberType.OBJECT - new instance of CosemObject type is returned with given values.
        /// </summary>
        /// <param name="obis">OBIS code of attribute or method or object.</param>
        /// <param name="classId">Class id of attribute or method or object.</param>
        /// <param name="classVersion">Class version of attribute or method or object.</param>
        /// <param name="id">Index of attribute or method:
        /// - equal to 0 should be used for object.
        /// - more than 0 for attribute or method.
        /// </param>
        /// <param name="memberType">Type of adding member like attribute, method or object.</param>
        /// <returns>New instance of CosemMember type.</returns>
        public static CosemMember Create(string obis, UInt16 classId, UInt16 classVersion, byte id, CosemMemberType memberType)
        {
            // The id is ignored for OBJECT and for the default branch, so those always yield a
            // member with Id 0.
            switch (memberType)
            {
                case CosemMemberType.ATTRIBUTE:
                {
                    return new CosemAttribute(obis, classId, classVersion, id);
                }
                case CosemMemberType.METHOD:
                {
                    return new CosemMethod(obis, classId, classVersion, id);
                }
                case CosemMemberType.OBJECT:
                default:
                {
                    return new CosemObject(obis, classId, classVersion);
                }
            }
        }

        /// <summary>
        /// Retruns CosemMember intance as XML document.
        /// </summary>
        /// <returns>XML document.</returns>
        public XmlDocument ToXml()
        {
            XmlDocument doc = new XmlDocument();

            // Attributes, methods and objects all use the cosem_object element; only the attribute
            // or method XML attribute tells them apart. ClassVersion is not written.
            XmlElement cosemNode = doc.CreateElement("cosem_object");
            cosemNode.SetAttribute("class", ClassId.ToString(System.Globalization.CultureInfo.InvariantCulture));

            if (Obis != null)
            {
                cosemNode.SetAttribute("obis", Obis);
            }

            // With Id 0 neither attribute nor method is written, so an attribute or method with Id
            // 0 is read back by CreateFromXml as an object.
            if (this.Id > 0)
            {
                if (this.MemberType == CosemMemberType.ATTRIBUTE)
                {
                    cosemNode.SetAttribute("attribute", this.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }

                if (this.MemberType == CosemMemberType.METHOD)
                {
                    cosemNode.SetAttribute("method", this.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            
            doc.AppendChild(cosemNode);

            return doc;
        }

        /// <summary>
        /// Returns CosemMember instance as a string:
        /// - if instance is a COSEM object then string representation is equal to:
        /// class={0};obis={1}, where class = CosemClass value, and obis=ObisCode value.
        /// - if instance is a COSEM attribute then string representation is equal to:
        /// class={0};obis={1}};attribute={2} where class = CosemClass value, obis = ObisCode value and attribute = Id value.
        /// - in case of method then similarly to attribute but with mehtod = Id value.
        /// </summary>
        /// <returns>String value of a member instance.</returns>
        public override string ToString()
        {
            // Example: class 3, obis 1.0.1.8.0.255, attribute 2 gives
            // "class=3;obis=1.0.1.8.0.255;attribute=2". An object gives
            // "class=3;obis=1.0.1.8.0.255;" with the separator still at the end.
            string retValue = "";
            retValue = retValue + "class=" + ClassId;
            retValue = retValue + ";";
            // A null Obis is shown as the literal text null.
            retValue = retValue + "obis=" + (Obis ?? "null");
            retValue = retValue + ";";

            if (Id > 0)
            {
                if (this.MemberType == CosemMemberType.ATTRIBUTE)
                {
                    retValue = retValue + "attribute=" + Id;
                }

                if (this.MemberType == CosemMemberType.METHOD)
                {
                    retValue = retValue + "method=" + Id;
                }
            }

            return retValue;
        }
        
        /// <summary>
        /// Creates new CosemMember instance from a given XML document.
        /// 
        /// If given XML document does not contain XML node called cosem_object then method returns default CosemObject i.e. 
        /// object for which class ID = 0, OBIS code = 0.0.0.0.0.0 is given.
        /// </summary>
        /// <param name="doc">XML object.</param>
        /// <returns>CosemMember with values given by XML document.</returns>
        public static CosemMember CreateFromXml(XmlDocument doc)
        {
            // Only a root element named cosem_object is found. The same element nested deeper does
            // not count and yields the default object.
            XmlNode cosemNode = doc.SelectSingleNode("cosem_object");

            if (cosemNode == null)
            {
                return Create(CosemMemberType.OBJECT);
            }

            // A missing class attribute gives an empty string and the parse throws
            // FormatException. Values above 65535 throw OverflowException.
            UInt16 classId = UInt16.Parse(((XmlElement)cosemNode).GetAttribute("class"));
            // A missing obis attribute yields an empty string, not null, so a member written with
            // a null Obis reads back with an empty Obis.
            string obis = ((XmlElement)cosemNode).GetAttribute("obis");
            byte id = 0;

            CosemMemberType memberType = CosemMemberType.OBJECT;

            if (((XmlElement)cosemNode).HasAttribute("attribute"))
            {
                memberType = CosemMemberType.ATTRIBUTE;
                id = byte.Parse(((XmlElement)cosemNode).GetAttribute("attribute"));
            }

            // This is checked after attribute, so when both XML attributes are present the element
            // is read as a method with the method id.
            if (((XmlElement)cosemNode).HasAttribute("method"))
            {
                memberType = CosemMemberType.METHOD;
                id = byte.Parse(((XmlElement)cosemNode).GetAttribute("method"));
            }

            // Class version is not part of the XML, so every member read here has ClassVersion 0.
            return Create(obis, classId, 0, id, memberType);
        }

        /// <summary>
        /// Checks memeber type.
        /// </summary>
        /// <returns>True in case of member is an COSEM method, false - otherwise.</returns>
        public bool IsMethod()
        {
            return this.MemberType == CosemMemberType.METHOD;
        }

        /// <summary>
        /// Checks memeber type.
        /// </summary>
        /// <returns>True in case of member is an COSEM attribute, false - otherwise.</returns>
        public bool IsAttribute()
        {
            return this.MemberType == CosemMemberType.ATTRIBUTE;
        }
    }
}
