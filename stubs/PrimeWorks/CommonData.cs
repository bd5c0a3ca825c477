// Stand-in for the PrimeWorks host program (PrimeWorks.CommonData): the data that the host keeps: logging functions
// and their readings, events, and the messages that reach it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DalleRex.CommonData;
using Valmebex.Logger.DeltaSeries;

namespace PrimeWorks.CommonData
{
    /// <summary>
    /// What the readings of a logging function are.
    /// </summary>
    public enum ReadingsTypeEnum
    {
        None,
        Average,
        Minimum,
        Maximum,
        Totaliser,
    }

    public class ReadingsType
    {
        public ReadingsType(ReadingsTypeEnum type)
        {
            Type = type;
        }

        public ReadingsTypeEnum Type { get; private set; }
    }

    /// <summary>
    /// The readings of one logging function from one start time, at its interval.
    /// </summary>
    public class LoggedDataBlock
    {
        public LoggedDataBlock(LoggingFunction function)
        {
            Function = function;
            Values = new double[0];
        }

        public LoggingFunction Function { get; private set; }

        public DateTime Start { get; set; }

        public double[] Values { get; set; }
    }

    /// <summary>
    /// A series of readings of a site: its name, type, units, interval and blocks of readings.
    /// </summary>
    public class LoggingFunction
    {
        private readonly List<LoggedDataBlock> m_Blocks = new List<LoggedDataBlock>();

        public LoggingFunction()
        {
            DataUnits = new DataUnitsType(DataUnitsEnum.None);
            Type = new LoggingFunctionType(LoggingFunctionEnum.Other);
            ReadingsType = new ReadingsType(ReadingsTypeEnum.None);
        }

        public string SiteName { get; set; }

        public string Name { get; set; }

        public TimeSpan DataInterval { get; set; }

        public DataUnitsType DataUnits { get; set; }

        public LoggingFunctionType Type { get; set; }

        public ReadingsType ReadingsType { get; set; }

        public IList<LoggedDataBlock> Blocks
        {
            get { return m_Blocks; }
        }

        /// <summary>
        /// Gets the time of the first reading.
        /// </summary>
        public DateTime DataStart
        {
            get { return m_Blocks.Count == 0 ? DateTime.MinValue : m_Blocks.Min(b => b.Start); }
        }

        public double RangeMin
        {
            get { return m_Blocks.SelectMany(b => b.Values).DefaultIfEmpty().Min(); }
        }

        public double RangeMax
        {
            get { return m_Blocks.SelectMany(b => b.Values).DefaultIfEmpty().Max(); }
        }

        /// <summary>
        /// Adds readings from a start time, converted from their units to the function's.
        /// </summary>
        public void AddLoggedDataBlock(DateTime start, double[] values, DataUnitsEnum units)
        {
            DataUnitsEnum target = DataUnits.DataUnitsEnum;
            double[] converted = units == target || units == DataUnitsEnum.None || target == DataUnitsEnum.None
                ? values : values.Select(v => DataUnitsType.ConvertUnits(v, units, target)).ToArray();
            m_Blocks.Add(new LoggedDataBlock(this) { Start = start, Values = converted });
        }
    }

    /// <summary>
    /// Something that happened at a site.
    /// </summary>
    public abstract class EventEntry
    {
        protected EventEntry(DateTime time)
        {
            Time = time;
        }

        public DateTime Time { get; private set; }

        public string Channel { get; set; }

        public abstract string Description { get; }
    }

    public enum ChangeOfStateEventState : byte
    {
        Low = 0,
        High = 1,
    }

    /// <summary>
    /// An input that changed state.
    /// </summary>
    public class ChangeOfStateEventEntry : EventEntry
    {
        public ChangeOfStateEventEntry(DateTime time, ChangeOfStateEventState state, string text, bool isAlarm)
            : base(time)
        {
            State = state;
            Text = text;
            IsAlarm = isAlarm;
        }

        public ChangeOfStateEventState State { get; private set; }

        public string Text { get; private set; }

        public bool IsAlarm { get; private set; }

        public EventDataBlockTypes DataBlockType { get; set; }

        public override string Description
        {
            get { return State.ToString(); }
        }
    }

    public enum SystemEventState
    {
        Alarm,
        ControlOutputFeedback,
        RemoteTriggerPerformed,
    }

    /// <summary>
    /// An alarm, control output feedback or test that a logger reported.
    /// </summary>
    public class SystemEventEntry : EventEntry
    {
        public SystemEventEntry(DateTime time, SystemEventState state, string text)
            : base(time)
        {
            State = state;
            AlarmMsg = text;
        }

        public SystemEventEntry(DateTime time, SystemEventState state, int output)
            : this(time, state, output.ToString())
        {
        }

