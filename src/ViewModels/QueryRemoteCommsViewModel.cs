/*
 * Holds the remote communications mode chosen for a query, together with the FTP details that the
 * DataLink mode depends on. IsValid checks the FTP details' error count only when DataLink is
 * selected; any other mode counts as valid.
 */
using Valmebex.MVVM;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
  public class QueryRemoteCommsViewModel : ViewModelBase
  {

    #region Private Fields

    /// <summary>
    /// GSM stays the mode until something sets CommsMode.
    /// </summary>
    private CommunicationMethod m_CommsMode = CommunicationMethod.GSM;
    private FTPDetailsViewModel m_FtpDetails;

    #endregion

    #region Public Properties

    public CommunicationMethod CommsMode
    {
      get { return m_CommsMode; }
      set
      {
        m_CommsMode = value;
        OnPropertyChanged<CommunicationMethod>(() => CommsMode);
      }
    }

    public FTPDetailsViewModel FtpDetails
    {
      get { return m_FtpDetails; }
      set
      {
        m_FtpDetails = value;
        OnPropertyChanged<FTPDetailsViewModel>(() => FtpDetails);
      } 
    }

    #endregion

    #region Construction

    public QueryRemoteCommsViewModel(FTPDetailsViewModel ftpDetails)
    {
      FtpDetails = ftpDetails;
    } 

    #endregion

    #region Public Methods

    public bool IsValid()
    {
      // Only DataLink relies on the FTP details, so only then do their errors decide validity.
      if (CommsMode == CommunicationMethod.DataLink)
        return m_FtpDetails.Errors.Count == 0;

      return true;
    } 

    #endregion
  }
}
