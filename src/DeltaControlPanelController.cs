/*
 * Drives the Delta logger control panel. It builds one DeltaLoggerViewModel per logger on demand,
 * wires the panel's relay commands to logger operations, and turns DeltaManager events (logger
 * detected or lost, errors, program and readback completion, SMS and test queries) into dialogs on
 * the panel's dialog host. Most commands queue their work on the thread pool because they block on
 * DialogViewModel.Wait until the user answers, then call Program, Readback or RequestSaveConfig on
 * the logger. Per-logger view models live in a cache guarded by loggerViewModelLock, and dialogs
 * tied to a logger are tracked so they can be closed when it disconnects. Command overview windows
 * run on a dedicated STA thread with its own dispatcher, which Stop shuts down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Valmebex.Communications.FTP;
using Valmebex.Logger.DeltaSeries.Additions;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.Logger.DeltaSeries.UI.ViewModels;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;
using PrimeWorks.PlugIn;

namespace Valmebex.Logger.DeltaSeries.UI
{
    /// <summary>
    /// Owns the ControlPanelViewModel that the UI binds to and connects that view model,
    /// DeltaManager and the individual DeltaLogger instances.
    /// </summary>
    public class DeltaControlPanelController : ViewModelBase
    {
        #region RelayCommands

        /// <summary>
        /// Relay commands are created once in the constructor and shared by every logger view
        /// model. The logger they act on arrives as the command parameter, so each execute and
        /// can-execute check looks at that DeltaLogger.
        /// </summary>
        private RelayCommand m_CommandProgramChanges;
        private RelayCommand m_CommandProgramAll;
        private RelayCommand m_CommandSaveConfiguration;
        private RelayCommand m_CommandReadback;
        private RelayCommand m_CommandQuickReadback;
        private RelayCommand m_CommandSelectLogger;
        private RelayCommand m_CommandCancelProcess;
        private RelayCommand m_CommandCreateSite;
        private RelayCommand m_CommandShowCommandOverview;
        private RelayCommand m_CommandEditPumpFlowRates;
        private RelayCommand m_CommandExportPumpFlowRates;
        private RelayCommand m_CommandImportPumpFlowRates;
        private RelayCommand m_CommandShowInstallation;
        private RelayCommand m_CommandShowSignalTest;
        private RelayCommand m_CommandShowNetworkTest;
        private RelayCommand m_CommandSaveFlowTable;
        private RelayCommand m_CommandReadFlowTable;
        #endregion

        /// <summary>
        /// Set by Stop before anything is torn down. OnLoggerDisconnected reads it so that a
        /// disconnect during shutdown does not remove the selected logger from the panel list.
        /// </summary>
        private bool m_Stopping;
        /// <summary>
        /// Created at the end of the constructor. While its Enabled flag is true, a disconnected
        /// selected logger keeps its view model and program-success dialogs are not shown.
        /// </summary>
        private MultiProgramController m_MultiProgramController;
        private IContext m_Context;
        private DeltaManager m_Manager;
        private IPlugBI m_Plugin;
        private DeltaControlPanelViewModel m_ControlPanelViewModel;
        /// <summary>
        /// Serialises SelectLogger, so the KeepAlive hand-over from the old current logger to the
        /// new one is not interleaved with another selection.
        /// </summary>
        private object selectLoggerLock = new object();
        /// <summary>
        /// OnLoggerConnected and OnLoggerDisconnected close these dialogs when the opposite event
        /// arrives. m_LoggerReconnectedDialogs holds an entry for a logger only while a reconnect
        /// question for it is waiting for an answer.
        /// </summary>
        private Dictionary<DeltaLogger, DialogViewModel> m_LoggerDisconnectedDialogs = new Dictionary<DeltaLogger, DialogViewModel>();
        private Dictionary<DeltaLogger, DialogViewModel> m_LoggerReconnectedDialogs = new Dictionary<DeltaLogger, DialogViewModel>();
        /// <summary>
        /// Every dialog shown for a specific logger, so RemoveAllLoggerDialogs can close them all
        /// on disconnect. The dictionary itself is used as the lock object.
        /// </summary>
        private Dictionary<DeltaLogger, List<DialogViewModel>> m_LoggerDialogs = new Dictionary<DeltaLogger, List<DialogViewModel>>();
        /// <summary>
        /// Guards m_LoggerViewModels. GetLoggerViewModel, AddLogger and CloseLoggerViewModel take
        /// it. Because C# locks are re-entrant, AddLogger can call GetLoggerViewModel while already
        /// holding it.
        /// </summary>
        private object loggerViewModelLock = new object();
        /// <summary>
        /// Cache of one view model per logger. Only GetLoggerViewModel with createIfNew adds to it,
        /// and CloseLoggerViewModel removes from it.
        /// </summary>
        private Dictionary<DeltaLogger, DeltaLoggerViewModel> m_LoggerViewModels = new Dictionary<DeltaLogger, DeltaLoggerViewModel>();
        /// <summary>
        /// One command overview window per logger. It is read and changed only on the command
        /// overview dispatcher thread, where the windows are created.
        /// </summary>
        private Dictionary<DeltaLogger, Window> m_CommandOverViewWindows = new Dictionary<DeltaLogger, Window>();
        /// <summary>
        /// Dispatcher of the dedicated STA thread started in the constructor. It is assigned from
        /// inside that thread once the thread begins running.
        /// </summary>
        private Dispatcher m_CommandOverviewDispatcher;
        private bool m_IsSiteIDMaskEnabled;
        private string m_SiteIDMask = String.Empty;
        private bool m_DisplayCustomWINSName;

        /// <summary>
        /// Each of these setters pushes the new value into every cached logger view model through
        /// ApplySettingsToLoggerVMs before raising change notification. View models created later
        /// pick up the value in GetLoggerViewModel.
        /// </summary>
        public bool DisplayCustomWINSName
        {
            get
            {
                return this.m_DisplayCustomWINSName;
            }
            set
            {
                this.m_DisplayCustomWINSName = value;
                ApplySettingsToLoggerVMs();
                OnPropertyChanged(() => DisplayCustomWINSName);
            }
        }

        /// <summary>
        /// Turning this off blanks the mask in every cached view model without touching SiteIDMask,
        /// so turning it back on restores the stored mask.
        /// </summary>
        public bool IsSiteIDMaskEnabled
        {
            get
            {
                return m_IsSiteIDMaskEnabled;
            }
            set
            {
                m_IsSiteIDMaskEnabled = value;
                ApplySettingsToLoggerVMs();
                OnPropertyChanged("IsSiteIDMaskEnabled");
            }
        }

        /// <summary>
        /// The mask reaches the view models only while IsSiteIDMaskEnabled is true. Otherwise
        /// ApplySettingsToLoggerVM sets it to an empty string.
        /// </summary>
        public string SiteIDMask
        {
            get
            {
                return m_SiteIDMask;
            }
            set
            {
                m_SiteIDMask = value;
                ApplySettingsToLoggerVMs();
                OnPropertyChanged("SiteIDMask");
            }
        }

        public DeltaControlPanelViewModel ControlPanelViewModel
        {
            get
            {
                return m_ControlPanelViewModel;
            }
            private set
            {
                m_ControlPanelViewModel = value;
                OnPropertyChanged("ControlPanelViewModel");
            }
        }
        /// <summary>
        /// Wiring happens in a fixed order. The overview thread is started, commands are built and
        /// handed to ControlPanelViewModel, manager events are hooked, and only then are the
        /// already attached loggers added. Loggers present before construction therefore get view
        /// models the same way as ones detected later.
        /// </summary>
        public DeltaControlPanelController(IPlugBI sourcePlugin, DeltaManager manager, IContext context)
        {
            this.m_Manager = manager;
            this.m_Context = context;
            this.m_Plugin = sourcePlugin;

            // Command overview windows need an STA thread with a running dispatcher loop.
            // Dispatcher.Run blocks this thread until Stop calls BeginInvokeShutdown.
            Thread t = new Thread(() =>
            {
                m_CommandOverviewDispatcher = Dispatcher.CurrentDispatcher;
                Dispatcher.Run();
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Name = "DeltaSeries Command Overview Dispatcher Thread";
            t.Start();

            m_CommandProgramChanges = MakeLoggerCommand(ProgramChanges);
            // Full programming and quick readback also need a live connection. ProgramChanges can
            // fall back to a remote FTP or SMS route, so it only needs the logger to be idle.
            m_CommandProgramAll = MakeLoggerCommand(ProgramAll, (p => CanExecuteLoggerCommand(p) && p.IsConnected));
            m_CommandSaveConfiguration = MakeLoggerCommand(SaveConfiguration);
            m_CommandReadback = MakeLoggerCommand(OpenReadbackView, CanExecuteLoggerCommand);
            m_CommandQuickReadback = MakeLoggerCommand(QuickReadback, (p => CanExecuteLoggerCommand(p) && p.IsConnected));
            // Select is offered only for a logger that is not already the current one.
            m_CommandSelectLogger = MakeLoggerCommand(SelectLogger, p => !IsLoggerSelected(p));
            m_CommandCancelProcess = MakeLoggerCommand(CancelProcess, CanExecuteCancelCommand);
            m_CommandCreateSite = new RelayCommand(p => CreateNewSite(), p => true);

            // Enabled whenever a logger is selected, as long as the parameter is non-null; the
            // parameter itself is not inspected further.
            m_CommandShowCommandOverview = MakeLoggerCommand(ShowCommandOverview, p => ControlPanelViewModel.CurrentLogger != null);

            // Editing pump flow rates is limited to loggers reporting SupportsWasteWater. Export
            // and import use the default check that the logger is idle.
            m_CommandEditPumpFlowRates = MakeLoggerCommand(EditPumpFlowRates, p => p.SupportsWasteWater);
            m_CommandExportPumpFlowRates = MakeLoggerCommand(ExportPumpFlowRates);
            m_CommandImportPumpFlowRates = MakeLoggerCommand(ImportPumpFlowRates);
            m_CommandShowInstallation = MakeLoggerCommand(OpenInstallationView);
            // Network and signal tests require the configuration to report a modem. The inner
            // nullable's Value is read directly.
            m_CommandShowNetworkTest = MakeLoggerCommand(OpenNetworkTestView, p =>  p.Config.LoggerInformation.HasModem.Value.Value);
            m_CommandShowSignalTest = MakeLoggerCommand(OpenSignalTestView, p => p.Config.LoggerInformation.HasModem.Value.Value);

            m_CommandSaveFlowTable = MakeLoggerCommand(SaveFlowTable);
            m_CommandReadFlowTable = MakeLoggerCommand(ReadFlowTable);

            // The panel view model receives the shared commands. The multi-program command is
            // built inline and is not kept in a field.
            ControlPanelViewModel = new DeltaControlPanelViewModel(context);
            ControlPanelViewModel.QuickReadBackCommand = this.m_CommandQuickReadback;
            ControlPanelViewModel.CancelCommand = this.m_CommandCancelProcess;
            ControlPanelViewModel.CreateSiteCommand = this.m_CommandCreateSite;
            ControlPanelViewModel.ShowCommandOverviewCommand = this.m_CommandShowCommandOverview;
            ControlPanelViewModel.MultiProgramProgramCommand = MakeLoggerCommand(OpenMultiProgram);
            ControlPanelViewModel.SaveConfigurationCommand = this.m_CommandSaveConfiguration;
            ControlPanelViewModel.ShowInstallationViewCommand = this.m_CommandShowInstallation;
            ControlPanelViewModel.ProgramAllCommand = this.m_CommandProgramAll;
            ControlPanelViewModel.ProgramChangesCommand = this.m_CommandProgramChanges;
            ControlPanelViewModel.ReadBackCommand = this.m_CommandReadback;
            ControlPanelViewModel.ShowNetworkTestViewCommand = this.m_CommandShowNetworkTest;
            ControlPanelViewModel.ShowSignalTestViewCommand = this.m_CommandShowSignalTest;

            #region Hook Events

            // The current list is captured before the event handlers are hooked and walked
            // afterwards. AddLogger checks the panel list first, so a logger already added by a
            // detection event is not duplicated.
            var loggers = m_Manager.AttachedLoggers;
            m_Manager.LocalLoggerDetected += new LoggerConnectedDelegate(m_Manager_LocalLoggerDetected);
            m_Manager.LocalLoggerDisconnected += new LoggerStateChangedDelegate(m_Manager_LocalLoggerDisconnected);
            m_Manager.LoggerErrorsOccurred += new EventReportDelegate(m_Manager_LoggerErrorsOccurred);
            m_Manager.QueryRemoteMessaging += new RemoteCommandQueryDelegate(m_Manager_QueryRemoteMessaging);
            m_Manager.LoggerProgramCompleted += new EventHandler<ProgramCompletedEventArgs>(m_Manager_LoggerProgramCompleted);
            m_Manager.LoggerReadbackCompleted += new TaskCompleteDelegate(m_Manager_LoggerReadbackCompleted);
            m_Manager.AbortCurrentTest += new EventHandler<AbortSignalTestEventArgs>(m_Manager_AbortCurrentTest);

            foreach (var logger in loggers)
            {
                AddLogger(logger);
            }
            #endregion

            m_MultiProgramController = new MultiProgramController(m_Manager, m_Context);
        }

        #region Logger Connected/Disconnected

        /// <summary>
        /// Runs on the manager's event thread and blocks it. When the reconnected logger is the one
        /// being edited, the user is asked whether to reload its configuration, and the answer is
        /// written into e.PopulateConfig for the manager to act on. Any outstanding disconnect
        /// dialog for that logger is closed with Yes first. Afterwards the logger is added to the
        /// panel, and it is selected if nothing else is.
        /// </summary>
        private void OnLoggerConnected(LoggerConnectedEventArgs e)
        {
            if (ControlPanelViewModel.CurrentLogger != null && ControlPanelViewModel.CurrentLogger.Logger == e.ChangedLogger)
            {
                if (m_LoggerDisconnectedDialogs.ContainsKey(e.ChangedLogger))
                {
                    m_LoggerDisconnectedDialogs[e.ChangedLogger].Close(DialogButtonFactory.GetYes());
                }
                var dialog = new DialogViewModel(Resources.String_Dialog_LoggerReconnected, Resources.String_Dialog_LoggerReconnectedTitle,
                    DialogButtonFactory.GetYesNo());
                // Registered while waiting, so a disconnect arriving during the question can close
                // it with No from OnLoggerDisconnected. Dictionary.Add throws if an entry for the
                // same logger already exists.
                m_LoggerReconnectedDialogs.Add(e.ChangedLogger, dialog);
                ShowDialog(dialog, e.ChangedLogger);
                dialog.Wait();
                m_LoggerReconnectedDialogs.Remove(e.ChangedLogger);
                dialog.Dispose();
                // Only an explicit Yes reloads the configuration. No, or a dialog closed any other
                // way, leaves PopulateConfig false.
                if (DialogResult.Yes.Equals(dialog.Result))
                {
                    e.PopulateConfig = true;
                }
                else
                {
                    e.PopulateConfig = false;
                }
            }

            this.AddLogger(e.ChangedLogger);
            if (!ControlPanelViewModel.HasSelectedLogger)
            {
                SelectLogger(e.ChangedLogger);
            }
        }

        /// <summary>
        /// Closes every dialog tied to the logger, then decides whether its view model goes away. A
        /// view model that is not the current one is always passed to CloseLoggerViewModel. The
        /// current one is taken out of the panel list unless Stop is running. It is closed only
        /// when no multi-program session is enabled and no signal test is running, so those views
        /// keep their state.
        /// </summary>
        private void OnLoggerDisconnected(DeltaLogger logger)
        {
            RemoveAllLoggerDialogs(logger);
            var selected = ControlPanelViewModel.CurrentLogger;
            // Looked up without creation, so an unknown logger gives null and nothing is closed.
            var vm = GetLoggerViewModel(logger);
            var needToCloseViewModel = false;
            if (vm != null)
            {

                // The readback tray status is refreshed first, so it reflects the lost connection
                // even if the view model stays.
                vm.ReadbackTray.UpdateStatus();
                if (vm == selected)
                {
                    if (m_LoggerReconnectedDialogs.ContainsKey(logger))
                    {
                        // A pending reconnect question is answered No, which leaves PopulateConfig
                        // false in OnLoggerConnected.
                        m_LoggerReconnectedDialogs[logger].Close(DialogButtonFactory.GetNo());
                    }
                    if (!m_Stopping)
                    {
                        needToCloseViewModel = !m_MultiProgramController.Enabled && !logger.SignalTest.IsTesting;
                        ControlPanelViewModel.Loggers.Remove(vm);
                    }
                }
                else
                {
                    needToCloseViewModel = true;
                }

                
            }
            // CloseLoggerViewModel ignores a null vm. It only removes entries whose logger reports
            // not connected.
            if (needToCloseViewModel)
            {
                CloseLoggerViewModel(vm);
            }
        }

        #endregion

        #region Error Handling

        /// <summary>
        /// Keeps every report except LoggerErrorReport entries whose error type is
        /// CommandissuedtocameraWhenACTWHatchbitisclear; other report types pass unchanged. The
        /// result is copied into a List, so Count and later enumeration do not re-run the
        /// predicate. An empty input gives an empty list.
        /// </summary>
        public static IEnumerable<EventReport> FilterErrors(IEnumerable<EventReport> errors)
        {
            return new List<EventReport>(errors.Where(er => {
                if (er is LoggerErrorReport)
                {
                    if ((er as LoggerErrorReport).ErrorCommand.ErrorType.Value == ErrorCode.CommandissuedtocameraWhenACTWHatchbitisclear)
                    {
                        return false;
                    }
                }
                return true;
            }));
        }

        /// <summary>
        /// The error dialog is shown only when something survives the filter. The view model is
        /// created if missing so its display name is available.
        /// </summary>
        public void LoggerErrorsOccurred(DeltaLogger logger, List<EventReport> errors)
        {
            IEnumerable<EventReport> filteredErrors = FilterErrors(errors);
            if (filteredErrors.Count() > 0)
            {
                ShowDialog(Resources.String_ErrorDialog_Title, new LoggerErrorListViewModel(m_Context, GetLoggerViewModel(logger, true).DisplayName, filteredErrors), logger);
            }
        }

        #endregion

        #region Data Fetching

        /// <summary>
        /// On a pool thread, checks the logger's configuration and shows the error list if it is
        /// invalid. If it is valid, it hooks LoggerProgrammed, makes the currently selected logger
        /// the copy source and enables the controller before showing the batch dialog. The indexer
        /// requires the logger to already have a cached view model. The dialog's Close command
        /// calls CloseMultiProgram.
        /// </summary>
        private void OpenMultiProgram(DeltaLogger logger)
        {
            ThreadPool.QueueUserWorkItem(p =>
            {
                if (ShowInvalidConfigDialog(m_LoggerViewModels[logger]))
                {
                    m_MultiProgramController.LoggerProgrammed += new EventHandler<ProgrammedLoggedArgs>(m_MultiProgramController_LoggerProgrammed);
                    m_MultiProgramController.SetSource(ControlPanelViewModel.CurrentLogger.Logger);
                    m_MultiProgramController.Enabled = true;
                    ShowDialog(new DialogViewModel(m_MultiProgramController.ViewModel, Resources.String_MultiProgram_BatchProgramming,
                        new DialogCommand(Resources.String_MultiProgram_Close, null, () => CloseMultiProgram())));
                }
            });
        }

        private void CloseMultiProgram()
        {
            m_MultiProgramController.Enabled = false;
            // Removing a freshly built delegate works because delegate equality compares target
            // and method, so the handler added in OpenMultiProgram is detached.
            m_MultiProgramController.LoggerProgrammed -= new EventHandler<ProgrammedLoggedArgs>(m_MultiProgramController_LoggerProgrammed);
        }

        #endregion

        #region Commands
        /// <summary>
        /// Drops the comms device connection for the logger.
        /// </summary>
        private void ReestablishLogger(DeltaLogger logger)
        {
            logger.CommsDevice.DisconnectDevice();
        }

        /// <summary>
        /// A connected logger is programmed directly, with warnings and either comms route. A
        /// disconnected one first goes through OpenProgramRemoteView, which lets the user choose
        /// FTP or SMS and then calls the overload below.
        /// </summary>
        private void ProgramChanges(DeltaLogger logger)
        {
            if (logger.IsConnected)
            {
                new ProgramArgs(true, false, true, CommunicationMethod.Either);
              
                    ProgramChanges(logger, true, CommunicationMethod.Either);
                
            }
            else
            {
                OpenProgramRemoteView(logger);
            }
        }

        /// <summary>
        /// Queues the programming sequence. It returns quietly if the logger is already busy. It
        /// then requires every tray to be valid, an FTP route to have a serial number, and any
        /// requested warnings to be accepted, and finally asks whether to set the logger's date and
        /// time. The FTP URI and credential are only attached to the ProgramArgs; the logger
        /// decides how to use them.
        /// </summary>
        private void ProgramChanges(DeltaLogger logger, bool showProgramWarnings, CommunicationMethod commsMode, Uri ftpUri = null, NetworkCredential ftpcredential = null)
        {
            ThreadPool.QueueUserWorkItem(p =>
            {
                // The busy check is repeated here because the queued work runs later than the
                // command's can-execute test.
                if (logger.Process.IsProcessing)
                {
                    return;
                }
                var vm = GetLoggerViewModel(logger, true);
                if (IsConfigValid(vm))
                {
                    // FTP programming is refused without a serial number. The error dialog is not
                    // tied to the logger, so a disconnect does not close it.
                    if (commsMode == CommunicationMethod.FTP && String.IsNullOrEmpty(logger.Config.SerialNumber))
                    {
                        var noserialdialog = new DialogViewModel(Resources.String_Error_NoSerialNumberFTP, Resources.String_ErrorDialog_Title);
                        ShowDialog(noserialdialog);
                        return;
                    }

                    bool proceedWithRequest = true;
                    if(showProgramWarnings)
                    {
                        proceedWithRequest = ShowProgrammingWarnings(vm, GetProgrammingWarnings(vm));
                    }
                    if (proceedWithRequest)
                    {
                        var dialog = new DialogViewModel(Resources.String_Dialog_ProgramDateTime, Resources.String_ProgramChanges, DialogButtonFactory.GetYesNo());
                        ShowDialog(dialog);
                        dialog.Wait();
                       
                        // Time synchronisation defaults to on. Only an explicit No turns it off,
                        // so a dialog closed any other way still sets the clock.
                        bool synchroniseTime = true;
                        if (DialogResult.No.Equals(dialog.Result))
                        {
                            synchroniseTime = false;
                        }
                        var args = new ProgramArgs(true, false, synchroniseTime, commsMode)
                        {
                            FTPAddress = ftpUri,
                            FTPCredential = ftpcredential
                        };
                        logger.Program(args);
                    }
                }
                else
                {
                    ShowInvalidConfigDialog(vm);
                }
            });
        }
        
        private void ProgramAll(DeltaLogger logger)
        {
            ProgramAll(logger, true);
        }

        /// <summary>
        /// Unlike ProgramChanges, the busy check happens on the calling thread before queuing. The
        /// user must confirm the full-program warning with Yes and then accept any programming
        /// warnings before logger.Program(false, true) runs. An invalid configuration shows the
        /// error list instead.
        /// </summary>
        private void ProgramAll(DeltaLogger logger, bool showProgramWarnings)
        {
            
            if (logger.Process.IsProcessing)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(p =>
            {
                
                var vm = GetLoggerViewModel(logger, true);
                if (IsConfigValid(vm))
                {  
                    var dialog = new DialogViewModel(Resources.String_Dialog_ProgramAllWarning, Resources.String_ProgramAll, DialogButtonFactory.GetYesNo());
                    ShowDialog(dialog, logger);
                    dialog.Wait();

                    if (DialogResult.Yes.Equals(dialog.Result))
                    {
                        bool proceedWithRequest = true;
                        if (showProgramWarnings)
                        {
                            proceedWithRequest = ShowProgrammingWarnings(vm, GetProgrammingWarnings(vm));
                        }
                        if (proceedWithRequest)
                        {
                            logger.Program(false, true);
                        }
                    }
                }
                else
                {
                    ShowInvalidConfigDialog(vm);
                }
            });
        }

        /// <summary>
        /// Validity is checked before the busy check, so an invalid configuration shows its error
        /// list even while the logger is processing.
        /// </summary>
        private void SaveConfiguration(DeltaLogger logger)
        {
            ThreadPool.QueueUserWorkItem(p =>
            {
                var vm = GetLoggerViewModel(logger, true);

                if (IsConfigValid(vm))
                {
                    if (logger.Process.IsProcessing)
                    {
                        return;
                    }
                    logger.RequestSaveConfig();
                }
                else
                {
                        ShowInvalidConfigDialog(vm);
                }
            });
        }

        /// <summary>
        /// Command method for the readback command for loggers
        /// </summary>
        /// <param name="logger">The logger to issue the command to</param>
        private void Readback(DeltaLogger logger)
        {
            // Abort if we are still busy:
            if (logger.Process.IsProcessing)
            {
                return;
            }
            // Options come from the current state of the view model's readback tray, which
            // OpenReadbackView has just let the user edit. GetLoggerViewModel is called without
            // creation, so a cached view model is expected.
            var options = GetLoggerViewModel(logger, false).ReadbackTray.GetReadBackOptions();
            // An FTP readback needs a serial number. Without one, an error dialog is shown and
            // nothing is sent.
            if (options.CommunicationMode == CommunicationMethod.FTP && String.IsNullOrEmpty(logger.Config.SerialNumber))
            {
                var noserialdialog = new DialogViewModel(Resources.String_Error_NoSerialNumberFTP, Resources.String_ErrorDialog_Title);
                ShowDialog(noserialdialog);
                return;
            }
            if (options != null)
            {
                logger.Readback(options);
            }
        }

        /// <summary>
        /// Requests a SinceLastReadback readback, passing the current time as both range values.
        /// Nothing is sent if the logger is busy.
        /// </summary>
        private void QuickReadback(DeltaLogger logger)
        {
            if (logger.Process.IsProcessing)
            {
                return;
            }
            var options = new ReadbackOptions(ReadbackOptions.ReadbackType.SinceLastReadback, DateTime.Now, DateTime.Now);
            logger.Readback(options);
        }

       /// <summary>
       /// Queued so the result dialog does not hold the caller. FTP without a serial number shows
       /// an error and stops. Otherwise the result of the tray's RequestRemoteSetup chooses between
       /// a success dialog and a failure dialog. These dialogs are not registered against the
       /// logger, so a disconnect does not close them.
       /// </summary>
       private void RequestRemoteSetupCommand(DeltaLogger logger)
        {
            ThreadPool.QueueUserWorkItem(p =>
            {
                DialogViewModel dialog = null;
                var loggerVM = GetLoggerViewModel(logger);
                if (loggerVM.ReadbackTray.SelectedCommsMethod == CommunicationMethod.FTP && String.IsNullOrEmpty(logger.Config.SerialNumber))
                {
                    dialog = new DialogViewModel(Resources.String_Error_NoSerialNumberFTP, Resources.String_ErrorDialog_Title);
                    ShowDialog(dialog);
                    return;
                }
                if (loggerVM.ReadbackTray.RequestRemoteSetup())
                {
                    dialog = new DialogViewModel(Resources.String_RemoteSetupRequested, Resources.String_Process_Success);
                }
                else
                {
                    dialog = new DialogViewModel(Resources.String_RemoteSetupRequestedFailed, Resources.String_ErrorDialog_Title);
                }
                ShowDialog(dialog);
            });
        }

        /// <summary>
        /// Enabled only when the readback tray has no errors and, for FTP, the FTP details have
        /// none either. Any exception, including one from a null view model returned by
        /// GetLoggerViewModel, disables the command instead of propagating.
        /// </summary>
        private bool CanRequestRemoteSetup(DeltaLogger logger)
        {
            try
            {
                var loggerVM = GetLoggerViewModel(logger);
                return !loggerVM.ReadbackTray.Errors.Any()
                    && (loggerVM.ReadbackTray.SelectedCommsMethod != CommunicationMethod.FTP || !loggerVM.ReadbackTray.FtpDetails.Errors.Any());
            }
            catch
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Cancelling only raises the process's IsCancelled flag; the running process has to act on
        /// it. A null logger, an idle one or a non-cancellable process leaves everything unchanged.
        /// </summary>
        private void CancelProcess(DeltaLogger logger)
        {
            if (logger != null && logger.Process.IsProcessing)
            {
                if (logger.Process.IsCancellable)
                {
                    logger.Process.IsCancelled = true;
                }
            }
        }

        /// <summary>
        /// Gives the pump flow editor the shared export and import commands and refreshes it from
        /// the configuration. It then opens the editor in an OK dialog tied to the logger.
        /// </summary>
        private void EditPumpFlowRates(DeltaLogger logger)
        {
            ThreadPool.QueueUserWorkItem(p =>
            {
                var loggerVM = GetLoggerViewModel(logger);

                loggerVM.EditPumpFlowRatesViewModel.ExportPumpFlowRatesCommand = m_CommandExportPumpFlowRates;
                loggerVM.EditPumpFlowRatesViewModel.ImportPumpFlowRatesCommand = m_CommandImportPumpFlowRates;
                loggerVM.EditPumpFlowRatesViewModel.Populate();
                var dialog = new DialogViewModel(loggerVM.EditPumpFlowRatesViewModel, Resources.String_DigitalChanConfig_EditPumpFlowRates, DialogButtonFactory.GetOk());
                ShowDialog(dialog, logger);
            });
        }

        /// <summary>
        /// Writes the flow table of the view model's last analogue channel, one line per row, with
        /// depth and flow separated by a single space in invariant culture. Rows missing either
        /// value are skipped. For example, depth 0.5 and flow 12.25 are written as "0.5 12.25",
        /// which ReadFlowTable reads back. The file dialog is shown modally on the calling thread.
        /// </summary>
        private void SaveFlowTable(DeltaLogger logger)
        {
            
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.CheckPathExists = true;
            saveFileDialog.DefaultExt = "*.txt";
            saveFileDialog.CreatePrompt = true;
            saveFileDialog.FileName = "FlowTable.txt";
            saveFileDialog.Filter = "txt files (*.txt)|*.txt";
            var vm = GetLoggerViewModel(logger);
            // The list is captured before the dialog opens, so the table written is the one that
            // existed when the command ran.
            var list = vm.ChannelsConfigTray.LastAnalogueChannel.DepthToFlowConversion.FlowTableList;

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var file = new FileInfo(saveFileDialog.FileName);
                // FileMode.Create on an existing file truncates it, so the new table replaces the
                // old contents.
                using (var fs = file.Exists ? file.Open(FileMode.Create) : file.Create())
                {
                    var writer = new StreamWriter(fs);
                    for (int i = 0; i < list.Count; i++)
                    {
                        var flowDepth = list[i];
                        if (flowDepth.Depth == null || flowDepth.Flow == null)
                        {
                            continue;
                        }
                        var depth = flowDepth.Depth.Value;
                        var flow = flowDepth.Flow.Value;
                        writer.WriteLine(depth.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + flow.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    // Closing the writer flushes the buffered text before the using block disposes
                    // the stream.
                    writer.Close();

                }


            }
        }

        /// <summary>
        /// Reads a text file of depth and flow pairs, one per line, into a new collection. The
        /// first line that fails ValidateFlowDepth stops reading and rejects the file, and an error
        /// box is shown. The existing table is replaced only when the file is accepted.
        /// </summary>
        private void ReadFlowTable(DeltaLogger logger)
        {

            var winForm = m_Plugin.Host.GetAppInfo().FormTop;
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.InitialDirectory = "c:\\";
            openFileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            // FilterIndex is one-based, so the dialog starts on the All files filter.
            openFileDialog.FilterIndex = 2;
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    var readFlowDepths = new ObservableCollection<FlowDepth>();
                    var file = new FileInfo(openFileDialog.FileName);
                    // Starts false, so a missing or empty file counts as invalid.
                    bool valid = false;
                    if (file.Exists)
                    {
                        try
                        {
                            using (var fs = file.Open(FileMode.Open))
                            {

                                var reader = new StreamReader(fs);
                                string line = null;
                                while ((line = reader.ReadLine()) != null)
                                {
                                    if (line != null)
                                    {
                                        double depth = 0;
                                        double flow = 0;
                                        valid = ValidateFlowDepth(line, out depth, out flow);
                                        if (!valid)
                                        {
                                            // A bad line ends the loop with valid set to false,
                                            // and the rows read so far are discarded.
                                            break;
                                        }
                                        readFlowDepths.Add(new FlowDepth(depth, flow));
                                    }
                                }
                                reader.Close();
                            }
                        }
                        catch
                        { }

                    }
                    if (!valid)
                    {
                        System.Windows.Forms.MessageBox.Show(winForm, Resources.String_Import_FileInvalid, Resources.String_Import_FileInvalidTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                    else
                    {
                        var vm = GetLoggerViewModel(logger);
                        // The old list is cleared and replaced by the new collection, which is
                        // then pushed into the logger configuration through PopulateLoggerConfig.
                        vm.ChannelsConfigTray.LastAnalogueChannel.DepthToFlowConversion.FlowTableList.Clear();
                        vm.ChannelsConfigTray.LastAnalogueChannel.DepthToFlowConversion.FlowTableList = readFlowDepths;
                        vm.ChannelsConfigTray.LastAnalogueChannel.DepthToFlowConversion.PopulateLoggerConfig();
                    }

                }
                catch
                { }

            }
        }

        /// <summary>
        /// Writes the pump flow rates as the command text produced by
        /// ToString(CommandFormat.NoAddress); ImportPumpFlowRates reads this back from the first
        /// line with Parse. Any write error is shown in a message box with its message.
        /// </summary>
        private void ExportPumpFlowRates(DeltaLogger logger)
        {
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.CheckPathExists = true;
            saveFileDialog.DefaultExt = "*.txt";
            saveFileDialog.CreatePrompt = true;
            saveFileDialog.FileName = "pumpflowrates.txt";

            if (saveFileDialog.ShowDialog(m_Plugin.Host.GetAppInfo().FormTop) == System.Windows.Forms.DialogResult.OK)
            {
                var file = new FileInfo(saveFileDialog.FileName);
                try
                {
                    using (var fs = file.Exists ? file.Open(FileMode.Create) : file.Create())
                    {
                        var writer = new StreamWriter(fs);
                        writer.Write(logger.Config.PumpFlowRates.ToString(CommandFormat.NoAddress));
                        writer.Close();
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(m_Plugin.Host.GetAppInfo().FormTop, ex.Message, Resources.String_DigitalChanConfig_ExportPumpFlowRates, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Only the file's first line is read and handed to PumpFlowRates.Parse, which updates the
        /// logger configuration directly; its boolean result decides validity. A missing file, an
        /// empty file or an exception all count as invalid and show an error box. On success, the
        /// pump flow editor is repopulated from the configuration.
        /// </summary>
        private void ImportPumpFlowRates(DeltaLogger logger)
        {
            var winForm = m_Plugin.Host.GetAppInfo().FormTop;
            var loggerVM = GetLoggerViewModel(logger);
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.CheckPathExists = true;
            openFileDialog.DefaultExt = "*.txt";

            if (openFileDialog.ShowDialog(winForm) == System.Windows.Forms.DialogResult.OK)
            {
                var file = new FileInfo(openFileDialog.FileName);
                bool valid = false;
                if(file.Exists)
                {
                    try
                    {
                        using(var fs = file.Open(FileMode.Open))
                        {

                            var reader = new StreamReader(fs);
                            var line = reader.ReadLine();
                            if (line != null)
                            {
                                valid = logger.Config.PumpFlowRates.Parse(line);
                            }
                            reader.Close();
                        }
                    }
                    catch
                    {}

                }
                if (!valid)
                {
                    System.Windows.Forms.MessageBox.Show(winForm, Resources.String_Import_FileInvalid, Resources.String_Import_FileInvalidTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                } else
                {
                    loggerVM.EditPumpFlowRatesViewModel.Populate();
                }
            }
        }
            

        /// <summary>
        /// Runs as a process on the logger with indeterminate progress, so it counts as logger
        /// processing while it lasts. A ping to a fixed host checks connectivity first. If that
        /// fails or throws, the host-not-found dialog is shown without trying FTP. Otherwise an
        /// FtpClient is built from the given address and credentials. A failed Connect whose last
        /// exception message starts with 503 or 530 is reported as a login failure, and any other
        /// failure as host not found.
        /// </summary>
        private void TestFTPDetails(DeltaLogger logger, string username, string password, string address)
        {
            // A fresh token object identifies this process run.
            object token = new object();
            logger.Process.StartProcess(token, Resources.String_Process_TestingFTPDetails, string.Empty, null, delegate(ProcessWorker process, object args, ProcessWorkerOutputArgs outputArgs)
            {
                process.IsIndeterminate = true;
                var vm = GetLoggerViewModel(logger, true);
                if (vm != null)
                {
                    System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                    bool status = true;
                    try
                    {
                        status = ping.Send("connectivity-check.example").Status == System.Net.NetworkInformation.IPStatus.Success;
                    }
                    catch (Exception)
                    {
                        status = false;

                    }
                    if (status)
                    {
                        // Username and password are passed as typed, including empty strings.
                        var credentials = new NetworkCredential(username, password);
                        var testftp = new FtpClient(new FtpClientSettings(address, credentials));
                        if (!(testftp.Connect(0)))
                        {
                            var ex = testftp.GetLastException();
                            if (ex.Message.StartsWith("503") || ex.Message.StartsWith("530"))
                            {
                                ShowDialog(Resources.String_Modem_LoginFailedTitle, Resources.String_Modem_LoginFailedBody, logger);
                            }
                            else
                            {
                                ShowDialog(Resources.String_Modem_LoginFailedTitle, Resources.String_Modem_HostNotFound, logger);
                            }
                            

                        }
                        else
                        {
                            ShowDialog(Resources.String_Modem_FTPTestSuccessfulTitle, Resources.String_Modem_FTPTestSuccessfulBody, logger);
                        }
                    }
                    else
                    {
                        ShowDialog(Resources.String_Modem_LoginFailedTitle, Resources.String_Modem_HostNotFound, logger);
                    }
                    
                }
            });
        }

        /// <summary>
        /// Makes the logger's view model current. KeepAlive is cleared on the previous logger and
        /// set on the new one, and a null logger just clears the selection. If the configuration is
        /// already populated, the view model is repopulated and the connected dialogs are shown
        /// now. Otherwise logger_ConfigPopulationSuccessful does both when population finishes.
        /// </summary>
        public void SelectLogger(DeltaLogger logger)
        {
            lock (selectLoggerLock)
            {
                if (m_ControlPanelViewModel.CurrentLogger != null)
                {
                    m_ControlPanelViewModel.CurrentLogger.Logger.KeepAlive = false;
                }
                if (logger == null)
                {
                    m_ControlPanelViewModel.CurrentLogger = null;
                    return;
                }
                var viewModel = GetLoggerViewModel(logger, true);
                if (logger.ConfigPopulated)
                {
                    viewModel.Populate();
                }
                // Settings are applied again on each selection, so the current mask and
                // custom-name flags take effect.
                ApplySettingsToLoggerVM(viewModel);
                m_ControlPanelViewModel.CurrentLogger = viewModel;
                logger.KeepAlive = true;

                if (logger.ConfigPopulated)
                {
                    ShowLoggerConnectedDialogs(viewModel);
                }
            }
        }

        /// <summary>
        /// The corrupt SD card warning takes precedence. Only when it is not shown are the invalid
        /// configuration list and the low battery warning considered.
        /// </summary>
        private void ShowLoggerConnectedDialogs(DeltaLoggerViewModel vm)
        {
            if (!this.ShowSDCardCorruptDialog(vm))
            {
                this.ShowInvalidConfigDialog(vm);
                this.ShowLowBatteryWarning(vm);
            }
        }


        /// <summary>
        /// Repeats the create-site dialog on a pool thread until a site is saved or the user
        /// cancels. The same view model is reused, so after a conflict the entered values remain
        /// for correction. OK is enabled only while IsValid holds. On OK, CheckForLoggerConflicts
        /// decides the outcome. Saved creates the logger, saves its configuration and selects it. A
        /// name, serial or phone conflict shows a message naming the conflicting site, and the loop
        /// runs again.
        /// </summary>
        private void CreateNewSite()
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                var createSiteViewModel = new CreateSiteViewModel(m_Context, m_Manager);
                DialogCommand[] commands = new DialogCommand[]
                {
                    new DialogCommand(Resources.String_Dialog_OK, DialogResult.Ok, null, 
                        p => createSiteViewModel.IsValid),
                    DialogButtonFactory.GetCancel(),
                };
                while (true)
                {
                    var dialog = new DialogViewModel(createSiteViewModel, Resources.String_CreateSite_CreateSite, commands);
                    ShowDialog(dialog);
                    // After a 200 ms pause, the view model's validation is forced before the
                    // thread blocks on the dialog.
                    Thread.Sleep(200);
                    createSiteViewModel.ForceValidation();
                    var result = dialog.Wait();
                    if (DialogResult.Ok.Equals(result))
                    {
                        var saveResponse = m_Manager.CheckForLoggerConflicts(createSiteViewModel.GetSiteArgs());
                        if (saveResponse.Status == DeltaSaveResponse.Saved)
                        {
                            var newLogger = m_Manager.CreateNewLogger(createSiteViewModel.GetSiteArgs());
                            newLogger.RequestSaveConfig();
                            SelectLogger(newLogger);
                            break;
                        }
                        else
                        {
                            string errorMessage = string.Empty;
                            string errorHeader = string.Empty;
                            // A status other than the three listed leaves both strings empty, so
                            // the error dialog appears without text and the loop repeats.
                            switch (saveResponse.Status)
                            {
                                case DeltaSaveResponse.SiteNameInUse:
                                    errorHeader = Resources.String_CreateSite_NameInUseHeader;
                                    errorMessage = string.Format(Resources.String_CreateSite_NameInUse, createSiteViewModel.SiteName, saveResponse.ConflictingSiteName);
                                    break;
                                case DeltaSaveResponse.SerialNumberInUse:
                                    errorHeader = Resources.String_CreateSite_SerialNumberInUseHeader;
                                    errorMessage = string.Format(Resources.String_CreateSite_SerialNumberInUse, createSiteViewModel.SerialNumber, saveResponse.ConflictingSiteName);
                                    break;
                                case DeltaSaveResponse.PhoneNumberInUse:
                                    errorHeader = Resources.String_CreateSite_PhoneNumberInUseHeader;
                                    errorMessage = string.Format(Resources.String_CreateSite_PhoneNumberInUse, createSiteViewModel.PhoneNumber, saveResponse.ConflictingSiteName);
                                    break;
                            }
                            DialogViewModel errorDialog = new DialogViewModel(errorMessage, errorHeader, DialogButtonFactory.GetOk());
                            ShowDialog(errorDialog);
                            errorDialog.Wait();
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                // Disposed once, on either exit path from the loop.
                createSiteViewModel.Dispose();
            });
        }

       
        /// <summary>
        /// Posts to the overview dispatcher, so it returns immediately and all window access
        /// happens on that thread. An existing window for the logger is shown and focused again.
        /// Otherwise a new one is created, registered and given a Closed handler that removes it
        /// from the dictionary.
        /// </summary>
        public void ShowCommandOverview(DeltaLogger logger)
        { 
            m_CommandOverviewDispatcher.BeginInvoke(new Action(() =>
            {
                if (m_CommandOverViewWindows.ContainsKey(logger))
                {
                    m_CommandOverViewWindows[logger].Show();
                    m_CommandOverViewWindows[logger].Focus();
                }
                else
                {
                    Window window = new Window();
                    window.Title = string.Format("Command Overview [{0}]", logger.ToString());
                    window.Closed += CommandOverviewWindow_Closed;
                    window.Content = new CommandOverviewControl
                    {
                        CurrentLogger = logger
                    };
                    m_CommandOverViewWindows.Add(logger, window);
                    window.Show();
                    window.Focus();
                }
            }));
        }

        /// <summary>
        /// A parameter that is not a DeltaLogger, including null, is ignored without any message.
        /// </summary>
        private static void LoggerCommandExecuted(object args, Action<DeltaLogger> method)
        {
            if (args is DeltaLogger)
            {
                method((args as DeltaLogger));
            }
        }

        /// <summary>
        /// Default can-execute rule for logger commands: the parameter must be a DeltaLogger that
        /// is not processing.
        /// </summary>
        private static bool CanExecuteLoggerCommand(object args)
        {
            return args is DeltaLogger && !(args as DeltaLogger).Process.IsProcessing;
        }

        /// <summary>
        /// Cancel is offered only while a process is running, can be cancelled and has not already
        /// been asked to stop, so the button is disabled after the first click.
        /// </summary>
        private static bool CanExecuteCancelCommand(DeltaLogger logger)
        {
            return logger != null && logger.Process.IsProcessing && logger.Process.IsCancellable && !logger.Process.IsCancelled;
        }

        /// <summary>
        /// These three open a tray of the cached view model in a closable dialog through
        /// ShowConfigView. GetLoggerViewModel is called without creation.
        /// </summary>
        private void OpenNetworkTestView(DeltaLogger logger)
        {
            var vm = GetLoggerViewModel(logger);
            ShowConfigView(Resources.String_NetworkTest, vm.NetworkTestViewModel, logger);
        }

        private void OpenSignalTestView(DeltaLogger logger)
        {
            var vm = GetLoggerViewModel(logger);
            ShowConfigView(Resources.String_TrayTitle_SignalStrengthTest, vm.InstallationTray.SignalTestViewModel, logger);
        }

        private void OpenInstallationView(DeltaLogger logger)
        {
            var vm = GetLoggerViewModel(logger);
            ShowConfigView(Resources.String_CurrentValues_TrayTitle, vm.InstallationTray, logger);
        }


        /// <summary>
        /// Lets the user choose how a disconnected logger is programmed. The FTP details view model
        /// is tied to the remote data tray and gets its own test command. The fresh content object
        /// is the value the Program button returns from Wait, so comparing against it tells Program
        /// apart from Cancel or any other close. The chosen mode is passed on, with the FTP URI
        /// only for FTP; a credential built from the entered username and password is always
        /// passed.
        /// </summary>
        private void OpenProgramRemoteView(DeltaLogger logger)
        {
            ThreadPool.QueueUserWorkItem(p =>
            {
                var vm = GetLoggerViewModel(logger);
                var content = new object();
                var ftpVM = new FTPDetailsViewModel(logger, vm.RemoteDataTray);
                ftpVM.TestFTPCommand = new RelayCommand(s => TestFTPDetails(logger, ftpVM.FtpUsername, ftpVM.FtpPassword, ftpVM.FtpAddress));
                var queryComms = new QueryRemoteCommsViewModel(ftpVM);
                var programCommand = new DialogCommand(Resources.String_Program, content, null,
                    o => queryComms.IsValid()
                    );
                var dialog = new DialogViewModel(queryComms, Resources.String_ProgramChanges, programCommand, DialogButtonFactory.GetCancel());
                ShowDialog(dialog, logger);
                if (content.Equals(dialog.Wait()))
                {
                    ProgramChanges(logger, true, queryComms.CommsMode, queryComms.CommsMode == CommunicationMethod.FTP ? ftpVM.GetFTPUri() : null, new NetworkCredential(ftpVM.FtpUsername, ftpVM.FtpPassword));
                }
            });
        }

        /// <summary>
        /// Refreshes the FTP details, then shows the readback tray with a Readback button. For SMS
        /// the button needs at least one channel selected; for other methods it needs the tray to
        /// be valid. Only the Readback button's result starts Readback, which reads its options
        /// from the same tray.
        /// </summary>
        private void OpenReadbackView(DeltaLogger logger)
        {
            ThreadPool.QueueUserWorkItem(p =>
            {
                var loggerVM = GetLoggerViewModel(logger);
                var content = new object();
                loggerVM.ReadbackTray.FtpDetails.Populate();
                var okCommand = new DialogCommand(Resources.String_Readback, content, null,
                    o => {
                        if (loggerVM.ReadbackTray.SelectedCommsMethod == CommunicationMethod.SMS)
                        {
                            return loggerVM.ReadbackTray.Channels.Any(c => c.IsSelected);
                        }
                        else
                        {
                            return loggerVM.ReadbackTray.IsValid();
                        }
                    });
                var dialog = new DialogViewModel(loggerVM.ReadbackTray, Resources.String_ProgramReadback_ReadbackOptions, 
                    okCommand, DialogButtonFactory.GetCancel());
                ShowDialog(dialog, logger);
                if (content.Equals(dialog.Wait()))
                {
                    Readback(logger);
                }
            });
        }

        /// <summary>
        /// The Close button's action is the content's own RequestClose.
        /// </summary>
        private void ShowConfigView(string header, ViewModelBase content, DeltaLogger logger)
        {
            var dialog = new DialogViewModel(content, header,
                new DialogCommand(Resources.String_MultiProgram_Close, new object(), content.RequestClose));
            ShowDialog(dialog, logger);
        }

        /// <summary>
        /// Public entry point for the same queued create-site flow that the panel command starts.
        /// </summary>
        public void OpenCreateSiteDialog()
        {
            this.CreateNewSite();
        }

        #region Misc
        
        /// <summary>
        /// True only if every tray reports valid; it stops at the first invalid one. A view model
        /// with no trays counts as valid.
        /// </summary>
        private bool IsConfigValid(DeltaLoggerViewModel viewModel)
        {
            foreach (var tray in viewModel.Trays)
            {
                if (!tray.IsValid())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Collects the errors of every tray, unlike IsConfigValid, which stops early, so the error
        /// list shows all problems at once.
        /// </summary>
        private List<ValidationErrorViewModel> GetValidationErrors(DeltaLoggerViewModel viewModel)
        {
            List<ValidationErrorViewModel> errors = new List<ValidationErrorViewModel>();
            foreach (var tray in viewModel.Trays)
            {
                errors.AddRange(tray.GetValidationErrors());
            }
            return errors;
        }

        /// <summary>
        /// Returns the cached view model or, with createIfNew, builds and caches one. Without
        /// createIfNew, an unknown logger gives null, which callers must handle. A new view model
        /// gets the shared commands, per-logger FTP test and remote setup commands, hooked events
        /// and the current display settings before it is cached. The logger's
        /// ConfigPopulationSuccessful event stays hooked until CloseLoggerViewModel removes it.
        /// </summary>
        private DeltaLoggerViewModel GetLoggerViewModel(DeltaLogger logger, bool createIfNew = false)
        {
            lock (loggerViewModelLock)
            {
                DeltaLoggerViewModel vm = null;
                if (!m_LoggerViewModels.ContainsKey(logger))
                {
                    if (createIfNew)
                    {
                        //Note: only want to hook this event while it's open.
                        logger.ConfigPopulationSuccessful += new EventDelegate(logger_ConfigPopulationSuccessful);
                        vm = new DeltaLoggerViewModel(logger, ControlPanelViewModel, m_Context);
                        vm.RequestingClose += LoggerViewModel_RequestClose;
                        vm.ReadbackTray.ReadbackCommand = m_CommandReadback;
                        // The FTP test commands capture vm and logger and read the credentials at
                        // execution time, so they test whatever the user has typed by then.
                        vm.ReadbackTray.FtpDetails.TestFTPCommand = new RelayCommand(p => TestFTPDetails(logger, vm.ReadbackTray.FtpDetails.FtpUsername, vm.ReadbackTray.FtpDetails.FtpPassword, vm.ReadbackTray.FtpDetails.FtpAddress));
                        vm.ReadbackTray.RequestRemoteSetupCommand = new RelayCommand(p => RequestRemoteSetupCommand(logger), p => CanRequestRemoteSetup(logger));
                        vm.RemoteDataTray.TestFTPCommand = new RelayCommand(p => TestFTPDetails(logger, vm.RemoteDataTray.FtpUsername, vm.RemoteDataTray.FtpPassword, vm.RemoteDataTray.FtpAddress));
                        vm.EditConfigCommand = m_CommandSelectLogger;
                        vm.QuickReadbackCommand = m_CommandQuickReadback;
                        vm.ChannelsConfigTray.EditPumpFlowRatesCommand = m_CommandEditPumpFlowRates;
                        vm.ChannelsConfigTray.SaveFlowDataCommand = m_CommandSaveFlowTable;
                        vm.ChannelsConfigTray.ReadFlowDataCommand = m_CommandReadFlowTable;
                        vm.HookEvents();
                        ApplySettingsToLoggerVM(vm);
                        m_LoggerViewModels.Add(logger, vm);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    vm = m_LoggerViewModels[logger];
                }
                return vm;
            }
            
        }

        /// <summary>
        /// Creates the view model if needed and puts it in the panel list once; the Contains check
        /// keeps repeated detections from adding duplicates.
        /// </summary>
        private DeltaLoggerViewModel AddLogger(DeltaLogger logger)
        {
            lock (loggerViewModelLock)
            {
                DeltaLoggerViewModel vm = GetLoggerViewModel(logger, true);
                if (!(ControlPanelViewModel.Loggers.Contains(vm)))
                {
                    ControlPanelViewModel.Loggers.Add(vm);
                }
                return vm;
            }
        }

        /// <summary>
        /// Tears down a view model only when its logger is no longer connected. It leaves the cache
        /// and the panel list, its event hooks are removed, it is disposed, and its command
        /// overview window is closed on the window's own dispatcher. Whether or not it was torn
        /// down, if it is the current view model the selection is cleared.
        /// </summary>
        private void CloseLoggerViewModel(DeltaLoggerViewModel viewModel)
        {
                if (viewModel != null && m_LoggerViewModels.ContainsKey(viewModel.Logger))
                {
                    if (!viewModel.Logger.IsConnected)
                    {
                        lock (loggerViewModelLock)
                        {
                            m_LoggerViewModels.Remove(viewModel.Logger);
                        }
                        ControlPanelViewModel.Loggers.Remove(viewModel);
                        viewModel.Logger.ConfigPopulationSuccessful -= new EventDelegate(logger_ConfigPopulationSuccessful);
                        viewModel.RequestingClose -= LoggerViewModel_RequestClose;
                        viewModel.UnhookEvents();
                        viewModel.Dispose();
                        // Invoke is synchronous, so the window is closed before this method
                        // continues. The window's Closed handler then drops it from the
                        // dictionary.
                        m_CommandOverviewDispatcher.Invoke(new Action(() =>
                        {
                            if (m_CommandOverViewWindows.ContainsKey(viewModel.Logger))
                            {
                                var window = m_CommandOverViewWindows[viewModel.Logger];
                                window.Dispatcher.Invoke(new Action(() =>
                                {
                                    window.Close();
                                }));
                            }
                        }));
                    }
                    if (viewModel == ControlPanelViewModel.CurrentLogger)
                    {
                        SelectLogger(null);
                    }
                }
            
        }

        #endregion

        #region Dialogs

        /// <summary>
        /// The panel view model doubles as the host whose Dialogs collection the UI shows.
        /// </summary>
        private IDialogHost GetDialogHost()
        {
            return ControlPanelViewModel;
        }

        /// <summary>
        /// Shutdown order: the stopping flag is set first, and all command overview windows are
        /// closed synchronously on their thread. Then the dispatcher loop is asked to end, the
        /// multi-program controller is closed, and every open panel dialog is closed. The window
        /// collection is copied with ToArray because each window's Closed handler removes it from
        /// the dictionary during the loop.
        /// </summary>
        public void Stop()
        {
            m_Stopping = true;
            m_CommandOverviewDispatcher.Invoke(new Action(() => 
            {
                foreach (var window in m_CommandOverViewWindows.Values.ToArray())
                {
                    window.Close();
                }
            }));
            m_CommandOverviewDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
            if (m_MultiProgramController != null)
            {
                m_MultiProgramController.Close();
            }
            foreach (var dialog in ControlPanelViewModel.Dialogs.ToArray())
            {
                dialog.Close();
            }
        }

        /// <summary>
        /// Returns true when the configuration is valid and shows nothing. Otherwise it shows the
        /// full error list for the logger and returns false, so callers can use it as a gate.
        /// </summary>
        private bool ShowInvalidConfigDialog(DeltaLoggerViewModel loggerVM)
        {
            if (!IsConfigValid(loggerVM))
            {
                var validationList = new ValidationErrorListViewModel
                    {
                        ErrorDescription = string.Format(Resources.String_Dialog_ConfigErrorsDetected, loggerVM.DisplayName)
                    };
                validationList.Errors.AddRange(GetValidationErrors(loggerVM));
                var dialog = new DialogViewModel(validationList, Resources.String_Dialog_ConfigErrorsDetectedTitle, DialogButtonFactory.GetOk());

                ShowDialog(dialog, loggerVM.Logger);
                
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the logger failure warning when IsSDCorrupt holds, and returns whether it did.
        /// </summary>
        private bool ShowSDCardCorruptDialog(DeltaLoggerViewModel loggerVM)
        {
            if (IsSDCorrupt(loggerVM.Logger))
            {
                var dialog = new DialogViewModel(Resources.String_Dialog_LoggerFailure, Resources.String_Dialog_WarningTitle, DialogButtonFactory.GetOk());

                ShowDialog(dialog, loggerVM.Logger);
                return true;
                
            }
            return false;
        }

        /// <summary>
        /// Acts only on a connected logger: it sends an ImmediateValues command and reads the
        /// battery voltage from it. A PrimeFlo3 warns at 5.6 V or below. For other loggers, the
        /// expression groups as (no modem and at most 3.05 V) or (modem and at most 5.5 V) or (eco
        /// flag and at most 3.9 V). For example, a logger without a modem but with the eco flag, at
        /// 3.5 V, fails the first test, skips the second and warns on the third. Returns whether a
        /// warning was shown.
        /// </summary>
        private bool ShowLowBatteryWarning(DeltaLoggerViewModel loggerVM)
        {
            var logger = loggerVM.Logger;
            if (logger.IsConnected)
            {
                // The command is sent with IgnoreRevisionAndAddress, and its battery field is read
                // straight afterwards.
                ImmediateValues cmd = new ImmediateValues("#","d");
                logger.SendCommand(cmd, CommandFormat.IgnoreRevisionAndAddress);
                if (logger.Config.LoggerInformation.LoggerType.Value == "PrimeFlo3")
                {                               
                   if (cmd.LoggerBatteryVolts.Value <= 5.6)
                   {
                                DialogViewModel lowBatteryDialog = new DialogViewModel(string.Format(Resources.String_LowBattery, logger.Config.LoggerInformation.SerialNumber.Value), Resources.String_LowBatteryTitle, DialogButtonFactory.GetOk());

                                ShowDialog(lowBatteryDialog, loggerVM.Logger);
                                return true;
                   }
                   else
                   {
                       return false;
                   }
                        
                }
                else if (!logger.Config.LoggerInformation.HasModem.Value.Value && cmd.LoggerBatteryVolts.Value <= 3.05 || (logger.Config.LoggerInformation.HasModem.Value.Value && cmd.LoggerBatteryVolts.Value <= 5.5 || (logger.Config.LoggerInformation.EcoFlag.Value && cmd.LoggerBatteryVolts.Value <= 3.9)))                        
                {
                    var dialog = new DialogViewModel(string.Format(Resources.String_LowBattery, logger.Config.LoggerInformation.SerialNumber.Value), Resources.String_LowBatteryTitle, DialogButtonFactory.GetOk());

                    ShowDialog(dialog, loggerVM.Logger);
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Returns true at once when there are no warnings. Otherwise only an explicit Yes in the
        /// warnings dialog allows programming to continue.
        /// </summary>
        private bool ShowProgrammingWarnings(DeltaLoggerViewModel vm, IEnumerable<string> warnings)
        {
            if (warnings.Count() > 0)
            {
                var dialog = new DialogViewModel(new ConfigWarningsViewModel(warnings),
                    Resources.String_Dialog_WarningTitle, DialogButtonFactory.GetYesNo());
                ShowDialog(dialog, vm.Logger);
                dialog.Wait();

                return DialogResult.Yes.Equals(dialog.Result);

            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Builds the list of warnings shown before programming. A commissioning mode flag of true
        /// adds one warning and a missing (null) flag adds another; false adds none. For loggers
        /// reporting a modem that are not PrimeFlo3, FTP use requires an address, username and
        /// password, and the non-FTP route requires a host number. Each empty field adds its own
        /// warning.
        /// </summary>
        private IEnumerable<string> GetProgrammingWarnings(DeltaLoggerViewModel vm)
        {
            List<string> warnings = new List<string>();
            var configCommisioningMode = vm.Logger.Config.CommisioningMode.CommisioningModeFlag.Value;
            if (configCommisioningMode != null && configCommisioningMode == true)
            {
                warnings.Add(Resources.String_Warning_CommisioningModeOn);
            }
            else
                if (configCommisioningMode == null)
            {
                warnings.Add(Resources.String_Warning_CommisioningModeFrieght);
            }
            // HasModem.Value == true is false both for false and for a missing value, so those
            // loggers skip the remote checks.
            if (vm.Logger.Config.LoggerInformation.HasModem.Value == true && !vm.Logger.IsPrimeFlo3)
            {
                if (vm.RemoteDataTray.UseFTP)
                {
                    if (string.IsNullOrEmpty(vm.RemoteDataTray.FtpAddress))
                    {
                        warnings.Add(Resources.String_Warning_FTPAddress);
                    }
                    if (string.IsNullOrEmpty(vm.RemoteDataTray.FtpUsername))
                    {
                        warnings.Add(Resources.String_Warning_FTPUsername);
                    }
                    if (string.IsNullOrEmpty(vm.RemoteDataTray.FtpPassword))
                    {
                        warnings.Add(Resources.String_Warning_FTPPassword);
                    }
                }
                if (!vm.RemoteDataTray.UseFTP)
                {
                    if (string.IsNullOrEmpty(vm.RemoteDataTray.HostNumber))
                    {
                        warnings.Add(Resources.String_Warning_HostPhoneNumber);
                    }
                }
            }

            return warnings;
        }

        #region ShowDialog methods

        /// <summary>
        /// These convenience overloads all end in ShowDialog(DialogViewModel, DeltaLogger). Dialogs
        /// shown without a logger are not closed on disconnect.
        /// </summary>
        public DialogViewModel ShowDialog(object header, object content)
        {
            return ShowDialog(header, content, null);
        }

        public void ShowDialog(DialogViewModel dialog)
        {
            ShowDialog(dialog, null);
        }

        /// <summary>
        /// Builds a dialog with only an OK button for the given header and content, shows it, and
        /// returns it so the caller can wait on it.
        /// </summary>
        public DialogViewModel ShowDialog(object header, object content, DeltaLogger logger)
        {
            var dialog = new DialogViewModel(content, header, DialogButtonFactory.GetOk());
            dialog.Content = content;
            dialog.Header = header;
            ShowDialog(dialog, logger);
            return dialog;
        }

        /// <summary>
        /// Adding the dialog to the host's Dialogs collection is what makes it visible. With a
        /// logger, the dialog is also recorded so RemoveAllLoggerDialogs can close it when that
        /// logger disconnects.
        /// </summary>
        public void ShowDialog(DialogViewModel dialog, DeltaLogger logger)
        {
            GetDialogHost().Dialogs.Add(dialog);
            if (logger != null)
            {
                lock (m_LoggerDialogs)
                {
                    if (!m_LoggerDialogs.ContainsKey(logger))
                    {
                        m_LoggerDialogs.Add(logger, new List<DialogViewModel>());
                    }

                    m_LoggerDialogs[logger].Add(dialog);
                }
            }
        }

        /// <summary>
        /// Takes a snapshot of the logger's dialogs and removes its entry under the lock. It then
        /// closes each dialog and removes it from the host outside the lock.
        /// </summary>
        public void RemoveAllLoggerDialogs(DeltaLogger logger)
        {
                if (logger != null && m_LoggerDialogs.ContainsKey(logger))
                {
                    DialogViewModel[] dialogs;
                    lock (m_LoggerDialogs)
                    {
                        dialogs = m_LoggerDialogs[logger].ToArray();
                        m_LoggerDialogs.Remove(logger);
                    }
                    foreach (var dialog in dialogs)
                    {
                        dialog.Close();
                        GetDialogHost().Dialogs.Remove(dialog);
                    }
                }
        }
       

        #endregion


        #endregion

        #region Misc Dialogs

        /// <summary>
        /// Turns a logger off. Every channel is disabled and the modem transmit and receive
        /// intervals are set to None in its configuration. Any cached view model's channel modules
        /// and remote data tray are refreshed to show this. A connected logger is then programmed
        /// with these changes without programming warnings, though the date and time question is
        /// still asked. A null logger throws ArgumentNullException.
        /// </summary>
        public void DisableLogging(DeltaLogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            foreach (var ch in logger.Config.Channels)
            {
                ch.Configuration.Enabled.Value = false;
            }
            logger.Config.ModemPowerSchedule.TransmitInterval.Value = TimeInterval.None;
            logger.Config.ModemPowerSchedule.RecieveInterval.Value = TimeInterval.None;
            
            var vm = GetLoggerViewModel(logger);
            if (vm != null)
            {
                foreach (var channelVM in vm.ChannelsConfigTray.ChannelModules)
                {
                    channelVM.Populate();
                }
                vm.RemoteDataTray.Populate();
            }
            
            if (logger.IsConnected)
            {
                //Sets all channels Off in the logger to remove errors due to any channels still ON
                     ProgramChanges(logger, false, CommunicationMethod.Either);
            }
 
        }

        #endregion

        #region Helpers

        
        /// <summary>
        /// Logger command with the default can-execute rule: the parameter must be an idle
        /// DeltaLogger.
        /// </summary>
        private RelayCommand MakeLoggerCommand(Action<DeltaLogger> method)
        {
            return new RelayCommand(p => LoggerCommandExecuted(p, method), CanExecuteLoggerCommand);
        }

        /// <summary>
        /// Logger command with a custom rule. A null parameter disables it; any other parameter is
        /// cast to DeltaLogger before the predicate runs.
        /// </summary>
        private RelayCommand MakeLoggerCommand(Action<DeltaLogger> method, Predicate<DeltaLogger> canExecute)
        {
            return new RelayCommand(p => LoggerCommandExecuted(p, method), p => p != null && canExecute((DeltaLogger)p));
        }

        /// <summary>
        /// Copies the panel's display settings into one view model. It sets the site ID mask when
        /// enabled and an empty mask otherwise, and sets the custom-name flag on every channel
        /// module and on its secondary logging channel if it has one.
        /// </summary>
        private void ApplySettingsToLoggerVM(DeltaLoggerViewModel vm)
        {
            if (IsSiteIDMaskEnabled)
            {
                vm.LoggerInformationTray.SiteIDMask = SiteIDMask;
            }
            else
            {
                vm.LoggerInformationTray.SiteIDMask = string.Empty;
            }
            foreach (var chVM in vm.ChannelsConfigTray.ChannelModules)
            {
                chVM.DisplayCustomName = DisplayCustomWINSName;
                if (chVM.SecondaryLoggingChannel != null)
                {
                    chVM.SecondaryLoggingChannel.DisplayCustomName = DisplayCustomWINSName;
                }
            }
        }

        private void ApplySettingsToLoggerVMs()
        {
            foreach (var vm in m_LoggerViewModels.Values)
            {
                ApplySettingsToLoggerVM(vm);
            }
        }

        /// <summary>
        /// A serial number equal to the literal "&lt;NO DATA&gt;" is what marks the SD card as
        /// corrupt for the dialogs above.
        /// </summary>
        private bool IsSDCorrupt(DeltaLogger logger)
        {
            return logger.Config.SerialNumber == "<NO DATA>";
        }

        /// <summary>
        /// Compares against the logger behind the current view model. With nothing selected it
        /// returns false, so Select stays enabled.
        /// </summary>
        private bool IsLoggerSelected(DeltaLogger logger)
        {
            return ControlPanelViewModel.CurrentLogger != null && logger == ControlPanelViewModel.CurrentLogger.Logger;
        }

        #endregion

        #region Other Stuff

        private IEnumerable<ViewModelBase> GetViewModels(ViewModelBase root)
        {
            foreach (var property in root.GetType().GetProperties())
            {
                if (property.CanRead)
                {
                    foreach (var iface in property.PropertyType.GetInterfaces())
                    {
                        (string.Format("{0}", iface)).Contains("ViewModel");
                    }
                }
            }
            return null;
        }

        #endregion
        /// <summary>
        /// After batch programming writes a logger, its cached view model is repopulated; loggers
        /// without one are skipped.
        /// </summary>
        private void m_MultiProgramController_LoggerProgrammed(object sender, ProgrammedLoggedArgs e)
        {
            var vm = GetLoggerViewModel(e.Logger);
            if (vm != null)
            {
                vm.Populate();
            }
        }

        private void m_Manager_LocalLoggerDisconnected(object sender, ConnectionChangedEventArgs e)
        {
            OnLoggerDisconnected(e.ChangedLogger);
        }

        private void m_Manager_LocalLoggerDetected(object sender, LoggerConnectedEventArgs e)
        {
            OnLoggerConnected(e);
        }

        /// <summary>
        /// Forwards to LoggerErrorsOccurred, which filters the reports before showing anything.
        /// </summary>
        private void m_Manager_LoggerErrorsOccurred(object sender, ErrorEventArgs e)
        {
            LoggerErrorsOccurred(e.Logger, e.Errors);
        }

        /// <summary>
        /// Blocks the manager's thread until the user answers. Only No cancels sending, so closing
        /// the dialog any other way lets the messages go.
        /// </summary>
        private void m_Manager_QueryRemoteMessaging(object sender, RemoteQueryEventArgs e)
        {
            var dialog = new DialogViewModel(string.Format(Resources.String_Dialog_SendingSMS, e.NumberOfCommands),
                                                         Resources.String_Dialog_SendingSMSTitle, DialogButtonFactory.GetYesNo());
            ShowDialog(dialog);
            dialog.Wait();
            if (DialogResult.No.Equals(dialog.Result))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// If a view model is cached, its installation tray is repopulated whatever the outcome. On
        /// success, unless a multi-program session is enabled, a dialog reports either that
        /// commands were sent or that there were no changes, naming the site and serial number, and
        /// the battery is then checked. A failure shows nothing here.
        /// </summary>
        private void m_Manager_LoggerProgramCompleted(object sender, ProgramCompletedEventArgs e)
        {
            string output = string.Empty;
            var vm = GetLoggerViewModel(e.Logger);
            if (vm != null)
            {
                vm.InstallationTray.Populate();
            }
            if (e.Success)
            {
                if (m_MultiProgramController == null || !m_MultiProgramController.Enabled)
                {
                    var subject = string.Format("{0} ({1})", e.Logger.Config.SiteName, e.Logger.Config.SerialNumber);

                    if (e.SentCommands)
                    {
                        ShowDialog(Resources.String_Program_Success,
                            string.Format(Resources.String_Process_ProgrammingSuccessful, subject));
                    }
                    else
                    {
                        ShowDialog(Resources.String_Programming_NoChangesTitle,
                            string.Format(Resources.String_Programming_NoChangesContent, subject));
                    }
                    if (vm != null)
                    {
                        ShowLowBatteryWarning(vm);
                    }
                }
                
            }//End of Program Success
        }

        /// <summary>
        /// Options are read from the readback tray again at completion to find which route was
        /// used. A successful local readback (Either) asks a follow-up question: PrimeFlo3 units
        /// may have their data folders removed, and other loggers may have logging disabled through
        /// DisableLogging. A successful FTP or SMS readback only confirms that the request was
        /// sent. A failure shows a dialog only for FTP or SMS; a failed local readback shows
        /// nothing here.
        /// </summary>
        private void m_Manager_LoggerReadbackCompleted(object sender, TaskCompleteEventArgs e)
        {
            var vm = GetLoggerViewModel(e.Logger);
            if (vm != null)
            {
                var options = vm.ReadbackTray.GetReadBackOptions();
                var subject = string.Format("{0} ({1})", e.Logger.Config.SiteName, e.Logger.Config.SerialNumber);
                if (e.Success)
                {
                    if (options.CommunicationMode == CommunicationMethod.Either)
                    {
                        if (e.Logger.IsPrimeFlo3)
                        {
                            var dialog = new DialogViewModel("Do you want to delete all data from the PrimeFlo3 unit?",
                                                             Resources.String_Dialog_ReadbackCompleteTitle, DialogButtonFactory.GetYesNo());
                            ShowDialog(dialog, e.Logger);
                            dialog.Wait();
                            // The type check guards the cast, so a result that is not a
                            // DialogResult is treated like No.
                            if (dialog.Result is DialogResult && (DialogResult)dialog.Result == DialogResult.Yes)
                            {
                                var cmds = new List<DeltaCommand>();
                                // Five directories are removed through one SendCommands call, in
                                // the order listed.
                                cmds.Add(new RemoveDirectory("#", "d", "LOGDATA", true));
                                cmds.Add(new RemoveDirectory("#", "d", "COPDATA", true));
                                cmds.Add(new RemoveDirectory("#", "d", "ALMDATA", true));
                                cmds.Add(new RemoveDirectory("#", "d", "SMSDATA", true));
                                cmds.Add(new RemoveDirectory("#", "d", "OUTBOX", true));
                                e.Logger.SendCommands(cmds);
                            }
                        }
                        else
                        {
                            var dialog = new DialogViewModel(string.Format(Resources.String_Dialog_ReadbackSuccessfulCaption, subject),
                                                             Resources.String_Dialog_ReadbackCompleteTitle, DialogButtonFactory.GetYesNo());
                            ShowDialog(dialog, e.Logger);
                            dialog.Wait();
                            if (dialog.Result is DialogResult && (DialogResult)dialog.Result == DialogResult.Yes)
                            {
                                DisableLogging(e.Logger);
                            }
                        }
                    }
                    else
                    {
                        // Either an FTP or SMS readback, not a comms device readback
                        var dialog = new DialogViewModel(string.Format(Resources.String_Dialog_ReadbackRequestSent, subject),
                                                Resources.String_Dialog_ReadbackRequestSentTitle, DialogButtonFactory.GetOk());
                        ShowDialog(dialog, e.Logger);
                        dialog.Wait();
                    }
                }
                else
                {
                    string title = string.Empty;
                    string content = string.Empty;
                    if (options.CommunicationMode != CommunicationMethod.Either)
                    {
                        switch (options.CommunicationMode)
                        {
                            case CommunicationMethod.FTP:
                                title = Resources.String_Dialog_FTPReadbackFailedTitle;
                                content = Resources.String_Dialog_FTPReadbackFailed;
                                break;
                            case CommunicationMethod.SMS:
                                title = Resources.String_Dialog_SMSReadbackFailedTitle;
                                content = Resources.String_Dialog_SMSReadbackFailed;
                                break;
                        }
                        var dialog = new DialogViewModel(string.Format(content, subject),
                                                         title, DialogButtonFactory.GetOk());
                        ShowDialog(dialog, e.Logger);
                    }
                }
            }
        }

        /// <summary>
        /// A Yes from the user sets e.Cancel to true; any other answer leaves it false.
        /// </summary>
        private void m_Manager_AbortCurrentTest(object sender, AbortSignalTestEventArgs e)
        {
            var dialog = new DialogViewModel(Resources.String_SignalStrengthTest_TestInProgress,
                Resources.String_SignalStrengthTest_TestInProgressTitle, DialogButtonFactory.GetYesNo());
            ShowDialog(dialog);
            e.Cancel = DialogResult.Yes.Equals(dialog.Wait());
        }

        /// <summary>
        /// The view model itself requests the close. The same rule applies as on disconnect, so a
        /// connected logger's view model stays cached.
        /// </summary>
        private void LoggerViewModel_RequestClose(object sender, EventArgs e)
        {
            this.CloseLoggerViewModel(sender as DeltaLoggerViewModel);
        }

        /// <summary>
        /// Raised by the logger, and the work is marshalled through m_Context.Invoke. The view
        /// model is repopulated if cached, and the connected dialogs are shown only for the
        /// selected logger, completing what SelectLogger deferred.
        /// </summary>
        private void logger_ConfigPopulationSuccessful(object sender)
        {
            m_Context.Invoke(new Action(() =>
            {
                if (sender is DeltaLogger)
                {
                    var vm = GetLoggerViewModel((DeltaLogger)sender);
                    if (vm != null)
                    {
                        vm.Populate();
                    }
                    if (ControlPanelViewModel.HasSelectedLogger && ControlPanelViewModel.CurrentLogger.Logger == (DeltaLogger)sender)
                    {
                        this.ShowLoggerConnectedDialogs(vm);
                    }
                }
            }));
        }

        /// <summary>
        /// Runs on the overview dispatcher thread, where the window lives. The logger is recovered
        /// from the window's CommandOverviewControl and its entry is removed, so the same logger
        /// gets a new window next time.
        /// </summary>
        private void CommandOverviewWindow_Closed(object sender, EventArgs e)
        {
            var content = (sender as Window).Content as CommandOverviewControl;
            m_CommandOverViewWindows.Remove(content.CurrentLogger);
            (sender as Window).Closed -= CommandOverviewWindow_Closed;
        }

        /// <summary>
        /// Splits on single spaces and parses the first two pieces as invariant-culture floats; any
        /// further pieces are ignored. For example, "0.25 3.1" gives depth 0.25 and flow 3.1, and
        /// "1 2 extra" is also accepted. A line with fewer than two pieces hits the index error and
        /// returns false. A leading or doubled space yields an empty piece that fails to parse. A
        /// comma decimal such as "0,25" is rejected under invariant culture.
        /// </summary>
        private bool ValidateFlowDepth(string flowDepth, out double depth, out double flow)
        {
            depth = 0.0;
            flow = 0.0;

            var array = flowDepth.Split(new char[] { ' ' });
            for (var i = 0; i < 2; i++)
            {
                try
                {
                    var val = array[i];
                    if (i == 0)
                    {
                        if (!double.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out depth))
                        {
                            return false;
                        }

                    }
                    else if (i == 1)
                    {
                        if (!double.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out flow))
                        {
                            return false;
                        }
                    }
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
    }
}
