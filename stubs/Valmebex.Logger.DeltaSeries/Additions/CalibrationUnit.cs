// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Additions): the units a pulse calibration factor is entered in.
using System.Collections.Generic;
using DalleRex.CommonData;

namespace Valmebex.Logger.DeltaSeries.Additions
{
    /// <summary>
    /// A unit that a calibration factor is entered in: units per pulse, or pulses per unit. The logger keeps
    /// units per pulse.
    /// </summary>
    public class CalibrationUnit
    {
        private readonly bool m_PulsesPerUnit;

        public CalibrationUnit(string name, LoggingFunctionEnum dataType, DataUnitsEnum dataUnit, RateLoggingEnum rateOfLogging, bool pulsesPerUnit)
        {
            Name = name;
            DataType = dataType;
            DataUnit = dataUnit;
            RateOfLogging = rateOfLogging;
            m_PulsesPerUnit = pulsesPerUnit;
        }

        /// <summary>
        /// Gets every calibration unit.
        /// </summary>
        public static readonly CalibrationUnit[] AvaliableUnits = new[]
        {
            new CalibrationUnit("Litres per pulse", LoggingFunctionEnum.MeterVolume_L, DataUnitsEnum.Litres, RateLoggingEnum.ContinuousLogging, false),
            new CalibrationUnit("Pulses per litre", LoggingFunctionEnum.MeterVolume_L, DataUnitsEnum.Litres, RateLoggingEnum.ContinuousLogging, true),
            new CalibrationUnit("Cubic metres per pulse", LoggingFunctionEnum.MeterVolume_L, DataUnitsEnum.CubicMetres, RateLoggingEnum.ContinuousLogging, false),
            new CalibrationUnit("Litres per event", LoggingFunctionEnum.MeterVolume_L, DataUnitsEnum.Litres, RateLoggingEnum.EventLogging, false),
            new CalibrationUnit("Cubic metres per pulse", LoggingFunctionEnum.MeterReading, DataUnitsEnum.CubicMetres, RateLoggingEnum.ContinuousLogging, false),
            new CalibrationUnit("kWh per pulse", LoggingFunctionEnum.MeterKilowattHours_kW, DataUnitsEnum.KilowattHour, RateLoggingEnum.ContinuousLogging, false),
            new CalibrationUnit("kWh per pulse", LoggingFunctionEnum.MeterReading_kW, DataUnitsEnum.KilowattHour, RateLoggingEnum.ContinuousLogging, false),
            new CalibrationUnit("Litres per event", LoggingFunctionEnum.Pump, DataUnitsEnum.Litres, RateLoggingEnum.EventLogging, false),
            new CalibrationUnit("Events", LoggingFunctionEnum.Other, DataUnitsEnum.Unitless, RateLoggingEnum.EventLogging, false),
        };

        public string Name { get; private set; }

        public LoggingFunctionEnum DataType { get; private set; }

        /// <summary>
        /// Gets the units counted.
        /// </summary>
        public DataUnitsEnum DataUnit { get; private set; }

        public RateLoggingEnum RateOfLogging { get; private set; }

        /// <summary>
        /// Converts a factor entered in this unit to units per pulse.
        /// </summary>
        public decimal Convert(decimal value)
        {
            return m_PulsesPerUnit ? 1 / value : value;
        }

        /// <summary>
        /// Converts a factor in units per pulse to this unit.
        /// </summary>
        public decimal Inverse(decimal value)
        {
            return m_PulsesPerUnit ? 1 / value : value;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
