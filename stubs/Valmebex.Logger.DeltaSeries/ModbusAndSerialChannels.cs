// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): Modbus flow meter and serial (RS485 Doppler) channels.
using Valmebex.Logger.DeltaSeries.Commands;

namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// The values of a Modbus flow meter, each with an alarm.
    /// </summary>
    public enum ModbusChannelDescription
    {
        VelocityChannel,
        FlowChannel,
        CumulativeTotalChannel,
        PressureChannel,
        TemperatureChannel,
    }

    /// <summary>
    /// The values of a Doppler sensor, each with an alarm.
    /// </summary>
    public enum SerialChannelDescription
    {
        Velocity,
        Flow,
        Depth,
        Temperature,
    }

    /// <summary>
    /// A Modbus flow meter channel; its alarm is the one of the value shown.
    /// </summary>
    public class ModbusChannel : Channel
    {
        private readonly Alarm[] m_Alarms;

        public ModbusChannel(int channelNumber)
            : base(new ChannelIndex(channelNumber, ChannelType.Modbus, SubChannel.Channel, false),
                   new ModbusCommand(channelNumber, "#", "d"))
        {
            m_Alarms = new Alarm[5];
            for (int i = 0; i < m_Alarms.Length; i++)
            {
                m_Alarms[i] = new Alarm(Index.ToString() + (ModbusChannelDescription)i);
            }
            Alarm = m_Alarms[0];
        }

        /// <summary>
        /// Shows the alarm of one value as the channel's alarm.
        /// </summary>
        public void SetAlarmToDisplay(ModbusChannelDescription description)
        {
            Alarm = m_Alarms[(int)description];
        }

        public override DeltaCommand[] Commands
        {
            get
            {
                DeltaCommand[] commands = new DeltaCommand[m_Alarms.Length + 1];
                commands[0] = Configuration;
                for (int i = 0; i < m_Alarms.Length; i++)
                {
                    commands[i + 1] = m_Alarms[i].AlarmFunction;
                }
                return commands;
            }
        }
    }

    /// <summary>
    /// A serial channel with a Doppler sensor that measures depth, velocity and temperature and works out flow.
    /// </summary>
    public class RS485Channel : Channel
    {
        public RS485Channel(int channelNumber)
            : base(new ChannelIndex(channelNumber, ChannelType.Serial, SubChannel.Channel, false),
                   new SerialChannelConfiguration(channelNumber, "#", "d"))
        {
            DepthCommand = new DopplerDepthCommand(channelNumber, "#", "d");
            VelocityCommand = new DopplerVelocityCommand(channelNumber, "#", "d");
            TemperatureCommand = new DopplerTemperatureCommand(channelNumber, "#", "d");
            FlowCommand = new DopplerFlowCommand(channelNumber, "#", "d");
            PipeFileCommand = new DepthTableFile("PIP" + channelNumber, "#", "d");
            VelocityAlarm = Alarm;
            FlowAlarm = new Alarm(Index + "F");
            DepthAlarm = new Alarm(Index + "D");
            TemperatureAlarm = new Alarm(Index + "T");
        }

        public DopplerDepthCommand DepthCommand { get; private set; }

        public DopplerVelocityCommand VelocityCommand { get; private set; }

        public DopplerTemperatureCommand TemperatureCommand { get; private set; }

        public DopplerFlowCommand FlowCommand { get; private set; }

        /// <summary>
        /// Gets the table of the pipe's width at each depth.
        /// </summary>
        public DepthTableFile PipeFileCommand { get; private set; }

        public Alarm VelocityAlarm { get; private set; }

        public Alarm FlowAlarm { get; private set; }

        public Alarm DepthAlarm { get; private set; }

        public Alarm TemperatureAlarm { get; private set; }

        /// <summary>
        /// Shows the alarm of one value as the channel's alarm.
        /// </summary>
        public void SetAlarmToDisplay(SerialChannelDescription description)
        {
            switch (description)
            {
                case SerialChannelDescription.Flow: Alarm = FlowAlarm; break;
                case SerialChannelDescription.Depth: Alarm = DepthAlarm; break;
                case SerialChannelDescription.Temperature: Alarm = TemperatureAlarm; break;
                default: Alarm = VelocityAlarm; break;
            }
        }

        /// <summary>
        /// Takes the depth for the flow from the sensor itself again.
        /// </summary>
        public void ClearDepthSourceFlag()
        {
            FlowCommand.DepthSource.Value = 0;
        }

        public override DeltaCommand[] Commands
        {
            get
            {
                return new DeltaCommand[]
                {
                    Configuration, DepthCommand, VelocityCommand, TemperatureCommand, FlowCommand, PipeFileCommand,
                    VelocityAlarm.AlarmFunction, FlowAlarm.AlarmFunction, DepthAlarm.AlarmFunction, TemperatureAlarm.AlarmFunction,
                };
            }
        }
    }
}
