// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): one Delta Series logger, its
// configuration and its link.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Valmebex.Communications.USB;
using Valmebex.Logger.DeltaSeries.Commands;

namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// Tells which logger was connected or disconnected.
    /// </summary>
    public class ConnectionChangedEventArgs : EventArgs
    {
        public ConnectionChangedEventArgs(DeltaLogger changedLogger)
        {
            ChangedLogger = changedLogger;
        }

        public DeltaLogger ChangedLogger { get; private set; }
    }

    /// <summary>
    /// A Delta Series logger and its configuration; when attached, the line to it.
    /// </summary>
    public class DeltaLogger
    {
        /// <summary>
        /// Handles the logger's connection or disconnection.
        /// </summary>
        public delegate void ConnectionChangedDelegate(ConnectionChangedEventArgs e);

        /// <summary>
        /// The live values read at one time.
        /// </summary>
        public class ImmediateValuesArgs : EventArgs
        {
            public ImmediateValues ImmediateValuesCommand { get; internal set; }

            public ImmediateSerialValues ImmediateSerialValuesCommand { get; internal set; }

            public DerivedValues DerivedValuesCommand { get; internal set; }

            public PumpRunningTime PumpRunningTime { get; internal set; }

            public IEnumerable<Totaliser> Totalisers { get; internal set; }
        }

        private readonly object m_ImmediateValuesLock = new object();
        private Timer m_ImmediateValuesTimer;

        public DeltaLogger()
        {
            Config = new DeltaConfig();
            Process = new ProcessWorker();
            SignalTest = new SignalTester(this);
            ImmediateValuesCommand = new ImmediateValues("#", "d");
        }

        /// <summary>
        /// Raised when live values start or stop being read.
        /// </summary>
        public event EventHandler IsImmediateValuesRunningChanged;

        /// <summary>
        /// Raised when a readback has read the configuration from the logger.
        /// </summary>
        public event EventHandler ReadbackCompleted;

        /// <summary>
        /// Gets the logger's long tasks, one at a time.
        /// </summary>
        public ProcessWorker Process { get; private set; }

        public SignalTester SignalTest { get; private set; }

        /// <summary>
        /// Gets the live values read last.
        /// </summary>
        public ImmediateValues ImmediateValuesCommand { get; private set; }

        public bool IsImmediateValuesRunning
        {
            get { lock (m_ImmediateValuesLock) { return m_ImmediateValuesTimer != null; } }
        }

        /// <summary>
        /// Raised when the logger is attached.
        /// </summary>
        public event ConnectionChangedDelegate Connected;

        /// <summary>
        /// Raised when the logger's line is closed.
        /// </summary>
        public event ConnectionChangedDelegate Disconnected;

        /// <summary>
        /// Gets the logger's configuration.
        /// </summary>
        public DeltaConfig Config { get; private set; }

        /// <summary>
        /// Gets the line to the logger, or null where it has never been attached.
        /// </summary>
        public USBDevice CommsDevice { get; private set; }

        public bool IsConnected
        {
            get { return CommsDevice != null && CommsDevice.IsConnected; }
        }

        /// <summary>
        /// Gets the intervals that the channels log at: one second to a day.
        /// </summary>
        public IEnumerable<TimeInterval> DigitalLogIntervals
        {
            get
            {
                return Enum.GetValues(typeof(TimeInterval)).Cast<TimeInterval>()
                    .Where(interval => interval.ToTimeSpan() > TimeSpan.Zero)
                    .GroupBy(interval => interval.ToTimeSpan())
                    .OrderBy(group => group.Key)
                    .Select(group => group.First());
            }
        }

        /// <summary>
        /// Gets whether the logger has the waste water functions (volume and event logging, pumps): the models whose
        /// name ends in "WW".
        /// </summary>
        public bool SupportsWasteWater
        {
            get { return Config.LoggerInformation.LoggerType.Value.EndsWith("WW", StringComparison.Ordinal); }
        }

        /// <summary>
        /// Gets whether the logger is a PrimeFlo3.
        /// </summary>
        public bool IsPrimeFlo3
        {
            get { return Config.LoggerInformation.LoggerType.Value == "PrimeFlo3"; }
        }

        /// <summary>
        /// Gets whether the logger is a FastFlow, which may transmit more often.
        /// </summary>
        public bool IsFastFlow
        {
            get { return Config.LoggerInformation.LoggerType.Value == "FastFlow"; }
        }

        /// <summary>
        /// Reads the live values every second, handing each reading to <paramref name="valuesRead"/>, until
        /// stopped.
        /// </summary>
        public void RequestImmediateValuesAsync(EventHandler<ImmediateValuesArgs> valuesRead)
        {
            lock (m_ImmediateValuesLock)
            {
                if (m_ImmediateValuesTimer != null)
                {
                    return;
                }
                m_ImmediateValuesTimer = new Timer(state => ReadImmediateValues(valuesRead), null, 0, 1000);
            }
            IsImmediateValuesRunningChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops reading the live values.
        /// </summary>
        public void RequestImmediateValuesStop()
        {
            lock (m_ImmediateValuesLock)
            {
                if (m_ImmediateValuesTimer == null)
                {
                    return;
                }
                m_ImmediateValuesTimer.Dispose();
                m_ImmediateValuesTimer = null;
            }
            IsImmediateValuesRunningChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ReadImmediateValues(EventHandler<ImmediateValuesArgs> valuesRead)
        {
            var values = new ImmediateValues("#", "d");
            var args = new ImmediateValuesArgs
            {
                ImmediateValuesCommand = values,
                ImmediateSerialValuesCommand = new ImmediateSerialValues("#", "d"),
                DerivedValuesCommand = new DerivedValues("#", "d"),
                PumpRunningTime = Config.PumpRunningTime,
                Totalisers = Config.DigitalChannels.Select(channel => channel.Totaliser).ToArray(),
            };
            if (SendCommand(values, CommandFormat.Read) && SendCommand(args.ImmediateSerialValuesCommand, CommandFormat.Read)
                && SendCommand(args.DerivedValuesCommand, CommandFormat.Read))
            {
                ImmediateValuesCommand = values;
                valuesRead(this, args);
            }
            else if (!IsConnected)
            {
                RequestImmediateValuesStop();
            }
        }

        /// <summary>
        /// Reads the configuration back from the logger as its process: each command that the logger holds is read
        /// into the configuration, and the logger's last read time is set.
        /// </summary>
        public void Readback(ReadbackOptions options)
        {
            Process.StartProcess(options, "Readback", string.Empty, options, (process, args, output) =>
            {
                process.IsCancellable = true;
                DeltaCommand[] commands = Config.GetAllCommands().ToArray();
                process.MaxProgress = commands.Length;
                for (int i = 0; i < commands.Length && !process.IsCancelled && IsConnected; i++)
                {
                    SendCommand(commands[i], CommandFormat.Read);
                    process.Update(i + 1, commands[i].CommandPrefix);
                }
                if (!process.IsCancelled && IsConnected)
                {
                    Config.HostBlock.LastRead.Value = DateTime.Now;
                    ReadbackCompleted?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// Sends a command as it is to the logger.
        /// </summary>
        public bool SendCommand(DeltaCommand command)
        {
            return SendCommand(command, CommandFormat.String);
        }

        /// <summary>
        /// Sends a command to the logger, or asks for it with <see cref="CommandFormat.Read"/>, and takes the answer
        /// into the command as what the logger holds; false where the logger is not connected or refuses it.
        /// </summary>
        public bool SendCommand(DeltaCommand command, CommandFormat format)
        {
            return SendCommand(command, format, new List<EventReport>());
        }

        /// <summary>
        /// Sends a command as it is to the logger, and adds the errors that the logger answers with to
        /// <paramref name="reports"/>.
        /// </summary>
        public bool SendCommand(DeltaCommand command, List<EventReport> reports)
        {
            return SendCommand(command, CommandFormat.String, reports);
        }

        /// <summary>
        /// Sends each command in turn, as long as the logger takes them, adding the errors that it answers with to
        /// <paramref name="reports"/>.
        /// </summary>
        public bool SendCommands(IEnumerable<DeltaCommand> commands, List<EventReport> reports)
        {
            return commands.All(command => SendCommand(command, CommandFormat.String, reports));
        }

        /// <summary>
        /// Sends each command in turn, as long as the logger takes them.
        /// </summary>
        public bool SendCommands(IEnumerable<DeltaCommand> commands)
        {
            return SendCommands(commands, new List<EventReport>());
        }

        private bool SendCommand(DeltaCommand command, CommandFormat format, List<EventReport> reports)
        {
            if (!IsConnected)
            {
                return false;
            }
            string line = command.ToString(format);
            string answer = CommsDevice.Send(line);
            if (answer == null)
            {
                return false;
            }
            var error = new LoggerError(command.SendPrefix, command.ReceivePrefix);
            if (error.Parse(answer))
            {
                reports.Add(new LoggerErrorReport(error, line));
                return false;
            }
            return command.Parse(answer);
        }

        /// <summary>
        /// Attaches the logger to its line.
        /// </summary>
        internal void Attach(USBDevice device)
        {
            CommsDevice = device;
            device.Disconnected += (sender, e) => Disconnected?.Invoke(new ConnectionChangedEventArgs(this));
            Connected?.Invoke(new ConnectionChangedEventArgs(this));
        }
    }
}
