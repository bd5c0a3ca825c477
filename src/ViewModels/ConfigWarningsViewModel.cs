/*
 * Holds configuration warning strings for display. The constructor copies the given sequence into
 * an array, so later changes to that sequence do not show here.
 */
using System.Collections.Generic;
using System.Linq;
using Valmebex.MVVM;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
  public class ConfigWarningsViewModel : ViewModelSlim
  {

    #region Private Fields

    private string[] m_Warnings;

    #endregion

    #region Public Properties

    public string[] Warnings 
    { 
      get { return m_Warnings; }
      set
      {
        m_Warnings = value;
        OnPropertyChanged("Warnings");
      }
    }

    #endregion

    #region Construction

    public ConfigWarningsViewModel(IEnumerable<string> warnings)
    {
      // ToArray throws if warnings is null. Unlike the Warnings setter, the constructor raises no
      // change notification.
      m_Warnings = warnings.ToArray();
    } 

    #endregion
  }
}
