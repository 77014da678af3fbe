/*
 * Picker dialog over a list of strings that shows each string unchanged as a label. The base class
 * calls SetSelectedValue on preselection or tap, and SelectedValue then holds the chosen string.
 * Only the constructor with arguments fills the list; after the empty one it is null and the
 * dialog shows no items.
 */
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using Android.App;
using System.Collections.Generic;
using System;
using Android.Bluetooth;

namespace QuaviRix.Dialogs
{
    public sealed class StringValuePickerDialogFragment : ValuePickerDialogFragment
    {
        private readonly List<String> _availableValues;

        public String SelectedValue { get; private set; }

        public StringValuePickerDialogFragment()
        {
        }

        /// <summary>
        /// Takes no unit, since the strings are shown as they are.
        /// </summary>
        public StringValuePickerDialogFragment(Activity activity, List<String> availableValues, ValueType valueType, int selectedValueIndex)
        {
            ParentActivity = activity;
            ValueType = valueType;
            _availableValues = availableValues;
            SelectedValueIndex = selectedValueIndex;
        }

        protected override string[] GetValues()
        {
            if (_availableValues == null || _availableValues.Count == 0) { return new string[] { }; }

            // The strings are the labels, so dialog index and list index match.
            return _availableValues.ToArray();
        }
        protected override void SetSelectedValue(int valueIndex)
        {
            // This runs only for a tapped or preselected item, so with an empty list it is never reached.
            SelectedValue = _availableValues[valueIndex];
        }
    }
}
