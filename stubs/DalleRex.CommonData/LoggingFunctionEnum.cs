// Stand-in for the DalleRex common data library (DalleRex.CommonData): the data types that a channel logs.
namespace DalleRex.CommonData
{
    /// <summary>
    /// The type of data that a logging function records.
    /// </summary>
    public enum LoggingFunctionEnum
    {
        Other = 0,
        Chlorine,
        Colour,
        Conductivity,
        Depth,
        DissolvedOxygen,
        Energy,
        Flow,
        Height,
        pH,
        Power,
        Pressure,
        Rainfall,
        REDOX,
        Temperature,
        Turbidity,
        UVEnergy,
        UVIntensity,
        Velocity,
        Humidity,
        VBatt,
        Volume = 0x15,
        WaterLevel,
        MeterVolume_L,
        MeterReading,
        MeterKilowattHours_kW,
        MeterReading_kW,
        Pump,
        FlowRate,
        CumulativeTotal,
        RMSVelocity,
        IntensityDoppler,
        VelocityandDepth,
        UserDefined,
        ChannelCalculatedValuesFlow,
        ChannelCalculatedValuesPressure,
        ChannelCalculatedValuesTemperature,
        ChannelCalculatedValuesVelocity,
        ChannelCalculatedValuesCumulative,
    }
}
