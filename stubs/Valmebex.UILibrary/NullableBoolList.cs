// Stand-in for the maker's UI library (Valmebex.UILibrary.Wpf): a list of optional flags that equals another with the same flags.
using System.Collections.Generic;
using System.Linq;

namespace Valmebex.UILibrary.Wpf
{
    /// <summary>
    /// A list of optional flags, equal to another list holding the same flags in the same order.
    /// </summary>
    public class NullableBoolList : List<bool?>
    {
        public override bool Equals(object obj)
        {
            return obj is NullableBoolList other && this.SequenceEqual(other);
        }

        public override int GetHashCode()
        {
            return this.Aggregate(17, (hash, flag) => hash * 3 + (flag == null ? 0 : flag.Value ? 1 : 2));
        }
    }
}
