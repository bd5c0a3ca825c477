/*
 * Tests the control panel's view models: site creation and its validation, the panel's dialog
 * queue, the multi-program controller copying one logger's configuration onto another, and a GSM
 * network test run on a dispatcher of its own thread. The tests that talk to loggers start a
 * DeltaManager, wait through AttachedLogger.WaitFor until configurations are read and no process
 * runs, and stop the manager at the end.
 */
using System;
using System.Linq;
using Valmebex.Logger.DeltaSeries.UI.ViewModels;
using Valmebex.MVVM.Threading;
using Xunit;

namespace Valmebex.Logger.DeltaSeries.UI.Tests
{
    public class ControlPanelTests
    {
        [Fact]
        public void ASiteIsMadeFromItsNameSerialNumberTypeAndPhoneNumber()
        {
            var manager = new DeltaManager(new DeltaProperties(), false);
            var create = new CreateSiteViewModel(new DispatcherContext(), manager);

            // A type with a modem is chosen so that a missing phone number makes the site invalid.
            create.SelectedLoggerType = create.AvaliableLoggerTypes.First(t => t.HasModem);
            // The trailing space is expected to be trimmed from the logger's site name.
            create.SiteName = "Pump Station ";
            create.SerialNumber = "123456";
            Assert.False(create.IsValid);
            Assert.Contains("PhoneNumber", create.Errors.Keys);
            create.PhoneNumber = "+447700900123";
            Assert.True(create.IsValid);

            NewLoggerArguments site = create.GetSiteArgs();
            // The conflict check must report Saved before CreateNewLogger, and the new logger is
            // then expected to be found by its serial number.
            Assert.Equal(DeltaSaveResponse.Saved, manager.CheckForLoggerConflicts(site).Status);
            DeltaLogger logger = manager.CreateNewLogger(site);
            Assert.Equal("Pump Station", logger.Config.SiteName);
            Assert.Equal("+447700900123", logger.Config.HostBlock.PhoneNumber.Value);
            Assert.Same(logger, manager.FindCachedLogger("123456"));
        }

        [Fact]
        public void AnEmptyNameOrABadSerialNumberIsRefused()
        {
            var create = new CreateSiteViewModel(new DispatcherContext(), new DeltaManager(new DeltaProperties(), false));
            create.SelectedLoggerType = create.AvaliableLoggerTypes.First(t => !t.HasModem);

            // The site name is left unset, and the letter in the serial number is expected to make
            // the site invalid.
            create.SerialNumber = "12a45";
            create.ForceValidation();

            Assert.False(create.IsValid);
            Assert.Equal(new[] { "SerialNumber", "SiteName" }, create.Errors.Keys.OrderBy(k => k));
        }

        [Fact]
        public void DialogsQueueUntilEachIsClosed()
        {
            var panel = new DeltaControlPanelViewModel(new DispatcherContext());
            var first = new DialogViewModel("First", "Title", DialogButtonFactory.GetYesNo());
            var second = new DialogViewModel("Second", "Title", DialogButtonFactory.GetOk());

            panel.DisplayDialog(first);
            panel.DisplayDialog(second);
            Assert.True(panel.HasDialogs);
            // Commands[1] of the yes/no set is expected to answer No, closing the first dialog so
            // that the second moves to the front.
            first.Commands[1].Execute(null);

            Assert.Equal(DialogResult.No, first.Wait());
            Assert.Equal(new[] { second }, panel.Dialogs);
            second.Close();
            // Closing without a button is expected to give a null result and empty the queue.
            Assert.Null(second.Wait());
            Assert.False(panel.HasDialogs);
        }

