#region

using CosemAPI.CosemClassInformations;
using CosemAPI.Enums;
using CosemAPI.Exceptions;
using CosemAPI.Properties;
using CosemAPI.Structures;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using CosemDlmsUtilities.Exceptions;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

#endregion

namespace CosemAPI;

/// <summary>
///     COSEM interface classes base properties and methods (common for all COSEM interfaces).
/// </summary>
public abstract class CosemClass
{
    #region Private fields

    private string _name;
    private string _description;
    private CosemObisCode _logicalName;
    private int _shortName;
    private uint _classId;
    private uint _classVersion;
    private AccessRight _accessRights;

    private List<string> _attributesNames;
    private List<string> _methodsNames;

    private List<CosemClassAttribute> _attributes;
    private List<CosemClassMethod> _methods;

    #endregion
    #region Public properties

    /// <summary>
    ///     Name of COSEM interface class.
    /// </summary>
    public string Name
    {
        get => _name;
        protected set => _name = value;
    }

    /// <summary>
    ///     Description of COSEM interface class.
    /// </summary>
    public string Description
    {
        get => _description;
        set => _description = value;
    }

    /// <summary>
    ///     Logical name (OBIS code).
    /// </summary>
    public CosemObisCode LogicalName
    {
        get => _logicalName;
        set => _logicalName = value;
    }

    /// <summary>
    ///     Short name.
    /// </summary>
    public int ShortName
    {
        get => _shortName;
        set
        {
            _shortName = value;

            if (_attributes != null)
            {
                foreach (var attribute in _attributes)
                {
                    // Short names step by 8 per member and are indexed by Id, not by list
                    // position. With ShortName 1000, attribute 3 gets 1000 + 2 * 8 = 1016. Gaps in
                    // the Ids leave unused short-name slots.
                    var attributeOffset = (int)attribute.Id - 1;
                    attribute.ShortName = _shortName + (attributeOffset * 8);
                }
            }

            if (_methods != null)
            {
                foreach (var method in _methods)
                {
                    // Method short names continue after the attribute slots, and AttributesCount
                    // is the highest attribute Id, not the number of attributes. With ShortName
                    // 1000 and a highest attribute Id of 4, method 2 gets offset 4 + 1 = 5, so its
                    // short name is 1000 + 5 * 8 = 1040. Any change to the attribute Ids therefore
                    // shifts every method short name.
                    var methodOffset = AttributesCount + ((int)method.Id - 1);
                    method.ShortName = _shortName + (methodOffset * 8);
                }
            }
        }
    }

    /// <summary>
    ///     COSEM interface class identifier.
    /// </summary>
    public uint ClassId
    {
        get => _classId;
        protected set => _classId = value;
    }

    /// <summary>
    ///     Version of COSEM interface class.
    /// </summary>
    public uint ClassVersion
    {
        get => _classVersion;
        protected set => _classVersion = value;
    }

    /// <summary>
    ///     Specifies access mode of attributes and methods of COSEM interface class (instance).
    /// </summary>
    public AccessRight AccessRights
    {
        get => _accessRights;
        set
        {
            foreach (var attAccess in value.AttributesAccess)
            {
                // The attribute overload ignores Ids this class lacks. The method overload throws
                // WrongMemberIdException for any Id outside 1..MethodsCount.
                SetAttributeAccessRights((uint)attAccess.AttributeId, attAccess);
            }

            foreach (var methodAccess in value.MethodsAccess)
            {
                SetMethodAccessRights((uint)methodAccess.MethodId, methodAccess);
            }

            // The value is stored only after the loops. During construction _accessRights is still
            // null at this point, so the attribute setter skips its write-back into
            // IC.AccessRights.
            _accessRights = value;
        }
    }

    /// <summary>
    ///     Number of COSEM interface class attributes.
    /// </summary>
    public int AttributesCount => (int)_attributes.Max(a => a.Id);

    /// <summary>
    ///     Number of COSEM interface class methods.
    /// </summary>
    public int MethodsCount => _methods.Count;

    /// <summary>
    ///     List of COSEM attributes names.
    /// </summary>
    public List<string> AttributesNames => _attributesNames;

    /// <summary>
    ///     List of COSEM methods names.
    /// </summary>
    public List<string> MethodsNames => _methodsNames;

    /// <summary>
    ///     List of COSEM interface class attributes.
    /// </summary>
    public List<CosemClassAttribute> Attributes
    {
        get => _attributes;
        protected set => _attributes = value;
    }

    /// <summary>
    ///     List of COSEM interface class methods.
    /// </summary>
    public List<CosemClassMethod> Methods
    {
        get => _methods;
        protected set => _methods = value;
    }

    #endregion

    #region Constructors

    /// <summary>
    ///     Constructor.
    /// </summary>
    /// <param name="logicalName">COSEM logical name (OBIS code) of object.</param>
    /// <param name="classVersion">Version of COSEM interface class.</param>
    protected CosemClass(CosemObisCode logicalName, uint classVersion)
    {
        _logicalName = logicalName;
        _classVersion = classVersion;
        init();
        // This must follow init(), because AttributesCount and MethodsCount read the member lists,
        // and Max throws on a null or empty attribute list. init() is called from the base
        // constructor, so it runs before any derived constructor body.
        AccessRights = new(AttributesCount, MethodsCount);
    }

    #endregion
    #region Public methods

