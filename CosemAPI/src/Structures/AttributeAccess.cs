using System.Collections.Generic;
using System.Linq;
using System;
namespace CosemAPI.Structures
{
    /// <summary>
    /// Currently there is two sorts of AttributeAccess objects. AttributeAccess and AttributeAccessV2. Cosem field access rights (cosem scope of acces) is described by this object.
    /// </summary>
    public class AttributeAccess
    {
        #region Pola
        /// <summary>
        /// AccessMode is the two-bit code in AccessRight's ulong encoding. AttributeAccessV2 hides
        /// it with a different type.
        /// </summary>
        private sbyte _attributeId;        
        private Enums.AttributeAccessMode _accessMode;        
        private List<sbyte> _accessSelectors;        
        #endregion

        #region Własności

        /// <summary>
        /// Id fieldu.
        /// </summary>
        public sbyte AttributeId
        {
            get
            {
                return _attributeId;
            }
            set
            {
                _attributeId = value;
            }
        }

        /// <summary>
        /// Tryb dostępu do atrybutu.
        /// </summary>
        public Enums.AttributeAccessMode AccessMode
        {
            get
            {
                return _accessMode;
            }
            set
            {
                _accessMode = value;
            }
        }

        /// <summary>
        /// Selektor dostępu do atrybutu.
        /// </summary>
        public List<sbyte> AccessSelectors
        {
            get
            {
                return _accessSelectors;
            }
            set
            {
                _accessSelectors = value;
            }
        }
        
        #endregion

        #region Konstruktory

        /// <summary>
        /// Konstruktor klasy.
        /// </summary>
        public AttributeAccess()
        {
            AttributeId = 0;
            AccessMode = Enums.AttributeAccessMode.NO_ACCESS;
            // This constructor starts with an empty selector list, while the other constructors
            // can leave it null. ConvertAccessRightsToULong treats both as no selectors.
            AccessSelectors = new List<sbyte>();
        }

        /// <summary>
        /// Konstruktor klasy.
        /// </summary>
        /// <param name="attributeId">Nr atrybutu.</param>
        /// <param name="accessMode">Tryb dostępu do atrybutu obiektu.</param>
        /// <param name="accessSelectors">Selektor dostępu do atrybutu obiektu.</param>
        public AttributeAccess(sbyte attributeId, Enums.AttributeAccessMode accessMode, List<sbyte> accessSelectors)
        {
            AttributeId = attributeId;
            AccessMode = accessMode;
            AccessSelectors = accessSelectors;
        }

        /// <summary>
        /// Konstruktor klasy.
        /// </summary>
        /// <param name="fieldsValues">String with fields values.</param>
        public AttributeAccess(string[] fieldsValues)
        {
            // Expects at least three fields: id, numeric access mode, and selectors such as
            // "[1,2]" or "NULL" in any letter case. The mode number is cast without checking the
            // enum.
            AttributeId = Convert.ToSByte(fieldsValues[0]);
            AccessMode = (Enums.AttributeAccessMode)Convert.ToByte(fieldsValues[1]);
            string selektorsString = fieldsValues[2];
            if (selektorsString == null || selektorsString.ToUpper() == "NULL")
            {
                AccessSelectors = null;
            }
            else
            {
                // The first and last characters are dropped unchecked as brackets, so "[1,2]"
                // becomes "1,2". An empty string throws ArgumentOutOfRangeException.
                selektorsString = selektorsString.Remove(0, 1);
                selektorsString = selektorsString.Remove(selektorsString.Length - 1, 1);
                string[] accessSelectorsTab = CosemAPIUtilities.DecomposeStringToSequenceOfValues(selektorsString).ToArray();
                AccessSelectors = new List<sbyte>();
                foreach (string val in accessSelectorsTab)
                {
                    AccessSelectors.Add(Convert.ToSByte(val));
                }
            }
        }
        #endregion

        #region Metody

        /// <summary>
        /// Funkcja klonująca obiekt.
        /// </summary>
        /// <returns>Nowy obiekt.</returns>
        public AttributeAccess Clone()
        {
            // The copy shares the same selector list instance with this object.
            return new AttributeAccess(AttributeId, AccessMode, AccessSelectors);
        }
        #endregion

    }
}
