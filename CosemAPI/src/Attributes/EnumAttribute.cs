using ElneLio;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using CosemDlmsUtilities.Exceptions;
using log4net;
using System;
using System.Xml;
using Messages = CosemAPI.Properties.Messages;

namespace CosemAPI.Attributes
{
    /// <summary>
    ///     Provides access to and setup of the value of the attribute
    ///     that represents an enumerated data member.
    /// </summary>
    public sealed class EnumAttribute : CosemClassAttribute
    {
        /// <summary>
        ///     Initializes a new instance of <see cref="CosemAPI.Attributes.EnumAttribute" />
        ///     representing an enumerated data member within the attribute data list.
        /// </summary>
        /// <param name="name">COSEM attribute name.</param>
        /// <param name="id">COSEM attribute identifier.</param>
        /// <param name="description">COSEM attribute description.</param>
        /// <param name="type">Specific type that is derived from <see cref="System.Byte" /> primitive type,
        ///     which can be stored in attribute value and used within the COSEM application.</param>
        /// <param name="ic">COSEM interface class that contains attribute.</param>
        /// <exception cref="CosemDlmsUtilities.Exceptions.WrongMemberTypeException">
        ///     <paramref name="type" /> is not an enumerated type.
        /// </exception>
        public EnumAttribute(string name, uint id, string description,
            Type type, CosemClass ic) : base(name, id, description, CosemDataTypes.Types.ENUM, type, ic)
        {
            // The first value that EnumHelper returns for the type becomes the initial value, so a
            // freshly built enum attribute is never null. A non-enum type is rejected before any
            // value is stored.
            if (type.IsEnum)
                Value = EnumHelper.GetValues(type)[0];
            else
                throw new WrongMemberTypeException(CosemMemberType.ATTRIBUTE, Messages.msgIsNotEnumType);
        }

        /// <summary>
        ///     Sets the value of the attribute.
        /// </summary>
        /// <param name="objAttrValue">Enumerated attribute value derived from <see cref="System.Byte" />
        ///     primitive type.<para />
        ///     No date check if objAttrValue is valid.</param>
        public override void SetValue(object objAttrValue)
        {
            try
            {
                if (objAttrValue == null)
                    Value = null;
                else
                    try
                    {
                        // Types are compared by simple name, not by identity, so a same-named enum
                        // from another namespace is stored as it is. Any other type goes through
                        // its ToString text and must then parse as a byte.
                        if (ValueType.Name == objAttrValue.GetType().Name)
                            Value = objAttrValue;
                        else
                        {
                            // An enum value of a different enum type gives its member name from
                            // ToString, which Convert.ToByte rejects. Only a numeric text or a
                            // boxed number gets through this path.
                            var strAttrValue = objAttrValue.ToString();
                            SetValueFromStringRepresentation(strAttrValue);
                        }
                    }
                    catch (Exception)
                    {
                        // Every inner failure is rethrown as a type mismatch, so a bad string and
                        // a wrong type both surface as WrongMemberTypeException.
                        throw new WrongMemberTypeException(CosemMemberType.ATTRIBUTE, ValueType);
                    }
            }
            catch (Exception ex)
            {
                // Both the wrapped exceptions and the outer ones reach this handler, so every
                // failure is logged once here and then rethrown unchanged.
                var objAttrValueInfo = objAttrValue == null ? "null" : objAttrValue.ToString();
                var msgExceptionInfo = string.Format("Wrong value: {0}.", objAttrValueInfo);
                _logger.Error("EnumAttribute.SetValue - Unsuccessful attribute value setting. " + msgExceptionInfo,
                    ex);
                throw;
            }
        }

        /// <summary>
        ///     Sets the value of the attribute.
        /// </summary>
        /// <param name="strAttrValue">Textual representation of the Enumerated attribute value.<para />
        ///     No date check if strAttrValue is valid.</param>
        public override void SetValueFromStringRepresentation(string strAttrValue)
        {
            try
            {
                // The NULL check ignores case, so "null" and "Null" also clear the value.
                if (strAttrValue == null || strAttrValue.ToUpper() == "NULL")
                    Value = null;
                else
                    try
                    {
                        // The text must fit in 0..255. For example "300" overflows and "-1" fails,
                        // and both become WrongValueRepresentationException.
                        var tempByte = Convert.ToByte(strAttrValue);
                        var enumOk = Enum.IsDefined(ValueType, tempByte);
                        // A byte not defined in the enum is still accepted and stored as a raw
                        // byte. Value can therefore hold either the enum type or System.Byte, and
                        // readers must handle both.
                        Value = enumOk ? Enum.ToObject(ValueType, tempByte) : tempByte;
                    }
                    catch (Exception ex)
                    {
                        var objAttrValueInfo = strAttrValue;
                        throw new WrongValueRepresentationException(
                            Messages.msgWrongStringRepresentation, objAttrValueInfo, ex);
                    }
            }
            catch (Exception ex)
            {
                var objAttrValueInfo = strAttrValue ?? "null";
                var msgExceptionInfo = string.Format("Textual representation: {0}.", objAttrValueInfo);
                _logger.Error(
                    "EnumAttribute.SetValueFromStringRepresentation - Unsuccessful attribute value setting. " +
                    msgExceptionInfo, ex);
                throw;
            }
        }

