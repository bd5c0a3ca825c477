using System.Linq;
using DalleRex.CommonData;
using Valmebex.Logger.DeltaSeries.Enumerations;
using Valmebex.Logger.DeltaSeries.UI.ViewModels;
using Valmebex.MVVM.Threading;
using Xunit;

namespace Valmebex.Logger.DeltaSeries.UI.Tests
{
    public class DepthToFlowConversionTests
    {
        /// <summary>
        /// The point is added before Depth and Flow are set, so the table must pick up edits to
        /// points already in its list.
        /// </summary>
        private static FlowDepth AddPoint(DepthToFlowConversionViewModel table, double depth, double flow)
        {
            var point = new FlowDepth();
            table.FlowTableList.Add(point);
            point.Depth = depth;
            point.Flow = flow;
            return point;
        }

        [Fact]
        public void PointsAddedAndDeletedLandInTheChannelsFileAndPopulateBack()
        {
            var logger = new DeltaLogger();
            AnalogueChannel channel = logger.Config.AnalogueChannels.Last();
            DepthToFlowConversionViewModel table = new AnalogueChannelViewModel(new DispatcherContext(), logger, channel).DepthToFlowConversion;
            table.OnPopulate();

            AddPoint(table, 10, 1.5);
            AddPoint(table, 20, 4);
            FlowDepth last = AddPoint(table, 30, 9);
            table.SelectedFlowItem = last;
            table.DeleteItem.Execute(null);

            // Each complete point becomes a "depth,flow" row ending in CRLF. The deleted point is
            // gone, so the maximum depth falls to 20.
            Assert.Equal("10,1.5\r\n20,4\r\n", channel.ADDFileCommand.Entries);
            Assert.Equal(20f, channel.ADDFileCommand.MaximumDepth);
            // Units and derived type are set by the table as a side effect of adding points.
            Assert.Equal(DataUnitsEnum.CENTIMETRE, channel.ADDCommand.UnitsEnum.Value);
            Assert.Equal(DepthToFlow.VelocityandDepth, channel.ADDCommand.DerivedDataType.Value);

            string sent = channel.ADDFileCommand.ToString();
            var readBack = new DeltaLogger();
            AnalogueChannel readChannel = readBack.Config.AnalogueChannels.Last();
            // Sent text starts with '#'. Swapping that first character for 'd' turns it into a
            // logger reply that Parse accepts.
            Assert.True(readChannel.ADDFileCommand.Parse("d" + sent.Substring(1)));
            DepthToFlowConversionViewModel shown = new AnalogueChannelViewModel(new DispatcherContext(), readBack, readChannel).DepthToFlowConversion;
            shown.OnPopulate();
            Assert.Equal(new double?[] { 10, 20 }, shown.FlowTableList.Select(p => p.Depth));
            Assert.Equal(new double?[] { 1.5, 4 }, shown.FlowTableList.Select(p => p.Flow));
        }

        [Fact]
        public void AnIncompleteRowIsLeftOutAndDeletingTheLastRowEmptiesTheFile()
        {
            var logger = new DeltaLogger();
            AnalogueChannel channel = logger.Config.AnalogueChannels.Last();
            DepthToFlowConversionViewModel table = new AnalogueChannelViewModel(new DispatcherContext(), logger, channel).DepthToFlowConversion;
            var incomplete = new FlowDepth();
            table.FlowTableList.Add(incomplete);
            // A row with a depth but no flow is left out of the file and is not counted in
            // NumberEntries or MinimumDepth.
            incomplete.Depth = 5;

            FlowDepth point = AddPoint(table, 10, 1.5);
            Assert.Equal("10,1.5\r\n", channel.ADDFileCommand.Entries);
            Assert.Equal(1, channel.ADDFileCommand.NumberEntries);
            Assert.Equal(10f, channel.ADDFileCommand.MinimumDepth);

            table.SelectedFlowItem = incomplete;
            table.DeleteItem.Execute(null);
            table.SelectedFlowItem = point;
            table.DeleteItem.Execute(null);
            Assert.Empty(table.FlowTableList);
            // Deleting the last complete row empties the entries and zeroes the count rather than
            // leaving stale text.
            Assert.Equal(string.Empty, channel.ADDFileCommand.Entries);
            Assert.Equal(0, channel.ADDFileCommand.NumberEntries);
        }

        [Fact]
        public void ABadPointIsReported()
        {
            var logger = new DeltaLogger();
            DepthToFlowConversionViewModel table = new AnalogueChannelViewModel(new DispatcherContext(), logger, logger.Config.AnalogueChannels.Last()).DepthToFlowConversion;

            AddPoint(table, 10, 1.5);
            FlowDepth bad = AddPoint(table, 5, 2);
            var empty = new FlowDepth();

            // Depths must rise strictly down the table; one out-of-order pair flags both rows.
            Assert.Equal("Depth must be greater than previous depth.", bad["Depth"]);
            Assert.Equal("Depth must be less than next depth.", table.FlowTableList[0]["Depth"]);
            // A point that is not in any table still reports a missing flow.
            Assert.Equal("Enter a flow", empty["Flow"]);
            Assert.Null(table.FlowTableList[0]["Flow"]);
        }
    }
}