    /// <summary>
    ///     Clones COSEM interface class.
    /// </summary>
    public CosemClass Clone()
    {
        // The factory builds a fresh instance of the same class Id and version. The remaining
        // properties are then copied one by one, and member values come last through CopyTo.
        var newCosemClass = CosemClassFactory.CreateCosemClass(ClassId, ClassVersion, LogicalName.Clone());
        newCosemClass.ShortName = ShortName;
        newCosemClass.Description = Description;
        // Cloned so that the copy and the original do not share one AccessRight object.
        newCosemClass.AccessRights = AccessRights.Clone();

        CopyTo(newCosemClass);
        return newCosemClass;
    }

    /// <summary>
    ///     Copies current COSEM interface to another COSEM interface class instance.
    /// </summary>
    /// <param name="cosemClass">COSEM interface instance in which current COSEM interface is copied.</param>
    /// <exception cref="System.ArgumentNullException"></exception>
    public void CopyTo(CosemClass cosemClass)
    {
        if (cosemClass == null)
        {
            throw new ArgumentNullException(nameof(CosemClass));
        }

        // Only member values travel through the DLMS byte form; short name, description and access
        // rights are not copied. The target needs the same member layout, because
        // SetFromDlmsRepresentation assigns by position.
        var dlmsRepresentation = ConvertToDlmsRepresentation();
        cosemClass.SetFromDlmsRepresentation(dlmsRepresentation);
    }

    /// <summary>
    ///     Finds attribute with given identifier.
    /// </summary>
    /// <param name="attributeId">ID of attribute.</param>
    /// <returns>CosemClassAttribute instance.</returns>
    /// <exception cref="WrongMemberIdException"></exception>
    public CosemClassAttribute GetAttributeById(uint attributeId)
    {
        if (!AttributeWithGivenIdExists(attributeId))
        {
            throw new WrongMemberIdException(CosemMemberType.ATTRIBUTE, attributeId, AttributesCount);
        }

        // Attributes are looked up by Id, not position. Methods, by contrast, are addressed by
        // list position Id - 1.
        return _attributes.Find(a => a.Id == attributeId);
    }

    private bool AttributeWithGivenIdExists(uint attributeId)
    {
        if (_attributes == null || _attributes.Count == 0)
        {
            return false;
        }

        return _attributes.Exists(a => a.Id == attributeId);
    }

    /// <summary>
    ///     Finds attribute with given name.
    /// </summary>
    /// <param name="attributeName">Name of attribute.</param>
    /// <returns>CosemClassAttribute instance.</returns>
    /// <exception cref="WrongMemberNameException"></exception>
    public CosemClassAttribute GetAttributeByName(string attributeName)
    {
        var index = AttributesNames.IndexOf(attributeName);
        if (index != -1)
        {
            // This relies on AttributesNames following the attribute list order, and on the
            // attribute at position n having Id n + 1. For example, index 2 yields Id 3.
            return GetAttributeById((uint)++index);
        }

        throw new WrongMemberNameException(CosemMemberType.ATTRIBUTE, attributeName);
    }

    /// <summary>
    ///     Gets name of the attribute with given ID.
    /// </summary>
    /// <param name="attributeId">ID of attribute.</param>
    /// <returns>Name of the attribute.</returns>
    public string GetAttributeName(uint attributeId)
    {
        return GetAttributeById(attributeId).Name;
    }

    /// <summary>
    ///     Gets attribute ID for given attribute name.
    /// </summary>
    /// <param name="attributeName">Attribute name.</param>
    /// <returns>ID of attribute.</returns>
    public uint GetAttributeId(string attributeName)
    {
        return GetAttributeByName(attributeName).Id;
    }

    /// <summary>
    ///     Gets value of the attribute with given ID.
    /// </summary>
    /// <param name="attributeId">ID of attribute.</param>
    /// <returns>Value of the attribute.</returns>
    public object GetAttributeValue(uint attributeId)
    {
        return GetAttributeById(attributeId).Value;
    }

    /// <summary>
    ///     Gets COSEM type of attribute with given ID.
    /// </summary>
    /// <param name="attributeId">ID of attribute.</param>
    /// <returns>CosemDataTypes.Types value.</returns>
    public CosemDataTypes.Types GetAttributeType(uint attributeId)
    {
        return GetAttributeById(attributeId).ValueCosemType;
    }

    /// <summary>
    ///     Gets access rights of given attribute.
    /// </summary>
    /// <param name="attributeId">ID of class attribute.</param>
    /// <returns>AttributeAccess value.</returns>
    public AttributeAccess GetAttributeAccessRights(uint attributeId)
    {
        return GetAttributeById(attributeId).AccessRights;
    }

    /// <summary>
    ///     Gets value of method parameter with given ID.
    /// </summary>
    /// <param name="methodId">ID of method.</param>
    /// <returns>Value of the parameter.</returns>
    public object GetMethodParameterValue(uint methodId)
    {
        return GetMethodById(methodId).Value;
    }

    /// <summary>
    ///     Finds method with given identifier.
    /// </summary>
    /// <param name="methodId">ID of method.</param>
    /// <returns>CosemClassMethod value.</returns>
    /// <exception cref="WrongMemberIdException"></exception>
    public CosemClassMethod GetMethodById(uint methodId)
    {
        if (methodId > 0 && methodId <= _methods.Count)
        {
            // Methods are positional: Id n lives at index n - 1, so the method list must stay
            // ordered by Id.
            return _methods[(int)--methodId];
        }

        throw new WrongMemberIdException(CosemMemberType.METHOD, methodId, _methods.Count);
    }

