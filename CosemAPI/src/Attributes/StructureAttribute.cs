using System;
using System.Xml;
using ElneLio;
using CosemDlmsUtilities.CosemTypes;
using CosemDlmsUtilities.Exceptions;
using log4net;
using Type = CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types;

namespace CosemAPI.Attributes;

public sealed class StructureAttribute : CosemClassAttribute
{
    public StructureAttribute(string name, uint id, string description, System.Type valueType, CosemClass IC) :
        base(name, id, description, Type.STRUCTURE, valueType, IC)
    {
        // The value stays null until one of the SetValueFrom methods sets it.
        Value = null;
    }

    public override void SetValueFromStringRepresentation(string? strAttrValue)
    {
        try
        {
            // The comparison uses ToUpper, so "null", "Null" and "NULL" all clear the value.
            if (strAttrValue is null || strAttrValue.ToUpper() == "NULL")
            {
                // for atributes with type CHOICE value can be set to null
                Value = null;

                return;
            }

            try
            {
                // value of structure is simple separated by \", and enclosed in curly brackets (Example: {long-unsigned, long-unsigned})
                var strFields = StringHelper.Split(strAttrValue, new[] { '{', '}', ',' }, true);

                // trim starting and trailing spaces
                for (var i = 0; i < strFields.Length; i++)
                {
                    // Only the outer whitespace of each field is removed, so "{ 1, 2 }" gives "1"
                    // and "2".
                    strFields[i] = strFields[i].TrimStart();
                    strFields[i] = strFields[i].TrimEnd();
                }

                // every Cosem structure ValueType must have the consturctor, which will take the array of simple fields of the structure, and create instance of the structure.
                var constructor = ValueType.GetConstructor(new[] { typeof(string[]) });
                if (constructor is null)
                    throw new Exception(string.Format("Wrong definition of {0}. No appropriate constructor.",
                        ValueType));

                Value = constructor.Invoke(new object[] { strFields });
            }
            catch (Exception ex)
            {
                string strRepres = strAttrValue;
                throw new WrongValueRepresentationException(Properties.Messages.msgWrongStringRepresentation, strRepres,
                    ex);
            }
        }
        catch (Exception ex)
        {
            string strRepres = strAttrValue is null ? "null" : strAttrValue;
            string msg = $"Wrong textual representation: {strRepres}.";
            _logger.Error("StructureAttribute.SetValueFromStringRepresentation - Unsuccessful attribute value setting. " + msg, ex);

            throw;
        }
    }

    public override void SetValueFromXMLRepresentation(XmlDocument? xmlAttrValue)
    {
        try
        {
            if (xmlAttrValue is null)
            {
                // for atributes with type CHOICE value can be set to null
                Value = null;

                return;
            }

            try
            {
                // This takes the first Attribute element at any depth. If there is none, null is
                // passed on, and the XmlNode overload treats that as no value rather than as an
                // error.
                XmlNode attrNode = xmlAttrValue.SelectSingleNode("//Attribute");
                SetValueFromXMLRepresentation(attrNode);
            }
            catch (WrongValueRepresentationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                string xmlRepres = xmlAttrValue.InnerXml;
                throw new WrongValueRepresentationException(Properties.Messages.msgWrongXmlRepresentation, xmlRepres, ex);
            }
        }
        catch (Exception ex)
        {
            string xmlRepres = xmlAttrValue is null ? "null" : xmlAttrValue.InnerXml;
            string msg = $"Wrong xml representation: {xmlRepres}.";
            _logger.Error("StructureAttribute.SetValueFromXMLRepresentation - Unsuccessful attribute value setting. " + msg, ex);

            throw;
        }
    }

    public override void SetValueFromXMLRepresentation(XmlNode? attributeNode)
    {
        try
        {
            // Both "NULL" and "NULL00" are compared without regard to case. They count as null
            // either on the attribute node itself or on its first child.
            if (attributeNode is null || attributeNode.InnerText.ToUpper() == "NULL" || attributeNode.InnerText.ToUpper() == "NULL00")
            {
                // null attribute value is set as "NULL00" or "NULL"
                Value = null;

                return;
            }

            XmlNode? valueNode = attributeNode.FirstChild;
            if (valueNode is null || valueNode.InnerText.ToUpper() == "NULL" || valueNode.InnerText.ToUpper() == "NULL00")
            {
                // null attribute value is set as "NULL00" or "NULL"
                Value = null;

                return;
            }

            try
            {
                // attribute with type Structure
                XmlNodeList fieldNodesList = attributeNode.FirstChild.ChildNodes;


                // value of structure is simple separated by \", and enclosed in curly brackets (Example: {long-unsigned, long-unsigned})
                int i = 0;
                string[] strFields = new string[fieldNodesList.Count];

                foreach (XmlNode fieldNode in fieldNodesList)
                {
                    strFields[i++] = fieldNode.InnerText;
                }

                // every Cosem structure ValueType must have the consturctor, which will take the array of simple fields of the structure, and create instance of the structure.
                var constructor = ValueType.GetConstructor(new[] { typeof(string[]) });
                if (constructor is null)
                    throw new Exception(string.Format("Wrong definition of {0}. No appropriate constructor.", ValueType));

                Value = constructor.Invoke(new object[] { strFields });
            }
            catch (Exception ex)
            {
                string xmlRepres = attributeNode.InnerXml;
                throw new WrongValueRepresentationException(Properties.Messages.msgWrongXmlRepresentation, xmlRepres, ex);
            }
        }
        catch (Exception ex)
        {
            string xmlRepres = attributeNode == null ? "null" : attributeNode.InnerXml;
            string msg = $"Wrong xml representation: {xmlRepres}.";
            _logger.Error("StructureAttribute.SetValueFromXMLRepresentation - Unsuccessful attribute value setting. " + msg, ex);

            throw;
        }
    }

