/*
 * Holds three DateTimeType values: a preset time and the start and end of a validity interval.
 * Every property setter marks the assigned value as octet-string encoded by setting IsOctetString
 * on the caller's own instance. All three constructors assign through these setters, so the flag
 * holds however the object is built.
 */
using CosemDlmsUtilities.CosemTypes;

namespace CosemAPI.Structures
{
    public sealed class PresetAdjustingTimeData
    {
        #region Fields

        private DateTimeType _presetTime;

        private DateTimeType _validityIntervalStart;

        private DateTimeType _validityIntervalEnd;

        #endregion

        #region Properties

        public DateTimeType PresetTime
        {
            get { return _presetTime; }
            // The flag is set on the passed object itself, so the caller's instance is changed
            // too. A null value makes the next line throw NullReferenceException.
            set
            {
                _presetTime = value;
                _presetTime.IsOctetString = true;
            }
        }

        public DateTimeType ValidityIntervalStart
        {
            get { return _validityIntervalStart; }
            set
            {
                _validityIntervalStart = value;
                _validityIntervalStart.IsOctetString = true;
            }
        }

        public DateTimeType ValidityIntervalEnd
        {
            get { return _validityIntervalEnd; }
            set
            {
                _validityIntervalEnd = value;
                _validityIntervalEnd.IsOctetString = true;
            }
        }

        #endregion

        #region Constructors

        public PresetAdjustingTimeData()
        {
            // Assigning through the properties, not the fields, makes sure the new defaults also
            // get IsOctetString set to true.
            PresetTime = new DateTimeType();
            ValidityIntervalStart = new DateTimeType();
            ValidityIntervalEnd = new DateTimeType();
        }

        public PresetAdjustingTimeData(DateTimeType preset_time, DateTimeType validity_interval_start, DateTimeType validity_interval_end)
        {
            PresetTime = preset_time;
            ValidityIntervalStart = validity_interval_start;
            ValidityIntervalEnd = validity_interval_end;
        }

        /// <summary>
        /// The order is fixed: preset time, then interval start, then interval end. Fewer than
        /// three entries throw IndexOutOfRangeException, and any extra entries are ignored.
        /// </summary>
        public PresetAdjustingTimeData(string[] fieldsValues)
        {
            PresetTime = new DateTimeType(fieldsValues[0]);
            ValidityIntervalStart = new DateTimeType(fieldsValues[1]);
            ValidityIntervalEnd = new DateTimeType(fieldsValues[2]);
        }

        #endregion
    }
}
