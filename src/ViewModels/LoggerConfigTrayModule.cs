/*
 * Abstract base for tray view models that display and edit one DeltaLogger. The constructor passes
 * the context to the tray base and stores the logger through its notifying setter, and IsTrayShown
 * is a plain bindable flag.
 */
using Valmebex.MVVM.Threading;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public abstract class LoggerConfigTrayModule : TrayModuleViewModelBase
    {
        #region Logger

        DeltaLogger m_Logger;
        /// <summary>
        /// Gets or sets the logger configuration object that is being displayed and configured.
        /// </summary>
        public DeltaLogger Logger
        {
            get { return m_Logger; }
            set
            {
                m_Logger = value;

                OnPropertyChanged("Logger");
            }
        }

        #endregion

        #region IsTrayShown

        bool m_IsTrayShown;
        public bool IsTrayShown
        {
            get { return m_IsTrayShown; }
            set
            {
                m_IsTrayShown = value;
                OnPropertyChanged(() => IsTrayShown);
            }
        }

        #endregion


        #region Constructor

        public LoggerConfigTrayModule(DeltaLogger logger, IContext context)
            : base(context)
        {
            // No null check is made here, but subclasses read Logger.Config in their setters and
            // Populate.
            this.Logger = logger;
        }

        #endregion
    }
}
