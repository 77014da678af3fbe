/*
 * Holds a COSEM array attribute whose entries are structures, each built as an instance of the
 * entry type through its public constructor that takes string[]. The text, XML and DLMS setters
 * each reduce every entry to an array of field strings and pass it to that constructor. They
 * collect the results in a List<object> and assign it to Value. The XmlDocument setter forwards
 * its Attribute element to the XmlNode setter, and SetValue accepts an already built value.
 * Failures are wrapped in WrongValueRepresentationException, or WrongMemberTypeException for
 * SetValue, then logged with the input and rethrown.
 */
using CosemDlmsUtilities.CosemTypes;
using CosemDlmsUtilities.Exceptions;
using CosemDlmsUtilities;
using CosemAPI.Properties;
using System;
using System.Reflection;
using System.Xml;
using System.Linq;

namespace CosemAPI.Attributes
{
    /// <summary>
    /// Atrybut typu tablica o elementach-strukturach zgodny z interfejsem ICosemAttribute. Używany na przykład w <see href="A_COSEM_IC_ACTION_SCHEDULE.htm">Action_Schedule</see>.
    /// </summary>
    public sealed class StructureArrayAttribute : CosemClassAttribute
    {
        /// <summary>
        /// Typ elementów tablicy.
        /// </summary>
        private readonly Type _entryType;

        /// <summary>
        /// Tworzy tablicę o elementach-strukturach bez przydzielonej wartości.
        /// </summary>
        /// <param name="name">Nazwa atrybutu.</param>
        /// <param name="id">ID atrybutu.</param>
        /// <param name="description">Opis atrybutu.</param>
        /// <param name="type">Typ atrybutu.</param>
        /// <param name="entryType">Typ elementów tablicy.</param>
        /// <param name="ic">Wskaźnik do klasy COSEM zawierającej atrybut.</param>
        public StructureArrayAttribute(string name, uint id, string description, Type type, Type entryType, CosemClass ic) : base(name, id, description, CosemDataTypes.Types.ARRAY, type, ic)
        {
            // The attribute starts without a value. _entryType must offer a public constructor
            // taking string[]; each setter looks it up and fails if it is absent.
            Value = null;

            _entryType = entryType;
        }

        /// <inheritdoc />
        /// <remarks>
        /// Realizacja dla atrybutu, którego wartość jest tablicą złożoną ze struktur.
        /// </remarks>
        /// <exception cref="WrongValueRepresentationException">Gdy wynikowa wartość jest nieprawidłowa.</exception>
        public override void SetValueFromStringRepresentation(string strAttrValue)
        {
            try
            {
                // Null, or the text NULL in any letter case, clears the value instead of parsing.
                if (strAttrValue == null || strAttrValue.ToUpper() == "NULL")
                {
                    Value = null;
                    return;
                }

                try
                {
                    System.Collections.Generic.List<object> result = new System.Collections.Generic.List<object>();
                    // The constructor is looked up by reflection on every call. If it is missing,
                    // an error is raised and wrapped like any other parse failure.
                    ConstructorInfo entryConstructor = _entryType.GetConstructor(new Type[] { typeof(string[]) });
                    if (entryConstructor == null)
                    {
                        throw new Exception($"Wrong definition of {_entryType}. No appropriate constructor.");
                    }
                    strAttrValue = strAttrValue.Trim();
                    // When the text contains "}," Value is cleared before parsing, so for such
                    // input a later failure leaves Value null. For other input, a failure keeps
                    // the earlier value.
                    if (strAttrValue.Contains("},"))
                    {
                        Value = null;
                    }

                    // Worked example: "[{1,2},{3,4}]" splits on [, ] and }, into "{1,2" and
                    // "{3,4}". Each of those then splits on {, } and , into {"1","2"} and
                    // {"3","4"}, which reach the constructor in that order. Spaces are not
                    // removed, so "{1, 2}" gives " 2" as the second field.
                    string[] entries = strAttrValue.Split(new string[] { "[", "]", "}," }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string entry in entries)
                    {
                        string[] values = entry.Split(new string[] { "{", "}", "," }, StringSplitOptions.RemoveEmptyEntries);
                        object entryValue = entryConstructor.Invoke(new object[] { values });
                        result.Add(entryValue);
                    }
                    Value = result;
                }
                catch (Exception exception)
                {
                    string valueToInterpret = strAttrValue;
                    // Any error, including one thrown by the entry constructor, is wrapped with
                    // the trimmed text. The outer handler logs it and rethrows it with its stack
                    // trace intact.
                    throw new WrongValueRepresentationException(Messages.msgWrongStringRepresentation, valueToInterpret, exception);
                }
            }
            catch (Exception exception)
            {
                string strAttrValue_string = (strAttrValue != null) ? strAttrValue : "null";
                string exceptionMessage = $"Textual representation: {strAttrValue_string}.";
                _logger.Error($"{nameof(StructureArrayAttribute)}.{nameof(SetValueFromStringRepresentation)} - Unsuccessful attribute value setting. {exceptionMessage}", exception);
                throw;
            }
        }