    /// <summary>
    ///     Finds method with given name.
    /// </summary>
    /// <param name="methodName">Name of method.</param>
    /// <returns>CosemClassMethod value.</returns>
    /// <exception cref="WrongMemberNameException"></exception>
    public CosemClassMethod GetMethodByName(string methodName)
    {
        var index = MethodsNames.IndexOf(methodName);
        if (index != -1)
        {
            // The same rule applies to methods: position n in MethodsNames is method n + 1.
            return GetMethodById((uint)++index);
        }

        throw new WrongMemberNameException(CosemMemberType.METHOD, methodName);
    }

    /// <summary>
    ///     Gets name of the method with given ID.
    /// </summary>
    /// <param name="methodId">ID of method.</param>
    /// <returns>Name of the method.</returns>
    public string GetMethodName(uint methodId)
    {
        return GetMethodById(methodId).Name;
    }

    /// <summary>
    ///     Gets method ID for given method name.
    /// </summary>
    /// <param name="methodName">Method name.</param>
    /// <returns>ID of method.</returns>
    public uint GetMethodId(string methodName)
    {
        return GetMethodByName(methodName).Id;
    }

    /// <summary>
    ///     Gets COSEM type of method with given ID.
    /// </summary>
    /// <param name="methodId">ID of method.</param>
    /// <returns>CosemDataTypes.Types value.</returns>
    public CosemDataTypes.Types GetMethodType(uint methodId)
    {
        return GetMethodById(methodId).ValueCosemType;
    }

    /// <summary>
    ///     Gets access rights of given method.
    /// </summary>
    /// <param name="methodId">ID of class method.</param>
    /// <returns>MethodAccess value.</returns>
    public MethodAccess GetMethodAccessRights(uint methodId)
    {
        return GetMethodById(methodId).AccessRights;
    }

    /// <summary>
    ///     Sets attribute value.
    /// </summary>
    /// <param name="attributeId">Attribute ID.</param>
    /// <param name="attribute">Attribute instance.</param>
    /// <exception cref="CosemDlmsUtilities.Exceptions.WrongValueException"></exception>
    /// <exception cref="WrongMemberIdException"></exception>
    /// <exception cref="WrongMemberTypeException"></exception>
    public virtual void SetAttribute(uint attributeId, CosemClassAttribute attribute)
    {
        if (attribute == null)
        {
            throw new WrongValueException(nameof(attribute));
        }

        if (!AttributeWithGivenIdExists(attributeId))
        {
            throw new WrongMemberIdException(CosemMemberType.ATTRIBUTE, attributeId, AttributesCount);
        }

        var isValueCosemTypeCorrect = false;
        // A per-class list of accepted types takes precedence over the same-type rule below. Its
        // entries are compared with the new attribute's CosemDataTypes.Types value cast to uint.
        var allowedCosemTypes = GetAllowedCosemTypes(attributeId);
        if (allowedCosemTypes != null)
        {
            isValueCosemTypeCorrect = allowedCosemTypes.Contains((uint)attribute.ValueCosemType);
        }
        else
        {
            // The value can be: null, a single value (not a Choice), or a value of a Choice
            var currentAttribute = GetAttributeById(attributeId);
            var isValueCosemTypeChoice = currentAttribute.ValueCosemType == CosemDataTypes.Types.CHOICE;
            // Without such a list, the new attribute must keep both the COSEM type and the .NET
            // value type of the current one. A current type of Choice accepts any replacement.
            isValueCosemTypeCorrect =
                (currentAttribute.ValueCosemType == attribute.ValueCosemType &&
                 currentAttribute.ValueType == attribute.ValueType) || isValueCosemTypeChoice;
        }

        if (isValueCosemTypeCorrect)
        {
            var attributeIndex = _attributes.FindIndex(a => a.Id == attributeId);
            // The new instance takes the old one's place in the list, so the positional string,
            // XML and DLMS forms keep their member order.
            _attributes[attributeIndex] = attribute;
        }
        else
        {
            throw new WrongMemberTypeException(CosemMemberType.ATTRIBUTE);
        }
    }

    private List<uint> GetAllowedCosemTypes(uint attributeId)
    {
        // Null means there is no per-class list. The checks run in sequence, and a later match
        // replaces a list chosen by an earlier one.
        List<uint> allowedCosemTypes = null;

        if (_classId == (uint)CosemClassIds.Data &&
            attributeId == (uint)CosemDataAttributes.Value)
        {
            allowedCosemTypes = new List<uint>
                {
                    0,
                    1,
                    2,
                    3,
                    4,
                    5,
                    6,
                    9,
                    10,
                    12,
                    13,
                    15,
                    16,
                    17,
                    18,
                    19,
                    20,
                    21,
                    22,
                    23,
                    24,
                    25,
                    26,
                    27
                };
        }

        if (_classId == (uint)CosemClassIds.Register ||
            _classId == (uint)CosemClassIds.ExtendedRegister ||
            _classId == (uint)CosemClassIds.DemandRegister)
        {
            if (attributeId == (uint)CosemRegisterAttributes.Value)
            {
                allowedCosemTypes = new List<uint>
                    {
                        0,
                        4,
                        5,
                        6,
                        9,
                        10,
                        12,
                        15,
                        16,
                        17,
                        18,
                        20,
                        21,
                        22,
                        23,
                        24
                    };
            }
        }

        if (_classId == (uint)CosemClassIds.ExtendedRegister &&
            attributeId == (uint)CosemExtendedRegisterAttributes.Status)
        {
            allowedCosemTypes = new List<uint>
                    {
                        0,
                        4,
                        6,
                        9,
                        10,
                        12,
                        17,
                        18,
                        21
                    };
        }

        if (_classId == (uint)CosemClassIds.DemandRegister)
        {
            if (attributeId == (uint)CosemDemandRegisterAttributes.LastAveragedValue)
            {
                allowedCosemTypes = new List<uint>
                    {
                        0,
                        4,
                        5,
                        6,
                        9,
                        10,
                        12,
                        15,
                        16,
                        17,
                        18,
                        20,
                        21,
                        22,
                        23,
                        24
                    };
            }

            if (attributeId == (uint)CosemDemandRegisterAttributes.Status)
            {
                allowedCosemTypes = new List<uint>
                    {
                        0,
                        4,
                        6,
                        9,
                        10,
                        12,
                        17,
                        18,
                        21
                    };
            }
        }
        return allowedCosemTypes;
    }