        /// <summary>
        ///     Sets the value of the attribute.
        /// </summary>
        /// <param name="xmlAttrValue">Xml representation of the Enumerated attribute value.<para />
        ///     No date check if xmlAttrValue is valid.</param>
        /// <exception cref="CosemDlmsUtilities.Exceptions.WrongValueRepresentationException">
        ///     The value cannot be converted to the Xml representation of the Enumerated attribute value.
        /// </exception>
        public override void SetValueFromXMLRepresentation(XmlDocument xmlAttrValue)
        {
            try
            {
                if (xmlAttrValue == null)
                {
                    Value = null;
                    return;
                }
                try
                {
                    // Only the first Attribute element anywhere in the document is used. If there
                    // is none, the null node is passed on and handled as a null value.
                    var xmlNode = xmlAttrValue.SelectSingleNode("//Attribute");
                    SetValueFromXMLRepresentation(xmlNode);
                }
                catch (WrongValueRepresentationException)
                {
                    // This lets a representation error from the node overload keep its own message
                    // instead of being wrapped a second time.
                    throw;
                }
                catch (Exception ex)
                {
                    var objAttrValueInfo = xmlAttrValue.InnerXml;
                    throw new WrongValueRepresentationException(Messages.msgWrongXmlRepresentation, objAttrValueInfo,
                        ex);
                }
            }
            catch (Exception ex)
            {
                var objAttrValueInfo = xmlAttrValue == null ? "null" : xmlAttrValue.InnerXml;
                var msgExceptionInfo = string.Format("Xml representation: {0}.", objAttrValueInfo);
                _logger.Error("EnumAttribute.SetValueFromXMLRepresentation - Unsuccessful attribute value setting. " +
                              msgExceptionInfo, ex);
                throw;
            }
        }

        /// <summary>
        ///     Sets the value of the attribute.
        /// </summary>
        /// <param name="attributeNode">Nornelin specific Xml node representation of the Enumerated attribute value.<para />
        ///     No date check if attributeNode is valid.</param>
        /// <exception cref="CosemDlmsUtilities.Exceptions.WrongValueRepresentationException">
        ///     The value cannot be converted to the Nornelin specific Xml node
        ///     representation of the Enumerated attribute value.
        /// </exception>
        public override void SetValueFromXMLRepresentation(XmlNode attributeNode)
        {
            try
            {
                // The NULL00 marker is treated like NULL. The match is on the whole InnerText, so
                // a NULL marker in a child node also clears the value.
                if (attributeNode == null || attributeNode.InnerText.ToUpper() == "NULL" ||
                    attributeNode.InnerText.ToUpper() == "NULL00")
                    Value = null;
                else
                    try
                    {
                        // Only the text of the first child is read. Without a child this throws
                        // NullReferenceException, which is then wrapped as an XML representation
                        // error.
                        var tempNode = attributeNode.FirstChild;
                        SetValueFromStringRepresentation(tempNode.InnerText);
                    }
                    catch (Exception ex)
                    {
                        var objAttrValueInfo = attributeNode.InnerXml;
                        throw new WrongValueRepresentationException(Messages.msgWrongXmlRepresentation,
                            objAttrValueInfo, ex);
                    }
            }
            catch (Exception ex)
            {
                var objAttrValueInfo = attributeNode == null ? "null" : attributeNode.InnerXml;
                var msgExceptionInfo = string.Format("Xml representation: {0}.", objAttrValueInfo);
                _logger.Error("EnumAttribute.SetValueFromXMLRepresentation - Unsuccessful attribute value setting. " +
                              msgExceptionInfo, ex);
                throw;
            }
        }

        /// <summary>
        ///     Sets the value of the attribute.
        /// </summary>
        /// <param name="dlmsAttrValue">Enumerated attribute value stored in the array of bytes.<para />
        ///     No date check if dlmsAttrValue is valid.</param>
        /// <exception cref="CosemDlmsUtilities.Exceptions.WrongValueRepresentationException">
        ///     The value cannot be converted to the binary array representation of the Enumerated attribute value.
        /// </exception>
        public override void SetValueFromDLMSRepresentation(byte[] dlmsAttrValue)
        {
            try
            {
                // A leading type byte of zero, or an empty array, clears the value, so the rest of
                // the array is never checked in that case.
                if (dlmsAttrValue == null || dlmsAttrValue.Length == 0 || dlmsAttrValue[0] == 0)
                    Value = null;
                else
                    try
                    {
                        var index = 0;
                        // The first byte is the type tag and the second is the enum value. For
                        // example the bytes 16 03 give the value 3 when 16 is the Enum tag. A
                        // one-byte array fails at the value read and is wrapped below.
                        var cosemType = (CosemDataTypes.Types)dlmsAttrValue[index++];
                        if (cosemType != CosemDataTypes.Types.ENUM)
                            throw new Exception(Messages.msgWrongDataType + " " + string.Format(
                                Messages.msgExpectedVsReceived,
                                CosemDataTypes.Types.ENUM, cosemType));

                        // Any bytes after the value are ignored.
                        var tempByte = dlmsAttrValue[index];
                        // Passing the value through its text reuses the check for defined enum
                        // members.
                        SetValueFromStringRepresentation(tempByte.ToString());
                    }
                    catch (Exception ex)
                    {
                        // The input bytes go into the message as hex with no separators. For
                        // example { 0x16, 0x03 } becomes "1603".
                        var objAttrValueInfo = BitConverter.ToString(dlmsAttrValue).Replace("-", "");
                        throw new WrongValueRepresentationException(Messages.msgWrongBinaryRepresentation,
                            objAttrValueInfo, ex);
                    }
            }
            catch (Exception ex)
            {
                var objAttrValueInfo = dlmsAttrValue == null ? "null" : BitConverter.ToString(dlmsAttrValue).Replace("-", "");
                var msgExceptionInfo = string.Format("Binary representation: {0}.", objAttrValueInfo);
                _logger.Error(
                    "EnumAttribute.SetValueFromDLMSRepresentation - Unsuccessful attribute value setting. " +
                    msgExceptionInfo, ex);
                throw;
            }
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(EnumAttribute));
    }
}
