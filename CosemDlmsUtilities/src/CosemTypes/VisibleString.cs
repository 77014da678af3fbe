using System.Text;

namespace CosemDlmsUtilities.CosemTypes
{
    /// <summary>
    /// Visible string.
    /// </summary>
    public sealed class VisibleString
    {
        private string _value;

        /// <summary>
        /// VisibleString value.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set
            {
                // Null and "NULL" in any letter case are stored as null.
                if (value == null || value.ToUpper() == "NULL")
                {
                    _value = null;
                    return;
                }

                // Decoding as ASCII replaces every byte above 0x7F with '?'.
                byte[] vs = System.Text.Encoding.Default.GetBytes(value);
                _value = System.Text.Encoding.ASCII.GetString(vs, 0, vs.Length);
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="visibleString">String value.</param>
        public VisibleString(string visibleString)
        {
            Value = visibleString;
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
