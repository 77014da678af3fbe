/*
 * Holds the argument of a COSEM method whose type is STRUCTURE, with its fields described by a
 * .NET type. Every successful parse ends by calling that type's public constructor taking
 * string[], with one string per field. Text is split on braces and commas. XML uses the inner
 * texts of the first child's children. DLMS input is decoded as a structure of simple-typed
 * fields, in the order of the type's properties. Null input or NULL markers clear the value; any
 * other failure is wrapped in WrongValueRepresentationException, logged and rethrown.
 */
using ElneLio;
using CosemAPI.Properties;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using CosemDlmsUtilities.Exceptions;
using log4net;
using System;
using System.Xml;
using System.Reflection;
using static CosemDlmsUtilities.CosemTypes.CosemDataTypes;


namespace CosemAPI.Methods
{
    /// <summary>
    /// Represents a structure method.
    /// </summary>
    public sealed class StructureMethod : CosemClassMethod
    {
        #region structures
        /// <summary>
        /// Shared logger, used to record each failed conversion before it is rethrown.
        /// </summary>
        private static readonly ILog _logger =
            LogManager.GetLogger(typeof(StructureMethod));
        #endregion structures

        #region constructors
        /// <summary>
        /// The COSEM type is always STRUCTURE; only the .NET field type varies between instances.
        /// </summary>
        public StructureMethod(string name, uint id, string description,
            Type valueType, CosemClass IC) :
            base(name, id, description, Types.STRUCTURE, valueType, IC)
        {
            this.MemberType = CosemMemberType.METHOD;
            
            // Starts with no value until one of the setters succeeds.
            this.Value = null;
        }
        #endregion constructors

