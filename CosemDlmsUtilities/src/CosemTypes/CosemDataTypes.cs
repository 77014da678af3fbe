using System;
using System.Collections.Generic;
using log4net;
using CosemDlmsUtilities.Properties;
using System.Runtime.CompilerServices;
using ElneLio;

namespace CosemDlmsUtilities.CosemTypes
{
    /* ---------------------------- Description ----------------------------------
    * Typ Data jest typem definiowanym w protokole COSEM.
    */
    public class CosemDataTypes
    {
        /// <summary>
        /// One logger is shared by all the static methods. Each failure is logged here before it is
        /// rethrown, so callers see it wrapped once, with the original as the inner exception.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CosemDataTypes));

        /// <summary>
        /// Sprawdza czy dana liczba typu Cosem jest elementem prostym
        /// </summary>
        /// <param name="cosemType">Cosem data type </param>
        /// <returns>true dla typu prostego, false dla złożonego</returns>
        public static bool CheckIfCosemTypeIsSimple(Types cosemType)
        {
            // Only the three compound types are listed. Every other value is reported as simple,
            // including CHOICE and values that are not named in the enum.
            bool ret;
            switch (cosemType)
            {
                case Types.ARRAY:
                case Types.COMPACT_ARRAY:
                case Types.STRUCTURE:
                    ret = false;  // złożone
                    break;
                default:
                    ret = true;   // proste
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Sprawdza czy dana liczba typu Cosem jest elementem prostym o zmiennej długości
        /// Na bity zmiennej długości składają się: BCD, OCTET_STRING, BIT_STRING, UTF8_STRING, VISIBLE_STRING
        /// </summary>
        /// <param name="cosemType">Cosem data type </param>
        /// <returns>true dla typu prostego ale o zmiennej długości, false dla każdego innego</returns>
        public static bool CheckIfCosemTypeIsSimpleAndVariableLength(Types cosemType)
        {
            // This method does not check ranges. It only reports whether the value is one of five
            // length-prefixed simple types, and it returns false for compound types and for
            // fixed-size simple types alike.
            bool ret = false;

            if (cosemType == Types.BCD ||
                cosemType == Types.OCTET_STRING ||
                cosemType == Types.BIT_STRING ||
                cosemType == Types.UTF8_STRING ||
                cosemType == Types.VISIBLE_STRING)
                ret = true;

            return ret;
        }

        /// <summary>
        /// Wyznacza rozmiar w bajtach danego elementu prostego Cosem
        /// </summary>
        /// <param name="cosemType">Cosem data type </param>
        public static byte GetCosemSimpleTypeSize(Types cosemType)
        {
            // The default branch throws inside this try block. Its own catch then wraps that
            // exception, so an unsupported type comes out as the size-could-not-be-defined
            // exception, with the simple-type-expected message as the inner exception.
            try
            {
                // Only fixed-size simple types get a size. BCD, OCTET_STRING, BIT_STRING,
                // UTF8_STRING and VISIBLE_STRING all reach the default branch and throw, as do the
                // compound types and CHOICE. Check CheckIfCosemTypeIsSimpleAndVariableLength first
                // if the input can be variable-length.
                switch (cosemType)
                {
                    // NULL_DATA carries no content, so its size is 0 and not an error. Callers
                    // that read this many bytes read none.
                    case Types.NULL_DATA:
                        return 0;

                    case Types.BOOLEAN:
                    case Types.INTEGER:
                    case Types.UNSIGNED:
                    case Types.ENUM:
                    case Types.DELTA_INTEGER:
                    case Types.DELTA_UNSIGNED:
                        return 1;

                    // The return type is byte. This is the largest size returned, so the cast from
                    // the literal always fits.
                    case Types.DATE_TIME:
                        return 12;

                    // DATE and TIME are fixed octet strings of 5 and 4 bytes. Together they
                    // account for 9 of the 12 bytes of DATE_TIME.
                    case Types.DATE:
                        return 5;

                    case Types.TIME:
                        return 4;

                    // Each delta type has the same size as its non-delta counterpart of the same
                    // width. For example, DELTA_LONG and LONG are both 2 bytes.
                    case Types.LONG:
                    case Types.LONG_UNSIGNED:
                    case Types.DELTA_LONG:
                    case Types.DELTA_LONG_UNSIGNED:
                        return 2;

                    case Types.DOUBLE_LONG:
                    case Types.DOUBLE_LONG_UNSIGNED:
                    case Types.FLOAT32:
                    case Types.DELTA_DOUBLE_LONG:
                    case Types.DELTA_DOUBLE_LONG_UNSIGNED:
                        return 4;

                    case Types.LONG64:
                    case Types.LONG64_UNSIGNED:
                    case Types.FLOAT64:
                        return 8;

                    default:
                        throw new Exception(Messages.msgSimpleDataTypeExpected + " " + String.Format(Messages.msgCosemValueTypeIsNotSimple, cosemType));
                }
            }
            catch (Exception ex)
            {
                _logger.Error(String.Format("CosemDataTypes.GetCosemSimpleTypeSize - The size of given cosem type {0} couldn't be defined.", cosemType), ex);
                throw new Exception(String.Format(Messages.msgSizeOfGivenCosemTypeCouldNotBeDefined, cosemType), ex);
            }
        }

        /// <summary>
        /// Metoda mapuje Cosem type do Generic Type C#
        /// </summary>
        /// <param name="cosemType">Typ danych do zmapowania</param>
        /// <returns>Typ Generic, które jest odpowiednikiem typu Cosem</returns>
        public static Type MapToSystemType(Types cosemType)
        {
            // A catch-all wrapper: the NotImplementedException from the default branch is logged
            // and rethrown as a general Exception. Callers never receive NotImplementedException
            // itself.
            try
            {
                switch (cosemType)
                {
                    // A null return is not an error. Both NULL_DATA and COMPACT_ARRAY return null,
                    // so a null result alone does not identify which of them was passed.
                    case Types.NULL_DATA:
                        return null;

                    case Types.BOOLEAN:
                        return typeof(Boolean);

                    case Types.BCD:
                        return typeof(BinaryCodedDecimal);

                    // The delta types map to the same .NET types as their plain counterparts.
                    // Mapping the result back with MapToCosemType therefore gives the plain type,
                    // so DELTA_DOUBLE_LONG becomes DOUBLE_LONG.
                    case Types.DOUBLE_LONG:
                    case Types.DELTA_DOUBLE_LONG:
                        return typeof(Int32);

                    case Types.DOUBLE_LONG_UNSIGNED:
                    case Types.DELTA_DOUBLE_LONG_UNSIGNED:
                        return typeof(UInt32);

                    case Types.BIT_STRING:
                        return typeof(BitString);

                    case Types.OCTET_STRING:
                        return typeof(OctetString);

                    case Types.VISIBLE_STRING:
                        return typeof(VisibleString);

                    case Types.UTF8_STRING:
                        return typeof(Utf8String);

                    case Types.INTEGER:
                    case Types.DELTA_INTEGER:
                        return typeof(SByte);

                    case Types.UNSIGNED:
                    case Types.DELTA_UNSIGNED:
                        return typeof(Byte);

                    case Types.LONG:
                    case Types.DELTA_LONG:
                        return typeof(Int16);

                    case Types.LONG_UNSIGNED:
                    case Types.DELTA_LONG_UNSIGNED:
                        return typeof(UInt16);

                    case Types.LONG64:
                        return typeof(Int64);

                    case Types.LONG64_UNSIGNED:
                        return typeof(UInt64);

                    // This is the System.Enum base type, not a concrete enum.
                    case Types.ENUM:
                        return typeof(System.Enum);

                    case Types.FLOAT32:
                        return typeof(float);

                    case Types.FLOAT64:
                        return typeof(Double);

                    case Types.DATE:
                        return typeof(Date);

                    case Types.TIME:
                        return typeof(Time);

                    case Types.DATE_TIME:
                        return typeof(DateTimeType);

                    // This returns the open generic List<>. It has no element type, so it cannot
                    // be instantiated until one is supplied.
                    case Types.ARRAY:
                        return typeof(List<>);

                    case Types.COMPACT_ARRAY:
                        return null;

                    // STRUCTURE maps to Object. In the reverse direction, any type that matches
                    // nothing else and is not a collection maps to STRUCTURE.
                    case Types.STRUCTURE:
                        return typeof(Object);

                    // CHOICE and any unnamed enum value end up here.
                    default:
                        throw new NotImplementedException(String.Format(Messages.msgUnknownSystemType, cosemType));
                }
            }
            catch (Exception ex)
            {
                _logger.Error(String.Format("CosemDataTypes.MapToSystemType - Given cosem data type {0} couldn't be mapped to system type.", cosemType), ex);
                throw new Exception(String.Format(Messages.msgGivenCosemTypeCouldNotBeMappedToSystemType, cosemType), ex);
            }
        }

        /// <summary>
        /// Mapuje typ systemowy C# do typu COSEM
        /// </summary>
        /// <param name="type">Typ systemowy do zmapowania do COSEM</param>
        /// <returns>Mapowany typ COSEM</returns>
        public static Types MapToCosemType(Type type)
        {
            // The checks run in order and the first match wins, so a type listed earlier takes
            // priority over the collection fallback at the end.
            try
            {
                // The null test must come first. Every later branch reads from the type (for
                // example type.IsEnum), and that would throw on null.
                if (type == null)
                    return Types.NULL_DATA;

                else if (type == typeof(bool))
                    return Types.BOOLEAN;

                else if (type == typeof(Int32))
                    return Types.DOUBLE_LONG;

                else if (type == typeof(UInt32))
                    return Types.DOUBLE_LONG_UNSIGNED;

                else if (type == typeof(SByte))
                    return Types.INTEGER;

                else if (type == typeof(Byte))
                    return Types.UNSIGNED;

                else if (type == typeof(Int16))
                    return Types.LONG;

                else if (type == typeof(UInt16))
                    return Types.LONG_UNSIGNED;

                else if (type == typeof(Int64))
                    return Types.LONG64;

                else if (type == typeof(UInt64))
                    return Types.LONG64_UNSIGNED;

                else if (type == typeof(float))
                    return Types.FLOAT32;

                else if (type == typeof(Double))
                    return Types.FLOAT64;

                else if (type.IsEnum)
                    return Types.ENUM;

                else if (type == typeof(Date))
                    return Types.DATE;

                else if (type == typeof(Time))
                    return Types.TIME;

                else if (type == typeof(DateTimeType))
                    return Types.DATE_TIME;

                else if (type == typeof(CosemObisCode))
                    return Types.OCTET_STRING;

                else if (type == typeof(MACAddress))
                    return Types.OCTET_STRING;

                else if (type == typeof(IPv4Address))
                    return Types.OCTET_STRING;

                else if (type == typeof(IPv6Address))
                    return Types.OCTET_STRING;

                else if (type == typeof(OctetString))
                    return Types.OCTET_STRING;

                else if (type == typeof(BitString))
                    return Types.BIT_STRING;

                else if (type == typeof(VisibleString))
                    return Types.VISIBLE_STRING;

                else if (type == typeof(Utf8String))
                    return Types.UTF8_STRING;

                else if (type == typeof(BinaryCodedDecimal))
                    return Types.BCD;

                // This runs only after all the exact matches above have failed. A listed type such
                // as OctetString is therefore never reported as ARRAY, even if TypeHelper would
                // count it as a collection. System.Array itself is tested explicitly next to the
                // helper's result.
                bool isCollection = TypeHelper.IsCollection(type);
                // Whatever remains is reported as STRUCTURE and not rejected, so this method
                // throws only if TypeHelper.IsCollection or a check above throws.
                if (type == typeof(System.Array) || isCollection)
                    return Types.ARRAY;

                else
                    return Types.STRUCTURE;
            }
            catch (Exception ex)
            {
                // Here type may be null only if the failure happened before the null test, which
                // returns at once. String.Format then prints it as empty.
                _logger.Error(String.Format("CosemDataTypes.MapToCosemType - Given system type {0} couldn't be mapped to cosem data type.", type), ex);
                throw new Exception(String.Format(Messages.msgGivenSystemTypeCouldNotBeMappedToCosemType, type), ex);
            }
        }

        /* -------------------------- Typ Wyliczeniowy ------------------------------------
        * Typy proste (Simple Types)
        * NULL_DATA - element nie ma zawartości danych
        * BOOLEAN - typ boolowski
        * BIT_STRING - ciąg bitowy
        * DOUBLE_LONG - element ze znakiem 4 bajtowy
        * DOUBLE_LONG_UNSIGNED - element bez znaku 4 bajtowy
        * OCTET_STRING - tablica bajtów
        * VISIBLE_STRING - ciąg znaków ASCII
        * UTF8_STRING - ciąg znaków UTF-8
        * BCD - binarne zakodowane dziesiętnie
        * INTEGER - element ze znakiem 1 bajtowy
        * LONG - element ze znakiem 2 bajtowy
        * UNSIGNED - element bez znaku 1 bajtowy
        * LONG_UNSIGNED - element bez znaku 2 bajtowy
        * LONG64 - element ze znakiem 8 bajtowy
        * LONG64_UNSIGNED - element bez znaku 8 bajtowy
        * ENUM - typ wyliczeniowy
        * FLOAT32 - short float - liczba zmiennoprzecinkowa 4 bajtowa
        * FLOAT64 - double float - liczba zmiennoprzecinkowa 8 bajtowa
        * DATE_TIME - data i czas
        * DATE - typ daty
        * TIME - typ czasu
        * DELTA_INTEGER - typ różnicowy
        * DELTA_LONG - typ różnicowy
        * DELTA_DOUBLE_LONG - typ różnicowy
        * DELTA_UNSIGNED - typ różnicowy
        * DELTA_LONG_UNSIGNED - typ różnicowy
        * DELTA_DOUBLE_LONG_UNSIGNED - typ różnicowy
        *
        *
        * Typy złożone (Complex types) // dostępne bezpośrednio w formacie efektywnym
        * ARRAY - tablica
        * COMPACT_ARRAY - skompaktowana tablica
        * STRUCTURE - struktura
        */
        public enum Types : UInt32
        {
            /// <summary>
            /// 0x00
            /// Simple type: The attribute is a null-data: no contents
            /// Kernel library type: NullData
            /// </summary>
            NULL_DATA = 0x00,

            /// <summary>
            /// 0x03
            /// Simple type: The attribute is a one octet boolean
            /// Kernel library type: Boolean
            /// </summary>
            BOOLEAN = 0x03,

            /// <summary>
            /// 0x04
            /// Simple type: The attribute is a bit string
            /// Kernel library type: Bit_String
            /// </summary>
            BIT_STRING = 0x04,

            /// <summary>
            /// 0x05
            /// Simple type: The attribute is a four octet one's complement signed integer
            /// Kernel library type: Integer32
            /// </summary>
            DOUBLE_LONG = 0x05,

            /// <summary>
            /// 0x06
            /// Simple type: The attribute is a four octet one's complement unsigned integer
            /// Kernel library type: Unsigned32
            /// </summary>
            DOUBLE_LONG_UNSIGNED = 0x06,

            /// <summary>
            /// 0x09
            /// Simple type: The attribute is an octet string
            /// Kernel library type: Octet_String
            /// </summary>
            OCTET_STRING = 0x09,

            /// <summary>
            /// 0x0A
            /// Simple type: The attribute is a NVT visible string
            /// Kernel library type: Visible_String
            /// </summary>
            VISIBLE_STRING = 0x0A,

            /// <summary>
            /// 0x0C
            /// Simple type: The attribute is utf8 string
            /// Kernel library type: UTF8_String
            /// </summary>
            UTF8_STRING = 0x0C,

            /// <summary>
            /// 0x0D
            /// Simple type: The attribute is an BCD string
            /// Kernel library type: Binary_Coded_Decimal
            /// </summary>
            BCD = 0x0D,

            /// <summary>
            /// 0x0F
            /// Simple type: The attribute is a integer
            /// Kernel library type: Integer8
            /// </summary>
            INTEGER = 0x0F,

            /// <summary>
            /// 0x10
            /// Simple type: The attribute is a two octet one's complement signed integer
            /// Kernel library type: Integer16
            /// </summary>
            LONG = 0x10,

            /// <summary>
            /// 0x11
            /// Simple type: The attribute is an unsigned
            /// Kernel library type: Unsigned8
            /// </summary>
            UNSIGNED = 0x11,

            /// <summary>
            /// 0x12
            /// Simple type: The attribute is a two octet one's complement unsigned integer
            /// Kernel library type: Unsigned16
            /// </summary>
            LONG_UNSIGNED = 0x12,

            /// <summary>
            /// 0x14
            /// Simple type: The attribute is an 8-octet on’s complement signed integer
            /// Kernel library type: Integer64
            /// </summary>
            LONG64 = 0x14,

            /// <summary>
            /// 0x15
            /// Simple type: The attribute is an 8-octet one’s complement unsigned integer
            /// Kernel library type: Unsigned64
            /// </summary>
            LONG64_UNSIGNED = 0x15,

            /// <summary>
            /// 0x16
            /// Simple type: The attribute is a enumeration type
            /// Kernel library type: Enumerate
            /// </summary>
            ENUM = 0x16,

            /// <summary>
            /// 0x17
            /// Simple type: The attribute is a 32 bit float
            /// Kernel library type: IEEE-754-32
            /// </summary>
            FLOAT32 = 0x17,

            /// <summary>
            /// 0x18
            /// Simple type: The attribute is a double 64 bit float
            /// Kernel library type: IEEE-754-64
            /// </summary>
            FLOAT64 = 0x18,

            /// <summary>
            /// 0x19
            /// Simple type: The attribute is a date + time info
            /// Kernel library type: OctetString12
            /// </summary>
            DATE_TIME = 0x19,

            /// <summary>
            /// 0x1A
            /// Simple type: The attribute is a date
            /// Kernel library type: OctetString5
            /// </summary>
            DATE = 0x1A,

            /// <summary>
            /// 0x1B
            /// Simple type: The attribute is a time
            /// Kernel library type: OctetString4
            /// </summary>
            TIME = 0x1B,

            /// <summary>
            /// 0x1C
            /// Simple type: a delta value
            /// Kernel type: Integer8
            /// </summary>
            DELTA_INTEGER = 0x1C,

            /// <summary>
            /// 0x1D
            /// Simple type: a delta value
            /// Kernel type: Integer16
            /// </summary>
            DELTA_LONG = 0x1D,

            /// <summary>
            /// 0x1E
            /// Simple type: a delta value
            /// Kernel type: Integer32
            /// </summary>
            DELTA_DOUBLE_LONG = 0x1E,

            /// <summary>
            /// 0x1F
            /// Simple type: a delta value
            /// Kernel type: Unsigned8
            /// </summary>
            DELTA_UNSIGNED = 0x1F,

            /// <summary>
            /// 0x20
            /// Simple type: a delta value
            /// Kernel type: Unsigned16
            /// </summary>
            DELTA_LONG_UNSIGNED = 0x20,

            /// <summary>
            /// 0x21
            /// Simple type: a delta value
            /// Kernel type: Unsigned32
            /// </summary>
            DELTA_DOUBLE_LONG_UNSIGNED = 0x21,

            /// <summary>
            /// 0x01
            /// Complex type: The attribute is an array
            /// Kernel library type: AxdrSequenceOf<T>
            /// </summary>
            ARRAY = 0x01,

            /// <summary>
            /// 0x02
            /// Complex type: The attribute is a structure
            /// Kernel library type: AxdrSequence
            /// </summary>
            STRUCTURE = 0x02,

            /// <summary>
            /// 0x13
            /// Complex type: the attribute is a compact array
            /// Kernel type: AxdrCompactArray, AxdrArrayContent
            /// </summary>
            COMPACT_ARRAY = 0x13,

            /// <summary>
            /// 0x22
            /// Complex type: The attribute is a choice
            /// Kernel type: AxdrChoice
            /// </summary>
            CHOICE = 0x22,
        };
    }

}
