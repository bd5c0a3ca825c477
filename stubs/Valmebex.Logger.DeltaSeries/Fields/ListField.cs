// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Fields): a field that holds a list of items.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valmebex.Logger.DeltaSeries.Fields
{
    /// <summary>
    /// A field holding a list: its items separated by ';', each item's parts by ':'.
    /// </summary>
    public class ListField<T> : Field<List<T>>
    {
        private readonly Func<T, string> m_Format;
        private readonly Func<string[], T> m_Parse;

        /// <summary>
        /// Creates the field; <paramref name="parse"/> gives null (default) for parts that are not an item.
        /// </summary>
        public ListField(Func<T, string> format, Func<string[], T> parse)
            : base(new List<T>())
        {
            m_Format = format;
            m_Parse = parse;
        }

        protected override string Format(List<T> value)
        {
            return value == null ? string.Empty : string.Join(";", value.Select(m_Format));
        }

        protected override bool TryConvert(string text, out List<T> value)
        {
            value = new List<T>();
            foreach (string item in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                T parsed = m_Parse(item.Split(':'));
                if (parsed == null)
                {
                    return false;
                }
                value.Add(parsed);
            }
            return true;
        }
    }
}
