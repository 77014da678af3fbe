/*
 * Describes the COSEM Credit interface class (class id 112) for class version 0. It defines eleven
 * attributes: the current credit amount, its type, priority, thresholds, configuration bits,
 * status, preset amount and period. It also defines three methods that adjust, set or invoke the
 * credit. The constructors only forward the logical name and version to the base class. init
 * builds the attribute and method lists, stores the logical name in attribute 1 and then runs
 * classMembersNamesInit. Any other class version is rejected with NotImplementedException, which
 * is logged and rethrown.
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
    /// Class representing IC112 - Credit.
    /// </summary>
    public sealed class IC112 : CosemClass
    {
        /// <summary>
        /// Shared by all instances and used only when init fails.
        /// </summary>
        private static readonly ILog _logger = 
            LogManager.GetLogger(typeof(IC112));

        #region constructors
        /// <summary>
        /// Uses the empty OBIS code and version 0, the only version init can build.
        /// </summary>
        public IC112() :
            this(CosemDlmsUtilities.CosemObisCode.Empty, 0U) { }

        public IC112(uint classVersion) :
            this(CosemDlmsUtilities.CosemObisCode.Empty, classVersion) { }

        public IC112(CosemDlmsUtilities.CosemObisCode logicalName) :
            this(logicalName, 0U) { }

        /// <summary>
        /// Every other constructor funnels into this one. init reads the stored name and version
        /// back.
        /// </summary>
        public IC112(CosemDlmsUtilities.CosemObisCode logicalName, uint classVersion)
            : base(logicalName, classVersion) { }
        #endregion constructors

        #region methods
        protected override void init()
        {
            try
            {
                this.Name = "Credit";
                this.ShortName = 0;
                this.Description = "Instances of the “Credit” IC allow the management of a credit that can be consumed by charges.";
                this.ClassId = 112;

                // Replaced on every init, so members never accumulate across calls.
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

                    // The amounts and thresholds (attributes 2, 5, 6, 9 and 10) all use
                    // DOUBLE_LONG mapped to int. They are therefore signed 32-bit values, from
                    // -2147483648 to 2147483647.
                    this.Attributes.Add(new SimpleAttribute(
                        "current_credit_amount",
                        2,
                        "Provides the credit value of this particular “Credit” object.",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.DOUBLE_LONG,
                        typeof(int),
                        this));

                    // EnumAttribute takes no COSEM type argument. The allowed values come from
                    // Enums.CreditType.
                    this.Attributes.Add(new EnumAttribute(
                        "credit_type",
                        3,
                        "Identifies the type of Credit that this object represents.",
                        typeof(Enums.CreditType),
                        this));

                    // UNSIGNED is mapped to byte, so the priority is limited to 0..255.
                    this.Attributes.Add(new SimpleAttribute(
                        "priority",
                        4,
                        "Describes the activation priority of this “Credit” object.",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.UNSIGNED,
                        typeof(byte),
                        this));

                    this.Attributes.Add(new SimpleAttribute(
                        "warning_threshold",
                        5,
                        "Holds a threshold value for current_credit_amount.",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.DOUBLE_LONG,
                        typeof(int),
                        this));

                    this.Attributes.Add(new SimpleAttribute(
                        "limit",
                        6,
                        "This attribute holds a threshold value for current_credit_amount.",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.DOUBLE_LONG,
                        typeof(int),
                        this));

                    // The configuration is kept as a BitString. Method 3's description depends on
                    // bit 1 of it.
                    this.Attributes.Add(new SimpleAttribute(
                        "credit_configuration",
                        7,
                        "Allows configuring the behaviour of the “Credit” object.",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.BIT_STRING,
                        typeof(CosemDlmsUtilities.CosemTypes.BitString),
                        this));

                    // The status is another enum-backed attribute, taking its values from
                    // Enums.CreditStatus.
                    this.Attributes.Add(new EnumAttribute(
                        "credit_status",
                        8,
                        "Driven by the prepayment application to indicate the state that the “Credit” object is in.",
                        typeof(Enums.CreditStatus),
                        this));

                    this.Attributes.Add(new SimpleAttribute(
                        "preset_credit_amount",
                        9,
                        "This attribute is a value that is set as an initial amount of credit that is available for the “Credit” object.",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.DOUBLE_LONG,
                        typeof(int),
                        this));

                    this.Attributes.Add(new SimpleAttribute(
                        "credit_available_threshold",
                        10,
                        "A threshold value related to the “Account” object available_credit.",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.DOUBLE_LONG,
                        typeof(int),
                        this));

                    // The period travels as an OCTET_STRING but is held in memory as a
                    // DateTimeType.
                    this.Attributes.Add(new SimpleAttribute(
                        "period",
                        11,
                        "Holds the time at which the current_credit_amount is set automatically to the preset_credit_amount.",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.OCTET_STRING,
                        typeof(CosemDlmsUtilities.CosemTypes.DateTimeType),
                        this));

                    // Methods 1 and 2 take a DOUBLE_LONG argument held as int. SimpleMethod's
                    // constructor throws if a COSEM type is not simple, and that would abort the
                    // whole init through the catch below.
                    this.Methods.Add(new SimpleMethod(
                        "update_amount(data)",
                        1,
                        "Adjusts the value of the current_credit_amount attribute.",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.DOUBLE_LONG,
                        typeof(int),
                        this));
                    this.Methods.Add(new SimpleMethod(
                        "set_amount_to_value(data)",
                        2,
                        "Sets the value of the current_credit_amount attribute.",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.DOUBLE_LONG,
                        typeof(int),
                        this));
                    // Method 3's argument is INTEGER mapped to sbyte, a signed 8-bit value from
                    // -128 to 127.
                    this.Methods.Add(new SimpleMethod(
                        "invoke_credit(data) ",
                        3,
                        "Invoked to bring this “Credit” object to credit_status Selected/Invoked if it has a credit_configuration bit 1 is set (Requires confirmation), and the credit_status is (1) Selectable.",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.INTEGER,
                        typeof(sbyte),
                        this));

                    // Done after all members are added, so attribute 1 exists when the logical
                    // name is written into it.
                    this.SetAttributeValue(1, this.LogicalName);
                }
                else
                {
                    // Reached for any version other than 0, for example IC112(2U). The message is
                    // formatted with the version and class id 112.
                    throw new NotImplementedException(
                        string.Format(
                            Messages.msgClassVersionNotImplemented,
                            this.ClassVersion,
                            this.ClassId));
                }

                // Runs only on the version-0 path, after both lists are complete.
                this.classMembersNamesInit();

            }
            catch (Exception ex)
            {
                // Logs with the runtime type name and rethrows the same exception, so callers
                // still see the original type.
                _logger.Error(
                    "Unsuccessful initialization of class " + this.GetType().Name + ".",
                    ex);
                throw;
            }
        }
        #endregion methods
    }
}
