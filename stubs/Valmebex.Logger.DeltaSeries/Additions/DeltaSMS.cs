// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Additions): the messages that loggers
// send: command answers and alarms as text, data in the binary "10 bit" form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DalleRex.CommonData;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.Additions
{
    /// <summary>
    /// Reads the SMS messages of loggers. A binary data message is: 0xD1, the message code (242 data, 243 data and
    /// totaliser), the channel (<see cref="ChannelIndex.ToByte"/>), the data type, the units, the interval, the time
    /// of the first reading (four bytes, seconds since 1 January 2000), the number of readings, the range (two
    /// four-byte floats, low and high), the readings as 10 bit codes across the range, and for 243 the totaliser
    /// (eight-byte float) and its units.
    /// </summary>
    public static class DeltaSMS
    {
        public const byte BinaryMarker = 0xD1;
        public const string AlarmPrefix = "ALARM";
        private static readonly DateTime s_Epoch = new DateTime(2000, 1, 1);

        /// <summary>
        /// The data of one channel from a binary message.
        /// </summary>
        public class _10BitMessage
        {
            public int MessageCode { get; set; }

            public ChannelIndex ChannelNumber { get; set; }

            public LoggingFunctionEnum ChannelType { get; set; }

            public DataUnitsEnum ChannelUnits { get; set; }

            public TimeInterval Interval { get; set; }

            public DateTime TimeStamp { get; set; }

            public double[] DataValues { get; set; }

            public bool HasTotaliser { get; set; }

            public double TotaliserValue { get; set; }

            public DataUnitsEnum TotaliserUnits { get; set; }
        }

        public static bool IsBinaryResponse(byte[] message)
        {
            return message != null && message.Length >= 19 && message[0] == BinaryMarker;
        }

        /// <summary>
        /// Gets whether a message in hexadecimal text is a binary data message.
        /// </summary>
        public static bool IsBinaryResponse(string message)
        {
            return IsBinaryResponse(HexToBytes(message));
        }

        public static bool IsAlarmResponse(string message)
        {
            return IsAlarmResponse(message, out string alarm);
        }

        /// <summary>
        /// Gets whether a message is an alarm ("ALARM dd/MM/yy HH:mm:ss text"), and its alarm prefix.
        /// </summary>
        public static bool IsAlarmResponse(string message, out string alarm)
        {
            alarm = AlarmPrefix;
            return message != null && message.StartsWith(AlarmPrefix, StringComparison.Ordinal)
                && new AlarmMessage(AlarmPrefix).Parse(message);
        }

        /// <summary>
        /// Gets whether a message answers one of the commands of a logger's configuration.
        /// </summary>
        public static bool IsCommandResponse(string message, DeltaLogger logger)
        {
            return IsCommandResponse(message, logger, false);
        }

        /// <summary>
        /// Gets whether a message answers a command of a logger's configuration or is its signal strength results, or where
        /// <paramref name="anyCommand"/>, any command at all ("dCODE=...").
        /// </summary>
        public static bool IsCommandResponse(string message, DeltaLogger logger, bool anyCommand)
        {
            if (message == null || !message.StartsWith("d", StringComparison.Ordinal) || message.IndexOf('=') < 2)
            {
                return false;
            }
            string code = message.Substring(1, message.IndexOf('=') - 1);
            return anyCommand || logger.Config.FindCommand(code) != null || code == new SignalStrengthResults("#", "d").CommandPrefix;
        }

        public static string ConvertBytesToHexString(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Reads the data of a binary message.
        /// </summary>
        public static List<_10BitMessage> DecodeSMS(byte[] message)
        {
            var messages = new List<_10BitMessage>();
            if (!IsBinaryResponse(message))
            {
                return messages;
            }
            int count = message[10];
            float low = BitConverter.ToSingle(Reverse(message, 11, 4), 0);
            float high = BitConverter.ToSingle(Reverse(message, 15, 4), 0);
            int codesLength = (count * 10 + 7) / 8;
            if (message.Length < 19 + codesLength)
            {
                return messages;
            }
            var data = new _10BitMessage
            {
                MessageCode = message[1],
                ChannelNumber = ChannelIndex.FromByte(message[2]),
                ChannelType = (LoggingFunctionEnum)message[3],
                ChannelUnits = (DataUnitsEnum)message[4],
                Interval = (TimeInterval)message[5],
                TimeStamp = s_Epoch.AddSeconds(BitConverter.ToUInt32(Reverse(message, 6, 4), 0)),
                DataValues = new double[count],
            };
            for (int i = 0; i < count; i++)
            {
                int code = 0;
                for (int bit = 0; bit < 10; bit++)
                {
                    int position = i * 10 + bit;
                    code = (code << 1) | ((message[19 + position / 8] >> (7 - position % 8)) & 1);
                }
                data.DataValues[i] = Math.Round(low + code * (high - low) / 1023.0, 4);
            }
            int rest = 19 + codesLength;
            if (data.MessageCode == 243 && message.Length >= rest + 9)
            {
                data.HasTotaliser = true;
                data.TotaliserValue = BitConverter.ToDouble(Reverse(message, rest, 8), 0);
                data.TotaliserUnits = (DataUnitsEnum)message[rest + 8];
            }
            messages.Add(data);
            return messages;
        }

        private static byte[] Reverse(byte[] bytes, int start, int length)
        {
            byte[] part = bytes.Skip(start).Take(length).ToArray();
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(part);
            }
            return part;
        }

        private static byte[] HexToBytes(string hex)
        {
            if (hex == null || hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit))
            {
                return null;
            }
            return Enumerable.Range(0, hex.Length / 2)
                .Select(i => byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToArray();
        }
    }

    /// <summary>
    /// An alarm that a logger sent: "[prefix] dd/MM/yy HH:mm:ss text", or, where the prefix is the date of an alarm
    /// file, "HH:mm:ss text".
    /// </summary>
    public class AlarmMessage
    {
        private readonly string m_Prefix;

        public AlarmMessage(string alarmType)
        {
            m_Prefix = alarmType ?? string.Empty;
        }

        public DateTime AlarmDateTime { get; private set; }

        public string AlarmString { get; private set; }

        public bool Parse(string text)
        {
            text = (text ?? string.Empty).Trim();
            if (m_Prefix.Length > 0 && text.StartsWith(m_Prefix, StringComparison.Ordinal))
            {
                text = text.Substring(m_Prefix.Length).Trim();
            }
            string[] parts = text.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 3 && DeltaFile.TryParseTime(parts[0] + " " + parts[1], out DateTime time))
            {
                AlarmDateTime = time;
                AlarmString = parts[2].Trim();
                return true;
            }
            parts = text.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2 && DeltaFile.TryParseTime(m_Prefix + " " + parts[0], out time))
            {
                AlarmDateTime = time;
                AlarmString = parts[1].Trim();
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A report that a control output switched: "COP dd/MM/yy HH:mm:ss text".
    /// </summary>
    public class ControlOutputAlarm
    {
        public ControlOutputAlarm()
        {
            Description = new Field<string>(string.Empty);
        }

        public DateTime Timestamp { get; private set; }

        public Field<string> Description { get; private set; }

        public bool Parse(string text)
        {
            var alarm = new AlarmMessage("COP");
            if (text == null || !text.Trim().StartsWith("COP", StringComparison.Ordinal) || !alarm.Parse(text))
            {
                return false;
            }
            Timestamp = alarm.AlarmDateTime;
            Description.Value = alarm.AlarmString;
            return true;
        }
    }

    /// <summary>
    /// A file that a logger sent by FTP, or commands to send it by FTP.
    /// </summary>
    public class FTPMessage
    {
        /// <summary>
        /// What an FTP file holds.
        /// </summary>
        public enum FtpDataType
        {
            Other,
            LogData,
            CommandResponse,
            Config,
            SignalStrength,
        }

        public FTPMessage()
        {
            Details = new List<string>();
            Content = string.Empty;
            ByteContent = new byte[0];
        }

        /// <summary>
        /// Creates a message of commands to send to a logger by FTP.
        /// </summary>
        public FTPMessage(string serialNumber, string command, string loggerType)
            : this()
        {
            SerialNumber = serialNumber;
            Content = command;
            LoggerType = loggerType;
        }

        public string LoggerType { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets the fields of the logger's details file (site name, site ID), where it sent one.
        /// </summary>
        public List<string> Details { get; set; }

        public string Source { get; set; }

        public string Destination { get; set; }

        public FtpDataType DataType { get; set; }

        public string Content { get; set; }

        public byte[] ByteContent { get; set; }

        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the date (dd/MM/yy) of the alarms of an alarm file.
        /// </summary>
        public string AlarmPrefix { get; set; }
    }
}
