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
                    return DataUnitsEnum.Metres;
                case LoggingFunctionEnum.Flow:
                    return DataUnitsEnum.LitresPerSecond;
                case LoggingFunctionEnum.Pressure:
                    return DataUnitsEnum.Bar;
                case LoggingFunctionEnum.Temperature:
                    return DataUnitsEnum.DegreesCentigrade;
                case LoggingFunctionEnum.Velocity:
                    return DataUnitsEnum.MetresPerSecond;
                case LoggingFunctionEnum.Volume:
                    return DataUnitsEnum.CubicMetres;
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
