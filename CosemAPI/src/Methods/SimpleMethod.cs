/*
 * Holds the value of a COSEM method whose type is a simple COSEM data type. The value can be
 * supplied as an object, as text, as an XML document or node, or as a DLMS byte encoding. Every
 * entry point turns null or a NULL marker into a null Value. An object of a different type, and
 * any XML input, is first reduced to text and passed through SetValueFromStringRepresentation,
 * which calls CosemDataTypesConverter. Conversion failures are wrapped in
 * WrongValueRepresentationException, logged together with the offending input, and rethrown.
 */
using CosemAPI.Properties;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using CosemDlmsUtilities.Exceptions;
using log4net;
using System;
using System.Xml;
using static CosemDlmsUtilities.CosemTypes.CosemDataTypes;


namespace CosemAPI.Methods
{
    /// <summary>
    /// Represents a method's return value based on simple data type.
    /// </summary>
    public sealed class SimpleMethod : CosemClassMethod
    {
        /// <summary>
        /// Shared by all instances and used to log each failed conversion before rethrowing.
        /// </summary>
        private static readonly ILog _logger =
            LogManager.GetLogger(typeof(SimpleMethod));

        #region constructors
        /// <summary>
        /// Construction fails with WrongMemberTypeException when valueCosemType is not a simple
        /// COSEM type.
        /// </summary>
        public SimpleMethod(string name, uint id, string description,
            Types valueCosemType, Type valueType, CosemClass IC) :
            base(name, id, description, valueCosemType, valueType, IC)
        {
            if (!CosemDataTypes.CheckIfCosemTypeIsSimple(valueCosemType))
            {
                throw new WrongMemberTypeException(CosemMemberType.METHOD,
                    Messages.msgSimpleDataTypeExpected);
            }
        }
        #endregion constructors

        #region methods
        /// <summary>
        /// Sets the value of the method.
        /// </summary>
        /// <param name="objMethodValue">
        /// Value of the method.
        /// </param>
        public override void SetValue(object objMethodValue)
        {
            try
            {
                // A null object clears the value without any conversion.
                if (objMethodValue == null)
                {
                    this.Value = null;
                    return;
                }

                try
                {
                    // Only an exact type match is stored directly. A value of another type, for
                    // example int 0 for an sbyte method, goes through ToString as "0" and is
                    // parsed again.
                    if (objMethodValue.GetType() == this.ValueType)
                    {
                        this.Value = objMethodValue;
                    }
                    else
                    {
                        this.SetValueFromStringRepresentation(objMethodValue.ToString());
                    }

                }
                catch (Exception ex)
                {
                    // Any failure is wrapped here, including a WrongValueRepresentationException
                    // from the string path, which therefore ends up nested one level deeper.
                    throw new WrongValueRepresentationException(
                        Messages.msgWrongValue,
                        objMethodValue.ToString(),
                        ex);
                }
            }
            catch (Exception ex)
            {
                // A failure from the string path has already been logged there, so it appears in
                // the log twice.
                string strValue = (objMethodValue == null) ? "null" : objMethodValue.ToString();
                string objMsg = string.Format("Wrong value: {0}.", strValue);
                _logger.Error("SimpleMethod.SetValue - Unsuccessful attribute value setting. "
                    + objMsg, ex);
                throw;
            }
        }

        /// <summary>
        /// Setting value based on a textual representation of the method's return value.
        /// </summary>
        /// <param name="strMethodValue">
        /// Textual representation of he method's return value.
        /// </param>
        public override void SetValueFromStringRepresentation(string strMethodValue)
        {
            try
            {
                // Null, or "null" in any casing such as "Null", clears the value instead of being
                // parsed.
                if (strMethodValue == null || strMethodValue.ToUpper() == "NULL")
                {
                    this.Value = null;
                    return;
                }

                try
                {
                    // The declared COSEM type and .NET type together drive the parse. For example,
                    // "5" with INTEGER and sbyte gives sbyte 5.
                    this.Value = CosemDataTypesConverter.ConvertValueFromStringToSimpleType(
                        strMethodValue,
                        this.ValueCosemType,
                        this.ValueType);
                }
                catch (Exception ex)
                {
                    // The original text is carried in the exception, so the log shows exactly what
                    // failed to parse.
                    string strV = strMethodValue;
                    throw new WrongValueRepresentationException(
                        Messages.msgWrongStringRepresentation,
                        strV,
                        ex);
                }
            }
            catch (Exception ex)
            {
                string strValue = (strMethodValue == null) ? "null" : strMethodValue;
                string strMsg = string.Format("Wrong textual representation: {0}.", strValue);
                _logger.Error("SimpleMethod.SetValueFromStringRepresentation - Unsuccessful attribute value setting. "
                    + strMsg, ex);
                throw;
            }
        }

