// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Commands): a channel's alarm command.
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.Commands
{
    /// <summary>
    /// The alarm command of a channel: "#ALn=...".
    /// </summary>
    public class AlarmFunction : DeltaCommand
    {
        public AlarmFunction(string channel, string sendPrefix, string receivePrefix)
            : base("AL" + channel, sendPrefix, receivePrefix)
        {
            Enabled = Add(new Field<bool?>(false));
            SampleInterval = Add(new Field<TimeInterval>(TimeInterval.Interval15));
            HighAlarmEnableMask = Add(new MaskField());
            LowAlarmEnableMask = Add(new MaskField());
        }

        public Field<bool?> Enabled { get; private set; }

        public Field<TimeInterval> SampleInterval { get; private set; }

        /// <summary>
        /// Gets how the alarm of the high state is sent.
        /// </summary>
        public MaskField HighAlarmEnableMask { get; private set; }

        /// <summary>
        /// Gets how the alarm of the low state is sent.
        /// </summary>
        public MaskField LowAlarmEnableMask { get; private set; }
    }

    /// <summary>
    /// The texts that name a channel and its alarm states in alarm messages.
    /// </summary>
    public class AlarmDescriptions
    {
        public string ChannelDescription { get; set; }

        public string HighStateDescription { get; set; }

        public string LowStateDescription { get; set; }
    }

    /// <summary>
    /// A channel's alarm: its command and its descriptions.
    /// </summary>
    public class Alarm
    {
        public Alarm(string channel)
        {
            AlarmFunction = new AlarmFunction(channel, "#", "d");
            AlarmDescriptions = new AlarmDescriptions();
        }

        public AlarmFunction AlarmFunction { get; private set; }

        public AlarmDescriptions AlarmDescriptions { get; private set; }

        /// <summary>
        /// Gets or sets whether the alarm serves extended event logging.
        /// </summary>
        public bool ExtendedEventLoggingEnabled { get; set; }
    }
}