    /// <summary>
    ///     Sets attribute value.
    /// </summary>
    /// <param name="attributeId">Attribute ID.</param>
    /// <param name="attributeValue">Attribute value.</param>
    /// <exception cref="WrongMemberIdException"></exception>
    public void SetAttributeValue(uint attributeId, object attributeValue)
    {
        if (!AttributeWithGivenIdExists(attributeId))
        {
            throw new WrongMemberIdException(CosemMemberType.ATTRIBUTE, attributeId, AttributesCount);
        }

        GetAttributeById(attributeId).SetValue(attributeValue);
    }

    /// <summary>
    ///     Sets attribute value.
    /// </summary>
    /// <param name="attributeName">Attribute name.</param>
    /// <param name="attributeValue">Attribute value.</param>
    public void SetAttributeValue(string attributeName, object attributeValue)
    {
        GetAttributeByName(attributeName).SetValue(attributeValue);
    }

    /// <summary>
    ///     Sets attribute value in DLMS representation.
    /// </summary>
    /// <param name="attributeId">Attribute ID.</param>
    /// <param name="dlmsAttributeValue">Attribute value in DLMS representation.</param>
    public void SetAttrValueFromDLMSRepresentation(uint attributeId, byte[] dlmsAttributeValue)
    {
        GetAttributeById(attributeId).SetValueFromDLMSRepresentation(dlmsAttributeValue);
    }

    /// <summary>
    ///     Sets attribute value in string representation.
    /// </summary>
    /// <param name="attributeId">Attribute ID.</param>
    /// <param name="strAttributeValue">Attribute value in string representation.</param>
    public void SetAttrValueFromStringRepresentation(uint attributeId, string strAttributeValue)
    {
        GetAttributeById(attributeId).SetValueFromStringRepresentation(strAttributeValue);
    }

    /// <summary>
    ///     Sets attribute value in XML representation.
    /// </summary>
    /// <param name="attributeId">Attribute ID.</param>
    /// <param name="xmlAttributeValue">Attribute value in XML representation.</param>
    public void SetAttrValueFromXmlRepresentation(uint attributeId, XmlDocument xmlAttributeValue)
    {
        GetAttributeById(attributeId).SetValueFromXMLRepresentation(xmlAttributeValue);
    }

    /// <summary>
    ///     Sets attribute value in XML representation.
    /// </summary>
    /// <param name="attributeId">Attribute ID.</param>
    /// <param name="xmlAttributeValue">Attribute value in XML representation.</param>
    public void SetAttrValueFromXmlRepresentation(uint attributeId, XmlNode xmlAttributeValue)
    {
        GetAttributeById(attributeId).SetValueFromXMLRepresentation(xmlAttributeValue);
    }

    /// <summary>
    ///     Sets access rights for given attribute.
    /// </summary>
    /// <param name="attributeId">ID of attribute.</param>
    /// <param name="accessRights">Attribute access rights.</param>
    public void SetAttributeAccessRights(uint attributeId, AttributeAccess accessRights)
    {
        if (!AttributeWithGivenIdExists(attributeId))
        {
            // Unknown Ids are ignored rather than reported, so the AccessRights setter passes over
            // entries for Ids the class lacks. The name overload, by contrast, throws
            // WrongMemberNameException.
            return;
        }

        GetAttributeById(attributeId).AccessRights = accessRights;
    }

    /// <summary>
    ///     Sets access rights for given attribute.
    /// </summary>
    /// <param name="attributeName">Name of attribute.</param>
    /// <param name="accessRights">Attribute access rights.</param>
    public void SetAttributeAccessRights(string attributeName, AttributeAccess accessRights)
    {
        GetAttributeByName(attributeName).AccessRights = accessRights;
    }

    /// <summary>
    ///     Sets method.
    /// </summary>
    /// <param name="methodId">Method ID.</param>
    /// <param name="method">Method instance.</param>
    /// <exception cref="WrongMemberIdException"></exception>
    /// <exception cref="CosemDlmsUtilities.Exceptions.WrongValueException"></exception>
    /// <exception cref="WrongMemberTypeException"></exception>
    public virtual void SetMethod(uint methodId, CosemClassMethod method)
    {
        if (method == null)
        {
            throw new WrongValueException(nameof(method));
        }

        if (methodId > _methods.Count)
        {
            throw new WrongMemberIdException(CosemMemberType.METHOD, methodId, _methods.Count);
        }

        var isCosemTypeCorrect = false;
        var allowedCosemTypes = GetAllowedCosemTypes(methodId);
        if (allowedCosemTypes != null)
        {
            isCosemTypeCorrect = allowedCosemTypes.Contains((uint)method.ValueCosemType);
        }
        else
        {
            var currentMethod = GetMethodById(methodId);
            var isValueCosemTypeChoice = currentMethod.ValueCosemType == CosemDataTypes.Types.CHOICE;
            isCosemTypeCorrect = (currentMethod.ValueCosemType == method.ValueCosemType
                                 && currentMethod.ValueType == method.ValueType)
                                || isValueCosemTypeChoice;
        }

        if (isCosemTypeCorrect)
        {
            // Method slots are positional: Id n replaces index n - 1.
            _methods[(int)methodId - 1] = method;
        }
        else
        {
            throw new WrongMemberTypeException(CosemMemberType.METHOD);
        }
    }