        #region methods
        /// <summary>
        /// Setting value based on a textual representation of the method's return value.
        /// </summary>
        /// <param name="strMethodValue">
        /// Textual representation of the method's return value.
        /// </param>
        public override void SetValueFromStringRepresentation(string strMethodValue)
        {
            try
            {
                // Null, or "null" in any casing, clears the value before any splitting.
                if (strMethodValue == null || strMethodValue.ToUpper() == "NULL")
                {
                    this.Value = null;
                    return;
                }

                try
                {
                    // string format e.g. "{0, s1, 0, 0, LogDevicePhysicalAddressesLow}"
                    string[] strValues = StringHelper.Split(strMethodValue, new char[] { '{', '}', ',' }, true);
                    // Each piece is trimmed at both ends, for example " s1" becomes "s1", so the
                    // field constructor receives bare values.
                    for (int i = 0; i < strValues.Length; i++)
                    {
                        strValues[i] = strValues[i].TrimStart();
                        strValues[i] = strValues[i].TrimEnd();
                    }

                    // Reflection looks up a public constructor that takes string[]. A type without
                    // one makes every parse fail through the exception below.
                    ConstructorInfo constructor = this.ValueType.GetConstructor(new Type[] { typeof(string[]) });
                    if (constructor == null)
                    {
                        throw new Exception(
                            string.Format("Wrong definition of {0}. No appropriate constructor.", this.ValueType));
                    }

                    // The pieces are passed in order; how they map to fields is decided by that
                    // constructor.
                    this.Value = constructor.Invoke(new object[] { strValues });
                }
                catch (Exception ex)
                {
                    // The untouched input is reported, not the split pieces.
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
                _logger.Error("StructureMethod.SetValueFromStringRepresentation - Unsuccessful attribute value setting. "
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
                    // Takes the first Method element in the document. If none exists, null reaches
                    // the node overload and clears the value.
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
                _logger.Error("StructureMethod.SetValueFromXMLRepresentation - Unsuccessful attribute value setting. "
                    + strMsg, ex);
                throw;
            }
        }

        /// <summary>
        /// Setting value based on a xml node corresponding to the method.
        /// </summary>
        /// <param name="methodNode">
        /// XML node corresponding to the method.
        /// </param>
        public override void SetValueFromXMLRepresentation(XmlNode methodNode)
        {
            try
            {
                // A null node, or text reading NULL or NULL00 in any casing, means there is no
                // value.
                if (methodNode == null
                    || (methodNode.InnerText.ToUpper() == "NULL")
                    || (methodNode.InnerText.ToUpper() == "NULL00"))
                {
                    this.Value = null;
                    return;
                }

                // Unlike SimpleMethod, a node with no child, or a first child reading NULL/NULL00,
                // clears the value instead of failing.
                XmlNode tmpNode = methodNode.FirstChild;

                if (tmpNode == null
                    || (tmpNode.InnerText.ToUpper() == "NULL")
                    || (tmpNode.InnerText.ToUpper() == "NULL00"))
                {
                    this.Value = null;
                    return;
                }

                try
                {
                    // Each child of the first child becomes one string, in document order. For
                    // example, <Method><S><a>1</a><b>2</b></S></Method> gives {"1","2"}.
                    XmlNodeList elements = methodNode.FirstChild.ChildNodes;

                    int nPosition = 0;
                    string[] strValues = new string[elements.Count];

                    foreach (XmlNode node in elements)
                    {
                        strValues[nPosition++] = node.InnerText;
                    }

                    // The same string[] constructor requirement applies as for text input.
                    ConstructorInfo constructor = this.ValueType.GetConstructor(new Type[] { typeof(string[]) });
                    if (constructor == null)
                    {
                        throw new Exception(
                            string.Format("Wrong definition of {0}. No appropriate constructor.", this.ValueType));
                    }

                    this.Value = constructor.Invoke(new object[] { strValues });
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
                _logger.Error("StructureMethod.SetValueFromXMLRepresentation - Unsuccessful attribute value setting. "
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
                // Null, an empty array, or a first byte of 0 clears the value.
                if (dlmsMethodValue == null
                    || dlmsMethodValue.Length == 0
                    || dlmsMethodValue[0] == 0)
                {
                    this.Value = null;
                    return;
                }

                int nPosition = 0;
                try
                {
                    CosemDataTypes.Types eDataTypeToBeRetrieved =
                        (CosemDataTypes.Types)dlmsMethodValue[nPosition++];

                    // The first byte must be the STRUCTURE tag; any other tag is rejected with an
                    // expected-versus-received message.
                    if (eDataTypeToBeRetrieved != CosemDataTypes.Types.STRUCTURE)
                    {
                        throw new Exception(
                            Messages.msgWrongDataType + " " +
                            string.Format(Messages.msgExpectedVsReceived,CosemDataTypes.Types.STRUCTURE,eDataTypeToBeRetrieved));
                    }

                    // The field layout comes from the type's public properties, in the order
                    // reflection returns them.
                    PropertyInfo[] propertyInfos = ValueType.GetProperties();

                    //Checking the size of the structure
                    int nPropNumber = propertyInfos.Length;
                    // Reads the element count and advances nPosition past it.
                    ushort nStructureSize = CosemDataTypesConverter.GetCosemComplexTypeSize(
                        dlmsMethodValue, ref nPosition);

                    // A type with 3 properties and data declaring 2 fields is rejected here,
                    // before any field is decoded.
                    if (nStructureSize != nPropNumber)
                    {
                        throw new Exception(
                            Messages.msgWrongNumberOfStructureFields + " " +
                            string.Format(Messages.msgExpectedVsReceived, nPropNumber, nStructureSize));
                    }
                    //Retrieving the values of the structure
                    string[] structValues = new string[nStructureSize];
                    // Each field is a type tag followed by its value. Only simple types are
                    // accepted, so a nested structure or array fails.
                    for (int i = 0; i < nStructureSize; i++)
                    {
                        eDataTypeToBeRetrieved =
                            (CosemDataTypes.Types)dlmsMethodValue[nPosition++];

                        if (CosemDataTypes.CheckIfCosemTypeIsSimple(eDataTypeToBeRetrieved))
                        {
                            // The i-th property's type sets the .NET result type, while the tag
                            // byte just read sets how the bytes are decoded.
                            Type propType = propertyInfos[i].PropertyType;
                            object objValue = CosemDataTypesConverter.ConvertValueFromDlmsToSimpleType(
                                dlmsMethodValue,
                                ref nPosition,
                                eDataTypeToBeRetrieved,
                                propType);

                            // Decoded values are turned back into strings so that text, XML and
                            // DLMS input all reach the same string[] constructor.
                            structValues[i] = objValue.ToString();
                        }
                        else
                        {
                            throw new Exception(Messages.msgSimpleDataTypeExpected);
                        }
                    }

                    // Looked up only after every field has decoded, so a missing constructor is
                    // reported last.
                    ConstructorInfo constructor = this.ValueType.GetConstructor(new Type[] { typeof(string[]) });
                    if (constructor == null)
                    {
                        throw new Exception(
                            string.Format("Wrong definition of {0}. No appropriate constructor.", this.ValueType));
                    }

                    this.Value = constructor.Invoke(new object[] { structValues });

                }
                catch (Exception ex)
                {
                    // The whole input is carried as hex, for example bytes 0x02 0x01 become
                    // "0201".
                    throw new WrongValueRepresentationException(
                        Messages.msgWrongBinaryRepresentation,
                        BitConverter.ToString(dlmsMethodValue).Replace("-", ""),
                        ex);
                }
            }
            catch (Exception ex)
            {
                // Logs the hex form, or "null", and rethrows the same exception.
                string strValue = (dlmsMethodValue == null) ?
                    "null" :
                    BitConverter.ToString(dlmsMethodValue).Replace("-", "");
                string strMsg = string.Format("Wrong binary representation: {0}.", strValue);
                _logger.Error("StructureMethod.SetValueFromDLMSRepresentation - Unsuccessful attribute value setting. " +
                    strMsg, ex);
                throw;
            }
        }
        #endregion methods
    }
}
