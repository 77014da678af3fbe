using System;
using System.Collections.Generic;

namespace CosemDlmsUtilities.CosemTypes
{
    /// <summary>
    /// Class indicating the range of data to be returned.
    /// </summary>
    public class Selective
    {

        #region private members

        /// <summary>
        /// Only one of the by-flags is set, by the constructor that was used. GetByteBuffer checks
        /// them in a fixed order.
        /// </summary>
        private readonly bool _byEntry;
        private readonly uint _fromEntry;
        private readonly uint _toEntry;
        private readonly UInt16 _fromColumn;
        private readonly UInt16 _toColumn;

        private readonly bool _byRange;
        private readonly CosemMember _rangeObject;
        private readonly ByteBuffer _rangeFrom;
        private readonly ByteBuffer _rangeTo;
        private readonly List<CosemMember> _selectedObjects;
        private readonly int _profileClassVersion;

        private readonly bool _byWithoutAccessRights;

        private readonly bool _byClassIds;
        private readonly List<UInt16> _classIds;
        private readonly bool _byObjectId;
        private readonly ObjectId _objectId;
        private readonly bool _byObjectsIds;
        private readonly List<ObjectId> _objectsIds;

        #endregion

        /// <summary>
        /// Default constructor without params. Access rights is true in this case.
        /// </summary>
        public Selective()
        {
            // The parameterless constructor sets only the without-access-rights flag.
            _byWithoutAccessRights = true;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fromEntry">First row number.</param>
        /// <param name="toEntry">Last row number.</param>
        /// <param name="fromColumn">First column number.</param>
        /// <param name="toColumn">Last column number.</param>
        public Selective(uint fromEntry, uint toEntry, UInt16 fromColumn, UInt16 toColumn)
        {
            _byEntry = true;

            _fromEntry = fromEntry;
            _toEntry = toEntry;
            _fromColumn = fromColumn;
            _toColumn = toColumn;
            // The by-entry encoding does not read the version value.
            _profileClassVersion = 1;
        }

        public Selective(CosemMember rangeObject, byte[] from, byte[] to, List<CosemMember> selectedObjects, ushort profileClassVersion)
        {
            _byRange = true;

            _rangeFrom = new ByteBuffer(from);
            _rangeTo = new ByteBuffer(to);
            _rangeObject = rangeObject;
            // A null list is replaced with an empty list, so the encoding writes an array with
            // zero elements.
            _selectedObjects = selectedObjects ?? new List<CosemMember>();
            _profileClassVersion = profileClassVersion;
        }

        public Selective(List<ushort> classIds)
        {
            _byClassIds = true;
            _classIds = classIds;
        }

        public Selective(ObjectId objectId)
        {
            _byObjectId = true;
            _objectId = objectId;
        }

        public Selective(List<ObjectId> objectsIds)
        {
            _byObjectsIds = true;
            _objectsIds = objectsIds;
        }

        /// <summary>
        /// Method converts class to buffer of bytes using DLMS UA specification without header and tail.
        /// </summary>
        /// <returns>Method returns structure in byte buffer of bytes.</returns>
        public ByteBuffer GetByteBuffer()
        {
            if (_byEntry)
                return PrepareByEntry();

            if (_byRange)
                return PrepareByRange();

            if(_byClassIds)
                return PrepareByClassIds();

            if (_byObjectId)
                return PrepareByObjectId();

            if (_byObjectsIds)
                return PrepareByObjectsIds();

            if (_byWithoutAccessRights)
                return PrepareByWithoutAccessRights();

            // Reached only when no flag is set; the result is an empty buffer.
            return new ByteBuffer();
        }

        private ByteBuffer PrepareByEntry()
        {
            ByteBuffer byteBuffer = new ByteBuffer();

            // 0x02 - Access selector - by entry.
            byteBuffer.AddUInt8(0x02);

            // 0x02 - Structure.
            byteBuffer.AddUInt8(0x02);

            // 0x04 - 4 elements. FROM ENTRY - TO ENTRY - FROM COLUMN - TO COLUMN.
            byteBuffer.Add(0x04);

            // from_entry parameter.
            byteBuffer.Add((byte)CosemDataTypes.Types.DOUBLE_LONG_UNSIGNED);
            byteBuffer.AddUInt32(_fromEntry);

            // to_entry parameter.
            byteBuffer.Add((byte)CosemDataTypes.Types.DOUBLE_LONG_UNSIGNED);
            byteBuffer.AddUInt32(_toEntry);

            // from_column parameter.
            byteBuffer.Add((byte)CosemDataTypes.Types.LONG_UNSIGNED);
            byteBuffer.AddUInt16(_fromColumn);

            // to_column parameter.
            byteBuffer.Add((byte)CosemDataTypes.Types.LONG_UNSIGNED);
            byteBuffer.AddUInt16(_toColumn);

            return byteBuffer;
        }

        private ByteBuffer PrepareByRange()
        {
            ByteBuffer byteBuffer = new ByteBuffer();

            // 0x01 - Access selector - by range.
            byteBuffer.AddUInt8(0x01);

            // 0x02 - Structure - 4 elements.
            byteBuffer.Add(0x02);
            // 0x04 - 4 fields.
            byteBuffer.Add(0x04);

            // 0x02 - Structure.
            byteBuffer.Add(0x02);
            // 0x04 or 0x03 - number of elements.
            byteBuffer.Add((byte)(_profileClassVersion == 1 ? 0x04 : 0x03));

            // Class id.
            byteBuffer.Add((byte)CosemDataTypes.Types.LONG_UNSIGNED);
            byteBuffer.AddClassId(_rangeObject.ClassId);

            // Octet string.
            byteBuffer.Add((byte)CosemDataTypes.Types.OCTET_STRING);
            // Length of next field.
            byteBuffer.Add(0x06);
            // Logical name in bytes.
            byteBuffer.AddObis(new CosemObisCode(_rangeObject.Obis, false));

            // Int8.
            byteBuffer.Add((byte)CosemDataTypes.Types.INTEGER);
            // Attribute id.
            byteBuffer.AddAttributeId(_rangeObject.Id);

            // long-unsigned.
            if (_profileClassVersion == 1)
            {
                byteBuffer.Add((byte)CosemDataTypes.Types.LONG_UNSIGNED);
                byteBuffer.AddClassId(0x00);
            }

            // The range bounds are written exactly as the caller gave them, so they must already
            // hold the encoded type and value.
            byteBuffer.AddRange(_rangeFrom);
            byteBuffer.AddRange(_rangeTo);

            // 0x01 - Array.
            byteBuffer.Add(0x01);
            // n - number of objects in array.
            byteBuffer.Add((byte)_selectedObjects.Count);

            foreach (CosemMember cosemMember in _selectedObjects)
            {
                // 0x02 - Structure.
                byteBuffer.Add(0x02);
                // 0x04 or 0x03 - number of elements.
                byteBuffer.Add((byte)(_profileClassVersion == 1 ? 0x04 : 0x03));

                byteBuffer.Add((byte)CosemDataTypes.Types.LONG_UNSIGNED);
                byteBuffer.AddClassId(cosemMember.ClassId);

                byteBuffer.Add((byte)CosemDataTypes.Types.OCTET_STRING);
                // Length of next field.
                byteBuffer.Add(0x06);
                // Logical name in bytes.
                byteBuffer.AddObis(new CosemObisCode(cosemMember.Obis, false));

                // Int8.
                byteBuffer.Add((byte)CosemDataTypes.Types.INTEGER);
                // Attribute id.
                byteBuffer.AddAttributeId(cosemMember.Id);

                // long-unsigned.
                if (_profileClassVersion == 1)
                {
                    byteBuffer.Add((byte)CosemDataTypes.Types.LONG_UNSIGNED);
                    byteBuffer.AddClassId(0x00);
                }
            }

            return byteBuffer;
        }

        private ByteBuffer PrepareByWithoutAccessRights()
        {
            ByteBuffer byteBuffer = new ByteBuffer();

            // 1 - enum.
            byteBuffer.AddUInt8(0x01);
            // 0 - without access rights.
            byteBuffer.AddUInt8(0x00);

            return byteBuffer;
        }

        private ByteBuffer PrepareByClassIds()
        {
            ByteBuffer byteBuffer = new ByteBuffer();
           
            // selector complex data - 0x02
            byteBuffer.AddUInt8(0x02);

            // selector id = 1   => SelectorType.ByClassIds
            byteBuffer.AddUInt8(0x01);

            // The element count is encoded by the converter, so it can take more than one byte.
            var complexTypeSize = CosemDataTypesConverter.ConvertComplexTypeSizeToDlms(_classIds.Count);

            byteBuffer.AddRange(complexTypeSize);

            foreach (var classId in _classIds)
            {
                byteBuffer.Add((byte)CosemDataTypes.Types.LONG_UNSIGNED);
                byteBuffer.AddUInt16(classId);
            }

            return byteBuffer;
        }

        private ByteBuffer PrepareByObjectId()
        {
            ByteBuffer byteBuffer = new ByteBuffer();
            
            // selector complex data - Array(TL) 0x04
            byteBuffer.AddUInt8(0x04);

            // selector id = 2   => SelectorType.ByObjectId
            byteBuffer.AddUInt8(0x02); 

            // The count byte for this two-element structure comes right after this tag.
            byteBuffer.Add(0x02); // Structure - 2 elements (class id, logical name).
            byteBuffer.Add((byte)CosemDataTypes.Types.LONG_UNSIGNED);
            byteBuffer.AddUInt16(_objectId.ClassId);

            byteBuffer.Add((byte)CosemDataTypes.Types.OCTET_STRING);
            byteBuffer.Add(0x06);
            byteBuffer.AddObis(_objectId.LogicalName);

            return byteBuffer;
        }

        private ByteBuffer PrepareByObjectsIds()
        {
            ByteBuffer byteBuffer = new ByteBuffer();


            // selector complex data - 0x03
            byteBuffer.AddUInt8(0x03);

            // selector id = 1  => SelectorType.ByObjectsIds
            byteBuffer.AddUInt8(0x01);
            
            var complexTypeSize = CosemDataTypesConverter.ConvertComplexTypeSizeToDlms(_objectsIds.Count);
            byteBuffer.AddRange(complexTypeSize);
            foreach (var objectId in _objectsIds)
            {
                // Each entry is written as tag 0x02 followed by count 0x02: a structure of class
                // id and logical name.
                byteBuffer.AddUInt8(0x02);
                byteBuffer.Add(0x02);
           
                byteBuffer.Add((byte)CosemDataTypes.Types.LONG_UNSIGNED);
                byteBuffer.AddUInt16(objectId.ClassId);

                byteBuffer.Add((byte)CosemDataTypes.Types.OCTET_STRING);
                byteBuffer.Add(0x06);
                byteBuffer.AddObis(objectId.LogicalName);
            }

            return byteBuffer;
        }
    }
}
