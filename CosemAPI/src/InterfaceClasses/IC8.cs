/*
 * Describes the COSEM Clock interface class (class id 8) for class version 0. It has nine
 * attributes: local time, time zone, status, the daylight-saving window, deviation and enable
 * flag, and the clock base. It also has six methods that adjust or shift the time. init builds
 * both lists, writes the logical name into attribute 1 and presets methods 1 to 4 with 0. Any
 * other version causes a NotImplementedException, which is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using CosemAPI.Properties;
using CosemAPI.Attributes;
using CosemAPI.Methods;

namespace CosemAPI.InterfaceClasses
{
    /// <summary>
    /// Class representing IC8 - Clock.
    /// </summary>
    public sealed class IC8 : CosemClass
    {
        /// <summary>
        /// Shared logger, used only when init fails.
        /// </summary>
        private static readonly ILog _logger = 
            LogManager.GetLogger(typeof(IC8));

        #region constructors
        /// <summary>
        /// Empty OBIS code and version 0, the only version init builds.
        /// </summary>
        public IC8() : 
            this(CosemDlmsUtilities.CosemObisCode.Empty, 0U) { }

        public IC8(uint classVersion) :
            this(CosemDlmsUtilities.CosemObisCode.Empty, classVersion) { }

        public IC8(CosemDlmsUtilities.CosemObisCode logicalName) :
            this(logicalName, 0U) { }

        /// <summary>
        /// Every other constructor ends here. init later reads the stored name and version.
        /// </summary>
        public IC8(CosemDlmsUtilities.CosemObisCode logicalName, uint classVersion)
            : base(logicalName, classVersion) { }
        #endregion constructors

        #region methods
        protected override void init()
        {
            try
            {
                this.Name = "Clock";
                this.ShortName = 0;
                this.Description = "This IC models the device clock, managing all information related to date and time including deviations of the local time to a generalized time reference (UTC) due to time zones and daylight saving time schemes.";
                this.ClassId = 8;

                // New lists on each init, so members never accumulate.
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

                    // The date-time attributes (2, 5 and 6) are OCTET_STRING on the wire and
                    // DateTimeType in memory.
                    this.Attributes.Add(new SimpleAttribute(
                        "time",
                        2,
                        "Contains the meter’s local date and time, its deviation to UTC and the status",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.OCTET_STRING,
                        typeof(CosemDlmsUtilities.CosemTypes.DateTimeType),
                        this));

                    // LONG is mapped to short, so the time zone is a signed 16-bit count of
                    // minutes.
                    this.Attributes.Add(new SimpleAttribute(
                        "time_zone",
                        3,
                        "The deviation of local, normal time to UTC in minutes",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.LONG,
                        typeof(short),
                        this));

                    // UNSIGNED is mapped to byte, so the status fits in 0..255.
                    this.Attributes.Add(new SimpleAttribute(
                        "status",
                        4,
                        "The clock_status maintained by the meter",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.UNSIGNED,
                        typeof(byte),
                        this));

                    this.Attributes.Add(new SimpleAttribute(
                        "daylight_savings_begin",
                        5,
                        "Defines the local switch date and time when the local time starts to deviate from the normal time",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.OCTET_STRING,
                        typeof(CosemDlmsUtilities.CosemTypes.DateTimeType),
                        this));

                    this.Attributes.Add(new SimpleAttribute(
                        "daylight_savings_end",
                        6,
                        "Defines the local switch date and time when the local time ends to deviate from the local normal time",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.OCTET_STRING,
                        typeof(CosemDlmsUtilities.CosemTypes.DateTimeType),
                        this));

                    // INTEGER is mapped to sbyte, which holds -128..127 and covers the described
                    // ±120 minute range. Nothing here enforces the narrower ±120 bound.
                    this.Attributes.Add(new SimpleAttribute(
                        "daylight_savings_deviation",
                        7,
                        "Contains the number of minutes by which the deviation in generalized time shall be corrected at daylight savings begin. Deviation in the range of ± 120 min",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.INTEGER,
                        typeof(sbyte),
                        this));

                    this.Attributes.Add(new SimpleAttribute(
                        "daylight_savings_enabled",
                        8,
                        "Daily Saving Time enabled when TRUE",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.BOOLEAN,
                        typeof(bool),
                        this));

                    // Enum-backed. The allowed values come from Enums.ClockBase.
                    this.Attributes.Add(new EnumAttribute(
                        "clock_base",
                        9,
                        "Defines where the basic timing information comes from",
                        typeof(Enums.ClockBase),
                        this));


                    // Methods 1 to 4 each take an INTEGER argument held as sbyte. They are the
                    // four methods given an initial value of 0 below.
                    this.Methods.Add(new SimpleMethod(
                        "adjust_to_quarter(data)",
                        1,
                        "Sets the meter’s time to the nearest (+/-) quarter of an hour value (*:00, *:15, *:30, *:45)",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.INTEGER,
                        typeof(sbyte),
                        this));

                    this.Methods.Add(new SimpleMethod(
                        "adjust_to_measuring_period(data)",
                        2,
                        "Sets the meter’s time to the nearest (+/-) starting point of a measuring period",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.INTEGER,
                        typeof(sbyte),
                        this));

                    this.Methods.Add(new SimpleMethod(
                        "adjust_to_minute(data)",
                        3,
                        "Sets the meter’s time to the nearest hundredths",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.INTEGER,
                        typeof(sbyte),
                        this));

                    this.Methods.Add(new SimpleMethod(
                        "adjust_to_preset_time(data)",
                        4,
                        "This method is used in conjunction with the preset_adjusting_time method. If the meter’s time lies between validity_interval_start and validity_interval_end, then time is set to preset_time",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.INTEGER,
                        typeof(sbyte),
                        this));

                    // StructureMethod fixes the COSEM type to STRUCTURE. Parsing its argument
                    // requires Structures.PresetAdjustingTimeData to have a public constructor
                    // taking string[].
                    this.Methods.Add(new StructureMethod(
                        "preset_adjusting_time(data)",
                        5,
                        "Presets the time to a new value (preset_time) and defines a validity_interval within which the new time can be activated",
                        typeof(Structures.PresetAdjustingTimeData),
                        this));

                    // LONG is mapped to short, so the described -900..900 second range fits, but
                    // that range is not enforced here.
                    this.Methods.Add(new SimpleMethod(
                        "shift_time(data)",
                        6,
                        "Shifts the time by n(-900 <= n<= 900) s",
                        CosemDlmsUtilities.CosemTypes.CosemDataTypes.Types.LONG,
                        typeof(short),
                        this));

                    // Runs after both lists are complete, so attribute 1 and methods 1 to 4 exist
                    // when their values are written.
                    this.SetAttributeValue(1, this.LogicalName);
                    // Methods 1 to 4 get a preset argument of 0. Methods 5 and 6 are left without
                    // one.
                    this.SetMethodValue(1, 0);
                    this.SetMethodValue(2, 0);
                    this.SetMethodValue(3, 0);
                    this.SetMethodValue(4, 0);
                }
                else
                {
                    // Any version other than 0 ends here, with the version and class id 8 in the
                    // message.
                    throw new NotImplementedException(
                        string.Format(
                            Messages.msgClassVersionNotImplemented,
                            this.ClassVersion,
                            this.ClassId));
                }

                // Reached only on the version-0 path, after every member is registered.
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
