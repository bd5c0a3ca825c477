using Valmebex.MVVM;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class ValidationErrorViewModel : ViewModelSlim
    {
        /// <summary>
        /// Detail of the configuration error.
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set { _Description = value; OnPropertyChanged("Description"); }
        }

        private string _Category = string.Empty;
        /// <summary>
        /// Name of the viewmodel that has the invalid configuration.
        /// </summary>
        public string Category
        {
            get { return _Category; }
            set { _Category = value; OnPropertyChanged("Category"); }
        }

        /// <summary>
        /// Both strings start empty, but the constructor stores whatever it is given, including
        /// null.
        /// </summary>
        private string _Description = string.Empty;

        /// <summary>
        /// View model constructor.
        /// </summary>
        public ValidationErrorViewModel(string category, string description)
        {
            Category = category;
            Description = description;
        }
    }
}
