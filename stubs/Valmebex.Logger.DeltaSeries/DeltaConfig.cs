// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): a logger's whole configuration, as its commands.
using System.Collections.Generic;
using System.Linq;
using Valmebex.Logger.DeltaSeries.Commands;

namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// The configuration of a Delta logger: its information and its channels, each kept as commands.
    /// </summary>
    public class DeltaConfig
    {
        /// <summary>
        /// The number of analogue channels of a Delta logger.
        /// </summary>
        public const int AnalogueChannelCount = 7;

        private readonly List<Channel> m_Channels = new List<Channel>();

        public DeltaConfig()
        {
            LoggerInformation = new LoggerInformation("#", "d");
            for (int i = 1; i <= AnalogueChannelCount; i++)
            {
                m_Channels.Add(new AnalogueChannel(i));
            }
        }

        public LoggerInformation LoggerInformation { get; private set; }

        /// <summary>
        /// Gets every channel.
        /// </summary>
        public IEnumerable<Channel> Channels
        {
            get { return m_Channels; }
        }

        public IEnumerable<AnalogueChannel> AnalogueChannels
        {
            get { return m_Channels.OfType<AnalogueChannel>(); }
        }

        /// <summary>
        /// Gets every command of the configuration.
        /// </summary>
        public IEnumerable<CommandBase> Commands
        {
            get { return new CommandBase[] { LoggerInformation }.Concat(m_Channels.SelectMany(c => c.Commands)); }
        }
    }
}
