/*
 * Holds the editable FTP server address, username and password for a logger, validating each value
 * as it is set and writing all three back on request. The constructor stores the data tray, builds
 * the apply command and sets the logger, then calls Populate. Populate loads the three values from
 * the logger's FTP configuration through the property setters, so they are validated, and then
 * clears the updated flag. Each setter clears its own errors, revalidates and marks the details as
 * updated. The apply command is enabled only when no errors remain and something has changed.
 * Apply copies the values to the configuration and, if one is present, to the remote data tray.
 */
using System;
using Valmebex.MVVM;
using Valmebex.Logger.DeltaSeries;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class FTPDetailsViewModel : ViewModelBase
    {
        #region Constants

        const int MAX_PHONENUMBER_LENGTH = 30;
        /// <summary>
        /// Length limit used for username validation; the password limit of 20 and the address
        /// limit of 60 are written inline in their setters.
        /// </summary>
        const int MAX_USERNAME_LENGTH = 30;


        #endregion Constants

        #region Data members

        /// <summary>
        /// Set by each FTP setter and cleared by Apply and Populate. Together with an empty error
        /// collection, it decides whether ApplyToConfigCommand can run.
        /// </summary>
        private bool m_DetailsUpdated;

        private bool m_IsPopulating;

        private RelayCommand m_TestFTPCommand;

        private RelayCommand m_ApplyToConfigCommand;

        private string m_FtpPassword = string.Empty;
        private string m_FtpUsername = string.Empty;
        private string m_FtpAddress = string.Empty;

        private DeltaLogger m_Logger;
        private RemoteDataTray m_RemoteDataTray;

        #endregion Data members

        #region Constructors

        public FTPDetailsViewModel(DeltaLogger logger, RemoteDataTray dataTray)
        {
            this.RemoteDataTray = dataTray;

            ApplyToConfigCommand =
                new RelayCommand(
                    p => Apply(),
                    p => Errors.Count == 0 && m_DetailsUpdated);

            // Must be assigned before Populate runs. Populate reads the FTP configuration through
            // this logger, and the username and password setters read its modem flag.
            this.Logger = logger;

            Populate();
        }

        #endregion Constructors

        #region Properties

        public bool IsPopulating
        {
            get { return m_IsPopulating; }
            set
            {
                m_IsPopulating = value;
                OnPropertyChanged(() => IsPopulating);
            }
        }

        public string FtpAddress
        {
            get
            {
                return m_FtpAddress;
            }
            set
            {
                m_FtpAddress = value;
                // Null is turned into an empty string so the StartsWith calls below and in
                // GetFTPUri always have a string to work on.
                if (m_FtpAddress == null)
                {
                    m_FtpAddress = string.Empty;
                }
                RemovePropertyErrors("FtpAddress");

                // The URL check runs only when the length check returns true, so an address that
                // is too long gets just one error.
                if (Validation.ValidateStringLength(this,
                    "FtpAddress",
                    m_FtpAddress,
                    Resources.String_Modem_FTPUrl,
                    60,
                    true))
                {
                    string url = m_FtpAddress;
                    if (!(url.StartsWith("ftp://")))
                    {
                        url = "ftp://" + url;
                    }

                    Validation.ValidateURL(this, "FtpAddress", Resources.String_Modem_FTPUrl, url, true);
                }

                m_DetailsUpdated = true;

                OnPropertyChanged("FtpAddress");

            }
        }

        public string FtpUsername
        {
            get { return m_FtpUsername; }
            set
            {
                m_FtpUsername = value;

                RemovePropertyErrors("FtpUsername");
                // Username and password lengths are checked only when the logger reports a modem;
                // otherwise any value is accepted without errors.
                if (Logger.Config.LoggerInformation.HasModem.Value.Value)
                {
                    
                    Validation.ValidateStringLength(this, 
                                                        "FtpUsername", 
                                                        m_FtpUsername, 
                                                        Resources.String_Modem_FTPUsername, 
                                                        MAX_USERNAME_LENGTH, 
                                                        true);
                }
                m_DetailsUpdated = true;
                OnPropertyChanged("FtpUsername");
            }
        }

        public string FtpPassword
        {
            get
            {
                return m_FtpPassword;
            }
            set
            {
                // The error key is taken from the property expression, so it always matches the
                // property name used for notifications.
                string memberName = GetPropertyNameFromExpression(() => FtpPassword);
                m_FtpPassword = value;
                RemovePropertyErrors(memberName);

                if (Logger.Config.LoggerInformation.HasModem.Value.Value)
                {
                    Validation.ValidateStringLength(this,
                                                        memberName,
                                                        m_FtpPassword,
                                                        Resources.String_Modem_FTPPassword,
                                                        20,
                                                        true);
                }

                m_DetailsUpdated = true;

                OnPropertyChanged(() => FtpPassword);
            }
        }

        #region Commands

        public RelayCommand TestFTPCommand
        {
            get
            {
                return m_TestFTPCommand;
            }
            set
            {
                m_TestFTPCommand = value;
                OnPropertyChanged(() => TestFTPCommand);
            }
        }

        public RelayCommand ApplyToConfigCommand
        {
            get
            {
                return m_ApplyToConfigCommand;
            }
            private set
            {
                m_ApplyToConfigCommand = value;
                OnPropertyChanged(() => ApplyToConfigCommand);
            }
        }

        #endregion

        public DeltaLogger Logger
        {
            get
            {
                return m_Logger;
            }
            set
            {
                m_Logger = value;
                OnPropertyChanged(() => Logger);
            }
        }

        public RemoteDataTray RemoteDataTray
        {
            get
            {
                return m_RemoteDataTray;
            }
            private set
            {
                m_RemoteDataTray = value;
                OnPropertyChanged(() => RemoteDataTray);
            }
        }

        #endregion Properties

        #region Methods
        private void Apply()
        {
            // Writes the backing fields rather than the properties, so no revalidation or change
            // notifications happen here.
            m_Logger.Config.FTPConfiguration.Username.Value = m_FtpUsername;
            m_Logger.Config.FTPConfiguration.Password.Value = m_FtpPassword;
            m_Logger.Config.FTPConfiguration.FTPServerUrl.Value = m_FtpAddress;

            // The data tray is optional; when it is null, only the logger configuration is
            // updated.
            if (RemoteDataTray != null)
            {
                RemoteDataTray.FtpAddress = FtpAddress;
                RemoteDataTray.FtpUsername = FtpUsername;
                RemoteDataTray.FtpPassword = FtpPassword;
            }

            // Clearing the flag makes the apply command's can-execute check return false until the
            // next edit.
            m_DetailsUpdated = false;
        }

        public void Populate()
        {
            // Raised around loading so observers can tell loaded values apart from user edits.
            IsPopulating = true;

            FtpAddress = m_Logger.Config.FTPConfiguration.FTPServerUrl.Value;
            FtpUsername = m_Logger.Config.FTPConfiguration.Username.Value;
            FtpPassword = m_Logger.Config.FTPConfiguration.Password.Value;

            // Each setter above set the flag to true; resetting it means freshly loaded values do
            // not count as unapplied changes.
            m_DetailsUpdated = false;

            IsPopulating = false;
        }

        public Uri GetFTPUri()
        {
            UriBuilder ftpUri = new UriBuilder("ftp", FtpAddress.StartsWith("ftp://") ? FtpAddress.Substring("ftp://".Length) : FtpAddress);
            Uri webPath = ftpUri.Uri;
            return webPath;
        }

        #endregion Methods
    }
}
