// Stand-in for the maker's MVVM library (Valmebex.MVVM.Threading): the context of a WindowsBase dispatcher.
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;

namespace Valmebex.MVVM.Threading
{
    /// <summary>
    /// A context that runs actions on a dispatcher's thread.
    /// </summary>
    public class DispatcherContext : IContext
    {
        private readonly Dispatcher m_Dispatcher;

        /// <summary>
        /// Creates the context of the calling thread's dispatcher.
        /// </summary>
        public DispatcherContext()
            : this(Dispatcher.CurrentDispatcher)
        {
        }

        /// <summary>
        /// Creates the context of a dispatcher.
        /// </summary>
        public DispatcherContext(Dispatcher dispatcher)
        {
            m_Dispatcher = dispatcher;
        }

        /// <inheritdoc/>
        public bool IsSynchronized
        {
            get { return m_Dispatcher.CheckAccess(); }
        }

        /// <inheritdoc/>
        public void Invoke(Action action)
        {
            if (IsSynchronized)
            {
                action();
            }
            else
            {
                // Queued and waited for, rather than the dispatcher's own Invoke, which does not return under Mono.
                Exception error = null;
                using (var done = new ManualResetEvent(false))
                {
                    m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        finally
                        {
                            done.Set();
                        }
                    }));
                    done.WaitOne();
                }
                if (error != null)
                {
                    throw new TargetInvocationException(error);
                }
            }
        }

        /// <inheritdoc/>
        public void BeginInvoke(Action action)
        {
            m_Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }
    }
}
