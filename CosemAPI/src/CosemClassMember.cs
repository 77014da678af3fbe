/*
 * Holds the shared state of one COSEM interface-class member, an attribute or a method: its id,
 * name, owning class, .NET and COSEM value types, current value, and a short name derived from the
 * owning class. The value can be rendered in three forms: a nested bracketed text form, an XML
 * document built from a member header plus a recursively generated value element, and an A-XDR
 * byte array from the shared converter. Derived classes supply parsing from XML, text and A-XDR,
 * and SetValue accepts only the exact declared .NET type. Equality compares text renderings.
 * Cloning rebuilds the owning class through the factory and copies the value by an A-XDR round
 * trip.
 */
#region Using section

using ElneLio;
using System;
using CosemAPI.Enums;
using CosemAPI.ManufacturerSpecObjectModel;
using CosemAPI.Objects;
using CosemAPI.Properties;
using CosemAPI.Structures;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using CosemDlmsUtilities.Exceptions;
using log4net;
using System.Reflection;
using System.Xml;
using Types = CosemDlmsUtilities.CosemTypes.CosemDataTypes;

#endregion Using section

namespace CosemAPI
{
    /// <summary>
    /// Base for attributes and methods. The constructor dereferences the owning class, so a member
    /// can't be built without one. Value has a protected setter, so outside code changes it only
    /// through SetValue or the derived parsers.
    /// </summary>
    public abstract class CosemClassMember
    {
        #region Properties

        /// <summary>
        /// ID of attribute or method
        /// </summary>
        public uint Id { get; protected set; }

        /// <summary>
        /// Name of cosem member class (attribute or method)
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Set or get the description of attribute or method
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Interface class which has this member
        /// </summary>
        public CosemClass IC { get; protected set; }

        /// <summary>
        /// Type of cosem member - attribute or method
        /// </summary>
        public CosemMemberType MemberType { get; set; }

        /// <summary>
        /// Member value
        /// </summary>
        public object Value { get; protected set; }

        /// <summary>
        /// Member value range
        /// </summary>
        public ValueRange ValueRange { get; protected set; }

        /// <summary>
        /// .Net Type of the member's value
        /// </summary>
        public System.Type ValueType { get; protected set; }

        /// <summary>
        /// Attribute value type according to Cosem Types
        /// </summary>
        public Types.Types ValueCosemType { get; protected set; }

        /// <summary>
        /// Attribute value type according to Cosem Types
        /// </summary>
        public Types.Types ValueCosemTypeWhenChoice { get; protected set; }

        #region ShortName

        /// <summary>
        /// Short name
        /// </summary>
        public int ShortName { get; set; }

        #endregion ShortName

        #region IsNullValue

        /// <summary>
        /// Returns true when the attribute value is null value that means:
        /// Value == null or ValueCosemType == NULL_DATA or
        /// (ValueCosemType == CHOICE and ValueCosemTypeWhenChoice == NULL_DATA)
        /// </summary>
        public bool IsNullValue
        {
            get
            {
                // A member counts as null in any of three cases: no value object, a declared COSEM
                // type of NULL_DATA, or a CHOICE whose chosen type is NULL_DATA. The last two
                // cases hold even when Value itself is non-null.
                return Value == null ||
                    ValueCosemType == Types.Types.NULL_DATA ||
                    (ValueCosemType == Types.Types.CHOICE && ValueCosemTypeWhenChoice == Types.Types.NULL_DATA);
            }
        }

        #endregion IsNullValue

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Stores identity and type information. MemberType is not set here; CosemClassMethod sets
        /// it to METHOD in its own constructor.
        /// </summary>
        protected CosemClassMember(string name, uint id, string description, CosemClass ic,
            Types.Types valueCosemType, System.Type valueType)
        {
            Name = name;
            Id = id;
            Description = description;
            IC = ic;
            ValueCosemType = valueCosemType;
            ValueType = valueType;
            // Short names are spaced eight apart per member id, counted from the class's own short
            // name. With IC.ShortName 256, id 1 gives 256 and id 3 gives 256 + 2*8 = 272. The id
            // is cast to int before subtracting, so id 0 gives IC.ShortName - 8.
            ShortName = IC.ShortName + (((int)id - 1) * 8);
        }
        #endregion Constructors

