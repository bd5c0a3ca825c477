// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Fields): a field of a logger command, with its value, the value last read or programmed, and its text form.
using System;
using System.ComponentModel;

namespace Valmebex.Logger.DeltaSeries.Fields
{
    /// <summary>
    /// Tells the old and the new value of a field.
    /// </summary>
    public class ValueChangedEventsArgs<T> : EventArgs
    {
        public ValueChangedEventsArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }

    /// <summary>
    /// Tells which field of a command changed.
    /// </summary>
    public class FieldValueChangedEventArgs : EventArgs
    {
        public FieldValueChangedEventArgs(FieldBase changedField)
        {
            ChangedField = changedField;
        }

        public FieldBase ChangedField { get; private set; }
    }

    /// <summary>
    /// One field of a command.
    /// </summary>
    public abstract class FieldBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Handles a change of a field's value.
        /// </summary>
        public delegate void ValueChangedDelegate(object sender, ValueChangedEventsArgs<object> e);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the value changes.
        /// </summary>
        public event ValueChangedDelegate ValueChanged;

        /// <summary>
        /// Gets the value.
        /// </summary>
        public object Value
        {
            get { return BoxedValue; }
        }

        /// <summary>
        /// Gets the value that the logger holds: the one last parsed or accepted.
        /// </summary>
        public object OriginalValue
        {
            get { return BoxedOriginalValue; }
        }

        /// <summary>
        /// Gets whether the value differs from the one that the logger holds.
        /// </summary>
        public bool IsChanged
        {
            get { return !Equals(BoxedValue, BoxedOriginalValue); }
        }

        protected abstract object BoxedValue { get; }

        protected abstract object BoxedOriginalValue { get; }

        /// <summary>
        /// Takes the value as the one the logger holds.
        /// </summary>
        public abstract void AcceptChanges();

        /// <summary>
        /// Returns to the value that the logger holds.
        /// </summary>
        public abstract void RejectChanges();

        /// <summary>
        /// Reads the value from its text form; false where the text is not a valid value.
        /// </summary>
        public abstract bool Parse(string text);

        /// <summary>
        /// Gets the text form of the value, or of the value the logger holds.
        /// </summary>
        public abstract string ToString(bool original);

        public override string ToString()
        {
            return ToString(false);
        }

        protected void OnValueChanged(object oldValue, object newValue)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            ValueChanged?.Invoke(this, new ValueChangedEventsArgs<object>(oldValue, newValue));
        }
    }
}
