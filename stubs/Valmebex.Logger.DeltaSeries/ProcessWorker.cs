// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): a long task of a logger, run on its own thread with progress and cancel.
using System;
using System.ComponentModel;
using System.Threading;

namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// What a process hands back; nothing more is kept here.
    /// </summary>
    public class ProcessWorkerOutputArgs : EventArgs
    {
    }

    /// <summary>
    /// The work of a process, run on its own thread.
    /// </summary>
    public delegate void ProcessWorkerDelegate(ProcessWorker process, object args, ProcessWorkerOutputArgs outputArgs);

    /// <summary>
    /// Runs one long task of a logger at a time, with its name, comments, progress and whether it can be and has
    /// been cancelled; tells each change.
    /// </summary>
    public class ProcessWorker : INotifyPropertyChanged
    {
        private readonly object m_Lock = new object();
        private string m_Name = string.Empty;
        private string m_Comments = string.Empty;
        private bool m_IsProcessing;
        private bool m_IsIndeterminate;
        private bool m_IsCancellable;
        private bool m_IsCancelled;
        private int m_Progress;
        private int m_MaxProgress = 100;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return m_Name; }
            private set { m_Name = value; OnPropertyChanged("Name"); }
        }

        public string Comments
        {
            get { return m_Comments; }
            private set { m_Comments = value ?? string.Empty; OnPropertyChanged("Comments"); OnPropertyChanged("HasComments"); }
        }

        public bool HasComments
        {
            get { return m_Comments.Length > 0; }
        }

        public bool IsProcessing
        {
            get { return m_IsProcessing; }
            private set { m_IsProcessing = value; OnPropertyChanged("IsProcessing"); }
        }

        public bool IsIndeterminate
        {
            get { return m_IsIndeterminate; }
            set { m_IsIndeterminate = value; OnPropertyChanged("IsIndeterminate"); }
        }

        public bool IsCancellable
        {
            get { return m_IsCancellable; }
            set { m_IsCancellable = value; OnPropertyChanged("IsCancellable"); }
        }

        /// <summary>
        /// Gets or sets whether the process was asked to stop; its work checks this and ends.
        /// </summary>
        public bool IsCancelled
        {
            get { return m_IsCancelled; }
            set { m_IsCancelled = value; OnPropertyChanged("IsCancelled"); }
        }

        /// <summary>
        /// Gets or sets the progress that stands for done.
        /// </summary>
        public int MaxProgress
        {
            get { return m_MaxProgress; }
            set { m_MaxProgress = value; OnPropertyChanged("MaxProgress"); OnPropertyChanged("ProgressPercentage"); }
        }

        public double ProgressPercentage
        {
            get { return m_MaxProgress <= 0 ? 0 : Math.Min(100.0, 100.0 * m_Progress / m_MaxProgress); }
        }

        /// <summary>
        /// Starts a process unless one is running; false where one is. <paramref name="completed"/>, where given,
        /// runs once the process has ended.
        /// </summary>
        public bool StartProcess(object token, string name, string comments, object args, ProcessWorkerDelegate work, Action completed = null)
        {
            lock (m_Lock)
            {
                if (m_IsProcessing)
                {
                    return false;
                }
                m_Progress = 0;
                m_MaxProgress = 100;
                IsCancelled = false;
                IsCancellable = false;
                IsIndeterminate = false;
                Name = name;
                Comments = comments;
                IsProcessing = true;
            }
            var thread = new Thread(() =>
            {
                try
                {
                    work(this, args, new ProcessWorkerOutputArgs());
                }
                finally
                {
                    IsProcessing = false;
                }
                completed?.Invoke();
            });
            thread.IsBackground = true;
            thread.Start();
            return true;
        }

        /// <summary>
        /// Reports progress, out of <see cref="MaxProgress"/>, and what the process is doing.
        /// </summary>
        public void Update(int progress, string comments)
        {
            m_Progress = progress;
            OnPropertyChanged("ProgressPercentage");
            Comments = comments;
        }

        /// <summary>
        /// Reports what the process is doing.
        /// </summary>
        public void Update(string comments)
        {
            Comments = comments;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
