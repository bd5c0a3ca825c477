// Stand-in for the DalleRex common data library (DalleRex.CommonData): units with their kind, and conversion between units of one kind.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleRex.CommonData
{
    /// <summary>
    /// A unit of measure; it converts to the other units of its own kind.
    /// </summary>
    public class DataUnitsType
    {
        private struct Scale
        {
            public string Kind;
            public double Factor;
            public double Offset;

            public Scale(string kind, double factor, double offset = 0)
            {
                Kind = kind;
                Factor = factor;
                Offset = offset;
            }
        }

        // Each unit's kind, and how a value in it is brought to the kind's base unit: (value + Offset) * Factor.
        private static readonly Dictionary<DataUnitsEnum, Scale> s_Scales = new Dictionary<DataUnitsEnum, Scale>
        {
            { DataUnitsEnum.Bar, new Scale("Pressure", 100000) },
            { DataUnitsEnum.MilliBar, new Scale("Pressure", 100) },
            { DataUnitsEnum.UnitsBar, new Scale("Pressure", 100000) },
            { DataUnitsEnum.UnitsPoundsPerSquareInch, new Scale("Pressure", 6894.757) },
            { DataUnitsEnum.Metres, new Scale("Length", 1) },
            { DataUnitsEnum.Meters, new Scale("Length", 1) },
            { DataUnitsEnum.Meters_m, new Scale("Length", 1) },
            { DataUnitsEnum.CENTIMETRE, new Scale("Length", 0.01) },
            { DataUnitsEnum.Millimeters_mm, new Scale("Length", 0.001) },
            { DataUnitsEnum.Centimetres, new Scale("Length", 0.01) },
            { DataUnitsEnum.MilliMetres, new Scale("Length", 0.001) },
            { DataUnitsEnum.Feet, new Scale("Length", 0.3048) },
            { DataUnitsEnum.Inches, new Scale("Length", 0.0254) },
            { DataUnitsEnum.MetresPerSecond, new Scale("Velocity", 1) },
            { DataUnitsEnum.MetersPerSecond_m_s, new Scale("Velocity", 1) },
            { DataUnitsEnum.UnitsMetrePerSec, new Scale("Velocity", 1) },
            { DataUnitsEnum.FeetPerSecond, new Scale("Velocity", 0.3048) },
            { DataUnitsEnum.InchesPerSecond, new Scale("Velocity", 0.0254) },
            { DataUnitsEnum.MilliMetresPerSecond, new Scale("Velocity", 0.001) },
            { DataUnitsEnum.MilliMetresPerHour, new Scale("Velocity", 0.001 / 3600) },
            { DataUnitsEnum.MilliMetresPerDay, new Scale("Velocity", 0.001 / 86400) },
            { DataUnitsEnum.CubicMetres, new Scale("Volume", 1) },
            { DataUnitsEnum.Litres, new Scale("Volume", 0.001) },
            { DataUnitsEnum.Liters_l, new Scale("Volume", 0.001) },
            { DataUnitsEnum.Ltr, new Scale("Volume", 0.001) },
            { DataUnitsEnum.UnitsCubicMetres, new Scale("Volume", 1) },
            { DataUnitsEnum.CubicFeet, new Scale("Volume", 0.0283168466) },
            { DataUnitsEnum.UnitsUSGallons, new Scale("Volume", 0.003785411784) },
            { DataUnitsEnum.UnitsUSMegaGallons, new Scale("Volume", 3785.411784) },
            { DataUnitsEnum.CubicMetresPerSecond, new Scale("Flow", 1) },
            { DataUnitsEnum.CubicMetresPerHour, new Scale("Flow", 1.0 / 3600) },
            { DataUnitsEnum.LitresPerSecond, new Scale("Flow", 0.001) },
            { DataUnitsEnum.LITRES_PER_SECOND, new Scale("Flow", 0.001) },
            { DataUnitsEnum.UnitsCubicMetresPerHour, new Scale("Flow", 1.0 / 3600) },
            { DataUnitsEnum.LitresPerMinute, new Scale("Flow", 0.001 / 60) },
            { DataUnitsEnum.LitresPerHour, new Scale("Flow", 0.001 / 3600) },
            { DataUnitsEnum.UnitsMegaLitresPerDay, new Scale("Flow", 1000.0 / 86400) },
            { DataUnitsEnum.CubicFeetPerSecond, new Scale("Flow", 0.0283168466) },
            { DataUnitsEnum.CubicFeetPerMinute, new Scale("Flow", 0.0283168466 / 60) },
            { DataUnitsEnum.CubicFeetPerHour, new Scale("Flow", 0.0283168466 / 3600) },
            { DataUnitsEnum.CubicFeetPerDay, new Scale("Flow", 0.0283168466 / 86400) },
            { DataUnitsEnum.UnitsUSGallonsPerSecond, new Scale("Flow", 0.003785411784) },
            { DataUnitsEnum.UnitsUSGallonsPerMinute, new Scale("Flow", 0.003785411784 / 60) },
            { DataUnitsEnum.UnitsUSGallonsPerHour, new Scale("Flow", 0.003785411784 / 3600) },
            { DataUnitsEnum.UnitsUSGallonsPerDay, new Scale("Flow", 0.003785411784 / 86400) },
            { DataUnitsEnum.UnitsUSMegaGallonsPerDay, new Scale("Flow", 3785.411784 / 86400) },
            { DataUnitsEnum.DegreesCentigrade, new Scale("Temperature", 1) },
            { DataUnitsEnum.DegreesFarenheit, new Scale("Temperature", 5.0 / 9, -32) },
            { DataUnitsEnum.DegreesCelsius, new Scale("Temperature", 1) },
            { DataUnitsEnum.Celsius, new Scale("Temperature", 1) },
            { DataUnitsEnum.UnitsTempCentigrade, new Scale("Temperature", 1) },
            { DataUnitsEnum.DegreesKelvin, new Scale("Temperature", 1, -273.15) },
            { DataUnitsEnum.Joules, new Scale("Energy", 1) },
            { DataUnitsEnum.WattHour, new Scale("Energy", 3600) },
            { DataUnitsEnum.KilowattHour, new Scale("Energy", 3600000) },
            { DataUnitsEnum.MegawattHour, new Scale("Energy", 3600000000) },
            { DataUnitsEnum.Watt, new Scale("Power", 1) },
            { DataUnitsEnum.JoulesPerSecond, new Scale("Power", 1) },
            { DataUnitsEnum.Kilowatt, new Scale("Power", 1000) },
            { DataUnitsEnum.Megawatt, new Scale("Power", 1000000) },
            { DataUnitsEnum.MicroSiemens, new Scale("Conductivity", 0.000001) },
            { DataUnitsEnum.MilliSiemens, new Scale("Conductivity", 0.001) },
            { DataUnitsEnum.MilliGramsPerLitre, new Scale("Concentration", 1) },
            { DataUnitsEnum.MilliGramsPerLitres, new Scale("Concentration", 1) },
            { DataUnitsEnum.Cm, new Scale("Volume", 1) },
            { DataUnitsEnum.Cf, new Scale("Volume", 0.0283168466) },
            { DataUnitsEnum.E_US_gal, new Scale("Volume", 0.003785411784) },
            { DataUnitsEnum.Imperial_gal, new Scale("Volume", 0.00454609) },
            { DataUnitsEnum.Cmps, new Scale("Flow", 1) },
            { DataUnitsEnum.Cmpm, new Scale("Flow", 1.0 / 60) },
            { DataUnitsEnum.Cmph, new Scale("Flow", 1.0 / 3600) },
            { DataUnitsEnum.Sm3ph, new Scale("Flow", 1.0 / 3600) },
            { DataUnitsEnum.Sm3ph_15, new Scale("Flow", 1.0 / 3600) },
            { DataUnitsEnum.E_US_GPh, new Scale("Flow", 0.003785411784 / 3600) },
            { DataUnitsEnum.E_UK_GPh, new Scale("Flow", 0.00454609 / 3600) },
            { DataUnitsEnum.E_US_BPDoil, new Scale("Flow", 0.158987294928 / 86400) },
            { DataUnitsEnum.E_UK_BPDoil, new Scale("Flow", 0.16365924 / 86400) },
            { DataUnitsEnum.NUS_MACF, new Scale("Flow", 28.316846592 / 86400) },
            { DataUnitsEnum.NUK_MACF, new Scale("Flow", 28.316846592 / 86400) },
            { DataUnitsEnum.LB, new Scale("Mass", 1) },
            { DataUnitsEnum.LBph, new Scale("MassFlow", 1.0 / 3600) },
            { DataUnitsEnum.LBpm, new Scale("MassFlow", 1.0 / 60) },
        };

        private readonly DataUnitsEnum m_Units;

        /// <summary>
        /// Creates the unit.
        /// </summary>
        public DataUnitsType(DataUnitsEnum units)
        {
            m_Units = units;
        }

        /// <summary>
        /// Gets the unit's enumeration value.
        /// </summary>
        public DataUnitsEnum DataUnitsEnum
        {
            get { return m_Units; }
        }

        /// <summary>
        /// Gets the unit's name.
        /// </summary>
        public string Description
        {
            get { return m_Units.ToString(); }
        }

        /// <summary>
        /// Gets the unit of an enumeration value.
        /// </summary>
        public static implicit operator DataUnitsType(DataUnitsEnum units)
        {
            return new DataUnitsType(units);
        }

        /// <summary>
        /// Gets the unit's enumeration value.
        /// </summary>
        public static explicit operator DataUnitsEnum(DataUnitsType units)
        {
            return units.m_Units;
        }

        public override bool Equals(object obj)
        {
            return obj is DataUnitsType other && other.m_Units == m_Units;
        }

        public override int GetHashCode()
        {
            return m_Units.GetHashCode();
        }

        private static Scale ScaleOf(DataUnitsEnum units)
        {
            // A unit outside the table is a kind of its own.
            return s_Scales.TryGetValue(units, out Scale scale) ? scale : new Scale(units.ToString(), 1);
        }

        /// <summary>
        /// Converts a value between two units of one kind.
        /// </summary>
        /// <exception cref="ArgumentException">The units are of different kinds.</exception>
        public static double ConvertUnits(double value, DataUnitsEnum from, DataUnitsEnum to)
        {
            Scale source = ScaleOf(from);
            Scale target = ScaleOf(to);
            if (source.Kind != target.Kind)
            {
                throw new ArgumentException(string.Format("{0} does not convert to {1}.", from, to));
            }
            return (value + source.Offset) * source.Factor / target.Factor - target.Offset;
        }

        /// <summary>
        /// Converts a value between two units of one kind.
        /// </summary>
        public static decimal ConvertUnits(decimal value, DataUnitsEnum from, DataUnitsEnum to)
        {
            return from == to ? value : (decimal)ConvertUnits((double)value, from, to);
        }

        /// <summary>
        /// Gets the units that a data type is recorded in.
        /// </summary>
        public static DataUnitsType[] UnitsFromDataType(LoggingFunctionEnum dataType)
        {
            return new DataUnitsType(new LoggingFunctionType(dataType).GetDefaultUnits()).GetConvertableUnits();
        }

        /// <summary>
        /// Gets the name of a unit.
        /// </summary>
        public static string GetDescription(DataUnitsEnum units, bool shortDescription)
        {
            return units.ToString();
        }

        /// <summary>
        /// Gets the units that a data type is recorded in unless told otherwise, or the given units where the data
        /// type has none of its own.
        /// </summary>
        public static DataUnitsEnum GetDefaultUnits(LoggingFunctionEnum dataType, DataUnitsEnum units)
        {
            DataUnitsEnum defaultUnits = new LoggingFunctionType(dataType).GetDefaultUnits();
            return defaultUnits == DataUnitsEnum.Unitless ? units : defaultUnits;
        }

        /// <summary>
        /// Gets every unit that a value of the data type in the given units converts to.
        /// </summary>
        public static DataUnitsType[] GetConvertableUnits(LoggingFunctionEnum dataType, DataUnitsEnum units)
        {
            return new DataUnitsType(GetDefaultUnits(dataType, units)).GetConvertableUnits();
        }

        /// <summary>
        /// Gets every unit that a value in this unit converts to, itself included.
        /// </summary>
        public DataUnitsType[] GetConvertableUnits()
        {
            string kind = ScaleOf(m_Units).Kind;
            return System.Enum.GetValues(typeof(DataUnitsEnum)).Cast<DataUnitsEnum>()
                .Where(units => ScaleOf(units).Kind == kind)
                .Select(units => new DataUnitsType(units))
                .ToArray();
        }
    }
}
