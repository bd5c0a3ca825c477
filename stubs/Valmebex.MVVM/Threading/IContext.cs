// Stand-in for the maker's MVVM library (Valmebex.MVVM.Threading): the context (thread) that view models run on.
using System;

namespace Valmebex.MVVM.Threading
{
    /// <summary>
    /// The synchronisation context of the view models.
    /// </summary>
    public interface IContext
    {
        /// <summary>
        /// Gets whether the caller already runs on the context.
        /// </summary>
        bool IsSynchronized { get; }

        /// <summary>
        /// Runs the action on the context and waits for it.
        /// </summary>
        void Invoke(Action action);

        /// <summary>
        /// Queues the action on the context.
        /// </summary>
        void BeginInvoke(Action action);
    }
}