        #region Common Methods

        /// <summary>
        /// Method converts the value of attribute to textual representation
        /// </summary>
        /// <returns>The string containing textual representation of attribute value or "null"</returns>
        public virtual string ConvertToStringRepresentation()
        {
            // Renders the current Value. The overload below does the work and also handles nested
            // values.
            return ConvertToStringRepresentation(Value);
        }

        #region ToString

        /// <summary>
        /// Does conversion attribute value to textual representation
        /// This method works recursively
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <returns>string representation of attribute value</returns>
        protected string ConvertToStringRepresentation(object value)
        {
            // A failure at any nesting level is logged and rethrown wrapped in a new Exception. An
            // error deep inside a structure therefore arrives wrapped once per recursion level.
            try
            {
                if (value == null)
                {
                    // Null renders as the literal NULL, both for the whole value and for each null
                    // element or field.
                    return "NULL";
                }

                #region System types conversion

                // The branch is chosen by the runtime type of the value, checked in this order:
                // simple type, enum, array, collection, then any other type as a structure.
                System.Type valueType = value.GetType();
                if (CosemAPIUtilities.CheckIfSystemTypeIsSimple(valueType))
                {
                    return value.ToString();
                }

                if (valueType.IsEnum)
                {
                    // Enums render as their numeric value, not their name. A negative underlying
                    // value makes Convert.ToUInt32 throw, which ends in the catch below.
                    return Convert.ToUInt32(value).ToString();
                }

                string stringValue = "NULL";
                if (valueType.IsArray)
                {
                    // Arrays render as their elements, each rendered recursively, joined by commas
                    // inside square brackets. An int array {1, 2} gives [1,2], and an empty array
                    // gives [].
                    System.Array valueArray = (System.Array)value;
                    stringValue = "[";
                    for (int i = 0; i < valueArray.Length; ++i)
                    {
                        stringValue += this.ConvertToStringRepresentation(valueArray.GetValue(i));
                        // The comma is skipped after the last element, so no trailing separator
                        // appears.
                        if (i != (valueArray.Length - 1))
                        {
                            stringValue += ",";
                        }
                    }
                    stringValue += "]";
                    return stringValue;
                }

                // Non-array collections use the same bracket format. A counter replaces the index
                // because an ICollection has no indexer, and Count is read once before iterating.
                if (valueType.CheckIfSystemTypeIsCollection())
                {
                    System.Collections.ICollection valueCollection = (System.Collections.ICollection)value;
                    int numOfElements = valueCollection.Count;
                    int itemCounter = 1;
                    stringValue = "[";
                    foreach (object valueItem in valueCollection)
                    {
                        stringValue += this.ConvertToStringRepresentation(valueItem);
                        if (itemCounter != numOfElements)
                        {
                            stringValue += ",";
                        }
                        itemCounter++;
                    }
                    stringValue += "]";
                    return stringValue;
                }

                // Any other type is treated as a structure. Every public property is read by
                // reflection, in the order GetProperties returns them, and rendered inside braces;
                // properties holding 1 and null give {1,NULL}.
                if (!valueType.IsInterface)
                {
                    // structure
                    //
                    PropertyInfo[] valueProperties = valueType.GetProperties();
                    int numOfElements = valueProperties.Length;
                    int itemCounter = 1;
                    stringValue = "{";
                    foreach (PropertyInfo valueProperty in valueProperties)
                    {
                        stringValue += this.ConvertToStringRepresentation(valueProperty.GetValue(value, null));
                        if (itemCounter != numOfElements)
                        {
                            stringValue += ",";
                        }
                        itemCounter++;
                    }
                    stringValue += "}";
                    return stringValue;
                }

                #endregion System types conversion

                return stringValue;
            }
            catch (Exception error)
            {
                _logger.Error("CosemClassMember.ConvertToStringRepresentation - Unsuccessful conversion of attribute value to textual representation.", error);
                throw new Exception(Messages.msgUnsuccessfulConvertionToStringRepresentation, error);
            }
        }

