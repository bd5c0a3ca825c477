using System.Collections.Generic;
using System.Linq;
using DalleRex.CommonData;
using Valmebex.UILibrary;
using Xunit;

namespace Valmebex.Logger.DeltaSeries.UI.Tests
{
    public class ExtensionsTests
    {
        [Fact]
        public void DataTypesComeBackLocalisedAndSortedWithTheUnitsTheyConvertTo()
        {
            var types = new[] { LoggingFunctionEnum.Temperature, LoggingFunctionEnum.Depth, LoggingFunctionEnum.pH };

            // With true, each node's Tag holds its unit list; with false, Tag stays null.
            List<EnumUIObject> nodes = types.GetUIDataUnits(true);

            // Nodes are sorted by display text, not by enum order.
            Assert.Equal(new[] { "Depth", "pH", "Temperature" }, nodes.Select(n => n.DisplayString));
            var depthUnits = ((List<EnumUIObject>)nodes[0].Tag).Select(u => u.DisplayString).ToArray();
            Assert.Equal(depthUnits.OrderBy(u => u), depthUnits);
            // Depth is offered only length units, and temperature gets no length unit.
            Assert.Subset(new HashSet<string>(depthUnits), new HashSet<string> { "cm", "ft", "in", "m", "mm" });
            Assert.DoesNotContain("Bar", depthUnits);
            var temperatureUnits = ((List<EnumUIObject>)nodes[2].Tag).Select(u => u.Value).ToArray();
            Assert.DoesNotContain(DataUnitsEnum.Metres, temperatureUnits);
            Assert.Contains(DataUnitsEnum.DegreesKelvin, temperatureUnits);
            Assert.Null(types.GetUIDataUnits(false)[0].Tag);
        }
    }
}
