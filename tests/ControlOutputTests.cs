/*
 * Exercises the control output view models of a ControlOutputTray over a DeltaLogger, expecting
 * settings made in a view model to land in the first output's regular, automatic and setup
 * commands, values already in those commands to show after Populate, and bad trigger sources and
 * gates to raise validation errors. FirstOutput populates the tray on the test thread's dispatcher
 * and checks that the tray is shown; the last test uses a logger attached through a started
 * manager so that triggering reaches its comms device.
 */
using System;
using System.Linq;
using DalleRex.CommonData;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.UI.ViewModels;
using Valmebex.MVVM.Threading;
using Xunit;

namespace Valmebex.Logger.DeltaSeries.UI.Tests
{
    public class ControlOutputTests
    {
        private static ControlOutputConfigViewModel FirstOutput(DeltaLogger logger)
        {
            var tray = new ControlOutputTray(logger, new DispatcherContext());
            tray.Populate();
            // A new logger is expected to have control outputs, so the tray must show; otherwise
            // ControlOutputConfigs could be empty and First would throw.
            Assert.True(tray.IsTrayShown);
            return tray.ControlOutputConfigs.First();
        }

        [Fact]
        public void RegularOutputTimesAndModeLandInItsCommand()
        {
            var logger = new DeltaLogger();
            ControlOutputConfigViewModel output = FirstOutput(logger);

            output.OutputMode = ControlOutputMode.Regular;
            output.RegularConfig.WindowStart = new DateTime(2026, 1, 1, 6, 30, 0);
            output.RegularConfig.WindowEnd = new DateTime(2026, 1, 1, 18, 0, 0);
            output.RegularConfig.RepeatInterval = TimeInterval.TwelveHours;
            output.OutputType = ControlOutputType.PulseTrain;
            output.PulseCount = 3;
            output.ReportOnSMS = true;

            ControlOutputConfig config = logger.Config.ControlOutputs[0];
            // The window start, window end and TwelveHours repeat set above are expected in the
            // regular output command's text.
            Assert.Equal(string.Format("#RCO1=1,0,01/01/26 06:30:00,01/01/26 18:00:00,{0}", (int)TimeInterval.TwelveHours), config.RegularOutput.ToString());
            Assert.False(config.AutomaticOutput.Enabled.Value);
            // The pulse count of three is expected as the last field of the setup command.
            Assert.Equal("#COS1=1,0,0,110,0,0,3", config.SetupCommand.ToString());
        }

        [Fact]
        public void PopulateShowsTheEventGatesThatTheCommandsHold()
        {
            var logger = new DeltaLogger();
            ControlOutputConfig config = logger.Config.ControlOutputs[0];
            // The gates are set on the commands before the view model exists, so the assertions
            // below test what Populate reads.
            config.RegularOutput.EventGate.TriggerState = true;
            config.AutomaticOutput.EventGate.EventChannel = 2;
            config.AutomaticOutput.EventGate.TriggerState = true;

            ControlOutputConfigViewModel output = FirstOutput(logger);

            Assert.True(output.RegularConfig.EventGateTriggerState);
            Assert.True(output.AutomaticConfig.EventGateTriggerState);
            Assert.Equal(2, config.AutomaticOutput.EventGate.EventChannel);
            Assert.True(config.AutomaticOutput.EventGate.TriggerState);
            Assert.Equal(2, output.AutomaticConfig.SelectedEventGateChannel.Index);
        }