        /// <inheritdoc />
        /// <remarks>
        /// Realizacja dla atrybutu, którego wartość jest tablicą złożoną ze struktur.
        /// </remarks>
        /// <exception cref="WrongValueRepresentationException">Gdy wynikowa wartość jest nieprawidłowa.</exception>
        public override void SetValueFromXMLRepresentation(XmlDocument xmlAttrValue)
        {
            try
            {
                // A null document clears the value.
                if (xmlAttrValue == null)
                {
                    Value = null;
                    return;
                }

                try
                {
                    // The first Attribute element anywhere in the document is used. If there is
                    // none, null is passed on and the node overload clears the value.
                    XmlNode attributeNode = xmlAttrValue.SelectSingleNode("//Attribute");
                    SetValueFromXMLRepresentation(attributeNode);
                }
                catch (WrongValueRepresentationException)
                {
                    // An error already wrapped by the node overload passes through unchanged, so
                    // it is logged once there and again by the outer handler here.
                    throw;
                }
                catch (Exception exception)
                {
                    string valueToInterpret = xmlAttrValue.InnerXml;
                    throw new WrongValueRepresentationException(Messages.msgWrongXmlRepresentation, valueToInterpret, exception);
                }
            }
            catch (Exception exception)
            {
                string xmlAttrValue_string = (xmlAttrValue != null) ? xmlAttrValue.InnerXml : "null";
                string exceptionMessage = $"Xml representation: {xmlAttrValue_string}.";
                _logger.Error($"{nameof(StructureArrayAttribute)}.{nameof(SetValueFromXMLRepresentation)} - Unsuccessful attribute value setting. {exceptionMessage}", exception);
                throw;
            }
        }