        /// <summary>
        /// Returns textual representation of attribute value.
        /// Conversion depends on the the type of property.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Object.ToString is routed to the text renderer, so logging or string formatting of a
            // member shows its value, not its type name.
            return ConvertToStringRepresentation();
        }

        #endregion ToString



        #region XmlRepresentation

        /// <summary>
        /// Method converts the value of attribute to xml representation.
        /// </summary>
        /// <returns>The string containing textual representation of attribute value or "null"</returns>
        public virtual XmlDocument ConvertToXMLRepresentation(bool showDescriptions, bool showHexValues, bool showClassNode)
        {
            try
            {
                // The header supplies the Attribute or Method element, optionally nested in the
                // class document. The value and hex nodes are then appended to that element.
                System.Xml.XmlDocument xmlRepresentation = CreateXmlRepresentationHeader(showDescriptions, showClassNode);

                // SelectSingleNode returns the first matching element in document order.
                string memberXmlNode = MemberType == CosemMemberType.ATTRIBUTE ? "//Attribute" : "//Method";
                XmlElement xmlMember = (XmlElement)xmlRepresentation.SelectSingleNode(memberXmlNode);
                if (xmlMember == null)
                {
                    throw new System.Exception($"Nieprawidłowa reprezentacja xml. Brak węzła {memberXmlNode}.");
                }

                // A null Value yields a NullValue element containing NULL instead of a recursive
                // rendering.
                if (Value == null)
                {
                    System.Xml.XmlElement xmlNullValue = xmlRepresentation.CreateElement("NullValue");
                    xmlNullValue.InnerText = "NULL";
                    xmlMember.AppendChild(xmlNullValue);
                }
                else
                {
                    // The declared ValueType, not the runtime type, chooses the rendering branch
                    // for the top-level value.
                    System.Xml.XmlElement xmlAttrValue = ConvertToXmlRepresentation(Value, ValueType, Name, showDescriptions,
                        showHexValues, xmlRepresentation);
                    xmlMember.AppendChild(xmlAttrValue);
                }

                if (showHexValues)
                {
                    System.Xml.XmlElement xmlHexValue = xmlRepresentation.CreateElement("HexValue");
                    // The A-XDR bytes are encoded afresh and shown as hex without separators.
                    // Bytes 0x01 0x0A give 01-0A from BitConverter, then 010A. An encoding failure
                    // here aborts the whole XML conversion.
                    xmlHexValue.InnerText = (BitConverter.ToString(this.ConvertToDLMSRepresentation())).Replace("-", "");
                    xmlMember.AppendChild(xmlHexValue);
                }
                return xmlRepresentation;
            }
            catch (Exception error)
            {
                _logger.Error("CosemClassMember.ConvertToXMLRepresentation - Unsuccessful conversion of attribute value to xml representation.", error);
                // Errors are logged and wrapped once here. The helper methods below rethrow
                // unchanged, so the wrap happens only at this level.
                throw new Exception(Messages.msgUnsuccessfulConvertionToXmlRepresentation, error);
            }
        }

