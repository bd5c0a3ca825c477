/*
 * Backs the signal test panel. Populate copies the sample settings from the logger's signal
 * tester, and StartSignalTestCommand writes them back and starts a test. GetLastResultsCommand
 * fetches results, passing ResultsReady as the callback. The callback grades the average signal
 * strength, fills the shared LastResults object and sets ShowResults, which HideResultsCommand
 * clears. Both logger commands are disabled while the logger process is busy.
 */
using System;
using System.Linq;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class SignalTestViewModel : LoggerConfigTrayModule
    {
        private int m_SampleInterval;
        /// <summary>
        /// Sample interval to use when starting signal test.
        /// </summary>
        public int SampleInterval
        {
            get { return m_SampleInterval; }
            set { m_SampleInterval = value; OnPropertyChanged("SampleInterval"); }
        }

        private int m_SampleCount;
        /// <summary>
        /// Number of samples to take when starting signal test.
        /// </summary>
        public int SampleCount
        {
            get { return m_SampleCount; }
            set { m_SampleCount = value; OnPropertyChanged("SampleCount"); }
        }

        private int m_DelayBeforeStart;
        /// <summary>
        /// Delay before starting signal test.
        /// </summary>
        public int DelayBeforeStart
        {
            get { return m_DelayBeforeStart; }
            set { m_DelayBeforeStart = value; OnPropertyChanged("DelayBeforeStart"); }
        }

        /// <summary>
        /// Created once and changed in place by ResultsReady rather than replaced, so views bind to
        /// its own properties; TestTime starts at DateTime.MinValue.
        /// </summary>
        private SignalTestResultViewModel m_LastResults = new SignalTestResultViewModel();
        /// <summary>
        /// Results from signal test.
        /// </summary>
        public SignalTestResultViewModel LastResults
        {
            get { return m_LastResults; }
            set { m_LastResults = value; OnPropertyChanged("LastResults"); }
        }

        private RelayCommand m_StartSignalTestCommand;
        /// <summary>
        /// Command to start a new signal test.
        /// </summary>
        public RelayCommand StartSignalTestCommand
        {
            get { return m_StartSignalTestCommand; }
            private set { m_StartSignalTestCommand = value; OnPropertyChanged("StartSignalTestCommand"); }
        }

        private RelayCommand m_GetLastResultsCommand;
        /// <summary>
        /// Command to get the results from the last signal test.
        /// </summary>
        public RelayCommand GetLastResultsCommand
        {
            get { return m_GetLastResultsCommand; }
            private set { m_GetLastResultsCommand = value; OnPropertyChanged("GetLastResultsCommand"); }
        }
        /// <summary>
        /// Mirrors the tester's HasResults flag as read when the last results callback ran.
        /// </summary>
        private bool m_HasResults;

        public bool HasResults
        {
            get { return m_HasResults; }
            set { m_HasResults = value; OnPropertyChanged("HasResults"); }
        }

        /// <summary>
        /// Set true by every results callback, whether or not results exist, and reset only by
        /// HideResultsCommand.
        /// </summary>
        private bool m_ShowResults;

        public bool ShowResults
        {
            get { return m_ShowResults; }
            set { m_ShowResults = value; OnPropertyChanged("ShowResults"); }
        }

        private bool m_HasModem;
        public bool HasModem
        {
            get { return m_HasModem; }
            set { m_HasModem = value; OnPropertyChanged("HasModem"); }
        }


        private RelayCommand m_HideResultsCommand;

        public RelayCommand HideResultsCommand
        {
            get { return m_HideResultsCommand; }
            set
            {
                m_HideResultsCommand = value;

                OnPropertyChanged(() => HideResultsCommand);

            }
        }
        public SignalTestViewModel(DeltaLogger logger, IContext context)
            : base(logger, context)
        {
            // The CanExecute predicates read Logger.Process.IsProcessing each time they are
            // queried; the hide command has no predicate.
            StartSignalTestCommand = new RelayCommand(p => StartSignalTest(), p => !Logger.Process.IsProcessing);
            GetLastResultsCommand = new RelayCommand(p => GetLatestResults(), p => !Logger.Process.IsProcessing);
            HideResultsCommand = new RelayCommand(p => { ShowResults = false; });
        }

        private void StartSignalTest()
        {
            Logger.SignalTest.SampleInterval = SampleInterval;
            Logger.SignalTest.SampleCount = SampleCount;
            // Convert.ToUInt16 throws OverflowException when DelayBeforeStart is negative or above
            // 65535, and the test is then not started.
            Logger.SignalTest.DelayBeforeStart = Convert.ToUInt16(DelayBeforeStart);
            Logger.SignalTest.StartSignalTest();
        }

        private void GetLatestResults()
        {
            // The view model is updated only when the tester invokes the ResultsReady callback
            // passed here.
            Logger.SignalTest.GetLatestResults(ResultsReady);
        }

        private void ResultsReady(object sender, SignalTester.SignalTestResultsArgs args)
        {
            // Read from the tester rather than from args, and set before the branch that depends
            // on it.
            HasResults = Logger.SignalTest.HasResults;

            if (HasResults)
            {
                LastResults.TestTime = args.Results.SampleDateTime;
                LastResults.AverageSignal = Logger.SignalTest.TestResults.AverageSignalStrength;

                // Grades strictly above each threshold: 25.5 is Suitable, exactly 25 or 21 is
                // Borderline, and exactly 20 or lower is Fail.
                if (LastResults.AverageSignal > 25)
                {
                    LastResults.ResultReview = SignalTestResultReview.Suitable;
                }
                else if (LastResults.AverageSignal > 20)
                {
                    LastResults.ResultReview = SignalTestResultReview.Borderline;
                }
                else
                {
                    LastResults.ResultReview = SignalTestResultReview.Fail;
                }
                LastResults.RegisteredNetwork = args.NetworkName;

            }
            else
            {
                // Only the review changes here; TestTime, AverageSignal and RegisteredNetwork keep
                // the values from any earlier successful test.
                LastResults.ResultReview = SignalTestResultReview.NoResults;
            }
            ShowResults = true;
        }

        /// <summary>
        /// Nothing to hook, because results arrive through the callback passed in GetLatestResults.
        /// </summary>
        public override void HookEvents()
        {

        }

        public override void UnhookEvents()
        {

        }

        public override void Populate()
        {
            SampleCount = Logger.SignalTest.SampleCount;
            SampleInterval = Logger.SignalTest.SampleInterval;
            DelayBeforeStart = Logger.SignalTest.DelayBeforeStart;
            // The cast unboxes the field value and requires it to hold a bool.
            HasModem = (bool)Logger.Config.LoggerInformation.HasModem.Value;
        }
    }

    /// <summary>
    /// Bindable result record that ResultsReady fills one property at a time.
    /// </summary>
    public class SignalTestResultViewModel : ViewModelSlim
    {
        private DateTime m_TestTime = DateTime.MinValue;
        public DateTime TestTime
        {
            get { return m_TestTime; }
            set { m_TestTime = value; OnPropertyChanged("TestTime"); }
        }

        private string m_RegisteredNetwork = string.Empty;

        public string RegisteredNetwork
        {
            get { return m_RegisteredNetwork; }
            set { m_RegisteredNetwork = value; OnPropertyChanged("RegisteredNetwork"); }
        }

        private SignalTestResultReview m_ResultReview;
        
        /// <summary>
        /// Overall review of the signal test results.
        /// </summary>
        public SignalTestResultReview ResultReview
        {
            get { return m_ResultReview; }
            set { m_ResultReview = value; OnPropertyChanged("ResultReview"); }
        }
        private double m_AverageSignal;
        /// <summary>
        /// Average signal strength resulting from the test.
        /// </summary>
        public double AverageSignal
        {
            get { return m_AverageSignal; }
            set { m_AverageSignal = value; OnPropertyChanged("AverageSignal"); }
        }

    }
}
