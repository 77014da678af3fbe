using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CosemAPI.Structures;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;

namespace CosemAPI
{
    #pragma warning disable S1133
    /// <summary>
    /// Public Cosem utilities
    /// </summary>
    public sealed class CosemAPIUtilities
    {
        /// <summary>
        /// explain Data from Get.Response, Set.Request
        /// </summary>
        /// <param name="dataBuffer"> encoded data</param>
        /// <returns> xml containing analyzed representation of data </returns>
        /// <exception cref="Exception"></exception>
        public static XmlDocument ExplainDlmsData(byte[] dataBuffer)
        {
            // Any failure while decoding, including a null or empty buffer, is rethrown as a plain
            // Exception with the original error kept as the inner exception.
            try
            {
                var xmlDoc = new XmlDocument();
                var xmlElement = xmlDoc.CreateElement("data");

                var position = 0;

                // The body runs at least once, so an empty buffer still reaches the decoder; the
                // loop runs to the end of the data.
                do
                {
                    var dlmsDataElement = DecodeTagLengthValue(dataBuffer, ref position, xmlDoc);

                    xmlElement.AppendChild(dlmsDataElement);
                    // The same root element is appended again on every pass; the root stays a
                    // single "data" element.
                    xmlDoc.AppendChild(xmlElement);

                } while (position < dataBuffer.Length);

                return xmlDoc;
            }

            catch (Exception ex)
            {
                throw new Exception("Konwersja nie powiodła się. Nieprawidłowe dane wejściowe.", ex);
            }
        }

