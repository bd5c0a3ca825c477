// Stand-in for the maker's MVVM library (Valmebex.MVVM): the view model base with an error list behind IDataErrorInfo.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Valmebex.MVVM
{
    /// <summary>
    /// A view model with validation errors by property.
    /// </summary>
    public abstract class ViewModelBase : ViewModelSlim, IDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> m_Errors = new Dictionary<string, List<string>>();

        /// <summary>
        /// Gets the validation errors, by property name.
        /// </summary>
        public Dictionary<string, List<string>> Errors
        {
            get { return m_Errors; }
        }

        /// <summary>
        /// Adds a validation error to a property, and tells that the property changed where asked.
        /// </summary>
        public void AddError(string propertyName, string error, bool notify = true)
        {
            if (!m_Errors.TryGetValue(propertyName, out List<string> errors))
            {
                m_Errors[propertyName] = errors = new List<string>();
            }
            if (!errors.Contains(error))
            {
                errors.Add(error);
            }
            if (notify)
            {
                OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Removes every validation error of a property.
        /// </summary>
        public void RemovePropertyErrors(string propertyName)
        {
            m_Errors.Remove(propertyName);
        }

        /// <summary>
        /// Raised when the view model asks whoever shows it to close it.
        /// </summary>
        public event EventHandler RequestingClose;

        /// <summary>
        /// Asks whoever shows the view model to close it.
        /// </summary>
        public void RequestClose()
        {
            RequestingClose?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the first error of a property, or null.
        /// </summary>
        public virtual string this[string columnName]
        {
            get
            {
                return m_Errors.TryGetValue(columnName, out List<string> errors) && errors.Count > 0 ? errors[0] : null;
            }
        }

        /// <summary>
        /// Gets every error of this view model, one a line.
        /// </summary>
        public virtual string Error
        {
            get
            {
                List<string> all = new List<string>();
                foreach (List<string> errors in m_Errors.Values)
                {
                    all.AddRange(errors);
                }
                return string.Join(Environment.NewLine, all);
            }
        }
    }
}