        /// <summary>
        /// Setting value based on an object's full XML representation.
        /// </summary>
        /// <param name="xmlMethodValue">
        /// Object's full XML representation.
        /// </param>
        public override void SetValueFromXMLRepresentation(XmlDocument xmlMethodValue)
        {
            try
            {
                if (xmlMethodValue == null)
                {
                    this.Value = null;
                    return;
                }

                try
                {
                    // Takes the first Method element anywhere in the document. If there is none,
                    // null goes to the node overload, which clears the value instead of failing.
                    XmlNode MethodNode = xmlMethodValue.SelectSingleNode("//Method");
                    this.SetValueFromXMLRepresentation(MethodNode);
                }
                catch (WrongValueRepresentationException)
                {
                    // To avoid wrapping.
                    throw;
                }
                catch (Exception ex)
                {

                    throw new WrongValueRepresentationException(
                        Messages.msgWrongXmlRepresentation,
                        xmlMethodValue.InnerXml,
                        ex);
                }
            }
            catch (Exception ex)
            {
                string strValue = (xmlMethodValue == null) ? "null" : xmlMethodValue.InnerXml;
                string strMsg = string.Format("Wrong xml representation: {0}.", strValue);
                _logger.Error("SimpleMethod.SetValueFromXMLRepresentation - Unsuccessful attribute value setting. "
                    + strMsg, ex);
                throw;
            }
        }

        /// <summary>
        /// Setting value based on an xml node corresponding to the method.
        /// </summary>
        /// <param name="methodNode">
        /// XML node corresponding to the method.
        /// </param>
        public override void SetValueFromXMLRepresentation(XmlNode methodNode)
        {
            try
            {
                // A null node, or a node whose text is NULL or NULL00 in any casing, means there
                // is no value.
                if (methodNode == null
                    || (methodNode.InnerText.ToUpper() == "NULL")
                    || (methodNode.InnerText.ToUpper() == "NULL00"))
                {
                    this.Value = null;
                    return;
                }

                try
                {
                    // Only the first child's text is parsed. For example,
                    // <Method><V>5</V></Method> passes "5". A node with no child makes tmpNode
                    // null, and that error is wrapped as a wrong XML representation.
                    XmlNode tmpNode = methodNode.FirstChild;

                    this.SetValueFromStringRepresentation(tmpNode.InnerText);

                }
                catch (Exception ex)
                {
                    throw new WrongValueRepresentationException(
                        Messages.msgWrongXmlRepresentation,
                        methodNode.InnerXml,
                        ex);
                }
            }
            catch (Exception ex)
            {
                string strValue = (methodNode == null) ? "null" : methodNode.InnerXml;
                string strMsg = string.Format("Wrong xml representation: {0}.", strValue);
                _logger.Error("SimpleMethod.SetValueFromXMLRepresentation - Unsuccessful attribute value setting. "
                    + strMsg, ex);
                throw;
            }
        }

        /// <summary>
        /// Setting value based on a method's DLMS representation.
        /// </summary>
        /// <param name="dlmsMethodValue">
        /// Method's DLMS representation.
        /// </param>
        public override void SetValueFromDLMSRepresentation(byte[] dlmsMethodValue)
        {
            try
            {
                // Null, an empty array, or a first byte of 0 clears the value before any decoding.
                if (dlmsMethodValue == null
                    || dlmsMethodValue.Length == 0
                    || dlmsMethodValue[0] == 0)
                {
                    this.Value = null;
                    return;
                }

                // Index into the byte array. The converter below advances it by ref.
                int nPosition = 0;
                try
                {
                    // The first byte is read as the COSEM type tag, and nPosition then points at
                    // the encoded value.
                    CosemDataTypes.Types eDataTypeToBeRetrieved =
                        (CosemDataTypes.Types)dlmsMethodValue[nPosition++];

                    // When the received tag differs from the declared type, the member takes on
                    // the received type and its mapped system type. That change persists for later
                    // calls.
                    if (this.ValueCosemType != eDataTypeToBeRetrieved)
                    {
                        // Temporary solution.
                        this.ValueCosemType = eDataTypeToBeRetrieved;
                        this.ValueType = CosemDataTypes.MapToSystemType(eDataTypeToBeRetrieved);
                    }

                    // Decoding starts right after the tag and uses the possibly updated type pair.
                    object objValue = CosemDataTypesConverter.ConvertValueFromDlmsToSimpleType(
                        dlmsMethodValue,
                        ref nPosition,
                        this.ValueCosemType,
                        this.ValueType);

                    this.Value = objValue;
                }
                catch (Exception ex)
                {
                    // The whole input is included as hex, so bytes 0x11 0x05 appear as "1105".
                    throw new WrongValueRepresentationException(
                        Messages.msgWrongBinaryRepresentation,
                        BitConverter.ToString(dlmsMethodValue).Replace("-", ""),
                        ex);
                }
            }
            catch (Exception ex)
            {
                // Logs the same hex form, or "null", and rethrows.
                string strValue = (dlmsMethodValue == null) ?
                    "null" :
                    BitConverter.ToString(dlmsMethodValue).Replace("-", "");
                string strMsg = string.Format("Wrong binary representation: {0}.", strValue);
                _logger.Error("SimpleMethod.SetValueFromDLMSRepresentation - Unsuccessful attribute value setting. " +
                    strMsg, ex);
                throw;
            }
        }
        #endregion methods
    }
}