    /// <summary>
    ///     Sets method parameter value.
    /// </summary>
    /// <param name="methodId">Method ID.</param>
    /// <param name="methodValue">Method value.</param>
    /// <exception cref="WrongMemberIdException"></exception>
    public void SetMethodValue(uint methodId, object methodValue)
    {
        if (methodId > 0 && methodId <= _methods.Count)
        {
            GetMethodById(methodId).SetValue(methodValue);
        }
        else
        {
            throw new WrongMemberIdException(CosemMemberType.METHOD, methodId, _methods.Count);
        }
    }

    /// <summary>
    ///     Sets method parameter value.
    /// </summary>
    /// <param name="methodName">Method name.</param>
    /// <param name="methodValue">Method value.</param>
    public void SetMethodValue(string methodName, object methodValue)
    {
        GetMethodByName(methodName).SetValue(methodValue);
    }

    /// <summary>
    ///     Sets method value in DLMS representation.
    /// </summary>
    /// <param name="methodId">Method ID.</param>
    /// <param name="dlmsMethodValue">Method value in DLMS representation.</param>
    public void SetMethodValueFromDLMSRepresentation(uint methodId, byte[] dlmsMethodValue)
    {
        GetMethodById(methodId).SetValueFromDLMSRepresentation(dlmsMethodValue);
    }

    /// <summary>
    ///     Sets method value in string representation.
    /// </summary>
    /// <param name="methodId">Method ID.</param>
    /// <param name="stringMethodValue">Method value in string representation.</param>
    public void SetMethodValueFromStringRepresentation(uint methodId, string stringMethodValue)
    {
        GetMethodById(methodId).SetValueFromStringRepresentation(stringMethodValue);
    }

    /// <summary>
    ///     Sets method value in XML representation.
    /// </summary>
    /// <param name="methodId">Method ID.</param>
    /// <param name="xmlMethodValue">Method value in XML representation.</param>
    public void SetMethodValueFromXmlRepresentation(uint methodId, XmlDocument xmlMethodValue)
    {
        GetMethodById(methodId).SetValueFromXMLRepresentation(xmlMethodValue);
    }

    /// <summary>
    ///     Sets method value in XML representation.
    /// </summary>
    /// <param name="methodId">Method ID.</param>
    /// <param name="xmlMethodValue">Method value in XML representation.</param>
    public void SetMethodValueFromXmlRepresentation(uint methodId, XmlNode xmlMethodValue)
    {
        GetMethodById(methodId).SetValueFromXMLRepresentation(xmlMethodValue);
    }

    /// <summary>
    ///     Sets access rights for given method.
    /// </summary>
    /// <param name="methodId">ID of method.</param>
    /// <param name="accessRights">Method access rights.</param>
    public void SetMethodAccessRights(uint methodId, MethodAccess accessRights)
    {
        GetMethodById(methodId).AccessRights = accessRights;
    }

    /// <summary>
    ///     Sets access rights for given method.
    /// </summary>
    /// <param name="methodName">Name of method.</param>
    /// <param name="accessRights">Method access rights.</param>
    public void SetMethodAccessRights(string methodName, MethodAccess accessRights)
    {
        GetMethodByName(methodName).AccessRights = accessRights;
    }

    /// <summary>
    ///     Return true if attribute is read from a meter, false otherwise.
    /// </summary>
    /// <param name="attributeId">ID of class attribute.</param>
    /// <returns>True if attribute is read from a meter, false otherwise.</returns>
    /// <exception cref="WrongMemberIdException"></exception>
    public bool IsAttributeRead(uint attributeId)
    {
        if (!AttributeWithGivenIdExists(attributeId))
        {
            throw new WrongMemberIdException(CosemMemberType.ATTRIBUTE, attributeId, AttributesCount);
        }

        return GetAttributeById(attributeId).IsRead();
    }

    /// <summary>
    ///     Return true if attribute can be written to a meter, false otherwise.
    /// </summary>
    /// <param name="attributeId">ID of class attribute.</param>
    /// <returns>True if attribute can be written to a meter, false otherwise.</returns>
    /// <exception cref="WrongMemberIdException"></exception>
    public bool IsAttributeWrite(uint attributeId)
    {
        if (!AttributeWithGivenIdExists(attributeId))
        {
            throw new WrongMemberIdException(CosemMemberType.ATTRIBUTE, attributeId, AttributesCount);
        }

        return GetAttributeById(attributeId).IsWrite();
    }

    /// <summary>
    ///     Return true if attribute can be read from/written to a meter, false otherwise.
    /// </summary>
    /// <param name="attributeId">ID of class attribute.</param>
    /// <returns>True if attribute can be read from/written to a meter, false otherwise.</returns>
    public bool IsAttributeReadWrite(uint attributeId)
    {
        // IsRead and IsWrite look only at the plain access modes. An attribute with an
        // authenticated mode therefore gives false from this and from the read-only and write-only
        // helpers below.
        return IsAttributeRead(attributeId) && IsAttributeWrite(attributeId);
    }

