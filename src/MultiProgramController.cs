using System;
using System.Linq;
using System.Threading;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.UI.ViewModels;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;

namespace Valmebex.Logger.DeltaSeries.UI
{
    /// <summary>
    /// Tells which logger was programmed.
    /// </summary>
    public class ProgrammedLoggedArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments of a logger that was programmed.
        /// </summary>
        public ProgrammedLoggedArgs(DeltaLogger logger)
        {
            Logger = logger;
        }

        /// <summary>
        /// Gets the logger that was programmed.
        /// </summary>
        public DeltaLogger Logger { get; private set; }
    }

    /// <summary>
    /// Programs the configuration of one logger (the source) into the other attached loggers of the same model,
    /// one at a time, all at once, or each as it is attached.
    /// </summary>
    public class MultiProgramController
    {
        #region Fields

        private readonly DeltaManager m_Manager;
        private bool m_Enabled;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the controller of the manager's attached loggers, its view model in the given context.
        /// </summary>
        public MultiProgramController(DeltaManager manager, IContext context)
        {
            m_Manager = manager;
            ViewModel = new MultiProgramViewModel(context);
            // Programming all is offered only while enabled and while at least one listed logger
            // matches the source's model.
            ViewModel.ProgramAllCommand = new RelayCommand(p => ProgramAll(), p => Enabled && ViewModel.HasCompatibleLoggers);
            m_Manager.LocalLoggerDetected += Manager_LocalLoggerDetected;
            m_Manager.LocalLoggerDisconnected += Manager_LocalLoggerDisconnected;
            m_Manager.LoggerProgramCompleted += Manager_LoggerProgramCompleted;
        }

        #endregion

        #region Events and Properties

        /// <summary>
        /// Raised when a logger has been programmed from the source.
        /// </summary>
        public event EventHandler<ProgrammedLoggedArgs> LoggerProgrammed;

        /// <summary>
        /// Gets the view model of the loggers offered and their programming.
        /// </summary>
        public MultiProgramViewModel ViewModel { get; private set; }

        /// <summary>
        /// Gets or sets whether loggers are offered for programming.
        /// </summary>
        public bool Enabled
        {
            get { return m_Enabled; }
            set
            {
                m_Enabled = value;
                ViewModel.Enabled = value;
                // Every change rebuilds the list; disabling leaves it empty.
                RefreshLoggers();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the logger whose configuration is programmed into the others.
        /// </summary>
        public void SetSource(DeltaLogger source)
        {
            // A new source rebuilds the list, so compatibility is checked again against the new
            // source's description.
            ViewModel.Source = new MultiProgramLoggerViewModel(source);
            RefreshLoggers();
        }

        /// <summary>
        /// Stops offering loggers and stops listening to the manager.
        /// </summary>
        public void Close()
        {
            // Disabling first clears the list, so no rows remain once the manager's events are
            // dropped.
            Enabled = false;
            m_Manager.LocalLoggerDetected -= Manager_LocalLoggerDetected;
            m_Manager.LocalLoggerDisconnected -= Manager_LocalLoggerDisconnected;
            m_Manager.LoggerProgramCompleted -= Manager_LoggerProgramCompleted;
        }

        private void RefreshLoggers()
        {
            // The list is cleared first, so while disabled or without a source it stays empty.
            // Rows kept after a disconnect are dropped here too.
            ViewModel.Loggers.Clear();
            if (!m_Enabled || ViewModel.Source == null)
            {
                return;
            }
            // The source is left out by reference; every other attached logger is listed,
            // compatible or not.
            foreach (DeltaLogger logger in m_Manager.AttachedLoggers.Where(l => l != ViewModel.Source.Logger))
            {
                AddLogger(logger);
            }
        }

        private MultiProgramLoggerViewModel AddLogger(DeltaLogger logger)
        {
            var vm = new MultiProgramLoggerViewModel(logger);
            // Compatible means the same LoggerDescription as the source. Incompatible loggers are
            // listed but can never be programmed.
            vm.IsCompatible = logger.Config.LoggerDescription == ViewModel.Source.Logger.Config.LoggerDescription;
            vm.ProgramCommand = new RelayCommand(p => Program(vm),
                p => vm.IsCompatible && vm.Logger.IsConnected && !vm.Logger.Process.IsProcessing);
            ViewModel.Loggers.Add(vm);
            return vm;
        }

        private void ProgramAll()
        {
            // All rows are checked before any is started, and the list is copied so it is not
            // enumerated while it changes.
            foreach (MultiProgramLoggerViewModel vm in ViewModel.Loggers.Where(l => l.ProgramCommand.CanExecute(null)).ToArray())
            {
                Program(vm);
            }
        }

        /// <summary>
        /// Copies the source's configuration, but for the target's own identity and site, into the target logger
        /// and programs all of it.
        /// </summary>
        private void Program(MultiProgramLoggerViewModel target)
        {
            DeltaConfig source = ViewModel.Source.Logger.Config;
            DeltaConfig config = target.Logger.Config;
            // These commands carry the target's own identity and site, so they keep the target's
            // values.
            var own = new DeltaCommand[] { config.LoggerInformation, config.Name, config.HostBlock, config.FTPFileDetails };
            foreach (DeltaCommand command in config.GetAllCommands().Except(own))
            {
                // Commands are matched by CommandPrefix; the first source match is used. A target
                // command with no match in the source keeps its value.
                DeltaCommand from = source.GetAllCommands().FirstOrDefault(c => c.CommandPrefix == command.CommandPrefix);
                if (from != null)
                {
                    // Values are copied as response text parsed into the target's own command, so
                    // the target keeps its command objects and only their values change.
                    command.Parse(from.ToString(CommandFormat.Response));
                }
            }
            // The state is set to Working before the work is queued. The completion handler
            // ignores rows that are not Working, so a fast completion is not lost.
            target.State = ProgramState.Working;
            // Programming runs on the thread pool; its outcome arrives through
            // LoggerProgramCompleted, not here.
            ThreadPool.QueueUserWorkItem(state => target.Logger.Program(false, true));
        }

        #endregion

        #region Manager Events

        private void Manager_LoggerProgramCompleted(object sender, ProgramCompletedEventArgs e)
        {
            MultiProgramLoggerViewModel vm = ViewModel.Loggers.FirstOrDefault(l => l.Logger == e.Logger);
            // Completions for loggers not listed, or not started from here, are ignored.
            if (vm == null || vm.State != ProgramState.Working)
            {
                return;
            }
            vm.State = e.Success ? ProgramState.Success : ProgramState.Failed;
            if (e.Success && ViewModel.AutoZero)
            {
                // Auto zero runs only after a successful program, with one AutoCal for each
                // enabled analogue channel.
                foreach (AnalogueChannel channel in e.Logger.Config.AnalogueChannels.Where(c => c.Configuration.Enabled.Value == true))
                {
                    e.Logger.SendCommand(new AutoCal(channel.Index.ChannelNumber));
                }
            }
            if (e.Success && LoggerProgrammed != null)
            {
                LoggerProgrammed(this, new ProgrammedLoggedArgs(e.Logger));
            }
        }

        private void Manager_LocalLoggerDetected(object sender, LoggerConnectedEventArgs e)
        {
            // Detections made while disabled or without a source are ignored here; a later refresh
            // lists them from AttachedLoggers.
            if (!m_Enabled || ViewModel.Source == null)
            {
                return;
            }
            MultiProgramLoggerViewModel vm = AddLogger(e.ChangedLogger);
            // With AutoProgram on, a newly attached compatible logger is programmed at once;
            // others are just listed.
            if (ViewModel.AutoProgram && vm.IsCompatible)
            {
                e.PopulateConfig = false;
                Program(vm);
            }
        }

        private void Manager_LocalLoggerDisconnected(object sender, ConnectionChangedEventArgs e)
        {
            MultiProgramLoggerViewModel vm = ViewModel.Loggers.FirstOrDefault(l => l.Logger == e.ChangedLogger);
            if (vm != null)
            {
                // A row is kept when the logger was being programmed or was busy as it
                // disconnected, with flags saying which. Otherwise it is removed.
                vm.DisconnectedWhileProgramming = vm.State == ProgramState.Working;
                vm.DisconnectedWhileBusy = e.ChangedLogger.Process.IsProcessing;
                if (!vm.DisconnectedWhileProgramming && !vm.DisconnectedWhileBusy)
                {
                    ViewModel.Loggers.Remove(vm);
                }
            }
        }

        #endregion
    }
}