        /// <summary>
        /// decode encoded DLMS data - cosem-pdu.[Get, Set.Request]
        /// </summary>
        /// <param name="buffer">encoded data buffer</param>
        /// <param name="actualPosition">position inside data buffer</param>
        /// <param name="xmlDoc">document used to create the elements</param>
        /// <returns>element describing the decoded value, or null when it cannot be decoded</returns>
        internal static XmlElement DecodeTagLengthValue(byte[] buffer, ref int actualPosition, XmlDocument xmlDoc)
        {
            if (actualPosition >= buffer.Length) return null;

            // A copy of the position is used so extracting the raw value bytes does not move the
            // real cursor, which still points at the type tag.
            var oldPosition = actualPosition;
            var valueBytes = CosemDataTypesConverter.ExtractValueBytes(buffer, ref oldPosition);

            // The tag byte is consumed here; every failure path below steps back by one so the
            // caller's position is left on the tag.
            var valueType = (CosemDataTypes.Types)buffer[actualPosition++];
            switch (valueType)
            {
                case CosemDataTypes.Types.STRUCTURE:
                case CosemDataTypes.Types.ARRAY:
                case CosemDataTypes.Types.COMPACT_ARRAY:

                    int valuePosition = actualPosition;
                    // For complex types the value after the tag is the element count, not a byte
                    // length.
                    var numberOfItems = CosemDataTypesConverter.GetCosemComplexTypeSizeSafeVersion(buffer, ref valuePosition);

                    // On a missing count or an overrun, nothing is consumed and null is returned.
                    if (numberOfItems == null || valuePosition > buffer.Length)
                    {
                        actualPosition--;
                        return null;
                    }

                    actualPosition = valuePosition;

                    var structureElement = xmlDoc.CreateElement(valueType.ToString());
                    structureElement.SetAttribute("Fields", numberOfItems.Value.ToString());

                    // Children that fail to decode are skipped, so the "Fields" attribute can be
                    // larger than the number of child elements.
                    for (uint i = 0; i < numberOfItems; i++)
                    {
                        var innerElement = DecodeTagLengthValue(buffer, ref actualPosition, xmlDoc);

                        if (innerElement != null)
                        {
                            structureElement.AppendChild(innerElement);
                        }
                    }

                    return structureElement;
            }



            // Only non-complex types get here, because every complex case above returns.
            switch (valueType)
            {
                case CosemDataTypes.Types.BIT_STRING:
                case CosemDataTypes.Types.OCTET_STRING:
                case CosemDataTypes.Types.VISIBLE_STRING:
                case CosemDataTypes.Types.UTF8_STRING:

                    int lengthPosition = actualPosition;
                    // For strings the encoded size is the byte length; for a bit string it is a
                    // count of bits.
                    ushort? size = CosemDataTypesConverter.GetCosemComplexTypeSizeSafeVersion(buffer, ref lengthPosition);
                    int? length = size;

                    if (valueType == CosemDataTypes.Types.BIT_STRING && length != null)
                    {
                        // Bits are rounded up to whole bytes, so 12 bits gives 2 bytes and
                        // 7 bits gives 1.
                        length = (length.Value + 7) / 8;
                    }

                    // The value must fit entirely within the buffer; for example a length of 5
                    // read at position 10 needs at least 15 bytes.
                    if (length == null || lengthPosition + length > buffer.Length)
                    {
                        actualPosition--;
                        return null;
                    }

                    byte[] elementValue = new byte[length.Value];
                    Array.Copy(buffer, lengthPosition, elementValue, 0, length.Value);

                    actualPosition = lengthPosition + length.Value;

                    var element = xmlDoc.CreateElement(valueType.ToString());
                    element.SetAttribute("Length", length.Value.ToString());
                    element.SetAttribute("HexValue", BitConverter.ToString(elementValue).Replace("-", ""));

                    var value = CosemDataTypesConverter.ConvertFromDlmsToString(valueBytes);
                    element.SetAttribute("Value", value);

                    return element;
                default:
                    try
                    {
                        // Simple types have a fixed size taken from the type alone; types without
                        // a known size throw and fall through to return null.
                        var length1 = CosemDataTypes.GetCosemSimpleTypeSize(valueType);

                        // Running past the end of the buffer leaves the cursor on the tag and
                        // yields null.
                        if (actualPosition + length1 > buffer.Length)
                        {
                            actualPosition--;
                            return null;
                        }

                        byte[] elementValue1 = new byte[length1];
                        Array.Copy(buffer, actualPosition, elementValue1, 0, length1);

                        actualPosition = actualPosition + length1;

                        var element1 = xmlDoc.CreateElement(valueType.ToString());
                        element1.SetAttribute("HexValue", BitConverter.ToString(elementValue1).Replace("-", ""));

                        var value1 = CosemDataTypesConverter.ConvertFromDlmsToString(valueBytes);
                        element1.SetAttribute("Value", value1);

                        return element1;
                    }
                    catch
                    {
                        // ignored
                    }

                    // Here the cursor has already moved past the tag, unlike the other failure
                    // paths.
                    break;
            }

            return null;
        }