    /// <summary>
    ///     Return true if attribute can be read from a meter only, false otherwise.
    /// </summary>
    /// <param name="attributeId">ID of class attribute.</param>
    /// <returns>True if attribute can be read from a meter only, false otherwise.</returns>
    public bool IsAttributeReadOnly(uint attributeId)
    {
        return IsAttributeRead(attributeId) && !IsAttributeWrite(attributeId);
    }

    /// <summary>
    ///     Return true if attribute can be written to a meter only, false otherwise.
    /// </summary>
    /// <param name="attributeId">ID of class attribute.</param>
    /// <returns>True if attribute can be written to a meter only, false otherwise.</returns>
    public bool IsAttributeWriteOnly(uint attributeId)
    {
        return IsAttributeWrite(attributeId) && !IsAttributeRead(attributeId);
    }

    /// <summary>
    ///     Returns true if method can be invoked, false otherwise.
    /// </summary>
    /// <param name="methodId">ID of class method.</param>
    /// <returns>True if method can be invoked, false otherwise.</returns>
    /// <exception cref="WrongMemberIdException"></exception>
    public bool IsMethodAllowed(uint methodId)
    {
        if (methodId > 0 && methodId <= _methods.Count)
        {
            // Valid Ids are 1..MethodsCount; 0 and larger values throw.
            return _methods[(int)methodId - 1].IsAllowed();
        }

        throw new WrongMemberIdException(CosemMemberType.METHOD, methodId, _methods.Count);
    }

    /// <summary>
    ///     Returns true if method cannot be invoked, false otherwise.
    /// </summary>
    /// <param name="methodId">ID of class method.</param>
    /// <returns>True if method cannot be invoked, false otherwise.</returns>
    public bool IsMethodDenied(uint methodId)
    {
        return !IsMethodAllowed(methodId);
    }

    #endregion

    #region Protected methods

    /// <summary>
    ///     Initializes COSEM class attributes and methods.
    /// </summary>
    protected abstract void init();

    /// <summary>
    ///     Initializes COSEM class attributes and methods names lists.
    /// </summary>
    protected void classMembersNamesInit()
    {
        // The names are a snapshot in list order. They are not refreshed when SetAttribute or
        // SetMethod replaces a member, and both lists stay null until this runs.
        _attributesNames = new();
        foreach (var attribute in Attributes)
        {
            _attributesNames.Add(attribute.Name);
        }

        _methodsNames = new();
        foreach (var method in Methods)
        {
            _methodsNames.Add(method.Name);
        }
    }

    #endregion
    #region Representations methods

    /// <summary>
    ///     Method set members for this COSEM object from string representation.
    /// </summary>
    /// <param name="stringRepresentation">String representation of a COSEM object.</param>
    public void SetFromStringRepresentation(string stringRepresentation)
    {
        // Null input reinitialises the members through init() instead of parsing.
        if (stringRepresentation == null)
        {
            init();
            return;
        }

        uint i = 0;
        try
        {
            // One character is dropped from each end, unchecked; these are the parentheses written
            // by ConvertToStringRepresentation. The rest is split on ';', so member values must
            // not contain ';'. For two attributes and one method the expected form is "(a;b;c)".
            stringRepresentation = stringRepresentation.Remove(0, 1);
            stringRepresentation = stringRepresentation.Remove(stringRepresentation.Length - 1, 1);
            var membersRepresentations = stringRepresentation.Split(';');

            foreach (var attribute in _attributes)
            {
                // Assignment is positional, as in the DLMS form: attributes first, then methods.
                // If parts are missing this throws, and members set before that point keep their
                // new values. Extra parts are ignored.
                attribute.SetValueFromStringRepresentation(membersRepresentations[i++]);
            }

            foreach (var method in Methods)
            {
                method.SetValueFromStringRepresentation(membersRepresentations[i++]);
            }
        }
        catch (Exception ex)
        {
            throw new WrongValueRepresentationException(Messages.msgWrongStringRepresentation + " " + Messages.msgWrongValue, stringRepresentation, ex);
        }
    }

    /// <summary>
    ///     Method set members for this COSEM object from xml representation.
    /// </summary>
    /// <param name="xmlRepresentation">XML representation of a COSEM object.</param>
    public void SetFromXMLRepresentation(XmlDocument xmlRepresentation)
    {
        if (xmlRepresentation == null)
        {
            init();
            return;
        }

        try
        {
            uint i = 1;

            var xmlAttributesNodes = xmlRepresentation.SelectNodes("//Attribute");
            if (xmlAttributesNodes == null)
            {
                throw new ArgumentException(string.Format(Messages.msgNoXmlNode, "//Attribute"));
            }

            foreach (XmlNode node in xmlAttributesNodes)
            {
                // Attributes are matched by their Id attribute, so their order in the document
                // does not matter. Attributes absent from the document keep their current values.
                // Attribute elements are searched at any depth.
                var attributeId = uint.Parse(node.Attributes["Id"].InnerText);
                SetAttrValueFromXmlRepresentation(attributeId, node);
            }

            i = 1;
            var xmlMethodsNodes = xmlRepresentation.SelectNodes("//Method");
            if (xmlMethodsNodes == null)
            {
                throw new ArgumentException(string.Format(Messages.msgNoXmlNode, "//Method"));
            }

            foreach (XmlNode node in xmlMethodsNodes)
            {
                // Methods, unlike attributes, are matched by document order: the first Method
                // element sets method 1. A Method element beyond MethodsCount throws and is
                // rewrapped below.
                SetMethodValueFromXmlRepresentation(i++, node);
            }
        }
        catch (Exception ex)
        {
            throw new WrongValueRepresentationException(Messages.msgWrongXmlRepresentation, xmlRepresentation.InnerXml, ex);
        }
    }

