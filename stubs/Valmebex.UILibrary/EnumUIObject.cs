// Stand-in for the maker's UI library (Valmebex.UILibrary): an enumeration value shown with its localised text.
using System;
using System.Linq;
using System.Resources;

namespace Valmebex.UILibrary
{
    /// <summary>
    /// An enumeration value with the text that shows it, looked up in a resource manager under a prefix.
    /// </summary>
    public class EnumUIObject
    {
        /// <summary>
        /// Creates the object; its text is the resource named prefix + value, trying each name that an enumeration
        /// value has, or the value's name where there is none.
        /// </summary>
        public EnumUIObject(object value, ResourceManager resourceManager, string prefix)
        {
            Value = value;
            var names = new[] { value.ToString() }.AsEnumerable();
            if (value is Enum)
                names = names.Concat(Enum.GetNames(value.GetType()).Where(n => Enum.Parse(value.GetType(), n).Equals(value)));
            DisplayString = names.Select(n => resourceManager.GetString(prefix + n)).FirstOrDefault(s => s != null) ?? value.ToString();
        }

        /// <summary>
        /// Gets the enumeration value.
        /// </summary>
        public object Value { get; private set; }

        /// <summary>
        /// Gets the text shown for the value.
        /// </summary>
        public string DisplayString { get; private set; }

        /// <summary>
        /// Gets or sets data that goes with the value.
        /// </summary>
        public object Tag { get; set; }

        /// <inheritdoc/>
        public override string ToString()
        {
            return DisplayString;
        }
    }
}