        public SystemEventState State { get; private set; }

        public string AlarmMsg { get; set; }

        public override string Description
        {
            get { return AlarmMsg; }
        }
    }

    /// <summary>
    /// The events of one kind from one channel, with their parameters.
    /// </summary>
    public class EventDataBlock
    {
        private readonly List<EventEntry> m_Events;

        public EventDataBlock(ArrayList events, EventDataBlockTypes type)
        {
            m_Events = events.Cast<EventEntry>().ToList();
            Type = type;
            ExtraParameters = new Dictionary<string, string>();
        }

        public EventDataBlockTypes Type { get; private set; }

        public Dictionary<string, string> ExtraParameters { get; private set; }

        public IList<EventEntry> Events
        {
            get { return m_Events; }
        }

        public bool DoesEntryAlreadyExists(EventEntry entry)
        {
            return m_Events.Any(e => e.Time == entry.Time && e.Description == entry.Description);
        }

        public void AddEvent(EventEntry entry)
        {
            m_Events.Add(entry);
        }

        public void AddParameter(string name, string value)
        {
            ExtraParameters[name] = value;
        }
    }

    /// <summary>
    /// The events of a site, in blocks by kind and channel.
    /// </summary>
    public class EventData
    {
        private readonly List<EventDataBlock> m_Blocks = new List<EventDataBlock>();

        public EventData()
        {
        }

        public EventData(ArrayList events, EventDataBlockTypes type, string channel)
        {
            var block = new EventDataBlock(events, type);
            block.ExtraParameters["Channel"] = channel;
            m_Blocks.Add(block);
        }

        public string SiteName { get; set; }

        public IList<EventDataBlock> Blocks
        {
            get { return m_Blocks; }
        }

        public EventDataBlock GetEventDataBlock(EventDataBlockTypes type, string channel)
        {
            return m_Blocks.FirstOrDefault(b => b.Type == type && b.ExtraParameters.TryGetValue("Channel", out string c) && c == channel);
        }

        public void SetEventDataBlock(EventDataBlock block)
        {
            m_Blocks.Add(block);
        }
    }

    /// <summary>
    /// A message that the host's SMS service received.
    /// </summary>
    public class InternetMessage
    {
        public InternetMessage(DateTime time, string phoneNumber, string message)
        {
            Time = time;
            PhoneNumber = phoneNumber;
            Message = message;
        }

        public DateTime Time { get; private set; }

        public string PhoneNumber { get; private set; }

        public string Message { get; private set; }

        public byte[] ReceiveRawMessage { get; set; }

        /// <summary>
        /// Gets the number in international form: "+" and the country code for a leading "0" (UK, 44).
        /// </summary>
        public string InternationalPhoneNumber
        {
            get { return PhoneNumber.StartsWith("0") ? "+44" + PhoneNumber.Substring(1) : PhoneNumber; }
        }

        /// <summary>
        /// Gets the number in local form: "0" for the UK country code.
        /// </summary>
        public string LocalPhoneNumber
        {
            get { return PhoneNumber.StartsWith("+44") ? "0" + PhoneNumber.Substring(3) : PhoneNumber; }
        }
    }

    /// <summary>
    /// A text message for the host's internet SMS service to send.
    /// </summary>
    public class SMSTextMessage
    {
        public SMSTextMessage(string phoneNumber, string text)
        {
            PhoneNumber = phoneNumber;
            Text = text;
        }

        public string PhoneNumber { get; private set; }

        public string Text { get; private set; }
    }

    /// <summary>
    /// A reading from PrimeWeb.
    /// </summary>
    public class DataModel
    {
        /// <summary>
        /// Gets or sets the interval in ticks.
        /// </summary>
        public long Interval { get; set; }

        public double Value { get; set; }

        /// <summary>
        /// Gets or sets the time, as text in the culture's short date and time.
        /// </summary>
        public string Timestamp { get; set; }
    }

    /// <summary>
    /// A logging function of a PrimeWeb site.
    /// </summary>
    public class LoggingFunctionModel
    {
        public LoggingFunctionModel()
        {
            Data = new List<DataModel>();
        }

        public string Channel { get; set; }

        public int DataType { get; set; }

        public int Unit { get; set; }

        public int ReadingsType { get; set; }

        public List<DataModel> Data { get; set; }
    }

    /// <summary>
    /// A site whose data PrimeWeb holds.
    /// </summary>
    public class XilogSiteModel
    {
        public XilogSiteModel()
        {
            LoggingFunctions = new List<LoggingFunctionModel>();
        }

        public string Serial { get; set; }

        public string Sitename { get; set; }

        public List<LoggingFunctionModel> LoggingFunctions { get; set; }
    }
}
