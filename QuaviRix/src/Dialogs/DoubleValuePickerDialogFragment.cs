/*
 * Picker dialog over a list of doubles that builds one label per value and maps a chosen index
 * back to its number. The base class shows these labels and calls SetSelectedValue on preselection
 * or tap, so SelectedValue then holds the chosen double. Only the constructor with arguments fills
 * the list; after the empty one it stays null and the dialog shows no items.
 */
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using Android.App;
using System.Collections.Generic;
using System;
namespace QuaviRix.Dialogs
{
    public sealed class DoubleValuePickerDialogFragment : ValuePickerDialogFragment
    {
        private readonly string _valueUnit;
        private readonly List<double> _availableValues;
        public double SelectedValue { get; private set; }

        public DoubleValuePickerDialogFragment()
        {
        }

        public DoubleValuePickerDialogFragment(Activity activity, List<double> availableValues, ValueType valueType, string valueUnit, int selectedValueIndex)
        {
            ParentActivity = activity;
            _valueUnit = valueUnit;
            ValueType = valueType;
            _availableValues = availableValues;
            SelectedValueIndex = selectedValueIndex;
        }

        protected override string[] GetValues()
        {
            if (_availableValues == null || _availableValues.Count == 0) { return new string[] { }; }

            var items = new List<string>();

            // Each label is the double's default string plus a space and the unit, e.g. 2.5 with
            // unit "V" gives "2.5 V"; the decimal separator follows the current culture.
            _availableValues.ForEach(i => { items.Add(i + " " + _valueUnit); });

            return items.ToArray();
        }

        protected override void SetSelectedValue(int valueIndex)
        {
            // Labels keep the list's order, so the list index equals the dialog index.
            SelectedValue = _availableValues[valueIndex];
        }
    }
}
