/*
 * Converts COSEM values between the DLMS byte encoding, plain text, XML and typed objects such as
 * dates, times, network addresses, OBIS codes and strings. Binary decoding shares one read
 * position passed by reference: each reader consumes a value's bytes and leaves the offset just
 * past them. Callers can therefore walk a tagged stream value by value, recursing into arrays and
 * structures. Encoding goes the other way, writing a type tag, a length prefix where the type
 * needs one, and content bytes with multi-byte numbers most significant byte first. The decoding,
 * text and XML conversions log failures through one shared logger and rethrow them as
 * WrongValueRepresentationException carrying the offending input as hex bytes, text or XML.
 */
using ElneLio;
using CosemDlmsUtilities.Exceptions;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml;

namespace CosemDlmsUtilities.CosemTypes
{
    /// <summary>
    /// Class responsible for converting cosem types to binary, xml or text representation and vice versa.
    /// </summary>
    public sealed class CosemDataTypesConverter
    {
        /// <summary>
        /// Shared by every method in the class. Each catch block writes an error entry here before
        /// rethrowing, so a failure inside recursive conversions is logged again at every level it
        /// passes through.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CosemDataTypesConverter));

        /// <summary>
        /// Converts value from binary representation to date-time cosem type e.g. Time, Date or DateTime.
        /// </summary>
        /// <param name="cosemValue">Cosem value in binary representation.</param>
        /// <param name="cosemValueType">Type of cosem value.</param>
        /// <returns>Value in date or time format.</returns>
        public static object ConvertValueFromDlmsToDateTimeType(byte[] cosemValue, CosemDataTypes.Types cosemValueType)
        {
            // Reading starts at the first byte and the advanced offset is thrown away. The buffer
            // must therefore begin directly with the date or time content bytes, without a type
            // tag in front of them.
            int offset = 0;
            return ConvertValueFromDlmsToDateTimeType(cosemValue, ref offset, cosemValueType);
        }

        /// <summary>
        /// Converts value from binary representation to date-time cosem type e.g. Time, Date or DateTime.
        /// </summary>
        /// <param name="dlmsBytes">Cosem value in binary representation.</param>
        /// <param name="offset">Offset in byte array that defines read start.</param>
        /// <param name="cosemValueType">Type of cosem value.</param>
        /// <returns>Value in date or time format, null if cosem value is null or empty.</returns>
        /// <exception cref="WrongValueRepresentationException">
        ///     -If size of cosem value is to small.
        ///     -If cosem value type is not a date-time type.
        /// </exception>
        public static object ConvertValueFromDlmsToDateTimeType(byte[] dlmsBytes,
                                                                ref int offset,
                                                                CosemDataTypes.Types cosemValueType)
        {
            // Uses two catch layers. The inner catch turns any read failure into a
            // WrongValueRepresentationException holding the whole buffer as hex. The first outer
            // catch only logs that exception and rethrows the same object, so callers see a single
            // exception type. The last catch wraps anything raised outside the inner block in the
            // same way.
            try
            {
                // Null or empty input yields null and leaves offset unchanged. A non-empty buffer
                // is read from offset with no leading type tag, so the caller must already have
                // consumed the tag.
                if (dlmsBytes == null || dlmsBytes.Length == 0)
                {
                    return null;
                }
                try
                {
                    int i = offset;
                    // The full fixed width is checked before any byte is read, so a short buffer
                    // fails without producing a half-filled object. An offset past the end gives a
                    // negative available count, which also fails here.
                    int availableNumberOfBytes = dlmsBytes.Length - offset;
                    byte expectedNumberOfBytes = CosemDataTypes.GetCosemSimpleTypeSize(cosemValueType);
                    if (availableNumberOfBytes < expectedNumberOfBytes)
                    {
                        // This plain Exception is caught by the inner catch just below and
                        // rewrapped as WrongValueRepresentationException, so callers never receive
                        // it directly.
                        throw new Exception(Properties.Messages.msgWrongValue +
                                            " " +
                                            Properties.Messages.msgWrongNumberOfBytes +
                                            " " +
                                            string.Format(Properties.Messages.msgExpectedVsReceived,
                                                          expectedNumberOfBytes,
                                                          availableNumberOfBytes));
                    }
                    // Fields are read one byte each, in wire order, advancing the local index i.
                    // offset is written back only after the last field is read, so a failure
                    // leaves the caller's position where it was.
                    switch (cosemValueType)
                    {
                        case CosemDataTypes.Types.DATE_TIME:
                            // DATE_TIME consumes 12 bytes in this order: five date bytes (year
                            // high and low, month, day of month, day of week), four time bytes,
                            // two deviation bytes and one status byte. Example: a read starting at
                            // offset 3 leaves offset at 15.
                            DateTimeType cosemDateTimeValue = new DateTimeType();
                            cosemDateTimeValue.Date.YearHigh = dlmsBytes[i++];
                            cosemDateTimeValue.Date.YearLow = dlmsBytes[i++];
                            cosemDateTimeValue.Date.Month = dlmsBytes[i++];
                            cosemDateTimeValue.Date.DayOfMonth = dlmsBytes[i++];
                            cosemDateTimeValue.Date.DayOfWeek = dlmsBytes[i++];
                            cosemDateTimeValue.Time.Hour = dlmsBytes[i++];
                            cosemDateTimeValue.Time.Minute = dlmsBytes[i++];
                            cosemDateTimeValue.Time.Second = dlmsBytes[i++];
                            cosemDateTimeValue.Time.Hundredths = dlmsBytes[i++];
                            cosemDateTimeValue.DeviationHigh = dlmsBytes[i++];
                            cosemDateTimeValue.DeviationLow = dlmsBytes[i++];
                            cosemDateTimeValue.Status = dlmsBytes[i++];
                            offset = i;
                            return cosemDateTimeValue;
                        case CosemDataTypes.Types.DATE:
                            // DATE reads the same first five bytes as the DATE_TIME layout, so
                            // offset advances by 5.
                            Date cosemDateValue = new Date();
                            cosemDateValue.YearHigh = dlmsBytes[i++];
                            cosemDateValue.YearLow = dlmsBytes[i++];
                            cosemDateValue.Month = dlmsBytes[i++];
                            cosemDateValue.DayOfMonth = dlmsBytes[i++];
                            cosemDateValue.DayOfWeek = dlmsBytes[i++];
                            offset = i;
                            return cosemDateValue;
                        case CosemDataTypes.Types.TIME:
                            // TIME reads hour, minute, second and hundredths, one byte each, so
                            // offset advances by 4.
                            Time cosemTimeValue = new Time();
                            cosemTimeValue.Hour = dlmsBytes[i++];
                            cosemTimeValue.Minute = dlmsBytes[i++];
                            cosemTimeValue.Second = dlmsBytes[i++];
                            cosemTimeValue.Hundredths = dlmsBytes[i++];
                            offset = i;
                            return cosemTimeValue;
                        default:
                            // Any non-date type is rejected here. The inner catch rewraps this
                            // exception in the same way as a read failure.
                            throw new WrongMemberTypeException(Properties.Messages.msgWrongDateTimeCosemType);
                    }
                }
                catch (Exception ex)
                {
                    // Renders the whole buffer as uppercase hex without dashes, not only the part
                    // at offset, so the log shows the full context. Example: bytes 07 E8 become
                    // "07E8".
                    string stringValue = BitConverter.ToString(dlmsBytes).Replace("-", "");
                    throw new WrongValueRepresentationException(Properties.Messages.msgWrongBinaryRepresentation,
                                                                stringValue,
                                                                ex);
                }
            }
            catch (WrongValueRepresentationException ex)
            {
                // Reached for the exception built by the inner catch. ex.Value holds the hex text,
                // and the underlying cause is logged through InnerException before the same object
                // is rethrown.
                string wrongValue = string.Format("Wrong binary representation: {0}.", ex.Value ?? "null");
                _logger.Error($"CosemDataTypesConverter.ConvertValueFromDlmsToDateTimeType - Unsuccessful converting of value from binary " +
                              $"representation to {cosemValueType}. {wrongValue}", ex.InnerException);
                throw;
            }
            catch (Exception ex)
            {
                // Handles exceptions raised outside the inner block. The cause is logged and
                // wrapped with the hex rendering of the buffer, or the text null when there is no
                // buffer.
                string dlmsRepresentation = dlmsBytes == null ? "null" : BitConverter.ToString(dlmsBytes).Replace("-", "");
                string binaryRepresentation = string.Format("Binary representation: {0}.", dlmsRepresentation);
                _logger.Error($"CosemDataTypesConverter.ConvertValueFromDlmsToDateTimeType - Unsuccessful converting of value from binary " +
                              $"representation to {cosemValueType}. {binaryRepresentation}", ex);
                throw new WrongValueRepresentationException(Properties.Messages.msgWrongBinaryRepresentation,
                                                            dlmsRepresentation,
                                                            ex);
            }
        }

        /// <summary>
        /// Converts value from DateTimeType to dlms representation.
        /// </summary>
        /// <param name="dateTime">DateTimeType object that has to be converted.</param>
        /// <returns>Value in dlms value.</returns>
        public static byte[] ConvertValueFromDateTimeTypeToDlms(DateTimeType dateTime)
        {
            // The value's own IsOctetString flag chooses between the tagged DATE_TIME form and the
            // octet-string form. The flag is read before the overload below runs its null
            // handling, so the argument must not be null here.
            return ConvertValueFromDateTimeTypeToDlms(dateTime, dateTime.IsOctetString);
        }

