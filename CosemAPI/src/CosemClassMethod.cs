/*
 * Specializes a COSEM member for methods: the constructor marks it as METHOD, and the
 * access-rights setter stores a copy in the owning class's per-method access table. Three checks
 * report whether the method may be invoked freely, only after authentication, or not at all.
 * SetValue tags type errors as method errors.
 */
#region Using section

using ElneLio;
using System;
using CosemAPI.Enums;
using CosemAPI.Structures;
using CosemDlmsUtilities;
using static CosemDlmsUtilities.CosemTypes.CosemDataTypes;
using CosemDlmsUtilities.Exceptions;
using log4net;

#endregion Using section

namespace CosemAPI
{
    public abstract class CosemClassMethod : CosemClassMember
    {
        #region Constructors & initializers

        protected CosemClassMethod(string name, uint id, string description, Types valueCosemType, System.Type ValueType, CosemClass ic)
            : base(name, id, description, ic, valueCosemType, ValueType)
        {
            MemberType = CosemMemberType.METHOD;
        }
        #endregion Constructors & initializers

        #region Public properties

        /// <summary>
        /// Access rights to attribut
        /// </summary>
        public MethodAccess AccessRights
        {
            get { return accessRights; }
            set
            {
                accessRights = value;
                if (IC != null && IC.AccessRights != null)
                {
                    // The class table is indexed from zero while method ids start at one, so Id 1
                    // writes index 0. A Clone of the value is stored, not the same reference.
                    IC.AccessRights.MethodsAccess[(int)Id - 1] = value.Clone();
                }
            }
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Only the ACCESS mode counts. With no rights set, it returns false and logs the logical
        /// name and method id at debug level.
        /// </summary>
        public bool IsAllowed()
        {
            if (AccessRights != null)
            {
                return AccessRights.AccessMode == MethodAccessMode.ACCESS;
            }
            _logger.Debug("Access rights are not defined. " + string.Format("Method: {0}", (IC == null || IC.LogicalName is null ? "null" : IC.LogicalName.ToString()) + ":" + Id.ToString()));
            return false;
        }

        public bool IsAuthenticatedAllowed()
        {
            if (AccessRights != null)
            {
                // Only AUTHENTICATED_ACCESS counts; plain ACCESS returns false here.
                return AccessRights.AccessMode == MethodAccessMode.AUTHENTICATED_ACCESS;
            }
            _logger.Debug("Access rights are not defined. " + string.Format("Method: {0}", (IC == null || IC.LogicalName is null ? "null" : IC.LogicalName.ToString()) + ":" + Id.ToString()));
            return false;
        }

        public bool IsDenied()
        {
            // True when neither mode applies, including when no rights are set, in which case both
            // checks log.
            return !IsAllowed() && !IsAuthenticatedAllowed();
        }

        public override void SetValue(object objMethodValue)
        {
            try
            {
                if (objMethodValue == null || objMethodValue.GetType() == this.ValueType)
                {
                    this.Value = objMethodValue;
                }
                else
                {
                    // Applies the base's exact-type rule, but the exception carries METHOD.
                    throw new WrongMemberTypeException(CosemMemberType.METHOD, this.ValueType);
                }
            }
            catch (Exception error)
            {
                string valStr = objMethodValue == null ? "null" : objMethodValue.ToString();
                string addInfo = $"Wrong value: {valStr}.";
                _logger.Error("CosemClassMethod.SetValue - Unsuccessful attribute value setting. " + addInfo, error);
                throw;
            }
        }

        #endregion Public methods

        #region Private/Protected fields

        /// <summary>
        /// Backing field for AccessRights. Setting it directly skips the copy into the class table.
        /// </summary>
        protected MethodAccess accessRights;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CosemClassMethod));

        #endregion Private/Protected fields
    }
}
