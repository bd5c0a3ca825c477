using System.Linq;
using DalleRex.CommonData;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.UI.ViewModels;
using Valmebex.MVVM.Threading;
using Xunit;

namespace Valmebex.Logger.DeltaSeries.UI.Tests
{
    public class ModbusAndSerialChannelTests
    {
        [Fact]
        public void ModbusPartsSwitchedOnAndOffLandInTheConfiguration()
        {
            var logger = new DeltaLogger();
            ModbusChannel channel = logger.Config.Channels.OfType<ModbusChannel>().Single();
            var vm = new ModbusChannelViewModel(new DispatcherContext(), logger, channel);
            vm.Init();
            var command = (ModbusCommand)channel.Configuration;

            vm.FlowViewModel.IsLoggingEnable = true;
            vm.PressureViewModel.IsLoggingEnable = true;
            Assert.True(command.IsFlowEnabled.Value);
            Assert.True(command.IsPressureEnabled.Value);
            Assert.True(command.Enabled.Value);

            vm.ChannelDesc = ModbusChannelDescription.PressureChannel;
            Assert.Equal(LoggingFunctionEnum.Pressure, vm.UnitsView.SelectedDataType);
            Assert.Equal(DataUnitsEnum.Alarm_Pressure, vm.UnitsView.SelectedUnits);
            Assert.StartsWith("#ALM1PressureChannel=", channel.Alarm.AlarmFunction.ToString());

            vm.FlowViewModel.IsLoggingEnable = false;
            Assert.False(command.IsFlowEnabled.Value);
            Assert.True(command.Enabled.Value);
            vm.PressureViewModel.IsLoggingEnable = false;
            Assert.False(command.Enabled.Value);
            Assert.False(vm.IsEnabled);

            vm.TemperatureViewModel.IsLoggingEnable = true;
            vm.VelocityViewModel.IsLoggingEnable = true;
            vm.CumulativeTotalViewModel.IsLoggingEnable = true;
            Assert.Equal(new bool?[] { true, true, true }, new[] { command.IsTemperatureEnabled.Value, command.IsVelocityEnabled.Value, command.IsCumulativeTotalEnabled.Value });
        }

        [Fact]
        public void ModbusPartsShowTheirOwnUnits()
        {
            var logger = new DeltaLogger();
            var vm = new ModbusChannelViewModel(new DispatcherContext(), logger, logger.Config.Channels.OfType<ModbusChannel>().Single());

            vm.FlowViewModel.OnPopulate();

            Assert.Equal(LoggingFunctionEnum.ChannelCalculatedValuesFlow, vm.FlowViewModel.ModbusUnit.SelectedDataType);
            Assert.Equal(DataUnitsEnum.UnitsCubicMetresPerHour, vm.FlowViewModel.ModbusUnit.SelectedUnits);
        }

        [Fact]
        public void DopplerPartsLandInTheirCommands()
        {
            var logger = new DeltaLogger();
            RS485Channel channel = logger.Config.Channels.OfType<RS485Channel>().Single();
            var vm = new SerialChannelViewModel(new DispatcherContext(), logger, channel);

            vm.DepthViewModel.IsLoggingEnable = true;
            Assert.True(channel.Configuration.Enabled.Value);
            vm.VelocityViewModel.MessagingEnable = true;
            vm.TemperatureViewModel.OnPopulate();
            vm.FlowViewModel.OnPopulate();
            vm.FlowViewModel.PipeDiameter = 300;
            vm.DepthViewModel.OnPopulate();
            vm.ChannelDesc = SerialChannelDescription.Flow;

            Assert.True(channel.DepthCommand.LoggingEnable.Value);
            Assert.False(channel.Configuration.Enabled.Value);
            Assert.True(channel.VelocityCommand.MessagingEnabled.Value);
            Assert.Equal(MessageTypeCode.TemperatureCode, channel.TemperatureCommand.SMSMessageType.Value);
            Assert.Equal(LoggingFunctionEnum.Flow, channel.FlowCommand.ChannelDescriptionEnum.Value);
            Assert.Equal(0.3f, channel.FlowCommand.PipeDiameter.Value, 5);
            Assert.Equal(DataUnitsEnum.Meters_m, channel.DepthCommand.UnitsEnum.Value);
            Assert.Same(channel.FlowAlarm, channel.Alarm);
            Assert.False(vm.IsEnabled);
        }

        [Fact]
        public void AreaTableItemsAddedAndDeletedLandInThePipeFile()
        {
            var logger = new DeltaLogger();
            RS485Channel channel = logger.Config.Channels.OfType<RS485Channel>().Single();
            DopplerSensorFlowViewModel flow = new SerialChannelViewModel(new DispatcherContext(), logger, channel).FlowViewModel;

            flow.ShowAreaDepthTable = true;
            foreach (var point in new[] { new[] { 0.5, 2.0 }, new[] { 1.0, 3.0 } })
            {
                var item = new FlowDepth();
                flow.WidthDepthList.Add(item);
                item.Depth = point[0];
                item.Flow = point[1];
            }
            Assert.Equal(0, channel.FlowCommand.PipeAreaSource.Value);
            Assert.Equal("0.5,1\r\n1,2.5\r\n", channel.PipeFileCommand.Entries);
            Assert.Equal(2, channel.PipeFileCommand.NumberEntries);

            flow.SelectedAreaItem = flow.WidthDepthList[1];
            Assert.True(flow.DeleteItem.CanExecute(null));
            flow.DeleteItem.Execute(null);

            Assert.Equal("0.5,1\r\n", channel.PipeFileCommand.Entries);
            Assert.Equal(0.5f, channel.PipeFileCommand.MaximumDepth);
            Assert.StartsWith("#PIP1=0.5,0.5,1,0.5:1", channel.PipeFileCommand.ToString());

            // A row without its flow is left out of the file until it is complete, and may be deleted.
            var incomplete = new FlowDepth();
            flow.WidthDepthList.Add(incomplete);
            incomplete.Depth = 1.5;
            var last = new FlowDepth();
            flow.WidthDepthList.Add(last);
            last.Depth = 2.0;
            last.Flow = 4.0;
            Assert.Equal("0.5,1\r\n2,7\r\n", channel.PipeFileCommand.Entries);
            Assert.Equal(2, channel.PipeFileCommand.NumberEntries);
            foreach (FlowDepth item in flow.WidthDepthList.ToArray())
            {
                flow.SelectedAreaItem = item;
                flow.DeleteItem.Execute(null);
            }
            Assert.Empty(flow.WidthDepthList);
            Assert.Equal(string.Empty, channel.PipeFileCommand.Entries);
            Assert.Equal(0, channel.PipeFileCommand.NumberEntries);
        }
    }
}