        [Fact]
        public void AutomaticOutputTakesItsThresholdsAndTriggerSourceFromTheMonitorChannels()
        {
            var logger = new DeltaLogger();
            AnalogueChannel source = logger.Config.AnalogueChannels.ElementAt(1);
            source.Configuration.Enabled.Value = true;
            source.Configuration.ChannelDescriptionEnum.Value = LoggingFunctionEnum.FlowRate;
            // The second analogue channel is enabled with a data type and units before the tray is
            // populated, so that it can be offered as a monitor channel.
            source.Configuration.UnitsEnum.Value = DataUnitsEnum.Sm3ph_15;
            ControlOutputConfigViewModel output = FirstOutput(logger);
            AutomaticControlOutputConfig automatic = output.AutomaticConfig;

            output.OutputMode = ControlOutputMode.Automatic;
            automatic.SelectedTriggerSource = automatic.AvailableMonitorChannels.Single(c => c.Index.Equals(source.Index));
            automatic.HighThreshold = 4.5;
            automatic.LowThreshold = 1.25;
            automatic.HighThresholdOn = true;
            automatic.LowThresholdClear = true;

            AutomaticControlOutput command = logger.Config.ControlOutputs[0].AutomaticOutput;
            Assert.True(command.Enabled.Value);
            // The trigger channel ID is stored as a number, so it is turned back into a
            // ChannelIndex through a byte before comparing.
            Assert.Equal(source.Index, ChannelIndex.FromByte((byte)command.TriggerChannelID.Value));
            Assert.Equal(4.5f, command.HighThreshold.Value);
            Assert.Equal(1.25f, command.LowThreshold.Value);
            Assert.Equal("1001", command.ThresholdTriggerMask.ToString());
            Assert.True(command.QuanitityThresholdFlag.Value);
            Assert.True(automatic.LowThresholdEnabled);
            Assert.Equal(DataUnitsEnum.Cm, automatic.UnitsView.SelectedUnits);
            Assert.Empty(automatic.Errors);
        }

        [Fact]
        public void ADisabledTriggerSourceOrAGateWithoutEventsIsRejected()
        {
            var logger = new DeltaLogger();
            var tray = new ControlOutputTray(logger, new DispatcherContext());
            tray.Populate();
            ControlOutputConfigViewModel output = tray.ControlOutputConfigs.First();

            output.OutputMode = ControlOutputMode.RegularAndAutomatic;
            // The first monitor channel of a new logger is expected to be refused as a disabled
            // trigger source.
            output.AutomaticConfig.SelectedTriggerSource = output.AutomaticConfig.AvailableMonitorChannels.First();
            // Entries whose Channel is null are skipped, so the gate chosen is a digital channel,
            // which is expected to have no events yet.
            output.RegularConfig.SelectedEventGateChannel = output.EventGateChannels.First(g => g.Channel != null);

            Assert.Contains("SelectedTriggerSource", output.AutomaticConfig.Errors.Keys);
            Assert.Contains("SelectedEventGateChannel", output.RegularConfig.Errors.Keys);
            Assert.False(tray.IsValid());
            Assert.Equal(2, tray.GetValidationErrors().Count());

            DigitalChannel gate = output.RegularConfig.SelectedEventGateChannel.Channel;
            // The selection is set to itself before the channel is changed, so the error is
            // expected to clear from those later changes and not from this assignment.
            output.RegularConfig.SelectedEventGateChannel = output.RegularConfig.SelectedEventGateChannel;
            gate.Configuration.Enabled.Value = true;
            gate.DigitalCommand.SensorType.DigitalEventsA = EventType.DIGITAL_RISING;
            Assert.DoesNotContain("SelectedEventGateChannel", output.RegularConfig.Errors.Keys);
        }

        [Fact]
        public void TheOutputIsTriggeredOnAConnectedLogger()
        {
            var manager = new DeltaManager(new DeltaProperties(), false);
            manager.Start();
            DeltaLogger logger = manager.AttachedLoggers.Single();
            ControlOutputConfigViewModel output = FirstOutput(logger);

            // A logger attached through the started manager is connected, so the trigger command
            // is expected to be available.
            Assert.True(output.TriggerOutputCommand.CanExecute(null));
            output.TriggerOutputCommand.Execute(null);

            // Querying the output through the comms device is expected to show that the trigger
            // reached the logger.
            Assert.Equal("dTCO1=1", logger.CommsDevice.Send("#TCO1?"));
            manager.Stop();
            Assert.False(logger.IsConnected);
        }
    }
}
