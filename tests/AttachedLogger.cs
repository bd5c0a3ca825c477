using System;
using System.Linq;
using System.Threading;

namespace Valmebex.Logger.DeltaSeries.UI.Tests
{
    /// <summary>
    /// A simulated logger attached through the manager, as the plug-in finds one.
    /// </summary>
    internal static class AttachedLogger
    {
        public static DeltaLogger Start(out DeltaManager manager)
        {
            manager = new DeltaManager(new DeltaProperties(), false);
            manager.Start();
            return manager.AttachedLoggers.First();
        }

        /// <summary>
        /// Waits up to ten seconds for a condition.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
