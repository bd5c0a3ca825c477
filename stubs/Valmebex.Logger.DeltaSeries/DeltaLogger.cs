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
    /// Handles the results of a remote signal strength test.
    /// </summary>
    public delegate void SignalStrengthResultsDelegate(DeltaLogger logger, SignalStrengthResults results);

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
        /// Raised when the configuration has been read from the logger, or taken from a saved one.
        /// </summary>
        public event EventDelegate ConfigPopulationSuccessful;

        /// <summary>
        /// Raised when the logger reports the results of a signal strength test.
        /// </summary>
        public event SignalStrengthResultsDelegate SignalStrengthResults;

        internal event TaskCompleteDelegate ReadbackCompleted;

        internal event EventHandler<LoggedDataReceivedEventArgs> DataRead;

        internal event EventHandler<ProgramCompletedEventArgs> ProgramCompleted;

        internal event EventReportDelegate ErrorsOccurred;

        internal event RemoteCommandQueryDelegate RemoteQuery;

        internal event EventHandler<SendCommandsRemoteEventArgs> SendRemote;

        internal event EventHandler<AbortSignalTestEventArgs> TestInterruption;

        internal event EventHandler<ConfigEventArgs> SaveConfigRequested;

        /// <summary>
        /// Gets whether the configuration has been read from the logger or taken from a saved one.
        /// </summary>
        public bool ConfigPopulated { get; private set; }

        /// <summary>
        /// Gets or sets whether the line to the logger is kept awake while it is being worked on.
        /// </summary>
        public bool KeepAlive { get; set; }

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
        /// into the configuration, the logged data of the selected channels is read, and the logger's last read
        /// time is set. For a logger that is not attached, an FTP or SMS readback is a request handed to the host.
        /// </summary>
        public void Readback(ReadbackOptions options)
        {
            ReadConfigProcess(options, true);
        }

        private void ReadConfigProcess(ReadbackOptions options, bool isReadback)
        {
            bool success = false;
            Process.StartProcess(options, "Readback", string.Empty, options, (process, args, output) =>
            {
                process.IsCancellable = true;
                if (isReadback && !IsConnected && options.CommunicationMode != CommunicationMethod.Either)
                {
                    success = SendRemoteCommands(options.CommunicationMode, new[] { LogDataRequest(options) }, options.FTPUri, options.FTPCredentials);
                    return;
                }
                DeltaCommand[] commands = Config.GetAllCommands().ToArray();
                process.MaxProgress = commands.Length;
                for (int i = 0; i < commands.Length && !process.IsCancelled && IsConnected; i++)
                {
                    SendCommand(commands[i], CommandFormat.Read);
                    process.Update(i + 1, commands[i].CommandPrefix);
                }
                success = !process.IsCancelled && IsConnected;
                if (success && isReadback)
                {
                    ReadData(options);
                }
                if (success)
                {
                    Config.HostBlock.LastRead.Value = DateTime.Now;
                    OnConfigPopulated();
                }
            }, () =>
            {
                if (isReadback)
                {
                    ReadbackCompleted?.Invoke(this, new TaskCompleteEventArgs(this, success));
                }
            });
        }

        /// <summary>
        /// Reads the logger's identity and then its whole configuration from it; tells <paramref name="failed"/>
        /// where the logger does not answer.
        /// </summary>
        internal void ReadConfig(Action<EventReport> failed)
        {
            if (!SendCommand(Config.LoggerInformation, CommandFormat.Read))
            {
                failed(new EventReport("Connection", "The logger's configuration could not be read."));
                return;
            }
            ReadConfigProcess(new ReadbackOptions(ReadbackOptions.ReadbackType.LastReadback, DateTime.Now, DateTime.Now), false);
        }

        /// <summary>
        /// Takes a message that the logger sent: an answer to one of its commands goes into the configuration, and
        /// signal strength results are passed on.
        /// </summary>
        public void ProcessIncomingCommand(string message)
        {
            DeltaCommand command;
            ProcessIncomingCommand(message, true, out command, true);
        }

        /// <summary>
        /// Takes a line that the logger sent. Where <paramref name="updateConfig"/>, an answer to one of its commands
        /// goes into the configuration (<paramref name="command"/>, else null); where
        /// <paramref name="raiseEvents"/>, signal strength results are passed on.
        /// </summary>
        public bool ProcessIncomingCommand(string line, bool updateConfig, out DeltaCommand command, bool raiseEvents)
        {
            command = null;
            line = (line ?? string.Empty).Trim();
            var results = new SignalStrengthResults("#", "d");
            if (results.Parse(line))
            {
                if (raiseEvents)
                {
                    SignalStrengthResults?.Invoke(this, results);
                }
                command = results;
                return true;
            }
            int equals = line.IndexOf('=');
            DeltaCommand held = equals > 1 ? Config.FindCommand(line.Substring(1, equals - 1)) : null;
            if (held == null || !updateConfig || !held.Parse(line))
            {
                return false;
            }
            command = held;
            return true;
        }

        /// <summary>
        /// Gets the request for the logged data of the readback's dates: "#LOG=start,end".
        /// </summary>
        private string LogDataRequest(ReadbackOptions options)
        {
            DateTime lastRead = Config.HostBlock.LastRead.Value == default(DateTime) ? DateTime.Now.AddDays(-1) : Config.HostBlock.LastRead.Value;
            DateTime start = options.Type == ReadbackOptions.ReadbackType.UserDates ? options.Start : lastRead;
            DateTime end = options.Type == ReadbackOptions.ReadbackType.UserDates ? options.End : DateTime.Now;
            return string.Format("#LOG={0},{1}",
                start.ToString(Additions.DeltaFile.TimeFormat, System.Globalization.CultureInfo.InvariantCulture),
                end.ToString(Additions.DeltaFile.TimeFormat, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads the logged data of the readback's dates, answered "dLOG=" and the records of a log data file
        /// separated by '|', and keeps that of the selected channels.
        /// </summary>
        private void ReadData(ReadbackOptions options)
        {
            string answer = CommsDevice.Send(LogDataRequest(options));
            if (answer == null || !answer.StartsWith("dLOG=", StringComparison.Ordinal))
            {
                return;
            }
            var file = new Additions.ReadLogDataFile("readback");
            file.SetDataBlocks(new Additions.DeltaFile(new List<byte>(System.Text.Encoding.ASCII.GetBytes(answer.Substring(5).Replace('|', '\n'))), answer.Length));
            if (options.SelectedChannels != null)
            {
                file.Datablocks.RemoveAll(block => !options.SelectedChannels.Any(channel => channel.Index.Equals(block.Channel)));
                file.Eventblocks.RemoveAll(block => !options.SelectedChannels.Any(channel => channel.Index.Equals(block.Channel)));
            }
            if (file.Datablocks.Count > 0 || file.Eventblocks.Count > 0)
            {
                DataRead?.Invoke(this, new LoggedDataReceivedEventArgs(this, file, null));
            }
        }

        /// <summary>
        /// Loads a saved configuration into the logger's own.
        /// </summary>
        public void PopulateFromExistingConfig(DeltaConfig config)
        {
            if (config != Config)
            {
                Config.Load(config.Save());
            }
            OnConfigPopulated();
        }

        /// <summary>
        /// Asks the host to save the logger's configuration.
        /// </summary>
        public void RequestSaveConfig()
        {
            SaveConfigRequested?.Invoke(this, new ConfigEventArgs(Config));
        }

        /// <summary>
        /// Programs the logger: only the changed commands or all of them, setting its clock where asked.
        /// </summary>
        public void Program(bool changesOnly, bool synchroniseTime)
        {
            Program(new ProgramArgs(changesOnly, false, synchroniseTime, CommunicationMethod.Either));
        }

        /// <summary>
        /// Programs the logger as its process. An attached logger is sent each command in turn; to one that is not,
        /// the commands go by SMS (after asking whether so many may be sent) or FTP, through the host. A signal test
        /// running on the logger is stopped first where the user agrees, else nothing is programmed.
        /// </summary>
        public void Program(ProgramArgs args)
        {
            if (args.SaveOnly)
            {
                RequestSaveConfig();
                return;
            }
            if (SignalTest.IsTesting)
            {
                var interruption = new AbortSignalTestEventArgs(this);
                TestInterruption?.Invoke(this, interruption);
                if (!interruption.Cancel)
                {
                    return;
                }
                Process.IsCancelled = true;
                while (Process.IsProcessing)
                {
                    Thread.Sleep(100);
                }
            }
            bool success = false;
            DeltaCommand[] commands = null;
            Process.StartProcess(args, "Programming", string.Empty, args, (process, state, output) =>
            {
                commands = Config.GetAllCommands().Where(c => !args.ChangesOnly || c.HasChanges).ToArray();
                success = IsConnected ? ProgramLocal(process, commands, args) : ProgramRemote(commands, args);
                if (success)
                {
                    RequestSaveConfig();
                }
            }, () => ProgramCompleted?.Invoke(this, new ProgramCompletedEventArgs(this, success, commands.Length > 0)));
        }

        private bool ProgramLocal(ProcessWorker process, DeltaCommand[] commands, ProgramArgs args)
        {
            var reports = new List<EventReport>();
            process.MaxProgress = commands.Length + (args.SynchroniseTime ? 1 : 0);
            for (int i = 0; i < commands.Length; i++)
            {
                SendCommand(commands[i], reports);
                process.Update(i + 1, commands[i].CommandPrefix);
            }
            if (args.SynchroniseTime)
            {
                var clock = new DateAndTime("#", "d");
                clock.LoggerDate.Value = clock.LoggerTime.Value = DateTime.Now;
                SendCommand(clock, reports);
                process.Update(process.MaxProgress, clock.CommandPrefix);
            }
            if (reports.Count > 0)
            {
                ErrorsOccurred?.Invoke(this, new ErrorEventArgs(this, reports));
            }
            return reports.Count == 0 && IsConnected;
        }

        private bool ProgramRemote(DeltaCommand[] commands, ProgramArgs args)
        {
            CommunicationMethod method = args.CommsMode == CommunicationMethod.Either
                ? (Config.ModemPowerSchedule.IsFTPEnabled.Value == true ? CommunicationMethod.FTP : CommunicationMethod.SMS)
                : args.CommsMode;
            if (method == CommunicationMethod.SMS)
            {
                var query = new RemoteQueryEventArgs(this, commands.Length);
                RemoteQuery?.Invoke(this, query);
                if (query.Cancel)
                {
                    return false;
                }
            }
            bool success = SendRemoteCommands(method, commands.Select(c => c.ToString()).ToArray(), args.FTPAddress, args.FTPCredential);
            if (success)
            {
                foreach (DeltaCommand command in commands)
                {
                    command.AcceptChanges();
                }
            }
            return success;
        }

        /// <summary>
        /// Hands command lines for the logger to the host, to send by SMS or FTP; true where the host sent them.
        /// </summary>
        private bool SendRemoteCommands(CommunicationMethod method, string[] commands, Uri ftpAddress, System.Net.NetworkCredential ftpCredentials)
        {
            var remote = new SendCommandsRemoteEventArgs(this, method, commands)
            {
                FTPAddress = ftpAddress,
                FTPCredentials = ftpCredentials,
            };
            SendRemote?.Invoke(this, remote);
            return remote.Success;
        }

        private void OnConfigPopulated()
        {
            ConfigPopulated = true;
            ConfigPopulationSuccessful?.Invoke(this);
        }

        /// <summary>
        /// Gets the logger's site name and serial number.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1})", Config.SiteName, Config.SerialNumber);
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
