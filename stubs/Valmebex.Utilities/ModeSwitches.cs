// Stand-in for the maker's utilities library (Valmebex.Utilities): the switches that the host program was started with.
using System;
using System.Linq;

namespace Valmebex.Utilities
{
    /// <summary>
    /// The modes that the program was started in, by its command line switches.
    /// </summary>
    public static class ModeSwitches
    {
        /// <summary>
        /// Gets whether the program was started with the switch "/developer".
        /// </summary>
        public static bool IsDeveloperMode
        {
            get { return Environment.GetCommandLineArgs().Skip(1).Any(a => string.Equals(a, "/developer", StringComparison.OrdinalIgnoreCase)); }
        }
    }
}