        /// <summary>
        /// Сonverts the string representation of complex object value to a list of string representation of object values
        /// </summary>
        /// <param name="strValues"> string representation of complex object value that can contain number of values separated by comma character</param>
        /// <returns> list of string representation of values</returns>
        public static List<string> DecomposeStringToSequenceOfValues(string strValues)
        {
            // Null input gives null, while an empty string gives an empty list.
            if (strValues == null) return null;

            var list = new List<string>();

            if (strValues.Length == 0) return list;

            // A value in braces is kept whole, including nested braces, and counts as one item.
            if (strValues[0] == '{')
            {
                int nestedBraces = 0;
                int i;

                // The scan starts after the opening brace; the depth counter tracks only inner
                // braces, so the first closing brace at depth zero ends the item.
                for (i = 1; i < strValues.Length; i++)
                {
                    if (strValues[i] == '{')
                        nestedBraces++;
                    if (strValues[i] == '}' && nestedBraces == 0)
                        break;
                    if (strValues[i] == '}' && nestedBraces != 0)
                        nestedBraces--;
                }

                // Without a matching closing brace, nothing is added and an empty list is
                // returned.
                if (i < strValues.Length)
                {
                    list.Add(strValues.Substring(0, i + 1));
                    strValues = strValues.Remove(0, i + 1);

                    // Splitting continues only when a comma directly follows the closing brace;
                    // any other trailing text is dropped.
                    if (strValues.Length != 0 && strValues[0] == ',')
                    {
                        strValues = strValues.Remove(0, 1);
                        list.AddRange(DecomposeStringToSequenceOfValues(strValues));
                    }
                }

                return list;
            }

            // Square brackets follow the same rules as braces.
            if (strValues[0] == '[')
            {
                int nestedBracket = 0;
                int i;

                for (i = 1; i < strValues.Length; i++)
                {
                    if (strValues[i] == '[')
                        nestedBracket++;
                    if (strValues[i] == ']' && nestedBracket == 0)
                        break;
                    if (strValues[i] == ']' && nestedBracket != 0)
                        nestedBracket--;
                }

                if (i < strValues.Length)
                {
                    list.Add(strValues.Substring(0, i + 1));
                    strValues = strValues.Remove(0, i + 1);

                    if (strValues.Length != 0 && strValues[0] == ',')
                    {
                        strValues = strValues.Remove(0, 1);
                        list.AddRange(DecomposeStringToSequenceOfValues(strValues));
                    }
                }

                return list;
            }

            // For a plain value, the text up to the first comma is one item. For example, "1,2"
            // gives "1" and "2", and "1," gives "1" and "".
            var index = strValues.IndexOf(",", StringComparison.Ordinal);
            if (index == -1)
            {
                list.Add(strValues);
            }
            else
            {
                list.Add(strValues.Substring(0, index));
                strValues = strValues.Remove(0, index + 1);
                list.AddRange(DecomposeStringToSequenceOfValues(strValues));
            }

            return list;
        }

        /// <summary>
        /// Check capture Object Value
        /// </summary>
        /// <param name="captureObject"> Simplified Capture Object </param>
        /// <returns> method result -  Is scalable </returns>
        public static bool IsScalableValue(SimplifiedCaptureObject captureObject)
        {
            if (captureObject == null) return false;
            var classId = captureObject.ClassId;
            var attributeId = captureObject.AttributeIndex;

            // Only attribute 2 of class ids 3, 4 and 5, and attribute 3 of class id 5, count as
            // scalable.
            return
                (CosemClass.ContainsUnitAndScaler(classId) && attributeId == 2) ||
                (classId == (ushort)CosemClassInformations.CosemClassIds.DemandRegister && attributeId == 3);
        }

        /// <summary>
        /// Check If system type is simple.
        /// </summary>
        /// <param name="valueSystemType">  system Type</param>
        /// <returns></returns>
        public static bool CheckIfSystemTypeIsSimple(Type valueSystemType)
        {
            return IsSimple(valueSystemType);
        }

        /// <summary>
        /// Check if system type is supported as CosemValue.
        /// </summary>
        /// <param name="valueSystemType"> system Type</param>
        /// <returns></returns>
        private static bool IsSimple(Type valueSystemType)
        {
            // Every primitive type counts as simple, and so does System.Object itself.
            if (valueSystemType.IsPrimitive)
                return true;
            if (valueSystemType == typeof(OctetString))
                return true;
            if (valueSystemType == typeof(BitString))
                return true;
            if (valueSystemType == typeof(VisibleString))
            {
                return true;
            }

            if (valueSystemType == typeof(Utf8String))
            {
                return true;
            }

            if (valueSystemType == typeof(DateTimeType))
            {
                return true;
            }

            if (valueSystemType == typeof(Date))
            {
                return true;
            }

            if (valueSystemType == typeof(Time))
            {
                return true;
            }
            if (valueSystemType == typeof(CosemObisCode))
            {
                return true;
            }
            if (valueSystemType == typeof(MACAddress))
            {
                return true;
            }
            if (valueSystemType == typeof(IPv4Address))
            {
                return true;
            }
            if (valueSystemType == typeof(IPv6Address))
            {
                return true;
            }
            if (valueSystemType == typeof(Object))
                return true;
            return false;
        }

