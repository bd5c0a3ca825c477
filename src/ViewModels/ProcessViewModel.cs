/*
 * Mirrors a ProcessWorker's state into bindable properties and offers a command that requests
 * cancellation. With a worker, the constructor creates the cancel command, stores the worker,
 * subscribes to its PropertyChanged and takes an initial snapshot. After that, every notification
 * from the worker copies all eight values again. With a null worker nothing is subscribed, the
 * properties keep their defaults (false, 0, empty string) and CancelCommand stays null. Disposing
 * removes the subscription.
 */
using System.ComponentModel;
using Valmebex.MVVM;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// Relays process information from a given process worker. If the process worker is null, it reports default values.
    /// </summary>
    public class ProcessViewModel : ViewModelBase
    {
        #region Process

        ProcessWorker m_Process;

        public ProcessWorker Process
        {
            get { return m_Process; }
            private set
            {
                m_Process = value;
                OnPropertyChanged("Process");
            }
        }

        #endregion

        #region IsProcessing

        bool m_IsProcessing;

        public bool IsProcessing
        {
            get { return m_IsProcessing; }
            set
            {
                m_IsProcessing = value;
                OnPropertyChanged("IsProcessing");
            }
        }

        #endregion

        #region IsCancellable

        bool m_IsCancellable;

        public bool IsCancellable
        {
            get { return m_IsCancellable; }
            private set
            {
                m_IsCancellable = value;
                OnPropertyChanged("IsCancellable");
            }
        }

        #endregion

        #region IsCancelled

        bool m_IsCancelled;

        public bool IsCancelled
        {
            get { return m_IsCancelled; }
            private set
            {
                m_IsCancelled = value;
                OnPropertyChanged("IsCancelled");
            }
        }

        #endregion

        #region ProcessComments

        private string m_ProcessComments = string.Empty;

        public string ProcessComments
        {
            get { return m_ProcessComments; }
            private set
            {
                m_ProcessComments = value;
                OnPropertyChanged("ProcessComments");
            }
        }

        #endregion

        #region HasProcessComments

        bool m_HasProcessComments;

        public bool HasProcessComments
        {
            get { return m_HasProcessComments; }
            private set
            {
                m_HasProcessComments = value;
                OnPropertyChanged("HasProcessComments");
            }
        }

        #endregion

        #region IsProcessIndeterminate

        bool m_IsProcessIndeterminate;

        public bool IsProcessIndeterminate
        {
            get { return m_IsProcessIndeterminate; }
            private set
            {
                m_IsProcessIndeterminate = value;
                OnPropertyChanged("IsProcessIndeterminate");
            }
        }

        #endregion

        #region ProcessProgress

        double m_ProcessProgress;

        public double ProcessProgress
        {
            get { return m_ProcessProgress; }
            private set
            {
                m_ProcessProgress = value;
                OnPropertyChanged("ProcessProgress");
            }
        }

        #endregion

        #region CancelCommand

        RelayCommand m_CancelCommand;
        public RelayCommand CancelCommand
        {
            get { return m_CancelCommand; }
            private set
            {
                m_CancelCommand = value;
                OnPropertyChanged("CancelCommand");
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of ProcessViewModel using the specified
        /// process worker to track.
        /// </summary>
        public ProcessViewModel(ProcessWorker process)
        {
            // A null worker is accepted and leaves this instance inert.
            if (process != null)
            {
                // Initalize resources
                CancelCommand = new RelayCommand(p => { Process.IsCancelled = true; }, p => { return CanExecuteCancelCommand(); });

                // Hook state change event
                Process = process;
                // The event subscription keeps this view model reachable from the worker until
                // OnDispose removes it.
                process.PropertyChanged += process_PropertyChanged;
                // Initial snapshot, because the handler fires only on later changes.
                UpdateProcessInfo();
            }
        }

        /// <summary>
        /// Ignores which property changed and refreshes every mirrored value.
        /// </summary>
        private void process_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Update state accordingly
            UpdateProcessInfo();
        }

        /// <summary>
        /// Each value goes through its setter, so each raises its own notification even when
        /// unchanged; DisplayName takes the worker's Name.
        /// </summary>
        private void UpdateProcessInfo()
        {
            if (Process != null)
            {
                IsProcessing = Process.IsProcessing;
                ProcessProgress = Process.ProgressPercentage;
                ProcessComments = Process.Comments;
                HasProcessComments = Process.HasComments;
                DisplayName = Process.Name;
                IsProcessIndeterminate = Process.IsIndeterminate;
                IsCancellable = Process.IsCancellable;
                IsCancelled = Process.IsCancelled;
            }
        }

        /// <summary>
        /// Cancellation is offered only while the worker is processing, cancellable and not yet
        /// cancelled, and the worker is read directly rather than the mirrored copies. For example,
        /// processing, cancellable and not cancelled gives true. Once the command sets IsCancelled
        /// on the worker, it gives false.
        /// </summary>
        private bool CanExecuteCancelCommand()
        {
            if (Process != null && Process.IsProcessing && Process.IsCancellable && !Process.IsCancelled)
                return true;
            return false;
        }

        /// <summary>
        /// Removes the handler added in the constructor before the base dispose runs. With a null
        /// worker there is nothing to remove.
        /// </summary>
        protected override void OnDispose()
        {
            if (Process != null)
                Process.PropertyChanged -= process_PropertyChanged;
            base.OnDispose();
        }
    }
}
