// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Fields): a typed field and its text form.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Valmebex.Logger.DeltaSeries.Fields
{
    /// <summary>
    /// A field holding a value of type <typeparamref name="T"/>: numbers, enumerations (by number), flags (1/0),
    /// text, dates (dd/MM/yy) and times (HH:mm:ss).
    /// </summary>
    public class Field<T> : FieldBase
    {
        private T m_Value;
        private T m_OriginalValue;

        public Field()
            : this(default(T))
        {
        }

        public Field(T defaultValue)
        {
            m_Value = m_OriginalValue = defaultValue;
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public new T Value
        {
            get { return m_Value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_Value, value))
                {
                    return;
                }
                T old = m_Value;
                m_Value = value;
                OnValueChanged(old, value);
            }
        }

        /// <summary>
        /// Gets the value that the logger holds.
        /// </summary>
        public new T OriginalValue
        {
            get { return m_OriginalValue; }
        }

        protected override object BoxedValue
        {
            get { return m_Value; }
        }

        protected override object BoxedOriginalValue
        {
            get { return m_OriginalValue; }
        }

        public override void AcceptChanges()
        {
            m_OriginalValue = m_Value;
        }

        public override void RejectChanges()
        {
            Value = m_OriginalValue;
        }

        public override bool Parse(string text)
        {
            if (!TryConvert(text.Trim(), out T value))
            {
                return false;
            }
            Value = value;
            AcceptChanges();
            return true;
        }

        public override string ToString(bool original)
        {
            return Format(original ? m_OriginalValue : m_Value);
        }

        private static Type ValueType
        {
            get { return Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T); }
        }

        protected virtual string Format(T value)
        {
            object boxed = value;
            if (boxed == null)
            {
                return string.Empty;
            }
            if (boxed is bool flag)
            {
                return flag ? "1" : "0";
            }
            if (boxed is DateTime time)
            {
                return time.ToString(typeof(T) == typeof(DateTime) ? Additions.DeltaFile.TimeFormat : "dd/MM/yy", CultureInfo.InvariantCulture);
            }
            if (boxed is TimeSpan span)
            {
                return span.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
            }
            if (ValueType.IsEnum)
            {
                return Convert.ToInt64(boxed, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            }
            return Convert.ToString(boxed, CultureInfo.InvariantCulture);
        }

        protected virtual bool TryConvert(string text, out T value)
        {
            value = default(T);
            Type type = ValueType;
            try
            {
                object result;
                if (text.Length == 0 && type != typeof(string))
                {
                    return typeof(T) != type; // empty only for a value that may be missing
                }
                if (type == typeof(string))
                {
                    result = text;
                }
                else if (type == typeof(bool))
                {
                    if (text != "0" && text != "1")
                    {
                        return false;
                    }
                    result = text == "1";
                }
                else if (type.IsEnum)
                {
                    result = Enum.ToObject(type, long.Parse(text, CultureInfo.InvariantCulture));
                    if (!Enum.IsDefined(type, result) && !type.IsDefined(typeof(FlagsAttribute), false))
                    {
                        return false;
                    }
                }
                else if (type == typeof(DateTime))
                {
                    result = DateTime.ParseExact(text, new[] { Additions.DeltaFile.TimeFormat, "dd/MM/yy" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
                }
                else if (type == typeof(TimeSpan))
                {
                    result = TimeSpan.ParseExact(text, @"hh\:mm\:ss", CultureInfo.InvariantCulture);
                }
                else
                {
                    result = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                }
                value = (T)result;
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }
    }
}
