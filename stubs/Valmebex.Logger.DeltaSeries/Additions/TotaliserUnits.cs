// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Additions): the units a meter reading (totaliser) is kept in.
using System.Collections.Generic;
using System.Linq;
using DalleRex.CommonData;

namespace Valmebex.Logger.DeltaSeries.Additions
{
    /// <summary>
    /// The units that a totaliser counts in.
    /// </summary>
    public static class TotaliserUnits
    {
        /// <summary>
        /// A unit that a totaliser counts in, with the data types that it suits.
        /// </summary>
        public class TotaliserUnit
        {
            public TotaliserUnit(DataUnitsEnum unit, params LoggingFunctionEnum[] dataTypes)
            {
                Unit = new DataUnitsType(unit);
                DataTypes = dataTypes;
            }

            public DataUnitsType Unit { get; private set; }

            public LoggingFunctionEnum[] DataTypes { get; private set; }

            public override string ToString()
            {
                return Unit.Description;
            }
        }

        private static readonly TotaliserUnit[] s_Units = new[]
        {
            new TotaliserUnit(DataUnitsEnum.Litres, LoggingFunctionEnum.MeterVolume_L, LoggingFunctionEnum.MeterReading),
            new TotaliserUnit(DataUnitsEnum.CubicMetres, LoggingFunctionEnum.MeterVolume_L, LoggingFunctionEnum.MeterReading),
            new TotaliserUnit(DataUnitsEnum.UnitsUSGallons, LoggingFunctionEnum.MeterVolume_L, LoggingFunctionEnum.MeterReading),
            new TotaliserUnit(DataUnitsEnum.KilowattHour, LoggingFunctionEnum.MeterKilowattHours_kW, LoggingFunctionEnum.MeterReading_kW),
        };

        /// <summary>
        /// Gets every totaliser unit.
        /// </summary>
        public static IEnumerable<TotaliserUnit> GetUnits()
        {
            return s_Units;
        }

        /// <summary>
        /// Gets the totaliser unit of a unit, or null.
        /// </summary>
        public static TotaliserUnit FromUnits(DataUnitsEnum unit)
        {
            return s_Units.FirstOrDefault(u => u.Unit.DataUnitsEnum == unit);
        }
    }
}