        /// <summary>
        /// Does conversion attribute value to textual representation
        /// This method works recursively
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <returns>string representation of attribute value</returns>
        protected virtual System.Xml.XmlElement ConvertToXmlRepresentation(object value, System.Type valueType, string valueName, bool showDescriptions,
            bool showHexValues, System.Xml.XmlDocument xmlRep)
        {
            // Builds one element for a value and recurses into array items, collection items and
            // structure properties. Every element is created by xmlRep so it can be appended to
            // that document's nodes. Returns null when valueType is an interface. Exceptions are
            // logged and rethrown unchanged.
            try
            {
                // Simple values become SimpleValue elements. Without descriptions only the text is
                // emitted, with no attributes.
                if (CosemAPIUtilities.CheckIfSystemTypeIsSimple(valueType))
                {
                    System.Xml.XmlElement xmlValue = xmlRep.CreateElement("SimpleValue");
                    xmlValue.InnerText = (value == null) ? "NULL" : value.ToString();
                    if (!showDescriptions)
                    {
                        return xmlValue;
                    }

                    // The COSEM type is mapped from the .NET type rather than taken from
                    // ValueCosemType, so nested fields get their own types.
                    Types.Types cosemType = Types.MapToCosemType(valueType);

                    // atrybut typ cosem - tekstowo
                    //
                    xmlValue.SetAttribute("Type", cosemType.ToString());

                    // atrybut nazwa wartości prostej
                    //
                    if (!string.IsNullOrEmpty(valueName))
                    {
                        xmlValue.SetAttribute("Name", valueName);
                    }

                    // jeżeli wartość jest nullem to nie ma nic więcej
                    //
                    if (value == null)
                    {
                        return xmlValue;
                    }

                    // Character counts are added only for string-like types. An OctetString's text
                    // holds two hex digits per byte, so 0102 counts as 2, and an odd length is
                    // truncated by integer division.
                    if ((cosemType == Types.Types.OCTET_STRING && valueType == typeof(OctetString)) ||
                        cosemType == Types.Types.VISIBLE_STRING ||
                        cosemType == Types.Types.UTF8_STRING)
                    {
                        // atrybut liczba znaków
                        //
                        int numOfChars = value.ToString().Length;
                        if (cosemType == Types.Types.OCTET_STRING)
                        {
                            numOfChars = value.ToString().Length / 2; // bo wartość ciągu znaków to jest np. 0102
                        }
                        xmlValue.SetAttribute("NumberOfChars", numOfChars.ToString());
                        return xmlValue;
                    }
                    return xmlValue;
                }

                // Enums use the numeric value as element text. With descriptions, the enum member
                // name from ToString goes in a Description attribute, so a member named X with
                // value 2 gives Description X and text 2.
                if (valueType.IsEnum)
                {
                    Types.Types type = Types.MapToCosemType(valueType);

                    System.Xml.XmlElement xmlValue = xmlRep.CreateElement("SimpleValue");
                    if (showDescriptions)
                    {
                        // atrybut typ
                        //
                        xmlValue.SetAttribute("Type", type.ToString());

                        // atrybut nazwa
                        //
                        if (!string.IsNullOrEmpty(valueName))
                        {
                            xmlValue.SetAttribute("Name", valueName);
                        }

                        xmlValue.SetAttribute("Description", value.ToString());
                    }
                    xmlValue.InnerText = (value == null) ? "NULL" : Convert.ToUInt32(value).ToString();

                    return xmlValue;
                }

                if (valueType.IsArray)
                {
                    // Arrays produce an Array element. A null value gives the text NULL and no
                    // attributes.
                    XmlElement xmlArrayValue = xmlRep.CreateElement("Array");
                    if (value == null)
                    {
                        xmlArrayValue.InnerText = "NULL";
                        return xmlArrayValue;
                    }
                    System.Array valueArray = (System.Array)value;
                    int numOfElements = valueArray.Length;
                    if (showDescriptions)
                    {
                        // atrybut liczba elementów
                        xmlArrayValue.SetAttribute("NumberOfItems", numOfElements.ToString());

                        // atrybut nazwa
                        if (valueName != null && valueName.ToUpper() != "NULL" && valueName != "")
                        {
                            // The name is omitted when it is null, empty, or NULL in any letter
                            // case.
                            xmlArrayValue.SetAttribute("Name", valueName);
                        }
                    }

                    int i = 0;
                    // Items are copied into an object array so their runtime types can be read in
                    // one call. Each item is then rendered by its runtime type and named after
                    // that type, e.g. UInt16.
                    object[] items = new object[numOfElements];
                    foreach (object item in valueArray)
                    {
                        items[i++] = item;
                    }
                    System.Type[] itemsType = items.GetTypeArray();

                    for (int itemIdx = 0; itemIdx < numOfElements; itemIdx++)
                    {
                        System.Xml.XmlElement xmlArrayItemValue =
                            this.ConvertToXmlRepresentation(items[itemIdx], itemsType[itemIdx], itemsType[itemIdx].Name, showDescriptions, showHexValues, xmlRep);
                        xmlArrayValue.AppendChild(xmlArrayItemValue);
                    }
                    return xmlArrayValue;
                }

                // Produces the same output as the array branch. CopyTo fills the object array
                // directly from the collection.
                if (valueType.CheckIfSystemTypeIsCollection())
                {
                    System.Xml.XmlElement xmlArrayValue = xmlRep.CreateElement("Array");
                    if (value == null)
                    {
                        xmlArrayValue.InnerText = "NULL";
                        return xmlArrayValue;
                    }
                    System.Collections.ICollection valueCollection = (System.Collections.ICollection)value;
                    int numOfElements = valueCollection.Count;
                    if (showDescriptions)
                    {
                        // atrybut liczba elementów
                        xmlArrayValue.SetAttribute("NumberOfItems", numOfElements.ToString());

                        // atrybut nazwa
                        if (valueName != null && valueName.ToUpper() != "NULL" && valueName != "")
                        {
                            xmlArrayValue.SetAttribute("Name", valueName);
                        }
                    }

                    object[] items = new object[numOfElements];
                    valueCollection.CopyTo(items, 0);
                    System.Type[] itemsType = items.GetTypeArray();

                    for (int itemIdx = 0; itemIdx < numOfElements; itemIdx++)
                    {
                        System.Xml.XmlElement xmlArrayItemValue =
                            this.ConvertToXmlRepresentation(items[itemIdx], itemsType[itemIdx], itemsType[itemIdx].Name, showDescriptions, showHexValues, xmlRep);
                        xmlArrayValue.AppendChild(xmlArrayItemValue);
                    }
                    return xmlArrayValue;
                }

                // Any other non-interface type becomes a Structure element with one child per
                // public property. With descriptions, the element carries the field count and the
                // .NET type name.
                if (!valueType.IsInterface)
                {
                    XmlElement xmlStructureValue = xmlRep.CreateElement("Structure");
                    if (value == null)
                    {
                        xmlStructureValue.InnerText = "NULL";
                        return xmlStructureValue;
                    }
                    PropertyInfo[] properties = valueType.GetProperties();
                    int numOfElements = properties.Length;
                    if (showDescriptions)
                    {
                        // atrybut liczba elementów
                        xmlStructureValue.SetAttribute("NumberOfFields", numOfElements.ToString());

                        // atrybut nazwa
                        xmlStructureValue.SetAttribute("Name", valueType.Name);
                    }
                    foreach (PropertyInfo property in properties)
                    {
                        // A field holding a value is rendered by its runtime type, so a property
                        // declared as object but holding a byte array becomes an Array. A null
                        // field falls back to the declared property type. The getter runs up to
                        // three times per property.
                        System.Type propType = property.GetValue(value, null) == null ? property.PropertyType : property.GetValue(value, null).GetType();
                        XmlElement xmlStructureFieldValue =
                            this.ConvertToXmlRepresentation(property.GetValue(value, null), propType, property.Name, showDescriptions, showHexValues, xmlRep);
                        // A null child, as returned for interface types, is replaced here by a
                        // NullValue element, so every property still appears.
                        if (xmlStructureFieldValue == null)
                        {
                            xmlStructureFieldValue = xmlRep.CreateElement("NullValue");
                            xmlStructureFieldValue.InnerText = "NULL";
                        }
                        // The field name set here overwrites any Name set by the recursive call.
                        // It is also applied to branches that would otherwise leave the name out.
                        if (showDescriptions)
                        {
                            // atrybut nazwa pola struktury
                            xmlStructureFieldValue.SetAttribute("Name", property.Name);
                        }
                        xmlStructureValue.AppendChild(xmlStructureFieldValue);
                    }
                    return xmlStructureValue;
                }

                // Reached only for interface types; callers must handle the null result.
                return null;
            }
            catch (Exception error)
            {
                _logger.Error("CosemClassMember.ConvertToXMLRepresentation - Unsuccessful conversion of attribute value to xml representation.", error);
                throw;
            }
        }

