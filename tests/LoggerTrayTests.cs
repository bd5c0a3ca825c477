using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.UI.ViewModels;
using Valmebex.MVVM.Threading;
using Xunit;

namespace Valmebex.Logger.DeltaSeries.UI.Tests
{
    public class LoggerTrayTests
    {
        [Fact]
        public void LoggerInformationIsShownAndEditsLandInTheConfiguration()
        {
            DeltaLogger logger = AttachedLogger.Start(out DeltaManager manager);
            var tray = new LoggerInformationTray(logger, new DispatcherContext());
            tray.Populate();

            tray.Name = " Reservoir 3 ";
            tray.PhoneNumber = "+447700900123";
            // The overlong notes are rejected, and the configuration keeps its empty notes rather
            // than taking the invalid text.
            tray.Notes = new string('n', 111);
            tray.LoggingStartDate = new DateTime(2027, 1, 1);
            // An end date before the start date is reported under LoggingStartTime.
            tray.LoggingEndDate = new DateTime(2026, 1, 1);

            Assert.Equal("DS000001", tray.SerialNumber);
            Assert.Equal("Reservoir 3", logger.Config.SiteName);
            Assert.Equal("+447700900123", logger.Config.HostBlock.PhoneNumber.Value);
            Assert.Equal(string.Empty, logger.Config.HostBlock.Notes.Value);
            Assert.Equal(new[] { "LoggingStartTime", "Notes" }, tray.Errors.Keys.OrderBy(k => k));

            // Starting immediately opens the period to the last date, and stopping it brings back the dates chosen.
            tray.LoggingStartTime = new DateTime(2027, 1, 1, 6, 30, 0);
            tray.StartImmediatly = true;
            // Starting immediately moves the start date to today.
            Assert.Equal(DateTime.Today, logger.Config.LoggingControl.StartDate.Value.Date);
            tray.StartImmediatly = false;
            // Toggling twice more checks that the chosen dates survive repeated switching.
            tray.StartImmediatly = true;
            tray.StartImmediatly = false;
            // Date and time of day are held in separate properties, so both are recombined to
            // compare.
            Assert.Equal(new DateTime(2027, 1, 1, 6, 30, 0), tray.LoggingStartDate.Date + tray.LoggingStartTime.TimeOfDay);
            manager.Stop();
        }

        [Fact]
        public void AReadbackFillsTheConfigurationFromTheLoggerAndShowsItsProgress()
        {
            DeltaLogger logger = AttachedLogger.Start(out DeltaManager manager);
            logger.Config.SMSConfiguration.HostNumber1.Value = "+447700900999";
            Assert.True(logger.SendCommand(logger.Config.SMSConfiguration));
            // The sent value is changed locally, so only the readback can bring it back.
            logger.Config.SMSConfiguration.HostNumber1.Value = "0";
            var readback = new ReadbackViewModel(logger, new RemoteDataTray(logger, new DispatcherContext()), new DispatcherContext());
            readback.Populate();
            var process = new ProcessViewModel(logger.Process);
            bool sawProcessing = false;
            // IsProcessing is also false before the readback starts. The wait below needs
            // sawProcessing so that it cannot pass too early.
            process.PropertyChanged += (s, e) => sawProcessing |= process.IsProcessing;
            TaskCompleteEventArgs completed = null;
            bool processingWhenCompleted = true;
            // The completion event must come after the process is marked idle; this records the
            // state at that moment.
            manager.LoggerReadbackCompleted += (s, e) => { processingWhenCompleted = logger.Process.IsProcessing; completed = e; };

            Assert.Equal("Local Recorder", readback.CommsMethods.Single().DisplayString);
            Assert.Equal(CommunicationMethod.Local, readback.SelectedCommsMethod);
            ReadbackOptions options = readback.GetReadBackOptions();
            // Only the local method is shown, yet the options ask for either method.
            Assert.Equal(CommunicationMethod.Either, options.CommunicationMode);
            logger.Readback(options);

            Assert.True(AttachedLogger.WaitFor(() => sawProcessing && !process.IsProcessing && completed != null));
            Assert.True(completed.Success);
            Assert.False(processingWhenCompleted);
            Assert.Equal(100, process.ProcessProgress);
            Assert.Equal("+447700900999", logger.Config.SMSConfiguration.HostNumber1.Value);
            // Values filled by the readback are not counted as local changes.
            Assert.False(logger.Config.SMSConfiguration.HasChanges);
            Assert.Equal("Delta", logger.Config.LoggerInformation.LoggerType.Value);
            Assert.True(DateTime.Now - logger.Config.HostBlock.LastRead.Value < TimeSpan.FromMinutes(1));
            manager.Stop();
        }

