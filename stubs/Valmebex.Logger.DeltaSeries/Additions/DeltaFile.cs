// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Additions): the files that loggers
// send: log data (data and event blocks) and control output records, in the library's text form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DalleRex.CommonData;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.Additions
{
    /// <summary>
    /// A file from a logger, as its bytes; its lines are its records.
    /// </summary>
    public class DeltaFile
    {
        public delegate void HeaderErrorEventHandler(object sender, EventArgs e);

        internal const string TimeFormat = "dd/MM/yy HH:mm:ss";

        /// <summary>
        /// Raised, with the header as the sender, for a record whose header cannot be read.
        /// </summary>
        public static event HeaderErrorEventHandler AddErrorMessage;

        public DeltaFile(List<byte> content, long size)
        {
            Text = BytesToString(content.Take((int)Math.Min(size, content.Count)).ToList());
        }

        public string Text { get; private set; }

        /// <summary>
        /// Gets the lines of the file that hold records.
        /// </summary>
        public IEnumerable<string> Lines
        {
            get { return Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        public static string BytesToString(List<byte> bytes)
        {
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        /// <summary>
        /// Reads the text from <paramref name="index"/> to the next separator, and leaves the index on it.
        /// </summary>
        public static string BytesToString(List<byte> bytes, ref int index, char[] separators)
        {
            var text = new StringBuilder();
            for (; index < bytes.Count && Array.IndexOf(separators, (char)bytes[index]) < 0; index++)
            {
                text.Append((char)bytes[index]);
            }
            return text.ToString();
        }

        internal static void ReportHeaderError(string header)
        {
            AddErrorMessage?.Invoke(header, EventArgs.Empty);
        }

        internal static bool TryParseTime(string text, out DateTime time)
        {
            return DateTime.TryParseExact(text, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
        }
    }

    /// <summary>
    /// The header of a data block: what the channel logs, in which units and how often.
    /// </summary>
    public class DataBlockHeader
    {
        public DataBlockHeader()
        {
            ChannelDescriptionEnum = new Field<LoggingFunctionEnum>();
            UnitsEnumerator = new Field<int>();
        }

        public Field<LoggingFunctionEnum> ChannelDescriptionEnum { get; private set; }

        public Field<int> UnitsEnumerator { get; private set; }

        public TimeInterval Interval { get; set; }
    }

    /// <summary>
    /// The summary that closes a data block.
    /// </summary>
    public class DataBlockFooter
    {
        public float MinValue { get; set; }

        public float MaxValue { get; set; }

        public double Totaliser { get; set; }

        public DataUnitsEnum TotalUnits { get; set; }
    }

    /// <summary>
    /// The readings of a channel from a start time at its interval: the record
    /// "DATA,channel,start,interval,data type,units,v;v;...[,FOOTER,min,max,total,total units]".
    /// </summary>
    public class DeltaDataBlock
    {
        public DeltaDataBlock()
        {
            Header = new DataBlockHeader();
            Values = new List<float>();
        }

        public ChannelIndex Channel { get; set; }

        public DateTime StartTime { get; set; }

        public DataBlockHeader Header { get; private set; }

        public List<float> Values { get; private set; }

        public bool HasFooter
        {
            get { return Footer != null; }
        }

        public DataBlockFooter Footer { get; set; }

        public double[] ConvertToDoubles()
        {
            return Values.Select(v => (double)v).ToArray();
        }

        internal static DeltaDataBlock Parse(string[] parts)
        {
            var block = new DeltaDataBlock();
            if (parts.Length < 7 || (block.Channel = ChannelIndex.FromString(parts[1])) == null
                || !DeltaFile.TryParseTime(parts[2], out DateTime start)
                || !int.TryParse(parts[3], out int interval) || !int.TryParse(parts[4], out int dataType)
                || !int.TryParse(parts[5], out int units))
            {
                return null;
            }
            block.StartTime = start;
            block.Header.Interval = (TimeInterval)interval;
            block.Header.ChannelDescriptionEnum.Value = (LoggingFunctionEnum)dataType;
            block.Header.UnitsEnumerator.Value = units;
            foreach (string value in parts[6].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float reading))
                {
                    return null;
                }
                block.Values.Add(reading);
            }
            if (parts.Length >= 12 && parts[7] == "FOOTER")
            {
                block.Footer = new DataBlockFooter
                {
                    MinValue = float.Parse(parts[8], CultureInfo.InvariantCulture),
                    MaxValue = float.Parse(parts[9], CultureInfo.InvariantCulture),
                    Totaliser = double.Parse(parts[10], CultureInfo.InvariantCulture),
                    TotalUnits = (DataUnitsEnum)int.Parse(parts[11], CultureInfo.InvariantCulture),
                };
            }
            return block;
        }
    }

    /// <summary>
    /// A change of an input: its time after the block's start, and the state it went to.
    /// </summary>
    public class EventStamp
    {
        public TimeSpan Time { get; set; }

        public byte EventState { get; set; }
    }

    /// <summary>
    /// The header of an event block: what the events record.
    /// </summary>
    public class EventBlockHeader
    {
        public EventBlockHeader()
        {
            EventType = new Field<EventDataBlockTypes>();
            ActiveHigh = new Field<bool?>(false);
        }

        public Field<EventDataBlockTypes> EventType { get; private set; }

        public float EventValue { get; set; }

        public Field<bool?> ActiveHigh { get; private set; }
    }

    /// <summary>
    /// The events of an input from a start time: the record
    /// "EVENT,channel,start,event type,event value,active high,seconds:state;...".
    /// </summary>
    public class DeltaEventBlock
    {
        public DeltaEventBlock()
        {
            Header = new EventBlockHeader();
            EventStamps = new List<EventStamp>();
        }

        public ChannelIndex Channel { get; set; }

        public DateTime StartTime { get; set; }

        public EventBlockHeader Header { get; private set; }

        public List<EventStamp> EventStamps { get; private set; }

        internal static DeltaEventBlock Parse(string[] parts)
        {
            var block = new DeltaEventBlock();
            if (parts.Length < 7 || (block.Channel = ChannelIndex.FromString(parts[1])) == null
                || !DeltaFile.TryParseTime(parts[2], out DateTime start) || !int.TryParse(parts[3], out int type)
                || !float.TryParse(parts[4], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            {
                return null;
            }
            block.StartTime = start;
            block.Header.EventType.Value = (EventDataBlockTypes)type;
            block.Header.EventValue = value;
            block.Header.ActiveHigh.Value = parts[5] == "1";
            foreach (string stamp in parts[6].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = stamp.Split(':');
                if (fields.Length != 2 || !int.TryParse(fields[0], out int seconds) || !byte.TryParse(fields[1], out byte state))
                {
                    return null;
                }
                block.EventStamps.Add(new EventStamp { Time = TimeSpan.FromSeconds(seconds), EventState = state });
            }
            return block;
        }
    }

    /// <summary>
    /// A log data file: its data blocks and event blocks.
    /// </summary>
    public class ReadLogDataFile
    {
        public ReadLogDataFile(string fileName)
        {
            FileName = fileName;
            Datablocks = new List<DeltaDataBlock>();
            Eventblocks = new List<DeltaEventBlock>();
        }

        public string FileName { get; private set; }

        public List<DeltaDataBlock> Datablocks { get; private set; }

        public List<DeltaEventBlock> Eventblocks { get; private set; }

        /// <summary>
        /// Reads the blocks of a file; a record that cannot be read is reported and skipped.
        /// </summary>
        public void SetDataBlocks(DeltaFile file)
        {
            foreach (string line in file.Lines)
            {
                string[] parts = line.Split(',');
                if (parts[0] == "DATA" && DeltaDataBlock.Parse(parts) is DeltaDataBlock data)
                {
                    Datablocks.Add(data);
                }
                else if (parts[0] == "EVENT" && DeltaEventBlock.Parse(parts) is DeltaEventBlock events)
                {
                    Eventblocks.Add(events);
                }
                else
                {
                    DeltaFile.ReportHeaderError(line);
                }
            }
        }
    }

    /// <summary>
    /// A change of a control output: "COP,dd/MM/yy HH:mm:ss,description".
    /// </summary>
    public class ControlOutputEvent
    {
        public DateTime Timestamp { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// The changes of a control output.
    /// </summary>
    public class ControlOutputDataFile
    {
        public ControlOutputDataFile(int index)
        {
            Index = index;
            Data = new List<ControlOutputEvent>();
        }

        public int Index { get; private set; }

        public List<ControlOutputEvent> Data { get; private set; }
    }
}
