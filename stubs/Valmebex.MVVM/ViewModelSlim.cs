// Stand-in for the maker's MVVM library (Valmebex.MVVM): the light view model base with a display name, property change notification and disposal.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Valmebex.MVVM
{
    /// <summary>
    /// A view model with a display name that notifies its property changes and can be disposed.
    /// </summary>
    public abstract class ViewModelSlim : INotifyPropertyChanged, IDisposable
    {
        private string m_DisplayName;

        /// <summary>
        /// Gets or sets the name shown for this view model.
        /// </summary>
        public virtual string DisplayName
        {
            get { return m_DisplayName; }
            set { m_DisplayName = value; OnPropertyChanged("DisplayName"); }
        }

        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the named property.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the property that the expression reads.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(GetPropertyNameFromExpression(property));
        }

        /// <summary>
        /// Gets the name of the member that the expression reads.
        /// </summary>
        protected static string GetPropertyNameFromExpression<T>(Expression<Func<T>> property)
        {
            Expression body = property.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            return ((MemberExpression)body).Member.Name;
        }

        /// <summary>
        /// Releases this view model.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
        }

        /// <summary>
        /// Called when the view model is disposed.
        /// </summary>
        protected virtual void OnDispose()
        {
        }
    }
}
