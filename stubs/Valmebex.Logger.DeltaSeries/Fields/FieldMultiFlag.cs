// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Fields): a field of several on/off flags, such as week days.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valmebex.Logger.DeltaSeries.Fields
{
    /// <summary>
    /// One flag of a <see cref="FieldMultiFlag"/>.
    /// </summary>
    public class FieldFlag
    {
        private readonly FieldMultiFlag m_Owner;
        private bool? m_Value;

        internal FieldFlag(FieldMultiFlag owner)
        {
            m_Owner = owner;
            m_Value = false;
        }

        /// <summary>
        /// Raised when the flag changes.
        /// </summary>
        public event EventHandler<ValueChangedEventsArgs<bool?>> ValueChanged;

        public bool? Value
        {
            get { return m_Value; }
            set
            {
                if (m_Value == value)
                {
                    return;
                }
                bool? old = m_Value;
                string oldText = m_Owner.ToString(false);
                m_Value = value;
                ValueChanged?.Invoke(this, new ValueChangedEventsArgs<bool?>(old, value));
                m_Owner.OnFlagChanged(oldText);
            }
        }
    }

    /// <summary>
    /// A field of several flags, one character each in the text form: '1' on, '0' off.
    /// </summary>
    public class FieldMultiFlag : FieldBase
    {
        private readonly List<FieldFlag> m_Flags = new List<FieldFlag>();
        private string m_OriginalValue;

        public FieldMultiFlag(int count)
        {
            for (int i = 0; i < count; i++)
            {
                m_Flags.Add(new FieldFlag(this));
            }
            m_OriginalValue = ToString(false);
        }

        public IList<FieldFlag> Flags
        {
            get { return m_Flags; }
        }

        public FieldFlag this[int index]
        {
            get { return m_Flags[index]; }
        }

        protected override object BoxedValue
        {
            get { return ToString(false); }
        }

        protected override object BoxedOriginalValue
        {
            get { return m_OriginalValue; }
        }

        public override void AcceptChanges()
        {
            m_OriginalValue = ToString(false);
        }

        public override void RejectChanges()
        {
            Apply(m_OriginalValue);
        }

        public override bool Parse(string text)
        {
            text = text.Trim();
            if (text.Length != m_Flags.Count || text.Any(c => c != '0' && c != '1'))
            {
                return false;
            }
            Apply(text);
            AcceptChanges();
            return true;
        }

        public override string ToString(bool original)
        {
            return original ? m_OriginalValue : new string(m_Flags.Select(f => f.Value == true ? '1' : '0').ToArray());
        }

        internal void OnFlagChanged(string oldText)
        {
            OnValueChanged(oldText, ToString(false));
        }

        private void Apply(string text)
        {
            for (int i = 0; i < m_Flags.Count; i++)
            {
                m_Flags[i].Value = text[i] == '1';
            }
        }
    }
}