        /// <summary>
        /// Get Cosem class attribute via exclude attributeName item.
        /// </summary>
        /// <param name="excludedAttributeName"> excluded attribute name</param>
        /// <param name="cosemClasses"> Cosem class list</param>
        /// <returns></returns>
        public static List<CosemClassAttribute> GetCosemObjectsAttributes(string excludedAttributeName,
            List<CosemClass> cosemClasses)
        {
            if (cosemClasses == null || cosemClasses.Count == 0)
            {
                // A null or empty class list gives an empty list rather than null.
                return new List<CosemClassAttribute>();
            }

            var cosemAttributes = new List<CosemClassAttribute>();

            foreach (var cosem in cosemClasses)
            {
                var cosemObjectAttributes = GetCosemObjectAttributes(excludedAttributeName, cosem);
                cosemAttributes.AddRange(cosemObjectAttributes);
            }

            return cosemAttributes;
        }

        /// <summary>
        /// Gets the readable attributes of a cosem class, without the logical name attribute.
        /// </summary>
        /// <param name="excludedAttributeName">attribute name to be excluded from the result</param>
        /// <param name="cosemClass">cosem class whose attributes we are interested in</param>
        /// <returns>list of the readable attributes of the class</returns>
        public static List<CosemClassAttribute> GetCosemObjectAttributes(string excludedAttributeName,
            CosemClass cosemClass)
        {
            // Attribute 1 is never returned.
            var lowest = 2; // because we avoid logical name attribute
            var highest = cosemClass.AttributesCount;
            var cosemAttributes = new List<CosemClassAttribute>();
            for (var attributeId = lowest; attributeId <= highest; attributeId++)
            {
                var attribute = cosemClass.GetAttributeById((uint)attributeId);
                // A null excluded name excludes only attributes whose name is also null.
                if (attribute.Name == excludedAttributeName)
                    continue;
                // Attributes without access rights are kept; only those with rights that deny
                // plain read are removed.
                if (attribute.AccessRights != null && !attribute.IsRead()) continue;
                cosemAttributes.Add(attribute);
            }

            return cosemAttributes;
        }

        /// <summary>
        /// methods for checking access rights
        /// </summary>
        /// <param name="attribute">attribute</param>
        /// <returns></returns>
        public static bool IsWrite(CosemClassAttribute attribute)
        {
            // A missing attribute or missing access rights counts as not writable.
            if (attribute == null)
                return false;
            if (attribute.AccessRights == null)
                return false;
            return attribute.IsWrite() || attribute.IsAuthenticatedWrite();
        }

        /// <summary>
        /// methods for checking access rights
        /// </summary>
        /// <param name="attribute">attribute</param>
        /// <returns></returns>
        public static bool IsRead(CosemClassAttribute attribute)
        {
            // A missing attribute or missing access rights counts as not readable.
            if (attribute == null)
                return false;
            if (attribute.AccessRights == null)
                return false;
            return attribute.IsRead() || attribute.IsAuthenticatedRead();
        }

        /// <summary>
        /// A missing method or missing access rights counts as not allowed. Otherwise either plain
        /// or authenticated permission is enough.
        /// </summary>
        public static bool IsAllowed(CosemClassMethod method)
        {
            if (method == null)
                return false;
            if (method.AccessRights == null)
                return false;
            return method.IsAllowed() || method.IsAuthenticatedAllowed();
        }

        public static bool IsNotAllowed(CosemClassMethod method)
        {
            // This also returns true for a null method or a method without access rights.
            return !IsAllowed(method);
        }

        /// <summary>
        /// Convert sequence of string representation of values to the single string representation of complex object
        /// </summary>
        /// <param name="values">sequence of string representation of values</param>
        /// <returns>string representation of complex object</returns>
        public static string ArraySequenceOfValuesToString(List<string> values)
        {
            // Null gives an empty string, while an empty list gives "[]".
            if (values == null) return "";

            // Values are joined as they are, so any commas or brackets inside them are not
            // escaped.
            var valuesStr = string.Join(",", values);
            return "[" + valuesStr + "]";
        }
    }
    #pragma warning restore S1133
}
