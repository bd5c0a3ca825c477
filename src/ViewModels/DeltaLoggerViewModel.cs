/*
 * Builds the view model for one connected logger: a set of configuration trays plus separate
 * process, network-test and pump-flow view models, all built around the same logger and context.
 * The constructor creates each tray, hooks its events and adds most of them to Trays. Later calls
 * to Populate, UnhookEvents and dispose loop over that collection in insertion order. The view
 * model's own subscription to the logger's connection event is made only by HookEvents, which the
 * constructor does not call, so a caller must call it for Connected to follow later changes.
 */
using System;
using System.Windows;
using System.Linq.Expressions;

using Valmebex.Utilities;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;


namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class DeltaLoggerViewModel : ViewModelBase, IConfigModule
    {
        private DeltaLogger _Logger;
        private IContext _Context = null;

        /// <summary>
        /// Holds the trays that Populate, UnhookEvents and OnDispose walk. NetworkTestViewModel and
        /// EditPumpFlowRatesViewModel are not in it, so those loops never reach them.
        /// </summary>
        private ContextCollection<LoggerConfigTrayModule> m_Trays;
        public ContextCollection<LoggerConfigTrayModule> Trays
        {
            get { return m_Trays; }
            set { m_Trays = value; OnPropertyChanged("Trays"); }
        }

        private ChannelsConfigTray m_ChannelsConfigTray = null;
        private ReadbackViewModel m_ReadbackTray = null;
        private LoggerInformationTray m_LoggerInformationTray = null;
        private ConsoleTray m_ConsoleTray = null;
        private InstallationTray m_InstallationTray = null;
        private RemoteDataTray m_RemoteDataTray = null;
        GSMNetworkTestViewModel m_NetworkTestViewModel;
        public GSMNetworkTestViewModel NetworkTestViewModel
        {
            get { return m_NetworkTestViewModel; }
            set { m_NetworkTestViewModel = value; OnPropertyChanged(() => NetworkTestViewModel); }
        }

        private ControlOutputTray m_ControlOutputTray;
        public ControlOutputTray ControlOutputTray
        {
            get { return m_ControlOutputTray; }
            set { m_ControlOutputTray = value; OnPropertyChanged(() => ControlOutputTray); }
        }

        private RelayCommand m_CommandClose = null;

        private ProcessViewModel m_ProcessViewModel;
        private bool m_Connected = false;
        private bool m_IsSelected = false;
        private RelayCommand m_EditConfigCommand;
        private RelayCommand m_QuickReadbackCommand;

        public RelayCommand QuickReadbackCommand
        {
            get { return m_QuickReadbackCommand; }
            set { m_QuickReadbackCommand = value; OnPropertyChanged("QuickReadbackCommand"); }
        }
        public RelayCommand EditConfigCommand
        {
            get { return m_EditConfigCommand; }
            set { m_EditConfigCommand = value; OnPropertyChanged("EditConfigCommand"); }
        }

        public bool IsSelected
        {
            get { return m_IsSelected; }
            set { m_IsSelected = value; OnPropertyChanged("IsSelected"); }
        }
        public bool Connected
        {
            get { return m_Connected; }
            set { m_Connected = value; OnPropertyChanged("Connected"); }
        }
        public ProcessViewModel ProcessViewModel
        {
            get { return m_ProcessViewModel; }
            set { m_ProcessViewModel = value; OnPropertyChanged("ProcessViewModel"); }
        }

        public RelayCommand CommandClose
        {
            get { return m_CommandClose; }
            private set { m_CommandClose = value; OnPropertyChanged("CommandClose"); }
        }
        public RemoteDataTray RemoteDataTray
        {
            get { return m_RemoteDataTray; }
            set { m_RemoteDataTray = value; OnPropertyChanged("RemoteDataTray"); }
        }
        public InstallationTray InstallationTray
        {
            get { return m_InstallationTray; }
            set { m_InstallationTray = value; OnPropertyChanged("InstallationTray"); }
        }
        public ConsoleTray ConsoleTray
        {
            get { return m_ConsoleTray; }
            set { m_ConsoleTray = value; OnPropertyChanged("ConsoleTray"); }
        }
        public LoggerInformationTray LoggerInformationTray
        {
            get { return m_LoggerInformationTray; }
            set { m_LoggerInformationTray = value; OnPropertyChanged("LoggerInformationTray"); }
        }
        public ReadbackViewModel ReadbackTray
        {
            get { return m_ReadbackTray; }
            set { m_ReadbackTray = value; OnPropertyChanged(() => ReadbackTray); }
        }
        /// <summary>
        /// Computed from the logger on every read. The channels tray is still created and populated
        /// whatever this returns.
        /// </summary>
        public bool IsChannelConfigTrayVisible
        {
            get { return !Logger.IsPrimeFlo3; }
        }
        /// <summary>
        /// Like the channels flag, this only reports support. ControlOutputTray is always built and
        /// added to Trays in the constructor.
        /// </summary>
        public bool ControlOutputTrayVisible
        {
            get { return Logger.SupportsWasteWater; }
        }

        public ChannelsConfigTray ChannelsConfigTray
        {
            get { return m_ChannelsConfigTray; }
            set { m_ChannelsConfigTray = value; OnPropertyChanged("ChannelsConfigTray"); }
        }

        public DeltaLogger Logger
        {
            get { return _Logger; }
            set { _Logger = value; OnPropertyChanged("Logger"); }
        }

        private EditPumpFlowRatesViewModel m_EditPumpFlowRatesViewModel;
        public EditPumpFlowRatesViewModel EditPumpFlowRatesViewModel
        {
            get { return m_EditPumpFlowRatesViewModel; }
            set { m_EditPumpFlowRatesViewModel = value; OnPropertyChanged(() => EditPumpFlowRatesViewModel); }
        }

        #region Events

        /// <summary>
        /// Raised at the end of Populate, after every tray in Trays has been populated.
        /// </summary>
        public event EventHandler Populated;

        #endregion

        #region Constructor

        /// <summary>
        /// Trays are built from the logger parameter because _Logger is only assigned near the end.
        /// Trays join the collection in this order: channels, readback, information, installation,
        /// remote data, control output, then console in developer mode.
        /// </summary>
        public DeltaLoggerViewModel(DeltaLogger logger, IDialogHost dialogHost, IContext context)
        {
            NetworkTestViewModel = new GSMNetworkTestViewModel(logger, context, dialogHost);
            ProcessViewModel = new ProcessViewModel(logger.Process);

            Trays = new ContextCollection<LoggerConfigTrayModule>(context);

            ChannelsConfigTray = new ChannelsConfigTray(logger, context);
            ChannelsConfigTray.HookEvents();
            Trays.Add(ChannelsConfigTray);

            EditPumpFlowRatesViewModel = new EditPumpFlowRatesViewModel(logger);

            // Created before ReadbackTray because the readback tray takes it as a constructor
            // argument. It is added to Trays only after the installation tray, so it is populated
            // and disposed in that later position.
            RemoteDataTray = new RemoteDataTray(logger, context);
            RemoteDataTray.HookEvents();

            ReadbackTray = new ReadbackViewModel(logger, RemoteDataTray, context);
            ReadbackTray.HookEvents();
            Trays.Add(ReadbackTray);

            LoggerInformationTray = new LoggerInformationTray(logger, context);
            LoggerInformationTray.HookEvents();
            Trays.Add(LoggerInformationTray);

            InstallationTray = new InstallationTray(logger, this, context, dialogHost);
            InstallationTray.HookEvents();
            Trays.Add(InstallationTray);

            Trays.Add(RemoteDataTray);

            ControlOutputTray = new ControlOutputTray(logger, context);
            ControlOutputTray.HookEvents();
            Trays.Add(ControlOutputTray);

            // Outside developer mode ConsoleTray stays null and is absent from Trays.
            if (ModeSwitches.IsDeveloperMode)
            {
                ConsoleTray = new ConsoleTray(logger, context);
                ConsoleTray.HookEvents();
                Trays.Add(ConsoleTray);
            }

            // The can-execute check reads Logger when it is evaluated, not here, so it works even
            // though _Logger is set a few lines later. Closing is allowed only while the logger's
            // process is not running.
            CommandClose = new RelayCommand(p => RequestClose(), p => { return Logger.Process.IsProcessing == false; });

            // Must stay before Init, which reads _Logger.Config to build the display name.
            _Logger = logger;
            _Context = context;

            Init();
        }

        private void Init()
        {
            // Produces "SiteName (LoggerType SerialNumber)". For example, site "Weir" with serial
            // 1234 gives "Weir (<type> 1234)".
            DisplayName = string.Format("{0} ({1} {2})",
                    _Logger.Config.SiteName,
                    _Logger.Config.LoggerInformation.LoggerType.Value,
                    _Logger.Config.SerialNumber);
        }

        /// <summary>
        /// Only the connection event is hooked here. The trays hooked their own events in the
        /// constructor.
        /// </summary>
        public void HookEvents()
        {
            Logger.Connected += Logger_ConnectionChanged;
        }

        /// <summary>
        /// Also unhooks every tray in Trays, undoing the HookEvents calls the constructor made.
        /// </summary>
        public void UnhookEvents()
        {
            Logger.Connected -= Logger_ConnectionChanged;

            foreach (LoggerConfigTrayModule tray in Trays)
            {
                tray.UnhookEvents();
            }
        }

        /// <summary>
        /// Refreshes the connection state and display name from the logger, then populates each
        /// tray in collection order. Subscribers to Populated can rely on all trays being filled
        /// when it fires.
        /// </summary>
        public void Populate()
        {
            Connected = Logger.IsConnected;

            DisplayName = string.Format("{0} ({1} {2})",
                    _Logger.Config.SiteName,
                    _Logger.Config.LoggerInformation.LoggerType.Value,
                    _Logger.Config.SerialNumber);

            foreach (LoggerConfigTrayModule tray in Trays)
            {
                tray.Populate();
            }

                        
            if (Populated != null)
                Populated(this, EventArgs.Empty);
        }

        #endregion

        #region IDispose

        /// <summary>
        /// Order: the process view model is disposed first, then the logger and tray events are
        /// unhooked, then each tray is disposed, and base.OnDispose runs last.
        /// </summary>
        protected override void OnDispose()
        {
            ProcessViewModel.Dispose();

            UnhookEvents();
            
            foreach (LoggerConfigTrayModule tray in Trays)
            {
                tray.Dispose();
            }

            base.OnDispose();
        }

        #endregion

        /// <summary>
        /// The event arguments are ignored. The state is re-read from Logger.IsConnected, so
        /// connects and disconnects are handled the same way.
        /// </summary>
        private void Logger_ConnectionChanged(ConnectionChangedEventArgs e)
        {
            Connected = Logger.IsConnected;
        }

    }
}