    /// <summary>
    ///     Method set members for this COSEM object from DLMS representation.
    /// </summary>
    /// <param name="dlmsRepresentation">DLMS representation of a COSEM object.</param>
    public void SetFromDlmsRepresentation(byte[] dlmsRepresentation)
    {
        // Null or empty input is not an error; the members are reinitialised through init()
        // instead.
        if (dlmsRepresentation == null || dlmsRepresentation.Length == 0)
        {
            init();
            return;
        }

        var index = 0;
        try
        {
            var dataTypesValues = new List<byte[]>();
            // The whole stream is split into encoded values before any member is touched, so a
            // failure in this loop leaves every member unchanged. Each call advances index past
            // one value.
            while (index < dlmsRepresentation.Length)
            {
                var dataTypeValue = CosemDataTypesConverter.ExtractValueBytes(dlmsRepresentation, ref index);
                dataTypesValues.Add(dataTypeValue);
            }

            index = 0;
            // Values are assigned by position, attributes in list order and then methods, which is
            // the order ConvertToDlmsRepresentation writes. If there are too few values, this
            // fails part-way with the earlier members already overwritten. Surplus values are
            // ignored.
            foreach (var attribute in _attributes)
            {
                attribute.SetValueFromDLMSRepresentation(dataTypesValues[index++]);
            }

            foreach (var method in Methods)
            {
                method.SetValueFromDLMSRepresentation(dataTypesValues[index++]);
            }
        }
        catch (WrongValueRepresentationException)
        {
            // Representation errors raised by members pass through unchanged. Any other exception
            // is rewrapped with only its message, without the inner exception.
            throw;
        }
        catch (Exception ex)
        {
            throw new WrongValueRepresentationException("dlms", ex.Message);
        }
    }

    /// <summary>
    ///     Method converts all required members of this COSEM object to one string representation.
    /// </summary>
    /// <returns>String representation of a COSEM object.</returns>
    public string ConvertToStringRepresentation()
    {
        var stringRepresentation = "(";
        foreach (var attribute in _attributes)
        {
            stringRepresentation += $"{attribute.ConvertToStringRepresentation()};";
        }

        foreach (var method in Methods)
        {
            stringRepresentation += $"{method.ConvertToStringRepresentation()};";
        }

        // Each member is followed by ';' and the last one is removed here, giving "(a;b;c)" in the
        // order SetFromStringRepresentation reads.
        stringRepresentation = stringRepresentation.Remove(stringRepresentation.Length - 1, 1);
        stringRepresentation += ")";

        return stringRepresentation;
    }

    /// <summary>
    ///     Method converts all required members of this COSEM object to one xml representation.
    /// </summary>
    /// <returns>XML representation of a COSEM object.</returns>
    public XmlDocument ConvertToXMLRepresentation(bool showDescriptions, bool showHexValues)
    {
        var xmlRepresentation = CreateXmlRepresentationHeader(showDescriptions);
        var xmlClass = xmlRepresentation.SelectSingleNode("//Class");
        if (xmlClass == null)
        {
            throw new ArgumentException(string.Format(Messages.msgNoXmlNode, "//Class"));
        }

        foreach (var attribute in _attributes)
        {
            const bool showMemberReadFromMeter = false;
            var attributeXmlDoc = attribute.ConvertToXMLRepresentation(showDescriptions, showHexValues, showMemberReadFromMeter);
            if (attributeXmlDoc == null)
            {
                // A member without XML, or without an Attribute node, is left out silently.
                // Attributes read back by Id, so the others are unaffected.
                continue;
            }

            var attributeXml = attributeXmlDoc.SelectSingleNode("//Attribute");
            if (attributeXml == null)
            {
                continue;
            }

            // ImportNode is required because the node belongs to the member's own XmlDocument.
            // Appending it directly would throw.
            attributeXml = xmlRepresentation.ImportNode(attributeXml, true);
            xmlClass.AppendChild(attributeXml);
        }

        foreach (var method in _methods)
        {
            const bool showMemberReadFromMeter = false;
            var methodXmlDoc = method.ConvertToXMLRepresentation(showDescriptions, showHexValues, showMemberReadFromMeter);
            if (methodXmlDoc == null)
            {
                // A member without XML, or without a Method node, is left out silently.
                // SetFromXMLRepresentation assigns methods by order, so on read-back a skipped
                // method shifts the ones after it.
                continue;
            }

            var methodXml = methodXmlDoc.SelectSingleNode("//Method");
            if (methodXml == null)
            {
                continue;
            }

            methodXml = xmlRepresentation.ImportNode(methodXml, true);
            xmlClass.AppendChild(methodXml);
        }

        xmlRepresentation.AppendChild(xmlClass);
        return xmlRepresentation;
    }

