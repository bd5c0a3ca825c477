// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): the settings of digital channels and event logging.
using System;

namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// How the inputs of a digital channel are used.
    /// </summary>
    public enum DigitalChannelLayout
    {
        NotInstalled,
        Flow,
        ForceCount,
        DualInput,
        CombinationNoAlarms,
        EventLoggingAOnly,
        EventLoggingBOnly,
        EventLoggingABOnly,
    }

    /// <summary>
    /// The sensor fitted to a digital channel, which sets how its pulses are counted.
    /// </summary>
    public enum DigitalSensorType
    {
        Unprogrammed,
        ClosedContact,
        TurbineGated,
        TurbineNonGated,
        SoundingWheelPositive,
        SoundingWheelNegative,
        DualInput,
        Backflow,
    }

    /// <summary>
    /// The edges of inputs A and B that are logged as events.
    /// </summary>
    [Flags]
    public enum DigitalEventType
    {
        NoEvents = 0,
        AOnHigh = 1,
        AOnLow = 2,
        BOnHigh = 4,
        BOnLow = 8,
        MultipleEvents = AOnHigh | AOnLow | BOnHigh | BOnLow,
    }

    /// <summary>
    /// The edges of one input that are logged as events.
    /// </summary>
    public enum EventType
    {
        NONE = 0,
        NoEvent = NONE,
        DIGITAL_RISING = 1,
        DIGITAL_FALLING = 2,
        DIGITAL_RISING_AND_FALLING = 3,
    }

    /// <summary>
    /// What the events of an input record.
    /// </summary>
    public enum EventDataBlockTypes
    {
        NoEvent,
        Event_Meter_24_Hour,
        Pump_Pulse_Input,
        Meter_Pulse_Input,
        ManualTipping,
        BubbleLevel,
        SystemEvents,
        Pump = Pump_Pulse_Input,
    }

    /// <summary>
    /// The sensor of an extended event logging input.
    /// </summary>
    public enum ExtendedEventSensorType
    {
        SharedProgramming,
        Pump,
        Pump_Combined,
        Pump_Independent,
    }

    /// <summary>
    /// Whether a channel logs continuously or per event.
    /// </summary>
    public enum RateLoggingEnum
    {
        ContinuousLogging,
        EventLogging,
    }

    /// <summary>
    /// The code that marks the data of a channel in SMS messages.
    /// </summary>
    public enum MessageTypeCode
    {
        None,
        DepthWaterLevel,
        FlowCode,
        TemperatureCode,
        VelocityCode,
    }
}
