using System.Collections.Generic;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
	/// <summary>
	/// Represents a Error List of Errors containing id and text
	/// </summary>
	public class LoggerErrorListViewModel : Valmebex.MVVM.ViewModelBase
	{
		#region LoggerName

		private string m_LoggerName = string.Empty;
		/// <summary>
		/// Gets or sets the LoggerName
		/// </summary>
		public string LoggerName
		{
			get { return m_LoggerName; }
			set
			{
				m_LoggerName = value;
				OnPropertyChanged("LoggerName");
			}
		}

		#endregion

        #region Errors

        private ContextCollection<LoggerErrorViewModel> m_Errors;
        /// <summary>
		/// Gets or sets the Errors
		/// </summary>
		public ContextCollection<LoggerErrorViewModel> Errors
		{
            get { return m_Errors; }
			set
			{
                m_Errors = value;
				OnPropertyChanged("Errors");
			}
		}

        #endregion 

        /// <summary>
		/// Create list of settings with specific logger Errors
		/// </summary>
        public LoggerErrorListViewModel(IContext context, string loggerName, IEnumerable<EventReport> errors)
		{
            // The collection must exist before the loop below adds to it. It is created with the
            // context passed in.
            Errors = new ContextCollection<LoggerErrorViewModel>(context);
            LoggerName = loggerName;
            // Each EventReport becomes one LoggerErrorViewModel, in enumeration order. An empty
            // sequence leaves Errors empty. A null sequence throws here.
            foreach (EventReport err in errors)
            {
                Errors.Add(new LoggerErrorViewModel(err));
            }
		}
	}
}