    /// <summary>
    ///     Get whole DLMS representation of CosemObject
    /// </summary>
    /// <returns>DLMS representation of a COSEM object.</returns>
    public byte[] ConvertToDlmsRepresentation()
    {
        // The order must match SetFromDlmsRepresentation, which reads the concatenated values back
        // by position: attributes in list order, then methods.
        var cosemObjectDlms = new List<byte>();
        foreach (var attribute in _attributes)
        {
            cosemObjectDlms.AddRange(attribute.ConvertToDLMSRepresentation());
        }

        foreach (var method in _methods)
        {
            cosemObjectDlms.AddRange(method.ConvertToDLMSRepresentation());
        }

        return cosemObjectDlms.ToArray();
    }

    /// <summary>
    ///     Creates XML representation header of the COSEM object.
    /// </summary>
    /// <param name="showDescriptions">Whether to show descriptions and other COSEM object info or not.</param>
    /// <returns>Xml document.</returns>
    public XmlDocument CreateXmlRepresentationHeader(bool showDescriptions)
    {
        var xmlRepresentation = new XmlDocument();
        return CreateXmlRepresentationHeader(showDescriptions, xmlRepresentation, this);
    }

    /// <summary>
    ///     Creates XML representation header of a given COSEM class.
    /// </summary>
    /// <param name="showDescriptions">Whether to show descriptions and other COSEM interface class info or not.</param>
    /// <param name="xmlRepresentation">XML representation.</param>
    /// <param name="cosemClass">Cosem class instance.</param>
    /// <returns>Xml document.</returns>
    public static XmlDocument CreateXmlRepresentationHeader(bool showDescriptions, XmlDocument xmlRepresentation, CosemClass cosemClass)
    {
        // The document passed in must be empty, because XmlDocument throws on a second declaration
        // or a second root element. Only the class Id is written unless showDescriptions is set.
        var xmlDeclaration = xmlRepresentation.CreateXmlDeclaration("1.0", null, null);
        xmlRepresentation.PrependChild(xmlDeclaration);

        var xmlClass = xmlRepresentation.CreateElement("Class");
        xmlClass.SetAttribute("Id", $"{cosemClass.ClassId}");

        if (showDescriptions)
        {
            xmlClass.SetAttribute("Version", $"{cosemClass.ClassVersion}");
            xmlClass.SetAttribute("Name", cosemClass.Name);
            xmlClass.SetAttribute("Obis", cosemClass.LogicalName.ToString());
            xmlClass.SetAttribute("ShortName", $"{cosemClass.ShortName}");
            xmlClass.SetAttribute("Description", cosemClass.Description);
        }

        xmlRepresentation.AppendChild(xmlClass);

        return xmlRepresentation;
    }

    /// <summary>
    ///     Returns string representation of the COSEM object.
    /// </summary>
    /// <returns>String representation of a COSEM object.</returns>
    public override string ToString()
    {
        return ConvertToStringRepresentation();
    }

    /// <summary>
    ///     Compares representations and access rights of two COSEM objects.
    /// </summary>
    /// <returns>True if the COSEM objects the same, false otherwise.</returns>
    public bool Equals(CosemClass comparedCosemClass)
    {
        // This is an overload, not an override of object.Equals, and the class does not implement
        // IEquatable. So ==, Dictionary and HashSet still compare by reference.
        if (comparedCosemClass == null)
        {
            return false;
        }

        try
        {
            // The full XML with descriptions and hex values is compared. Name, OBIS code, version,
            // short name, description and every member value must therefore match. Access rights
            // are compared separately below as packed ulong values.
            var thisCosemClassString = ConvertToXMLRepresentation(true, true).InnerXml;
            var comparedCosemClassString = comparedCosemClass.ConvertToXMLRepresentation(true, true).InnerXml;
            if (thisCosemClassString != comparedCosemClassString)
            {
                return false;
            }

            var thisCosemClassAccessRights = AccessRight.ConvertAccessRightsToULong(AccessRights, ClassId, ClassVersion);
            var comparedCosemClassAccessRights = AccessRight.ConvertAccessRightsToULong(comparedCosemClass.AccessRights, comparedCosemClass.ClassId, comparedCosemClass.ClassVersion);
            if (thisCosemClassAccessRights != comparedCosemClassAccessRights)
            {
                return false;
            }

            return true;
        }
        catch (Exception)
        {
            // Any failure during conversion counts as not equal.
            return false;
        }
    }

    /// <summary>
    ///     Tell if this COSEM class contains Unit and Scaler members
    /// </summary>
    /// <returns>True if the class contains Unit and Scaler, false otherwise.</returns>
    public bool ContainsUnitAndScaler()
    {
        return (ClassId == (int)CosemClassInformations.CosemClassIds.Register) || (ClassId == (int)CosemClassInformations.CosemClassIds.ExtendedRegister) || (ClassId == (int)CosemClassInformations.CosemClassIds.DemandRegister);
    }

    /// <summary>
    ///     Tell if class with given class ID contains Unit and Scaler
    /// </summary>
    /// <param name="classId">COSEM interface class identifier.</param>
    /// <returns>True if the class contains Unit and Scaler, false otherwise.</returns>
    public static bool ContainsUnitAndScaler(uint classId)
    {
        return ((classId == (int)CosemClassInformations.CosemClassIds.Register) || (classId == (int)CosemClassInformations.CosemClassIds.ExtendedRegister) || (classId == (int)CosemClassInformations.CosemClassIds.DemandRegister));
    }

    /// <summary>
    ///     Tell if attributes names contains this attribute name
    /// </summary>
    /// <returns>True if the attribute name exists, false otherwise.</returns>
    public bool ContainsAttribute(string attributeName)
    {
        return !(AttributesNames.IndexOf(attributeName) == -1);
    }
    #endregion
}
