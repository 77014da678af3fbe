/*
 * Picker dialog over a list of integers that builds one label per value and maps a chosen index
 * back to its number. The base class shows these labels and calls SetSelectedValue on preselection
 * or tap, so SelectedValue then holds the chosen int. Only the constructor with arguments fills
 * the list; after the empty one it stays null and the dialog shows no items.
 */
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using Android.App;
using System.Collections.Generic;

namespace QuaviRix.Dialogs
{
    public sealed class IntValuePickerDialogFragment : ValuePickerDialogFragment
    {
        private readonly string _valueUnit;
        private readonly List<int> _availableValues;
        public int SelectedValue { get; private set; }

        public IntValuePickerDialogFragment()
        {
        }

        public IntValuePickerDialogFragment(Activity activity, List<int> availableValues, ValueType valueType, string valueUnit, int selectedValueIndex)
        {
            ParentActivity = activity;
            _valueUnit = valueUnit;
            ValueType = valueType;
            _availableValues = availableValues;
            SelectedValueIndex = selectedValueIndex;
        }

        protected override string[] GetValues()
        {
            // A null or empty list gives no items, so no index can ever reach SetSelectedValue.
            if (_availableValues == null || _availableValues.Count == 0) { return new string[] { }; }

            var items = new List<string>();

            // Each label is the number, a space and the unit, e.g. 9600 with unit "bps" gives
            // "9600 bps", in list order.
            _availableValues.ForEach(i => { items.Add(i + " " + _valueUnit); });

            return items.ToArray();
        }

        protected override void SetSelectedValue(int valueIndex)
        {
            // The index is a tapped or preselected item of the dialog list, so it is within _availableValues.
            SelectedValue = _availableValues[valueIndex];
        }
    }
}
