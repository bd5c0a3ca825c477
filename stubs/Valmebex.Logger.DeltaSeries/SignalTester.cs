// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): runs a logger's signal test and fetches its results.
using System;
using System.Threading;
using Valmebex.Logger.DeltaSeries.Commands;

namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// Tests a logger's modem signal: it samples the signal <see cref="SampleCount"/> times, every
    /// <see cref="SampleInterval"/> seconds, after <see cref="DelayBeforeStart"/> seconds.
    /// </summary>
    public class SignalTester
    {
        /// <summary>
        /// The results of a signal test.
        /// </summary>
        public class SignalTestResultsArgs : EventArgs
        {
            public SignalTestResultsArgs(SignalTestResults results)
            {
                Results = results;
                NetworkName = results.NetworkName.Value;
            }

            public SignalTestResults Results { get; private set; }

            public string NetworkName { get; private set; }
        }

        private readonly DeltaLogger m_Logger;
        private bool m_IsTesting;

        public SignalTester(DeltaLogger logger)
        {
            m_Logger = logger;
            SampleInterval = 10;
            SampleCount = 6;
        }

        /// <summary>
        /// Raised when a test starts or ends.
        /// </summary>
        public event EventHandler IsTestingChanged;

        public int SampleInterval { get; set; }

        public int SampleCount { get; set; }

        public ushort DelayBeforeStart { get; set; }

        public bool IsTesting
        {
            get { return m_IsTesting; }
            private set
            {
                m_IsTesting = value;
                IsTestingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool HasResults { get; private set; }

        /// <summary>
        /// Gets the results fetched last, or null.
        /// </summary>
        public SignalTestResults TestResults { get; private set; }

        /// <summary>
        /// Starts a test as the logger's process, which waits until the logger has finished it or it is cancelled.
        /// </summary>
        public void StartSignalTest()
        {
            m_Logger.Process.StartProcess(this, "Signal test", string.Empty, null, (process, args, output) =>
            {
                IsTesting = true;
                try
                {
                    process.IsCancellable = true;
                    var setup = new SignalTestSetup("#", "d");
                    setup.SampleInterval.Value = SampleInterval;
                    setup.SampleCount.Value = SampleCount;
                    setup.DelayBeforeStart.Value = DelayBeforeStart;
                    if (!m_Logger.SendCommand(setup))
                    {
                        return;
                    }
                    process.MaxProgress = DelayBeforeStart + SampleInterval * SampleCount;
                    var results = new SignalTestResults("#", "d");
                    for (int waited = 0; !process.IsCancelled; waited++)
                    {
                        process.Update(waited, string.Empty);
                        if (m_Logger.SendCommand(results) && results.TestStatus.Value != SignalStatus.Testing)
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                    if (process.IsCancelled)
                    {
                        m_Logger.SendCommand(new Abort("#", "d"));
                    }
                }
                finally
                {
                    IsTesting = false;
                }
            });
        }

        /// <summary>
        /// Fetches the results of the last test on another thread, and hands them to <paramref name="resultsReady"/>.
        /// </summary>
        public void GetLatestResults(EventHandler<SignalTestResultsArgs> resultsReady)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                var results = new SignalTestResults("#", "d");
                HasResults = m_Logger.SendCommand(results) && results.TestStatus.Value == SignalStatus.Finished
                    && results.Samples.Count > 0;
                TestResults = results;
                resultsReady(this, new SignalTestResultsArgs(results));
            });
        }
    }
}
