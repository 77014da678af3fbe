using System.Text;

namespace CosemDlmsUtilities.CosemTypes
{
    /// <summary>
    /// string using UTF8 encoding.
    /// </summary>
    public sealed class Utf8String
    {
        #region private members

        private string _value;

        /// <summary>
        /// String value.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set
            {
                // Null and "NULL" in any letter case are stored as null, so ToString then returns
                // null.
                if (value == null || value.ToUpper() == "NULL")
                {
                    _value = null;
                    return;
                }

                // The text goes through UTF-8 encoding and back as UTF-8.
                byte[] utf8H = System.Text.Encoding.UTF8.GetBytes(value);
                _value = System.Text.Encoding.UTF8.GetString(utf8H, 0, utf8H.Length);
            }
        }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="utf8String">String value in UTF8 coding.</param>
        public Utf8String(string utf8String)
        {
            Value = utf8String;
        }

        /// <summary>
        /// Overrided ToString method.
        /// </summary>
        /// <returns>String representing class.</returns>
        public override string ToString()
        {
            return this._value;
        }
    }
}
