/*
 * Represents one logger in a multi-program list, pairing the DeltaLogger with a ProcessViewModel
 * that tracks its Process, plus state flags set by other code. Populate is called by the
 * constructor and can be called again later. It replaces the process view model and rebuilds
 * DisplayName from the config's description and serial number. Assigning Logger alone does not
 * call Populate, so both stay tied to the earlier logger until Populate runs.
 */
using System.Linq.Expressions;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class MultiProgramLoggerViewModel : ViewModelBase
    {
        #region Logger

        DeltaLogger m_Logger;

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

        #region ProcessModel

        ProcessViewModel m_ProcessModel;

        public ProcessViewModel ProcessModel
        {
            get { return m_ProcessModel; }
            private set
            {
                m_ProcessModel = value;
                OnPropertyChanged("ProcessModel");
            }
        }

        #endregion

        #region State

        ProgramState m_State;
        public ProgramState State
        {
            get { return m_State; }
            set
            {
                m_State = value;
                OnPropertyChanged(() => State);
            }
        }

        #endregion

        #region ICommands

        #region ProgramCommand

        RelayCommand m_ProgramCommand;

        public RelayCommand ProgramCommand
        {
            get { return m_ProgramCommand; }
            set
            {
                m_ProgramCommand = value;
                OnPropertyChanged("ProgramCommand");
            }
        }

        #endregion

        #region DisconnectedWhileProgramming

        bool m_DisconnectedWhileProgramming;

        public bool DisconnectedWhileProgramming
        {
            get { return m_DisconnectedWhileProgramming; }
            set
            {
                m_DisconnectedWhileProgramming = value;
                OnPropertyChanged("DisconnectedWhileProgramming");
            }
        }

        #endregion

        #region DisconnectedWhileBusy

        bool m_DisconnectedWhileBusy;

        public bool DisconnectedWhileBusy
        {
            get { return m_DisconnectedWhileBusy; }
            set
            {
                m_DisconnectedWhileBusy = value;
                OnPropertyChanged("DisconnectedWhileBusy");
            }
        }

        #endregion

        #region IsCompatible

        /// <summary>
        /// Read by MultiProgramViewModel when its logger collection changes, to work out
        /// HasCompatibleLoggers.
        /// </summary>
        bool m_IsCompatible;
        /// <summary>
        /// Indicates whether the Logger is compatible with the source Logger.
        /// </summary>
        public bool IsCompatible
        {
            get { return m_IsCompatible; }
            set
            {
                m_IsCompatible = value;
                OnPropertyChanged("IsCompatible");
            }
        }

        #endregion

        #endregion

        public MultiProgramLoggerViewModel(DeltaLogger logger)
        {
            this.Logger = logger;
            Populate();
        }

        /// <summary>
        /// On collection, the current process view model is disposed, which unhooks it from its
        /// worker's PropertyChanged.
        /// </summary>
        ~MultiProgramLoggerViewModel()
        {
            this.ProcessModel.Dispose();
        }

        public void Populate()
        {
            // The earlier process view model is disposed first so it stops listening to its worker
            // before being replaced.
            if (this.ProcessModel != null)
            {
                this.ProcessModel.Dispose();
            }
            // Logger must be non-null here. A null Process is accepted and gives a view model that
            // reports defaults.
            this.ProcessModel = new ProcessViewModel(this.Logger.Process);
            // Description and serial number are joined by one space; for example, description ABC
            // and serial 1234 give "ABC 1234".
            this.DisplayName = Logger.Config.LoggerDescription + " " + Logger.Config.SerialNumber;
        }
    }
}
