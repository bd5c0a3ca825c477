// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): the channels of a logger's configuration.
using Valmebex.Logger.DeltaSeries.Commands;

namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// A channel: its index, name, configuration command and alarm.
    /// </summary>
    public abstract class Channel
    {
        protected Channel(ChannelIndex index, ChannelConfiguration configuration)
        {
            Index = index;
            Configuration = configuration;
            Alarm = new Alarm(index.ToString());
            CustomName = string.Empty;
        }

        public ChannelIndex Index { get; private set; }

        /// <summary>
        /// Gets or sets the name that the user gave the channel.
        /// </summary>
        public string CustomName { get; set; }

        public ChannelConfiguration Configuration { get; private set; }

        public Alarm Alarm { get; private set; }

        /// <summary>
        /// Gets the commands that configure this channel.
        /// </summary>
        public virtual CommandBase[] Commands
        {
            get { return new CommandBase[] { Configuration, Alarm.AlarmFunction }; }
        }

        /// <summary>
        /// Gets the channel's name, such as "Analogue 1".
        /// </summary>
        public override string ToString()
        {
            return Index.ChannelType + " " + Index.ChannelNumber;
        }
    }

    /// <summary>
    /// An analogue channel.
    /// </summary>
    public class AnalogueChannel : Channel
    {
        public AnalogueChannel(int channelNumber)
            : base(new ChannelIndex(channelNumber, ChannelType.Analogue, SubChannel.Channel, false),
                   new AnalogueChannelConfiguration(channelNumber, "#", "d"))
        {
        }

        public AnalogueChannelConfiguration AnalogueCommand
        {
            get { return (AnalogueChannelConfiguration)Configuration; }
        }
    }
}