        /// <summary>
        /// Prepares xml representation header
        /// </summary>
        /// <param name="showDescriptions">If true xml helper attributes and values will be added to xml representation</param>
        /// <param name="showClassNode">If true xml representation will conatin node CLASS</param>
        /// <returns></returns> 
        protected System.Xml.XmlDocument CreateXmlRepresentationHeader(bool showDescriptions, bool showClassNode)
        {
            // There are two layouts. With showClassNode, the member element goes under the Class
            // node of the owning class's header document. Otherwise, the member element becomes
            // the document root.
            try
            {
                System.Xml.XmlDocument xmlRep;
                if (showClassNode)
                {
                    xmlRep = IC.CreateXmlRepresentationHeader(showDescriptions);

                    // The member node is created by xmlRep itself so it can be appended to that
                    // document. A node owned by another XmlDocument can't be inserted without
                    // importing it.
                    System.Xml.XmlNode xmlMemberNode = CreateMemberNode(showDescriptions, xmlRep);

                    string classNodeXPath = "//Class";
                    System.Xml.XmlNode xmlClassNode = xmlRep.SelectSingleNode(classNodeXPath);
                    if (xmlClassNode == null)
                    {
                        throw new System.Exception($"Nieprawidłowa reprezentacja xml. Brak węzła {classNodeXPath}.");
                    }
                    xmlClassNode.AppendChild(xmlMemberNode);
                }
                else
                {
                    xmlRep = new System.Xml.XmlDocument();
                    System.Xml.XmlNode xmlMemberNode = CreateMemberNode(showDescriptions, xmlRep);
                    xmlRep.AppendChild(xmlMemberNode);
                }
                return xmlRep;
            }
            catch (Exception error)
            {
                _logger.Error("CosemClassMember.CreateXmlRepresentationHeader - Unsuccessful preparing of header for xml representation.", error);
                throw;
            }
        }

