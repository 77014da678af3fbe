/*
 * Turns a meter unit code into three kinds of text: a short symbol, a spelled-out name, and the
 * physical quantity it measures. The nested Units enum fixes the numeric codes. The three static
 * lookups each switch over the same members in the same order, so a code added to the enum needs a
 * case in all three to avoid the default branch. No state is kept between calls, and each result
 * depends only on the argument. Codes that are not members, such as 0 or 58, resolve to the
 * unknown-unit message from the Messages resource class imported here.
 */
using CosemAPI.Properties;

namespace CosemAPI
{
    /// <summary>
    /// A sealed holder type whose enum and three methods are all static, so callers never need an
    /// instance; the enum is reached as CosemPhysicalUnits.Units.
    /// </summary>
    public sealed class CosemPhysicalUnits
    {
        /// <summary>
        /// Determines physical unit of OBIS objec
        /// </summary>
        public enum Units : uint
        {
            /// <summary>
            /// Numbering starts at 1, so 0 is not a member. That means default(Units) or an unset
            /// field reaches the default branch of every lookup and yields the unknown-unit
            /// message. The underlying type is uint, so any raw code can be cast in directly,
            /// though every member value is at most 255.
            /// </summary>
            YEAR = 1,
            MONTH = 2,
            WEEK = 3,
            DAY = 4,
            /// <summary>
            /// Time units run from code 1 (year) down to code 7 (second). All seven share a
            /// quantity text that begins with "time", so only the symbol and name lookups tell them
            /// apart.
            /// </summary>
            HOUR = 5,
            MINUTE = 6,
            SECOND = 7,
            DEGREE = 8,
            DEGREE_CELSIUS = 9,
            CURRENCY = 10,
            METER = 11,
            METER_PER_SECOND = 12,
            CUBIC_METER = 13,
            /// <summary>
            /// Corrected and uncorrected cubic meter share the symbol "m3" and the name "cubic
            /// meter". Only GetPhysicalUnitQuantity separates them, returning "corrected volume"
            /// versus "Volume (V)". The same pairing holds for codes 15/16 and 17/18.
            /// </summary>
            CORRECTED_CUBIC_METER = 14,
            CUBIC_METER_PER_HOUR = 15,
            CORRECTED_CUBIC_METER_PER_HOUR = 16,
            /// <summary>
            /// Volume flux, for CUCM objects
            /// </summary>
            VOLUME_FLUX = 17,
            /// <summary>
            /// Corrected volume flux, for CUCM objects
            /// </summary>
            CORRECTED_VOLUME_FLUX = 18,
            LITRE = 19,
            KILOGRAM = 20,
            NEWTON = 21,
            NEWTON_METER = 22,
            PASCAL = 23,
            BAR = 24,
            JOULE = 25,
            JOULE_PER_HOUR = 26,
            /// <summary>
            /// Watt (27), volt-ampere (28) and var (29) are the power units. Their energy
            /// counterparts follow at 30 to 32, and the meter constants at 45 to 47 are their
            /// inverses, with symbols such as "1/Wh".
            /// </summary>
            WATT = 27,
            VOLT_AMPERE = 28,
            VAR = 29,
            WATT_HOUR = 30,
            VOLT_AMPERE_HOUR = 31,
            VAR_HOUR = 32,
            AMPERE = 33,
            COULOMB = 34,
            VOLT = 35,
            VOLT_PER_METER = 36,
            FARAD = 37,
            OHM = 38,
            RESISTIVITY = 39,
            WEBER = 40,
            TESLA = 41,
            AMPERE_PER_METER = 42,
            HENRY = 43,
            HERTZ = 44,
            /// <summary>
            /// RW, Meter constant or pulse value (active energy)
            /// </summary>
            ACTIVE_ENERGY_METER_CONSTANT = 45,
            /// <summary>
            /// RB, Meter constant or pulse value (reactive energy)
            /// </summary>
            REACTIVE_ENERGY_METER_CONSTANT = 46,
            /// <summary>
            /// RS, Meter constant or pulse value (apparent energy)
            /// </summary>
            APPARENT_ENERGY_METER_CONSTANT = 47,
            /// <summary>
            /// Volt-squared hour, rU2h, volt-squared hour meter constant or pulse value
            /// </summary>
            VOLT_SQUARED_HOURS = 48,
            /// <summary>
            /// Ampere-squared hour, rI2h, ampere-squared hour meter constant or pulse value
            /// </summary>
            AMPERE_SQUARED_HOURS = 49,
            /// <summary>
            /// Mass flux
            /// </summary>
            KILOGRAM_PER_SECOND = 50,
            SIEMENS = 51,
            /// <summary>
            /// Kelvin (52) and DEGREE_CELSIUS (9) both give the quantity "temperature (T)". Their
            /// symbols ("K" and "°C") and names differ, so use those to tell them apart.
            /// </summary>
            KELVIN = 52,
            /// <summary>
            /// RU2h, volt-squared hour meter constant or pulse value
            /// </summary>
            VOLT_SQUARED_HOUR_METER_CONSTANT = 53,
            /// <summary>
            /// RI2h, ampere-squared hour meter constant or pulse value
            /// </summary>
            AMPERE_SQUARED_HOUR_METER_CONSTANT = 54,
            /// <summary>
            /// Its symbol is "1/m3", and its quantity text marks it as the volume counterpart of
            /// the energy meter constants at 45 to 47.
            /// </summary>
            METER_CONSTANT = 55,
            PERCENTAGE = 56,
            /// <summary>
            /// Ampere-hours
            /// </summary>
            AMPERE_HOUR = 57,
            /// <summary>
            /// Numbering jumps from 57 to 60 here. Codes 58 and 59 are not members, so (Units)58
            /// falls to the default branch of all three lookups.
            /// </summary>
            ENERGY_PER_VOLUME = 60,
            CALORIFIC_VALUE = 61,
            MOLE_PERCENT = 62,
            MASS_DENSITY = 63,
            PASCAL_SECOND = 64,
            JOULE_KILOGRAM = 65,
            /// <summary>
            /// Codes 66 to 69 are skipped between JOULE_KILOGRAM (65) and DB_MILIWATT (70). Codes
            /// 70, 71 and 72 all render with a dB prefix or as plain "dB".
            /// </summary>
            DB_MILIWATT = 70,
            DB_MICROVOLT = 71,
            /// <summary>
            /// Logarithmic unit that expresses the ratio between two values of a physical quantity.
            /// </summary>
            LOGARITHMIC_RATION = 72,
            /// <summary>
            /// After 72 the next member is 252, leaving 73 to 251 undefined. Codes 252 and 253 are
            /// the squared quantities "V2" and "A2", distinct from the squared-hour codes 48, 49,
            /// 53 and 54.
            /// </summary>
            VOLT_SQUARED = 252,
            AMPERE_SQUARED = 253,
            /// <summary>
            /// For deselected Capture objects
            /// </summary>
            COUNT = 255,
        }

