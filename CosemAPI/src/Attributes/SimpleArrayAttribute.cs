/*
 * Holds a COSEM array attribute whose entries all share one simple type, and fills its Value from
 * text, XML or DLMS-encoded bytes. Each setter treats null or a NULL marker as no value. Otherwise
 * it builds a List<object> by converting every entry with CosemDataTypesConverter, using the two
 * entry types fixed in the constructor. The XmlDocument setter finds the Attribute element and
 * hands it to the XmlNode setter. Every setter wraps parse failures in
 * WrongValueRepresentationException, logs the failure together with the input, and rethrows. Value
 * is assigned only after all entries convert, so a failed parse leaves the earlier value in place.
 */
using CosemDlmsUtilities.CosemTypes;
using CosemDlmsUtilities.Exceptions;
using ElneLio;
using CosemDlmsUtilities;
using CosemAPI.Properties;
using System;
using System.Xml;

namespace CosemAPI.Attributes
{
    /// <summary>
    /// Atrybut typu tablica o elementach prostych zgodny z interfejsem ICosemAttribute. Używany na przykład w <see href="A_COSEM_IC_ACTION_SCHEDULE.htm">Action_Schedule</see>.
    /// </summary>
    public sealed class SimpleArrayAttribute : CosemClassAttribute
    {
        /// <summary>
        /// Zadeklarowany typ elementów tablicy.
        /// </summary>
        private readonly Type _entryType;

        /// <summary>
        /// Wewnętrzny typ elementów tablicy w formacie COSEM.
        /// </summary>
        private readonly CosemDataTypes.Types _cosemEntryType;

        /// <summary>
        /// Tworzy tablicę o elementach prostych typu <paramref name="type"/> bez przydzielonej wartości.
        /// </summary>
        /// <param name="name">Nazwa atrybutu.</param>
        /// <param name="id">ID atrybutu.</param>
        /// <param name="description">Opis atrybutu.</param>
        /// <param name="type">Typ atrybutu.</param>
        /// <param name="cosemEntryType">Wewnętrzny typ elementów tablicy w formacie COSEM.</param>
        /// <param name="entryType">Typ elementów tablicy.</param>
        /// <param name="ic">Wskaźnik do klasy COSEM zawierającej atrybut.</param>
        /// <exception cref="WrongMemberTypeException">Gdy <paramref name="cosemEntryType"/> nie jest typem prostym.</exception>
        public SimpleArrayAttribute(string name, uint id, string description, Type type, CosemDataTypes.Types cosemEntryType, Type entryType, CosemClass ic) : base(name, id, description, CosemDataTypes.Types.ARRAY, type, ic)
        {
            // Only simple COSEM entry types are accepted, because every setter converts entries
            // with the simple-type converters; an unsupported entry type therefore fails at
            // construction.
            if (!CosemDataTypes.CheckIfCosemTypeIsSimple(cosemEntryType))
            {
                throw new WrongMemberTypeException(CosemMemberType.METHOD, Messages.msgEntryTypeMustBeSimple);
            }
            // The attribute starts without a value. _entryType is the .NET target of each
            // conversion, and _cosemEntryType is the tag that each DLMS entry must carry.
            Value = null;
            _entryType = entryType;
            _cosemEntryType = cosemEntryType;
        }

        /// <inheritdoc />
        /// <remarks>
        /// Realizacja dla atrybutu, którego wartością jest tablica obiektów prostych.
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

