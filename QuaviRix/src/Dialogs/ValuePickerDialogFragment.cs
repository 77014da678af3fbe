/*
 * Base single-choice dialog that subclasses fill with labels and whose pick is reported to the
 * host. OnAttach takes the host context as the listener. OnCreateDialog gets the labels,
 * preselects SelectedValueIndex if it is in range, and wires the buttons and list taps. Each tap
 * updates the index and the subclass's selected value, and only OK passes this dialog to the
 * listener, which reads the value from the subclass.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Fragment.App;
using Android.App;
using System;
using Android.Text;
using Android.Service;
using Android.Widget;
using Android.Util;
using Android.Animation;

namespace QuaviRix.Dialogs
{
    /// <summary>
    /// Tag passed back with Notify so one listener can tell which picker answered.
    /// </summary>
    public enum ValueType : byte
    {
        BLUETOOTH_DEVICE
    }

    public interface IValuePickerDialogListener
    {
        void Notify(ValueType valueType, ValuePickerDialogFragment dialogFragment);
    }

    public abstract class ValuePickerDialogFragment : AndroidX.Fragment.App.DialogFragment
    {
        protected Activity ParentActivity;
        public int SelectedValueIndex { get; protected set; }
        public ValueType ValueType { get; protected set; }

        public IValuePickerDialogListener Listener { get; protected set; }
        public String Title { get; set; }

        protected abstract String[] GetValues();
        protected abstract void SetSelectedValue(int valueIndex);

        /// <summary>
        /// The host context must implement IValuePickerDialogListener; the cast fails otherwise,
        /// and the catch rethrows a ClassCastException with its own message.
        /// </summary>
        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            try
            {
                Listener = (IValuePickerDialogListener)context;
            }
            catch (Java.Lang.ClassCastException)
            {
                throw new Java.Lang.ClassCastException("Activity must implement NoticeDialogListener");
            }
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // A title set before the dialog is shown is kept; only a null or empty one falls back
            // to the resource string.
            if (string.IsNullOrEmpty(Title))
            {
                Title = Resources.GetString(Resource.String.Radio_Group_Title);
            }
            var builder = new AlertDialog.Builder(Context);
            builder.SetTitle(Title);

            // The back key does not close the dialog, so it ends through OK or Cancel.
            builder.SetCancelable(false);

            builder.SetPositiveButton(Resources.GetString(Resource.String.button_ok), buttonOk_Clicked);
            builder.SetNegativeButton(Resources.GetString(Resource.String.button_cancel), buttonCancel_Clicked);

            // SelectedValueIndex preselects an item. SelectedValue is set from the preselection
            // here and again whenever an item is tapped.
            var values = GetValues();
            // An index outside the labels, e.g. -1 or 3 with two labels, skips SetSelectedValue,
            // and SelectedValue keeps its default until a tap.
            if (SelectedValueIndex >= 0 && SelectedValueIndex < values.Length)
            {
                SetSelectedValue(SelectedValueIndex);
            }
            builder.SetSingleChoiceItems(values, SelectedValueIndex, dialogItem_Selected);

            return builder.Create();
        }

        protected void buttonOk_Clicked(object sender, DialogClickEventArgs e)
        {
            // Sends this dialog so the listener can cast it and read SelectedValue.
            Listener.Notify(ValueType, this);
        }
        /// <summary>
        /// Cancel only closes the dialog; the listener is not notified.
        /// </summary>
        protected void buttonCancel_Clicked(object sender, DialogClickEventArgs e)
        {

        }
        protected void dialogItem_Selected(object sender, DialogClickEventArgs e)
        {
            // e.Which is the tapped position, the same index used by GetValues.
            SelectedValueIndex = e.Which;
            SetSelectedValue(e.Which);
        }
    }
}
