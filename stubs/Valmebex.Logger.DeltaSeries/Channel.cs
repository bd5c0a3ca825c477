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

        /// <summary>
        /// Gets the alarm shown for the channel.
        /// </summary>
        public Alarm Alarm { get; protected set; }

        /// <summary>
        /// Gets the commands that configure this channel.
        /// </summary>
        public virtual DeltaCommand[] Commands
        {
            get { return new DeltaCommand[] { Configuration, Alarm.AlarmFunction }; }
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
    /// A channel of the logger's own inputs, analogue or digital, which may log a second time (its shadow).
    /// </summary>
    public abstract class ACDCChannel : Channel
    {
        protected ACDCChannel(ChannelIndex index, ChannelConfiguration configuration)
            : base(index, configuration)
        {
        }

        /// <summary>
        /// Gets the secondary logging of this channel, or null.
        /// </summary>
        public ACDCChannel ShadowChannel { get; protected set; }

        public bool HasShadowChannel
        {
            get { return ShadowChannel != null; }
        }

        public bool IsShadowChannel
        {
            get { return Index.IsShadow; }
        }
    }

    /// <summary>
    /// What an analogue input measures; the internal ones (the logger's own pressure sensor) need no wiring.
    /// </summary>
    public class AnalogueType
    {
        public AnalogueType(bool isInternal)
        {
            IsInternal = isInternal;
        }

        public bool IsInternal { get; private set; }
    }

    /// <summary>
    /// An analogue channel. Channel 1 is the logger's internal pressure sensor.
    /// </summary>
    public class AnalogueChannel : ACDCChannel
    {
        public AnalogueChannel(int channelNumber)
            : base(new ChannelIndex(channelNumber, ChannelType.Analogue, SubChannel.Channel, false),
                   new AnalogueChannelConfiguration(channelNumber, "#", "d"))
        {
            AnalogueType = new AnalogueType(channelNumber == 1);
            ADDCommand = new AnalogueDerivedDataCommand(channelNumber, "#", "d");
            ADDFileCommand = new DepthTableFile("ADF" + channelNumber, "#", "d");
        }

        public AnalogueChannelConfiguration AnalogueCommand
        {
            get { return (AnalogueChannelConfiguration)Configuration; }
        }

        public AnalogueType AnalogueType { get; private set; }

        /// <summary>
        /// Gets the data that the channel derives from its readings.
        /// </summary>
        public AnalogueDerivedDataCommand ADDCommand { get; private set; }

        /// <summary>
        /// Gets the depth to flow table that the derived data is worked out from.
        /// </summary>
        public DepthTableFile ADDFileCommand { get; private set; }

        public override DeltaCommand[] Commands
        {
            get { return new DeltaCommand[] { Configuration, Alarm.AlarmFunction, ADDCommand, ADDFileCommand }; }
        }
    }
}

namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// A digital channel: two pulse inputs (A and B), their totalisers, events and extended event logging, and an
    /// alarm for each input. Channel 1 is indexed as sub-channel A, channel 2 as B; its secondary logging is its
    /// shadow channel.
    /// </summary>
    public class DigitalChannel : ACDCChannel
    {
        /// <summary>
        /// Creates a digital channel with pump flow rates of its own.
        /// </summary>
        public DigitalChannel(ChannelIndex index)
            : base(index, new DigitalChannelConfiguration(index.ChannelNumber + (index.IsShadow ? "S" : string.Empty), "#", "d"))
        {
            string channel = index.ChannelNumber + (index.IsShadow ? "S" : string.Empty);
            SubAlarm = new Alarm(Index + "B");
            Totaliser = new Totaliser(index.ChannelNumber, channel, "#", "d");
            EventConfigSubChannelA = new EventConfiguration(channel + "A", "#", "d");
            EventConfigSubChannelB = new EventConfiguration(channel + "B", "#", "d");
            ExtendedEventConfigurationA = new ConfigureEventChannel(channel + "A", "#", "d");
            ExtendedEventConfigurationB = new ConfigureEventChannel(channel + "B", "#", "d");
            PumpFlowRates = new PumpFlowRates("#", "d");
        }

        /// <summary>
        /// Creates digital channel <paramref name="channelNumber"/> of a logger, sharing the logger's pump flow
        /// rates, with its secondary logging unless it is one.
        /// </summary>
        public DigitalChannel(int channelNumber, bool isShadow, PumpFlowRates pumpFlowRates)
            : this(new ChannelIndex(channelNumber, ChannelType.Digital, channelNumber == 1 ? SubChannel.A : SubChannel.B, isShadow))
        {
            PumpFlowRates = pumpFlowRates;
            if (!isShadow)
            {
                ShadowChannel = new DigitalChannel(channelNumber, true, pumpFlowRates);
            }
        }

        public DigitalChannelConfiguration DigitalCommand
        {
            get { return (DigitalChannelConfiguration)Configuration; }
        }

        /// <summary>
        /// Gets the alarm of input B.
        /// </summary>
        public Alarm SubAlarm { get; private set; }

        public Totaliser Totaliser { get; private set; }

        public EventConfiguration EventConfigSubChannelA { get; private set; }

        public EventConfiguration EventConfigSubChannelB { get; private set; }

        public ConfigureEventChannel ExtendedEventConfigurationA { get; private set; }

        public ConfigureEventChannel ExtendedEventConfigurationB { get; private set; }

        /// <summary>
        /// Gets the logger's pump flow rates, which this channel's pumps share.
        /// </summary>
        public PumpFlowRates PumpFlowRates { get; private set; }

        public override DeltaCommand[] Commands
        {
            get
            {
                return new DeltaCommand[]
                {
                    Configuration, Alarm.AlarmFunction, SubAlarm.AlarmFunction, Totaliser, EventConfigSubChannelA,
                    EventConfigSubChannelB, ExtendedEventConfigurationA, ExtendedEventConfigurationB,
                };
            }
        }

        /// <summary>
        /// Gives the alarm of an input the descriptions that its event settings call for.
        /// </summary>
        public void SetAlarmDescriptions(SubChannel subChannel)
        {
            bool isB = subChannel == SubChannel.B;
            AlarmDescriptions descriptions = (isB ? SubAlarm : Alarm).AlarmDescriptions;
            bool isPump = (isB ? EventConfigSubChannelB : EventConfigSubChannelA).EventType.Value == EventDataBlockTypes.Pump_Pulse_Input;
            descriptions.ChannelDescription = ToString() + (isB ? "b" : "a");
            descriptions.HighStateDescription = isPump ? "Pump on" : "High";
            descriptions.LowStateDescription = isPump ? "Pump off" : "Low";
        }

        public override string ToString()
        {
            return base.ToString() + (Index.IsShadow ? " (secondary)" : string.Empty);
        }
    }
}
