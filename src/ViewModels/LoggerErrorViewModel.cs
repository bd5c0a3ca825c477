using System;
using Valmebex.MVVM;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// Models a single Error Report from a logger.
    /// </summary>
    public class LoggerErrorViewModel : ViewModelSlim
    {
        #region ErrorText

        private string m_ErrorText = string.Empty;
        /// <summary>
        /// Gets or sets the ErrorText
        /// </summary>
        public string ErrorText
        {
            get { return m_ErrorText; }
            set
            {
                m_ErrorText = value;
                OnPropertyChanged("ErrorText");
            }
        }

        #endregion 

        #region Error Type Description

        private string m_ErrorTypeDescription = string.Empty;
        /// <summary>
        /// Gets or sets the ErrorTypeDescription
        /// </summary>
        public string ErrorTypeDescription
        {
            get { return m_ErrorTypeDescription; }
            set
            {
                m_ErrorTypeDescription = value;
                OnPropertyChanged("ErrorTypeDescription");
            }
        }

        #endregion

        #region TimeStamp

        /// <summary>
        /// This default only holds until the constructor overwrites it with the report's own time
        /// stamp.
        /// </summary>
        private DateTime m_TimeStamp = DateTime.Now;
        /// <summary>
        /// Gets or sets the Time Stamp of the Error
        /// </summary>
        public DateTime TimeStamp
        {
            get { return m_TimeStamp; }
            set
            {
                m_TimeStamp = value;
                OnPropertyChanged("TimeStamp");
            }
        }

        #endregion

        /// <summary>
		/// Create single error
		/// </summary>
        public LoggerErrorViewModel(EventReport error)
		{
            // The three values are copied once from the report, and the report is not observed
            // afterwards. A null error throws here.
            ErrorText = error.ReportText;
            // The description shown for the error type comes from the report's ErrorCategory.
            ErrorTypeDescription = error.ErrorCategory;
            TimeStamp = error.TimeStamp;
		}
    }
}
