// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): which channel (and sub-channel) of a logger.
namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// The kinds of channel.
    /// </summary>
    public enum ChannelType
    {
        Analogue,
        Digital,
        Modbus,
        Serial,
    }

    /// <summary>
    /// The part of a channel.
    /// </summary>
    public enum SubChannel
    {
        Channel,
        A,
        B,
        BOTH,
    }

    /// <summary>
    /// Identifies a channel of a logger.
    /// </summary>
    public class ChannelIndex
    {
        public ChannelIndex(int channelNumber, ChannelType channelType, SubChannel subChannel, bool isShadow)
        {
            ChannelNumber = channelNumber;
            ChannelType = channelType;
            SubChannel = subChannel;
            IsShadow = isShadow;
        }

        public int ChannelNumber { get; private set; }

        public ChannelType ChannelType { get; private set; }

        public SubChannel SubChannel { get; private set; }

        /// <summary>
        /// Gets whether this is the secondary (shadow) logging of a channel.
        /// </summary>
        public bool IsShadow { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is ChannelIndex other && other.ChannelNumber == ChannelNumber && other.ChannelType == ChannelType
                && other.SubChannel == SubChannel && other.IsShadow == IsShadow;
        }

        public override int GetHashCode()
        {
            return (ChannelNumber * 31 + (int)ChannelType) * 31 + (int)SubChannel;
        }

        /// <summary>
        /// Gets the short name of the channel, such as "A1" or "D2B".
        /// </summary>
        public override string ToString()
        {
            string sub = SubChannel == SubChannel.A || SubChannel == SubChannel.B ? SubChannel.ToString() : string.Empty;
            return ChannelType.ToString().Substring(0, 1) + ChannelNumber + sub + (IsShadow ? "S" : string.Empty);
        }
    }
}