        [Fact]
        public void TheMultiProgramControllerProgramsASecondLoggerFromTheFirst()
        {
            // Two simulated loggers are set through the environment before the manager starts; the
            // finally block clears the setting so that other tests get the default.
            Environment.SetEnvironmentVariable(DeltaManager.SimulatedLoggersSetting, "DS000001,DS000002");
            try
            {
                var manager = new DeltaManager(new DeltaProperties(), false);
                manager.Start();
                DeltaLogger source = manager.AttachedLoggers[0];
                DeltaLogger target = manager.AttachedLoggers[1];
                Assert.True(AttachedLogger.WaitFor(() => source.ConfigPopulated && target.ConfigPopulated
                    && !source.Process.IsProcessing && !target.Process.IsProcessing));
                // These source changes are what the checks on the target below look for after
                // programming.
                source.Config.AnalogueChannels.ElementAt(1).Configuration.Enabled.Value = true;
                source.Config.TimeSync.DoSync.Value = true;
                var controller = new MultiProgramController(manager, new DispatcherContext());
                DeltaLogger programmed = null;
                controller.LoggerProgrammed += (s, e) => programmed = e.Logger;

                controller.SetSource(source);
                controller.Enabled = true;
                // Only one logger, the target, is expected to be offered.
                MultiProgramLoggerViewModel offered = Assert.Single(controller.ViewModel.Loggers);
                Assert.True(offered.IsCompatible);
                controller.ViewModel.ProgramAllCommand.Execute(null);

                Assert.True(AttachedLogger.WaitFor(() => programmed != null));
                Assert.Same(target, programmed);
                Assert.Equal(ProgramState.Success, offered.State);
                Assert.Equal(100, new ProcessViewModel(target.Process).ProcessProgress);
                Assert.Equal("dTSY=1,0", target.CommsDevice.Send("#TSY?"));
                Assert.StartsWith("dAC2=1,", target.CommsDevice.Send("#AC2?"));
                // The target keeps its own serial number after taking the source's configuration.
                Assert.Equal("DS000002", target.Config.SerialNumber);

                // A logger that is busy is not programmed again.
                target.SignalTest.StartSignalTest();
                Assert.True(AttachedLogger.WaitFor(() => target.Process.IsProcessing));
                controller.ViewModel.ProgramAllCommand.Execute(null);
                Assert.Equal(ProgramState.Success, offered.State);
                // Cancelling the signal test lets the target go idle before the controller is
                // closed and the manager stopped.
                target.Process.IsCancelled = true;
                Assert.True(AttachedLogger.WaitFor(() => !target.Process.IsProcessing));
                controller.Close();
                manager.Stop();
            }
            finally
            {
                Environment.SetEnvironmentVariable(DeltaManager.SimulatedLoggersSetting, null);
            }
        }

        [Fact]
        public void ANetworkTestRunsToItsResultsAndACancelledOneStops()
        {
            DeltaLogger logger = AttachedLogger.Start(out DeltaManager manager);
            var panel = new DeltaControlPanelViewModel(new DispatcherContext());
            // The view model's context is a dispatcher running on a thread of its own, so its work
            // can proceed while the test thread blocks in WaitFor.
            var test = new GSMNetworkTestViewModel(logger, AttachedLogger.RunningContext(), panel);

            test.StartTestCommand.Execute(null);
            Assert.True(AttachedLogger.WaitFor(() => test.ShowResults));
            Assert.True(test.HasResults);
            Assert.Equal(new[] { "Simulated Network A", "Simulated Network B" }, test.Results.Select(r => r.NetworkName));
            Assert.True(AttachedLogger.WaitFor(() => !logger.Process.IsProcessing));

            test.HideResultsCommand.Execute(null);
            test.StartTestCommand.Execute(null);
            // The cancel command is awaited because it is only expected to become available once
            // the new test is running.
            Assert.True(AttachedLogger.WaitFor(() => test.CancelTestCommand.CanExecute(null)));
            test.CancelTestCommand.Execute(null);
            Assert.True(AttachedLogger.WaitFor(() => !logger.Process.IsProcessing));
            // A cancelled test is expected to show no results and no longer be testing.
            Assert.False(test.ShowResults);
            Assert.False(test.IsTesting);
            manager.Stop();
        }
    }
}
