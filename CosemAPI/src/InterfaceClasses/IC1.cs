/*
 * Describes the COSEM Data interface class (class id 1) as a catalogue of its members. The
 * constructors only pass a logical name and a class version to the base class. init then fills in
 * the name, id and description and registers two attributes: the logical name and a value. Only
 * class version 0 is defined; for any other version init logs the failure and throws.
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
    /// Class representing IC1 - Data.
    /// </summary>
    public sealed class IC1 : CosemClass
    {
        /// <summary>
        /// One logger shared by every instance. It is used only to record a failed init before the
        /// exception propagates.
        /// </summary>
        private static readonly ILog _logger = 
            LogManager.GetLogger(typeof(IC1));

        #region constructors
        /// <summary>
        /// Defaults to the empty OBIS code and class version 0, which is the only version init
        /// accepts.
        /// </summary>
        public IC1() : 
            this(CosemDlmsUtilities.CosemObisCode.Empty, 0U) { }

        public IC1(uint classVersion) :
            this(CosemDlmsUtilities.CosemObisCode.Empty, classVersion) { }

        public IC1(CosemDlmsUtilities.CosemObisCode logicalName) :
            this(logicalName, 0U) { }

        /// <summary>
        /// All the shorter constructors end here. init later reads both arguments back through
        /// LogicalName and ClassVersion.
        /// </summary>
        public IC1(CosemDlmsUtilities.CosemObisCode logicalName, uint classVersion)
            : base(logicalName, classVersion) { }
        #endregion constructors

        #region methods
        protected override void init()
        {
            try
            {
                this.Name = "Data";
                this.ShortName = 0;
                this.Description = "This IC allows modelling various data, such as configuration data and parameters.";
                this.ClassId = 1;

                // New lists are created on every call, so a repeated init replaces the members
                // instead of adding duplicates.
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

                    // Attribute 2 gets no fixed COSEM type here. It is an XMLAttribute, unlike the
                    // typed SimpleAttribute used for the logical name.
                    this.Attributes.Add(new XMLAttribute(
                        "value",
                        2,
                        "Data",
                        this));

                    // This runs after the Add calls, so attribute 1 already exists when the
                    // constructor's logical name is copied into it.
                    this.SetAttributeValue(1, this.LogicalName);
                }
                else
                {
                    // Any version other than 0 ends here. For example, IC1(1U) produces a message
                    // formatted with version 1 and class id 1.
                    throw new NotImplementedException(
                        string.Format(
                            Messages.msgClassVersionNotImplemented,
                            this.ClassVersion,
                            this.ClassId));
                }

                // Reached only when the version-0 branch has built both member lists.
                this.classMembersNamesInit();

            }
            catch (Exception ex)
            {
                // Logs with the runtime type name, then rethrows the original exception unchanged.
                // This includes the NotImplementedException above.
                _logger.Error(
                    "Unsuccessful initialization of class " + this.GetType().Name + ".",
                    ex);
                throw;
            }
        }
        #endregion methods
    }
}
