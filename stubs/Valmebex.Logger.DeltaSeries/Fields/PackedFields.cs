// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Fields): fields whose one number packs several settings, and alarm enable masks.
using System.Linq;

namespace Valmebex.Logger.DeltaSeries.Fields
{
    /// <summary>
    /// A digital channel's sensor and event settings in one number: bits 0-3 the sensor type, bits 4-5 the events
    /// of input A, bits 6-7 those of input B.
    /// </summary>
    public class SensorTypeField : Field<int>
    {
        public DigitalSensorType DigitalSensorType
        {
            get { return (DigitalSensorType)(Value & 0x0F); }
            set { Value = (Value & ~0x0F) | (int)value; }
        }

        public EventType DigitalEventsA
        {
            get { return (EventType)((Value >> 4) & 3); }
            set { Value = (Value & ~0x30) | ((int)value << 4); }
        }

        public EventType DigitalEventsB
        {
            get { return (EventType)((Value >> 6) & 3); }
            set { Value = (Value & ~0xC0) | ((int)value << 6); }
        }

        /// <summary>
        /// Gets the edges of both inputs that are logged: rising is "on high", falling "on low".
        /// </summary>
        public DigitalEventType DigitalEvents
        {
            get { return (DigitalEventType)((Value >> 4) & 3) | (DigitalEventType)(((Value >> 6) & 3) << 2); }
        }
    }

    /// <summary>
    /// How a channel logs, in one number: bits 0-6 the rate of logging, bit 7 whether volume is logged too.
    /// </summary>
    public class RateLoggingField : Field<int>
    {
        public RateLoggingEnum RateOfLogging
        {
            get { return (RateLoggingEnum)(Value & 0x7F); }
            set { Value = (Value & 0x80) | (int)value; }
        }

        public bool AllowVolumeLogging
        {
            get { return (Value & 0x80) != 0; }
            set { Value = (Value & 0x7F) | (value ? 0x80 : 0); }
        }
    }

    /// <summary>
    /// Which ways an alarm is sent: one character a way, '1' on, '0' off, '-' not used.
    /// </summary>
    public class MaskField : Field<bool?[]>
    {
        public MaskField()
            : base(new bool?[] { null, false, false })
        {
        }

        protected override string Format(bool?[] value)
        {
            return new string(value.Select(v => v == null ? '-' : v.Value ? '1' : '0').ToArray());
        }

        protected override bool TryConvert(string text, out bool?[] value)
        {
            value = text.Select(c => c == '1' ? true : c == '0' ? (bool?)false : null).ToArray();
            return text.All(c => c == '1' || c == '0' || c == '-');
        }
    }
}

namespace Valmebex.Logger.DeltaSeries.Fields
{
    /// <summary>
    /// The event gate of a control output in one number: bits 0-6 the event channel that gates the output, bit 7
    /// the state of that channel that lets it run.
    /// </summary>
    public class EventGateField : Field<int>
    {
        public int EventChannel
        {
            get { return Value & 0x7F; }
            set { Value = (Value & 0x80) | (value & 0x7F); }
        }

        public bool TriggerState
        {
            get { return (Value & 0x80) != 0; }
            set { Value = (Value & 0x7F) | (value ? 0x80 : 0); }
        }
    }
}
