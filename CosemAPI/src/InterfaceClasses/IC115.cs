/*
 * Describes the COSEM Token gateway interface class (class id 115) for class version 0. It has six
 * attributes for the last token: its raw bytes, arrival time, description list, delivery method
 * and status structure. It has one method, which enters a token. init builds both lists and stores
 * the constructor's logical name in attribute 1. Any other version causes a
 * NotImplementedException, which is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using log4net;
using CosemAPI.Properties;
using CosemAPI.Attributes;
using CosemAPI.Methods;

namespace CosemAPI.InterfaceClasses
{
    /// <summary>
    /// Class representing IC115 - Token gateway.
    /// </summary>
    public sealed class IC115 : CosemClass
    {
        /// <summary>
        /// Shared logger, used only when init fails.
        /// </summary>
        private static readonly ILog _logger = 
            LogManager.GetLogger(typeof(IC115));

        #region constructors
        /// <summary>
        /// Empty OBIS code and version 0, the only version init accepts.
        /// </summary>
        public IC115() :
            this(CosemDlmsUtilities.CosemObisCode.Empty, 0U) { }

        public IC115(uint classVersion) :
            this(CosemDlmsUtilities.CosemObisCode.Empty, classVersion) { }

        public IC115(CosemDlmsUtilities.CosemObisCode logicalName) :
            this(logicalName, 0U) { }

        /// <summary>
        /// All the shorter constructors delegate here. init reads the name and version back.
        /// </summary>
        public IC115(CosemDlmsUtilities.CosemObisCode logicalName, uint classVersion)
            : base(logicalName, classVersion) { }
        #endregion constructors

        #region methods
        protected override void init()
        {
            try
            {
                this.Name = "Token gateway";
                this.ShortName = 0;
                this.Description = "An instance of the “Token gateway” IC implements the Token Carrier Interface.";
                this.ClassId = 115;

                // New lists on each init, so repeated calls do not duplicate members.
                this.Attributes = new List<CosemClassAttribute>();
                this.Methods = new List<CosemClassMethod>();

                if (this.ClassVersion == 0)
                {
                    this.Attributes.Add(new SimpleAttribute(
                        "logical_name",
                        1,
                        "Obis code",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.OCTET_STRING,
                        typeof(CosemDlmsUtilities.CosemObisCode),
                        this));

                    this.Attributes.Add(new SimpleAttribute(
                        "token",
                        2,
                        "Contains the unprocessed octet string of the most recently received or token for the purpose of capture in a history profile.",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.OCTET_STRING,
                        typeof(CosemDlmsUtilities.CosemTypes.OctetString),
                        this));
                    // The token time is kept as a raw OctetString, not decoded into a
                    // DateTimeType.
                    this.Attributes.Add(new SimpleAttribute(
                        "token_time",
                        3,
                        "Contains, for the most recently received and processed token, the time and date at which a received token arrived at the DLMS/COSEM server.",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.OCTET_STRING,
                        typeof(CosemDlmsUtilities.CosemTypes.OctetString),
                        this));
                    // An array attribute. The first type is the list type, the COSEM type applies
                    // to each element, and each element is held as an OctetString.
                    this.Attributes.Add(new SimpleArrayAttribute(
                        "token_description",
                        4,
                        "Contains a description of the token for the most recently received and processed token which is supplied by the meter’s application program.",
                        typeof(List<CosemDlmsUtilities.CosemTypes.OctetString>),
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.OCTET_STRING,
                        typeof(CosemDlmsUtilities.CosemTypes.OctetString),
                        this));

                    // The description is left empty. The allowed values come from
                    // Enums.TokenDeliveryMethod.
                    this.Attributes.Add(new EnumAttribute(
                        "token_delivery_method",
                        5,
                        "",
                        typeof(Enums.TokenDeliveryMethod),
                        this));
                    // Attribute 6 is a structure whose fields are defined by
                    // Structures.TokenDeliveryStatus.
                    this.Attributes.Add(new StructureAttribute(
                        "token_status",
                        6,
                        "Structure containing a generic enumeration that shows the status of the last token operation and an optional bit-string",
                        typeof(Structures.TokenDeliveryStatus),
                        this));

                    // The only method takes the token as an OCTET_STRING argument held as an
                    // OctetString.
                    this.Methods.Add(new SimpleMethod(
                        "enter(data)",
                        1,
                        "Enter token",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.OCTET_STRING,
                        typeof(CosemDlmsUtilities.CosemTypes.OctetString),
                        this));

                    // Set after the Add calls, so attribute 1 exists when it is written.
                    this.SetAttributeValue(1, this.LogicalName);
                }
                else
                {
                    // Any version other than 0 ends here, with the version and class id 115 in the
                    // message.
                    throw new NotImplementedException(
                        string.Format(
                            Messages.msgClassVersionNotImplemented,
                            this.ClassVersion,
                            this.ClassId));
                }

                this.classMembersNamesInit();

            }
            catch (Exception ex)
            {
                // Logs with the runtime type name and rethrows the original exception unchanged.
                _logger.Error(
                    "Unsuccessful initialization of class " + this.GetType().Name + ".",
                    ex);
                throw;
            }
        }
        #endregion methods
    }
}