    public override void SetValueFromDLMSRepresentation(byte[]? dlmsAttrValue)
    {
        try
        {
            // A first byte of 0x0 is the NULL-DATA tag, so the whole attribute is taken as no
            // value, whatever bytes follow.
            if (dlmsAttrValue is null || dlmsAttrValue.Length == 0 || dlmsAttrValue[0] == 0x0)
            {
                // data must not be null (this also means an attribute with type CHOICE; attribute value is "NULL-DATA" [0x0])
                Value = null;

                return;
            }

            // try to read byte array - catches any kind of wrong data
            int readIndex = 0;
            try
            {
                // The first byte is the type tag and must be the structure tag. readIndex then
                // points at the length encoding read by GetCosemComplexTypeSize.
                Type cosemType = (Type)dlmsAttrValue[readIndex++];
                if (cosemType != Type.STRUCTURE)
                {
                    throw new Exception($"{Properties.Messages.msgWrongDataType} {string.Format(Properties.Messages.msgExpectedVsReceived, Type.STRUCTURE, cosemType)}");
                }

                var valueTypeProps = ValueType.GetProperties();
                int fieldsExpected = valueTypeProps.Length;

                int fieldsCount = CosemDataTypesConverter.GetCosemComplexTypeSize(dlmsAttrValue, ref readIndex);

                // The count must match the number of public properties of ValueType exactly. A
                // structure with more or fewer fields is rejected here, before any field bytes are
                // read.
                if (fieldsCount != fieldsExpected)
                {
                    throw new Exception($"{Properties.Messages.msgWrongNumberOfStructureFields} {string.Format(Properties.Messages.msgExpectedVsReceived, fieldsExpected, fieldsCount)}");
                }

                string[] strFields = new string[fieldsCount];
                for (int i = 0; i < fieldsCount; i++)
                {
                    cosemType = (Type)dlmsAttrValue[readIndex++];

                    // Only simple types can be fields. A nested structure or array throws, because
                    // its value could not be flattened into one string of the string[] passed to
                    // the constructor.
                    if (CosemDataTypes.CheckIfCosemTypeIsSimple(cosemType))
                    {
                        System.Type valueType = valueTypeProps[i].PropertyType;
                        object simpleValue = CosemDataTypesConverter.ConvertValueFromDlmsToSimpleType(dlmsAttrValue, ref readIndex, cosemType, valueType);
                        // Each decoded value is turned back into text with ToString(), so every
                        // path builds the value through the same string[] constructor. For
                        // example, a long-unsigned value 500 is passed on as "500".
                        strFields[i] = simpleValue.ToString()!;
                    }
                    else
                    {
                        throw new Exception(Properties.Messages.msgSimpleDataTypeExpected);
                    }
                }

                // every Cosem structure ValueType must have the constructor, which will take the array of simple fields of the structure, and create instance of the structure.
                var constructor = ValueType.GetConstructor(new[] { typeof(string[]) });
                if (constructor is null)
                {
                    throw new Exception($"Wrong definition of {ValueType}. No appropriate constructor.");
                }

                Value = constructor.Invoke(new object[] { strFields });

            }
            catch (Exception ex)
            {
                // The whole input is reported as unbroken hex. For example, bytes 02 01 12 give
                // "020112".
                string hexRepres = BitConverter.ToString(dlmsAttrValue).Replace("-", "");
                throw new WrongValueRepresentationException(Properties.Messages.msgWrongBinaryRepresentation, hexRepres, ex);
            }
        }
        catch (Exception ex)
        {
            string hexRepres = dlmsAttrValue == null ? "null" : BitConverter.ToString(dlmsAttrValue).Replace("-", "");
            string msg = $"Wrong binary representation: {hexRepres}.";
            _logger.Error("StructureAttribute.SetValueFromDLMSRepresentation - Unsuccessful attribute value setting. " + msg, ex);

            throw;
        }
    }

    #region Private fields

    private static readonly ILog _logger = LogManager.GetLogger(typeof(StructureAttribute));
    #endregion
}
