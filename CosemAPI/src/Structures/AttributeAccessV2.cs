using CosemAPI.Enums;
using System.Collections.Generic;
using System.Linq;
using System;
namespace CosemAPI.Structures
{
    /// <summary>
    /// It is sort of AttributeAccess. The access mode field has a replaced field type.
    /// </summary>
    public sealed class AttributeAccessV2 : AttributeAccess
    {
        #region Fields
        /// <summary>
        /// The new AccessMode hides the base one rather than overriding it. The implicit base
        /// constructor sets the base field to NO_ACCESS, and it stays so. Code holding an
        /// AttributeAccess reference, such as AccessRight's converters, reads that base value.
        /// </summary>
        private AttributeAccessModeV2 access_mode;
        #endregion

        #region Properties

        /// <summary>
        /// Typ dostępu.
        /// </summary>
        public new AttributeAccessModeV2 AccessMode
        {
            get
            {
                return access_mode;
            }
            set
            {
                access_mode = value;
            }
        }



        #endregion

        #region Constructor
        /// <summary>
        /// Konstruktor klasy. Tworzy się obiekt z domyślnymi wartościami. 
        /// </summary>
        public AttributeAccessV2()
        {
            AttributeId = 0;
            // The base constructor has already run and set a selector list; this line replaces it.
            AccessMode = AttributeAccessModeV2.READ_ACCESS;
            AccessSelectors = new List<sbyte>();
        }
        /// <summary>
        /// Konstruktor klasy. Wypełnia wszystkie pola obiektu według przekazanych wartości. 
        /// </summary>
        public AttributeAccessV2(sbyte attributeId, AttributeAccessModeV2 accessMode, List<sbyte> accessSelectors)
        {
            AttributeId = attributeId;
            AccessMode = accessMode;
            AccessSelectors = accessSelectors;
        }

        /// <summary>
        /// Initializes an instance of the class. This constructor sets AttributeAccess fields from an array of strings.
        /// </summary>
        /// <param name="fieldsValues">The string containing the field values.</param>
        public AttributeAccessV2(string[] fieldsValues)
        {
            AttributeId = Convert.ToSByte(fieldsValues[0]);
            // Same field layout and selector parsing as the base string constructor, but the mode
            // number is cast to AttributeAccessModeV2.
            AccessMode = (AttributeAccessModeV2)Convert.ToByte(fieldsValues[1]);
            string selektorsString = fieldsValues[2];
            if (selektorsString == null || selektorsString.ToUpper() == "NULL")
            {
                AccessSelectors = null;
            }
            else
            {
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


    }
}
