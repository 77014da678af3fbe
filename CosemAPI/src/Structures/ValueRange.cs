/*
 * Holds a minimum, a maximum and a default that never change after construction, stored as untyped
 * objects. Nothing checks their types or that the minimum lies below the maximum.
 */
namespace CosemAPI.Structures
{
    public sealed class ValueRange
    {
        private readonly object _minimum;

        public object Minimum
        {
            get => _minimum;
        }

        private readonly object _maximum;

        public object Maximum
        {
            get => _maximum;
        }

        private readonly object _default;

        public object Default
        {
            get => _default;
        }

        public ValueRange(object minimum, object maximum, object ddefault)
        {
            _minimum = minimum;
            _maximum = maximum;
            _default = ddefault;
        }
    }
}