        /// <summary>
        /// Prepares xml representation of not defined attribute value.
        /// Note! This value is NullValue
        /// </summary>
        /// <param name="showDescriptions">If true xml helper attributes and values will be added to xml representation</param>
        /// <param name="showClassNode">If true xml representation will conatin node CLASS</param>
        /// <returns></returns>
        protected System.Xml.XmlDocument XmlRepresentationOfNullValue(bool showDescriptions, bool showHexValues, bool showClassNode)
        {
            // Builds the same header as ConvertToXMLRepresentation but always appends a NullValue
            // element. It looks up only an Attribute node, so it works only for members whose
            // MemberType is ATTRIBUTE.
            try
            {
                System.Xml.XmlDocument xmlRepresentation = CreateXmlRepresentationHeader(showDescriptions, showClassNode);
                XmlElement xmlAttribute = (XmlElement)xmlRepresentation.SelectSingleNode("//Attribute");

                if (xmlAttribute == null)
                {
                    throw new Exception(string.Format(Messages.msgNoXmlNode, "//Attribute"));
                }

                XmlElement xmlNullValue = xmlRepresentation.CreateElement("NullValue");
                xmlNullValue.InnerText = "NULL";
                xmlAttribute.AppendChild(xmlNullValue);

                if (showHexValues)
                {
                    XmlElement xmlAttributeValueHex = xmlRepresentation.CreateElement("HexValue");
                    // The hex text is a fixed 00 rather than an encoding of Value.
                    xmlAttributeValueHex.InnerText = "00";
                    xmlAttribute.AppendChild(xmlAttributeValueHex);
                }
                return xmlRepresentation;
            }
            catch (Exception error)
            {
                _logger.Error("ProfileBufferAttribute.XmlRepresentationOfNullValue - Unsuccessful preparing of xml representation of null attribute value.", error);
                throw;
            }
        }

