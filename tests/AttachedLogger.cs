using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Valmebex.MVVM.Threading;

namespace Valmebex.Logger.DeltaSeries.UI.Tests
{
    /// <summary>
    /// A simulated logger attached through the manager, as the plug-in finds one.
    /// </summary>
    internal static class AttachedLogger
    {
        /// <summary>
        /// Returns the first logger that the started manager lists, once its configuration is
        /// populated and it has stopped processing. First throws where the manager lists none, and
        /// the result of WaitFor is not checked.
        /// </summary>
        public static DeltaLogger Start(out DeltaManager manager)
        {
            manager = new DeltaManager(new DeltaProperties(), false);
            manager.Start();
            DeltaLogger logger = manager.AttachedLoggers.First();
            WaitFor(() => logger.ConfigPopulated && !logger.Process.IsProcessing);
            return logger;
        }

        /// <summary>
        /// Gets the context of a dispatcher that runs on its own thread, as the control panel's does.
        /// </summary>
        public static IContext RunningContext()
        {
            Dispatcher dispatcher = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                dispatcher = Dispatcher.CurrentDispatcher;
                ready.Set();
                // No frame is ever told to stop, so the thread keeps running this dispatcher's
                // queue for as long as the process lives. Being a background thread, it does not
                // hold the test run open.
                Dispatcher.PushFrame(new DispatcherFrame());
            });
            thread.IsBackground = true;
            thread.Start();
            // This waits until the thread has set the dispatcher, so the context never wraps a
            // null.
            ready.WaitOne();
            return new DispatcherContext(dispatcher);
        }

        /// <summary>
        /// Waits up to ten seconds for a condition.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            // At most 200 tries of 50 ms, which is ten seconds. The final check lets a condition
            // met during the last sleep still count. A timeout gives false rather than an
            // exception.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
