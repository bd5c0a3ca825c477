// Stand-in for the DalleRex common data library (DalleRex.CommonData): a data type with its default units.
namespace DalleRex.CommonData
{
    /// <summary>
    /// A logging function's data type.
    /// </summary>
    public class LoggingFunctionType
    {
        private readonly LoggingFunctionEnum m_Type;

        /// <summary>
        /// Creates the data type.
        /// </summary>
        public LoggingFunctionType(LoggingFunctionEnum type)
        {
            m_Type = type;
        }

        /// <summary>
        /// Gets the data type of an enumeration value.
        /// </summary>
        public static implicit operator LoggingFunctionType(LoggingFunctionEnum type)
        {
            return new LoggingFunctionType(type);
        }

        /// <summary>
        /// Gets the enumeration value of a data type.
        /// </summary>
        public static explicit operator LoggingFunctionEnum(LoggingFunctionType type)
        {
            return type.m_Type;
        }

        public static bool operator ==(LoggingFunctionType a, LoggingFunctionType b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.m_Type == b.m_Type);
        }

        public static bool operator !=(LoggingFunctionType a, LoggingFunctionType b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is LoggingFunctionType other && other.m_Type == m_Type;
        }

        public override int GetHashCode()
        {
            return m_Type.GetHashCode();
        }

        /// <summary>
        /// Gets the data type's name.
        /// </summary>
        public string Description
        {
            get { return m_Type.ToString(); }
        }

        /// <summary>
        /// Gets the units that this data type is recorded in unless told otherwise.
        /// </summary>
        public DataUnitsEnum GetDefaultUnits()
        {
            switch (m_Type)
            {
                case LoggingFunctionEnum.Depth:
                case LoggingFunctionEnum.Height:
                case LoggingFunctionEnum.WaterLevel:
                case LoggingFunctionEnum.VelocityandDepth:
                    return DataUnitsEnum.Metres;
                case LoggingFunctionEnum.Flow:
                case LoggingFunctionEnum.FlowRate:
                    return DataUnitsEnum.LitresPerSecond;
                case LoggingFunctionEnum.ChannelCalculatedValuesFlow:
                    return DataUnitsEnum.UnitsCubicMetresPerHour;
                case LoggingFunctionEnum.ChannelCalculatedValuesPressure:
                    return DataUnitsEnum.UnitsBar;
                case LoggingFunctionEnum.ChannelCalculatedValuesTemperature:
                    return DataUnitsEnum.UnitsTempCentigrade;
                case LoggingFunctionEnum.ChannelCalculatedValuesVelocity:
                    return DataUnitsEnum.UnitsMetrePerSec;
                case LoggingFunctionEnum.ChannelCalculatedValuesCumulative:
                    return DataUnitsEnum.UnitsCubicMetres;
                case LoggingFunctionEnum.Pressure:
                    return DataUnitsEnum.Bar;
                case LoggingFunctionEnum.Temperature:
                    return DataUnitsEnum.DegreesCentigrade;
                case LoggingFunctionEnum.Velocity:
                case LoggingFunctionEnum.RMSVelocity:
                    return DataUnitsEnum.MetresPerSecond;
                case LoggingFunctionEnum.Volume:
                case LoggingFunctionEnum.MeterReading:
                case LoggingFunctionEnum.CumulativeTotal:
                    return DataUnitsEnum.CubicMetres;
                case LoggingFunctionEnum.MeterVolume_L:
                case LoggingFunctionEnum.Pump:
                    return DataUnitsEnum.Litres;
                case LoggingFunctionEnum.Rainfall:
                    return DataUnitsEnum.MilliMetres;
                case LoggingFunctionEnum.Conductivity:
                    return DataUnitsEnum.MicroSiemens;
                case LoggingFunctionEnum.Chlorine:
                case LoggingFunctionEnum.DissolvedOxygen:
                    return DataUnitsEnum.MilliGramsPerLitre;
                case LoggingFunctionEnum.Turbidity:
                    return DataUnitsEnum.NTU;
                case LoggingFunctionEnum.Colour:
                    return DataUnitsEnum.Hazen;
                case LoggingFunctionEnum.Energy:
                case LoggingFunctionEnum.MeterKilowattHours_kW:
                case LoggingFunctionEnum.MeterReading_kW:
                    return DataUnitsEnum.KilowattHour;
                case LoggingFunctionEnum.UVEnergy:
                    return DataUnitsEnum.Joules;
                case LoggingFunctionEnum.Power:
                case LoggingFunctionEnum.UVIntensity:
                    return DataUnitsEnum.Watt;
                case LoggingFunctionEnum.REDOX:
                case LoggingFunctionEnum.VBatt:
                    return DataUnitsEnum.Volts;
                case LoggingFunctionEnum.Humidity:
                    return DataUnitsEnum.PercentageRelativeHumidity;
                default:
                    return DataUnitsEnum.Unitless;
            }
        }
    }
}
