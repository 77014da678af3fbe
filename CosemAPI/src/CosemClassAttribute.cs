#region

using CosemAPI.Enums;
using CosemAPI.Structures;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using log4net;
using System;

#endregion

namespace CosemAPI;

/// <summary>
///     COSEM class attribute.
/// </summary>
public abstract class CosemClassAttribute : CosemClassMember
{
    #region Private fields

    private static readonly ILog _logger = LogManager.GetLogger(typeof(CosemClassAttribute));

    /// <summary>
    ///     Access rights to this attribute of COSEM interface.
    /// </summary>
    protected AttributeAccess accessRights;

    #endregion
    #region Constructors

    /// <summary>
    ///     Constructor.
    /// </summary>
    /// <param name="name">Name of attribute.</param>
    /// <param name="id">Attribute identifier.</param>
    /// <param name="description">Attribute description.</param>
    /// <param name="valueCosemType">COSEM type of attribute value.</param>
    /// <param name="valueType">Type of attribute value.</param>
    /// <param name="ic">COSEM interface class instance to which this attribute belongs.</param>
    protected CosemClassAttribute(string name, uint id, string description, CosemDataTypes.Types valueCosemType, Type valueType, CosemClass ic) : base(name, id, description, ic, valueCosemType, valueType)
    {
        MemberType = CosemDlmsUtilities.CosemMemberType.ATTRIBUTE;
    }

    #endregion
    #region Public methods and properties

    /// <summary>
    ///     Attribute access rights.
    /// </summary>
    public AttributeAccess AccessRights
    {
        get => accessRights;
        set
        {
            accessRights = value;
            if (IC != null && IC.AccessRights != null)
            {
                // This keeps the class-level AccessRight in step with the attribute, at position
                // Id - 1. A clone is stored, so later changes to the value assigned here do not
                // reach the class-level entry. The step is skipped while IC.AccessRights is still
                // null.
                IC.AccessRights.AttributesAccess[(int)Id - 1] = value.Clone();
            }
        }
    }

    /// <summary>
    ///     Is attribute of NULL-type?
    /// </summary>
    public bool IsNullValue =>
        Value == null ||
        ValueCosemType == CosemDataTypes.Types.NULL_DATA ||
        (ValueCosemType == CosemDataTypes.Types.CHOICE && ValueCosemTypeWhenChoice == CosemDataTypes.Types.NULL_DATA);
    /// <summary>
    ///     Wether the parameter was read from meter
    /// </summary>
    public bool WasReadFromMeter { get; private set; }

    /// <summary>
    ///     Is attribute not accessible?
    /// </summary>
    /// <returns>True if attribute is not accessible, false otherwise.</returns>
    public bool IsNotAccessible()
    {
        if (AccessRights != null)
        {
            return AccessRights.AccessMode == AttributeAccessMode.NO_ACCESS;
        }
        _logger.Debug("Access rights are not defined. " + string.Format("Attribute: {0}", (IC == null || IC.LogicalName == null ? "null" : IC.LogicalName.ToString()) + ":" + Id));
        // Undefined access rights count as not accessible here, while every read, write and
        // authenticated check below returns false for them.
        return true;

    }

    /// <summary>
    ///     Is attribute readable?
    /// </summary>
    /// <returns>True if attribute is readable, false otherwise.</returns>
    public bool IsRead()
    {
        if (AccessRights != null)
        {
            // Only the plain modes count. AUTHENTICATED_READ_ONLY and AUTHENTICATED_READ_AND_WRITE
            // give false here and are reported by IsAuthenticatedRead instead.
            return AccessRights.AccessMode == AttributeAccessMode.READ_ONLY ||
               AccessRights.AccessMode == AttributeAccessMode.READ_AND_WRITE;
        }
        _logger.Debug("Access rights are not defined. " + string.Format("Attribute: {0}", (IC == null || IC.LogicalName == null ? "null" : IC.LogicalName.ToString()) + ":" + Id));
        return false;

    }

    /// <summary>
    ///     Is attribute writable?
    /// </summary>
    /// <returns>True if attribute is writable, false otherwise.</returns>
    public bool IsWrite()
    {
        if (AccessRights != null)
        {
            // Only the plain modes count. Authenticated write modes give false here and are
            // reported by IsAuthenticatedWrite instead.
            return AccessRights.AccessMode == AttributeAccessMode.WRITE_ONLY ||
               AccessRights.AccessMode == AttributeAccessMode.READ_AND_WRITE;
        }
        _logger.Debug("Access rights are not defined. " + string.Format("Attribute: {0}", (IC == null || IC.LogicalName == null ? "null" : IC.LogicalName.ToString()) + ":" + Id));
        return false;

    }