        /// <inheritdoc />
        /// <remarks>
        /// Realizacja dla atrybutu, którego wartość jest tablicą złożoną ze struktur.
        /// </remarks>
        /// <exception cref="WrongValueRepresentationException">Gdy wynikowa wartość jest nieprawidłowa.</exception>
        public override void SetValueFromXMLRepresentation(XmlNode attributeNode)
        {
            try
            {
                // The node counts as holding no value when it is missing or its whole text reads
                // NULL or NULL00 in any letter case.
                if (attributeNode == null || attributeNode.InnerText.ToUpper() == "NULL" || attributeNode.InnerText.ToUpper() == "NULL00")
                {
                    Value = null;
                    return;
                }
                // The first child is the array element and is checked for the same markers before
                // its entries are read.
                XmlNode childNode = attributeNode.FirstChild;
                if (childNode == null || childNode.InnerText.ToUpper() == "NULL" || childNode.InnerText.ToUpper() == "NULL00")
                {
                    Value = null;
                    return;
                }

                try
                {
                    System.Collections.Generic.List<object> result = new System.Collections.Generic.List<object>();
                    ConstructorInfo entryConstructor = _entryType.GetConstructor(new Type[] { typeof(string[]) });
                    if (entryConstructor == null)
                    {
                        throw new Exception($"Wrong definition of {_entryType}. No appropriate constructor.");
                    }
                    // Entries are the children of the array element, and each entry's own children
                    // give its fields as InnerText strings in document order. The field count is
                    // not checked here, so the constructor receives as many strings as the XML
                    // holds.
                    foreach (XmlNode entryNode in attributeNode.FirstChild.ChildNodes)
                    {
                        System.Collections.Generic.List<string> values = new System.Collections.Generic.List<string>();
                        foreach (XmlNode entryMemberNode in entryNode.ChildNodes)
                        {
                            values.Add(entryMemberNode.InnerText);
                        }
                        object entryValue = entryConstructor.Invoke(new object[] { values.ToArray() });
                        result.Add(entryValue);
                    }
                    Value = result;
                }
                catch (Exception exception)
                {
                    string valueToInterpret = attributeNode.InnerXml;
                    throw new WrongValueRepresentationException(Messages.msgWrongXmlRepresentation, valueToInterpret, exception);
                }
            }
            catch (Exception exception)
            {
                string attributeNode_string = (attributeNode != null) ? attributeNode.InnerXml : "null";
                string exceptionMessage = $"Xml representation: {attributeNode_string}.";
                _logger.Error($"{nameof(StructureArrayAttribute)}.{nameof(SetValueFromXMLRepresentation)} - Unsuccessful attribute value setting. {exceptionMessage}", exception);
                throw;
            }
        }

        /// <inheritdoc />
        /// <remarks>
        /// Realizacja dla atrybutu, którego wartość jest tablicą złożoną ze struktur.
        /// </remarks>
        /// <exception cref="WrongValueRepresentationException">Gdy wynikowa wartość jest nieprawidłowa.</exception>
        public override void SetValueFromDLMSRepresentation(byte[] dlmsAttrValue)
        {
            try
            {
                // A missing or empty buffer, or a first byte of 0, clears the value without
                // decoding.
                if (dlmsAttrValue == null || dlmsAttrValue.Length == 0 || dlmsAttrValue[0] == 0)
                {
                    Value = null;
                    return;
                }

                try
                {
                    // The constructor is looked up before any bytes are decoded, so a bad entry
                    // type fails at once.
                    ConstructorInfo entryConstructor = _entryType.GetConstructor(new Type[] { typeof(string[]) });
                    if (entryConstructor == null)
                    {
                        throw new Exception($"Wrong definition of {_entryType}. No appropriate constructor.");
                    }
                    System.Collections.Generic.List<object> result = new System.Collections.Generic.List<object>();
                    int index = 0;
                    // index walks the buffer: the ARRAY tag, then the element count read by
                    // GetCosemComplexTypeSize, then the elements one after another.
                    CosemDataTypes.Types arrayType = (CosemDataTypes.Types)dlmsAttrValue[index++];
                    if (arrayType != CosemDataTypes.Types.ARRAY)
                    {
                        throw new Exception(Messages.msgWrongDataType + " " + string.Format(Messages.msgExpectedVsReceived, CosemDataTypes.Types.ARRAY, arrayType));
                    }
                    ushort arraySize = CosemDataTypesConverter.GetCosemComplexTypeSize(dlmsAttrValue, ref index);
                    for (int i = 0; i < arraySize; i++)
                    {
                        // Each element must start with the STRUCTURE tag, followed by its own
                        // field count.
                        CosemDataTypes.Types structureType = (CosemDataTypes.Types)dlmsAttrValue[index++];
                        if (structureType != CosemDataTypes.Types.STRUCTURE)
                        {
                            throw new Exception(Messages.msgWrongDataType + " " + string.Format(Messages.msgExpectedVsReceived, CosemDataTypes.Types.STRUCTURE, structureType));
                        }
                        // The field count must equal the number of public properties of the entry
                        // type; for example, two properties require a structure of two fields.
                        // properties[j] supplies the .NET type used to decode field j.
                        PropertyInfo[] properties = _entryType.GetProperties();
                        int numOfFields = properties.Length;
                        ushort structureSize = CosemDataTypesConverter.GetCosemComplexTypeSize(dlmsAttrValue, ref index);
                        if (structureSize != numOfFields)
                        {
                            throw new Exception(Messages.msgWrongNumberOfStructureFields + " " + string.Format(Messages.msgExpectedVsReceived, numOfFields, structureSize));
                        }

                        string[] values = new string[numOfFields];
                        for (int j = 0; j < numOfFields; j++)
                        {
                            // Each field carries its own tag and must be simple. Its value is
                            // decoded to the matching property's type and then turned back into
                            // text with ToString, because the entry constructor takes only
                            // strings.
                            CosemDataTypes.Types fieldType = (CosemDataTypes.Types)dlmsAttrValue[index++];
                            if (CosemDataTypes.CheckIfCosemTypeIsSimple(fieldType))
                            {
                                Type netFiledType = properties[j].PropertyType;
                                object entryValue = CosemDataTypesConverter.ConvertValueFromDlmsToSimpleType(dlmsAttrValue, ref index, fieldType, netFiledType);
                                values[j] = entryValue.ToString();
                            }
                            else
                            {
                                throw new Exception(Messages.msgSimpleDataTypeExpected);
                            }
                        }
                        object entry = entryConstructor.Invoke(new object[] { values });
                        result.Add(entry);
                    }
                    Value = result;
                }
                catch (Exception exception)
                {
                    // The input is reported as hex without dashes; for example, the bytes 0x01
                    // 0x02 become "0102".
                    string valueToInterpret = BitConverter.ToString(dlmsAttrValue).Replace("-", "");
                    throw new WrongValueRepresentationException(Messages.msgWrongBinaryRepresentation, valueToInterpret, exception);
                }
            }
            catch (Exception exception)
            {
                string dlmsAttrValue_string = (dlmsAttrValue != null) ? (BitConverter.ToString(dlmsAttrValue).Replace("-", "")) : "null";
                string exceptionMessage = $"Wrong binary representation: {dlmsAttrValue_string}.";
                _logger.Error($"{nameof(StructureArrayAttribute)}.{nameof(SetValueFromDLMSRepresentation)} - Unsuccessful attribute value setting. " + exceptionMessage, exception);
                throw;
            }
        }

