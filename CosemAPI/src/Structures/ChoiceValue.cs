using CosemDlmsUtilities.CosemTypes;

namespace CosemAPI.Structures
{
    /// <summary>
    /// structure of the ChoiceValue items.
    /// </summary>
    public sealed class ChoiceValue
    {
        public object Value { get; set; }

        /// <summary>
        /// This names the DLMS data type that Value should be encoded as.
        /// </summary>
        public CosemDataTypes.Types ValueType { get; set; }

        /// <summary>
        /// initialize
        /// </summary>
        public ChoiceValue(CosemDataTypes.Types valueType, object value)
        {
            Value = value;
            ValueType = valueType;
        }
    }
}
