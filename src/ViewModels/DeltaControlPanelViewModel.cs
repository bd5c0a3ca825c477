using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq.Expressions;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// Hosts the connected loggers, the current selection and the queue of dialogs. It keeps
    /// HasDialogs, HasSelectedLogger and NumberOfConnectedLoggers in step with them.
    /// </summary>
    public class DeltaControlPanelViewModel : ViewModelBase, IConfigModule, IDialogHost
    {
        #region Variables
        /// <summary>
        /// Holds thsi current context.
        /// </summary>
        private IContext m_Context;

        /// <summary>
        /// Field for <see cref="Loggers"/>
        /// </summary>
        private ContextCollection<DeltaLoggerViewModel> m_ConnectedLoggers;

        /// <summary>
        /// Field for <see cref="CurrentLogger"/>
        /// </summary>
        private DeltaLoggerViewModel m_CurrentLogger;

        /// <summary>
        /// Field for <see cref="HasSelectedLogger"/>
        /// </summary>
        private bool m_HasSelectedLogger;

        /// <summary>
        /// Field for <see cref="Dialogs"/>
        /// </summary>
        private ContextCollection<DialogViewModel> m_Dialogs;

        /// <summary>
        /// Field for <see cref="HasDialogs"/>
        /// </summary>
        private bool m_HasDialogs;

        /// <summary>
        /// Field for <see cref="QuickReadBackCommand"/>
        /// </summary>
        private RelayCommand m_QuickReadBackCommand;

        /// <summary>
        /// Field for <see cref="ReadBackCommand"/>
        /// </summary>
        private RelayCommand m_ReadBackCommand;

        /// <summary>
        /// Field for <see cref="CancelCommand"/>
        /// </summary>
        private RelayCommand m_CancelCommand;

        /// <summary>
        /// Field for <see cref="NumberOfConnectedLoggers"/>
        /// </summary>
        int m_NumberOfConnectedLoggers;

        /// <summary>
        /// Field for <see cref="CreateSiteCommand"/>
        /// </summary>
        private RelayCommand m_CreateSiteCommand;

        /// <summary>
        /// Field for <see cref="ShowCommandOverviewCommand"/>
        /// </summary>
        private RelayCommand m_ShowCommandOverviewCommand;

        /// <summary>
        /// Field for <see cref="MultiProgramProgramCommand"/>
        /// </summary>
        private RelayCommand m_MultiProgramCommand;

        /// <summary>
        /// Field for <see cref="SaveConfigurationCommand"/>
        /// </summary>
        private RelayCommand m_SaveConfigurationCommand;

        /// <summary>
        /// Field for <see cref="HasNewLogger"/>
        /// </summary>
        private bool m_HasNewLogger;

        /// <summary>
        /// Field for <see cref="ShowSignalTestViewCommand"/>
        /// </summary>
        private RelayCommand m_ShowSignalTestViewCommand;

        /// <summary>
        /// Field for <see cref="ShowNetworkTestViewCommand"/>
        /// </summary>
        private RelayCommand m_ShowNetworkTestViewCommand;

        /// <summary>
        /// Field for <see cref="ShowInstallationViewCommand"/>
        /// </summary>
        private RelayCommand m_ShowInstallationViewCommand;

        /// <summary>
        /// Field for <see cref="ProgramAllCommand"/>
        /// </summary>
        private RelayCommand m_ProgramAllCommand;

        /// <summary>
        /// Field for <see cref="ProgramChangesCommand"/>
        /// </summary>
        private RelayCommand m_ProgramChangesCommand;
        #endregion Variables

        #region Events
        /// <summary>
        /// Raised only when the logger count has grown, after NumberOfConnectedLoggers has been
        /// updated.
        /// </summary>
        public event EventHandler NewLoggerConnected;
        #endregion Events

        #region Properties


        /// <summary>
        /// Indicates that a new logger was connected. Used to update the auto-sync summary.
        /// </summary>
        public bool HasNewLogger
        {
            get
            {
                return m_HasNewLogger;
            }
            private set
            {
                m_HasNewLogger = value;
                OnPropertyChanged(() => this.HasNewLogger);
            }
        }

        public RelayCommand ShowSignalTestViewCommand
        {
            get { return m_ShowSignalTestViewCommand; }
            set
            {
                m_ShowSignalTestViewCommand = value;
                OnPropertyChanged(() => this.ShowSignalTestViewCommand);
            }
        }

        public RelayCommand ShowNetworkTestViewCommand
        {
            get { return m_ShowNetworkTestViewCommand; }
            set
            {
                m_ShowNetworkTestViewCommand = value;
                OnPropertyChanged(() => this.ShowNetworkTestViewCommand);
            }
        }

        public RelayCommand ShowInstallationViewCommand
        {
            get { return m_ShowInstallationViewCommand; }
            set
            {
                m_ShowInstallationViewCommand = value;
                OnPropertyChanged(() => this.ShowInstallationViewCommand);
            }
        }


        /// <summary>
        /// Command bound to the Save commands.
        /// </summary>
        public RelayCommand SaveConfigurationCommand
        {
            get { return m_SaveConfigurationCommand; }
            set
            {
                m_SaveConfigurationCommand = value;
                OnPropertyChanged("SaveConfigurationCommand");
            }
        }

        /// <summary>
        /// Command bound to the multi program buttons.
        /// </summary>
        public RelayCommand MultiProgramProgramCommand
        {
            get { return m_MultiProgramCommand; }
            set
            {
                m_MultiProgramCommand = value;
                OnPropertyChanged("MultiProgramProgramCommand");
            }
        }

        public RelayCommand ShowCommandOverviewCommand
        {
            get { return m_ShowCommandOverviewCommand; }
            set
            {
                m_ShowCommandOverviewCommand = value;
                OnPropertyChanged("ShowCommandOverviewCommand");
            }
        }

        public RelayCommand ProgramAllCommand
        {
            get { return m_ProgramAllCommand; }
            set
            {
                m_ProgramAllCommand = value;
                OnPropertyChanged(() => this.ProgramAllCommand);
            }
        }

        public RelayCommand ProgramChangesCommand
        {
            get { return m_ProgramChangesCommand; }
            set
            {
                m_ProgramChangesCommand = value;
                OnPropertyChanged(() => this.ProgramChangesCommand);
            }
        }

        /// <summary>
        /// The command used to create a site in the Plugin.
        /// </summary>
        public RelayCommand CreateSiteCommand
        {
            get { return m_CreateSiteCommand; }
            set
            {
                m_CreateSiteCommand = value;
                OnPropertyChanged("CreateSiteCommand");
            }
        }


        /// <summary>
        /// Gets a count of the number of connected loggers.
        /// </summary>
        public int NumberOfConnectedLoggers
        {
            get { return m_NumberOfConnectedLoggers; }
            set
            {
                m_NumberOfConnectedLoggers = value;
                OnPropertyChanged("NumberOfConnectedLoggers");
            }
        }

        public RelayCommand CancelCommand
        {
            get { return m_CancelCommand; }
            set
            {
                m_CancelCommand = value;
                OnPropertyChanged("CancelCommand");
            }
        }

        public RelayCommand ReadBackCommand
        {
            get { return m_ReadBackCommand; }
            set
            {
                m_ReadBackCommand = value;
                OnPropertyChanged("ReadBackCommand");
            }
        }

        public RelayCommand QuickReadBackCommand
        {
            get { return m_QuickReadBackCommand; }
            set
            {
                m_QuickReadBackCommand = value;
                OnPropertyChanged("QuickReadBackCommand");
            }
        }

        /// <summary>
        /// Indicates that there are one or more dialogs ready to be displayed.
        /// </summary>
        public bool HasDialogs
        {
            get
            {
                return m_HasDialogs;
            }
            private set
            {

                m_HasDialogs = value;
                OnPropertyChanged("HasDialogs");
            }
        }

        /// <summary>
        /// Collection of dialogs to be rendered.
        /// </summary>
        public IList<DialogViewModel> Dialogs
        {
            // Items added or removed through this list go straight to m_Dialogs, so the same
            // CollectionChanged handler wires their close requests.
            get { return m_Dialogs; }
        }

        /// <summary>
        /// Indicates that there is a logger selected.
        /// </summary>
        public bool HasSelectedLogger
        {
            get { return m_HasSelectedLogger; }
            private set
            {
                m_HasSelectedLogger = value;
                OnPropertyChanged("HasSelectedLogger");
            }
        }

        /// <summary>
        /// The currently selected logger
        /// </summary>
        public DeltaLoggerViewModel CurrentLogger
        {
            get { return m_CurrentLogger; }
            // The old logger is deselected before the new one is selected, so assigning the
            // current logger again leaves it selected.
            set
            {
                // Mark that the previous logger is no longer
                if (m_CurrentLogger != null)
                {
                    m_CurrentLogger.IsSelected = false;
                }

                // Mark that this logger is selected
                if (value != null)
                {
                    value.IsSelected = true;
                }
                m_CurrentLogger = value;

                // Update the selected property
                HasSelectedLogger = (m_CurrentLogger != null);

                // HasSelectedLogger has already been updated by the time CurrentLogger is
                // announced.
                OnPropertyChanged("CurrentLogger");
            }
        }

        /// <summary>
        /// Teh collection of currently connected and loaded loggers.
        /// </summary>
        public ContextCollection<DeltaLoggerViewModel> Loggers
        {
            get { return m_ConnectedLoggers; }
            set
            {
                m_ConnectedLoggers = value;
                OnPropertyChanged("Loggers");
            }
        }

        #endregion Properties

        #region Constructors


        public DeltaControlPanelViewModel(IContext context)
        {
            // Both handlers are attached before any item can be added, so every dialog gets its
            // RequestingClose subscription and every count change is seen.
            m_Dialogs = new ContextCollection<DialogViewModel>(context);
            m_Dialogs.CollectionChanged += m_Dialogs_CollectionChanged;
            m_Context = context;
            m_ConnectedLoggers = new ContextCollection<DeltaLoggerViewModel>(context);
            m_ConnectedLoggers.CollectionChanged += ConnectedLoggers_CollectionChanged;
        }


        #endregion Constructors

        #region Methods

        /// <summary>
        /// Schedules a dialog to be displayed. All <see cref="DialogViewModel.CanClose"/> must be true to close this dialog view. 
        /// </summary>
        public void DisplayDialog(DialogViewModel dialog)
        {
            // Adding raises CollectionChanged, which subscribes to the dialog's RequestingClose
            // and sets HasDialogs.
            m_Dialogs.Add(dialog);
        }

        /// <summary>
        /// Method to remove a dialog.
        /// </summary>
        public void RemoveDialog(DialogViewModel dialog)
        {
            // Removing raises CollectionChanged, which unsubscribes from RequestingClose and
            // recomputes HasDialogs.
            m_Dialogs.Remove(dialog);
        }

        public void HookEvents()
        {
        }

        public void UnhookEvents()
        {
        }

        public void Populate()
        {
        }

        #endregion Methods

        #region Event Members
        /// <summary>
        /// Handles the OnCollectionChanged event of the m_Dialogs object.  This keeps track of when dialogs are added and removed and
        /// updates the 'HasDialogs' property accordingly.
        /// </summary>
        private void m_Dialogs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //handle added & removed items from the collection
            if (e.NewItems != null)
            {
                // Each added dialog is wired so that its close request removes it from the list.
                foreach (object item in e.NewItems)
                {
                    (item as DialogViewModel).RequestingClose += OnDialogRequestClose;
                }
            }

            if (e.OldItems != null)
            {
                // Removed dialogs are unwired, so a later close request from them no longer
                // reaches this panel.
                foreach (object item in e.OldItems)
                {
                    (item as DialogViewModel).RequestingClose -= OnDialogRequestClose;
                }
            }

            // Recomputed from the count after every change rather than tracked per item.
            HasDialogs = (Dialogs.Count > 0);
        }

        /// <summary>
        /// Handles the CollectionChanged event of the connected loggers collection.
        /// </summary>
        private void ConnectedLoggers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The property still holds the count written during the previous change, so it serves
            // as the count before this one.
            int previous = NumberOfConnectedLoggers;
            NumberOfConnectedLoggers = m_ConnectedLoggers.Count;
            // Only growth counts as a new connection. Going from 2 to 3 loggers raises the event,
            // while 3 to 2 only updates the count. A single change that adds several loggers
            // raises the event once.
            if (m_ConnectedLoggers.Count > previous)
            {
                // Setting true and then false sends two change notifications, so bindings see the
                // new connection while the property rests at false afterwards.
                HasNewLogger = true;
                HasNewLogger = false;
                // The null check covers the case where nothing has subscribed.
                if (NewLoggerConnected != null)
                {
                    NewLoggerConnected(this, EventArgs.Empty);
                }
            }
        }

        private void OnDialogRequestClose(object sender, EventArgs e)
        {
            // Removing the sender triggers m_Dialogs_CollectionChanged, which unsubscribes this
            // handler from it and updates HasDialogs.
            Dialogs.Remove((DialogViewModel) sender);
        }
        #endregion Event Members
    }
}
