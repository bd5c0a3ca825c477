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
    /// The part of a channel. Input A of a digital channel is also its primary, low or first part; input B its
    /// secondary, high or second part. ChannelA is a whole channel, such as an analogue channel, as its first part.
    /// </summary>
    public enum SubChannel
    {
        Channel,
        A,
        B,
        BOTH,
        Off,
        All = BOTH,
        ChannelA = Channel,
        Primary = A,
        Low = A,
        Secondary = B,
        High = B,
        Channel2 = B,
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

        /// <summary>
        /// Gets the channel's number in one byte: bits 6-7 the channel type, bits 4-5 the sub-channel (A 1, B 2),
        /// bits 0-3 the channel number.
        /// </summary>
        public byte ToByte()
        {
            int sub = SubChannel == SubChannel.A ? 1 : SubChannel == SubChannel.B ? 2 : 0;
            return (byte)(((int)ChannelType << 6) | (sub << 4) | (ChannelNumber & 0x0F));
        }

        /// <summary>
        /// Gets the channel of a number made by <see cref="ToByte"/>.
        /// </summary>
        public static ChannelIndex FromByte(byte value)
        {
            int sub = (value >> 4) & 3;
            return new ChannelIndex(value & 0x0F, (ChannelType)(value >> 6),
                sub == 1 ? SubChannel.A : sub == 2 ? SubChannel.B : SubChannel.Channel, false);
        }

        /// <summary>
        /// Gets the channel of a short name made by <see cref="ToString"/>, such as "A1" or "D2B", or null.
        /// </summary>
        public static ChannelIndex FromString(string name)
        {
            name = (name ?? string.Empty).Trim();
            bool isShadow = name.EndsWith("S", System.StringComparison.Ordinal) && name.Length > 2;
            if (isShadow)
            {
                name = name.Substring(0, name.Length - 1);
            }
            SubChannel sub = SubChannel.Channel;
            if (name.EndsWith("A", System.StringComparison.Ordinal) || name.EndsWith("B", System.StringComparison.Ordinal))
            {
                sub = name.EndsWith("A", System.StringComparison.Ordinal) ? SubChannel.A : SubChannel.B;
                name = name.Substring(0, name.Length - 1);
            }
            ChannelType? type = null;
            foreach (ChannelType candidate in System.Enum.GetValues(typeof(ChannelType)))
            {
                if (name.Length > 1 && candidate.ToString()[0] == name[0])
                {
                    type = candidate;
                }
            }
            int number;
            if (type == null || !int.TryParse(name.Substring(1), out number))
            {
                return null;
            }
            return new ChannelIndex(number, type.Value, sub, isShadow);
        }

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
            string sub = SubChannel == SubChannel.A ? "A" : SubChannel == SubChannel.B ? "B" : string.Empty;
            return ChannelType.ToString().Substring(0, 1) + ChannelNumber + sub + (IsShadow ? "S" : string.Empty);
        }
    }
}
