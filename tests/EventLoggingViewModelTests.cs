using System.Linq;
using DalleRex.CommonData;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.UI.ViewModels;
using Valmebex.MVVM.Threading;
using Xunit;

namespace Valmebex.Logger.DeltaSeries.UI.Tests
{
    public class EventLoggingViewModelTests
    {
        // As DigitalChannelViewModel makes the event logging of each input.
        private static DigitalEventLoggingViewModel CreateEventLogging(DeltaLogger logger, DigitalChannel channel, SubChannel input)
        {
            // Any input other than A uses the B command.
            ConfigureEventChannel command = input == SubChannel.A ? channel.ExtendedEventConfigurationA : channel.ExtendedEventConfigurationB;
            var vm = new DigitalEventLoggingViewModel(new DispatcherContext(), logger, channel, input, new ExtendedEventLoggingViewModel(logger, channel, command));
            vm.Populate();
            return vm;
        }

        [Fact]
        public void PumpEventsOfAnInputLandInItsCommands()
        {
            var logger = new DeltaLogger();
            DigitalChannel channel = logger.Config.DigitalChannels.First();
            DigitalEventLoggingViewModel vm = CreateEventLogging(logger, channel, SubChannel.B);

            vm.SetEventLoggingStatus(true);
            vm.SelectedEventType = EventDataBlockTypes.Pump_Pulse_Input;
            vm.EventValue = 2.5m;
            vm.FlowRate = 12m;
            vm.ChangeOfStateAlarmsEnabled = true;
            vm.SelectedHighAlarmState = vm.AvailableAlarmStates[3];
            vm.HighStateDescription = "Running";

            Assert.Equal("#EV1B=2,2.5,0", channel.EventConfigSubChannelB.ToString());
            // A pump pulse input on B logs both edges of that input.
            Assert.Equal(EventType.DIGITAL_RISING_AND_FALLING, channel.DigitalCommand.SensorType.DigitalEventsB);
            Assert.Equal(DigitalEventType.BOnHigh | DigitalEventType.BOnLow, channel.DigitalCommand.SensorType.DigitalEvents);
            Assert.Equal(12f, channel.PumpFlowRates.D1B.Value);
            Assert.True(channel.SubAlarm.AlarmFunction.Enabled.Value);
            Assert.Equal("-11", channel.SubAlarm.AlarmFunction.HighAlarmEnableMask.ToString());
            Assert.Equal("Running", channel.SubAlarm.AlarmDescriptions.HighStateDescription);
            // No low-state description was set here, so this text comes from the view model.
            Assert.Equal("Pump off", channel.SubAlarm.AlarmDescriptions.LowStateDescription);
            Assert.True(vm.AllowExtendedEvent);
            Assert.True(vm.ExtendedEventLoggingVM.IsPump);
        }

        [Fact]
        public void FallingEdgesOfInputAAreLoggedAlone()
        {
            var logger = new DeltaLogger();
            DigitalChannel channel = logger.Config.DigitalChannels.Last();
            DigitalEventLoggingViewModel vm = CreateEventLogging(logger, channel, SubChannel.A);

            vm.SelectedGenericEventType = DigitalEventLoggingViewModel.GenericEventType.Falling;

            // Falling maps to the low edge of A alone.
            Assert.Equal(DigitalEventType.AOnLow, channel.DigitalCommand.SensorType.DigitalEvents);
        }

        [Fact]
        public void PopulateFindsTheAlarmStateThatTheMaskHolds()
        {
            var logger = new DeltaLogger();
            DigitalChannel channel = logger.Config.DigitalChannels.First();
            // The mask is parsed into the command before the view model exists, so Populate must
            // map it back onto the available alarm states.
            Assert.True(channel.Alarm.AlarmFunction.Parse("dALD1A=1,30,-01,-10"));

            DigitalEventLoggingViewModel vm = CreateEventLogging(logger, channel, SubChannel.A);

            Assert.True(vm.ChangeOfStateAlarmsEnabled);
            // Same instances from AvailableAlarmStates are selected, so a selector bound to that
            // list can show them.
            Assert.Same(vm.AvailableAlarmStates[2], vm.SelectedHighAlarmState);
            Assert.Same(vm.AvailableAlarmStates[1], vm.SelectedLowAlarmState);
        }

        [Fact]
        public void PopulateKeepsTheSensorTypeThatTheCommandHolds()
        {
            var logger = new DeltaLogger();
            DigitalChannel channel = logger.Config.DigitalChannels.First();
            // Populate must keep the sensor type already held by the command rather than resetting
            // it.
            channel.ExtendedEventConfigurationA.SensorType.Value = ExtendedEventSensorType.Pump;

            ExtendedEventLoggingViewModel vm = CreateEventLogging(logger, channel, SubChannel.A).ExtendedEventLoggingVM;

            Assert.Equal(ExtendedEventSensorType.Pump, vm.SensorType);
            Assert.Equal(ExtendedEventSensorType.Pump, channel.ExtendedEventConfigurationA.SensorType.Value);
        }

        [Fact]
        public void ExtendedEventLoggingOfAPumpLandsInItsCommand()
        {
            var logger = new DeltaLogger();
            DigitalChannel channel = logger.Config.DigitalChannels.First();
            ExtendedEventLoggingViewModel vm = CreateEventLogging(logger, channel, SubChannel.A).ExtendedEventLoggingVM;

            vm.IsPump = true;
            vm.CombinePumpFlows = true;
            vm.IsEnabled = true;
            vm.UnitsView.SelectedDataType = LoggingFunctionEnum.Pump;
            vm.UnitsView.SelectedUnits = DataUnitsEnum.CubicMetres;
            vm.CalibrationFactor = 500m;
            vm.PumpRunningTimeHours = 7;

            ConfigureEventChannel command = channel.ExtendedEventConfigurationA;
            Assert.True(command.Enabled.Value);
            // IsPump together with CombinePumpFlows gives the combined pump sensor type.
            Assert.Equal(ExtendedEventSensorType.Pump_Combined, command.SensorType.Value);
            Assert.Equal(LoggingFunctionEnum.Pump, command.DataType.Value);
            Assert.Equal(DataUnitsEnum.CubicMetres, command.LoggingUnits.Value);
            Assert.Equal(DataUnitsEnum.Litres, command.PerEventUnits.Value);
            // 500 entered arrives as 0.5, which is divided by 1000. It is compared to five places
            // because the stored value is a float.
            Assert.Equal(0.5f, command.CalibrationFactor.Value, 5);
            Assert.Equal(RateLoggingEnum.EventLogging, command.RateLoggingEnumerator.RateOfLogging);
            // Running hours land in the logger-wide PumpRunningTime, not in the channel's command.
            Assert.Equal(7u, logger.Config.PumpRunningTime.D1a_Hours.Value);
        }
    }
}