                // This inner handler turns any parse error into a
                // WrongValueRepresentationException that carries the trimmed text. The outer
                // handler then logs it and rethrows with a bare throw, so the stack trace is kept.
                try
                {
                    System.Collections.Generic.List<object> result = new System.Collections.Generic.List<object>();
                    strAttrValue = strAttrValue.Trim();
                    // Brackets, commas and spaces are the separators. Each piece returned by
                    // StringHelper.Split is converted to the entry type and added in order, and a
                    // single piece that fails to convert fails the whole array.
                    var values = StringHelper.Split(strAttrValue, new char[] { '[', ']', ',', ' ' }, true);
                    foreach (string child in values)
                    {
                        object entryValue = CosemDataTypesConverter.ConvertValueFromStringToSimpleType(child, _cosemEntryType, _entryType);
                        result.Add(entryValue);
                    }
                    Value = result;
                }
                catch (Exception exception)
                {
                    string valueToInterpret = strAttrValue;
                    throw new WrongValueRepresentationException(Messages.msgWrongStringRepresentation, valueToInterpret, exception);
                }
            }
            catch (Exception exception)
            {
                // The log line names the method and shows the raw input, with a null input written
                // out as the word null.
                string strAttrValue_string = (strAttrValue != null) ? strAttrValue : "null";
                string exceptionMessage = $"Textual representation: {strAttrValue_string}.";
                _logger.Error($"{nameof(SimpleArrayAttribute)}.{nameof(SetValueFromStringRepresentation)} - Unsuccessful attribute value setting. {exceptionMessage}", exception);
                throw;
            }
        }

        /// <inheritdoc />
        /// <remarks>
        /// Realizacja dla atrybutu, którego wartością jest tablica obiektów prostych.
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
                    // SelectSingleNode with //Attribute takes the first Attribute element anywhere
                    // in the document. If there is none it returns null, and the node overload
                    // then clears the value.
                    XmlNode attributeNode = xmlAttrValue.SelectSingleNode("//Attribute");
                    SetValueFromXMLRepresentation(attributeNode);
                }
                catch (WrongValueRepresentationException)
                {
                    // An error already wrapped by the node overload passes through unchanged so it
                    // is not wrapped twice. It is logged once there and again by the outer handler
                    // here.
                    throw;
                }
                catch (Exception exception)
                {
                    string valueToInterpret = xmlAttrValue.InnerXml;
                    // Any other error, for example one from the XPath lookup, is wrapped with the
                    // whole document's XML as the value to interpret.
                    throw new WrongValueRepresentationException(Messages.msgWrongXmlRepresentation, valueToInterpret, exception);
                }
            }
            catch (Exception exception)
            {
                string xmlAttrValue_string = (xmlAttrValue == null) ? "null" : xmlAttrValue.InnerXml;
                string exceptionMessage = $"Xml representation: {xmlAttrValue_string}.";
                _logger.Error($"{nameof(SimpleArrayAttribute)}.{nameof(SetValueFromXMLRepresentation)} - Unsuccessful attribute value setting. {exceptionMessage}", exception);
                throw;
            }
        }

        /// <inheritdoc />
        /// <remarks>
        /// Realizacja dla atrybutu, którego wartością jest tablica obiektów prostych.
        /// </remarks>
        /// <exception cref="WrongValueRepresentationException">Gdy wynikowa wartość jest nieprawidłowa.</exception>
        public override void SetValueFromXMLRepresentation(XmlNode attributeNode)
        {
            try
            {
                // The Attribute node counts as holding no value when it is missing or its whole
                // text reads NULL or NULL00 in any letter case.
                if (attributeNode == null || attributeNode.InnerText.ToUpper() == "NULL" || attributeNode.InnerText.ToUpper() == "NULL00")
                {
                    Value = null;
                    return;
                }

                // The first child is the array element. Its own text is checked for the same
                // markers before its children are read as entries.
                XmlNode childNode = attributeNode.FirstChild;
                if (childNode == null || childNode.InnerText.ToUpper() == "NULL" || childNode.InnerText.ToUpper() == "NULL00")
                {
                    Value = null;
                    return;
                }

                try
                {
                    System.Collections.Generic.List<object> result = new System.Collections.Generic.List<object>();
                    // Each child of the array element is one entry, converted from its InnerText.
                    // An array element with no children yields an empty list, not null.
                    foreach (XmlNode entryNode in attributeNode.FirstChild.ChildNodes)
                    {
                        object entryValue = CosemDataTypesConverter.ConvertValueFromStringToSimpleType(entryNode.InnerText, _cosemEntryType, _entryType);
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
                _logger.Error($"{nameof(SimpleArrayAttribute)}.{nameof(SetValueFromXMLRepresentation)} - Unsuccessful attribute value setting. {exceptionMessage}", exception);
                throw;
            }
        }

        /// <inheritdoc />
        /// <remarks>
        /// Realizacja dla atrybutu, którego wartością jest tablica obiektów prostych.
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
                    System.Collections.Generic.List<object> result = new System.Collections.Generic.List<object>();
                    int index = 0;
                    // index walks the buffer: byte 0 is the type tag, then GetCosemComplexTypeSize
                    // reads the element count and moves index past it.
                    CosemDataTypes.Types cosemType = (CosemDataTypes.Types)dlmsAttrValue[index++];
                    if (cosemType != CosemDataTypes.Types.ARRAY)
                    {
                        throw new Exception(Messages.msgWrongDataType + " " + string.Format(Messages.msgExpectedVsReceived, CosemDataTypes.Types.ARRAY, cosemType));
                    }
                    ushort arraySize = CosemDataTypesConverter.GetCosemComplexTypeSize(dlmsAttrValue, ref index);
                    // Reading stops after arraySize elements, so any bytes after the last element
                    // are not read. A buffer too short for the declared count fails with an index
                    // error, which is wrapped below.
                    for (int i = 0; i < arraySize; i++)
                    {
                        // Each element starts with its own tag, which must match the COSEM entry
                        // type given to the constructor. The converter then reads the value and
                        // moves index on to the next element's tag.
                        cosemType = (CosemDataTypes.Types)dlmsAttrValue[index++];
                        if (cosemType != _cosemEntryType)
                        {
                            throw new Exception(Messages.msgWrongDataType + " " + string.Format(Messages.msgExpectedVsReceived, _cosemEntryType, cosemType));
                        }

                        object entryValue = CosemDataTypesConverter.ConvertValueFromDlmsToSimpleType(dlmsAttrValue, ref index, _cosemEntryType, _entryType);
                        result.Add(entryValue);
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
                string exceptionMessage = $"Binary representation: {dlmsAttrValue_string}.";
                _logger.Error($"{nameof(SimpleArrayAttribute)}.{nameof(SetValueFromDLMSRepresentation)} - Unsuccessful attribute value setting. " + exceptionMessage, exception);
                throw;
            }
        }

        /// <summary>
        /// One logger is shared by all instances and is used only to record failed setters before
        /// they rethrow.
        /// </summary>
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(SimpleArrayAttribute));
    }
}
