using System.Collections.Generic;
using Valmebex.MVVM;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class ValidationErrorListViewModel : ViewModelSlim
    {
        private object m_ErrorDescription;
        /// <summary>
        /// Generic property for adding other information.
        /// For example, it can be used for including a data grid of conflicting logging functions for
        /// a given source and output pair.
        /// </summary>
        public object ErrorDescription 
        {
            get { return m_ErrorDescription; }
            set { m_ErrorDescription = value; OnPropertyChanged("ErrorDescription"); }
        }

        /// <summary>
        /// Errors is a plain List, so adding to it in place raises no notification. Assign a new
        /// list to refresh bindings.
        /// </summary>
        private List<ValidationErrorViewModel> _Errors = new List<ValidationErrorViewModel>();

        /// <summary>
        /// List of the configuration errors.
        /// </summary>
        public List<ValidationErrorViewModel> Errors
        {
            get { return _Errors; }
            // Only replacing the whole list raises a change notification.
            set { _Errors = value; OnPropertyChanged("Errors"); }
        }
    }
}
