/*
 * Drives a GSM network test on a connected logger and shows its results. DoTestAsync hands DoTest
 * to the logger's process runner, but only when nothing else is processing. DoTest sends the test
 * command, counts down on a one-second timer, then polls the unit every second until it reports
 * finished, reports an error, or the worker is cancelled. A finished poll feeds GetLatestResults,
 * which copies the unit's result list into Results and sets the date, HasResults and ShowResults
 * values the view binds to. GetLatestResultsAsync fetches the same data on a thread-pool thread
 * without running a test, and the start and fetch commands are both refused while the logger
 * process is busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;
using System.Windows;
using Valmebex.Logger.DeltaSeries;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.Logger.DeltaSeries.Commands;
using System.Threading;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
	public class GSMNetworkTestViewModel : ViewModelBase
	{

		#region Property Declarations

		/// <summary>
		/// Receives the error and no-service dialogs raised from DoTest through its Dialogs
		/// collection.
		/// </summary>
		IDialogHost m_DialogHost;
		/// <summary>
		/// Dialog that can be used to show the user a modal window
		/// </summary>
		public IDialogHost DialogHost
		{
			get
			{
				return m_DialogHost;
			}
			set
			{
				m_DialogHost = value;
				OnPropertyChanged(() => DialogHost);
			}
		}

	    /// <summary>
	    /// Set on entry to DoTest and cleared in its finally block, so cancellation, exceptions and
	    /// early returns all reset it; CancelTestCommand can only execute while it is true.
	    /// </summary>
	    bool m_IsTesting;
	    /// <summary>
	    /// Indicates whether a test is being performed
	    /// </summary>
	    public bool IsTesting
	    {
	        get { return m_IsTesting; }
	        set { m_IsTesting = value; OnPropertyChanged(()=>IsTesting); }
	    }
	    /// <summary>
	    /// Filled in GetLatestResults from the unit's start date plus the time of day of its start
	    /// time.
	    /// </summary>
	    DateTime m_ResultsDateAndTime;
	    /// <summary>
	    /// Gets or sets the date and time that the test results last relate to
	    /// </summary>
	    public DateTime ResultsDateAndTime
	    {
	        get { return m_ResultsDateAndTime; }
	        set { m_ResultsDateAndTime = value; OnPropertyChanged(()=>ResultsDateAndTime); }
	    }
	    RelayCommand m_CancelTestCommand;
	    /// <summary>
	    /// Cancels the test if the test is cancellable
	    /// </summary>
	    public RelayCommand CancelTestCommand
	    {
	        get { return m_CancelTestCommand; }
	        set { m_CancelTestCommand = value; OnPropertyChanged(()=>CancelTestCommand); }
	    }
	    RelayCommand m_StartTestCommand;
	    /// <summary>
	    /// Starts the network test
	    /// </summary>
	    public RelayCommand StartTestCommand
	    {
	        get { return m_StartTestCommand; }
	        set { m_StartTestCommand = value; OnPropertyChanged(()=>StartTestCommand); }
	    }
	    RelayCommand m_GetLatestResultsCommand;
	    /// <summary>
	    /// Gets the latest results from the unit for the most recent test
	    /// </summary>
	    public RelayCommand GetLatestResultsCommand
	    {
	        get { return m_GetLatestResultsCommand; }
	        set { m_GetLatestResultsCommand = value; OnPropertyChanged(()=>GetLatestResultsCommand); }
	    }
	    RelayCommand m_HideResultsCommand;
	    /// <summary>
	    /// Hides the test results
	    /// </summary>
	    public RelayCommand HideResultsCommand
	    {
	        get { return m_HideResultsCommand; }
	        set { m_HideResultsCommand = value; OnPropertyChanged(()=>HideResultsCommand); }
	    }
	    bool m_HasResults;
	    /// <summary>
	    /// Indicates whether results are available or not
	    /// </summary>
	    public bool HasResults
	    {
	        get { return m_HasResults; }
	        set { m_HasResults = value; OnPropertyChanged(()=>HasResults); }
	    }

		/// <summary>
		/// Its Process feeds the can-execute checks of the commands and runs DoTest in the
		/// background.
		/// </summary>
		DeltaLogger m_Logger;
		/// <summary>
		/// Gets the <see cref="DeltaLogger"/> for the view model
		/// </summary>
		public DeltaLogger Logger
		{
			get { return m_Logger; }
			private set {m_Logger = value; OnPropertyChanged(()=>Logger); }
		}
		
		/// <summary>
		/// Not assigned by the constructor; the context passed there goes only to the Results
		/// collection.
		/// </summary>
		IContext m_Context;
		/// <summary>
		/// Gets or sets the <see cref="IContext"/> for the view model
		/// </summary>
		public IContext Context
		{
			get { return m_Context; }
			set { m_Context = value; OnPropertyChanged(()=>Context); }
		}

	    bool m_ShowResults;
	    /// <summary>
	    /// Gets or sets whether the results are displayed
	    /// </summary>
	    public bool ShowResults
	    {
	        get { return m_ShowResults; }
	        set { m_ShowResults = value; OnPropertyChanged(()=> ShowResults); }
	    }

	    /// <summary>
	    /// Only the constructor assigns this; GetLatestResults clears and refills the same
	    /// instance, so the collection the view is bound to is never swapped.
	    /// </summary>
	    ContextCollection<NetworkResult> m_Results;
	    /// <summary>
	    /// Gets or sets the results
	    /// </summary>
	    public ContextCollection<NetworkResult> Results
	    {
	        get { return m_Results; }
	        private set { m_Results = value; OnPropertyChanged(()=>Results); }
	    }

		/// <summary>
		/// DoTest resets this to 1 at the start of every run, so the countdown always lasts one
		/// second and one progress step whatever was set before; DoTestAsync still reads the
		/// earlier value for the first status message.
		/// </summary>
		int m_TimeToTestStart;
		/// <summary>
		/// Gets or sets the time from now to test start in seconds
		/// </summary>
		public int TimeToTestStart
		{
			get { return m_TimeToTestStart; }
			set { m_TimeToTestStart = value; OnPropertyChanged(()=>TimeToTestStart); }
		}

		#endregion

		/// <summary>
		/// Results is created around the given context before any command is wired, and the
		/// countdown starts at 1.
		/// </summary>
		public GSMNetworkTestViewModel(DeltaLogger logger, IContext context, IDialogHost dialogHost)
		{
			DialogHost = dialogHost;
			Logger = logger;
			m_Results = new ContextCollection<NetworkResult>(context);
			TimeToTestStart = 1;

			// Start and fetch share one guard: both are refused while the logger process is
			// processing, which keeps a manual results fetch from overlapping a running test.
			StartTestCommand = new RelayCommand(p =>
			                                    	{
			                                    		DoTestAsync();
			                                    	},
			                                    p =>
			                                    	{
			                                    		return !Logger.Process.IsProcessing;
			                                    	});

            HideResultsCommand = new RelayCommand(p =>
                                                    {
                                                        ShowResults = false;
                                                    });

			// Cancel only raises the process's cancel flag, which also turns this command's own
			// check false so it cannot be pressed twice; DoTest checks worker.IsCancelled on each
			// one-second pass and then sends Abort.
			CancelTestCommand = new RelayCommand(p =>
			                                     	{
													    Logger.Process.IsCancelled = true;
			                                     	},
			                                     p =>
			                                     	{
													    return (Logger.Process.IsCancellable & !Logger.Process.IsCancelled & IsTesting);
			                                     	});

			GetLatestResultsCommand = new RelayCommand(p =>
			                                           	{
			                                           		GetLatestResultsAsync();
			                                           	},
			                                           p =>
			                                           	{
			                                           		return !Logger.Process.IsProcessing;
			                                           	});
		}



		/// <summary>
		/// Runs on the logger's process worker. With the countdown fixed at 1, the timer fires
		/// after 1000 ms, secondsLeft drops from 1 to 0, progress becomes 1 of 1, the timer is
		/// stopped and inCountDown cleared, and from the next loop pass the unit is polled for
		/// results. If the first send of the test command returns false, the method ends without a
		/// dialog.
		/// </summary>
		private void DoTest(ProcessWorker worker, object state, ProcessWorkerOutputArgs outputArgs)
		{
			IsTesting = true;
			try
			{
				TimeToTestStart = 1;

				// Set the worker's progress level
				worker.MaxProgress = TimeToTestStart;
				worker.IsIndeterminate = false;
				worker.IsCancellable = true;

                NetworkTest networkTest = new NetworkTest("#", "d");
				// Delay carries the countdown in seconds, converted to the field's 16-bit type.
				networkTest.Delay.Value = Convert.ToInt16(this.TimeToTestStart);
				
                bool testRunning = true;

                if (Logger.SendCommand(networkTest))
				{
					NetworkResults results = new NetworkResults("#", "d");

					
					// Start waiting
					bool inCountDown = true;
					int secondsLeft = TimeToTestStart;

					// Timer callbacks run on thread-pool threads and share secondsLeft and
					// inCountDown with the polling loop below; Change(-1, -1) disables further
					// callbacks once zero is reached.
					Timer timer = null;
					if (TimeToTestStart > 0)
					{
						timer = new Timer(p =>
						                  	{
						                  		secondsLeft--;
						                  		worker.Update(worker.MaxProgress - secondsLeft, string.Format(Resources.String_NetworkTest_Waiting, secondsLeft));
						                  		if (secondsLeft == 0)
						                  		{
						                  			timer.Change(-1, -1);
						                  			inCountDown = false;
						                  		}
						                  	}, null, 1000, 1000);
					}

					// Each pass sleeps 1000 ms, so cancellation and status polls happen about once
					// a second; failed polls and statuses other than the three handled leave
					// testRunning true, so polling continues.
					while (testRunning)
					{
						if (worker.IsCancelled)
						{
							// The return still runs the finally block, so IsTesting is cleared
							// after the abort is sent.
							Logger.SendCommand(new Abort("#", "d"));
							return;
						}

						if (!inCountDown)
						{
							worker.IsIndeterminate = true;		// We are waiting now using the provided timeout
							worker.Update(Resources.String_NetworkTest_PerformingTest);
                            List<EventReport> reports=new List<EventReport>();
							if (Logger.SendCommand(results, reports))
							{
								switch (results.TestStatus.Value)
								{
                                    case SignalStatus.Finished:
										{
											GetLatestResults(results);
											testRunning = false;
											break;
										}
                                    // Busy resends the original test command and keeps polling.
                                    case SignalStatus.Busy:
										{
											Logger.SendCommand(networkTest);
											break;
										}
                                    case SignalStatus.GeneralError:
                                    case SignalStatus.ServiceNotModified:
										{
                                            this.DialogHost.Dialogs.Add(new DialogViewModel(Resources.String_NetworkTest_NoService, Resources.String_NetworkTest, DialogButtonFactory.GetOk())); // If there is error, test fails
                                            testRunning = false;
											break;
										}
								}
							}
						}
						System.Threading.Thread.Sleep(1000);
					}
				}
			}
			catch (Exception e)
			{
				// Any exception, including one from the result or dialog calls, ends the test with
				// its message shown.
				this.DialogHost.Dialogs.Add(new DialogViewModel(e.Message, Resources.String_NetworkTest, DialogButtonFactory.GetOk()));
			}
			finally
			{
				IsTesting = false;
			}
		}


		/// <summary>
		/// Clears and refills Results rather than replacing it; ShowResults becomes true even when
		/// the unit returned no entries, in which case HasResults is false.
		/// </summary>
		public void GetLatestResults(NetworkResults results)
		{
			Results.Clear();
			foreach (NetworkResult r in results.Results)
			{
				Results.Add(r);
			}
		    var resultsDate = results.StartDate.Value;
		    // Only the time of day of StartTime is added: a start time of 14:30 gives StartDate
		    // plus 14 h 30 min.
		    ResultsDateAndTime = resultsDate.Add(results.StartTime.Value.TimeOfDay);
            HasResults = Results.Any();
            ShowResults = true;
		}


		/// <summary>
		/// Queues the fetch on the thread pool and returns at once; if the send fails, nothing
		/// changes and no message is shown.
		/// </summary>
		public void GetLatestResultsAsync()
		{
			ThreadPool.QueueUserWorkItem(p =>
			                             	{
			                             		NetworkResults results = new NetworkResults("#", "d");
			                             		if (Logger.SendCommand(results))
			                             		{
			                             			GetLatestResults(results);
			                             		}
			                             	});
		}


		/// <summary>
		/// Does nothing when the logger process is already busy.
		/// </summary>
		public void DoTestAsync()
		{
			object state = new object();

			if (!Logger.Process.IsProcessing)
			{
				Logger.Process.StartProcess(state, Resources.String_NetworkTest, string.Format(Resources.String_NetworkTest_Waiting, TimeToTestStart), null, DoTest);
			}
		}


	}
}
