namespace CosemAPI.Structures
{
    /// <summary>
    /// Cosem method access.
    /// </summary>
    public sealed class MethodAccess
    {
        #region Pola

        /// <summary>
        /// In AccessRight's ulong encoding each method has a single bit, so only codes 0 and 1
        /// survive a round trip.
        /// </summary>
        private sbyte _methodId;
        private Enums.MethodAccessMode _accessMode;
        #endregion

        #region Properties

        /// <summary>
        /// Method ID.
        /// </summary>
        public sbyte MethodId
        {
            get
            {
                return _methodId;
            }
            set
            {
                _methodId = value;
            }
        }

        /// <summary>
        /// Access mode of this method in given interface object.
        /// </summary>
        public Enums.MethodAccessMode AccessMode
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
        #endregion

        #region Constructor
        /// <summary>
        /// Konstruktor klasy. Tworzy się obiekt z domyślnymi wartościami. 
        /// </summary>
        public MethodAccess()
        {
            MethodId = 0;
            AccessMode = Enums.MethodAccessMode.NO_ACCESS;
        }

        /// <summary>
        /// Konstruktor klasy. Wypełnia wszystkie pola obiektu według przekazanych wartości. 
        /// </summary>
        /// <param name="methodId">Method ID.</param>
        /// <param name="accessMode">Access mode of this method in given interface object.</param>
        public MethodAccess(sbyte methodId, Enums.MethodAccessMode accessMode)
        {
            MethodId = methodId;
            AccessMode = accessMode;
        }

        /// <summary>
        /// Konstruktor klasy.
        /// </summary>
        /// <param name="fieldsValues">String with fields values.</param>
        public MethodAccess(string[] fieldsValues)
        {
            // Expects the method id, then the numeric access mode. An id above 127 throws
            // OverflowException, a null field gives 0, and the mode is cast without checking the
            // enum.
            MethodId = System.Convert.ToSByte(fieldsValues[0]);
            AccessMode = (Enums.MethodAccessMode)System.Convert.ToByte(fieldsValues[1]);
        }
        #endregion

        #region Metody

        /// <summary>
        /// Funkcja klonująca obiekt.
        /// </summary>
        /// <returns>Nowy obiekt.</returns>
        public MethodAccess Clone()
        {
            // Both fields are value types, so the copy shares nothing with this object.
            return new MethodAccess(MethodId, AccessMode);
        }

        #endregion

    }
}
