/*
 * Stores an object's access rights as a list of attribute entries and a list of method entries,
 * and converts them to and from a packed ulong bit field. Both conversion methods get the class
 * layout from CosemClassFactory by class id and version. Each attribute takes two bits, and each
 * method takes one bit placed after all the attribute bits. For class id 7, a further two-bit
 * selective-access code follows the method bits and maps to the selector list of the second
 * attribute entry. Clone rebuilds both lists entry by entry through each entry's own Clone.
 */
namespace CosemAPI.Structures
{
    /// <summary>
    /// Prawa dostępu do obiektu.
    /// </summary>
    public sealed class AccessRight
    {
        #region Fields

        private System.Collections.Generic.List<AttributeAccess> _attributesAccess;
        private System.Collections.Generic.List<MethodAccess> _methodsAccess;
        #endregion

        #region Properties

        /// <summary>
        /// Prawa dostępu do atrybutów obiektu.
        /// </summary>
        public System.Collections.Generic.List<AttributeAccess> AttributesAccess
        {
            get
            {
                return _attributesAccess;
            }
            set
            {
                _attributesAccess = value;
            }
        }
        /// <summary>
        /// Prawa dostępu do metod obiektu.
        /// </summary>
        public System.Collections.Generic.List<MethodAccess> MethodsAccess
        {
            get
            {
                return _methodsAccess;
            }
            set
            {
                _methodsAccess = value;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Konstruktor klasy.
        /// </summary>        
        public AccessRight()
        {
            // Both lists start empty rather than null, and ConvertULongToAccessRights depends on
            // this because it only adds entries to them.
            this.AttributesAccess = new System.Collections.Generic.List<AttributeAccess>();
            this.MethodsAccess = new System.Collections.Generic.List<MethodAccess>();
        }

        /// <summary>
        /// Konstruktor klasy.
        /// </summary>   
        /// <param name="numberOfAttributes">liczba atrybutów obiektu w interfejsie.</param>  
        /// <param name="numberOfMethods">liczba metod obiektu w interfejsie.</param>       
        public AccessRight(int numberOfAttributes, int numberOfMethods)
        {
            // Ids run 1..N in order and are cast to sbyte, so counts above 127 wrap to negative
            // ids. Every attribute starts READ_AND_WRITE with null selectors, and every method starts
            // ACCESS.
            this.AttributesAccess = new System.Collections.Generic.List<AttributeAccess>(numberOfAttributes);
            for (int i = 1; i <= numberOfAttributes; i++)
            {
                this.AttributesAccess.Add(new AttributeAccess((sbyte)i, Enums.AttributeAccessMode.READ_AND_WRITE, null));                
            }
            this.MethodsAccess = new System.Collections.Generic.List<MethodAccess>(numberOfMethods);
            for (int i = 1; i <= numberOfMethods; i++)
            {
                this.MethodsAccess.Add(new MethodAccess((sbyte)i, Enums.MethodAccessMode.ACCESS));
            }
        }

        /// <summary>
        /// Konstruktor klasy.
        /// </summary>   
        /// <param name="attributeAccess">Prawa dostępu do atrybutów obiektu.</param>
        /// <param name="methodAccess">Prawa dostępu do metod obiektu.</param>       
        public AccessRight(System.Collections.Generic.List<AttributeAccess> attributeAccess, System.Collections.Generic.List<MethodAccess> methodAccess)
        {
            // The given lists are stored by reference, not copied. If either is null, Clone and
            // ConvertAccessRightsToULong throw when they enumerate it.
            this.AttributesAccess = attributeAccess;
            this.MethodsAccess = methodAccess;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Funkcja klonująca obiekt.
        /// </summary>
        /// <returns>Nowy obiekt.</returns>
        public AccessRight Clone()
        {
            // New lists are built so that adding or removing entries on the clone leaves the
            // original's lists unchanged. AttributeAccess.Clone passes its AccessSelectors list
            // reference on, so the clone and the original still share selector lists.
            System.Collections.Generic.List<AttributeAccess> atrAccess = new System.Collections.Generic.List<AttributeAccess>();
            System.Collections.Generic.List<MethodAccess> methAccess = new System.Collections.Generic.List<MethodAccess>();

            foreach (AttributeAccess attribute in AttributesAccess)
            {
                atrAccess.Add(attribute.Clone());
            }
            foreach (MethodAccess method in MethodsAccess)
            {
                methAccess.Add(method.Clone());
            }
            return new AccessRight(atrAccess, methAccess);
        }

        /// <summary>
        /// Funkcja konwertuje wartość typu ulong flag typu dostępu do uprawnień dostępu do obiektu.
        /// </summary>
        /// <param name="accessRights">Flagi typu dostępu do obiektu.</param>
        /// <param name="classId">Identyfikator klasy obiektu.</param>
        /// <param name="classVersion">Wersja obiektu.</param>                
        /// <exception cref="System.Exception">W razie błędu funkcji.</exception>      
        /// <returns>Uprawnienia dostępu do obiektu.</returns>  
        public static AccessRight ConvertULongToAccessRights(ulong accessRights, uint classId,uint classVersion)
        {
            // Entries are appended in the order the factory's Attributes and Methods enumerate
            // them, so list positions follow the class definition rather than the bits.
            AccessRight accessRightObj= new AccessRight();

            CosemClass cosemObject = CosemAPI.CosemClassFactory.CreateCosemClass(classId, classVersion);
            
            int numberOfAttributes = cosemObject.AttributesCount;
            int numberOfMethod = cosemObject.MethodsCount;            
            foreach (CosemClassAttribute attribute in cosemObject.Attributes)
            {
                AttributeAccess attributeAccess = new AttributeAccess();
                attributeAccess.AttributeId = (sbyte)attribute.Id;
                attributeAccess.AccessSelectors = null;
                // Attribute id n reads bits 2n-2 and 2n-1. For example, id 3 gives shift 4, so
                // accessRights 0x30 yields code 3. That two-bit code is cast directly to
                // AttributeAccessMode.
                int shift = ((int)(attribute.Id) * 2 - 2);
                ulong code = (accessRights >> shift) & 0x3;
                attributeAccess.AccessMode = (Enums.AttributeAccessMode)code;
                accessRightObj.AttributesAccess.Add(attributeAccess);
            }
            foreach (CosemClassMethod method in cosemObject.Methods)
            {
                MethodAccess methodAccess = new MethodAccess();
                methodAccess.MethodId = (sbyte)method.Id;
                // Method bits begin right after every attribute's two bits. With 10 attributes,
                // method 1 reads bit 20 and method 2 reads bit 21. Only one bit is read, so the
                // mode is 0 or 1.
                int shift = (numberOfAttributes * 2 + (int)method.Id - 1);
                ulong code = (accessRights >> shift) & 0x1;
                methodAccess.AccessMode = (Enums.MethodAccessMode)code;
                accessRightObj.MethodsAccess.Add(methodAccess);
            }

            // profil obciążeniowy

            if (classId == 7)
            {
                // The selective-access code takes the two bits just past the last method bit. For
                // example, 10 attributes and 2 methods give shift 22, so bits 22 and 23 are read.
                // Anything past 30 is rejected with an exception.
                int shift = numberOfAttributes * 2 + numberOfMethod;
                if (shift > 30)
                {
                    throw new System.IndexOutOfRangeException("Za duża liczba atrybutów i metod do wyliczenia flag typu dostępu do profilu.");
                }
                Enums.SelectiveAccessMode selectiveAccessMode = (Enums.SelectiveAccessMode)((accessRights >> shift) & 0x3);

                System.Collections.Generic.List<sbyte> accessSelectors = new System.Collections.Generic.List<sbyte>();
                // Selector 1 is produced by the range mode and selector 2 by the entry mode, and
                // the combined mode produces both. Any other code leaves the selector list null.
                switch (selectiveAccessMode)
                {
                    case Enums.SelectiveAccessMode.ACCESS_BY_RANGE:
                        {
                            accessSelectors.Add(1);
                            break;
                        }
                    case Enums.SelectiveAccessMode.ACCESS_BY_ENTRY:
                        {
                            accessSelectors.Add(2);
                            break;
                        }
                    case Enums.SelectiveAccessMode.ACCESS_BY_RANGE_AND_ENTRY:
                        {
                            accessSelectors.Add(1);
                            accessSelectors.Add(2);
                            break;
                        }
                    case Enums.SelectiveAccessMode.NO_ACCESS:
                    default:
                        {
                            accessSelectors = null;
                            break;
                        }
                }
                // Index 1 is the second attribute entry added above, in the factory's enumeration
                // order. A class with fewer than two attributes makes this line throw
                // ArgumentOutOfRangeException.
                accessRightObj.AttributesAccess[1].AccessSelectors = accessSelectors;
            }

            return accessRightObj;
        }

        /// <summary>
        /// Funkcja konwertuje uprawnienia dostępu do obiektu do wartości typu ulong flag typu dostępu.
        /// </summary>        
        /// <param name="accessRights">Uprawnienia dostępu do obiektu.</param>
        /// <param name="classId">Identyfikator klasy obiektu.</param>
        /// <param name="classVersion">Wersja obiektu.</param>                
        /// <exception cref="System.Exception">W razie błędu funkcji.</exception>      
        /// <returns>Flagi typu dostępu do obiektu.</returns>    
        public static ulong ConvertAccessRightsToULong(AccessRight accessRights, uint classId, uint classVersion)
        {
            // A null input returns 0 before the class factory is consulted.
            if (accessRights == null)
            {
                return 0;
            }
            ulong result = 0x00000000;
            CosemClass cosemObject = CosemAPI.CosemClassFactory.CreateCosemClass(classId, classVersion);           
            
            int numberOfAttributes = cosemObject.AttributesCount;
            int numberOfMethod = cosemObject.MethodsCount;
            // Bits are placed by each entry's own AttributeId, not by its position in the list.
            // They are combined by addition, which equals a bitwise OR only when no two entries
            // share an id.
            foreach (AttributeAccess attributeAccess in accessRights.AttributesAccess)
            {
                int shift = ((int)attributeAccess.AttributeId*2 - 2);
                result += (((ulong)attributeAccess.AccessMode)<<shift);
            }
            foreach (MethodAccess methodAccess in accessRights.MethodsAccess)
            {
                 // The method offset uses the class definition's attribute count, not the number
                 // of entries in accessRights, so it stays aligned with the decoder even if the
                 // attribute list is shorter.
                 int shift =(numberOfAttributes*2 + (methodAccess.MethodId - 1));             
                result += (((ulong)methodAccess.AccessMode) << shift);
            }
            // profil obciążeniowy

            if (classId == 7)
            {
                // The code reads the second attribute entry, the same one the decoder fills. Of
                // the selectors, only values 1 and 2 count: [1, 2] gives code 3, [2] gives code 2,
                // and a list without either adds nothing. Unlike decoding, no limit on the shift
                // is checked here.
                System.Collections.Generic.List<sbyte> accessSelectorList = accessRights.AttributesAccess[1].AccessSelectors;
                if (accessSelectorList != null && accessSelectorList.Count > 0)
                {
                    bool s1 = accessSelectorList.Contains(1);
                    bool s2 = accessSelectorList.Contains(2);

                    uint selectiveAccessModeCode = (uint)((s1 ? 1 : 0) + (s2 ? 2 : 0));

                    int shift = numberOfAttributes * 2 + numberOfMethod;                  
                    result += (selectiveAccessModeCode << shift);
                }
            }

            return result;
        }
        #endregion
    }
}
