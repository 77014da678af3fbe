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
    ///     that represents a simple data member.
    /// </summary>
    public sealed class SimpleAttribute : CosemClassAttribute
    {
        /// <summary>
        ///     Initializes a new instance of <see cref="CosemAPI.Attributes.SimpleAttribute" />
        ///     representing a simple data member within the attribute data list.
        /// </summary>
        /// <param name="name">COSEM attribute name.</param>
        /// <param name="id">COSEM attribute identifier.</param>
        /// <param name="description">COSEM attribute description.</param>
        /// <param name="valueCosemType">The simple data type without additional data linked to it.</param>
        /// <param name="valueType">Specific type that is derived from a <see cref="System.Object" /> type,
        ///     which can be stored within an attribute value.
        ///     Mapping between simple data types and COSEM-specific types is the following:
        ///     <list type="table">
        ///         <item>
        ///             <term>Null</term>
        ///             <description>System.DBNull</description>
        ///         </item>
        ///         <item>
        ///             <term>Boolean</term>
        ///             <description>System.Boolean</description>
        ///         </item>
        ///         <item>
        ///             <term>Int32 | Long | Unsigned | LongUnsigned | Long64 | Long64Unsigned</term>
        ///             <description>System.Numerics.BigInteger</description>
        ///         </item>
        ///         <item>
        ///             <term>BinaryCodedDecimal</term>
        ///             <description>System.Byte[]</description>
        ///         </item>
        ///         <item>
        ///             <term>VisibleString | MyString | Utf8String</term>
        ///             <description>System.String</description>
        ///         </item>
        ///         <item>
        ///             <term>OctetString</term>
        ///             <description>System.Byte[]</description>
        ///         </item>
        ///         <item>
        ///             <term>Date | Time | DateTime</term>
        ///             <description>System.DateTime</description>
        ///         </item>
        ///     </list>
        ///     All other data types are not served by this method, so they should be invoked from the
        ///     derived types of <see cref="CosemAPI.Attributes.ICosemClassAttribute" />. Known types
        ///     are serviced in the way that they store inner data as a pair of variable types. So place
        ///     standard data type in the beginning is a proof of concept only.
        /// </param>
        /// <param name="ic">COSEM interface class that contains attribute.</param>
        /// <exception cref="CosemDlmsUtilities.Exceptions.WrongMemberTypeException">
        ///     <paramref name="valueCosemType" /> is not a simple type.
        /// </exception>
        public SimpleAttribute(string name, uint id, string description,
            CosemDataTypes.Types valueCosemType, Type valueType, CosemClass ic) : base(name, id, description, valueCosemType, valueType, ic)
        {
            // Only simple COSEM types are allowed here. Complex types have their own attribute
            // classes, and such a type throws before any state is set.
            if (CosemDataTypes.CheckIfCosemTypeIsSimple(valueCosemType))
            {
                // The short name is the interface's short name plus 8 for each attribute after the
                // first. For example, with an interface short name of 0x100, attribute 1 gets
                // 0x100 and attribute 3 gets 0x110. The id must be 1 or more: an id of 0 gives a
                // negative offset.
                ShortName = ic.ShortName + ((int)id - 1) * 8;
                // Unlike EnumAttribute, a simple attribute starts out null.
                Value = null;
            }
            else
            {
                throw new WrongMemberTypeException(CosemMemberType.ATTRIBUTE, Messages.msgSimpleDataTypeExpected);
            }
        }

        /// <summary>
        ///     Sets the value of the attribute.
        /// </summary>
        /// <param name="objAttrValue">The value of the attribute that can be converted to
        ///     the simple type associated with the attribute.<para />
        ///     No date check if strAttrValue is valid.</param>
        /// <exception cref="CosemDlmsUtilities.Exceptions.WrongValueRepresentationException">
        ///     The value cannot be converted to the simple type associated with the attribute.
        /// </exception>
        public override void SetValue(object objAttrValue)
        {
            try
            {
                if (objAttrValue == null)
                    Value = null;
                else
                    try
                    {
                        // Only an exact match of the runtime type is stored directly. Subtypes and
                        // other types go through their text and the string converter, so the
                        // conversion rules are the same for every input.
                        if (objAttrValue.GetType() == ValueType)
                        {
                            Value = objAttrValue;
                            return;
                        }

                        var strAttrValue = objAttrValue.ToString();
                        SetValueFromStringRepresentation(strAttrValue);
                    }
                    catch (Exception ex)
                    {
                        // objAttrValue is known to be non-null here, so ToString cannot fail on
                        // null.
                        var objAttrValueInfo = objAttrValue.ToString();
                        throw new WrongValueRepresentationException(Messages.msgWrongValue, objAttrValueInfo, ex);
                    }
            }
            catch (Exception ex)
            {
                var objAttrValueInfo = objAttrValue == null ? "null" : objAttrValue.ToString();
                var msgExceptionInfo = string.Format("Wrong value: {0}.", objAttrValueInfo);
                _logger.Error(
                    "SimpleAttribute.SetValue - Unsuccessful attribute value setting. " +
                    msgExceptionInfo, ex);
                throw;
            }
        }

        /// <summary>
        ///     Sets the value of the attribute.
        /// </summary>
        /// <param name="strAttrValue">Textual representation of the attribute value that can be converted to
        ///     the simple type associated with the attribute.<para />
        ///     No date check if strAttrValue is valid.</param>
        /// <exception cref="CosemDlmsUtilities.Exceptions.WrongValueRepresentationException">
        ///     The value cannot be converted to the simple type associated with the attribute.
        /// </exception>
        public override void SetValueFromStringRepresentation(string strAttrValue)
        {
            try
            {
                // The NULL check ignores case. An empty string is not treated as null and goes to
                // the converter.
                if (strAttrValue == null || strAttrValue.ToUpper() == "NULL")
                    Value = null;
                else
                    try
                    {
                        // The COSEM type and the CLR type both guide the conversion. The mapping
                        // in the constructor documentation lists the allowed pairs.
                        Value = CosemDataTypesConverter.ConvertValueFromStringToSimpleType(
                            strAttrValue, ValueCosemType, ValueType);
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
                    "SimpleAttribute.SetValueFromStringRepresentation - Unsuccessful attribute value setting. " +
                    msgExceptionInfo, ex);
                throw;
            }
        }

        /// <summary>
        ///     Sets the value of the attribute.
        /// </summary>
        /// <param name="xmlAttrValue">Xml document that represents the attribute value that can be converted to
        ///     the simple type associated with the attribute.<para />
        ///     No date check if xmlAttrValue is valid.</param>
        /// <exception cref="CosemDlmsUtilities.Exceptions.WrongValueRepresentationException">
        ///     The value cannot be converted to the simple type associated with the attribute.
        /// </exception>
        public override void SetValueFromXMLRepresentation(XmlDocument xmlAttrValue)
        {
            try
            {
                if (xmlAttrValue == null)
                    Value = null;
                else
                    try
                    {
                        // The first Attribute element found at any depth is used. If none exists,
                        // the node overload receives null and the value is cleared.
                        var xmlNode = xmlAttrValue.SelectSingleNode("//Attribute");
                        SetValueFromXMLRepresentation(xmlNode);
                    }
                    catch (WrongValueRepresentationException)
                    {
                        // This rethrow stops a representation error from the node overload being
                        // wrapped twice, so the innermost message is kept.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        var objAttrValueInfo = xmlAttrValue.InnerXml;

                        throw new WrongValueRepresentationException(Messages.msgWrongXmlRepresentation,
                            objAttrValueInfo, ex);
                    }
            }
            catch (Exception ex)
            {
                var objAttrValueInfo = xmlAttrValue == null ? "null" : xmlAttrValue.InnerXml;
                var msgExceptionInfo = string.Format("Xml representation: {0}.", objAttrValueInfo);
                _logger.Error("SimpleAttribute.SetValueFromXMLRepresentation - Unsuccessful attribute value setting. " +
                              msgExceptionInfo, ex);
                throw;
            }
        }

        /// <summary>
        ///     Sets the value of the attribute.
        /// </summary>
        /// <param name="attributeNode">Nornelin specific Xml node that represents the attribute value that can be converted to
        ///     the simple type associated with the attribute.<para />
        ///     No date check if attributeNode is valid.</param>
        /// <exception cref="CosemDlmsUtilities.Exceptions.WrongValueRepresentationException">
        ///     The value cannot be converted to the simple type associated with the attribute.
        /// </exception>
        public override void SetValueFromXMLRepresentation(XmlNode attributeNode)
        {
            try
            {
                if (attributeNode == null || attributeNode.InnerText.ToUpper() == "NULL" ||
                    attributeNode.InnerText.ToUpper() == "NULL00")
                {
                    Value = null;
                    return;
                }

                var typeNode = attributeNode.FirstChild;
                // A missing first child, or one whose text is NULL or NULL00, clears the value.
                // This also keeps the read below from running on a null node.
                if (typeNode == null || typeNode.InnerText.ToUpper() == "NULL" || typeNode.InnerText.ToUpper() == "NULL00")
                {
                    Value = null;
                    return;
                }

                try
                {
                    // This is the same node that was checked above, so it is not null here. Its
                    // InnerText joins the text of all its descendants.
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
                _logger.Error("SimpleAttribute.SetValueFromXMLRepresentation - Unsuccessful attribute value setting. " +
                              msgExceptionInfo, ex);
                throw;
            }
        }

        /// <summary>
        ///     Sets the value of the attribute.
        /// </summary>
        /// <param name="dlmsAttrValue">Array of bytes that represents the attribute value that can be converted to
        ///     the simple type associated with the attribute.<para />
        ///     No date check if dlmsAttrValue is valid.</param>
        /// <exception cref="CosemDlmsUtilities.Exceptions.WrongValueRepresentationException">
        ///     The value cannot be converted to the simple type associated with the attribute.
        /// </exception>
        public override void SetValueFromDLMSRepresentation(byte[] dlmsAttrValue)
        {
            try
            {
                // An empty array, or a leading tag byte of zero, means null, and the remaining
                // bytes are not read.
                if (dlmsAttrValue == null || dlmsAttrValue.Length == 0 || dlmsAttrValue[0] == 0)
                {
                    Value = null;
                    return;
                }

                var index = 0;
                try
                {
                    // The tag must equal the declared COSEM type exactly. A mismatch is thrown as
                    // a plain Exception and is wrapped below as a binary representation error.
                    var cosemType = (CosemDataTypes.Types)dlmsAttrValue[index++];
                    if (ValueCosemType != cosemType)
                        throw new Exception(Messages.msgWrongDataType + " " + string.Format(
                            Messages.msgExpectedVsReceived,
                            ValueCosemType, cosemType));

                    // The index starts just after the tag and is passed by ref, so the converter
                    // reads the payload from there. Any trailing bytes after the value are not
                    // checked.
                    var tempValue = CosemDataTypesConverter.ConvertValueFromDlmsToSimpleType(
                        dlmsAttrValue, ref index, ValueCosemType, ValueType);

                    // Value is assigned only after the conversion succeeds, so a failed decode
                    // leaves the previous value unchanged.
                    Value = tempValue;
                }
                catch (Exception ex)
                {
                    var objAttrValueInfo = BitConverter.ToString(dlmsAttrValue).Replace("-", "");
                    throw new WrongValueRepresentationException(Messages.msgWrongBinaryRepresentation,
                        objAttrValueInfo, ex);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged here once, with the input as hex with no separators, and the
                // exception is rethrown unchanged to the caller.
                var objAttrValueInfo = dlmsAttrValue == null ? "null" : BitConverter.ToString(dlmsAttrValue).Replace("-", "");
                var msgExceptionInfo = string.Format("Binary representation: {0}.", objAttrValueInfo);
                _logger.Error(
                    "SimpleAttribute.SetValueFromDLMSRepresentation - Unsuccessful attribute value setting. " +
                    msgExceptionInfo, ex);
                throw;
            }
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(SimpleAttribute));
    }
}
