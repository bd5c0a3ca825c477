// Stand-in for the maker's MVVM library (Valmebex.MVVM.Threading): an observable collection changed on its context.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Valmebex.MVVM.Threading
{
    /// <summary>
    /// An observable collection whose changes, and so their notifications, happen on its context.
    /// </summary>
    public class ContextCollection<T> : ObservableCollection<T>
    {
        private readonly IContext m_Context;

        /// <summary>
        /// Creates an empty collection on a context.
        /// </summary>
        public ContextCollection(IContext context)
        {
            m_Context = context;
        }

        /// <summary>
        /// Adds each item in turn.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        private void OnContext(Action action)
        {
            if (m_Context == null || m_Context.IsSynchronized)
            {
                action();
            }
            else
            {
                m_Context.Invoke(action);
            }
        }

        /// <inheritdoc/>
        protected override void InsertItem(int index, T item)
        {
            OnContext(() => base.InsertItem(index, item));
        }

        /// <inheritdoc/>
        protected override void RemoveItem(int index)
        {
            OnContext(() => base.RemoveItem(index));
        }

        /// <inheritdoc/>
        protected override void SetItem(int index, T item)
        {
            OnContext(() => base.SetItem(index, item));
        }

        /// <inheritdoc/>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            OnContext(() => base.MoveItem(oldIndex, newIndex));
        }

        /// <inheritdoc/>
        protected override void ClearItems()
        {
            OnContext(() => base.ClearItems());
        }
    }
}
