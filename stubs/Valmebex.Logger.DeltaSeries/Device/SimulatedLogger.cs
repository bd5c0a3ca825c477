// Stand-in for the Delta logger hardware: a simulated logger in memory that keeps the commands programmed into it
// and answers from them and from its clock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Valmebex.Logger.DeltaSeries.Device
{
    /// <summary>
    /// A simulated Delta logger. It answers each command line with a line:
    /// <list type="bullet">
    /// <item>"#CODE=fields" programs the command (a field sent empty keeps its value) and is echoed as "dCODE=fields"; "#CODE?" reads it back as
    /// "dCODE=fields";</item>
    /// <item>"#DAT=date,time" sets its clock, "#DAT?" reads it;</item>
    /// <item>"#IMV?", "#DRV?" and "#ISV?" read its live values: its batteries, its signal and a reading of each
    /// enabled analogue and digital channel, which change with its clock;</item>
    /// <item>"#LOG=from,to" reads the readings of each enabled analogue channel at its log interval between the
    /// two times, as the records of a log data file separated by '|';</item>
    /// <item>"#ACAn=..." zeroes analogue channel n and answers the offset;</item>
    /// <item>"#TCOn=1" switches control output n on (the current state of its "COSn" setup);</item>
    /// <item>"#NWT=delay" starts a network test and "#NWR..." answers its state and results; "#SST=interval,count,delay"
    /// starts a signal test (1 to 255 samples, at least a second apart) and "#SSR..." answers its state and samples; "#ABT=" stops a test;</item>
    /// </list>
    /// anything else is answered "dERR=code" (<see cref="ErrorCode"/>).
    /// </summary>
    public class SimulatedLogger
    {
        private const string DateFormat = "dd/MM/yy";
        private const string TimeFormat = Additions.DeltaFile.TimeFormat;
        private static readonly string[] s_Networks = { "Simulated Network A", "Simulated Network B" };

        private readonly Dictionary<string, string> m_Commands = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly object m_Lock = new object();
        private TimeSpan m_ClockOffset;
        private DateTime? m_NetworkTestStart;
        private bool m_NetworkTestAborted;
        private DateTime? m_SignalTestStart;
        private int m_SignalTestInterval;
        private int m_SignalTestCount;

        public SimulatedLogger(string serialNumber)
        {
            SerialNumber = serialNumber;
            m_Commands["LI"] = serialNumber + ",1,Delta,0";
        }

        public string SerialNumber { get; private set; }

        private DateTime Clock
        {
            get { return DateTime.Now + m_ClockOffset; }
        }

        /// <summary>
        /// Answers one command line.
        /// </summary>
        public string Execute(string line)
        {
            line = (line ?? string.Empty).Trim();
            if (!line.StartsWith("#", StringComparison.Ordinal) || line.Length < 2)
            {
                return Error(ErrorCode.UnknownCommand);
            }
            string body = line.Substring(1);
            bool isRead = body.EndsWith("?", StringComparison.Ordinal);
            int equals = body.IndexOf('=');
            if (!isRead && equals <= 0)
            {
                return Error(ErrorCode.UnknownCommand);
            }
            string name = isRead ? body.Substring(0, body.Length - 1) : body.Substring(0, equals);
            string fields = isRead ? null : body.Substring(equals + 1);
            lock (m_Lock)
            {
                string answer = Special(name.ToUpperInvariant(), fields);
                if (answer != null)
                {
                    return answer;
                }
                if (isRead)
                {
                    return m_Commands.TryGetValue(name, out string held) ? Answer(name, held) : Error(ErrorCode.UnknownCommand);
                }
                if (m_Commands.TryGetValue(name, out string current))
                {
                    fields = KeepEmptyFields(fields, current);
                }
                m_Commands[name] = fields;
                if (name.StartsWith("TCO", StringComparison.OrdinalIgnoreCase) && fields.Split(',')[0] == "1"
                    && m_Commands.TryGetValue("COS" + name.Substring(3), out string setup))
                {
                    string[] setupFields = setup.Split(',');
                    setupFields[2] = "1";
                    m_Commands["COS" + name.Substring(3)] = string.Join(",", setupFields);
                }
                return Answer(name, fields);
            }
        }

        /// <summary>
        /// Gets the fields programmed, where each field sent empty keeps the value that the logger holds.
        /// </summary>
        private static string KeepEmptyFields(string fields, string current)
        {
            string[] sent = fields.Split(',');
            string[] held = current.Split(',');
            for (int i = 0; i < sent.Length && i < held.Length; i++)
            {
                if (sent[i].Length == 0)
                {
                    sent[i] = held[i];
                }
            }
            return string.Join(",", sent);
        }

        private string Special(string name, string fields)
        {
            DateTime clock = Clock;
            switch (name)
            {
                case "DAT":
                    if (fields != null)
                    {
                        string[] parts = fields.Split(',');
                        if (parts.Length < 2
                            || !DateTime.TryParseExact(parts[0], new[] { DateFormat, TimeFormat }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                            || !DateTime.TryParseExact(parts[1], TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time))
                        {
                            return Error(ErrorCode.InvalidValue);
                        }
                        m_ClockOffset = date.Date + time.TimeOfDay - DateTime.Now;
                        clock = Clock;
                    }
                    return Answer(name, clock.ToString(DateFormat, CultureInfo.InvariantCulture) + "," + clock.ToString(TimeFormat, CultureInfo.InvariantCulture));
                case "IMV":
                    return Answer(name, string.Format(CultureInfo.InvariantCulture, "3.6,12.1,{0},{1},{2}",
                        SignalStrength(clock, 0) / 31.0, Readings("AC", clock, false), Readings("DC", clock, true)));
                case "DRV":
                    return Answer(name, "0,0,0,,");
                case "ISV":
                    return Answer(name, string.Empty);
                case "NWT":
                    short delay;
                    short.TryParse((fields ?? "0").Split(',')[0], out delay);
                    m_NetworkTestStart = clock.AddSeconds(delay);
                    m_NetworkTestAborted = false;
                    return Answer(name, fields ?? string.Empty);
                case "NWR":
                    return Answer(name, NetworkResults(clock));
                case "SST":
                    string[] setupParts = (fields ?? string.Empty).Split(',');
                    if (setupParts.Length < 3 || !int.TryParse(setupParts[0], out m_SignalTestInterval)
                        || !int.TryParse(setupParts[1], out m_SignalTestCount) || !ushort.TryParse(setupParts[2], out ushort wait)
                        || m_SignalTestInterval < 1 || m_SignalTestCount < 1 || m_SignalTestCount > 255)
                    {
                        return Error(ErrorCode.InvalidValue);
                    }
                    m_SignalTestStart = clock.AddSeconds(wait);
                    return Answer(name, fields);
                case "SSR":
                    return Answer(name, SignalResults(clock));
                case "ABT":
                    m_NetworkTestAborted = m_NetworkTestStart != null;
                    m_SignalTestStart = null;
                    return Answer(name, string.Empty);
            }
            if (name == "LOG")
            {
                string[] dates = (fields ?? string.Empty).Split(',');
                if (dates.Length < 2
                    || !Additions.DeltaFile.TryParseTime(dates[0], out DateTime from)
                    || !Additions.DeltaFile.TryParseTime(dates[1], out DateTime to))
                {
                    return Error(ErrorCode.InvalidValue);
                }
                return Answer(name, LogData(from, to));
            }
            if (name.StartsWith("ACA", StringComparison.Ordinal) && int.TryParse(name.Substring(3), out int channel))
            {
                return Answer(name, (-Reading(channel, clock)).ToString(CultureInfo.InvariantCulture));
            }
            return null;
        }

        private static int SignalStrength(DateTime clock, int sample)
        {
            return 18 + (clock.Minute + sample) % 7;
        }

        private static double Reading(int channel, DateTime clock)
        {
            return Math.Round(channel * 1.5 + clock.Second / 60.0, 3);
        }

        // Each enabled channel of a kind ("AC" analogue, "DC" digital) as "number:value:units".
        private string Readings(string kind, DateTime clock, bool counts)
        {
            var readings = new List<string>();
            foreach (KeyValuePair<string, string> command in m_Commands.Where(c => c.Key.StartsWith(kind, StringComparison.OrdinalIgnoreCase)))
            {
                string[] parts = command.Value.Split(',');
                if (!int.TryParse(command.Key.Substring(kind.Length), out int channel) || parts.Length < 3 || parts[0] != "1")
                {
                    continue;
                }
                double value = counts ? Math.Floor((clock - clock.Date).TotalSeconds) : Reading(channel, clock);
                readings.Add(string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", channel, value, parts[2]));
            }
            return string.Join(";", readings);
        }

        // A data record of each enabled analogue channel: its readings at its log interval (at most 1000).
        private string LogData(DateTime from, DateTime to)
        {
            var records = new List<string>();
            foreach (KeyValuePair<string, string> command in m_Commands.Where(c => c.Key.StartsWith("AC", StringComparison.OrdinalIgnoreCase)))
            {
                string[] parts = command.Value.Split(',');
                if (!int.TryParse(command.Key.Substring(2), out int channel) || parts.Length < 5 || parts[0] != "1"
                    || !int.TryParse(parts[4], out int interval))
                {
                    continue;
                }
                TimeSpan step = ((TimeInterval)interval).ToTimeSpan();
                if (step <= TimeSpan.Zero || to <= from)
                {
                    continue;
                }
                DateTime start = new DateTime(from.Ticks - from.Ticks % step.Ticks).Add(step);
                var values = new List<string>();
                for (DateTime t = start; t <= to && values.Count < 1000; t += step)
                {
                    values.Add(Reading(channel, t).ToString(CultureInfo.InvariantCulture));
                }
                if (values.Count > 0)
                {
                    records.Add(string.Format(CultureInfo.InvariantCulture, "DATA,A{0},{1},{2},{3},{4},{5}", channel,
                        start.ToString(TimeFormat, CultureInfo.InvariantCulture), interval, parts[1], parts[2], string.Join(";", values)));
                }
            }
            return string.Join("|", records);
        }

        private string NetworkResults(DateTime clock)
        {
            if (m_NetworkTestStart == null)
            {
                return "0,,,";
            }
            DateTime start = m_NetworkTestStart.Value;
            string when = start.ToString(DateFormat, CultureInfo.InvariantCulture) + "," + start.ToString(TimeFormat, CultureInfo.InvariantCulture);
            if (m_NetworkTestAborted)
            {
                return (int)Commands.SignalStatus.GeneralError + "," + when + ",";
            }
            if (clock < start.AddSeconds(2))
            {
                return (int)Commands.SignalStatus.Testing + "," + when + ",";
            }
            return (int)Commands.SignalStatus.Finished + "," + when + ","
                + string.Join(";", s_Networks.Select((network, i) => network + ":" + (SignalStrength(start, i) - 6 * i)));
        }

        private string SignalResults(DateTime clock)
        {
            if (m_SignalTestStart == null)
            {
                return (int)Commands.SignalStatus.Finished + ",,,";
            }
            DateTime start = m_SignalTestStart.Value;
            int taken = Math.Min(m_SignalTestCount, Math.Max(0, (int)((clock - start).TotalSeconds / Math.Max(1, m_SignalTestInterval)) + 1));
            var status = taken < m_SignalTestCount || clock < start ? Commands.SignalStatus.Testing : Commands.SignalStatus.Finished;
            return (int)status + "," + start.ToString(TimeFormat, CultureInfo.InvariantCulture) + "," + s_Networks[0] + ","
                + string.Join(";", Enumerable.Range(0, clock < start ? 0 : taken).Select(i => SignalStrength(start, i).ToString(CultureInfo.InvariantCulture)));
        }

        private static string Answer(string name, string fields)
        {
            return "d" + name + "=" + fields;
        }

        private static string Error(ErrorCode code)
        {
            return "dERR=" + (int)code;
        }
    }
}
