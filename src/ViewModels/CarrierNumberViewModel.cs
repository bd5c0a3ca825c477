/*
 * Holds a display name and a number for binding, raising a change notification each time Number is
 * set.
 */
using Valmebex.MVVM;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class CarrierNumberViewModel : ViewModelSlim
    {
        private string m_Number = string.Empty;
        public string Number
        {
            get { return m_Number; }
            set
            {
                m_Number = value;
                OnPropertyChanged("Number");
            }
        }

        public CarrierNumberViewModel(string name, string number)
        {
            Number = number;
            DisplayName = name;
        }
    }
}
