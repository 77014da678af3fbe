using System;
using System.Collections.Generic;
using System.Xml;
using CosemAPI.Properties;
using CosemDlmsUtilities.CosemTypes;
using log4net;

namespace CosemAPI.Structures
{
    /// <summary>
    /// Selective-read range: a restricting object, start and end values pre-encoded to DLMS bytes,
    /// and the selected capture objects. Nothing can be changed after construction except through
    /// the returned references.
    /// </summary>
    public sealed class RangeDescriptor
    {
        #region Fields

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RangeDescriptor));

        /// <summary>
        /// Range's start value encoded as array of bytes.
        /// </summary>
        private byte[] _rangeFrom;

        /// <summary>
        /// Range's end value encoded as array of bytes.
        /// </summary>
        private byte[] _rangeTo;

        /// <summary>
        /// Query value under which possible range of data could be introduced.
        /// </summary>
        private CaptureObject _restrictingObject;

        /// <summary>
        /// Array of COSEM objects, which specify which their attributes
        /// should be restricted to return as a part of restricted capture object.
        /// </summary>
        private List<CaptureObject> _selectedObjects;

        #endregion

        #region Properties

        /// <summary>
        /// Start (first) value of range encoded as array of bytes.
        /// </summary>
        public byte[] RangeFrom
        {
            // The array is returned directly, not copied, so callers can alter its bytes.
            get { return _rangeFrom; }
        }

        /// <summary>
        /// End (last) value of range encoded as array of bytes.
        /// </summary>
        public byte[] RangeTo
        {
            get { return _rangeTo; }
        }

        /// <summary>
        /// The selector restriction object or progressed capture object
        /// </summary>
        public CaptureObject RestrictingObject
        {
            // This is a clone made in Init, so changes to the caller's object after construction
            // do not reach it.
            get { return _restrictingObject; }
        }

        /// <summary>
        /// Array of COSEM objects, which specify which their attributes
        /// should be restricted to return as a part of restricted capture object.
        /// </summary>
        public List<CaptureObject> SelectedObjects
        {
            // Never null after a parameterized constructor; it is empty when no objects were
            // given. The default constructor leaves this and every other field null.
            get { return _selectedObjects; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public RangeDescriptor()
        {
        }

        /// <summary>
        /// Parameterized constructor, wich creates a COSEM selective access descriptor not using advanced types as ChoiceType.
        /// </summary>
        ///<param name="restrictingObject">Object under which provided data range value
        /// possible data can be found.</param>
        ///<param name="from">Start (first) date of data range.</param>
        ///<param name="to">End (last) date of data range.</param>
        ///<param name="simplifedSelectedObjects">List of COSEM objects, which specify which their attributes
        /// should be restricted to return as a part of restricted capture object.</param>
        public RangeDescriptor(SimplifiedCaptureObject restrictingObject, DateTimeType from, DateTimeType to, List<SimplifiedCaptureObject> simplifedSelectedObjects)
        {
            try
            {
                if (restrictingObject == null)
                {
                    throw new ArgumentNullException("restrictingObject", "Restricting (query) object is not defined.");
                }
                // Simplified objects carry no data index, so 0 is used. The null checks on from
                // and to come after this construction.
                CaptureObject restrObj = new CaptureObject(restrictingObject.ClassId, restrictingObject.LogicalName, restrictingObject.AttributeIndex, 0);
                if (from == null)
                {
                    throw new ArgumentNullException("from", "Start (first) date is not defined.");
                }
                if (to == null)
                {
                    throw new ArgumentNullException("to", "End (last) date is not defined.");
                }
                // The type tag follows IsOctetString: octet-string dates are tagged OctetString,
                // others DateTime. If from and to differ in this flag, Init rejects them as
                // mismatched types.
                ChoiceValue fromValue = new ChoiceValue(from.IsOctetString ? CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.OCTET_STRING : CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.DATE_TIME, from);
                ChoiceValue toValue = new ChoiceValue(to.IsOctetString ? CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.OCTET_STRING : CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.DATE_TIME, to);

                List<CaptureObject> selectedObjects = new List<CaptureObject>();
                // A null list is treated as empty.
                if (simplifedSelectedObjects != null)
                {
                    for (int index = 0; index < simplifedSelectedObjects.Count; index++)
                    {
                        SimplifiedCaptureObject scoj = simplifedSelectedObjects[index];
                        CaptureObject coj = new CaptureObject(scoj.ClassId, scoj.LogicalName, scoj.AttributeIndex, 0);
                        selectedObjects.Add(coj);
                    }
                }

                Init(restrObj, fromValue, toValue, selectedObjects);
            }
            catch (Exception ex)
            {
                Logger.Error("RangeDescriptor.CosemSelective - Unsuccessful creating of profile buffer selector.", ex);
                throw;
            }
        }

        /// <summary>
        /// Parameterized constructor, wich creates a COSEM selective access descriptor not using advanced types as ChoiceType.
        /// </summary>
        ///<param name="restrictingObject">Object under which provided data range value
        /// possible data can be found.</param>
        ///<param name="from">Start (first) date of data range.</param>
        ///<param name="to">End (last) date of data range.</param>
        ///<param name="selectedCaptureObjects">List of COSEM objects, which specify which their attributes
        /// should be restricted to return as a part of restricted capture object.</param>
        public RangeDescriptor(CaptureObject restrictingObject, DateTimeType from, DateTimeType to, List<CaptureObject> selectedCaptureObjects)
        {
            try
            {
                // The null check for restrictingObject is left to Init.
                if (from == null)
                {
                    throw new ArgumentNullException("from", "Start (first) date is not defined.");
                }
                if (to == null)
                {
                    throw new ArgumentNullException("to", "End (last) date is not defined.");
                }
                ChoiceValue fromValue = new ChoiceValue(from.IsOctetString ? CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.OCTET_STRING : CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.DATE_TIME, from);
                ChoiceValue toValue = new ChoiceValue(to.IsOctetString ? CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.OCTET_STRING : CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.DATE_TIME, to);

                Init(restrictingObject, fromValue, toValue, selectedCaptureObjects);
            }
            catch (Exception ex)
            {
                Logger.Error("RangeDescriptor.CosemSelective - Unsuccessful creating of profile buffer selector.", ex);
                throw;
            }
        }

        /// <summary>
        /// Parameterized constructor, wich creates a COSEM selective access descriptor using advanced types as ChoiceType.
        /// </summary>
        ///<param name="restrictingObject">Object under which provided data range value
        /// possible data can be found.</param>
        ///<param name="from">Start (first) CosemType value of data range.</param>
        ///<param name="to">End (last) CosemType value of data range.</param>
        ///<param name="selectedCaptureObjects">List of COSEM objects, which specify which their attributes
        /// should be restricted to return as a part of restricted capture object.</param>
        public RangeDescriptor(CaptureObject restrictingObject, ChoiceValue from, ChoiceValue to, List<CaptureObject> selectedCaptureObjects)
        {
            try
            {
                // All validation happens in Init.
                Init(restrictingObject, from, to, selectedCaptureObjects);
            }
            catch (Exception ex)
            {
                Logger.Error("RangeDescriptor.CosemSelective - Unsuccessful creating of profile buffer selector.", ex);
                throw;
            }
        }

        #endregion

        #region Class logic

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        ///<param name="restrictingObject">Object under which provided data range value
        /// possible data can be found.</param>
        ///<param name="from">Start (first) CosemType value of data range.</param>
        ///<param name="to">End (last) CosemType value of data range.</param>
        ///<param name="selectedCaptureObjects">List of COSEM objects, which specify which their attributes
        /// should be restricted to return as a part of restricted capture object.</param>
        private void Init(CaptureObject restrictingObject, ChoiceValue from, ChoiceValue to, List<CaptureObject> selectedCaptureObjects)
        {
            try
            {
                if (restrictingObject == null)
                {
                    throw new ArgumentNullException("restrictingObject", "Restricting object is not defined.");
                }
                if (from == null)
                {
                    throw new ArgumentNullException("from", "Start (from) value is not defined.");
                }
                if (to == null)
                {
                    throw new ArgumentNullException("to", "End (to) value is not defined.");
                }
                // Each item is copied into a new CaptureObject, data index included, so later
                // changes to the caller's list do not affect this instance. A null item throws
                // NullReferenceException.
                List<CaptureObject> newSelectedObjects = new List<CaptureObject>();
                if (selectedCaptureObjects != null)
                {
                    for (int i = 0; i < selectedCaptureObjects.Count; i++)
                    {
                        newSelectedObjects.Add(new CaptureObject(
                            selectedCaptureObjects[i].ClassId,
                            selectedCaptureObjects[i].LogicalName,
                            selectedCaptureObjects[i].AttributeIndex,
                            selectedCaptureObjects[i].DataIndex
                            )
                        );
                    }
                }

                CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types fromType = from.ValueType;
                CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types toType = to.ValueType;
                // Both ends are encoded with one system type, so their COSEM types must match. For
                // example, OctetString against DateTime throws here.
                if (fromType != toType)
                {
                    throw new Exception("Data type of start value (from_value) must be the same as data type of end value (to_value). " +
                        string.Format("{0} vs. {1}.", fromType, toType));
                }
                Type fromToSysType = CosemDlmsUtilities.CosemTypes.CosemDataTypes.MapToSystemType(fromType);
                // For octet strings, the runtime type of the start value, such as DateTimeType,
                // drives the conversion. The end value is converted with that same type, so both
                // ends must hold compatible objects.
                if (fromType == CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.OCTET_STRING)
                {
                    //octet string values are converted according to the actual type of the stored value
                    fromToSysType = from.Value.GetType();
                }
                List<byte> fromByDlms = new List<byte>();
                List<byte> toByDlms = new List<byte>();
                // Values are turned into text with ToString and parsed back to DLMS bytes.
                // Whatever ToString produces for the value must be accepted by the converter for
                // that type.
                byte[] fromBytes = CosemDlmsUtilities.CosemTypes.CosemDataTypesConverter.ConvertSimpleValueFromStringToDlms(from.Value.ToString(),
                    fromType, fromToSysType);
                fromByDlms.AddRange(fromBytes);
                byte[] toBytes = CosemDlmsUtilities.CosemTypes.CosemDataTypesConverter.ConvertSimpleValueFromStringToDlms(to.Value.ToString(),
                    toType, fromToSysType);
                toByDlms.AddRange(toBytes);

                // Fields are assigned only after both conversions succeed, so a failure leaves the
                // instance unchanged.
                _rangeFrom = fromByDlms.ToArray();
                _rangeTo = toByDlms.ToArray();
                _restrictingObject = restrictingObject.Clone();
                _selectedObjects = newSelectedObjects;
            }
            catch (Exception ex)
            {
                Logger.Error("RangeDescriptor.Init - Unsuccessful initialization.", ex);
                throw;
            }
        }

        #endregion

        #region Conversion methods

        /// <summary>
        /// Creates a new instance from its xml representation
        /// </summary>
        /// <param name="doc">Xml document, which should contain range descriptor</param>
        /// <returns>Created range descriptor</returns>
        public static RangeDescriptor FromXml(XmlDocument doc)
        {
            try
            {
                // The first range_descriptor anywhere in the document is used. A null document
                // throws here and is logged as "null".
                XmlNode node = doc.SelectSingleNode("//range_descriptor");
                if (node == null)
                {
                    throw new ArgumentException(string.Format("No node \"{0}\".", "range_descriptor"));
                }

                return FromXml(node);
            }
            catch (Exception ex)
            {
                string xml = doc == null ? "null" : doc.InnerXml;
                string msg = string.Format("Wrong xml representation: {0}.", xml);
                Logger.Error("RangeDescriptor.FromXml - Unsuccessful cosem selective setting from xml representation. " + msg, ex);
                throw;
            }
        }

        /// <summary>
        /// Creates a new instance from its xml representation
        /// </summary>
        /// <param name="rangeDescriptorNode">Xml node, which should contain COSEM selective access descriptor</param>
        /// <returns>Created range descriptor</returns>
        public static RangeDescriptor FromXml(XmlNode rangeDescriptorNode)
        {
            try
            {
                if (rangeDescriptorNode == null)
                {
                    // A null node yields null. The document overload never passes null.
                    return null;
                }

                // Throws InvalidCastException if the node is not an element.
                XmlElement el = (XmlElement)rangeDescriptorNode;

                if (!el.HasAttribute("obis"))
                {
                    throw new ArgumentException(string.Format("No attribute {0}.", "obis"));
                }
                string obis = el.GetAttribute("obis");
                if (!CosemDlmsUtilities.CosemObisCode.CheckIfIsCosemObisCode(obis))
                {
                    throw new ArgumentException(Messages.msgWrongValue + " " + string.Format("[\"{0}\"].", obis), "obis");
                }
                CosemDlmsUtilities.CosemObisCode obisCode = new CosemDlmsUtilities.CosemObisCode(obis, false);

                // Both bounds are required. These presence checks run before the class, attribute
                // and type checks, which decides which error is reported first.
                if (!el.HasAttribute("from_value") || !el.HasAttribute("to_value"))
                {
                    throw new ArgumentException(string.Format("No attributes {0} and {1}.", "from_value", "to_value"));
                }

                if (!el.HasAttribute("class"))
                {
                    throw new ArgumentException(string.Format("No attribute {0}.", "class"));
                }
                ushort classId;
                string classIdStr = el.GetAttribute("class");
                try
                {
                    classId = ushort.Parse(classIdStr);
                }
                catch (Exception)
                {
                    throw new ArgumentException(Messages.msgWrongValue + " " + string.Format("[\"{0}\"].", classIdStr), "class");
                }

                if (!el.HasAttribute("attribute"))
                {
                    throw new ArgumentException(string.Format("No attribute {0}.", "attribute"));
                }
                sbyte attr;
                string attrStr = el.GetAttribute("attribute");
                try
                {
                    // Signed byte, so only -128..127 is accepted. For example, "128" fails.
                    attr = sbyte.Parse(attrStr);
                }
                catch (Exception)
                {
                    throw new ArgumentException(Messages.msgWrongValue + " " + string.Format("[\"{0}\"].", attrStr), "attribute");
                }

                // Optional. It defaults to 0, the same data index the constructors use for
                // simplified objects.
                ushort dataId = 0;
                if (el.HasAttribute("dataId"))
                {
                    string dataIdStr = el.GetAttribute("dataId");
                    try
                    {
                        dataId = ushort.Parse(dataIdStr);
                    }
                    catch (Exception)
                    {
                        throw new ArgumentException(Messages.msgWrongValue + " " + string.Format("[\"{0}\"].", dataIdStr), "dataId");
                    }
                }



                if (!el.HasAttribute("value_type"))
                {
                    throw new ArgumentException(string.Format("No attribute {0}.", "value_type"));
                }

                CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types valueType;
                string valueTypeStr = el.GetAttribute("value_type");

                try
                {
                    // Case-insensitive, so "octetstring" matches. Enum.Parse also accepts numeric
                    // text.
                    valueType = (CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types)Enum.Parse(typeof(CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types), valueTypeStr, true);
                }
                catch (Exception)
                {
                    throw new Exception(Messages.msgWrongValue + " Unknown enum value. " + string.Format("[\"{0}\"]", valueTypeStr));
                }

                // The range ends are encoded as single values, so structured types are refused.
                if (!CosemDlmsUtilities.CosemTypes.CosemDataTypes.CheckIfCosemTypeIsSimple(valueType)) { throw new Exception("Only simple data types are allowed. " + string.Format(Messages.msgCosemValueTypeIsNotSimple, valueType)); }

                Type valueSystemType = CosemDlmsUtilities.CosemTypes.CosemDataTypes.MapToSystemType(valueType);
                // formatted_as is read only when value_type is OctetString and is ignored
                // otherwise. It picks the system type used to parse the text and must be DateTime,
                // Date or Time. Without it, the octet string's own mapping is used.
                if (valueType == CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.OCTET_STRING && el.HasAttribute("formatted_as"))
                {
                    CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types valueOctetStringType;
                    string octetStringTypeStr = el.GetAttribute("formatted_as");

                    try
                    {
                        valueOctetStringType = (CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types)Enum.Parse(typeof(CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types), octetStringTypeStr, true);
                    }
                    catch (Exception)
                    {
                        throw new Exception(Messages.msgWrongValue + " Unknown enum value. " + string.Format("[\"{0}\"]", octetStringTypeStr));
                    }

                    if (!CosemDlmsUtilities.CosemTypes.CosemDataTypes.CheckIfCosemTypeIsSimple(valueOctetStringType)) { throw new Exception("Only simple data types are allowed. " + string.Format(Messages.msgCosemValueTypeIsNotSimple, valueOctetStringType)); }

                    if (valueOctetStringType != CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.DATE_TIME &&
                        valueOctetStringType != CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.DATE &&
                        valueOctetStringType != CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.TIME) { throw new Exception(Messages.msgWrongDateTimeCosemType + " " + string.Format("\"{0}\".", valueOctetStringType)); }

                    valueSystemType = CosemDlmsUtilities.CosemTypes.CosemDataTypes.MapToSystemType(valueOctetStringType);
                }

                string fromValue = el.GetAttribute("from_value");
                object fromObject;
                try
                {
                    fromObject = CosemDlmsUtilities.CosemTypes.CosemDataTypesConverter.ConvertValueFromStringToSimpleType(fromValue,
                        valueType, valueSystemType);
                }
                catch (Exception)
                {
                    throw new ArgumentException(Messages.msgWrongValue + " " + string.Format("[\"{0}\"].", fromValue), "from_value");
                }
                // The choice keeps value_type, not formatted_as, so an octet-string range takes
                // Init's octet-string branch and uses the parsed object's runtime type.
                ChoiceValue fromChoiceValue = new ChoiceValue(valueType, fromObject);

                string toValue = el.GetAttribute("to_value");
                try
                {
                    // Reusing the local does not affect fromChoiceValue, which already holds the
                    // start object.
                    fromObject = CosemDlmsUtilities.CosemTypes.CosemDataTypesConverter.ConvertValueFromStringToSimpleType(toValue,
                        valueType, valueSystemType);
                }
                catch (Exception)
                {
                    throw new ArgumentException(Messages.msgWrongValue + " " + string.Format("[\"{0}\"].", toValue), "to_value");
                }
                ChoiceValue toChoiceValue = new ChoiceValue(valueType, fromObject);

                // The attribute and data index from XML go onto the restricting object.
                CaptureObject captObj = new CaptureObject(classId, obisCode, attr, dataId);

                // The XML form carries no selected objects, so the range always has an empty
                // selection.
                List<CaptureObject> captObjs = new List<CaptureObject>();

                RangeDescriptor rd = new RangeDescriptor(captObj, fromChoiceValue, toChoiceValue, captObjs);

                return rd;
            }
            catch (Exception ex)
            {
                string xml = rangeDescriptorNode == null ? "null" : rangeDescriptorNode.InnerXml;
                string msg = string.Format("Wrong xml representation: {0}.", xml);
                Logger.Error("RangeDescriptor.FromXml - Unsuccessful cosem selective setting from xml representation. " + msg, ex);
                throw;
            }
        }

        #endregion
    }
}
