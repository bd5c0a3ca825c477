// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Commands): the commands of digital channels, their events and totalisers.
using System;
using DalleRex.CommonData;
using Valmebex.Logger.DeltaSeries.Additions;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.Commands
{
    /// <summary>
    /// The configuration command of a digital channel: "#DCn=..." ("#DCnS=..." for its secondary logging).
    /// </summary>
    public class DigitalChannelConfiguration : ChannelConfiguration
    {
        public DigitalChannelConfiguration(string channel, string sendPrefix, string receivePrefix)
            : base("DC" + channel, sendPrefix, receivePrefix)
        {
            SensorType = Add(new SensorTypeField());
            SensorIndex = Add(new Field<byte>());
            CombinePulseCounts = Add(new Field<bool?>(false));
            ContinuousPower = Add(new Field<bool?>(false));
            VoltageDoubler = Add(new Field<bool?>(false));
            FCALA = Add(new Field<float>(1));
            FCALB = Add(new Field<float>(1));
            EventLogMinimumPeriod = Add(new Field<TimeInterval>(TimeInterval.Unavailable));
            RateLoggingEnum = Add(new RateLoggingField());
        }

        public SensorTypeField SensorType { get; private set; }

        /// <summary>
        /// Gets the number of the sensor profile; 0 for a custom sensor.
        /// </summary>
        public Field<byte> SensorIndex { get; private set; }

        public Field<bool?> CombinePulseCounts { get; private set; }

        public Field<bool?> ContinuousPower { get; private set; }

        public Field<bool?> VoltageDoubler { get; private set; }

        /// <summary>
        /// Gets the units per pulse of input A.
        /// </summary>
        public Field<float> FCALA { get; private set; }

        /// <summary>
        /// Gets the units per pulse of input B.
        /// </summary>
        public Field<float> FCALB { get; private set; }

        /// <summary>
        /// Gets the shortest time between two logged events (debounce).
        /// </summary>
        public Field<TimeInterval> EventLogMinimumPeriod { get; private set; }

        public RateLoggingField RateLoggingEnum { get; private set; }
    }

    /// <summary>
    /// A totaliser's unit: its number in the text form.
    /// </summary>
    public class TotaliserUnitField : Field<TotaliserUnits.TotaliserUnit>
    {
        protected override string Format(TotaliserUnits.TotaliserUnit value)
        {
            return value == null ? string.Empty : ((int)value.Unit.DataUnitsEnum).ToString();
        }

        protected override bool TryConvert(string text, out TotaliserUnits.TotaliserUnit value)
        {
            value = int.TryParse(text, out int units) ? TotaliserUnits.FromUnits((DataUnitsEnum)units) : null;
            return value != null || text.Length == 0;
        }
    }

    /// <summary>
    /// The meter readings of a digital channel's two inputs: "#TTn=...".
    /// </summary>
    public class Totaliser : DeltaCommand
    {
        public Totaliser(int number, string channel, string sendPrefix, string receivePrefix)
            : base("TT" + channel, sendPrefix, receivePrefix)
        {
            Number = number;
            CurrentValueA = Add(new Field<long>());
            FractionalA = Add(new Field<float>());
            TCALA = Add(new Field<float>(1));
            VolumeUnitsA = Add(new TotaliserUnitField());
            CurrentValueB = Add(new Field<long>());
            FractionalB = Add(new Field<float>());
            TCALB = Add(new Field<float>(1));
            VolumeUnitsB = Add(new TotaliserUnitField());
        }

        /// <summary>
        /// Gets the number of the digital channel that the totaliser counts.
        /// </summary>
        public int Number { get; private set; }

        public Field<long> CurrentValueA { get; private set; }

        public Field<float> FractionalA { get; private set; }

        /// <summary>
        /// Gets the totaliser units per pulse of input A.
        /// </summary>
        public Field<float> TCALA { get; private set; }

        public TotaliserUnitField VolumeUnitsA { get; private set; }

        public Field<long> CurrentValueB { get; private set; }

        public Field<float> FractionalB { get; private set; }

        public Field<float> TCALB { get; private set; }

        public TotaliserUnitField VolumeUnitsB { get; private set; }
    }

    /// <summary>
    /// What the events of one input of a digital channel record: "#EVnA=..." or "#EVnB=...".
    /// </summary>
    public class EventConfiguration : DeltaCommand
    {
        public EventConfiguration(string channel, string sendPrefix, string receivePrefix)
            : base("EV" + channel, sendPrefix, receivePrefix)
        {
            EventType = Add(new Field<EventDataBlockTypes>());
            EventValue = Add(new Field<float>());
            IsActiveOnHigh = Add(new Field<bool?>(false));
        }

        public Field<EventDataBlockTypes> EventType { get; private set; }

        /// <summary>
        /// Gets the amount that one event stands for.
        /// </summary>
        public Field<float> EventValue { get; private set; }

        public Field<bool?> IsActiveOnHigh { get; private set; }
    }

    /// <summary>
    /// The extended event logging of one input of a digital channel: "#XEnA=..." or "#XEnB=...".
    /// </summary>
    public class ConfigureEventChannel : DeltaCommand
    {
        public ConfigureEventChannel(string channel, string sendPrefix, string receivePrefix)
            : base("XE" + channel, sendPrefix, receivePrefix)
        {
            Enabled = Add(new Field<bool?>(false));
            SensorType = Add(new Field<ExtendedEventSensorType>());
            SensorIndex = Add(new Field<byte>());
            DataType = Add(new Field<LoggingFunctionEnum>());
            LoggingUnits = Add(new Field<DataUnitsEnum>());
            PerEventUnits = Add(new Field<DataUnitsEnum>());
            CalibrationFactor = Add(new Field<float>(1));
            RateLoggingEnumerator = Add(new RateLoggingField());
            LoggingInterval = Add(new Field<TimeInterval>(TimeInterval.Interval15));
            MinMaxSampleInterval = Add(new Field<TimeInterval>(TimeInterval.Interval15));
            SMSDataInterval = Add(new Field<TimeInterval>(TimeInterval.Interval15));
            MessagingEnabledFlag = Add(new Field<bool?>(false));
            SMSMessageType = Add(new Field<MessageTypeCode>());
        }

        public Field<bool?> Enabled { get; private set; }

        public Field<ExtendedEventSensorType> SensorType { get; private set; }

        public Field<byte> SensorIndex { get; private set; }

        public Field<LoggingFunctionEnum> DataType { get; private set; }

        public Field<DataUnitsEnum> LoggingUnits { get; private set; }

        /// <summary>
        /// Gets the units that one event counts.
        /// </summary>
        public Field<DataUnitsEnum> PerEventUnits { get; private set; }

        /// <summary>
        /// Gets the logging units per event.
        /// </summary>
        public Field<float> CalibrationFactor { get; private set; }

        public RateLoggingField RateLoggingEnumerator { get; private set; }

        public Field<TimeInterval> LoggingInterval { get; private set; }

        public Field<TimeInterval> MinMaxSampleInterval { get; private set; }

        public Field<TimeInterval> SMSDataInterval { get; private set; }

        public Field<bool?> MessagingEnabledFlag { get; private set; }

        public Field<MessageTypeCode> SMSMessageType { get; private set; }
    }

    /// <summary>
    /// The flow rates of the pumps on the digital inputs, alone and running together (D1A_D1B: pumps D1A and D1B
    /// together): "#PFR=D1A,D1B,D1A_D1B,...".
    /// </summary>
    public class PumpFlowRates : DeltaCommand
    {
        public PumpFlowRates(string sendPrefix, string receivePrefix)
            : base("PFR", sendPrefix, receivePrefix)
        {
            D1A = Add(new Field<float>());
            D1B = Add(new Field<float>());
            D1A_D1B = Add(new Field<float>());
            D2A = Add(new Field<float>());
            D1A_D2A = Add(new Field<float>());
            D1B_D2A = Add(new Field<float>());
            D1A_D1B_D2A = Add(new Field<float>());
            D2B = Add(new Field<float>());
            D2B_D1A = Add(new Field<float>());
            D2B_D1B = Add(new Field<float>());
            D2B_D1B_D1A = Add(new Field<float>());
            D2B_D2A = Add(new Field<float>());
            D2B_D2A_D1A = Add(new Field<float>());
            D2B_D2A_D1B = Add(new Field<float>());
            D2B_D2A_D1B_D1A = Add(new Field<float>());
        }

        public Field<float> D1A { get; private set; }

        public Field<float> D1B { get; private set; }

        public Field<float> D1A_D1B { get; private set; }

        public Field<float> D2A { get; private set; }

        public Field<float> D1A_D2A { get; private set; }

        public Field<float> D1B_D2A { get; private set; }

        public Field<float> D1A_D1B_D2A { get; private set; }

        public Field<float> D2B { get; private set; }

        public Field<float> D2B_D1A { get; private set; }

        public Field<float> D2B_D1B { get; private set; }

        public Field<float> D2B_D1B_D1A { get; private set; }

        public Field<float> D2B_D2A { get; private set; }

        public Field<float> D2B_D2A_D1A { get; private set; }

        public Field<float> D2B_D2A_D1B { get; private set; }

        public Field<float> D2B_D2A_D1B_D1A { get; private set; }
    }

    /// <summary>
    /// The running times of the pumps on the digital inputs: "#PRT=...".
    /// </summary>
    public class PumpRunningTime : DeltaCommand
    {
        public PumpRunningTime(string sendPrefix, string receivePrefix)
            : base("PRT", sendPrefix, receivePrefix)
        {
            D1a_Hours = Add(new Field<uint>());
            D1a_Minutes = Add(new Field<byte>());
            D1b_Hours = Add(new Field<uint>());
            D1b_Minutes = Add(new Field<byte>());
            D2a_Hours = Add(new Field<uint>());
            D2a_Minutes = Add(new Field<byte>());
            D2b_Hours = Add(new Field<uint>());
            D2b_Minutes = Add(new Field<byte>());
        }

        public Field<uint> D1a_Hours { get; private set; }

        public Field<byte> D1a_Minutes { get; private set; }

        public Field<uint> D1b_Hours { get; private set; }

        public Field<byte> D1b_Minutes { get; private set; }

        public Field<uint> D2a_Hours { get; private set; }

        public Field<byte> D2a_Minutes { get; private set; }

        public Field<uint> D2b_Hours { get; private set; }

        public Field<byte> D2b_Minutes { get; private set; }

        /// <summary>
        /// Gets how long the pump on an input of a digital channel has run.
        /// </summary>
        public TimeSpan GetValue(int channelNumber, SubChannel subChannel)
        {
            bool isB = subChannel == SubChannel.B;
            Field<uint> hours = channelNumber == 1 ? (isB ? D1b_Hours : D1a_Hours) : (isB ? D2b_Hours : D2a_Hours);
            Field<byte> minutes = channelNumber == 1 ? (isB ? D1b_Minutes : D1a_Minutes) : (isB ? D2b_Minutes : D2a_Minutes);
            return new TimeSpan((int)hours.Value, minutes.Value, 0);
        }
    }

    /// <summary>
    /// Settings that the logger keeps for the software: "#ADI=...".
    /// </summary>
    public class AdditionalInformation : DeltaCommand
    {
        public AdditionalInformation(string sendPrefix, string receivePrefix)
            : base("ADI", sendPrefix, receivePrefix)
        {
            Digital1FCALUnits = Add(new Field<DataUnitsEnum>(DataUnitsEnum.Litres));
            Digital2FCALUnits = Add(new Field<DataUnitsEnum>(DataUnitsEnum.Litres));
        }

        /// <summary>
        /// Gets the units that the calibration factor of digital channel 1 is entered in.
        /// </summary>
        public Field<DataUnitsEnum> Digital1FCALUnits { get; private set; }

        /// <summary>
        /// Gets the units that the calibration factor of digital channel 2 is entered in.
        /// </summary>
        public Field<DataUnitsEnum> Digital2FCALUnits { get; private set; }
    }
}
