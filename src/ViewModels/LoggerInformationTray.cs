/*
 * Edits the identification and logging schedule of one DeltaLogger: site name, site ID, phone
 * number, notes and separate start and end date and time pickers, with model and serial number
 * shown read-only. Populate copies values out of Logger.Config while m_IsPopulating is set, so the
 * setters fill their fields without writing back. After that, each edit clears that property's
 * error, validates, and writes an accepted value straight into Logger.Config. Schedule errors are
 * all kept under the LoggingStartTime key. StartImmediatly switches the schedule to run from now
 * until LoggingControl.MAX_DATE and can restore the earlier schedule.
 */
using System;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Windows.Forms;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// Represents the Logger Information tray, which displays logger identification and logging start/stop action information.
    /// </summary>
    public class LoggerInformationTray : LoggerConfigTrayModule
    {
        #region Fields

        const int MAX_NAME_LENGTH = 30;
        const int MAX_SITEID_LENGTH = 15;
        const int MAX_PHONENUMBER_LENGTH = 30;
        const int MAX_NOTES_LENGTH = 110;

        /// <summary>
        /// True only inside Populate. While it is set, no setter writes to the config, and the
        /// phone and date setters also skip validation.
        /// </summary>
        bool m_IsPopulating;
        /// <summary>
        /// Instants saved when StartImmediatly is turned on, each combining a date picker's day
        /// with a time picker's time of day, so that turning it off can restore them.
        /// </summary>
        DateTime m_StartTimeBackup = DateTime.Now;
        DateTime m_EndTimeBackup = DateTime.Now;
        float m_Latitude;
        float m_Longitude;
        #endregion

        #region Properties

        #region Name

        private string m_Name = string.Empty;
        public string Name
        {
            get { return m_Name; }
            set
            {
                // Surrounding whitespace is removed, so both the field and the config hold the
                // trimmed text. A null value throws here.
                value = value.Trim();
                m_Name = value;

                bool hasNoErrors = true;

                // Remove current error
                Errors.Remove("Name");

                // Host App is responsible for programming all configurations prior to this.
                if (!m_IsPopulating & hasNoErrors)
                {
                    Logger.Config.SiteName = value;
                }
                OnPropertyChanged("Name");
            }
        }

        #endregion

        #region SiteID

        private string m_SiteID = string.Empty;
        public string SiteID
        {
            get { return m_SiteID; }
            set
            {
                // TrimEnd with an empty character array strips trailing whitespace only.
                m_SiteID = value.TrimEnd(new char[] { });

                // Remove current error
                Errors.Remove("SiteID");

                MaskedTextProvider provider;
                // ValidateSiteID is evaluated first, so it also runs during Populate and a loaded
                // ID that fails the mask still shows an error. The config is updated only outside
                // Populate.
                if (ValidateSiteID(out provider) && !m_IsPopulating)
                {
                    // With a mask, the provider's ToString() result is stored instead of the raw
                    // input. Without a mask the provider stays null and the trimmed text is
                    // stored.
                    if (provider != null)
                        Logger.Config.SiteID = provider.ToString();
                    else
                        Logger.Config.SiteID = m_SiteID;
                }

                OnPropertyChanged("SiteID");
            }
        }

        #endregion

        #region PhoneNumber

        private string m_PhoneNumber = string.Empty;
        public string PhoneNumber
        {
            get { return m_PhoneNumber; }
            set
            {
                m_PhoneNumber = value;

                // Remove current error
                Errors.Remove("PhoneNumber");

                // Because of short-circuit order, the phone validator is not called during
                // Populate. Outside Populate, a number that fails validation leaves the config
                // unchanged.
                if (!m_IsPopulating && Validation.ValidatePhoneNumber(this, "PhoneNumber", m_PhoneNumber, MAX_PHONENUMBER_LENGTH, false))
                { 
                    // Host App is responsible for programming all configurations prior to this.
                    Logger.Config.HostBlock.PhoneNumber.Value = value;
                }
                OnPropertyChanged("PhoneNumber");
            }
        }

        #endregion

        #region SerialNumber

        private string m_SerialNumber = string.Empty;
        public string SerialNumber
        {
            get { return m_SerialNumber; }
            // SerialNumber and LoggerModel are filled only by Populate and are read-only to the
            // view.
            private set
            {
                m_SerialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }

        #endregion

        #region LoggerModel

        private string m_LoggerModel = string.Empty;
        public string LoggerModel
        {
            get { return m_LoggerModel; }
            private set
            {
                m_LoggerModel = value;
                OnPropertyChanged("LoggerModel");
            }
        }

        #endregion

        #region LoggingStartTime

        private DateTime m_LoggingStartTime = DateTime.Now;

        public DateTime LoggingStartTime
        {
            get { return m_LoggingStartTime; }
            set
            {
                m_LoggingStartTime = value;
                // Each of the four date and time setters stores its field first, because
                // ValidateDates reads all four properties. The config receives the value only when
                // the whole period is valid, and the check is skipped during Populate.
                if (!m_IsPopulating && ValidateDates())
                    Logger.Config.LoggingControl.StartTime.Value = value;
                OnPropertyChanged("LoggingStartTime");
            }
        }


        #endregion

        #region LoggingStartDate

        private DateTime m_LoggingStartDate = DateTime.Now;

        /// <summary>
        /// Gets or sets the LoggingStartDate
        /// </summary>
        public DateTime LoggingStartDate
        {
            get { return m_LoggingStartDate; }
            set
            {
                m_LoggingStartDate = value;
                if (!m_IsPopulating && ValidateDates())
                    Logger.Config.LoggingControl.StartDate.Value = value;
                OnPropertyChanged("LoggingStartDate");
            }
        }

        #endregion

        #region LoggingEndDate

        private DateTime m_LoggingEndDate = DateTime.Now;
        /// <summary>
        /// Gets or sets the LoggingEndDate
        /// </summary>
        public DateTime LoggingEndDate
        {
            get { return m_LoggingEndDate; }
            set
            {
                m_LoggingEndDate = value;
                if (!m_IsPopulating && ValidateDates())
                    Logger.Config.LoggingControl.EndDate.Value = value;
                OnPropertyChanged("LoggingEndDate");
            }
        }

        #endregion

        #region LoggingEndTime

        private DateTime m_LoggingEndTime = DateTime.Now;
        /// <summary>
        /// Gets or sets the LoggingEndTime
        /// </summary>
        public DateTime LoggingEndTime
        {
            get { return m_LoggingEndTime; }
            set
            {
                m_LoggingEndTime = value;
                if (!m_IsPopulating && ValidateDates())
                    Logger.Config.LoggingControl.EndTime.Value = value;
                OnPropertyChanged("LoggingEndTime");
            }
        }
        #endregion

        #region SiteIDMask

        private string m_SiteIDMask = string.Empty;
        public string SiteIDMask
        {
            get { return m_SiteIDMask; }
            set
            {
                m_SiteIDMask = value;
                OnPropertyChanged("SiteIDMask");
            }
        }

        #endregion

        #region Notes

        private string m_Notes = string.Empty;
	    public string Notes
	    {
	        get { return m_Notes; }
	        set
	        {
                m_Notes = value;

                // Unlike the phone number, notes longer than MAX_NOTES_LENGTH are flagged even
                // while populating, because the length check runs before m_IsPopulating is tested.
                bool hasNoErrors = true;

                // Remove current error
                Errors.Remove("Notes");

                // Long detail check.
                if (!Validation.ValidateStringLength(this, "Notes", m_Notes, Resources.String_LoggerInformation_Notes, MAX_NOTES_LENGTH, true))
                    hasNoErrors = false;

                // Host App is responsible for programming all configurations prior to this.
                if (!m_IsPopulating & hasNoErrors)
                    Logger.Config.HostBlock.Notes.Value = m_Notes;
	            
                OnPropertyChanged("Notes");
	        }
	    }

	    #endregion

        #region StartImmediatly

        private bool m_StartImmediatly;
	    public bool StartImmediatly
	    {
	        get { return m_StartImmediatly; }
	        set
	        {
	            m_StartImmediatly = value;

	            if (value)
	            {
	                // Takes the day from the date picker and the time of day from the time picker.
	                // For example, a start date of day D at midnight with a start time of 09:30
	                // gives day D at 09:30.
	                m_StartTimeBackup = m_LoggingStartDate.Date.AddTicks(m_LoggingStartTime.TimeOfDay.Ticks);
	                m_EndTimeBackup = m_LoggingEndDate.Date.AddTicks(m_LoggingEndTime.TimeOfDay.Ticks);
	                hasBackupDates = true;
	                // End is moved to MAX_DATE before start becomes now. This way each setter's
	                // ValidateDates compares against an end already far ahead and does not flag a
	                // passing start-after-end state that would block the config write.
	                LoggingEndDate = LoggingControl.MAX_DATE;
	                LoggingEndTime = LoggingControl.MAX_DATE;
	                LoggingStartDate = DateTime.Now;
	                LoggingStartTime = DateTime.Now;
	            }
	            else if (hasBackupDates)
	            {
	                // Each pair receives the same saved instant, and validation uses only its date
	                // or time-of-day part. Start is restored first while end still holds MAX_DATE.
	                LoggingStartDate = new DateTime(m_StartTimeBackup.Ticks);
	                LoggingStartTime = new DateTime(m_StartTimeBackup.Ticks);
                    LoggingEndDate = new DateTime(m_EndTimeBackup.Ticks);
                    LoggingEndTime = new DateTime(m_EndTimeBackup.Ticks);
	            }
	            OnPropertyChanged("StartImmediatly");
	        }
	    }
        /// <summary>
        /// Stays false until the first switch-on, so turning StartImmediatly off before that leaves
        /// the schedule untouched.
        /// </summary>
        bool hasBackupDates = false;

        #endregion

        public DateTime MaxDate
        {
            get { return LoggingControl.MAX_DATE; }
        }

        #endregion

        #region Constructor

        public LoggerInformationTray(DeltaLogger logger, IContext context)
            : base(logger, context)
        {
            this.DisplayName = Resources.String_TrayTitle_LoggerInformation;
        }

        public override void HookEvents()
        {
        }
        public override void UnhookEvents()
        {

        }

        /// <summary>
        /// Loads every property from Logger.Config with m_IsPopulating raised and clears the flag
        /// at the end. If a read throws part-way, the flag stays set and later edits are not
        /// written to the config.
        /// </summary>
        public override void Populate()
        {
            m_IsPopulating = true;

            LoggerModel = Logger.Config.LoggerInformation.LoggerType.Value;
            SerialNumber = Logger.Config.LoggerInformation.SerialNumber.Value;
            PhoneNumber = Logger.Config.HostBlock.PhoneNumber.Value;
            Name = Logger.Config.Name.SiteName.Value;
            SiteID = Logger.Config.FTPFileDetails.SiteID.Value;
            Notes = Logger.Config.HostBlock.Notes.Value;

            LoggingEndDate = Logger.Config.LoggingControl.EndDate.Value;
            LoggingStartDate = Logger.Config.LoggingControl.StartDate.Value;
            LoggingEndTime = Logger.Config.LoggingControl.EndTime.Value;
            LoggingStartTime = Logger.Config.LoggingControl.StartTime.Value;

            m_IsPopulating = false;
        }

        /// <summary>
        /// Joins each date property's day with its time property's time of day and flags a start
        /// later than the end; equal instants pass. For example, day D 10:00 to day D 09:00 fails.
        /// All four properties are re-announced so bound pickers refresh together.
        /// </summary>
        private bool ValidateDates()
        {
            RemovePropertyErrors("LoggingStartTime");

            DateTime start = LoggingStartDate.Date.Add(LoggingStartTime.TimeOfDay);
            DateTime end = LoggingEndDate.Date.Add(LoggingEndTime.TimeOfDay);

            bool noErrors = true;
            if (start > end)
            {
                AddError("LoggingStartTime", Resources.String_ValidationError_LoggingPeriod, false);
                noErrors = false;
            }

            OnPropertyChanged("LoggingStartDate");
            OnPropertyChanged("LoggingEndDate");
            OnPropertyChanged("LoggingStartTime");
            OnPropertyChanged("LoggingEndTime");

            return noErrors;
        }

        private bool ValidateSiteID()
        {
            MaskedTextProvider provider;
            return ValidateSiteID(out provider);
        }

        /// <summary>
        /// Returns true when SiteIDMask is empty. Otherwise it builds a MaskedTextProvider ('*' as
        /// password character, prompt character not accepted as input) and adds SiteID. It fails if
        /// the string does not verify, required positions are unfilled, or SiteID is empty while
        /// the mask has editable positions; in that case an error naming the mask is stored under
        /// SiteID. The provider is returned either way.
        /// </summary>
        private bool ValidateSiteID(out MaskedTextProvider provider)
        {
            bool valid = true;
            provider = null;

            // Remove current error
            Errors.Remove("SiteID");

            if (!string.IsNullOrEmpty(SiteIDMask))
            {
                MaskedTextProvider maskedProvider = new MaskedTextProvider(SiteIDMask, '*', false);
                maskedProvider.Add(SiteID);

                // Hack around MaskMaskProvider objects not notifying that a non-required substitutable character is empty.
                bool isMissing = maskedProvider.EditPositionCount > 0 && string.IsNullOrEmpty(SiteID);

                if (!maskedProvider.VerifyString(SiteID) || !maskedProvider.MaskCompleted || isMissing)
                {
                    AddError("SiteID", string.Format(Resources.String_ValidationError_SiteIDMaskMismatch, SiteIDMask), false);
                    valid = false;
                }
                provider = maskedProvider;
            }

            OnPropertyChanged("SiteID");
            return valid;
        }

        #endregion
    }
}