        /// <summary>
        /// Method returns physical unit of OBIS object
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static string GetPhysicalUnit(Units unit)
        {
            // Maps the code to its short symbol, one case per member. For example, Units.WATT_HOUR
            // returns "Wh" and Units.ACTIVE_ENERGY_METER_CONSTANT returns "1/Wh". Symbols are not
            // unique (13 and 14 both give "m3", and 15 and 16 both give "m3/h"), so a symbol alone
            // cannot be mapped back to one code.
            switch(unit)
            {
                case Units.YEAR:
                    return "a";
                case Units.MONTH:
                    return "mo";
                case Units.WEEK:
                    return "wk";
                case Units.DAY:
                    return "d";
                case Units.HOUR:
                    return "h";
                case Units.MINUTE:
                    return "min.";
                case Units.SECOND:
                    return "s";
                // Some symbols are non-ASCII Unicode characters, such as "°" here and "Ω" and "μ"
                // further down. Any display or file that receives these results must handle that
                // encoding.
                case Units.DEGREE:
                    return "°";
                case Units.DEGREE_CELSIUS:
                    return "°C";
                case Units.CURRENCY:
                    return "currency";
                case Units.METER:
                    return "m";
                case Units.METER_PER_SECOND:
                    return "m/s";
                case Units.CUBIC_METER:
                    return "m3";
                case Units.CORRECTED_CUBIC_METER:
                    return "m3";
                case Units.CUBIC_METER_PER_HOUR:
                    return "m3/h";
                case Units.CORRECTED_CUBIC_METER_PER_HOUR:
                    return "m3/h";
                // Codes 15/16 and 17/18 are all volume flux in the quantity text. The symbol and
                // name show the time base: per hour ("m3/h") for 15/16 and per day ("m3/d") for
                // 17/18.
                case Units.VOLUME_FLUX:
                    return "m3/d";
                case Units.CORRECTED_VOLUME_FLUX:
                    return "m3/d";
                case Units.LITRE:
                    return "I";
                case Units.KILOGRAM:
                    return "kg";
                case Units.NEWTON:
                    return "N";
                case Units.NEWTON_METER:
                    return "Nm";
                case Units.PASCAL:
                    return "Pa";
                case Units.BAR:
                    return "bar";
                case Units.JOULE:
                    return "J";
                case Units.JOULE_PER_HOUR:
                    return "J/h";
                case Units.WATT:
                    return "W";
                case Units.VOLT_AMPERE:
                    return "VA";
                case Units.VAR:
                    return "var";
                case Units.WATT_HOUR:
                    return "Wh";
                case Units.VOLT_AMPERE_HOUR:
                    return "VAh";
                case Units.VAR_HOUR:
                    return "varh";
                case Units.AMPERE:
                    return "A";
                case Units.COULOMB:
                    return "C";
                case Units.VOLT:
                    return "V";
                case Units.VOLT_PER_METER:
                    return "V/m";
                case Units.FARAD:
                    return "F";
                case Units.OHM:
                    return "Ω";
                case Units.RESISTIVITY:
                    return "Ωm";
                case Units.WEBER:
                    return "Wb";
                case Units.TESLA:
                    return "T";
                case Units.AMPERE_PER_METER:
                    return "A/m";
                case Units.HENRY:
                    return "H";
                case Units.HERTZ:
                    return "Hz";
                case Units.ACTIVE_ENERGY_METER_CONSTANT:
                    return "1/Wh";
                case Units.REACTIVE_ENERGY_METER_CONSTANT:
                    return "1/varh";
                case Units.APPARENT_ENERGY_METER_CONSTANT:
                    return "1/VAh";
                // VOLT_SQUARED_HOURS (48) and VOLT_SQUARED_HOUR_METER_CONSTANT (53) differ only by
                // the "1/" prefix: "V2h" versus "1/V2h". The same holds for 49 and 54 with "A2h"
                // and "1/A2h".
                case Units.VOLT_SQUARED_HOURS:
                    return "V2h";
                case Units.AMPERE_SQUARED_HOURS:
                    return "A2h";
                case Units.KILOGRAM_PER_SECOND:
                    return "kg/s";
                case Units.SIEMENS:
                    return "S";
                case Units.KELVIN:
                    return "K";
                case Units.VOLT_SQUARED_HOUR_METER_CONSTANT:
                    return "1/V2h";
                case Units.AMPERE_SQUARED_HOUR_METER_CONSTANT:
                    return "1/A2h";
                case Units.METER_CONSTANT:
                    return "1/m3";
                case Units.PERCENTAGE:
                    return "%";
                case Units.AMPERE_HOUR:
                    return "Ah";
                case Units.ENERGY_PER_VOLUME:
                    return "Wh/m3";
                case Units.CALORIFIC_VALUE:
                    return "J/m3";
                // The MOLE_PERCENT symbol ("Mol %") and the PASCAL_SECOND symbol ("Pa s") contain
                // a space. Unlike the other symbols, these are not single tokens.
                case Units.MOLE_PERCENT:
                    return "Mol %";
                case Units.MASS_DENSITY:
                    return "g/m3";
                case Units.PASCAL_SECOND:
                    return "Pa s";
                case Units.JOULE_KILOGRAM:
                    return "J/kg";
                case Units.DB_MILIWATT:
                    return "dBm";
                case Units.DB_MICROVOLT:
                    return "dBμV";
                case Units.LOGARITHMIC_RATION:
                    return "dB";
                case Units.VOLT_SQUARED:
                    return "V2";
                case Units.AMPERE_SQUARED:
                    return "A2";
                // COUNT returns a single space rather than an empty string, here and in both other
                // lookups, so the result is never empty for this member.
                case Units.COUNT:
                    return " ";
                // Reached for any value that is not a member: 0, 58 to 59, 66 to 69, 73 to 251,
                // and everything above 255. The text comes from the Messages resource class rather
                // than a literal, and all three lookups share it.
                default:
                    return Messages.msgUnknownPhysicalUnit;
            };
        }
        /// <summary>
        /// Method returns name of physical unit of OBIS object
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static string GetPhysicalUnitName(Units unit)
        {
            // Returns the spelled-out unit name using the same case set as GetPhysicalUnit. For
            // example, Units.VOLT_AMPERE_HOUR gives "volt-ampere-hour" here and "VAh" from the
            // symbol lookup. Like the symbols, names repeat for the corrected and uncorrected
            // volume codes.
            switch (unit)
            {
                case Units.YEAR:
                    return "year";
                case Units.MONTH:
                    return "month";
                case Units.WEEK:
                    return "week";
                case Units.DAY:
                    return "day";
                case Units.HOUR:
                    return "hour";
                case Units.MINUTE:
                    return "minute";
                case Units.SECOND:
                    return "second";
                case Units.DEGREE:
                    return "degree";
                case Units.DEGREE_CELSIUS:
                    return "degree-celcius";
                case Units.CURRENCY:
                    return "(local) currency";
                case Units.METER:
                    return "meter";
                case Units.METER_PER_SECOND:
                    return "meter per second";
                case Units.CUBIC_METER:
                    return "cubic meter";
                case Units.CORRECTED_CUBIC_METER:
                    return "cubic meter";
                case Units.CUBIC_METER_PER_HOUR:
                    return "cubic meter per hour";
                case Units.CORRECTED_CUBIC_METER_PER_HOUR:
                    return "cubic meter per hour";
                case Units.VOLUME_FLUX:
                    return "cubic meter per day";
                case Units.CORRECTED_VOLUME_FLUX:
                    return "cubic meter per day";
                case Units.LITRE:
                    return "litre";
                case Units.KILOGRAM:
                    return "kilogram";
                case Units.NEWTON:
                    return "newton";
                case Units.NEWTON_METER:
                    return "newton-meter";
                case Units.PASCAL:
                    return "pascal";
                case Units.BAR:
                    return "bar";
                case Units.JOULE:
                    return "joule";
                case Units.JOULE_PER_HOUR:
                    return "joule per hour";
                case Units.WATT:
                    return "watt";
                case Units.VOLT_AMPERE:
                    return "volt-ampere";
                case Units.VAR:
                    return "var";
                case Units.WATT_HOUR:
                    return "watt-hour";
                case Units.VOLT_AMPERE_HOUR:
                    return "volt-ampere-hour";
                case Units.VAR_HOUR:
                    return "var-hour";
                case Units.AMPERE:
                    return "ampere";
                case Units.COULOMB:
                    return "coulomb";
                case Units.VOLT:
                    return "volt";
                case Units.VOLT_PER_METER:
                    return "volt per meter";
                case Units.FARAD:
                    return "farad";
                case Units.OHM:
                    return "ohm";
                case Units.RESISTIVITY:
                    return "ohm-meter";
                case Units.WEBER:
                    return "weber";
                case Units.TESLA:
                    return "tesla";
                case Units.AMPERE_PER_METER:
                    return "ampere per meter";
                case Units.HENRY:
                    return "henry";
                case Units.HERTZ:
                    return "hertz";
                case Units.ACTIVE_ENERGY_METER_CONSTANT:
                    return "one per watt-hour";
                case Units.REACTIVE_ENERGY_METER_CONSTANT:
                    return "one per var-hour";
                case Units.APPARENT_ENERGY_METER_CONSTANT:
                    return "one per Volt-ampere-hour";
                case Units.VOLT_SQUARED_HOURS:
                    return "volt-squared-hours";
                case Units.AMPERE_SQUARED_HOURS:
                    return "ampere-squared-hours";
                case Units.KILOGRAM_PER_SECOND:
                    return "kilogram per second";
                case Units.SIEMENS:
                    return "siemens";
                case Units.KELVIN:
                    return "kelwin";
                case Units.VOLT_SQUARED_HOUR_METER_CONSTANT:
                    return "one per volt-squared-hour";
                case Units.AMPERE_SQUARED_HOUR_METER_CONSTANT:
                    return "one per ampere-squared-hour";
                case Units.METER_CONSTANT:
                    return "one per cubic meter";
                case Units.PERCENTAGE:
                    return "percentage";
                case Units.AMPERE_HOUR:
                    return "ampere-hour";
                case Units.ENERGY_PER_VOLUME:
                    return "watt-hour per cubic meter";
                case Units.CALORIFIC_VALUE:
                    return "joule per cubic meter";
                case Units.MOLE_PERCENT:
                    return "mole percent";
                case Units.MASS_DENSITY:
                    return "gram per cubic meter";
                case Units.PASCAL_SECOND:
                    return "pascal-second";
                case Units.JOULE_KILOGRAM:
                    return "joule per kilogram";
                case Units.DB_MILIWATT:
                    return "dB miliwatt";
                case Units.DB_MICROVOLT:
                    return "dB micrvolt";
                // LOGARITHMIC_RATION gives the same "dB" for both its name and its symbol.
                case Units.LOGARITHMIC_RATION:
                    return "dB";
                case Units.VOLT_SQUARED:
                    return "volt-squared";
                case Units.AMPERE_SQUARED:
                    return "ampere-squared";
                case Units.COUNT:
                    return " ";
                default:
                    // The same fallback as GetPhysicalUnit, so an unknown code yields identical
                    // text from all three lookups.
                    return Messages.msgUnknownPhysicalUnit;
            };
        }
        /// <summary>
        /// Method returns the quantity of physical unit of OBIS object
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static string GetPhysicalUnitQuantity(Units unit)
        {
            // Returns the physical quantity the unit measures, often with its usual letter in
            // parentheses. Unlike the other two lookups, this one separates codes that share a
            // symbol: CUBIC_METER gives "Volume (V)" and CORRECTED_CUBIC_METER gives "corrected
            // volume". Several units still share a quantity; for example, PASCAL and BAR both give
            // "pressure (p)".
            switch (unit)
            {
                case Units.YEAR:
                    return "time";
                case Units.MONTH:
                    return "time";
                case Units.WEEK:
                    return "time";
                case Units.DAY:
                    return "time";
                case Units.HOUR:
                    return "time";
                case Units.MINUTE:
                    return "time.";
                case Units.SECOND:
                    return "time (t)";
                case Units.DEGREE:
                    return "(phase) angle";
                case Units.DEGREE_CELSIUS:
                    return "temperature (T)";
                case Units.CURRENCY:
                    return "(local) currency";
                case Units.METER:
                    return "length (l)";
                case Units.METER_PER_SECOND:
                    return "speed (v)";
                case Units.CUBIC_METER:
                    return "Volume (V)";
                case Units.CORRECTED_CUBIC_METER:
                    return "corrected volume";
                case Units.CUBIC_METER_PER_HOUR:
                    return "volume flux";
                case Units.CORRECTED_CUBIC_METER_PER_HOUR:
                    return "corrected volume flux";
                case Units.VOLUME_FLUX:
                    return "volume flux";
                case Units.CORRECTED_VOLUME_FLUX:
                    return "corrected volume flux";
                case Units.LITRE:
                    return "volume";
                case Units.KILOGRAM:
                    return "mass";
                case Units.NEWTON:
                    return "force";
                // Newton-meter and joule both report "energy", so this text cannot distinguish
                // them; the symbol or name lookup can.
                case Units.NEWTON_METER:
                    return "energy";
                case Units.PASCAL:
                    return "pressure (p)";
                case Units.BAR:
                    return "pressure (p)";
                case Units.JOULE:
                    return "energy";
                case Units.JOULE_PER_HOUR:
                    return "thermal power";
                case Units.WATT:
                    return "active power (P)";
                case Units.VOLT_AMPERE:
                    return "apparent power (Q)";
                case Units.VAR:
                    return "reactive power (S)";
                case Units.WATT_HOUR:
                    return "active energy";
                case Units.VOLT_AMPERE_HOUR:
                    return "apparent energy";
                case Units.VAR_HOUR:
                    return "reactive energy";
                case Units.AMPERE:
                    return "current (I)";
                case Units.COULOMB:
                    return "electrical charge (Q)";
                case Units.VOLT:
                    return "voltage (U)";
                case Units.VOLT_PER_METER:
                    return "electrical field strength (E)";
                case Units.FARAD:
                    return "capacitance (C)";
                case Units.OHM:
                    return "resistance (R)";
                case Units.RESISTIVITY:
                    return "resistivity (ρ)";
                case Units.WEBER:
                    return "magnetic flux (φ)";
                case Units.TESLA:
                    return "magnetic flux density (B)";
                case Units.AMPERE_PER_METER:
                    return "magnetic field strength (H)";
                case Units.HENRY:
                    return "Inductance (L)";
                case Units.HERTZ:
                    return "frequency (f)";
                // The meter-constant codes 45 to 47 and 53 to 55 return descriptive phrases rather
                // than short quantity names. Each phrase begins with the constant's designation,
                // such as "RW" or "RV".
                case Units.ACTIVE_ENERGY_METER_CONSTANT:
                    return "RW, active energy meter constant or pulse value ";
                case Units.REACTIVE_ENERGY_METER_CONSTANT:
                    return "RB, reactive energy meter constant or pulse value ";
                case Units.APPARENT_ENERGY_METER_CONSTANT:
                    return "RS, apparent energy meter constant or pulse value ";
                case Units.VOLT_SQUARED_HOURS:
                    return "volt-squared hour, rU2h, volt-squared hour meter constant or pulse value";
                case Units.AMPERE_SQUARED_HOURS:
                    return "ampere-squared hour, rI2h, ampere-squared hour meter constant or pulse value";
                case Units.KILOGRAM_PER_SECOND:
                    return "mass flux";
                case Units.SIEMENS:
                    return "conductance ";
                case Units.KELVIN:
                    return "temperature (T)";
                case Units.VOLT_SQUARED_HOUR_METER_CONSTANT:
                    return "RU2h, volt-squared hour meter constant or pulse value";
                case Units.AMPERE_SQUARED_HOUR_METER_CONSTANT:
                    return "RI2h, ampere-squared hour meter constant or pulse value";
                case Units.METER_CONSTANT:
                    return "RV, meter constant or pulse value (volume)";
                case Units.PERCENTAGE:
                    return "percentage";
                case Units.AMPERE_HOUR:
                    return "ampere-hours ";
                case Units.ENERGY_PER_VOLUME:
                    return "energy per volume";
                case Units.CALORIFIC_VALUE:
                    return "calorific value, wobbe";
                case Units.MOLE_PERCENT:
                    return "molar fraction of gas composition ";
                case Units.MASS_DENSITY:
                    return "mass density, quantity of material";
                case Units.PASCAL_SECOND:
                    return "dynamic viscosity ";
                case Units.JOULE_KILOGRAM:
                    return "specific energy ";
                case Units.DB_MILIWATT:
                    return "signal strength, dB milliwatt (e.g. of GSM radio systems) ";
                case Units.DB_MICROVOLT:
                    return "signal strength, dB microvolt";
                case Units.LOGARITHMIC_RATION:
                    return "logarithmic unit that expresses the ratio between two values of a physical quantity";
                case Units.VOLT_SQUARED:
                    return "volt-squared";
                case Units.AMPERE_SQUARED:
                    return "ampere-squared";
                case Units.COUNT:
                    return " ";
                // The shared unknown-unit fallback, reached by the same undefined codes as the
                // symbol and name lookups.
                default:
                    return Messages.msgUnknownPhysicalUnit;
            };
        }
    }
}
