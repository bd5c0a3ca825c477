/*
 * Drives an analogue channel view model over the first analogue channel of a new DeltaLogger and
 * checks both directions: settings made in the view model are expected in the channel's
 * configuration command, and a command parsed beforehand is expected to show in the view model.
 * Each test builds the view model through CreateAnalogue, which runs Init before Populate on a
 * dispatcher context of the test thread.
 */
using System.Linq;
using DalleRex.CommonData;
using Valmebex.Logger.DeltaSeries.UI.ViewModels;
using Valmebex.MVVM.Threading;
using Xunit;

namespace Valmebex.Logger.DeltaSeries.UI.Tests
{
    public class ChannelViewModelTests
    {
        private static AnalogueChannelViewModel CreateAnalogue(DeltaLogger logger)
        {
            // The context wraps the calling thread's dispatcher, so IsSynchronized holds and view
            // model work runs inline on the test thread.
            var vm = new AnalogueChannelViewModel(new DispatcherContext(), logger, logger.Config.AnalogueChannels.First());
            vm.Init();
            vm.Populate();
            return vm;
        }

        [Fact]
        public void AnalogueSettingsLandInTheChannelsCommands()
        {
            var logger = new DeltaLogger();
            AnalogueChannelViewModel vm = CreateAnalogue(logger);

            vm.IsEnabled = true;
            vm.SendDataReports = true;
            vm.SelectedDataInterval = TimeInterval.Hour1;
            vm.CustomOffset = 1.5m;

            Assert.Equal("Analogue 1", vm.DisplayName);
            Assert.Contains(TimeInterval.Daily, vm.AvailableTimeIntervals);
            // The expected text puts the chosen Hour1 interval in three fields and ThierySeconds
            // in one, and ends with the 1.5 offset set above.
            Assert.Equal(string.Format("#AC1=1,0,0,{0},{0},{0},{1},1,1.5", (int)TimeInterval.Hour1, (int)TimeInterval.ThierySeconds),
                vm.Channel.Configuration.ToString());
            Assert.Equal(TimeInterval.Hour1, vm.Channel.Alarm.AlarmFunction.SampleInterval.Value);
        }

        [Fact]
        public void SmsDataIntervalKeepsToTwentyMinutesToAnHourOnALoggerWithAModem()
        {
            var logger = new DeltaLogger();
            // With a modem, the SMS data interval is expected to follow the data interval but stay
            // within a range: Interval15 rises to Min20 and Daily falls to Hour1.
            logger.Config.LoggerInformation.HasModem.Value = true;
            AnalogueChannelViewModel vm = CreateAnalogue(logger);

            vm.SelectedDataInterval = TimeInterval.Interval15;
            Assert.Equal(TimeInterval.Min20, vm.Channel.Configuration.SMSDataInterval.Value);
            vm.SelectedDataInterval = TimeInterval.Daily;
            Assert.Equal(TimeInterval.Hour1, vm.Channel.Configuration.SMSDataInterval.Value);
        }

        [Fact]
        public void DataTypeAndUnitsChosenLandInTheCommandAndRestrictTheUnits()
        {
            var logger = new DeltaLogger();
            AnalogueChannelViewModel vm = CreateAnalogue(logger);

            vm.UnitsView.SelectedDataType = LoggingFunctionEnum.Pressure;
            // Choosing Pressure is expected to narrow the units to exactly these four, compared
            // after sorting so that their order in the view does not matter.
            Assert.Equal(new[] { DataUnitsEnum.Bar, DataUnitsEnum.MilliBar, DataUnitsEnum.UnitsPoundsPerSquareInch, DataUnitsEnum.UnitsBar }, vm.UnitsView.Units.OrderBy(u => u).ToArray());
            vm.UnitsView.SelectedUnits = DataUnitsEnum.MilliBar;

            Assert.Equal(LoggingFunctionEnum.Pressure, vm.Channel.Configuration.ChannelDescriptionEnum.Value);
            Assert.Equal(DataUnitsEnum.MilliBar, vm.Channel.Configuration.UnitsEnum.Value);
        }

        [Fact]
        public void PopulateShowsWhatTheConfigurationHolds()
        {
            var logger = new DeltaLogger();
            AnalogueChannel channel = logger.Config.AnalogueChannels.First();
            // The configuration is parsed before the view model is built, so Populate must read
            // the parsed values rather than defaults.
            Assert.True(channel.Configuration.Parse(string.Format("dAC1=1,{0},{1},{2},{2},{2},{2},0,-2.25",
                (int)LoggingFunctionEnum.Pressure, (int)DataUnitsEnum.MilliBar, (int)TimeInterval.Hour1)));

            AnalogueChannelViewModel vm = CreateAnalogue(logger);

            Assert.True(vm.IsEnabled);
            Assert.Equal(LoggingFunctionEnum.Pressure, vm.UnitsView.SelectedDataType);
            Assert.Equal(DataUnitsEnum.MilliBar, vm.UnitsView.SelectedUnits);
            Assert.Equal(TimeInterval.Hour1, vm.SelectedDataInterval);
            Assert.Equal(-2.25m, vm.CustomOffset);
            Assert.False(channel.Configuration.Parse("dAC1=2,11,1,32,32,32,32,0,0"));
        }
    }
}