        [Fact]
        public void ALoggerThatIsNotAttachedIsReadBackByFtpOrSms()
        {
            var manager = new DeltaManager(new DeltaProperties(), false);
            var create = new CreateSiteViewModel(new DispatcherContext(), manager);
            create.SelectedLoggerType = create.AvaliableLoggerTypes.First(t => t.HasModem);
            create.SiteName = "Outfall";
            create.SerialNumber = "123457";
            create.PhoneNumber = "+447700900124";
            DeltaLogger logger = manager.CreateNewLogger(create.GetSiteArgs());

            var readback = new ReadbackViewModel(logger, new RemoteDataTray(logger, new DispatcherContext()), new DispatcherContext());

            Assert.Equal(new[] { "FTP Delivery", "SMS Delivery" }, readback.CommsMethods.Select(m => m.DisplayString));
            Assert.Equal(CommunicationMethod.SMS, readback.SelectedCommsMethod);

            readback.StartDate = new DateTime(2026, 3, 1);
            readback.StartTime = new DateTime(2026, 3, 1, 8, 0, 0);
            // Switching to LastReadback and back must keep the chosen start date and time.
            readback.ReadbackType = ReadbackOptions.ReadbackType.LastReadback;
            readback.ReadbackType = ReadbackOptions.ReadbackType.UserDates;
            readback.SelectedCommsMethod = CommunicationMethod.FTP;
            readback.FtpDetails.FtpAddress = "ftp://ftp.example.org";
            ReadbackOptions options = readback.GetReadBackOptions();
            Assert.Equal(new DateTime(2026, 3, 1, 8, 0, 0), options.Start);
            // Uri equality compares the normalised form, so the address without a path matches the
            // one ending in a slash.
            Assert.Equal(new Uri("ftp://ftp.example.org/"), options.FTPUri);
        }

        [Fact]
        public void AConsoleCommandIsSentAndItsAnswerShownWithHistoryAndClear()
        {
            DeltaLogger logger = AttachedLogger.Start(out DeltaManager manager);
            var console = new ConsoleTray(logger, new DispatcherContext());
            // Events are hooked before anything is sent, so replies reach Output.
            console.HookEvents();

            console.Input = "#TSY=1,0";
            console.SendCommand.Execute(null);
            Assert.True(AttachedLogger.WaitFor(() => console.Output.Contains("dTSY=1,0")));
            console.Input = "#TSY?";
            console.SendCommand.Execute(null);
            // Three pieces mean the reply text appears twice: once after the set and once after
            // the query.
            Assert.True(AttachedLogger.WaitFor(() => console.Output.Split(new[] { "dTSY=1,0" }, StringSplitOptions.None).Length == 3));
            // One step back gives the set command, not the query sent last.
            console.PreviousInputCommand.Execute(null);
            Assert.Equal("#TSY=1,0", console.Input);
            console.ClearCommand.Execute(null);
            Assert.Equal(string.Empty, console.Output);

            manager.Stop();
            // Sending is disabled once the manager has stopped.
            Assert.False(console.SendCommand.CanExecute(null));
        }

        [Fact]
        public void ASignalTestRunsToItsResultsAndACancelledOneHasNone()
        {
            DeltaLogger logger = AttachedLogger.Start(out DeltaManager manager);
            var test = new SignalTestViewModel(logger, new DispatcherContext());
            test.Populate();
            // One-second samples, two of them and no delay, so the first test finishes quickly.
            test.SampleInterval = 1;
            test.SampleCount = 2;
            test.DelayBeforeStart = 0;

            test.StartSignalTestCommand.Execute(null);
            Assert.True(AttachedLogger.WaitFor(() => logger.SignalTest.IsTesting));
            Assert.True(AttachedLogger.WaitFor(() => !logger.Process.IsProcessing));
            test.GetLastResultsCommand.Execute(null);
            Assert.True(AttachedLogger.WaitFor(() => test.ShowResults));
            Assert.True(test.HasResults);
            Assert.InRange(test.LastResults.AverageSignal, 18, 24);
            Assert.NotEqual(SignalTestResultReview.NoResults, test.LastResults.ResultReview);
            Assert.Equal("Simulated Network A", test.LastResults.RegisteredNetwork);

            // A hundred samples keep the second test running long enough to cancel it.
            test.SampleCount = 100;
            test.HideResultsCommand.Execute(null);
            test.StartSignalTestCommand.Execute(null);
            var process = new ProcessViewModel(logger.Process);
            Assert.True(AttachedLogger.WaitFor(() => process.CancelCommand.CanExecute(null)));
            process.CancelCommand.Execute(null);
            Assert.True(AttachedLogger.WaitFor(() => !logger.Process.IsProcessing));
            test.GetLastResultsCommand.Execute(null);
            Assert.True(AttachedLogger.WaitFor(() => test.ShowResults));
            // A cancelled test leaves no results to review.
            Assert.Equal(SignalTestResultReview.NoResults, test.LastResults.ResultReview);
            manager.Stop();
        }

        [Fact]
        public void ErrorsThatTheLoggerAnswersAreListed()
        {
            DeltaLogger logger = AttachedLogger.Start(out DeltaManager manager);
            var reports = new List<EventReport>();

            var setup = new SignalTestSetup("#", "d");
            // A sample count of zero is refused by the logger. The time command succeeds and adds
            // no report, so only this failure is listed.
            setup.SampleCount.Value = 0;

            Assert.True(logger.SendCommand(new DateAndTime("#", "d"), reports));
            Assert.False(logger.SendCommand(setup, reports));
            var list = new LoggerErrorListViewModel(new DispatcherContext(), "Site", reports);

            LoggerErrorViewModel error = Assert.Single(list.Errors);
            Assert.Equal("#SST=10,0,0: InvalidValue", error.ErrorText);
            manager.Stop();
        }

        [Fact]
        public void PumpFlowRatesEditedLandInTheirCommand()
        {
            var logger = new DeltaLogger();
            logger.Config.PumpFlowRates.D2B.Value = 4;
            var rates = new EditPumpFlowRatesViewModel(logger);
            rates.Populate();

            rates.D1A_D1B = 7.5;

            // D2B was set before Populate and is left alone by editing another rate.
            Assert.Equal(4, rates.D2B);
            Assert.Equal(7.5f, logger.Config.PumpFlowRates.D1A_D1B.Value);
            Assert.False(rates.IsNineChannel);
        }
    }
}
