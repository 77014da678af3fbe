using System;
using System.Globalization;

namespace CosemAPI.Structures
{
    /// <summary>
    /// A power-of-ten scaler with a physical unit. For example, a raw value of 12345 with scaler -2
    /// means 123.45 in that unit.
    /// </summary>
    public sealed class ScalerUnitType
    {
        #region Fields

        private sbyte _scaler;

        private CosemPhysicalUnits.Units _unit;

        #endregion

        #region Properties

        public sbyte Scaler
        {
            get { return _scaler; }
            set { _scaler = value; }
        }

        public CosemPhysicalUnits.Units Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }

        #endregion

        #region Constructors

        public ScalerUnitType()
        { }

        public ScalerUnitType(sbyte scaler, CosemPhysicalUnits.Units unit)
        {
            Scaler = scaler;
            Unit = unit;
        }

        public ScalerUnitType(string[] fieldsValues)
        {
            // Text outside -128..127 throws OverflowException. At least two entries are required.
            Scaler = Convert.ToSByte(fieldsValues[0]);
            // Parsed as a byte and cast, so numbers that are not defined in the enum are still
            // accepted.
            Unit = (CosemPhysicalUnits.Units)(Convert.ToByte(fieldsValues[1]));
        }

        #endregion

        /// <summary>
        /// Scales provided value according to stored scaler.
        /// </summary>
        /// <param name="value">Value to be scaled.</param>
        /// <returns>Scaled value.</returns>
        public decimal ScaleValue(decimal value)
        {
            return ScaleValue(value, _scaler);
        }

        /// <summary>
        /// Scales provided value according to passed scaler.
        /// </summary>
        /// <param name="value">Value to be scaled.</param>
        /// <param name="scaler">Scaler.</param>
        /// <returns>Scaled value.</returns>
        public static decimal ScaleValue(decimal value, sbyte scaler)
        {
            // Scaler 0 returns the value exactly, with no rounding.
            if (scaler == 0)
            {
                return value;
            }
            decimal scaledDecimal;
            if (scaler < 0)
            {
                // Rounds to -scaler decimals using banker's rounding, which only matters for
                // fractional inputs. For example, 12345 with -2 gives 123.45. Scalers below -28
                // exceed decimal precision, and Math.Round throws.
                scaledDecimal = Math.Round(value * (decimal)Math.Pow(10, scaler), -scaler);
            }
            else
            {
                // Rounds to a whole number. For example, 123 with 2 gives 12300. Scalers above 28
                // overflow the decimal cast, and large products overflow the multiplication.
                scaledDecimal = Math.Round(value * (decimal)Math.Pow(10, scaler), 0);
            }

            return scaledDecimal;
        }

        /// <summary>
        /// Formats precision of scaled value representation according to stored scaler.
        /// </summary>
        /// <returns>Precision format of string representation</returns>
        public string FormatPrecision()
        {
            return GetFormatPrecision(_scaler);
        }

        /// <summary>
        /// Builds a numeric format string: "" for 0, "0" for positive scalers, and "0." followed by
        /// -scaler zeros for negative ones. For example, -3 gives "0.000".
        /// </summary>
        public static string GetFormatPrecision(int scaler)
        {
            string format = "0";
            if (scaler == 0)
            {
                return "";
            }

            if (scaler >= 0)
            {
                return format;
            }

            format = "0.";
            int prec = Math.Abs(scaler);
            for (int i = 0; i < prec; i++)
            {
                format += "0";
            }

            return format;
        }

        /// <summary>
        /// Formats provided value to its string representation according to unit.
        /// </summary>
        /// <param name="value">Value to be represented in string.</param>
        /// <returns>String representation of value with unit.</returns>
        public string ConvertToStringRepresentation(decimal value)
        {
            // Invariant culture keeps '.' as the decimal separator whatever the thread culture is.
            string scaledValueString = ScaleValue(value).ToString(CultureInfo.InvariantCulture);

            string unit = CosemPhysicalUnits.GetPhysicalUnit(Unit);

            return scaledValueString + " " + unit;
        }
    }
}
