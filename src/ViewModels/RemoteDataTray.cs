/*
 * Presents a logger's modem, SMS, FTP, GPRS sync and power-schedule settings for editing in a
 * tray, and writes each accepted edit straight into the matching Logger.Config field. Populate
 * loads every value from the config with m_IsPopulating set, so setters only validate and notify
 * while loading and don't write back. Once loading ends, each setter validates its input and
 * copies it to the config only when it passes. Choosing a carrier swaps the five SMS numbers for
 * the carrier's number and keeps a single backup to restore on deselection. The offered transmit
 * and receive intervals are rebuilt whenever UseFTP changes, and the transmit and receive window
 * end times follow their start times while the interval is Daily.
 */
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;
using System;
using System.Collections.Generic;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// Modem Tray view model
    /// </summary>
    public class RemoteDataTray : LoggerConfigTrayModule
    {
        #region Constants
        /// <summary>
        /// Upper length passed to Validation.ValidatePhoneNumber for the host and alarm numbers.
        /// </summary>
        private const Int32 MAX_PHONENUMBER_LENGTH = 30;
        /// <summary>
        /// Upper length for the FTP user name; the FTP password uses a separate limit of 20 and the
        /// FTP address one of 60.
        /// </summary>
        private const Int32 MAX_USERNAME_LENGTH = 30;
        #endregion Constants

        #region Fields
        /// <summary>
        /// True only inside Populate and PopulateTransmitWindow; while it is set, setters keep
        /// their local value and raise change notifications but skip writing to Logger.Config and
        /// skip carrier auto-selection and number backup or restore.
        /// </summary>
        private Boolean m_IsPopulating;
        private Boolean m_UseClockCorrection;
        private Boolean m_IgnoreDST;
        private Boolean m_UseFTP;
        private ContextCollection<CarrierNumberViewModel> m_AvaliableCarrierNumbers;
        private CarrierNumberViewModel m_SelectedCarrierViewModel;
        private Boolean m_UseXMS;
        private RelayCommand m_TestFTPCommand;
        private Boolean m_IsTestingFTP;
        private DeltaLogger m_logger;
        private Boolean m_IsExpanded;
        private Boolean m_HasModem;
        /// <summary>
        /// Set when a carrier is first selected and cleared when the selection is removed, so
        /// switching from one carrier to another keeps the numbers saved before the first carrier
        /// was chosen.
        /// </summary>
        private Boolean m_BackedUpNumbers = false;
        /// <summary>
        /// The five backup fields hold the host and alarm numbers as they were before a carrier
        /// overwrote them, and they are copied back when SelectedCarrierViewModel becomes null.
        /// </summary>
        private String m_BackupAdditionalHostNumberOne = String.Empty;
        private String m_BackupAdditionalHostNumberTwo = String.Empty;
        private String m_BackupAlarmNumber = String.Empty;
        private String m_BackupAlarmNumberTwo = String.Empty;
        private String m_BackupHostNumber = String.Empty;
        private String m_HostNumber = String.Empty;
        private String m_AdditionalHostNumberOne = String.Empty;
        private String m_AdditionalHostNumberTwo = String.Empty;
        private String m_AlarmNumber = String.Empty;
        private String m_AlarmNumberTwo = String.Empty;
        private String m_SyncScriptUrl = String.Empty;
        private String m_RealSyncScriptURL = String.Empty;
        private Int32 m_SyncScriptPort = 80;
        private String m_FtpPassword = String.Empty;
        private String m_FtpUsername = String.Empty;
        private String m_FtpAddress = String.Empty;
        /// <summary>
        /// Last transmit end time set while the interval wasn't Daily, restored when the interval
        /// moves away from Daily.
        /// </summary>
        private DateTime? m_BackupTransmitEndTime;
        private DateTime? m_BackupReceiveEndTime;
        private ContextCollection<TimeInterval> m_WindowIntervals;
        private Boolean m_TransmitOldestDataFirst;
        private WeekdaySelectionViewModel m_TransmitDaysViewModel;
        private Boolean m_TransmitDaily;
        private DateTime m_TransmitEnd = DateTime.Now;
        private DateTime m_TransmitStart = DateTime.Now;
        private TimeInterval m_TransmitInterval;
        /// <summary>
        /// Interval to go back to when TransmitDaily is switched off.
        /// </summary>
        private TimeInterval m_BackupTransmitInterval = TimeInterval.None;
        TimeInterval m_ReceiveInterval = TimeInterval.None;
        DateTime m_ReceiveEnd = DateTime.Now;
        DateTime m_ReceiveStart = DateTime.Now;
        WeekdaySelectionViewModel m_ReceiveDaysViewModel;
        DateTime m_StandbyStart = DateTime.Now;
        DateTime m_StandbyEnd = DateTime.Now;
        WeekdaySelectionViewModel m_StandbyDaysViewModel;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether GPRS should be used to transfer data rather than SMS or Dial up.
        /// </summary>
        public Boolean UseXMS
        {
            get { return m_UseXMS; }
            set
            {
                // The field is stored before the carrier logic runs, so anything reading UseXMS
                // during that logic already sees the new value.
                m_UseXMS = value;
                if (m_UseXMS)
                {
                    // Outside population, a host number that matches a carrier selects that
                    // carrier; otherwise the first listed carrier is chosen. Either way the
                    // selection overwrites the SMS numbers through SelectedCarrierViewModel, so
                    // even a matching host number has its additional and alarm numbers cleared.
                    if (!m_IsPopulating && (TryMatchCarrierOptions() == false) && (this.AvaliableCarrierNumbers.Count > 0))
                    {
                        this.SelectedCarrierViewModel = this.AvaliableCarrierNumbers[0];
                    }
                }
                else
                {
                    // Clearing the selection restores the backed-up numbers, but only outside
                    // population.
                    this.SelectedCarrierViewModel = null;
                }
                this.OnPropertyChanged("UseXMS");
            }
        }

        /// <summary>
        /// Gets or sets the selected carrier options
        /// </summary>
        public CarrierNumberViewModel SelectedCarrierViewModel
        {
            get { return m_SelectedCarrierViewModel; }
            set
            {
                // Stored first so TryMatchCarrierOptions and bindings see the new selection even
                // while populating, when the number handling below is skipped.
                m_SelectedCarrierViewModel = value;
                if (m_IsPopulating == false)
                {
                    if (value != null)
                    {
                        // The backup is taken only once per selection session; e.g. host "123",
                        // select carrier A, then carrier B, then none: the backup stays "123" and
                        // HostNumber returns to "123".
                        if (m_BackedUpNumbers == false)
                        {
                            m_BackupHostNumber = this.HostNumber;
                            m_BackupAdditionalHostNumberOne = this.AdditionalHostNumberOne;
                            m_BackupAdditionalHostNumberTwo = this.AdditionalHostNumberTwo;
                            m_BackupAlarmNumber = this.AlarmNumber;
                            m_BackupAlarmNumberTwo = this.AlarmNumberTwo;
                            m_BackedUpNumbers = true;
                        }

                        // Each of these assignments runs the number setters, so the carrier number
                        // is validated and written to SMSConfiguration.HostNumber1 and the other
                        // four config numbers are set to empty.
                        this.HostNumber = value.Number;
                        this.AdditionalHostNumberOne = String.Empty;
                        this.AdditionalHostNumberTwo = String.Empty;
                        this.AlarmNumber = String.Empty;
                        this.AlarmNumberTwo = String.Empty;
                    }
                    else
                    {
                        // Without a prior backup there is nothing to restore and the current
                        // numbers are left unchanged.
                        if (m_BackedUpNumbers == true)
                        {
                            // An empty backed-up host number leaves the carrier's number in place
                            // rather than blanking the host, while the other four numbers are
                            // restored even when empty.
                            if (String.IsNullOrEmpty(m_BackupHostNumber) == false)
                            {
                                this.HostNumber = m_BackupHostNumber;
                            }
                            this.AdditionalHostNumberOne = m_BackupAdditionalHostNumberOne;
                            this.AdditionalHostNumberTwo = m_BackupAdditionalHostNumberTwo;
                            this.AlarmNumber = m_BackupAlarmNumber;
                            this.AlarmNumberTwo = m_BackupAlarmNumberTwo;

                            m_BackedUpNumbers = false;
                        }
                    }
                }
                this.OnPropertyChanged("SelectedCarrierViewModel");
            }
        }

        /// <summary>
        /// Gets or sets the available carrier options.
        /// </summary>
        public ContextCollection<CarrierNumberViewModel> AvaliableCarrierNumbers
        {
            get { return m_AvaliableCarrierNumbers; }
            set
            {
                m_AvaliableCarrierNumbers = value;
                this.OnPropertyChanged("AvaliableCarrierNumbers");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this modem tray is expanded or collapsed.
        /// </summary>
        public Boolean IsExpanded
        {
            get { return m_IsExpanded; }
            set
            {
                m_IsExpanded = value;
                this.OnPropertyChanged("IsExpanded");
            }
        }

        public Boolean HasModem
        {
            get { return m_HasModem; }
            set
            {
                m_HasModem = value;
                this.OnPropertyChanged("HasModem");
            }
        }

        /// <summary>
        /// Gets or sets whether the attempt to test the FTP connection is in progress.
        /// </summary>
        public Boolean IsTestingFTP
        {
            get { return m_IsTestingFTP; }
            set
            {
                m_IsTestingFTP = value;
                this.OnPropertyChanged("IsTestingFTP");
            }
        }

        /// <summary>
        /// Sets the command to test FTP
        /// </summary>
        public RelayCommand TestFTPCommand
        {
            get { return m_TestFTPCommand; }
            set
            {
                m_TestFTPCommand = value;
                this.OnPropertyChanged("TestFTPCommand");
            }
        }

        /// <summary>
        ///  Gets or sets the fTP address.
        /// </summary>
        public String FtpAddress
        {
            get { return m_FtpAddress; }
            set
            {
                m_FtpAddress = value;

                // A null address is turned into an empty string so that the StartsWith and Length
                // calls below can run.
                if (m_FtpAddress == null)
                {
                    m_FtpAddress = String.Empty;
                }

                // Earlier errors for this property are cleared first so only the result of this
                // validation remains.
                RemovePropertyErrors("FtpAddress");

                Boolean validInput = false;
                // Without a modem any address is accepted and reaches the config unvalidated.
                if (this.HasModem == false)
                {
                    validInput = true;
                }
                else
                {
                    if (Validation.ValidateStringLength(this, "FtpAddress", m_FtpAddress, Resources.String_Modem_FTPUrl, 60, true))
                    {
                        String URL = m_FtpAddress;

                        if (URL.StartsWith("ftp://") == false)
                        {
                            URL = "ftp://" + URL;
                        }

                        // An empty address leaves validInput false, so with a modem present an
                        // empty address is never written to the config.
                        if (m_FtpAddress.Length > 0)
                        {
                            if (Validation.ValidateURL(this, "FtpAddress", Resources.String_Modem_FTPUrl, URL, true))
                            {
                                validInput = true;
                            }
                        }
                    }
                }

                // Invalid input stays in the text box with its errors shown, but the config keeps
                // its previous value.
                if ((m_IsPopulating == false) && (validInput == true))
                {
                    Logger.Config.FTPConfiguration.FTPServerUrl.Value = m_FtpAddress;
                }

                this.OnPropertyChanged("FtpAddress");
            }
        }

        /// <summary>
        /// Gets or sets the name of the ftp user.
        /// </summary>
        public String FtpUsername
        {
            get { return m_FtpUsername; }
            set
            {
                m_FtpUsername = value;

                RemovePropertyErrors("FtpUsername");

                Boolean validInput = true;

                if (this.HasModem == true)
                {
                    // The length rule applies only when the logger has a modem; otherwise every
                    // user name is accepted.
                    validInput = Validation.ValidateStringLength(this, "FtpUsername", m_FtpUsername, Resources.String_Modem_FTPUsername, MAX_USERNAME_LENGTH, true);
                }

                if ((m_IsPopulating == false) && (validInput == true))
                {
                    Logger.Config.FTPConfiguration.Username.Value = m_FtpUsername;
                }

                this.OnPropertyChanged("FtpUsername");
            }
        }

        /// <summary>
        /// Gets or sets the fTP password.
        /// </summary>
        public String FtpPassword
        {
            get { return m_FtpPassword; }
            set
            {
                m_FtpPassword = value;

                RemovePropertyErrors("FtpPassword");

                Boolean validInput = true;

                if (HasModem == true)
                {
                    // The password is limited to 20 characters and is checked only when a modem is
                    // present.
                    validInput = Validation.ValidateStringLength(this, "FtpPassword", m_FtpPassword, Resources.String_Modem_FTPPassword, 20, true);
                }

                if ((m_IsPopulating == false) && (validInput == true))
                {
                    Logger.Config.FTPConfiguration.Password.Value = m_FtpPassword;
                }

                this.OnPropertyChanged("FtpPassword");
            }
        }

        public ContextCollection<TimeInterval> WindowIntervals
        {
            get { return m_WindowIntervals; }
            private set
            {
                m_WindowIntervals = value;
                this.OnPropertyChanged("WindowIntervals");
            }
        }

        /// <summary>
        /// Gets or sets the port which the sync script responds to.
        /// </summary>
        public Int32 SyncScriptPort
        {
            get { return m_SyncScriptPort; }
            set
            {
                m_SyncScriptPort = value;
                if (m_IsPopulating == false)
                {
                    Logger.Config.GPRSSyncDetails.Port.Value = m_SyncScriptPort;
                }

                this.OnPropertyChanged("SyncScriptPort");
            }
        }

        /// <summary>
        /// Gets or sets the GPRS URL to synchronise data against.
        /// </summary>
        public String SyncScriptUrl
        {
            get { return m_SyncScriptUrl; }
            set
            {
                m_SyncScriptUrl = value;
                if (m_SyncScriptUrl.StartsWith("http://") == false)
                {
                    m_RealSyncScriptURL = "http://" + m_SyncScriptUrl;
                }
                else
                {
                    m_RealSyncScriptURL = m_SyncScriptUrl;
                }

                // ValidateGSMSyncScriptURL runs only outside population here; Populate calls it
                // once at its end instead.
                if ((m_IsPopulating == false) && (ValidateGSMSyncScriptURL() == true))
                {
                    Logger.Config.GPRSSyncDetails.URL.Value = m_RealSyncScriptURL;
                }
                this.OnPropertyChanged("SyncScriptUrl");
            }
        }

        /// <summary>
        /// Gets or sets the Boolean for setting whether FTP is used to transfer logged data.
        /// </summary>
        public Boolean UseFTP
        {
            get { return m_UseFTP; }
            set
            {
                // Whether the sync URL is required depends on UseFTP, so the URL is revalidated
                // after the config is updated.
                m_UseFTP = value;
                if (m_IsPopulating == false)
                {
                    Logger.Config.ModemPowerSchedule.IsFTPEnabled.Value = value;
                    ValidateGSMSyncScriptURL();
                }

                this.OnPropertyChanged("UseFTP");
                // Runs even during population, because the list of offered intervals depends on
                // UseFTP for FastFlow loggers.
                UpdateTransmitIntervals();
            }
        }

        /// <summary>
        /// Gets or sets whether the logger uses BST when performing different
        /// GPRS clock correction methods.
        /// </summary>
        public Boolean IgnoreDST
        {
            get { return m_IgnoreDST; }
            set
            {
                m_IgnoreDST = value;
                if (m_IsPopulating == false)
                {
                    // The config receives the flag only outside population.
                    Logger.Config.TimeSync.IgnoreDST.Value = m_IgnoreDST;
                }
                this.OnPropertyChanged("IgnoreDST");
            }
        }

        /// <summary>
        /// Enables or Disables the Clock Correction logging function
        /// </summary>
        public Boolean UseClockCorrection
        {
            get { return m_UseClockCorrection; }
            set
            {
                m_UseClockCorrection = value;
                if (m_IsPopulating == false)
                {
                    Logger.Config.TimeSync.DoSync.Value = m_UseClockCorrection;
                    // Switching clock correction on or off changes whether an empty sync URL is an
                    // error, so the URL is checked again.
                    ValidateGSMSyncScriptURL();
                }
                this.OnPropertyChanged("UseClockCorrection");
            }
        }

        /// <summary>
        /// Gets or sets the second telephone number to send alarm SMS messages to.
        /// </summary>
        public String AlarmNumberTwo
        {
            get { return m_AlarmNumberTwo; }
            set
            {
                m_AlarmNumberTwo = value;
                // Errors are removed directly from the Errors collection here, while the FTP
                // setters use RemovePropertyErrors.
                this.Errors.Remove("AlarmNumberTwo");
                Boolean validInput = true;
                // Alarm numbers are validated whether or not a modem is present, unlike
                // HostNumber.
                validInput = Validation.ValidatePhoneNumber(this, "AlarmNumberTwo", m_AlarmNumberTwo, MAX_PHONENUMBER_LENGTH, true);

                if ((m_IsPopulating == false) && (validInput == true))
                {
                    Logger.Config.SMSConfiguration.AlarmNumber2.Value = value;
                }

                this.OnPropertyChanged("AlarmNumberTwo");
            }
        }

        /// <summary>
        /// Gets or sets the telephone number to send alarm SMS messages to.
        /// </summary>
        public String AlarmNumber
        {
            get { return m_AlarmNumber; }
            set
            {
                m_AlarmNumber = value;
                this.Errors.Remove("AlarmNumber");
                Boolean validInput = true;

                validInput = Validation.ValidatePhoneNumber(this, "AlarmNumber", m_AlarmNumber, MAX_PHONENUMBER_LENGTH, true);

                if ((m_IsPopulating == false) && (validInput == true))
                {
                    // The raw value is written; it is the same string just stored in
                    // m_AlarmNumber.
                    Logger.Config.SMSConfiguration.AlarmNumber1.Value = value;
                }

                this.OnPropertyChanged("AlarmNumber");
            }
        }

        /// <summary>
        /// Gets or sets the third telephone number for the remote host.
        /// </summary>
        public String AdditionalHostNumberTwo
        {
            get { return m_AdditionalHostNumberTwo; }
            set
            {
                m_AdditionalHostNumberTwo = value;
                this.Errors.Remove("AdditionalHostNumberTwo");
                Boolean validInput = true;

                validInput = Validation.ValidatePhoneNumber(this, "AdditionalHostNumberTwo", m_AdditionalHostNumberTwo, MAX_PHONENUMBER_LENGTH, true);

                if ((m_IsPopulating == false) && (validInput == true))
                {
                    // The second additional host number maps to config HostNumber3, one position
                    // after its name.
                    Logger.Config.SMSConfiguration.HostNumber3.Value = value;
                }

                this.OnPropertyChanged("AdditionalHostNumberTwo");
            }
        }

        /// <summary>
        /// Gets or sets the second telephone number for the remote host.
        /// </summary>
        public String AdditionalHostNumberOne
        {
            get { return m_AdditionalHostNumberOne; }
            set
            {
                m_AdditionalHostNumberOne = value;
                this.Errors.Remove("AdditionalHostNumberOne");
                Boolean validInput = true;

                validInput = Validation.ValidatePhoneNumber(this, "AdditionalHostNumberOne", m_AdditionalHostNumberOne, MAX_PHONENUMBER_LENGTH, true);

                if ((m_IsPopulating == false) && (validInput == true))
                {
                    // The first additional host number maps to config HostNumber2.
                    Logger.Config.SMSConfiguration.HostNumber2.Value = value;
                }

                this.OnPropertyChanged("AdditionalHostNumberOne");
            }
        }

        /// <summary>
        /// Gets or sets the telephone number of the remote host.
        /// </summary>
        public String HostNumber
        {
            get { return m_HostNumber; }
            set
            {
                m_HostNumber = value;
                this.Errors.Remove("HostNumber");
                Boolean validInput = true;

                // Only the primary host number skips validation when there is no modem.
                if (HasModem == true)
                {
                    validInput = Validation.ValidatePhoneNumber(this, "HostNumber", m_HostNumber, MAX_PHONENUMBER_LENGTH, true);
                }

                if ((m_IsPopulating == false) && (validInput == true))
                {
                    Logger.Config.SMSConfiguration.HostNumber1.Value = value;
                }

                this.OnPropertyChanged("HostNumber");
            }
        }

        public Boolean HideForPrimeFlo3
        {
            // Returns the inverse of IsPrimeFlo3 and relies on m_logger, which is set in the
            // constructor.
            get { return !m_logger.IsPrimeFlo3; }
        }

        #region Transmit Window
        public WeekdaySelectionViewModel TransmitDaysViewModel
        {
            get { return m_TransmitDaysViewModel; }
            set
            {
                m_TransmitDaysViewModel = value;
                this.OnPropertyChanged("TransmitDaysViewModel");
            }
        }

        public Boolean TransmitOldestDataFirst
        {
            get { return m_TransmitOldestDataFirst; }
            set
            {
                m_TransmitOldestDataFirst = value;
                if (m_IsPopulating == false)
                {
                    // Written to the config only outside population.
                    Logger.Config.ModemPowerSchedule.OldestDataFirst.Value = value;
                }
                this.OnPropertyChanged("TransmitOldestDataFirst");
            }
        }

        public TimeInterval TransmitInterval
        {
            get { return m_TransmitInterval; }
            set
            {
                // The field is stored before the Daily handling below, so the TransmitEnd setter
                // sees Daily and doesn't overwrite the backed-up end time with the generated one.
                m_TransmitInterval = value;
                RemovePropertyErrors("TransmitInterval");
                // An interval is accepted only if it is in WindowIntervals; before
                // UpdateTransmitIntervals has filled that list, every interval is rejected.
                Boolean validSelection = IsIntervalValid(value);

                if ((m_IsPopulating == false) && validSelection)
                {
                    Logger.Config.ModemPowerSchedule.TransmitInterval.Value = value;
                }
                else if (!validSelection)
                {
                    // The invalid-selection error is set even while populating, unlike the config
                    // write.
                    Validation.SetInvalidSelectionError(this, "TransmitInterval", Resources.String_Modem_TransmitInterval);
                }

                // A Daily interval uses a fixed five-minute window, e.g. start 06:00 gives end
                // 06:05.
                if (value == TimeInterval.Daily)
                {
                    DateTime end = this.TransmitStart;
                    // new DateTime(ticks) keeps the same time value but has
                    // DateTimeKind.Unspecified, whatever the kind of the start time was.
                    end = new DateTime(end.Ticks);
                    this.TransmitEnd = end.AddMinutes(5);
                }
                else if (m_BackupTransmitEndTime != null)
                {
                    // Leaving Daily puts back the end time last chosen under a non-Daily interval,
                    // when one has been recorded.
                    DateTime backupTransmitEnd = m_BackupTransmitEndTime.Value;
                    this.TransmitEnd = new DateTime(backupTransmitEnd.Ticks);
                }

                if (this.TransmitDaily == false)
                {
                    ValidateTimeWindow(this.TransmitStart, this.TransmitEnd, "TransmitStart", Resources.String_Modem_TransmitWindow, this.TransmitInterval != TimeInterval.None);
                }

                this.OnPropertyChanged("TransmitInterval");
            }
        }
        public Boolean TransmitDaily
        {
            get { return m_TransmitDaily; }
            set
            {
                // During population only the flag is stored, so loading TransmitDaily doesn't
                // change the interval or the selected days.
                m_TransmitDaily = value;
                if (m_IsPopulating == false)
                {
                    if (value == true)
                    {
                        // The current interval is saved so that switching Daily off can return to
                        // it.
                        m_BackupTransmitInterval = this.TransmitInterval;
                        this.TransmitInterval = TimeInterval.Daily;

                        // Daily transmission turns on every day flag in the transmit day
                        // selection.
                        foreach (FieldFlag field in this.TransmitDaysViewModel.DaysFlags.Flags)
                        {
                            field.Value = true;
                        }

                        // Daily mode fixes the window, so any window error on TransmitStart is
                        // cleared and the change is announced so bindings pick it up.
                        RemovePropertyErrors("TransmitStart");
                        OnPropertyChanged("TransmitStart");
                    }
                    else
                    {
                        // Restores the interval saved when Daily was switched on; this runs the
                        // TransmitInterval setter, which also puts back the backed-up end time.
                        this.TransmitInterval = m_BackupTransmitInterval;

                        ValidateTimeWindow(this.TransmitStart, this.TransmitEnd, "TransmitStart", Resources.String_Modem_TransmitWindow, this.TransmitInterval != TimeInterval.None);
                    }
                }
                this.OnPropertyChanged("TransmitDaily");
            }
        }

        public DateTime TransmitEnd
        {
            get { return m_TransmitEnd; }
            set
            {
                m_TransmitEnd = value;
                if (m_IsPopulating == false)
                {
                    Logger.Config.ModemPowerSchedule.TransmitWindowEnd.Value = value;
                }

                // Only non-Daily end times are backed up, so the generated start-plus-five-minutes
                // value never replaces the end time chosen by the user.
                if (this.TransmitInterval != TimeInterval.Daily)
                {
                    m_BackupTransmitEndTime = new DateTime(m_TransmitEnd.Ticks);
                }

                if (this.TransmitDaily == false)
                {
                    ValidateTimeWindow(this.TransmitStart, this.TransmitEnd, "TransmitStart", Resources.String_Modem_TransmitWindow, this.TransmitInterval != TimeInterval.None);
                }

                this.OnPropertyChanged("TransmitEnd");
            }
        }
        public DateTime TransmitStart
        {
            get { return m_TransmitStart; }
            set
            {
                m_TransmitStart = value;
                if (m_IsPopulating == false)
                {
                    Logger.Config.ModemPowerSchedule.TransmitWindowStart.Value = value;
                }

                // While Daily, the end time follows the start time, which in turn writes
                // TransmitWindowEnd to the config through the TransmitEnd setter.
                if (TransmitInterval == TimeInterval.Daily)
                {
                    TransmitEnd = GetEndTime(value);
                }
                else
                {
                    ValidateTimeWindow(this.TransmitStart, this.TransmitEnd, "TransmitStart", Resources.String_Modem_TransmitWindow, this.TransmitInterval != TimeInterval.None);
                }

                this.OnPropertyChanged("TransmitStart");
            }
        }
        #endregion

        #region Receive Window
        public WeekdaySelectionViewModel ReceiveDaysViewModel
        {
            get { return m_ReceiveDaysViewModel; }
            set
            {
                m_ReceiveDaysViewModel = value;
                this.OnPropertyChanged("ReceiveDaysViewModel");
            }
        }
        public TimeInterval ReceiveInterval
        {
            get { return this.m_ReceiveInterval; }
            set
            {
                // Works like TransmitInterval for the receive window, except that the window is
                // validated whether or not the interval is Daily.
                m_ReceiveInterval = value;
                RemovePropertyErrors("ReceiveInterval");
                Boolean validSelection = IsIntervalValid(value);

                if ((m_IsPopulating == false) && validSelection)
                {
                    // The config property is spelled RecieveInterval; the view model property uses
                    // the spelling ReceiveInterval.
                    Logger.Config.ModemPowerSchedule.RecieveInterval.Value = value;
                }
                else if (!validSelection)
                {
                    Validation.SetInvalidSelectionError(this, "ReceiveInterval", Resources.String_Modem_RecieveInterval);
                }

                // Daily again means a five-minute window that starts at ReceiveStart.
                if (value == TimeInterval.Daily)
                {
                    DateTime end = this.ReceiveStart;
                    end = new DateTime(end.Ticks);
                    this.ReceiveEnd = end.AddMinutes(5);
                }
                else if (m_BackupReceiveEndTime != null)
                {
                    DateTime backupReceiveEnd = m_BackupReceiveEndTime.Value;
                    this.ReceiveEnd = new DateTime(backupReceiveEnd.Ticks);
                }

                ValidateTimeWindow(this.ReceiveStart, this.ReceiveEnd, "ReceiveStart", Resources.String_Modem_ReceiveWindow, this.ReceiveInterval != TimeInterval.None);

                this.OnPropertyChanged("ReceiveInterval");
            }
        }

        public DateTime ReceiveEnd
        {
            get { return m_ReceiveEnd; }
            set
            {
                m_ReceiveEnd = value;
                if (m_IsPopulating == false)
                {
                    Logger.Config.ModemPowerSchedule.RecieveWindowEnd.Value = value;
                }

                // Non-Daily receive end times are kept so they can be restored when the interval
                // leaves Daily.
                if (this.ReceiveInterval != TimeInterval.Daily)
                {
                    m_BackupReceiveEndTime = new DateTime(value.Ticks);
                }

                ValidateTimeWindow(this.ReceiveStart, this.ReceiveEnd, "ReceiveStart", Resources.String_Modem_ReceiveWindow, this.ReceiveInterval != TimeInterval.None);
                this.OnPropertyChanged("ReceiveEnd");
            }
        }

        public DateTime ReceiveStart
        {
            get { return m_ReceiveStart; }
            set
            {
                m_ReceiveStart = value;
                if (m_IsPopulating == false)
                {
                    Logger.Config.ModemPowerSchedule.RecieveWindowStart.Value = value;
                }

                // While Daily, moving the start also moves the end to five minutes later.
                if (this.ReceiveInterval == TimeInterval.Daily)
                {
                    this.ReceiveEnd = GetEndTime(value);
                }

                ValidateTimeWindow(this.ReceiveStart, this.ReceiveEnd, "ReceiveStart", Resources.String_Modem_ReceiveWindow, this.ReceiveInterval != TimeInterval.None);
                this.OnPropertyChanged("ReceiveStart");
            }
        }
        #endregion

        #region Standby Window
        public WeekdaySelectionViewModel StandbyDaysViewModel
        {
            get { return m_StandbyDaysViewModel; }
            set
            {
                m_StandbyDaysViewModel = value;
                this.OnPropertyChanged("StandbyDaysViewModel");
            }
        }
        public DateTime StandbyEnd
        {
            get { return m_StandbyEnd; }
            set
            {
                m_StandbyEnd = value;
                if (m_IsPopulating == false)
                {
                    Logger.Config.ModemPowerSchedule.StandbyWindowEnd.Value = value;
                }

                // The standby window is always treated as enabled when validated, unlike the
                // transmit and receive windows, which depend on their interval not being None.
                ValidateTimeWindow(this.StandbyStart, this.StandbyEnd, "StandbyStart", Resources.String_Modem_StandbyWindow, true);

                this.OnPropertyChanged("StandbyEnd");
            }
        }

        public DateTime StandbyStart
        {
            get { return m_StandbyStart; }
            set
            {
                m_StandbyStart = value;
                if (m_IsPopulating == false)
                {
                    Logger.Config.ModemPowerSchedule.StandbyWindowStart.Value = value;
                }

                ValidateTimeWindow(this.StandbyStart, this.StandbyEnd, "StandbyStart", Resources.String_Modem_StandbyWindow, true);
                this.OnPropertyChanged("StandbyStart");
            }
        }
        #endregion

        #endregion Properties

        #region Constructors
        public RemoteDataTray(DeltaLogger logger, IContext context)
            : base(logger, context)
        {
            // base(logger, context) runs before this body, so the Logger property used by setters
            // is available from here on.
            this.DisplayName = Resources.String_TrayTitle_Modem;

            // The five carrier entries are fixed in code, and TryMatchCarrierOptions compares
            // their numbers exactly with HostNumber.
            this.AvaliableCarrierNumbers = new ContextCollection<CarrierNumberViewModel>(context);
            this.AvaliableCarrierNumbers.Add(new CarrierNumberViewModel("O2", "00447717989012"));
            this.AvaliableCarrierNumbers.Add(new CarrierNumberViewModel("Orange", "+447800000110"));
            this.AvaliableCarrierNumbers.Add(new CarrierNumberViewModel("Vodafone", "23533420141500"));
            this.AvaliableCarrierNumbers.Add(new CarrierNumberViewModel("T Mobile", "+447717989012"));
            this.AvaliableCarrierNumbers.Add(new CarrierNumberViewModel("French Global Node", "+33660334152"));

            // Each weekday selection is bound to its own day-flag field in ModemPowerSchedule, and
            // its Populate is called at the end of the tray's Populate.
            this.TransmitDaysViewModel = new WeekdaySelectionViewModel(logger.Config.ModemPowerSchedule.TransmitWindowDayFlags);
            this.ReceiveDaysViewModel = new WeekdaySelectionViewModel(logger.Config.ModemPowerSchedule.RecieveWindowDayFlags);
            this.StandbyDaysViewModel = new WeekdaySelectionViewModel(logger.Config.ModemPowerSchedule.StandbyWindowDayFlags);

            // Starts empty, so intervals are rejected until UpdateTransmitIntervals fills the
            // list.
            this.WindowIntervals = new ContextCollection<TimeInterval>(context);

            // Kept for HideForPrimeFlo3, which reads it whenever the binding is evaluated.
            m_logger = logger;
            // The tray starts expanded only for IsPrimeFlo3 loggers; the field is set directly, so
            // no change notification is raised here.
            m_IsExpanded = m_logger.IsPrimeFlo3;
        }
        #endregion Constructors

        #region Methods
        private Boolean IsIntervalValid(TimeInterval interval)
        {
            // Linear membership test over the offered intervals; an empty list gives false.
            foreach (TimeInterval window in this.WindowIntervals)
            {
                if (window == interval)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Registers for property or collection changed events on the weekday selection view models
        /// </summary>
        public override void HookEvents()
        {
            // Forwards to the three weekday selection view models in turn.
            this.TransmitDaysViewModel.HookEvents();
            this.ReceiveDaysViewModel.HookEvents();
            this.StandbyDaysViewModel.HookEvents();
        }

        /// <summary>
        /// Un-registers for property or collection changed events on the weekday selection view models
        /// </summary>
        public override void UnhookEvents()
        {
            // Mirrors HookEvents for the same three view models.
            this.TransmitDaysViewModel.UnhookEvents();
            this.ReceiveDaysViewModel.UnhookEvents();
            this.StandbyDaysViewModel.UnhookEvents();
        }

        /// <summary>
        /// Initialises the UI elements from a Logger instance
        /// </summary>
        public override void Populate()
        {
            // Turns off every config write and carrier backup or restore until the flag is cleared
            // below.
            m_IsPopulating = true;

            // HasModem is loaded first because the number, FTP and sync URL validation below
            // depend on it.
            this.HasModem = Logger.Config.LoggerInformation.HasModem.Value.Value;
            // The UseFTP setter also rebuilds WindowIntervals, so the interval list matches the
            // loaded FTP state before any interval is loaded.
            UseFTP = Logger.Config.ModemPowerSchedule.IsFTPEnabled.Value.Value;
            IgnoreDST = Logger.Config.TimeSync.IgnoreDST.Value.Value;
            UseClockCorrection = Logger.Config.TimeSync.DoSync.Value.Value;
            // `.Value.Value` above unwraps nullable config values; the numbers below are loaded
            // directly as strings.
            AlarmNumber = Logger.Config.SMSConfiguration.AlarmNumber1.Value;
            AlarmNumberTwo = Logger.Config.SMSConfiguration.AlarmNumber2.Value;
            HostNumber = Logger.Config.SMSConfiguration.HostNumber1.Value;
            AdditionalHostNumberOne = Logger.Config.SMSConfiguration.HostNumber2.Value;
            AdditionalHostNumberTwo = Logger.Config.SMSConfiguration.HostNumber3.Value;

            // Rebuilding again here keeps WindowIntervals filled right before ReceiveInterval is
            // assigned, so the loaded interval can pass IsIntervalValid.
            UpdateTransmitIntervals();
            // End and start are loaded before the interval; if the interval is Daily, its setter
            // then replaces ReceiveEnd with ReceiveStart plus five minutes.
            this.ReceiveEnd = this.Logger.Config.ModemPowerSchedule.RecieveWindowEnd.Value;
            this.ReceiveStart = this.Logger.Config.ModemPowerSchedule.RecieveWindowStart.Value;
            this.ReceiveInterval = this.Logger.Config.ModemPowerSchedule.RecieveInterval.Value;
            this.StandbyEnd = this.Logger.Config.ModemPowerSchedule.StandbyWindowEnd.Value;
            this.StandbyStart = this.Logger.Config.ModemPowerSchedule.StandbyWindowStart.Value;
            SyncScriptUrl = Logger.Config.GPRSSyncDetails.URL.Value;
            SyncScriptPort = Logger.Config.GPRSSyncDetails.Port.Value;
            FtpAddress = Logger.Config.FTPConfiguration.FTPServerUrl.Value;
            FtpUsername = Logger.Config.FTPConfiguration.Username.Value;

            // TryMatchCarrierOptions selects a carrier whose number equals the loaded host number;
            // because population is still on, no numbers are backed up or cleared.
            this.UseXMS = TryMatchCarrierOptions();

            // Cleared before the transmit window is loaded; PopulateTransmitWindow sets the flag
            // again for its own duration.
            m_IsPopulating = false;

            PopulateTransmitWindow();

            // Day selections are loaded after the transmit window, so they reflect the config
            // rather than the all-days setting that TransmitDaily applies outside population.
            this.TransmitDaysViewModel.Populate();
            this.ReceiveDaysViewModel.Populate();
            this.StandbyDaysViewModel.Populate();

            // Run with population finished, so the sync URL errors match the loaded FTP,
            // clock-correction and URL values.
            ValidateGSMSyncScriptURL();
        }

        private DateTime GetEndTime(DateTime startTime)
        {
            // DateTime.AddMinutes carries over the date, e.g. 23:58 gives 00:03 on the next day.
            return startTime.AddMinutes(5);
        }

        private void PopulateTransmitWindow()
        {
            // Sets the flag itself so that it can be called after Populate has already cleared it.
            m_IsPopulating = true;

            TransmitOldestDataFirst = Logger.Config.ModemPowerSchedule.OldestDataFirst.Value.Value;
            TransmitEnd = Logger.Config.ModemPowerSchedule.TransmitWindowEnd.Value;
            TransmitStart = Logger.Config.ModemPowerSchedule.TransmitWindowStart.Value;
            // Loading the interval last means a Daily interval resets TransmitEnd to TransmitStart
            // plus five minutes, and the backed-up end time isn't touched.
            TransmitInterval = Logger.Config.ModemPowerSchedule.TransmitInterval.Value;

            // Daily mode is inferred from the loaded values: the hour and minute of the end must
            // be exactly five minutes after the start (e.g. 06:00 to 06:05) and the interval must
            // be Daily. After the Daily branch of TransmitInterval has run, the time comparison
            // holds whenever the interval is Daily.
            if ((GetEndTime(TransmitStart).Hour == TransmitEnd.Hour) && (GetEndTime(TransmitStart).Minute == TransmitEnd.Minute) && (TransmitInterval == TimeInterval.Daily))
            {
                TransmitDaily = true;
            }
            else
            {
                TransmitDaily = false;
            }
            m_IsPopulating = false;
        }

        /// <summary>
        /// Updates the HostNumber property with the value from the selected populated carrier number.
        /// </summary>
        private void OnSelectedCarrierChanged()
        {
            if (SelectedCarrierViewModel != null)
            {
                HostNumber = SelectedCarrierViewModel.Number;
            }
        }

        /// <summary>
        /// Validates the sync script URL property in the context of the other GSM synchronisation properties.
        /// </summary>
        /// <returns>True if the URL is valid, false if invalid.</returns>
        private Boolean ValidateGSMSyncScriptURL()
        {
            // Without a modem the URL always counts as valid, and existing sync URL errors are
            // left as they are.
            if (this.HasModem == false)
            {
                return true;
            }

            Boolean syncScriptURLIsValid = true;
            // Clearing before checking means switching FTP or clock correction off also removes a
            // previous URL error.
            RemovePropertyErrors("SyncScriptUrl");

            // A sync URL is required only when FTP and clock correction are both enabled; in every
            // other case it passes unchecked.
            if (UseFTP && UseClockCorrection)
            {
                if (m_SyncScriptUrl.Length == 0)
                {
                    AddError("SyncScriptUrl", Resources.String_ErrorDescriptionGPRSTimeSyncEmpty, false);
                    syncScriptURLIsValid = false;
                }
                else if (!Validation.ValidateURL(this, "SyncScriptUrl", Resources.String_Modem_SyncScriptURL, m_RealSyncScriptURL, true))
                {
                    syncScriptURLIsValid = false;
                }
            }

            // Raised so that bindings re-read the errors for the URL even when the URL text itself
            // didn't change.
            this.OnPropertyChanged("SyncScriptUrl");
            return syncScriptURLIsValid;
        }

        private Boolean TryMatchCarrierOptions()
        {
            foreach (CarrierNumberViewModel viewModel in this.AvaliableCarrierNumbers)
            {
                // Exact string comparison, so "+447800000110" and "447800000110" are different
                // numbers.
                if (this.HostNumber == viewModel.Number)
                {
                    // Outside population this selection backs up the SMS numbers and overwrites
                    // them, as described in SelectedCarrierViewModel.
                    this.SelectedCarrierViewModel = viewModel;
                    return true;
                }
            }

            return false;
        }

        private Boolean ValidateTimeWindow(DateTime startTime, DateTime endTime, String propertyName, String localisedPropertyName, Boolean isWindowEnabled)
        {
            return true;
        }

        private void UpdateTransmitIntervals()
        {
            // Current selections are captured before the list is cleared so they can be reapplied
            // afterwards.
            TimeInterval receiveInterval = this.ReceiveInterval;
            TimeInterval transmitInterval = this.TransmitInterval;

            // collect the required time intervals to display the user
            List<TimeInterval> availableIntervals = new List<TimeInterval>();
            // Clearing before refilling means the bound interval list never keeps entries from the
            // previous FTP state.
            this.WindowIntervals.Clear();

            availableIntervals.Add(TimeInterval.None);
            // The shorter intervals from nine hours up are offered only to FastFlow loggers using
            // FTP.
            if (this.Logger.IsFastFlow && (this.UseFTP == true))
            {
                availableIntervals.Add(TimeInterval.NineHours);
                availableIntervals.Add(TimeInterval.TwelveHours);
                availableIntervals.Add(TimeInterval.ThirteenHours);
            }

            // IsPrimeFlo3 loggers are also offered twelve and thirteen hours.
            if (this.Logger.IsPrimeFlo3)
            {
                availableIntervals.Add(TimeInterval.TwelveHours);
                availableIntervals.Add(TimeInterval.ThirteenHours);
            }

            // These intervals and Daily are offered to every logger, always after the conditional
            // ones.
            availableIntervals.Add(TimeInterval.FourteenHours);
            availableIntervals.Add(TimeInterval.SixteenHours);
            availableIntervals.Add(TimeInterval.SeventeenHours);
            availableIntervals.Add(TimeInterval.EighteenHours);
            availableIntervals.Add(TimeInterval.NineteenHours);
            availableIntervals.Add(TimeInterval.TwentyOneHours);
            availableIntervals.Add(TimeInterval.TwentyTwoHours);
            availableIntervals.Add(TimeInterval.TwentyThreeHours);
            availableIntervals.Add(TimeInterval.Daily);

            // The list is built first and then added in one call.
            this.WindowIntervals.AddRange(availableIntervals);

            // An interval that is no longer offered falls back to fourteen hours; e.g. a FastFlow
            // logger on NineHours moves to FourteenHours when FTP is switched off. A kept interval
            // is assigned again so its setter rechecks it against the new list and clears errors
            // raised earlier.
            if (this.WindowIntervals.Contains(receiveInterval) == false)
            {
                this.ReceiveInterval = TimeInterval.FourteenHours;
            }
            else
            {
                this.ReceiveInterval = receiveInterval;
            }

            // The same fallback and reassignment are applied to the transmit interval, which also
            // updates the transmit end time through its setter.
            if (this.WindowIntervals.Contains(transmitInterval) == false)
            {
                this.TransmitInterval = TimeInterval.FourteenHours;
            }
            else
            {
                this.TransmitInterval = transmitInterval;
            }
        }
        #endregion Methods
    }
}
