// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Fields): the ordered fields of a command.
using System;
using System.Collections.ObjectModel;

namespace Valmebex.Logger.DeltaSeries.Fields
{
    /// <summary>
    /// The fields of a command, in the order of its text form; tells when any of them changes.
    /// </summary>
    public class FieldCollection : Collection<FieldBase>
    {
        /// <summary>
        /// Raised when the value of any field changes.
        /// </summary>
        public event EventHandler<FieldValueChangedEventArgs> FieldValueChanged;

        protected override void InsertItem(int index, FieldBase item)
        {
            base.InsertItem(index, item);
            item.ValueChanged += (sender, e) => FieldValueChanged?.Invoke(this, new FieldValueChangedEventArgs(item));
        }
    }
}