        /// <summary>
        /// Converts value from DateTimeType to dlms representation.
        /// </summary>
        /// <param name="dateTime">DateTimeType object that has to be converted.</param>
        /// <param name="isOctetString">True if date time value needs to be represented 
        /// as octet string.</param>
        /// <returns>Value in dlms value.</returns>
        public static byte[] ConvertValueFromDateTimeTypeToDlms(DateTimeType dateTime, bool isOctetString)
        {
            try
            {
                // A null value is encoded as the single byte 0, the null-data tag, whatever
                // isOctetString says.
                List<byte> resultDlmsBytes = new List<byte>();
                if (dateTime == null)
                {
                    resultDlmsBytes.Add(0); //null-data
                    return resultDlmsBytes.ToArray();
                }
                try
                {
                    // Tagged form: the DATE_TIME tag followed by the 12 content bytes, 13 bytes in
                    // all. ConvertValueFromDlmsToDateTimeType reads those 12 bytes back once the
                    // caller has consumed the tag.
                    if (isOctetString == false)
                    {
                        resultDlmsBytes.Add((byte)CosemDataTypes.Types.DATE_TIME);
                        resultDlmsBytes.Add(dateTime.Date.YearHigh);
                        resultDlmsBytes.Add(dateTime.Date.YearLow);
                        resultDlmsBytes.Add(dateTime.Date.Month);
                        resultDlmsBytes.Add(dateTime.Date.DayOfMonth);
                        resultDlmsBytes.Add(dateTime.Date.DayOfWeek);
                        resultDlmsBytes.Add(dateTime.Time.Hour);
                        resultDlmsBytes.Add(dateTime.Time.Minute);
                        resultDlmsBytes.Add(dateTime.Time.Second);
                        resultDlmsBytes.Add(dateTime.Time.Hundredths);
                        resultDlmsBytes.Add(dateTime.DeviationHigh);
                        resultDlmsBytes.Add(dateTime.DeviationLow);
                        resultDlmsBytes.Add(dateTime.Status);
                        return resultDlmsBytes.ToArray();
                    }
                    else
                    {
                        // Octet-string form: the OCTET_STRING tag, a single length byte taken from
                        // the DATE_TIME size, then the same 12 content bytes.
                        // ConvertValueFromDlmsToSimpleType decodes this form back when it is asked
                        // for a DateTimeType.
                        resultDlmsBytes.Add((byte)CosemDataTypes.Types.OCTET_STRING);
                        resultDlmsBytes.Add(CosemDataTypes.GetCosemSimpleTypeSize(CosemDataTypes.Types.DATE_TIME));
                        resultDlmsBytes.Add(dateTime.Date.YearHigh);
                        resultDlmsBytes.Add(dateTime.Date.YearLow);
                        resultDlmsBytes.Add(dateTime.Date.Month);
                        resultDlmsBytes.Add(dateTime.Date.DayOfMonth);
                        resultDlmsBytes.Add(dateTime.Date.DayOfWeek);
                        resultDlmsBytes.Add(dateTime.Time.Hour);
                        resultDlmsBytes.Add(dateTime.Time.Minute);
                        resultDlmsBytes.Add(dateTime.Time.Second);
                        resultDlmsBytes.Add(dateTime.Time.Hundredths);
                        resultDlmsBytes.Add(dateTime.DeviationHigh);
                        resultDlmsBytes.Add(dateTime.DeviationLow);
                        resultDlmsBytes.Add(dateTime.Status);
                        return resultDlmsBytes.ToArray();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading the fields is wrapped with a generic message. The
                    // outer catch logs that wrapper and rethrows it unchanged.
                    throw new Exception(Properties.Messages.msgWrongValue, ex);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"CosemDataTypesConverter.ConvertValueFromDateTimeTypeToDlms - Unsuccessful converting date-time value to " +
                              $"binary representation", ex);
                throw;
            }
        }

        /// <summary>
        /// Converts value from Date to dlms representation.
        /// </summary>
        /// <param name="date">Date object that has to be converted.</param>
        /// <returns>Value in dlms value.</returns>
        public static byte[] ConvertValueFromDateTimeTypeToDlms(Date date)
        {
            // IsOctetString on the Date itself chooses the form. The property is read before any
            // null check, so date must not be null here.
            return ConvertValueFromDateTimeTypeToDlms(date, date.IsOctetString);
        }

        /// <summary>
        /// Converts value from Date to dlms representation.
        /// </summary>
        /// <param name="date">Date object that has to be converted.</param>
        /// <param name="isOctetString">True if date value needs to be represented 
        /// as octet string.</param>
        /// <returns>Value in dlms value.</returns>
        public static byte[] ConvertValueFromDateTimeTypeToDlms(Date date, bool isOctetString)
        {
            try
            {
                List<byte> resultDlmsBytes = new List<byte>();
                if (date == null)
                {
                    resultDlmsBytes.Add(0); //null-data
                    return resultDlmsBytes.ToArray();
                }
                try
                {
                    if (isOctetString == false)
                    {
                        // Tagged form: the DATE tag followed by year high, year low, month, day of
                        // month and day of week, six bytes in all.
                        resultDlmsBytes.Add((byte)CosemDataTypes.Types.DATE);
                        resultDlmsBytes.Add(date.YearHigh);
                        resultDlmsBytes.Add(date.YearLow);
                        resultDlmsBytes.Add(date.Month);
                        resultDlmsBytes.Add(date.DayOfMonth);
                        resultDlmsBytes.Add(date.DayOfWeek);
                        return resultDlmsBytes.ToArray();
                    }
                    else
                    {
                        // Octet-string form: the OCTET_STRING tag, a length byte taken from the
                        // DATE size, then the same five date bytes.
                        resultDlmsBytes.Add((byte)CosemDataTypes.Types.OCTET_STRING);
                        resultDlmsBytes.Add(CosemDataTypes.GetCosemSimpleTypeSize(CosemDataTypes.Types.DATE));
                        resultDlmsBytes.Add(date.YearHigh);
                        resultDlmsBytes.Add(date.YearLow);
                        resultDlmsBytes.Add(date.Month);
                        resultDlmsBytes.Add(date.DayOfMonth);
                        resultDlmsBytes.Add(date.DayOfWeek);
                        return resultDlmsBytes.ToArray();
                    }
                }
                catch (Exception ex)
                {
                    // Wraps field-read failures with a generic message. The outer catch logs the
                    // wrapper and rethrows it.
                    throw new Exception(Properties.Messages.msgWrongValue, ex);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"CosemDataTypesConverter.ConvertValueFromDateTimeTypeToDlms - Unsuccessful converting date value to " +
                              $"binary representation", ex);
                throw;
            }
        }

        /// <summary>
        /// Converts value from Time to dlms representation.
        /// </summary>
        /// <param name="time">Time object that has to be converted.</param>
        /// <returns>Value in dlms value.</returns>
        public static byte[] ConvertValueFromDateTimeTypeToDlms(Time time)
        {
            // IsOctetString on the Time value chooses the form. The property is read before any
            // null check, so time must not be null here.
            return ConvertValueFromDateTimeTypeToDlms(time, time.IsOctetString);
        }

        /// <summary>
        /// Converts value from Time to dlms representation.
        /// </summary>
        /// <param name="time">Time object that has to be converted.</param>
        /// <param name="isOctetString">True if time value needs to be represented 
        /// as octet string.</param>
        /// <returns>Value in dlms value.</returns>
        public static byte[] ConvertValueFromDateTimeTypeToDlms(Time time, bool isOctetString)
        {
            try
            {
                List<byte> resultDlmsBytes = new List<byte>();
                // A null time is encoded as the single null-data byte 0.
                if (time == null)
                {
                    resultDlmsBytes.Add(0); //null-data
                    return resultDlmsBytes.ToArray();
                }
                try
                {
                    if (isOctetString == false)
                    {
                        // Tagged form: the TIME tag followed by hour, minute, second and
                        // hundredths, five bytes in all.
                        resultDlmsBytes.Add((byte)CosemDataTypes.Types.TIME);
                        resultDlmsBytes.Add(time.Hour);
                        resultDlmsBytes.Add(time.Minute);
                        resultDlmsBytes.Add(time.Second);
                        resultDlmsBytes.Add(time.Hundredths);
                        return resultDlmsBytes.ToArray();
                    }
                    else
                    {
                        // Octet-string form: the OCTET_STRING tag, a length byte taken from the
                        // TIME size, then the four time bytes.
                        resultDlmsBytes.Add((byte)CosemDataTypes.Types.OCTET_STRING);
                        resultDlmsBytes.Add(CosemDataTypes.GetCosemSimpleTypeSize(CosemDataTypes.Types.TIME));
                        resultDlmsBytes.Add(time.Hour);
                        resultDlmsBytes.Add(time.Minute);
                        resultDlmsBytes.Add(time.Second);
                        resultDlmsBytes.Add(time.Hundredths);
                        return resultDlmsBytes.ToArray();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(Properties.Messages.msgWrongValue, ex);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"CosemDataTypesConverter.ConvertValueFromDateTimeTypeToDlms - Unsuccessful converting time value to " +
                              $"binary representation", ex);
                throw;
            }
        }

        /// <summary>
        /// Converts value from the dlms representation to the simple cosem type.
        /// </summary>
        /// <param name="cosemValue">Dlms value.</param>
        /// <param name="cosemValueType">Type of cosem value.</param>
        /// <param name="valueType">Type of variable that represents cosem value.</param>
        /// <returns>Value, type depends on paramater valueType.</returns>
        public static object ConvertValueFromDlmsToSimpleType(byte[] cosemValue,
                                                              CosemDataTypes.Types cosemValueType,
                                                              Type valueType)
        {
            // Decoding starts at the first byte. The caller supplies the type, so the buffer must
            // start with the value's content or length prefix, not with a type tag.
            int offset = 0;
            return ConvertValueFromDlmsToSimpleType(cosemValue, ref offset, cosemValueType, valueType);
        }

        /// <summary>
        /// Converts value from the dlms representation to the simple cosem type.
        /// </summary>
        /// <param name="dlmsBytes">Bytes array that contains part of the message with cosem value.</param>
        /// <param name="offset">Offset of bytes array that indicates the beginning of cosem value.</param>
        /// <param name="cosemValueType">Type of cosem value.</param>
        /// <param name="valueType">Type of variable that represents cosem value.</param>
        /// <returns>Value, type depends on paramater valueType.</returns>
        public static object ConvertValueFromDlmsToSimpleType(byte[] dlmsBytes,
                                                              ref int offset,
                                                              CosemDataTypes.Types cosemValueType,
                                                              Type valueType)
        {
            try
            {
                // Null or empty input returns null and leaves offset untouched. offset must point
                // at the value's first byte just past its type tag. On success offset moves past
                // the whole value, length prefix included.
                if (dlmsBytes == null || dlmsBytes.Length == 0)
                {
                    return null;
                }
                // Arrays, structures and other non-simple types are rejected before any byte is
                // read. This exception is raised outside the inner try, so the last catch logs it
                // and wraps it into WrongValueRepresentationException.
                if (CosemDataTypes.CheckIfCosemTypeIsSimple(cosemValueType) == false)
                {
                    throw new WrongMemberTypeException(Properties.Messages.msgSimpleDataTypeExpected +
                                                       " " +
                                                       string.Format(Properties.Messages.msgCosemValueTypeIsNotSimple, cosemValueType));
                }
                try
                {
                    // i is the working read position. Each case moves offset past the value it
                    // decodes, so the caller ends up in the right place even where decoding
                    // continues with i.
                    int i = offset;
                    int valueSize;
                    // Wire order puts the most significant byte first. On little-endian hosts the
                    // multi-byte cases therefore copy the bytes out and reverse them before
                    // BitConverter reads them. On big-endian hosts BitConverter reads the buffer
                    // in place.
                    bool isLittleEndian = BitConverter.IsLittleEndian;
                    switch (cosemValueType)
                    {
                        // Null-data has no content bytes, so offset stays where it is and the
                        // result is null.
                        case CosemDataTypes.Types.NULL_DATA:
                            //null-data
                            return null;
                        case CosemDataTypes.Types.BOOLEAN:
                            // Each fixed-width case first checks the remaining length, then
                            // advances offset by the type's size, then decodes from the saved
                            // start position i.
                            VerifySimpleDataLength(dlmsBytes, offset, cosemValueType);
                            offset += CosemDataTypes.GetCosemSimpleTypeSize(cosemValueType);
                            // A nonzero byte decodes as true and a zero byte as false.
                            return Convert.ToBoolean(dlmsBytes[i]);
                        case CosemDataTypes.Types.UNSIGNED:
                        case CosemDataTypes.Types.ENUM:
                        case CosemDataTypes.Types.DELTA_UNSIGNED:
                            VerifySimpleDataLength(dlmsBytes, offset, cosemValueType);
                            offset += CosemDataTypes.GetCosemSimpleTypeSize(cosemValueType);
                            // UNSIGNED, ENUM and DELTA_UNSIGNED all decode to the raw byte value
                            // from 0 to 255. Turning an ENUM byte into enum members is left to
                            // callers.
                            return Convert.ToByte(dlmsBytes[i]);
                        case CosemDataTypes.Types.INTEGER:
                        case CosemDataTypes.Types.DELTA_INTEGER:
                            VerifySimpleDataLength(dlmsBytes, offset, cosemValueType);
                            offset += CosemDataTypes.GetCosemSimpleTypeSize(cosemValueType);
                            // The byte is reinterpreted as two's complement. Example: 0xFF gives
                            // -1 and 0x80 gives -128.
                            return (sbyte)dlmsBytes[i];
                        case CosemDataTypes.Types.LONG:
                        case CosemDataTypes.Types.DELTA_LONG:
                            VerifySimpleDataLength(dlmsBytes, offset, cosemValueType);
                            offset += CosemDataTypes.GetCosemSimpleTypeSize(cosemValueType);
                            // Example: bytes FF FE decode as -2 and bytes 01 2C as 300. On a
                            // little-endian host the two bytes are copied into a new array and
                            // reversed to FE FF before ToInt16 reads them.
                            if (isLittleEndian == true)
                            {
                                byte[] valueToConvert;
                                valueToConvert = new byte[2];
                                for (int j = 0; j < 2; j++)
                                {
                                    valueToConvert[j] = dlmsBytes[i++];
                                }
                                valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                                return BitConverter.ToInt16(valueToConvert, 0);
                            }
                            else
                            {
                                return BitConverter.ToInt16(dlmsBytes, i);
                            }
                        case CosemDataTypes.Types.LONG_UNSIGNED:
                        case CosemDataTypes.Types.DELTA_LONG_UNSIGNED:
                            {
                                VerifySimpleDataLength(dlmsBytes, offset, cosemValueType);
                                offset += CosemDataTypes.GetCosemSimpleTypeSize(cosemValueType);
                                // Same two-byte handling without sign. Example: FF FE gives 65534
                                // and 01 2C gives 300.
                                if (isLittleEndian == true)
                                {
                                    byte[] valueToConvert;
                                    valueToConvert = new byte[2];
                                    for (int j = 0; j < 2; j++)
                                    {
                                        valueToConvert[j] = dlmsBytes[i++];
                                    }
                                    valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                                    return BitConverter.ToUInt16(valueToConvert, 0);
                                }
                                else
                                {
                                    return BitConverter.ToUInt16(dlmsBytes, i);
                                }
                            }
                        case CosemDataTypes.Types.DOUBLE_LONG:
                        case CosemDataTypes.Types.DELTA_DOUBLE_LONG:
                            {
                                VerifySimpleDataLength(dlmsBytes, offset, cosemValueType);
                                offset += CosemDataTypes.GetCosemSimpleTypeSize(cosemValueType);
                                // Four bytes, most significant first. Example: 00 01 00 00 gives
                                // 65536 and FF FF FF FF gives -1.
                                if (isLittleEndian == true)
                                {
                                    byte[] valueToConvert;
                                    valueToConvert = new byte[4];
                                    for (int j = 0; j < 4; j++)
                                    {
                                        valueToConvert[j] = dlmsBytes[i++];
                                    }
                                    valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                                    return BitConverter.ToInt32(valueToConvert, 0);
                                }
                                else
                                {
                                    return BitConverter.ToInt32(dlmsBytes, i);
                                }
                            }
                        case CosemDataTypes.Types.DOUBLE_LONG_UNSIGNED:
                        case CosemDataTypes.Types.DELTA_DOUBLE_LONG_UNSIGNED:
                            {
                                VerifySimpleDataLength(dlmsBytes, offset, cosemValueType);
                                offset += CosemDataTypes.GetCosemSimpleTypeSize(cosemValueType);
                                // Four bytes without sign. Example: FF FF FF FF gives 4294967295.
                                if (isLittleEndian == true)
                                {
                                    byte[] valueToConvert;
                                    valueToConvert = new byte[4];
                                    for (int j = 0; j < 4; j++)
                                    {
                                        valueToConvert[j] = dlmsBytes[i++];
                                    }
                                    valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                                    return BitConverter.ToUInt32(valueToConvert, 0);
                                }
                                else
                                {
                                    return BitConverter.ToUInt32(dlmsBytes, i);
                                }
                            }
                        case CosemDataTypes.Types.LONG64:
                            {
                                VerifySimpleDataLength(dlmsBytes, offset, cosemValueType);
                                offset += CosemDataTypes.GetCosemSimpleTypeSize(cosemValueType);
                                // Eight bytes, most significant first. Example: the last byte 01
                                // preceded by seven 00 bytes gives 1, and eight FF bytes give -1.
                                if (isLittleEndian == true)
                                {
                                    byte[] valueToConvert;
                                    valueToConvert = new byte[8];
                                    for (int j = 0; j < 8; j++)
                                    {
                                        valueToConvert[j] = dlmsBytes[i++];
                                    }
                                    valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                                    return BitConverter.ToInt64(valueToConvert, 0);
                                }
                                else
                                {
                                    return BitConverter.ToInt64(dlmsBytes, i);
                                }
                            }
                        case CosemDataTypes.Types.LONG64_UNSIGNED:
                            {
                                VerifySimpleDataLength(dlmsBytes, offset, cosemValueType);
                                offset += CosemDataTypes.GetCosemSimpleTypeSize(cosemValueType);
                                // Eight bytes without sign. Example: eight FF bytes give
                                // 18446744073709551615.
                                if (isLittleEndian == true)
                                {
                                    byte[] valueToConvert;
                                    valueToConvert = new byte[8];
                                    for (int j = 0; j < 8; j++)
                                    {
                                        valueToConvert[j] = dlmsBytes[i++];
                                    }
                                    valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                                    return BitConverter.ToUInt64(valueToConvert, 0);
                                }
                                else
                                {
                                    return BitConverter.ToUInt64(dlmsBytes, i);
                                }
                            }
                        case CosemDataTypes.Types.FLOAT32:
                            {
                                VerifySimpleDataLength(dlmsBytes, offset, cosemValueType);
                                offset += CosemDataTypes.GetCosemSimpleTypeSize(cosemValueType);
                                // Four bytes of an IEEE 754 single, most significant first.
                                // Example: 3F 80 00 00 decodes as 1.0.
                                if (isLittleEndian == true)
                                {
                                    byte[] valueToConvert;
                                    valueToConvert = new byte[4];
                                    for (int j = 0; j < 4; j++)
                                    {
                                        valueToConvert[j] = dlmsBytes[i++];
                                    }
                                    valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                                    return BitConverter.ToSingle(valueToConvert, 0);
                                }
                                else
                                {
                                    return BitConverter.ToSingle(dlmsBytes, i);
                                }
                            }
                        case CosemDataTypes.Types.FLOAT64:
                            {
                                VerifySimpleDataLength(dlmsBytes, offset, cosemValueType);
                                offset += CosemDataTypes.GetCosemSimpleTypeSize(cosemValueType);
                                // Eight bytes of an IEEE 754 double, most significant first.
                                // Example: 3F F0 followed by six 00 bytes decodes as 1.0.
                                if (isLittleEndian == true)
                                {
                                    byte[] valueToConvert;
                                    valueToConvert = new byte[8];
                                    for (int j = 0; j < 8; j++)
                                    {
                                        valueToConvert[j] = dlmsBytes[i++];
                                    }
                                    valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                                    return BitConverter.ToDouble(valueToConvert, 0);
                                }
                                else
                                {
                                    return BitConverter.ToDouble(dlmsBytes, i);
                                }
                            }
                        case CosemDataTypes.Types.OCTET_STRING:
                            {
                                // Checks that the length prefix and the content it announces both
                                // fit in the buffer. VerifyComplexDataLength takes offset by
                                // value, so the prefix is read again just below, this time
                                // advancing i.
                                VerifyComplexDataLength(dlmsBytes, offset);
                                valueSize = GetCosemComplexTypeSize(dlmsBytes, ref i);
                                // offset is moved past the whole octet string before the typed
                                // views run, so the next read starts after the declared content
                                // whichever view is chosen. Example: a prefix 06 at position 10
                                // gives i = 11 and offset = 17.
                                offset = i + valueSize;
                                if (cosemValueType == CosemDataTypes.Types.OCTET_STRING &&
                                    valueType == typeof(CosemObisCode))
                                {
                                    // OBIS code view: the six bytes after the prefix become the
                                    // six fields of the code, in order.
                                    return new CosemObisCode(dlmsBytes[i++],
                                                             dlmsBytes[i++],
                                                             dlmsBytes[i++],
                                                             dlmsBytes[i++],
                                                             dlmsBytes[i++],
                                                             dlmsBytes[i]);
                                }
                                else if (cosemValueType == CosemDataTypes.Types.OCTET_STRING &&
                                         valueType == typeof(MACAddress))
                                {
                                    // MAC address view: the six bytes after the prefix become the
                                    // six address bytes, in order.
                                    return new MACAddress(dlmsBytes[i++], 
                                                          dlmsBytes[i++], 
                                                          dlmsBytes[i++], 
                                                          dlmsBytes[i++], 
                                                          dlmsBytes[i++], 
                                                          dlmsBytes[i]);
                                }
                                else if (cosemValueType == CosemDataTypes.Types.OCTET_STRING &&
                                         valueType == typeof(IPv4Address))
                                {
                                    // IPv4 view: the four bytes after the prefix become the four
                                    // address parts, in order.
                                    return new IPv4Address(dlmsBytes[i++],
                                                           dlmsBytes[i++],
                                                           dlmsBytes[i++],
                                                           dlmsBytes[i]);
                                }
                                else if (cosemValueType == CosemDataTypes.Types.OCTET_STRING &&
                                         valueType == typeof(IPv6Address))
                                {
                                    // IPv6 view: each public property of IPv6Address takes two
                                    // bytes, most significant first, in the order GetProperties
                                    // returns them, and i moves on by 2 per property. Example:
                                    // bytes 20 01 set the first property to 0x2001.
                                    IPv6Address result = new IPv6Address();
                                    PropertyInfo[] properties = result.GetType().GetProperties();
                                    foreach (PropertyInfo property in properties)
                                    {
                                        ushort value;
                                        if (BitConverter.IsLittleEndian == true)
                                        {
                                            value = BitConverter.ToUInt16(new byte[] { dlmsBytes[i + 1],
                                                                                       dlmsBytes[i] }, 0);
                                        }
                                        else
                                        {
                                            value = BitConverter.ToUInt16(new byte[] { dlmsBytes[i],
                                                                                       dlmsBytes[i + 1] }, 0);
                                        }
                                        property.SetValue(result, value, null);
                                        i += 2;
                                    }
                                    return result;
                                }
                                else if (cosemValueType == CosemDataTypes.Types.OCTET_STRING &&
                                        valueType == typeof(Date))
                                {
                                    // Date view: the content after the prefix is decoded as the
                                    // plain DATE layout. Because cosemValueType is reassigned, a
                                    // failure here is logged under DATE rather than OCTET_STRING.
                                    cosemValueType = CosemDataTypes.Types.DATE;
                                    return (Date)ConvertValueFromDlmsToDateTimeType(dlmsBytes,
                                                                                    ref i,
                                                                                    cosemValueType);
                                }
                                else if (cosemValueType == CosemDataTypes.Types.OCTET_STRING &&
                                        valueType == typeof(Time))
                                {
                                    // Time view: the content after the prefix is decoded as the
                                    // plain TIME layout, and any failure is logged under TIME.
                                    cosemValueType = CosemDataTypes.Types.TIME;
                                    return (Time)ConvertValueFromDlmsToDateTimeType(dlmsBytes,
                                                                                    ref i,
                                                                                    cosemValueType);
                                }
                                else if (cosemValueType == CosemDataTypes.Types.OCTET_STRING &&
                                    valueType == typeof(DateTimeType))
                                {
                                    // Date-time view: the content after the prefix is decoded as
                                    // the 12-byte DATE_TIME layout, and any failure is logged
                                    // under DATE_TIME.
                                    cosemValueType = CosemDataTypes.Types.DATE_TIME;
                                    return (DateTimeType)ConvertValueFromDlmsToDateTimeType(dlmsBytes,
                                                                                            ref i,
                                                                                            cosemValueType);
                                }
                                // Any other valueType, OctetString included, gets a raw copy of
                                // exactly valueSize content bytes. An octet string with prefix 00
                                // gives an empty OctetString.
                                List<byte> octetStringValues = new List<byte>();
                                for (int j = 0; j < valueSize; j++)
                                {
                                    octetStringValues.Add(dlmsBytes[i++]);
                                }
                                return new OctetString(octetStringValues.ToArray());
                            }
                        case CosemDataTypes.Types.BIT_STRING:
                            {
                                // The length prefix here counts bits, so it is rounded up to whole
                                // bytes. Example: 10 bits gives 10 / 8 = 1 with remainder 2, so 2
                                // bytes are read. 16 bits gives exactly 2 bytes with no extra.
                                valueSize = GetCosemComplexTypeSize(dlmsBytes, ref i);
                                //Cosem bit strings have a size in bits, NOT bytes!!
                                int remainingBits = valueSize % 8;
                                valueSize = valueSize / 8;
                                if (remainingBits != 0)
                                {
                                    // +1 for remaining bits
                                    valueSize++;
                                }
                                int availableNumberOfBytes = dlmsBytes.Length - offset;
                                if (availableNumberOfBytes < valueSize)
                                {
                                    // A shortfall against the rounded byte count throws here. The
                                    // inner catch below rewraps it with the buffer as hex.
                                    throw new Exception(Properties.Messages.msgWrongValue +
                                                        " " +
                                                        Properties.Messages.msgWrongNumberOfBytes +
                                                        " " +
                                                        string.Format(Properties.Messages.msgExpectedVsReceived,
                                                                      valueSize,
                                                                      availableNumberOfBytes));
                                }
                                offset = i + valueSize;
                                // Each byte becomes eight binary digits, most significant bit
                                // first. A 10-bit value therefore yields a 16-character string
                                // whose last 6 digits are padding. Example: 0x05 becomes 00000101.
                                var bitStringValueInBinaryRepresentation = new StringBuilder();
                                for (int j = 0; j < valueSize; j++)
                                {
                                    bitStringValueInBinaryRepresentation.Append(Convert.ToString(dlmsBytes[i++], 2).PadLeft(8, '0'));
                                }
                                return new BitString(bitStringValueInBinaryRepresentation.ToString());
                            }
                        case CosemDataTypes.Types.VISIBLE_STRING:
                            // Visible strings are decoded with Encoding.Default, whose code page
                            // depends on the runtime and host. The prefix counts bytes.
                            VerifyComplexDataLength(dlmsBytes, offset);
                            valueSize = GetCosemComplexTypeSize(dlmsBytes, ref i);
                            offset = i + valueSize;
                            return new VisibleString(Encoding.Default.GetString(dlmsBytes, i, valueSize));
                        case CosemDataTypes.Types.UTF8_STRING:
                            // For UTF-8 strings the prefix counts encoded bytes, not characters.
                            // Example: prefix 02 followed by C3 A9 decodes as the single character
                            // é.
                            VerifyComplexDataLength(dlmsBytes, offset);
                            valueSize = GetCosemComplexTypeSize(dlmsBytes, ref i);
                            offset = i + valueSize;
                            return new Utf8String(Encoding.UTF8.GetString(dlmsBytes, i, valueSize));
                        case CosemDataTypes.Types.DATE:
                            {
                                // Tagged date and time values have no length prefix. The
                                // fixed-width reader advances i, which is copied back to offset
                                // only after the read succeeds.
                                Date result = (Date)ConvertValueFromDlmsToDateTimeType(dlmsBytes, ref i, cosemValueType);
                                offset = i;
                                return result;
                            }
                        case CosemDataTypes.Types.TIME:
                            {
                                Time result = (Time)ConvertValueFromDlmsToDateTimeType(dlmsBytes, ref i, cosemValueType);
                                offset = i;
                                return result;
                            }
                        case CosemDataTypes.Types.DATE_TIME:
                            {
                                DateTimeType result = (DateTimeType)ConvertValueFromDlmsToDateTimeType(dlmsBytes, ref i, cosemValueType);
                                offset = i;
                                return result;
                            }
                        default:
                            // Any other type reaching this point is reported by name, and the
                            // catch below rewraps the exception.
                            throw new NotSupportedException(cosemValueType.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // Wraps every failure from the switch into WrongValueRepresentationException
                    // with the full buffer as hex. This covers ArgumentException from the length
                    // checks, index errors from reads past the end, and exceptions already thrown
                    // by the date reader.
                    string dlmsRepresentation = dlmsBytes == null ? "null" : BitConverter.ToString(dlmsBytes).Replace("-", "");
                    throw new WrongValueRepresentationException(Properties.Messages.msgWrongBinaryRepresentation,
                                                                dlmsRepresentation,
                                                                ex);
                }
            }
            catch (WrongValueRepresentationException ex)
            {
                // Logs the exception built by the inner catch, with its InnerException as the
                // cause, and rethrows the same object.
                string wrongValue = string.Format("Wrong binary representation: {0}.", ex.Value ?? "null");
                _logger.Error($"CosemDataTypesConverter.ConvertValueFromDlmsToSimpleType - Unsuccessful converting of value from binary " +
                              $"representation to {cosemValueType}. {wrongValue}", ex.InnerException);
                throw;
            }
            catch (Exception ex)
            {
                // Handles errors raised before the inner block, such as the non-simple type check,
                // and wraps them the same way.
                string dlmsRepresentation = dlmsBytes == null ? "null" : BitConverter.ToString(dlmsBytes).Replace("-", "");
                string binaryRepresentation = string.Format("Binary representation: {0}.", dlmsRepresentation);
                _logger.Error($"CosemDataTypesConverter.ConvertValueFromDlmsToSimpleType - Unsuccessful converting of value from binary " +
                              $"representation to {cosemValueType}. {binaryRepresentation}", ex);
                throw new WrongValueRepresentationException(Properties.Messages.msgWrongBinaryRepresentation,
                                                            dlmsRepresentation,
                                                            ex);
            }
        }

        /// <summary>
        /// Converts value from the string representation to the bytes array represents 
        /// the Cosem-Data in the DLMS encoding.
        /// </summary>
        /// <param name="stringRepresentation">String representation of value.</param>
        /// <param name="cosemValueType">Type of cosem value.</param>
        /// <param name="valueType">Type of variable that represents cosem value.</param>
        /// <returns>Value in dlms representation.</returns>
        public static byte[] ConvertSimpleValueFromStringToDlms(string stringRepresentation, 
                                                                CosemDataTypes.Types cosemValueType, 
                                                                Type valueType)
        {
            try
            {
                // The result holds the type tag first, then a length prefix where the type needs
                // one, then the content bytes.
                List<byte> resultDlmsBytes = new List<byte>();
                bool isLittleEndian = BitConverter.IsLittleEndian;
                // Null, or the text NULL in any letter case, encodes as the single null-data byte
                // 0. This happens before the type is even checked.
                if (stringRepresentation == null || stringRepresentation.ToUpper() == "NULL")
                {
                    resultDlmsBytes.Add(0); //null-data
                    return resultDlmsBytes.ToArray();
                }
                // Non-simple types are rejected outside the inner try, so the final catch logs
                // them and wraps them.
                if (CosemDataTypes.CheckIfCosemTypeIsSimple(cosemValueType) == false)
                {
                    throw new WrongMemberTypeException(Properties.Messages.msgSimpleDataTypeExpected +
                                                       " " +
                                                       string.Format(Properties.Messages.msgCosemValueTypeIsNotSimple, cosemValueType));
                }
                // Every accepted type gets its tag written here. The cases below append only what
                // follows the tag.
                resultDlmsBytes.Add((byte)cosemValueType);
                try
                {
                    byte[] valueToConvert;
                    switch (cosemValueType)
                    {
                        case CosemDataTypes.Types.BOOLEAN:
                            // Convert.ToBoolean accepts True or False in any letter case.
                            // BitConverter emits one byte, 1 or 0.
                            resultDlmsBytes.AddRange(BitConverter.GetBytes(Convert.ToBoolean(stringRepresentation)));
                            break;
                        case CosemDataTypes.Types.UNSIGNED:
                        case CosemDataTypes.Types.ENUM:
                        case CosemDataTypes.Types.DELTA_UNSIGNED:
                            // Parsed as a decimal number from 0 to 255. Example: "5" gives the tag
                            // followed by 05, and "256" overflows and is wrapped below.
                            resultDlmsBytes.Add(Convert.ToByte(stringRepresentation));
                            break;
                        case CosemDataTypes.Types.INTEGER:
                        case CosemDataTypes.Types.DELTA_INTEGER:
                            // Signed input is stored as its two's-complement byte. Example: "-1"
                            // becomes FF and "-128" becomes 80. Values outside -128 to 127 make
                            // Convert.ToSByte throw, and that error is wrapped below.
                            resultDlmsBytes.Add((byte)Convert.ToSByte(stringRepresentation));
                            break;
                        case CosemDataTypes.Types.BCD:
                            // The BCD text is converted to a decimal, then to a double, and
                            // written as the double's eight bytes, most significant first.
                            valueToConvert = BitConverter.GetBytes((double)BinaryCodedDecimal.ConvertBCDStringToDecimal(stringRepresentation));
                            if (isLittleEndian == true)
                            {
                                valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                            }
                            resultDlmsBytes.AddRange(valueToConvert);
                            break;
                        case CosemDataTypes.Types.LONG:
                        case CosemDataTypes.Types.DELTA_LONG:
                            // Each integer width is parsed with range checking by Convert, then
                            // reversed on little-endian hosts so the most significant byte comes
                            // first. Example: LONG "300" gives the tag, 01, 2C. LONG "-2" gives
                            // the tag, FF, FE.
                            valueToConvert = BitConverter.GetBytes(Convert.ToInt16(stringRepresentation));
                            if (isLittleEndian == true)
                            {
                                valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                            }
                            resultDlmsBytes.AddRange(valueToConvert);
                            break;
                        case CosemDataTypes.Types.LONG_UNSIGNED:
                        case CosemDataTypes.Types.DELTA_LONG_UNSIGNED:
                            // Unsigned two-byte text. Example: "65535" gives FF FF after the tag,
                            // and "-1" overflows and is wrapped below.
                            valueToConvert = BitConverter.GetBytes(Convert.ToUInt16(stringRepresentation));
                            if (isLittleEndian == true)
                            {
                                valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                            }
                            resultDlmsBytes.AddRange(valueToConvert);
                            break;
                        case CosemDataTypes.Types.DOUBLE_LONG:
                        case CosemDataTypes.Types.DELTA_DOUBLE_LONG:
                            valueToConvert = BitConverter.GetBytes(Convert.ToInt32(stringRepresentation));
                            if (isLittleEndian == true)
                            {
                                valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                            }
                            resultDlmsBytes.AddRange(valueToConvert);
                            break;
                        case CosemDataTypes.Types.DOUBLE_LONG_UNSIGNED:
                        case CosemDataTypes.Types.DELTA_DOUBLE_LONG_UNSIGNED:
                            valueToConvert = BitConverter.GetBytes(Convert.ToUInt32(stringRepresentation));
                            if (isLittleEndian == true)
                            {
                                valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                            }
                            resultDlmsBytes.AddRange(valueToConvert);
                            break;
                        case CosemDataTypes.Types.LONG64:
                            valueToConvert = BitConverter.GetBytes(Convert.ToInt64(stringRepresentation));
                            if (isLittleEndian == true)
                            {
                                valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                            }
                            resultDlmsBytes.AddRange(valueToConvert);
                            break;
                        case CosemDataTypes.Types.LONG64_UNSIGNED:
                            // Example: on a little-endian host "1" gives the tag followed by seven
                            // 00 bytes and then 01.
                            valueToConvert = TypeHelper.RevertSequenceOfBytes(BitConverter.GetBytes(Convert.ToUInt64(stringRepresentation)));
                            resultDlmsBytes.AddRange(valueToConvert);
                            break;
                        case CosemDataTypes.Types.FLOAT32:
                            // Floats are written as their IEEE 754 bytes, most significant first.
                            // Example: "1" as FLOAT32 gives 3F 80 00 00. Parsing follows the
                            // current culture's number format.
                            valueToConvert = BitConverter.GetBytes(Convert.ToSingle(stringRepresentation));
                            if (isLittleEndian == true)
                            {
                                valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                            }
                            resultDlmsBytes.AddRange(valueToConvert);
                            break;
                        case CosemDataTypes.Types.FLOAT64:
                            valueToConvert = BitConverter.GetBytes(Convert.ToDouble(stringRepresentation));
                            if (isLittleEndian == true)
                            {
                                valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                            }
                            resultDlmsBytes.AddRange(valueToConvert);
                            break;
                        case CosemDataTypes.Types.DATE:
                            // Date, time and date-time text is parsed by the type's own
                            // constructor. The fields are then written without a length prefix, in
                            // the layout ConvertValueFromDlmsToDateTimeType reads back.
                            Date date = new Date(stringRepresentation);
                            resultDlmsBytes.Add(date.YearHigh);
                            resultDlmsBytes.Add(date.YearLow);
                            resultDlmsBytes.Add(date.Month);
                            resultDlmsBytes.Add(date.DayOfMonth);
                            resultDlmsBytes.Add(date.DayOfWeek);
                            break;
                        case CosemDataTypes.Types.TIME:
                            Time time = new Time(stringRepresentation);
                            resultDlmsBytes.Add(time.Hour);
                            resultDlmsBytes.Add(time.Minute);
                            resultDlmsBytes.Add(time.Second);
                            resultDlmsBytes.Add(time.Hundredths);
                            break;
                        case CosemDataTypes.Types.DATE_TIME:
                            DateTimeType dateTime = new DateTimeType(stringRepresentation);
                            resultDlmsBytes.Add(dateTime.Date.YearHigh);
                            resultDlmsBytes.Add(dateTime.Date.YearLow);
                            resultDlmsBytes.Add(dateTime.Date.Month);
                            resultDlmsBytes.Add(dateTime.Date.DayOfMonth);
                            resultDlmsBytes.Add(dateTime.Date.DayOfWeek);
                            resultDlmsBytes.Add(dateTime.Time.Hour);
                            resultDlmsBytes.Add(dateTime.Time.Minute);
                            resultDlmsBytes.Add(dateTime.Time.Second);
                            resultDlmsBytes.Add(dateTime.Time.Hundredths);
                            resultDlmsBytes.Add(dateTime.DeviationHigh);
                            resultDlmsBytes.Add(dateTime.DeviationLow);
                            resultDlmsBytes.Add(dateTime.Status);
                            break;
                        // valueType decides how octet-string text is parsed. Each branch writes
                        // its own length prefix before the content.
                        case CosemDataTypes.Types.OCTET_STRING:
                            if (valueType == typeof(CosemObisCode))
                            {
                                // OBIS text has six decimal fields separated by dots. Example:
                                // "1.0.1.8.0.255" gives 06 01 00 01 08 00 FF after the tag.
                                resultDlmsBytes.Add(6);
                                string[] obisCodeFields = StringHelper.Split(stringRepresentation, new char[] { '.' }, true);
                                //It is safeway. Verification is performed in split function
                                foreach (string field in obisCodeFields)
                                {
                                    resultDlmsBytes.Add(Convert.ToByte(field));
                                }
                            }
                            else if (valueType == typeof(MACAddress))
                            {
                                // MAC text has six hexadecimal fields separated by colons.
                                // Example: "00:1A:2B:3C:4D:5E" gives 06 00 1A 2B 3C 4D 5E after
                                // the tag.
                                resultDlmsBytes.Add(6);
                                string[] macAddressFields = StringHelper.Split(stringRepresentation, new char[] { ':' }, true);
                                //It is safeway. Verification is performed in split function
                                foreach (string field in macAddressFields)
                                {
                                    resultDlmsBytes.Add(Convert.ToByte(field, 16));
                                }
                            }
                            else if (valueType == typeof(IPv4Address))
                            {
                                resultDlmsBytes.Add(4);
                                string[] ipv4Fields = StringHelper.Split(stringRepresentation, new char[] { '.' }, true);
                                //It is safeway. Verification is performed in split function
                                foreach (string field in ipv4Fields)
                                {
                                    resultDlmsBytes.Add(Convert.ToByte(field));
                                }
                            }
                            else if (valueType == typeof(IPv6Address))
                            {
                                // IPv6 text is parsed by IPv6Address. Each public property is then
                                // written as two bytes, most significant first, in the order
                                // GetProperties returns them, after the prefix 16.
                                resultDlmsBytes.Add(16);
                                IPv6Address ipv6Address = new IPv6Address(stringRepresentation);
                                PropertyInfo[] properties = ipv6Address.GetType().GetProperties();
                                foreach (PropertyInfo property in properties)
                                {
                                    valueToConvert = BitConverter.GetBytes(Convert.ToUInt16(property.GetValue(ipv6Address, 
                                                                                                               null)));
                                    if (BitConverter.IsLittleEndian == true)
                                    {
                                        valueToConvert = TypeHelper.RevertSequenceOfBytes(valueToConvert);
                                    }
                                    resultDlmsBytes.AddRange(valueToConvert);
                                }
                            }
                            else if (valueType == typeof(Date))
                            {
                                // Date inside an octet string: after the format check, the prefix
                                // is the DATE size, and the content comes from a recursive call
                                // that encodes the same text as a tagged DATE. The nested result
                                // starts with its own DATE tag, which RemoveAt drops. Example: the
                                // list already holds the OCTET_STRING tag and the size byte, so i
                                // is 2 and the nested tag lands at index 2.
                                if (DateTimeType.CheckIfIsInCorrectFormat(stringRepresentation) == false)
                                {
                                    throw new ArgumentException(Properties.Messages.msgWrongValue, nameof(Date));
                                }
                                cosemValueType = CosemDataTypes.Types.DATE;
                                resultDlmsBytes.Add(CosemDataTypes.GetCosemSimpleTypeSize(cosemValueType));
                                int i = resultDlmsBytes.Count;
                                resultDlmsBytes.AddRange(ConvertSimpleValueFromStringToDlms(stringRepresentation,
                                                                                            cosemValueType,
                                                                                            typeof(Date)));
                                resultDlmsBytes.RemoveAt(i);
                            }
                            else if (valueType == typeof(Time))
                            {
                                // Same splice as the Date branch, using the TIME size and layout.
                                // The format check is still DateTimeType.CheckIfIsInCorrectFormat.
                                if (DateTimeType.CheckIfIsInCorrectFormat(stringRepresentation) == false)
                                {
                                    throw new ArgumentException(Properties.Messages.msgWrongValue, nameof(Time));
                                }
                                cosemValueType = CosemDataTypes.Types.TIME;
                                resultDlmsBytes.Add(CosemDataTypes.GetCosemSimpleTypeSize(cosemValueType));
                                int i = resultDlmsBytes.Count;
                                resultDlmsBytes.AddRange(ConvertSimpleValueFromStringToDlms(stringRepresentation,
                                                                                            cosemValueType,
                                                                                            typeof(Time)));
                                resultDlmsBytes.RemoveAt(i);
                            }
                            else if (valueType == typeof(DateTimeType))
                            {
                                // Same splice using the DATE_TIME size and the 12-byte layout. The
                                // nested DATE_TIME tag at index i is removed after the append.
                                if (DateTimeType.CheckIfIsInCorrectFormat(stringRepresentation) == false)
                                {
                                    throw new ArgumentException(Properties.Messages.msgWrongValue, nameof(DateTime));
                                }
                                cosemValueType = CosemDataTypes.Types.DATE_TIME;
                                resultDlmsBytes.Add(CosemDataTypes.GetCosemSimpleTypeSize(cosemValueType));
                                int i = resultDlmsBytes.Count;
                                resultDlmsBytes.AddRange(ConvertSimpleValueFromStringToDlms(stringRepresentation,
                                                                                            cosemValueType,
                                                                                            typeof(DateTimeType)));
                                resultDlmsBytes.RemoveAt(i);
                            }
                            else if (valueType == typeof(OctetString))
                            {
                                // OctetString text takes two characters per byte, so the prefix is
                                // half the text length. Example: a four-character text gives
                                // prefix 02. The content bytes come from the OctetString's own
                                // parsing.
                                resultDlmsBytes.AddRange(ConvertComplexTypeSizeToDlms(stringRepresentation.Length / 2));
                                OctetString octetString = new OctetString(stringRepresentation);
                                resultDlmsBytes.AddRange(octetString.Value);
                            }
                            else
                            {
                                // Any other valueType writes the text bytes from Encoding.Default,
                                // with a prefix equal to the character count. The two counts agree
                                // when each character encodes to one byte.
                                resultDlmsBytes.AddRange(ConvertComplexTypeSizeToDlms(stringRepresentation.Length));
                                resultDlmsBytes.AddRange(Encoding.Default.GetBytes(stringRepresentation));
                            }
                            break;
                        case CosemDataTypes.Types.BIT_STRING:
                            // The prefix is the text length, one character per bit, which the
                            // decoder reads back as a bit count. BitString.ConvertToByteArray
                            // packs the digits into bytes.
                            resultDlmsBytes.AddRange(ConvertComplexTypeSizeToDlms(stringRepresentation.Length));
                            resultDlmsBytes.AddRange(BitString.ConvertToByteArray(stringRepresentation));
                            break;
                        case CosemDataTypes.Types.VISIBLE_STRING:
                            resultDlmsBytes.AddRange(ConvertComplexTypeSizeToDlms(stringRepresentation.Length));
                            // The prefix counts characters, and Encoding.ASCII writes one byte per
                            // character. Characters outside ASCII are written as '?'.
                            resultDlmsBytes.AddRange(Encoding.ASCII.GetBytes(stringRepresentation));
                            break;
                        case CosemDataTypes.Types.UTF8_STRING:
                            // The prefix is the UTF-8 byte count, not the character count.
                            // Example: "é" gives prefix 02 followed by C3 A9.
                            byte[] utf8Bytes = Encoding.UTF8.GetBytes(stringRepresentation);
                            resultDlmsBytes.AddRange(ConvertComplexTypeSizeToDlms(utf8Bytes.Length));
                            resultDlmsBytes.AddRange(utf8Bytes);
                            break;
                        // An explicit null-data type appends a 0 content byte after the tag.
                        case CosemDataTypes.Types.NULL_DATA:
                            resultDlmsBytes.Add(0); //null-data
                            break;
                        // CHOICE cannot be encoded from text. The exception is wrapped by the
                        // catch below like any parse failure.
                        case CosemDataTypes.Types.CHOICE:
                            throw new WrongMemberTypeException(Properties.Messages.msgUnknownCosemType);
                        default:
                            throw new NotSupportedException(cosemValueType.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // Every failure inside the switch, parse errors included, is wrapped together
                    // with the original text. The next catch logs it and passes it on unchanged.
                    throw new WrongValueRepresentationException(Properties.Messages.msgWrongStringRepresentation,
                                                                stringRepresentation,
                                                                ex);
                }
                // Reached only when the switch completes. The list is copied out to a new array.
                return resultDlmsBytes.ToArray();
            }
            catch (WrongValueRepresentationException ex)
            {
                string wrongStringRepresentation = string.Format("Wrong textual representation: {0}.", ex.Value ?? "null");
                _logger.Error($"CosemDataTypesConverter.ConvertSimpleValueFromStringToDlms - Unsuccessful converting value from textual " +
                              $"representation to binary representation {wrongStringRepresentation}", ex.InnerException);
                throw;
            }
            catch (Exception ex)
            {
                string stringRepresentationOfValue = string.Format("Textual representation: {0}.", stringRepresentation ?? "null");
                _logger.Error($"CosemDataTypesConverter.ConvertSimpleValueFromStringToDlms - Unsuccessful converting value from textual " +
                              $"representation to binary representation {stringRepresentationOfValue}",
                              ex);
                throw new WrongValueRepresentationException(Properties.Messages.msgWrongStringRepresentation,
                                                            stringRepresentation ?? "null",
                                                            ex);
            }
        }

        /// <summary>
        /// Converts value from string to simple type e.g. number, date, time or string representation of type.
        /// </summary>
        /// <param name="stringRepresentation">String representation of value.</param>
        /// <param name="cosemValueType">Type of cosem value.</param>
        /// <param name="valueType">Type of variable that represents cosem value.</param>
        /// <returns>Value, type depends on paramater valueType.</returns>
        public static object ConvertValueFromStringToSimpleType(string stringRepresentation, 
                                                                CosemDataTypes.Types cosemValueType, 
                                                                Type valueType)
        {
            try
            {
                // Null, or NULL in any letter case, returns null before the type is checked.
                if (stringRepresentation == null || stringRepresentation.ToUpper() == "NULL")
                {
                    return null;
                }
                // Non-simple types fail outside the inner try, so the last catch logs and wraps
                // them.
                if (CosemDataTypes.CheckIfCosemTypeIsSimple(cosemValueType) == false)
                {
                    throw new WrongMemberTypeException(Properties.Messages.msgSimpleDataTypeExpected +
                                                       " " +
                                                       string.Format(Properties.Messages.msgCosemValueTypeIsNotSimple, cosemValueType));
                }
                object result;
                try
                {
                    switch (cosemValueType)
                    {
                        case CosemDataTypes.Types.BOOLEAN:
                            result = Convert.ToBoolean(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.ENUM:
                            // ENUM text is parsed as a byte and must match a defined member of
                            // valueType. Enum.IsDefined receives a byte, so valueType has to be an
                            // enum type, and the call throws when that enum's underlying type is
                            // not byte. Example: "2" returns the member whose value is 2.
                            byte item = Convert.ToByte(stringRepresentation);
                            if (Enum.IsDefined(valueType, item) == true)
                            {
                                result = Enum.ToObject(valueType, item);
                            }
                            else
                            {
                                // This exception is itself caught by the inner catch and wrapped
                                // again, so the caller receives it as an InnerException.
                                throw new WrongValueRepresentationException(Properties.Messages.msgWrongStringRepresentation,
                                                                            stringRepresentation);
                            }
                            break;
                        case CosemDataTypes.Types.UNSIGNED:
                            // Numbers are parsed with range checking by Convert. Example: "200" as
                            // INTEGER overflows sbyte and is reported as a wrong string
                            // representation.
                            result = Convert.ToByte(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.INTEGER:
                            result = Convert.ToSByte(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.BCD:
                            // BCD text is returned as the decimal that BinaryCodedDecimal
                            // produces, not as bytes.
                            result = BinaryCodedDecimal.ConvertBCDStringToDecimal(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.LONG:
                            result = Convert.ToInt16(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.LONG_UNSIGNED:
                            result = Convert.ToUInt16(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.DOUBLE_LONG:
                            result = Convert.ToInt32(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.DOUBLE_LONG_UNSIGNED:
                            result = Convert.ToUInt32(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.LONG64:
                            result = Convert.ToInt64(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.LONG64_UNSIGNED:
                            result = Convert.ToUInt64(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.FLOAT32:
                            result = Convert.ToSingle(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.FLOAT64:
                            result = Convert.ToDouble(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.DATE:
                            result = new Date(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.TIME:
                            result = new Time(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.DATE_TIME:
                            result = new DateTimeType(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.OCTET_STRING:
                            // Octet-string text becomes the object that valueType names. Any other
                            // valueType, OctetString included, gets an OctetString parsed from the
                            // text.
                            if (valueType == typeof(CosemObisCode))
                            {
                                result = new CosemObisCode(stringRepresentation, false);
                            }
                            else if (valueType == typeof(MACAddress))
                            {
                                result = new MACAddress(stringRepresentation);
                            }
                            else if (valueType == typeof(IPv4Address))
                            {
                                result = new IPv4Address(stringRepresentation);
                            }
                            else if (valueType == typeof(IPv6Address))
                            {
                                result = new IPv6Address(stringRepresentation);
                            }
                            else if (valueType == typeof(Date))
                            {
                                result = new Date(stringRepresentation);
                            }
                            else if (valueType == typeof(Time))
                            {
                                result = new Time(stringRepresentation);
                            }
                            else if (valueType == typeof(DateTimeType))
                            {
                                result = new DateTimeType(stringRepresentation);
                            }
                            else if (valueType == typeof(OctetString))
                            {
                                result = new OctetString(stringRepresentation);
                            }
                            else
                            {
                                result = new OctetString(stringRepresentation);
                            }
                            break;
                        case CosemDataTypes.Types.BIT_STRING:
                            result = new BitString(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.VISIBLE_STRING:
                            result = new VisibleString(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.UTF8_STRING:
                            result = new Utf8String(stringRepresentation);
                            break;
                        case CosemDataTypes.Types.NULL_DATA:
                            // NULL_DATA yields null whatever the text says.
                            result = null;
                            break;
                        case CosemDataTypes.Types.CHOICE:
                            throw new WrongMemberTypeException(Properties.Messages.msgUnknownCosemType);
                        default:
                            throw new NotSupportedException(cosemValueType.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // Wraps every failure from the switch with the original text. The first outer
                    // catch logs it and rethrows the same object.
                    throw new WrongValueRepresentationException(Properties.Messages.msgWrongStringRepresentation,
                                                                stringRepresentation, 
                                                                ex);
                }
                return result;
            }
            catch (WrongValueRepresentationException ex)
            {
                string wrongStringRepresentation = string.Format("Wrong textual representation: {0}.", ex.Value ?? "null");
                _logger.Error($"CosemDataTypesConverter.ConvertSimpleValueFromStringToDlms - Unsuccessful converting value from textual " +
                              $"representation to simple type. {wrongStringRepresentation}", ex.InnerException);
                throw;
            }
            catch (Exception ex)
            {
                // Handles errors raised before the inner block, such as the simple-type check, and
                // wraps them with the text or null.
                string stringRepresentationOfValue = string.Format("Textual representation: {0}.", stringRepresentation ?? "null");
                _logger.Error($"CosemDataTypesConverter.ConvertValueFromStringToSimpleType - Unsuccessful converting value from textual " +
                              $"representation to simple type. {stringRepresentationOfValue}", ex);
                throw new WrongValueRepresentationException(Properties.Messages.msgWrongStringRepresentation,
                                                            stringRepresentation ?? "null",
                                                            ex);
            }
        }

        /// <summary>
        /// Converts the size of complex cosem type e.g. array, structure, octet-string, bit-string etc.
        /// to binary representation (dlms format).
        /// </summary>
        /// <param name="complexTypeSize">Size of complex cosem type (array, structure etc.).</param>
        /// <returns>Size of complex cosem type (array, structure etc.) encoded as it is in dlms.</returns>
        public static byte[] ConvertComplexTypeSizeToDlms(int complexTypeSize)
        {
            try
            {
                // Encodes a length or element count. Values below 128 are the byte itself, 128 to
                // 255 use marker 129 plus one byte, and larger values use marker 130 plus two
                // bytes, high byte first. Example: 100 gives 64, 200 gives 81 C8 and 300 gives 82
                // 01 2C. GetCosemComplexTypeSize reads these forms back.
                byte[] result = null;
                if (complexTypeSize < 128)
                {
                    result = new byte[1];
                    result[0] = (byte)complexTypeSize;
                }
                if (complexTypeSize >= 128 && complexTypeSize <= 255) //one byte
                {
                    result = new byte[2];
                    result[0] = 129;
                    result[1] = (byte)complexTypeSize;
                }
                // The byte casts keep only the low sixteen bits. Example: a size of 70000 is
                // written as 82 11 70.
                if (complexTypeSize > 255) //two bytes
                {
                    result = new byte[3];
                    result[0] = 130;
                    result[1] = (byte)(complexTypeSize >> 8);
                    result[2] = (byte)(complexTypeSize);
                }
                return result;
            }
            catch (Exception ex)
            {
                _logger.Error($"CosemDataTypesConverter.ConvertComplexTypeSizeToDlms - Error occurred during converting size of complex cosem type " +
                              $"(array, structure, octet-string etc.) to dlms bytes.", ex);
                throw;
            }
        }

        /// <summary>
        /// Converts value from the binary representation to xml representation.
        /// </summary>
        /// <param name="dlmsBytes">Bytes array from dlms representation.</param>
        /// <param name="showDescriptions">Shows descriptions of xml elements if true.</param>
        /// <returns>Value in xml format.</returns>
        public static XmlElement ConvertFromDlmsToXml(byte[] dlmsBytes, bool showDescriptions)
        {
            // A fresh XmlDocument is created for each call. The returned element is created by
            // that document but not appended to it.
            int offset = 0;
            XmlDocument xmlRepresentation = new XmlDocument();
            return ConvertFromDlmsToXml(dlmsBytes, ref offset, xmlRepresentation, showDescriptions);
        }

        /// <summary>
        /// Converts value from the binary representation to xml representation.
        /// </summary>
        /// <param name="dlmsBytes">Bytes array from dlms representation.</param>
        /// <param name="offset">Position of the first read bytes.</param>
        /// <param name="xmlRepresentation">XmlDocument object that is root object of xml representation.</param>
        /// <param name="showDescriptions">Shows descriptions of xml elements if true.</param>
        /// <returns>Value in xml format.</returns>
        private static XmlElement ConvertFromDlmsToXml(byte[] dlmsBytes,
                                                       ref int offset,
                                                       XmlDocument xmlRepresentation,
                                                       bool showDescriptions)
        {
            try
            {
                // Null input becomes a SimpleValue element with the text NULL, and also gets the
                // NULL_DATA type attribute when descriptions are on.
                if (dlmsBytes == null)
                {
                    XmlElement nullValueElement = xmlRepresentation.CreateElement("SimpleValue");
                    if (showDescriptions == true)
                    {
                        nullValueElement.SetAttribute("Type", CosemDataTypes.Types.NULL_DATA.ToString());
                    }
                    nullValueElement.InnerText = "NULL";
                    return nullValueElement;
                }
                // Reads the type tag at offset and moves past it. Every element comes from the
                // same xmlRepresentation, because XmlNode.AppendChild only joins nodes that belong
                // to the same document.
                CosemDataTypes.Types valueType = (CosemDataTypes.Types)dlmsBytes[offset++];
                // Arrays and compact arrays are handled alike: a count prefix, then that many
                // tagged items decoded recursively through the shared offset and appended in
                // order. Example: a count of 2 followed by two unsigned values yields an Array
                // element with two SimpleValue children.
                if (valueType == CosemDataTypes.Types.ARRAY ||
                    valueType == CosemDataTypes.Types.COMPACT_ARRAY)
                {
                    XmlElement xmlArrayElement = xmlRepresentation.CreateElement("Array");
                    int numberOfItems = GetCosemComplexTypeSize(dlmsBytes, ref offset);
                    if (showDescriptions == true)
                    {
                        xmlArrayElement.SetAttribute("NumberOfItems", numberOfItems.ToString());
                    }
                    for (int i = 0; i < numberOfItems; i++)
                    {
                        XmlElement xmlFieldElement = ConvertFromDlmsToXml(dlmsBytes, 
                                                                          ref offset, 
                                                                          xmlRepresentation, 
                                                                          showDescriptions);
                        xmlArrayElement.AppendChild(xmlFieldElement);
                    }
                    return xmlArrayElement;
                }
                else if (valueType == CosemDataTypes.Types.STRUCTURE)
                {
                    // Structures follow the same pattern, using the Structure element and the
                    // NumberOfFields attribute.
                    XmlElement xmlStructureElement = xmlRepresentation.CreateElement("Structure");
                    int numberOfItems = GetCosemComplexTypeSize(dlmsBytes, ref offset);
                    if (showDescriptions == true)
                    {
                        xmlStructureElement.SetAttribute("NumberOfFields", numberOfItems.ToString());
                    }
                    for (int i = 0; i < numberOfItems; i++)
                    {
                        XmlElement xmlFieldElement = ConvertFromDlmsToXml(dlmsBytes, 
                                                                          ref offset, 
                                                                          xmlRepresentation, 
                                                                          showDescriptions);
                        xmlStructureElement.AppendChild(xmlFieldElement);
                    }
                    return xmlStructureElement;
                }
                //SimpleValue
                XmlElement xmlSimpleValueElement = xmlRepresentation.CreateElement("SimpleValue");
                if (showDescriptions == true)
                {
                    xmlSimpleValueElement.SetAttribute("Type", valueType.ToString());
                }
                // Remembers where the length prefix starts, because
                // ConvertValueFromDlmsToSimpleType moves offset past the prefix.
                int lengthPrefixOffset = offset;
                // The .NET type comes from MapToSystemType for the tag. It decides which typed
                // octet-string view ConvertValueFromDlmsToSimpleType returns.
                object value = ConvertValueFromDlmsToSimpleType(dlmsBytes,
                                                                ref offset, 
                                                                valueType, 
                                                                CosemDataTypes.MapToSystemType(valueType));
                if (showDescriptions == true)
                {
                    if ((valueType == CosemDataTypes.Types.OCTET_STRING || 
                         valueType == CosemDataTypes.Types.VISIBLE_STRING ||
                         valueType == CosemDataTypes.Types.UTF8_STRING) && 
                        value != null)
                    {
                        // NumberOfChars is the length prefix reread from the saved position. For
                        // UTF-8 strings it is therefore the encoded byte count.
                        ushort octetStringSize = GetCosemComplexTypeSize(dlmsBytes, ref lengthPrefixOffset);
                        xmlSimpleValueElement.SetAttribute("NumberOfChars", octetStringSize.ToString());
                    }
                }
                // The element text is the value's ToString output, or NULL for null-data.
                xmlSimpleValueElement.InnerText = value == null ? "NULL" : value.ToString();
                return xmlSimpleValueElement;
            }
            catch (Exception ex)
            {
                // Runs at every recursion level. A failure deep in nested data therefore arrives
                // as a WrongValueRepresentationException inside others of the same type, each one
                // logged.
                string dlmsRepresentation = dlmsBytes == null ? "null" : BitConverter.ToString(dlmsBytes).Replace("-", "");
                string binaryRepresentation = string.Format("Binary representation: {0}.", dlmsRepresentation);
                _logger.Error($"CosemDataTypesConverter.ConvertFromDlmsToXml - Unsuccessful converting of value from binary " +
                              $"representation to xml representation. {binaryRepresentation}", ex);
                throw new WrongValueRepresentationException(Properties.Messages.msgWrongBinaryRepresentation,
                                                            dlmsRepresentation,
                                                            ex);
            }
        }

        /// <summary>
        /// Converts value from the binary representation to string representation.
        /// Readed value type depends on the values type from the dlms representation e.g.
        /// if value is in dlms representation as lod-unsigned type, the type of readed 
        /// value depends on the type of this value in binary representation.
        /// </summary>
        /// <param name="dlmsBytes">Bytes array from dlms serialized representation.</param>
        /// <returns>String represented value.</returns>
        public static string ConvertFromDlmsToString(byte[] dlmsBytes)
        {
            // Reads from the first byte, which must be a type tag. The final offset is discarded.
            int offset = 0;
            return ConvertFromDlmsToString(dlmsBytes, ref offset);
        }

        /// <summary>
        /// Converts value from the binary representation to string representation.
        /// Readed value type depends on the values type from the dlms representation e.g.
        /// if value is in dlms representation as lod-unsigned type, the type of readed 
        /// value depends on the type of this value in binary representation.
        /// </summary>
        /// <param name="dlmsBytes">Bytes array from dlms serialized representation.</param>
        /// <param name="offset">Position of the first read bytes.</param>
        /// <returns>String represented value.</returns>
        public static string ConvertFromDlmsToString(byte[] dlmsBytes, ref int offset)
        {
            string result = "";
            try
            {
                // Null input returns the text NULL.
                if (dlmsBytes == null)
                {
                    return "NULL";
                }
                // The tag read here selects the rendering. Arrays render as [a,b] and structures
                // as {a,b}, with commas only between items, each item rendered recursively through
                // the shared offset. An empty array gives [] and an empty structure gives {}.
                // Example: a structure of unsigned values 1 and 2 gives {1,2}.
                CosemDataTypes.Types valueType = (CosemDataTypes.Types)dlmsBytes[offset++];
                if (valueType == CosemDataTypes.Types.ARRAY ||
                    valueType == CosemDataTypes.Types.COMPACT_ARRAY)
                {
                    result += "[";
                    int numberOfItems = GetCosemComplexTypeSize(dlmsBytes, ref offset);
                    for (int i = 0; i < numberOfItems; i++)
                    {
                        string item = ConvertFromDlmsToString(dlmsBytes, ref offset);
                        result += item;
                        if (i < numberOfItems - 1)
                        {
                            result += ",";
                        }
                    }
                    result += "]";
                    return result;
                }
                else if (valueType == CosemDataTypes.Types.STRUCTURE)
                {
                    result += "{";
                    int numberOfItems = GetCosemComplexTypeSize(dlmsBytes, ref offset);
                    for (int i = 0; i < numberOfItems; i++)
                    {
                        string item = ConvertFromDlmsToString(dlmsBytes, ref offset);
                        result += item;
                        if (i < numberOfItems - 1)
                        {
                            result += ",";
                        }
                    }
                    result += "}";
                    return result;
                }

                //SimpleValue
                object value = ConvertValueFromDlmsToSimpleType(dlmsBytes, 
                                                                ref offset, 
                                                                valueType, 
                                                                CosemDataTypes.MapToSystemType(valueType));
                result = value == null ? "NULL" : value.ToString();
                return result;
            }
            catch (Exception ex)
            {
                // Runs at each recursion level, so a nested failure is logged and wrapped once per
                // enclosing level.
                string dlmsRepresentation = dlmsBytes == null ? "null" : BitConverter.ToString(dlmsBytes).Replace("-", "");
                string binaryRepresentation = string.Format("Binary representation: {0}.", dlmsRepresentation);
                _logger.Error($"CosemDataTypesConverter.ConvertFromDlmsToString - Unsuccessful converting of value from binary " +
                              $"representation to string representation. {binaryRepresentation}", ex);
                throw new WrongValueRepresentationException(Properties.Messages.msgWrongBinaryRepresentation,
                                                            dlmsRepresentation,
                                                            ex);
            }
        }

        /// <summary>
        /// Converts attribute value from xml representation to Cosem-Data in dlms representation.
        /// </summary>
        /// <param name="valueNode">Node that represents the attribute value
        /// (i.e. if i want to represent the value of attribute 2 of logical-device-name object
        /// valueNode contains the following structure:
        ///     <Attribute Id="2">
        ///         <VisibleString>LOGICAL_DEVICE</VisibleString>
        ///     </Attribute>
        /// I want to convert only the VisibleString value.
        /// </param>
        /// <returns>Dlms bytes</returns>
        public static byte[] ConvertFromXmlToDlms(XmlNode valueNode)
        {
            try
            {
                List<byte> resultDlmsBytes = new List<byte>();
                // A missing node, an Attribute wrapper without children and a NullValue element
                // all encode as the single null-data tag.
                if (valueNode == null)
                {
                    resultDlmsBytes = new List<byte>() { (byte)CosemDataTypes.Types.NULL_DATA };//Data is NullData
                    return resultDlmsBytes.ToArray();
                }
                // An Attribute wrapper is unwrapped to its first child, so only that one value is
                // converted.
                if (valueNode.Name == "Attribute")
                {
                    valueNode = valueNode.FirstChild;
                }
                if (valueNode == null)
                {
                    resultDlmsBytes = new List<byte>() { (byte)CosemDataTypes.Types.NULL_DATA };//Data is NullData
                    return resultDlmsBytes.ToArray();
                }
                if (valueNode.Name == "NullValue")
                {
                    resultDlmsBytes = new List<byte>() { (byte)CosemDataTypes.Types.NULL_DATA };//Data is NullData
                    return resultDlmsBytes.ToArray();
                }
                // Array: the tag, a child count in the ConvertComplexTypeSizeToDlms form, then
                // each child node converted recursively. A childless element gives the tag
                // followed by 0. Every child node counts, so only value elements may appear
                // beneath it.
                if (valueNode.Name == "Array")
                {
                    resultDlmsBytes.Add((byte)(CosemDataTypes.Types.ARRAY));
                    var children = valueNode.ChildNodes;
                    if (children.Count == 0)//Empty
                    {
                        resultDlmsBytes.Add(0);
                        return resultDlmsBytes.ToArray();
                    }
                    // 128 or more children take the multi-byte prefix form, for example 81 80 for
                    // 128.
                    byte[] sizeBytes = ConvertComplexTypeSizeToDlms(children.Count);
                    resultDlmsBytes.AddRange(sizeBytes);
                    foreach (XmlNode child in children)
                    {
                        byte[] attributeVales = ConvertFromXmlToDlms(child);
                        resultDlmsBytes.AddRange(attributeVales);
                    }
                    return resultDlmsBytes.ToArray();
                }
                // Structure uses the same layout as Array, with the STRUCTURE tag.
                if (valueNode.Name == "Structure")
                {
                    resultDlmsBytes.Add((byte)(CosemDataTypes.Types.STRUCTURE));
                    var children = valueNode.ChildNodes;
                    if (children.Count == 0)//Empty
                    {
                        resultDlmsBytes.Add(0);
                        return resultDlmsBytes.ToArray();
                    }
                    byte[] sizeBytes = ConvertComplexTypeSizeToDlms(children.Count);
                    resultDlmsBytes.AddRange(sizeBytes);
                    foreach (XmlNode child in children)
                    {
                        byte[] attributeVales = ConvertFromXmlToDlms(child);
                        resultDlmsBytes.AddRange(attributeVales);
                    }
                    return resultDlmsBytes.ToArray();
                }
                // A SimpleValue needs a Type attribute naming a CosemDataTypes.Types member,
                // matched case-insensitively by Enum.Parse. Its text is then encoded with the
                // mapped .NET type. Example: Type "long_unsigned" with text 300 gives the
                // LONG_UNSIGNED tag followed by 01 2C.
                if (valueNode.Name == "SimpleValue")
                {
                    if (valueNode.Attributes == null || valueNode.Attributes.Count == 0)
                    {
                        throw new ArgumentException(Properties.Messages.msgUnknownCosemType +
                                                    " " +
                                                    Properties.Messages.msgNodeHasNoAttributes);
                    }
                    if (((XmlElement)valueNode).HasAttribute("Type") == false)
                    {
                        throw new ArgumentException(Properties.Messages.msgUnknownCosemType +
                                                    " " +
                                                    string.Format(Properties.Messages.msgNoXmlAttribute, 
                                                    "Type"));
                    }
                    string cosemType = valueNode.Attributes["Type"].Value;
                    CosemDataTypes.Types cosemValueType = (CosemDataTypes.Types)Enum.Parse(typeof(CosemDataTypes.Types), 
                                                                                           cosemType, 
                                                                                           true);
                    byte[] dlmsBytes = ConvertSimpleValueFromStringToDlms(valueNode.InnerText, 
                                                                          cosemValueType, 
                                                                          CosemDataTypes.MapToSystemType(cosemValueType));
                    resultDlmsBytes.AddRange(dlmsBytes);
                    return resultDlmsBytes.ToArray();
                }
                // Any other element name is rejected and wrapped by the catch below.
                throw new ArgumentException(Properties.Messages.msgWrongValue +
                                            " " +
                                            Properties.Messages.msgOneOfTheFollowingValueNodesShouldBeDefined);
            }
            catch (Exception ex)
            {
                // The value logged and carried is the node's inner XML, which for a SimpleValue is
                // just its text. Failures in nested children are wrapped again at each level.
                string xmlRepresentation = valueNode == null ? "null" : valueNode.InnerXml;
                string stringRepresentationOfValue = string.Format("Xml representation: {0}.", xmlRepresentation);
                _logger.Error($"CosemDataTypesConverter.ConvertFromXmlToDlms - Unsuccessful converting of value from xml " +
                              $"representation to binary representation. {stringRepresentationOfValue}",
                              ex);
                throw new WrongValueRepresentationException(Properties.Messages.msgWrongXmlRepresentation,
                                                            xmlRepresentation,
                                                            ex);
            }
        }

        /// <summary>
        /// Converts the attribute (or base type only) value to its DLMS representation.
        /// </summary>
        /// <param name="value">Value as string that need to be converted.</param>
        /// <param name="cosemValueType">Type of cosem value.</param>
        /// <param name="valueType">Type of variable that represents cosem value.</param>
        /// <returns>Bytes representing value in dlms format.</returns>
        public static byte[] ConvertToDLMSRepresentation(object value, 
                                                         CosemDataTypes.Types cosemValueType, 
                                                         Type valueType)
        {
            try
            {
                List<byte> resultDlmsBytes = new List<byte>();
                // A null value, or the NULL_DATA type, encodes as the single byte 0.
                if (value == null || cosemValueType == CosemDataTypes.Types.NULL_DATA)
                {
                    resultDlmsBytes.Add(0); //null-data
                    return resultDlmsBytes.ToArray();
                }
                //If it is Enum I have to convert it to uint
                bool isEnum = (cosemValueType == CosemDataTypes.Types.ENUM);
                // Enum values are turned into their number by Convert.ToUInt32 and then encoded
                // through the ENUM text path. Example: a member with value 3 becomes the tag
                // followed by 03.
                if (isEnum == true)
                {
                    string stringValue = Convert.ToUInt32(value).ToString();
                    resultDlmsBytes.AddRange(ConvertSimpleValueFromStringToDlms(stringValue, cosemValueType, valueType));
                }
                // Other simple types are encoded from value.ToString(). That text must be
                // something ConvertSimpleValueFromStringToDlms accepts for valueType, and numbers
                // are formatted with the current culture.
                if (CosemDataTypes.CheckIfCosemTypeIsSimple(cosemValueType) == true && 
                    isEnum == false)
                {
                    string stringValue = value.ToString();
                    resultDlmsBytes.AddRange(ConvertSimpleValueFromStringToDlms(stringValue, 
                                                                                cosemValueType, 
                                                                                valueType));
                }
                // Structures are encoded from valueType's public properties: the tag, the property
                // count, then each property's value encoded recursively with a COSEM type mapped
                // from its runtime type. A null property becomes the byte 0. Fields appear in the
                // order GetProperties returns them.
                if (cosemValueType == CosemDataTypes.Types.STRUCTURE)
                {
                    PropertyInfo[] structureFields = valueType.GetProperties();
                    byte[] sizeOfStructure = ConvertComplexTypeSizeToDlms(structureFields.Length);
                    resultDlmsBytes.Add((byte)cosemValueType);
                    resultDlmsBytes.AddRange(sizeOfStructure);
                    foreach (PropertyInfo field in structureFields)
                    {
                        object fieldValue = field.GetValue(value, null);
                        if (fieldValue == null)
                        {
                            resultDlmsBytes.Add(0);
                        }
                        else
                        {
                            Type fieldType = fieldValue.GetType();
                            CosemDataTypes.Types fieldCosemType = CosemDataTypes.MapToCosemType(fieldType);
                            // Date, time and date-time objects flagged IsOctetString, and
                            // OctetString objects, are forced to OCTET_STRING. The string encoder
                            // then writes the length-prefixed form instead of the tagged one.
                            if (fieldType == typeof(Date) && ((Date)fieldValue).IsOctetString == true)
                            {
                                fieldCosemType = CosemDataTypes.Types.OCTET_STRING;
                            }
                            if (fieldType == typeof(Time) && ((Time)fieldValue).IsOctetString == true)
                            {
                                fieldCosemType = CosemDataTypes.Types.OCTET_STRING;
                            }
                            if (fieldType == typeof(DateTimeType) && ((DateTimeType)fieldValue).IsOctetString == true)
                            {
                                fieldCosemType = CosemDataTypes.Types.OCTET_STRING;
                            }
                            if (fieldType == typeof(OctetString))
                            {
                                fieldCosemType = CosemDataTypes.Types.OCTET_STRING;
                            }
                            byte[] fieldDlmsBytes = ConvertToDLMSRepresentation(fieldValue, 
                                                                                fieldCosemType, 
                                                                                fieldType);
                            resultDlmsBytes.AddRange(fieldDlmsBytes);
                        }
                    }
                }
                // For arrays, value must implement ICollection. Its Count is written after the
                // tag, and each item is encoded from its runtime type, with the same date and time
                // overrides and null items written as 0.
                if (cosemValueType == CosemDataTypes.Types.ARRAY ||
                    cosemValueType == CosemDataTypes.Types.COMPACT_ARRAY)
                {
                    ICollection arrayItems = (ICollection)value;
                    byte[] sizeOfArray = ConvertComplexTypeSizeToDlms(arrayItems.Count);
                    resultDlmsBytes.Add((byte)cosemValueType);
                    resultDlmsBytes.AddRange(sizeOfArray);
                    foreach (object item in arrayItems)
                    {
                        if (item == null)
                        {
                            resultDlmsBytes.Add(0);
                        }
                        else
                        {
                            Type elementType = item.GetType();
                            CosemDataTypes.Types elementCosemType = CosemDataTypes.MapToCosemType(item.GetType());
                            if (elementType == typeof(Date) && ((Date)item).IsOctetString == true)
                            {
                                elementCosemType = CosemDataTypes.Types.OCTET_STRING;
                            }
                            if (elementType == typeof(Time) && ((Time)item).IsOctetString == true)
                            {
                                elementCosemType = CosemDataTypes.Types.OCTET_STRING;
                            }
                            if (elementType == typeof(DateTimeType) && ((DateTimeType)item).IsOctetString == true)
                            {
                                elementCosemType = CosemDataTypes.Types.OCTET_STRING;
                            }
                            byte[] elementDlmsBytes = ConvertToDLMSRepresentation(item, 
                                                                                  elementCosemType, 
                                                                                  elementType);
                            resultDlmsBytes.AddRange(elementDlmsBytes);
                        }
                    }
                }
                // When none of the branches above matches cosemValueType, the returned array is
                // empty.
                return resultDlmsBytes.ToArray();
            }
            catch (Exception ex)
            {
                _logger.Error($"CosemClassMember.ConvertToDLMSRepresentation - Unsuccessful conversion of attribute value to binary " +
                              $"representation.", ex);
                // Every failure, nested ones included, becomes a plain Exception wrapping the
                // cause, and is logged at each recursion level.
                throw new Exception(Properties.Messages.msgUnsuccessfulConvertionToDlmsRepresentation, ex);
            }
        }


        /// <summary>
        /// Extract of bytes for given cosem value in dlms representation.
        /// </summary>
        /// <param name="dlmsBytes">Bytes array that contains dlms representation.</param>
        /// <param name="offset">Position in array that contains the dlms representation of cosem value.</param>
        /// <returns>Array of bytes with dlms representation of cosem value e.g. lob unsigned value etc.</returns>
        public static byte[] ExtractValueBytes(byte[] dlmsBytes, ref int offset)
        {
            // Measures one complete tagged value by walking it, then copies the bytes it spans,
            // tag included, so an array yields its tag, count and all elements. Example: a value
            // starting at 4 and ending with offset 9 copies bytes 4 through 8.
            int startOffset = offset;
            List<byte> result = new List<byte>();
            try
            {
                // Null input returns null and leaves offset unchanged.
                if (dlmsBytes == null)
                {
                    return null;
                }
                CosemDataTypes.Types valueType = (CosemDataTypes.Types)dlmsBytes[offset++];
                if (valueType == CosemDataTypes.Types.ARRAY ||
                    valueType == CosemDataTypes.Types.COMPACT_ARRAY)
                {
                    int numberOfItems = GetCosemComplexTypeSize(dlmsBytes, ref offset);
                    for (int i = 0; i < numberOfItems; i++)
                    {
                        ExtractValueBytes(dlmsBytes, ref offset);
                    }
                }
                else if (valueType == CosemDataTypes.Types.STRUCTURE)
                {
                    int numberOfItems = GetCosemComplexTypeSize(dlmsBytes, ref offset);
                    for (int i = 0; i < numberOfItems; i++)
                    {
                        ExtractValueBytes(dlmsBytes, ref offset);
                    }
                }
                else
                {
                    // The decoded result is discarded. The call only moves offset past the simple
                    // value.
                    ConvertValueFromDlmsToSimpleType(dlmsBytes, 
                                                     ref offset, 
                                                     valueType, 
                                                     CosemDataTypes.MapToSystemType(valueType));
                }
                int numberOfBytes = offset - startOffset;
                for (int i = startOffset; i < startOffset + numberOfBytes; i++)
                {
                    result.Add(dlmsBytes[i]);
                }
                return result.ToArray();
            }
            catch (Exception ex)
            {
                string dlmsRepresentation = dlmsBytes == null ? "null" : BitConverter.ToString(dlmsBytes).Replace("-", "");
                string binaryRepresentation = string.Format("Binary representation: {0}.", dlmsRepresentation);
                _logger.Error($"CosemDataTypesConverter.ExtractValueBytes - Unsuccessful extracting value bytes from binary representation. " +
                              $"{binaryRepresentation}", ex);
                throw new WrongValueRepresentationException(Properties.Messages.msgWrongBinaryRepresentation,
                                                            dlmsRepresentation,
                                                            ex);
            }
        }

        /// <summary>
        /// Verifies the number of remaining bytes in bytes array with dlms representation of message.
        /// </summary>
        /// <param name="dlmsBytes">Bytes array with dlms representation of message.</param>
        /// <param name="offset">Offset that defines the beginning of cosem type (at least simple part of type e.g. size of bytes array
        /// to retrive the size of complex type e.g. size of octet-string bytes array).</param>
        /// <exception cref="System.ArgumentException">
        ///     -If dlms bytes array is null or empty.
        ///     -If offset is out of range.
        /// </exception>
        public static void VerifyComplexDataLength(byte[] dlmsBytes, int offset)
        {
            try
            {
                // offset is taken by value, so reading the prefix below does not move the caller's
                // position. Null, empty or an offset at or past the end raises ArgumentException.
                if (dlmsBytes == null || dlmsBytes.Length == 0)
                {
                    throw new ArgumentException(Properties.Messages.msgEmptyDlmsArray, nameof(dlmsBytes));
                }
                if (offset >= dlmsBytes.Length)
                {
                    throw new ArgumentException(Properties.Messages.msgDlmsArrayIsToShort, nameof(dlmsBytes));
                }
                //Complex cosem type. First verify if there is enough bytes to determine size 
                //of bytes array that represents the complex value.
                ushort valueSize = GetCosemComplexTypeSize(dlmsBytes, ref offset);
                // Counts the bytes left after the length prefix. Example: bytes 03 41 42 with
                // offset 0 give size 3 and move the local offset to 1, leaving 2 bytes, so this
                // throws.
                int availableNumberOfBytes = dlmsBytes.Length - offset;
                if (availableNumberOfBytes < valueSize)
                {
                    throw new Exception(Properties.Messages.msgWrongValue +
                                        " " +
                                        Properties.Messages.msgWrongNumberOfBytes +
                                        " " +
                                        string.Format(Properties.Messages.msgExpectedVsReceived, 
                                                      valueSize, 
                                                      availableNumberOfBytes));
                }
            }
            catch (Exception ex)
            {
                string dlmsRepresentation = dlmsBytes == null ? "null" : BitConverter.ToString(dlmsBytes).Replace("-", "");
                string binaryRepresentation = string.Format("Bytes array: {0}.", dlmsRepresentation);
                _logger.Error($"CosemDataTypesConverter.VerifyComplexDataLength - Error occurred during verifying number of available bytes " +
                              $"in bytes array. {binaryRepresentation}", ex);
                // Logs and rethrows the same exception. Callers in this class wrap it.
                throw;
            }
        }

        /// <summary>
        /// Verifies the number of remaining bytes in bytes array with dlms representation of message.
        /// </summary>
        /// <param name="dlmsBytes">Bytes array with dlms representation of message.</param>
        /// <param name="offset">Offset that defines the beginning of cosem type (cosem value-serialized).</param>
        /// <param name="cosemType">Type that indicates is how many bytes we expect.</param>
        public static void VerifySimpleDataLength(byte[] dlmsBytes, int offset, CosemDataTypes.Types cosemType)
        {
            try
            {
                // Null, empty or an offset at or past the end raises ArgumentException before the
                // width is compared.
                if (dlmsBytes == null || dlmsBytes.Length == 0)
                {
                    throw new ArgumentException(Properties.Messages.msgEmptyDlmsArray, nameof(dlmsBytes));
                }
                if (offset >= dlmsBytes.Length)
                {
                    throw new ArgumentException(Properties.Messages.msgDlmsArrayIsToShort, nameof(dlmsBytes));
                }
                //Expected number of bytes.
                int availableNumberOfBytes = dlmsBytes.Length - offset;
                byte expectedNumberOfBytes = CosemDataTypes.GetCosemSimpleTypeSize(cosemType);
                if (availableNumberOfBytes < expectedNumberOfBytes)
                {
                    throw new Exception(Properties.Messages.msgWrongValue +
                                        " " +
                                        Properties.Messages.msgWrongNumberOfBytes +
                                        " " +
                                        string.Format(Properties.Messages.msgExpectedVsReceived, 
                                                      expectedNumberOfBytes, 
                                                      availableNumberOfBytes));
                }
            }
            catch (Exception ex)
            {
                string dlmsRepresentation = dlmsBytes == null ? "null" : BitConverter.ToString(dlmsBytes).Replace("-", "");
                string binaryRepresentation = string.Format("Bytes array: {0}.", dlmsRepresentation);
                _logger.Error($"CosemDataTypesConverter.VerifySimpleDataLength - Error occurred during verifying number of available bytes " +
                              $"in bytes array. {binaryRepresentation}", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the size of the complex cosem type (array, structure, octet-string etc.) from the dlms bytes.
        /// This function can be used also for getting number of member of array or structure.
        /// </summary>
        /// <param name="dlmsBytes">Bytes array with dlms representation of message.</param>
        /// <returns>Size of the complex cosem type.</returns>
        public static ushort GetCosemComplexTypeSize(byte[] dlmsBytes)
        {
            // Reads the prefix at the very start of the buffer.
            int offset = 0;
            return GetCosemComplexTypeSize(dlmsBytes, ref offset);
        }

        /// <summary>
        /// Gets the size of the complex cosem type (array, structure, octet-string etc.) from the dlms bytes.
        /// This function can be used also for getting number of member of array or structure.
        /// </summary>
        /// <param name="dlmsBytes">Bytes array with dlms representation of message.</param>
        /// <param name="offset">Offset that defines the beginning of complex cosem type (at least size of bytes array).</param>
        /// <returns>Size of the complex cosem type.</returns>
        public static ushort GetCosemComplexTypeSize(byte[] dlmsBytes, ref int offset)
        {
            try
            {
                if (dlmsBytes == null || dlmsBytes.Length == 0)
                {
                    throw new ArgumentException(Properties.Messages.msgEmptyDlmsArray, nameof(dlmsBytes));
                }
                //Complex cosem type. First verify if there is enough bytes to determine value 
                //of bytes array that represents the complex value.
                if (offset >= dlmsBytes.Length)
                {
                    throw new ArgumentException(Properties.Messages.msgDlmsArrayIsToShort, nameof(dlmsBytes));
                }
                // A first byte below 129 is the size itself. Otherwise the next byte is read, and
                // a first byte of exactly 130 adds a third byte as the low half. Example: 05 gives
                // 5 and moves offset by 1, 81 C8 gives 200 and moves it by 2, and 82 01 2C gives
                // 300 and moves it by 3.
                ushort sizeOfComplexType = dlmsBytes[offset++];
                if (sizeOfComplexType < 129) //0-127
                {
                    return sizeOfComplexType;
                }
                else //Size of complex type is greater than 128
                {
                    sizeOfComplexType = dlmsBytes[offset++];
                    // offset - 2 points back at the first prefix byte, because offset has already
                    // moved past both bytes read.
                    if (dlmsBytes[offset - 2] == 130)//Two bytes are used.
                    {
                        sizeOfComplexType = (ushort)((sizeOfComplexType << 8) | dlmsBytes[offset++]);
                    }
                    return sizeOfComplexType;
                }
            }
            catch (Exception ex)
            {
                string dlmsRepresentation = dlmsBytes == null ? "null" : BitConverter.ToString(dlmsBytes).Replace("-", "");
                string binaryRepresentation = string.Format("Bytes array: {0}.", dlmsRepresentation);
                _logger.Error($"CosemDataTypesConverter.GetCosemComplexTypeSize - Error occurred during getting size of complex cosem type " +
                              $"(array, structure, octet-string etc.) from dlms bytes. {binaryRepresentation}", ex);
                // Logs and rethrows unchanged. A long-form prefix cut short at the end of the
                // buffer surfaces here as an index error.
                throw;
            }
        }

        /// <summary>
        /// Gets the size of the complex cosem type (array, structure, octet-string etc.) from the dlms bytes.
        /// This function can be used also for getting number of member of array or structure.
        /// </summary>
        /// <param name="dlmsBytes">Bytes array with dlms representation of message.</param>
        /// <returns>Size of the complex cosem type.</returns>
        public static ushort? GetCosemComplexTypeSizeSafeVersion(byte[] dlmsBytes)
        {
            int offset = 0;
            return GetCosemComplexTypeSizeSafeVersion(dlmsBytes, ref offset);
        }

        /// <summary>
        /// Gets the size of the complex cosem type (array, structure, octet-string etc.) from the dlms bytes.
        /// This function can be used also for getting number of member of array or structure.
        /// </summary>
        /// <param name="dlmsBytes">Bytes array with dlms representation of message.</param>
        /// <param name="offset">Offset that defines the beginning of complex cosem type (at least size of bytes array).</param>
        /// <returns>Size of the complex cosem type.</returns>
        public static ushort? GetCosemComplexTypeSizeSafeVersion(byte[] dlmsBytes, ref int offset)
        {
            try
            {
                // Returns null instead of throwing when offset is at or past the end, or when a
                // long-form prefix lacks its second byte. A null or empty array still throws
                // ArgumentException.
                if (dlmsBytes == null || dlmsBytes.Length == 0)
                {
                    throw new ArgumentException(Properties.Messages.msgEmptyDlmsArray, nameof(dlmsBytes));
                }
                //Complex cosem type. First verify if there is enough bytes to determine value 
                //of bytes array that represents the complex value.
                if (offset >= dlmsBytes.Length)
                {
                    return null;
                }
                ushort sizeOfComplexType = dlmsBytes[offset++];
                if (sizeOfComplexType < 129) //0-127
                {
                    return sizeOfComplexType;
                }
                else //Size of complex type is greater than 128
                {
                    // offset has already moved past the first byte, so a null return here leaves
                    // offset one byte further along than the caller passed it.
                    if (offset >= dlmsBytes.Length)
                    {
                        return null;
                    }
                    sizeOfComplexType = dlmsBytes[offset++];
                    // The third byte is read only when the first prefix byte is 130, as in the
                    // version above.
                    if (dlmsBytes[offset - 2] == 130)//Two bytes are used.
                    {
                        sizeOfComplexType = (ushort)((sizeOfComplexType << 8) | dlmsBytes[offset++]);
                    }
                    return sizeOfComplexType;
                }
            }
            catch (Exception ex)
            {
                string dlmsRepresentation = dlmsBytes == null ? "null" : BitConverter.ToString(dlmsBytes).Replace("-", "");
                string binaryRepresentation = string.Format("Bytes array: {0}.", dlmsRepresentation);
                _logger.Error($"CosemDataTypesConverter.GetCosemComplexTypeSizeSafeVersion - Error occurred during getting size of complex cosem type " +
                              $"(array, structure, octet-string etc.) from dlms bytes. {binaryRepresentation}", ex);
                throw;
            }
        }
    }
}
