using System;
using Common.Structures;
namespace CosemAPI.Structures
{
    #region Struktury opisujące uchwyty profili danych

    /// <summary>
    /// Informacja definicyjna kolumny profilu.
    /// </summary>
    public class CaptureObject : SimplifiedCaptureObject
    {
        #region Fields

        /// <summary>
        /// Unikalny identyfikator/numer uchwytu do elementu danych w bufforze profilu.
        /// </summary>
        protected ushort _dataIndex;
        #endregion

        #region Properties

        /// <summary>
        /// ID klasy obiektu.
        /// </summary>
        public ushort ClassId
        {
            get
            {
                // The class id, logical name and attribute index live in inherited fields; these
                // properties expose them with setters.
                return _classId;
            }
            set
            {
                _classId = value;
            }
        }

        /// <summary>
        /// Logiczna nazwa obiektu.
        /// </summary>
        public CosemDlmsUtilities.CosemObisCode LogicalName
        {
            get
            {
                return _logicalName;
            }
            set
            {
                _logicalName = value;
            }
        }

        /// <summary>
        /// Numer atrybutu obiektu.
        /// </summary>
        public sbyte AttributeIndex
        {
            get
            {
                return _attributeIndex;
            }
            set
            {
                _attributeIndex = value;
            }
        }

        /// <summary>
        /// Unikalny identyfikator/numer uchwytu do elementu danych w bufforze profilu.
        /// </summary>
        public ushort DataIndex
        {
            get
            {
                return _dataIndex;
            }
            set
            {
                _dataIndex = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Konstruktor klasy.
        /// </summary>
        public CaptureObject()
        {
        }

        /// <summary>
        /// Konstruktor klasy.
        /// </summary>
        /// <param name="classId">Id klasy obiektu.</param>
        /// <param name="obis">Nazwa logiczna obiektu.</param>
        /// <param name="attributeId">Numer atrybutu.</param>
        /// <param name="dataId">Identyfikator danych.</param>
        public CaptureObject(ushort classId, CosemDlmsUtilities.CosemObisCode obis, sbyte attributeId, ushort dataId) : base(classId, obis, attributeId)
        {
            // The base constructor sets class id, logical name and attribute index; only the data
            // index is set here.
            this.DataIndex = dataId;
        }

        /// <summary>
        /// Konstruktor klasy.
        /// </summary>
        /// <param name="fieldsValues">String with fields values.</param>
        public CaptureObject(string[] fieldsValues)
        {
            // Expects four fields in order: class id, logical name text, attribute index, data
            // index. Convert returns 0 for a null field and throws on text that is not a number in
            // range.
            ClassId = Convert.ToUInt16(fieldsValues[0]);
            LogicalName = new CosemDlmsUtilities.CosemObisCode(fieldsValues[1], false);
            AttributeIndex = Convert.ToSByte(fieldsValues[2]);
            DataIndex = Convert.ToUInt16(fieldsValues[3]);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Funkcja klonująca obiekt.
        /// </summary>
        /// <returns>Nowy obiekt.</returns>
        public new CaptureObject Clone()
        {
            // The logical name is cloned, so the copy does not share it. This method hides the
            // base Clone, so a call through a base-typed reference reaches the base method
            // instead.
            return new CaptureObject(ClassId, LogicalName.Clone(), AttributeIndex, DataIndex);
        }
        #endregion        
    }
    #endregion
}