        /// <summary>
        /// Creates member node for xml representation
        /// Node will contain attributes like: InterfaceClass, Description etc.
        /// </summary>
        /// <param name="showDescriptions">If true xml helper attributes and values will be added to xml representation</param>
        /// <param name="xmlRepresentation">Xml document of xml representation of member</param>
        /// <returns></returns>
        protected System.Xml.XmlNode CreateMemberNode(bool showDescriptions, System.Xml.XmlDocument xmlRepresentation)
        {
            try
            {
                // Any MemberType other than ATTRIBUTE produces a Method element.
                bool isAttribute = MemberType == CosemMemberType.ATTRIBUTE;
                XmlElement xmlMember = xmlRepresentation.CreateElement(isAttribute ? "Attribute" : "Method");

                // Id is always written, so even a minimal document identifies the member. Name,
                // description and COSEM type name are added only with descriptions.
                xmlMember.SetAttribute("Id", Id.ToString());
                if (showDescriptions)
                {
                    xmlMember.SetAttribute("Name", Name);
                    xmlMember.SetAttribute("Description", Description);
                    xmlMember.SetAttribute("Type", ValueCosemType.ToString());
                }
                return xmlMember;
            }
            catch (Exception error)
            {
                _logger.Error("CosemClassMember.CreateMemberNode - Unsuccessful preparing of member node for xml representation.", error);
                throw;
            }
        }

        #endregion XmlRepresentation



        #region DlmsRepresentation

        /// <summary>
        /// Method converts the member value to A-XDR form
        /// </summary>
        /// <returns></returns>
        public virtual byte[] ConvertToDLMSRepresentation()
        {
            // Encodes with the declared COSEM type and .NET type. ConvertToXMLRepresentation and
            // Clone both rely on this encoding.
            return CosemDataTypesConverter.ConvertToDLMSRepresentation(Value, ValueCosemType, ValueType);
        }

        #endregion DlmsRepresentation

        /// <summary>
        /// Sets member value
        /// </summary>
        /// <param name="memberValue"></param>
        public virtual void SetValue(object memberValue)
        {
            try
            {
                // Only an exact runtime type match is accepted, so a subclass of ValueType, or an
                // int given where a uint is declared, is rejected. Null is always accepted and
                // clears the value.
                if (memberValue == null || memberValue.GetType() == this.ValueType)
                {
                    this.Value = memberValue;
                }
                else
                {
                    // The exception is tagged ATTRIBUTE; CosemClassMethod overrides SetValue to
                    // tag METHOD instead.
                    throw new WrongMemberTypeException(CosemMemberType.ATTRIBUTE, this.ValueType);
                }
            }
            catch (Exception error)
            {
                // The rejected value's text is added to the log entry, then the original exception
                // is rethrown unchanged.
                string valStr = memberValue == null ? "null" : memberValue.ToString();
                string addInfo = $"Wrong value: {valStr}.";
                _logger.Error("CosemClassMember.SetValue - Unsuccessful attribute value setting. " + addInfo, error);
                throw;
            }
        }