    /// <summary>
    ///     Is attribute readable and writable?
    /// </summary>
    /// <returns>True if attribute is readable and writable, false otherwise.</returns>
    public bool IsReadWrite()
    {
        if (AccessRights != null)
        {
            return AccessRights.AccessMode == AttributeAccessMode.READ_AND_WRITE;
        }
        _logger.Debug("Access rights are not defined. " + string.Format("Attribute: {0}", (IC == null || IC.LogicalName == null ? "null" : IC.LogicalName.ToString()) + ":" + Id));
        return false;

    }

    /// <summary>
    ///     Is attribute readable only?
    /// </summary>
    /// <returns>True if attribute is readable only, false otherwise.</returns>
    public bool IsReadOnly()
    {
        if (AccessRights != null)
        {
            return AccessRights.AccessMode == AttributeAccessMode.READ_ONLY;
        }
        _logger.Debug("Access rights are not defined. " + string.Format("Attribute: {0}", (IC == null || IC.LogicalName == null ? "null" : IC.LogicalName.ToString()) + ":" + Id));
        return false;

    }

    /// <summary>
    ///     Is attribute writable only?
    /// </summary>
    /// <returns>True if attribute is writable only, false otherwise.</returns>
    public bool IsWriteOnly()
    {
        if (AccessRights != null)
        {
            return accessRights.AccessMode == AttributeAccessMode.WRITE_ONLY;
        }
        _logger.Debug("Access rights are not defined. " + string.Format("Attribute: {0}", (IC == null || IC.LogicalName == null ? "null" : IC.LogicalName.ToString()) + ":" + Id));
        return false;

    }

    /// <summary>
    ///     Is attribute authenticated and readable?
    /// </summary>
    /// <returns>True if attribute is authenticated and readable, false otherwise.</returns>
    public bool IsAuthenticatedRead()
    {
        if (AccessRights != null)
        {
            return AccessRights.AccessMode == AttributeAccessMode.AUTHENTICATED_READ_ONLY ||
               AccessRights.AccessMode == AttributeAccessMode.AUTHENTICATED_READ_AND_WRITE;
        }
        _logger.Debug("Access rights are not defined. " + string.Format("Attribute: {0}", (IC == null || IC.LogicalName == null ? "null" : IC.LogicalName.ToString()) + ":" + Id));
        return false;

    }

    /// <summary>
    ///     Is attribute authenticated and readable only?
    /// </summary>
    /// <returns>True if attribute is authenticated and readable only, false otherwise.</returns>
    public bool IsAuthenticatedReadOnly()
    {
        if (AccessRights != null)
        {
            return AccessRights.AccessMode == AttributeAccessMode.AUTHENTICATED_READ_ONLY;
        }
        _logger.Debug("Access rights are not defined. " + string.Format("Attribute: {0}", (IC == null || IC.LogicalName == null ? "null" : IC.LogicalName.ToString()) + ":" + Id));
        return false;

    }

    /// <summary>
    ///     Is attribute authenticated and writable?
    /// </summary>
    /// <returns>True if attribute is authenticated and writable, false otherwise.</returns>
    public bool IsAuthenticatedWrite()
    {
        if (AccessRights != null)
        {
            return AccessRights.AccessMode == AttributeAccessMode.AUTHENTICATED_WRITE_ONLY || AccessRights.AccessMode == AttributeAccessMode.AUTHENTICATED_READ_AND_WRITE;
        }
        _logger.Debug("Access rights are not defined. " + string.Format("Attribute: {0}", (IC == null || IC.LogicalName == null ? "null" : IC.LogicalName.ToString()) + ":" + Id));
        return false;

    }

    /// <summary>
    ///     Is attribute authenticated and writable only?
    /// </summary>
    /// <returns>True if attribute is authenticated and writable only, false otherwise.</returns>
    public bool IsAuthenticatedWriteOnly()
    {
        if (AccessRights != null)
        {
            return AccessRights.AccessMode == AttributeAccessMode.AUTHENTICATED_WRITE_ONLY;
        }
        _logger.Debug("Access rights are not defined. " + string.Format("Attribute: {0}", (IC == null || IC.LogicalName == null ? "null" : IC.LogicalName.ToString()) + ":" + Id));
        return false;

    }

    /// <summary>
    ///     Is attribute authenticated, readable and writable?
    /// </summary>
    /// <returns>True if attribute is authenticated, readable and writable, false otherwise.</returns>
    public bool IsAuthenticatedReadWrite()
    {
        if (AccessRights != null)
        {
            return AccessRights.AccessMode == AttributeAccessMode.AUTHENTICATED_READ_AND_WRITE;
        }
        _logger.Debug("Access rights are not defined. " + string.Format("Attribute: {0}", (IC == null || IC.LogicalName == null ? "null" : IC.LogicalName.ToString()) + ":" + Id));
        return false;

    }

    #endregion
    #region Public help methods

    public void Touch()
    {
        // This only ever sets the flag to true, and the setter is private, so once touched it
        // stays set for the life of the instance.
        WasReadFromMeter = true;
    }

    #endregion
}
