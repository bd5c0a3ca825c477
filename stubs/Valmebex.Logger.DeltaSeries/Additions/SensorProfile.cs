// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Additions): the settings that a known pulse sensor needs.
using DalleRex.CommonData;

namespace Valmebex.Logger.DeltaSeries.Additions
{
    /// <summary>
    /// A known sensor and the digital channel settings it fixes; a setting left null is the user's to choose.
    /// </summary>
    public class SensorProfile
    {
        public SensorProfile(string name, int sensorIndex)
        {
            Name = name;
            SensorIndex = sensorIndex;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Gets the number that the logger keeps for the sensor; 0 for a custom one.
        /// </summary>
        public int SensorIndex { get; private set; }

        public DigitalChannelLayout? Layout { get; set; }

        public DigitalSensorType? SensorType { get; set; }

        public LoggingFunctionEnum[] DataType { get; set; }

        public bool? PoweredContinuously { get; set; }

        public bool? UseVoltageDoubler { get; set; }

        public bool? CombineFlows { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