        /// <summary>
        /// Porównuje dwa atrybuty na podstawie reprezentacji textowej.
        /// Uwaga! Nie trzeba porównywać szczegółowo atrybutów o identycznej reprezentacji string.
        /// Rozkodowaniem stringów zajmuje się metoda ConvertToStringRepresentation.
        /// </summary>
        /// <param name="comparedMember"></param>
        /// <returns></returns>
        public bool Equals(CosemClassMember comparedMember)
        {
            // Compares values only, through their text renderings. Ids, names and owning classes
            // are ignored, and values with the same text compare equal, such as int 5 and uint 5,
            // or an enum and its number. A null argument or any rendering error gives false, never
            // an exception. This is an overload, so object.Equals(object) is left as inherited.
            if (comparedMember == null)
            {
                return false;
            }

            try
            {
                string attrMember1StringRep = ConvertToStringRepresentation();
                string attrMember2StringRep = comparedMember.ConvertToStringRepresentation();

                if (attrMember1StringRep != attrMember2StringRep)
                {
                    return false;
                }
                return true;
            }
            catch (Exception error)
            {
                _logger.Error("CosemClassMember.Equals - Error occurred during comparing two members (attributes or methods) values.", error);
                return false;
            }
        }

        /// <summary>
        /// Creates identical copy of CosemClassMember object( method or attribute)
        /// </summary>
        /// <returns></returns>
        public CosemClassMember Clone()
        {
            // Rebuilds an owning class through the factory from the class id, version and a cloned
            // logical name. It then sets that class's short name and description and a clone of
            // the access rights, so the clone has its own class object.
            CosemClass cosemClass = CosemClassFactory.CreateCosemClass(this.IC.ClassId, this.IC.ClassVersion, this.IC.LogicalName.Clone());
            cosemClass.ShortName = this.IC.ShortName;
            cosemClass.Description = this.IC.Description;
            cosemClass.AccessRights = this.IC.AccessRights.Clone();

            CosemClassMember clonedMember = null;
            if (this.MemberType == CosemMemberType.ATTRIBUTE)
            {
                // The member is picked from the new class by Id. Its name, description and types
                // therefore come from the factory-built class, not from this object.
                clonedMember = cosemClass.GetAttributeById(this.Id);
            }
            else
            {
                clonedMember = cosemClass.GetMethodById(this.Id);
            }

            // The value is transferred by encoding it to A-XDR and decoding it into the new
            // member, so the clone holds a freshly decoded value. A value that can't be encoded or
            // decoded makes Clone throw.
            clonedMember.SetValueFromDLMSRepresentation(this.ConvertToDLMSRepresentation());
            return clonedMember;
        }

        #endregion Common Methods

        #region XmlConversions

        /// <summary>
        /// Setts the attribute value from xml string
        /// </summary>
        /// <param name="xmlAttrValue">XmlDocument</param>
        public abstract void SetValueFromXMLRepresentation(XmlDocument xmlAttrValue);

        /// <summary>
        /// Setts the attribute value from xml string
        /// </summary>
        /// <param name="memberNode">XmlNode</param>
        /// <seealso cref="System.Xml.XmlDocument.SelectSingleNode"/>
        public abstract void SetValueFromXMLRepresentation(XmlNode memberNode);

        #endregion XmlConversions

        #region StringConversions

        /// <summary>
        /// Sets the attribute value from string with specified separator
        /// Sample string: "VALUE_1,VALUE_2"  for structures or "VALUE_1,VALUE_2,VALUE_3"  for arrays
        /// OctetString sample: {1,2,3,4,5,6}
        /// </summary>
        /// <param name="strAttrValue">Text representation of attribute.</param>
        public abstract void SetValueFromStringRepresentation(string strAttrValue);

        #endregion StringConversions

        #region DLMSConversions

        /// <summary>
        /// Setts the attribute value from DLMS representation
        /// </summary>
        /// <param name="dlmsValue">A-XDR array</param>
        public abstract void SetValueFromDLMSRepresentation(byte[] dlmsMemberValue);

        #endregion DLMSConversions

        #region Private fields

        /// <summary>
        /// One logger is shared by all instances; CosemClassMethod has its own.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CosemClassMember));

        #endregion Private fields
    }
}