        /// <inheritdoc />
        /// <remarks>
        /// Realizacja dla atrybutu, którego wartość jest tablicą złożoną ze struktur.
        /// </remarks>
        /// <exception cref="WrongMemberTypeException">Gdy <paramref name="objAttrValue"/> nie jest tablicą złożoną ze struktur.</exception>
        public override void SetValue(object objAttrValue)
        {
            try
            {
                // The accepted values are null, an object whose exact runtime type equals the base
                // class's ValueType, or exactly List<object>, which is the form the other setters
                // produce. Types derived from these fail the exact comparison.
                if (objAttrValue == null || objAttrValue.GetType() == ValueType || objAttrValue.GetType() == typeof(System.Collections.Generic.List<object>))
                {
                    Value = objAttrValue;
                }
                else
                {
                    // This exception is caught just below, logged together with the value's
                    // ToString text, and rethrown.
                    throw new WrongMemberTypeException(CosemMemberType.METHOD, ValueType);
                }
            }
            catch (Exception exception)
            {
                string objAttrValue_string = (objAttrValue != null) ? objAttrValue.ToString() : "null";
                string exceptionMessage = $"Wrong value: {objAttrValue_string}.";
                _logger.Error($"{nameof(StructureArrayAttribute)}.{nameof(SetValue)} - Unsuccessful attribute value setting. " + exceptionMessage, exception);
                throw;
            }
        }

        /// <summary>
        /// One logger is shared by all instances and is used only to record failed setters before
        /// they rethrow.
        /// </summary>
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(StructureArrayAttribute));
    }
}
