// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): a logger's whole configuration, as its commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PrimeWorks.CommonData;
using Valmebex.Logger.DeltaSeries.Commands;

namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// The configuration of a Delta logger: its information and its channels (analogue, digital, one Modbus and one serial), each kept as commands.
    /// </summary>
    public class DeltaConfig : LoggerConfig
    {
        /// <summary>
        /// The number of analogue channels of a Delta logger.
        /// </summary>
        public const int AnalogueChannelCount = 7;

        /// <summary>
        /// The number of digital channels of a Delta logger.
        /// </summary>
        public const int DigitalChannelCount = 2;

        /// <summary>
        /// The number of control outputs of a Delta logger.
        /// </summary>
        public const int ControlOutputCount = 2;

        private readonly List<Channel> m_Channels = new List<Channel>();

        public DeltaConfig()
        {
            LoggerInformation = new LoggerInformation("#", "d");
            AdditionalInformation = new AdditionalInformation("#", "d");
            PumpFlowRates = new PumpFlowRates("#", "d");
            PumpRunningTime = new PumpRunningTime("#", "d");
            ModemPowerSchedule = new ModemPowerSchedule("#", "d");
            SMSConfiguration = new SMSConfiguration("#", "d");
            FTPConfiguration = new FTPConfiguration("#", "d");
            GPRSSyncDetails = new GPRSSyncDetails("#", "d");
            TimeSync = new TimeSync("#", "d");
            Name = new SiteNameCommand("#", "d");
            HostBlock = new HostBlock("#", "d");
            FTPFileDetails = new FTPFileDetails("#", "d");
            LoggingControl = new LoggingControl("#", "d");
            CommisioningMode = new CommisioningMode("#", "d");
            for (int i = 1; i <= AnalogueChannelCount; i++)
            {
                m_Channels.Add(new AnalogueChannel(i));
            }
            for (int i = 1; i <= DigitalChannelCount; i++)
            {
                m_Channels.Add(new DigitalChannel(i, false, PumpFlowRates));
            }
            m_Channels.Add(new ModbusChannel(1));
            m_Channels.Add(new RS485Channel(1));
            ControlOutputs = new List<ControlOutputConfig>();
            for (int i = 1; i <= ControlOutputCount; i++)
            {
                ControlOutputs.Add(new ControlOutputConfig(i));
            }
        }

        public LoggerInformation LoggerInformation { get; private set; }

        public AdditionalInformation AdditionalInformation { get; private set; }

        public PumpFlowRates PumpFlowRates { get; private set; }

        public PumpRunningTime PumpRunningTime { get; private set; }

        public List<ControlOutputConfig> ControlOutputs { get; private set; }

        public ModemPowerSchedule ModemPowerSchedule { get; private set; }

        public SMSConfiguration SMSConfiguration { get; private set; }

        public FTPConfiguration FTPConfiguration { get; private set; }

        public GPRSSyncDetails GPRSSyncDetails { get; private set; }

        public TimeSync TimeSync { get; private set; }

        public SiteNameCommand Name { get; private set; }

        public HostBlock HostBlock { get; private set; }

        public FTPFileDetails FTPFileDetails { get; private set; }

        public LoggingControl LoggingControl { get; private set; }

        public CommisioningMode CommisioningMode { get; private set; }

        public override string SiteName
        {
            get { return Name.SiteName.Value; }
            set { Name.SiteName.Value = value; }
        }

        public override string SiteID
        {
            get { return FTPFileDetails.SiteID.Value; }
            set { FTPFileDetails.SiteID.Value = value; }
        }

        public override string SerialNumber
        {
            get { return LoggerInformation.SerialNumber.Value; }
            set { LoggerInformation.SerialNumber.Value = value; }
        }

        public override string PhoneNumber
        {
            get { return HostBlock.PhoneNumber.Value; }
            set { HostBlock.PhoneNumber.Value = value; }
        }

        public string Notes
        {
            get { return HostBlock.Notes.Value; }
        }

        /// <summary>
        /// Gets the logger's model, as shown to users.
        /// </summary>
        public string LoggerDescription
        {
            get { return LoggerInformation.LoggerType.Value; }
        }

        /// <summary>
        /// Gets the channels (secondary logging aside) as sources of data for the control outputs.
        /// </summary>
        public IEnumerable<DataChannelBase> GetDataChannels()
        {
            return m_Channels.Select(channel => new DataChannelBase(channel)).ToArray();
        }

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
        /// Gets the digital channels (their secondary logging aside).
        /// </summary>
        public IEnumerable<DigitalChannel> DigitalChannels
        {
            get { return m_Channels.OfType<DigitalChannel>(); }
        }

        /// <summary>
        /// Gets a channel (or a secondary logging) by its index, or null.
        /// </summary>
        public Channel FindChannel(ChannelIndex index)
        {
            return m_Channels.Concat(DigitalChannels.Select(c => (Channel)c.ShadowChannel)).FirstOrDefault(c => c.Index.Equals(index));
        }

        /// <summary>
        /// Gets the command of a code, or null.
        /// </summary>
        internal DeltaCommand FindCommand(string code)
        {
            return GetAllCommands().FirstOrDefault(c => string.Equals(c.CommandPrefix, code, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Brings the channel commands to the version of the logger's firmware; this library has one version of
        /// each, so there is nothing to change.
        /// </summary>
        public void ApplyChannelCommandVersionInfo()
        {
        }

        /// <summary>
        /// Rebuilds the channels from the logger's information; every Delta model here has the same channels, so
        /// they stay.
        /// </summary>
        public void RefreshChannelLayout()
        {
        }

        /// <summary>
        /// Gets the configuration as the logger's answers, a line each.
        /// </summary>
        public override string Save()
        {
            return string.Join("\n", GetAllCommands().Select(c => c.ToString(CommandFormat.Response)));
        }

        /// <summary>
        /// Reads the configuration from the logger's answers, a line each; false where a line is of no command or
        /// its values are wrong.
        /// </summary>
        public override bool Load(string text)
        {
            bool valid = true;
            foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = line.IndexOf('=');
                DeltaCommand command = equals > 1 ? FindCommand(line.Substring(1, equals - 1)) : null;
                valid &= command != null && command.Parse(line);
            }
            return valid;
        }

        /// <summary>
        /// Reads the configuration from a remote database's document: a "Command" element for each answer.
        /// </summary>
        public bool LoadXMLData(XmlDocument document)
        {
            XmlNodeList commands = document.GetElementsByTagName("Command");
            return commands.Count > 0 && Load(string.Join("\n", commands.Cast<XmlNode>().Select(n => n.InnerText)));
        }

        /// <summary>
        /// Gets every command of the configuration.
        /// </summary>
        public IEnumerable<DeltaCommand> GetAllCommands()
        {
            return new DeltaCommand[]
                {
                    LoggerInformation, AdditionalInformation, PumpFlowRates, PumpRunningTime, ModemPowerSchedule,
                    SMSConfiguration, FTPConfiguration, GPRSSyncDetails, TimeSync, Name, HostBlock, FTPFileDetails,
                    LoggingControl, CommisioningMode,
                }
                .Concat(m_Channels.SelectMany(c => c.Commands))
                .Concat(DigitalChannels.SelectMany(c => c.ShadowChannel.Commands))
                .Concat(ControlOutputs.SelectMany(o => o.Commands));
        }
    }
}
