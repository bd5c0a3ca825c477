// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Commands): the configuration commands of channels.
using DalleRex.CommonData;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.Commands
{
    /// <summary>
    /// The fields that every channel's configuration command starts with.
    /// </summary>
    public abstract class ChannelConfiguration : DeltaCommand
    {
        protected ChannelConfiguration(string code, string sendPrefix, string receivePrefix)
            : base(code, sendPrefix, receivePrefix)
        {
            Enabled = Add(new Field<bool?>(false));
            ChannelDescriptionEnum = Add(new Field<LoggingFunctionEnum>());
            UnitsEnum = Add(new Field<DataUnitsEnum>());
            SampleInterval = Add(new Field<TimeInterval>(TimeInterval.Interval15));
            LogInterval = Add(new Field<TimeInterval>(TimeInterval.Interval15));
            MinMaxSampleInterval = Add(new Field<TimeInterval>(TimeInterval.Interval15));
            SMSDataInterval = Add(new Field<TimeInterval>(TimeInterval.Interval15));
            MessagingEnabled = Add(new Field<bool?>(false));
        }

        public Field<bool?> Enabled { get; private set; }

        public Field<LoggingFunctionEnum> ChannelDescriptionEnum { get; private set; }

        public Field<DataUnitsEnum> UnitsEnum { get; private set; }

        public Field<TimeInterval> SampleInterval { get; private set; }

        public Field<TimeInterval> LogInterval { get; private set; }

        public Field<TimeInterval> MinMaxSampleInterval { get; private set; }

        public Field<TimeInterval> SMSDataInterval { get; private set; }

        public Field<bool?> MessagingEnabled { get; private set; }
    }

    /// <summary>
    /// The configuration command of an analogue channel: "#ACn=...".
    /// </summary>
    public class AnalogueChannelConfiguration : ChannelConfiguration
    {
        public AnalogueChannelConfiguration(int channelNumber, string sendPrefix, string receivePrefix)
            : base("AC" + channelNumber, sendPrefix, receivePrefix)
        {
            UserOffset = Add(new Field<float>());
        }

        /// <summary>
        /// Gets the offset added to the channel's readings.
        /// </summary>
        public Field<float> UserOffset { get; private set; }
    }
}
