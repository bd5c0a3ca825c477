// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Commands): the commands of Modbus and serial (RS485 Doppler) channels.
using DalleRex.CommonData;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.Commands
{
    /// <summary>
    /// The configuration command of a Modbus flow meter channel, with the values it logs: "#MCn=...".
    /// </summary>
    public class ModbusCommand : ChannelConfiguration
    {
        public ModbusCommand(int channelNumber, string sendPrefix, string receivePrefix)
            : base("MC" + channelNumber, sendPrefix, receivePrefix)
        {
            IsFTPEnabled = Add(new Field<bool?>(false));
            IsVelocityEnabled = Add(new Field<bool?>(false));
            IsFlowEnabled = Add(new Field<bool?>(false));
            IsCumulativeTotalEnabled = Add(new Field<bool?>(false));
            IsPressureEnabled = Add(new Field<bool?>(false));
            IsTemperatureEnabled = Add(new Field<bool?>(false));
            ForwardVolume = Add(new Field<bool?>(false));
            ReverseVolume = Add(new Field<bool?>(false));
            Flags = Add(new Field<bool?>(false));
        }

        public Field<bool?> IsFTPEnabled { get; private set; }

        public Field<bool?> IsVelocityEnabled { get; private set; }

        public Field<bool?> IsFlowEnabled { get; private set; }

        public Field<bool?> IsCumulativeTotalEnabled { get; private set; }

        public Field<bool?> IsPressureEnabled { get; private set; }

        public Field<bool?> IsTemperatureEnabled { get; private set; }

        public Field<bool?> ForwardVolume { get; private set; }

        public Field<bool?> ReverseVolume { get; private set; }

        /// <summary>
        /// Gets whether the meter's status flags are logged.
        /// </summary>
        public Field<bool?> Flags { get; private set; }
    }

    /// <summary>
    /// The configuration command of a serial (RS485) channel: "#SCn=...".
    /// </summary>
    public class SerialChannelConfiguration : ChannelConfiguration
    {
        public SerialChannelConfiguration(int channelNumber, string sendPrefix, string receivePrefix)
            : base("SC" + channelNumber, sendPrefix, receivePrefix)
        {
        }
    }

    /// <summary>
    /// The settings of one value that a Doppler sensor measures: "#CODE=logging,messaging,units,data type,SMS code,calibration".
    /// </summary>
    public abstract class DopplerCommand : DeltaCommand
    {
        protected DopplerCommand(string code, string sendPrefix, string receivePrefix)
            : base(code, sendPrefix, receivePrefix)
        {
            LoggingEnable = Add(new Field<bool?>(false));
            MessagingEnabled = Add(new Field<bool?>(false));
            UnitsEnum = Add(new Field<DataUnitsEnum>());
            ChannelDescriptionEnum = Add(new Field<LoggingFunctionEnum>());
            SMSMessageType = Add(new Field<MessageTypeCode>());
            CAL = Add(new Field<float>(1));
        }

        public Field<bool?> LoggingEnable { get; private set; }

        public Field<bool?> MessagingEnabled { get; private set; }

        public Field<DataUnitsEnum> UnitsEnum { get; private set; }

        public Field<LoggingFunctionEnum> ChannelDescriptionEnum { get; private set; }

        public Field<MessageTypeCode> SMSMessageType { get; private set; }

        /// <summary>
        /// Gets the factor that the sensor's value is scaled by.
        /// </summary>
        public Field<float> CAL { get; private set; }
    }

    public class DopplerDepthCommand : DopplerCommand
    {
        public DopplerDepthCommand(int channelNumber, string sendPrefix, string receivePrefix)
            : base("SDD" + channelNumber, sendPrefix, receivePrefix)
        {
        }
    }

    public class DopplerVelocityCommand : DopplerCommand
    {
        public DopplerVelocityCommand(int channelNumber, string sendPrefix, string receivePrefix)
            : base("SDV" + channelNumber, sendPrefix, receivePrefix)
        {
        }
    }

    public class DopplerTemperatureCommand : DopplerCommand
    {
        public DopplerTemperatureCommand(int channelNumber, string sendPrefix, string receivePrefix)
            : base("SDT" + channelNumber, sendPrefix, receivePrefix)
        {
        }
    }

    /// <summary>
    /// The flow that a Doppler sensor works out, and the pipe it works it out for.
    /// </summary>
    public class DopplerFlowCommand : DopplerCommand
    {
        public DopplerFlowCommand(int channelNumber, string sendPrefix, string receivePrefix)
            : base("SDF" + channelNumber, sendPrefix, receivePrefix)
        {
            PipeAreaSource = Add(new Field<int>(1));
            PipeDiameter = Add(new Field<float>());
            SensorOffset = Add(new Field<float>());
            DepthSource = Add(new Field<int>());
        }

        /// <summary>
        /// Gets where the pipe's area comes from: 1 its diameter, 0 the area table.
        /// </summary>
        public Field<int> PipeAreaSource { get; private set; }

        /// <summary>
        /// Gets the pipe's diameter in metres.
        /// </summary>
        public Field<float> PipeDiameter { get; private set; }

        /// <summary>
        /// Gets the height of the sensor above the pipe's invert in metres.
        /// </summary>
        public Field<float> SensorOffset { get; private set; }

        /// <summary>
        /// Gets where the depth comes from: 0 the sensor itself, else the number of the analogue channel.
        /// </summary>
        public Field<int> DepthSource { get; private set; }
    }
}
