// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): finds the loggers attached on USB.
using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.Communications.USB;
using Valmebex.Logger.DeltaSeries.Device;

namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// How starting the manager went.
    /// </summary>
    public enum DeltaManagerStartResult
    {
        Success,
        FailedToLoadUSBDriver,
    }

    /// <summary>
    /// Tells which logger was attached.
    /// </summary>
    public class LoggerConnectedEventArgs : ConnectionChangedEventArgs
    {
        public LoggerConnectedEventArgs(DeltaLogger changedLogger)
            : base(changedLogger)
        {
            PopulateConfig = true;
        }

        /// <summary>
        /// Gets or sets whether the logger's configuration is to be read from it.
        /// </summary>
        public bool PopulateConfig { get; set; }
    }

    public delegate void LoggerConnectedDelegate(object sender, LoggerConnectedEventArgs e);

    public delegate void LoggerStateChangedDelegate(object sender, ConnectionChangedEventArgs e);

    /// <summary>
    /// The settings that the manager keeps through the host.
    /// </summary>
    public class DeltaProperties : PrimeWorks.PlugIn.PluginProperties
    {
    }

    /// <summary>
    /// The results of a remote signal strength test of a logger.
    /// </summary>
    public class SignalStrengthResultsEventArgs : EventArgs
    {
        public SignalStrengthResultsEventArgs(DeltaLogger logger, Commands.SignalStrengthResults results)
        {
            Logger = logger;
            Results = results;
        }

        public DeltaLogger Logger { get; private set; }

        public Commands.SignalStrengthResults Results { get; private set; }
    }

    /// <summary>
    /// Data read from a logger.
    /// </summary>
    public class LoggedDataReceivedEventArgs : EventArgs
    {
        public LoggedDataReceivedEventArgs(DeltaLogger logger, Additions.ReadLogDataFile dataFile, Additions.ControlOutputDataFile controlOutputData)
        {
            Logger = logger;
            DataFile = dataFile;
            ControlOutputData = controlOutputData;
        }

        public DeltaLogger Logger { get; private set; }

        public Additions.ReadLogDataFile DataFile { get; private set; }

        public Additions.ControlOutputDataFile ControlOutputData { get; private set; }
    }

    /// <summary>
    /// Finds the loggers attached on USB and tells when one comes or goes. The USB loggers here are simulated: one
    /// for each serial number in the environment variable DELTA_SIMULATED_LOGGERS (comma separated), or one,
    /// "DS000001", where it is not set.
    /// </summary>
    public class DeltaManager
    {
        /// <summary>
        /// The setting that names the serial numbers of the simulated loggers.
        /// </summary>
        public const string SimulatedLoggersSetting = "DELTA_SIMULATED_LOGGERS";

        private readonly List<DeltaLogger> m_AttachedLoggers = new List<DeltaLogger>();
        private readonly List<DeltaLogger> m_CachedLoggers = new List<DeltaLogger>();

        /// <summary>
        /// Creates the manager; the simulated loggers have no functions for developers only, so
        /// <paramref name="developerMode"/> changes nothing here.
        /// </summary>
        public DeltaManager(DeltaProperties properties, bool developerMode)
        {
            Properties = properties;
        }

        /// <summary>
        /// Raised when a logger is attached.
        /// </summary>
        public event LoggerConnectedDelegate LocalLoggerDetected;

        /// <summary>
        /// Raised when an attached logger is disconnected.
        /// </summary>
        public event LoggerStateChangedDelegate LocalLoggerDisconnected;

        /// <summary>
        /// Raised when a logger answers with errors.
        /// </summary>
        public event EventReportDelegate LoggerErrorsOccurred;

        /// <summary>
        /// Raised when the configuration of an attached logger cannot be read from it.
        /// </summary>
        public event EventReportDelegate FailedToPopulateLogger;

        /// <summary>
        /// Raised to ask whether commands may go to a logger by SMS.
        /// </summary>
        public event RemoteCommandQueryDelegate QueryRemoteMessaging;

        /// <summary>
        /// Raised for the host to send commands to a logger that is not attached.
        /// </summary>
        public event EventHandler<SendCommandsRemoteEventArgs> SendRemoteRequest;

        public event EventHandler<ProgramCompletedEventArgs> LoggerProgramCompleted;

        public event TaskCompleteDelegate LoggerReadbackCompleted;

        /// <summary>
        /// Raised to ask whether a signal test may be stopped.
        /// </summary>
        public event EventHandler<AbortSignalTestEventArgs> AbortCurrentTest;

        /// <summary>
        /// Raised for the host to save a logger's configuration.
        /// </summary>
        public event EventHandler<ConfigEventArgs> SaveConfig;

        /// <summary>
        /// Raised for the host to tell whether a new site clashes with one it has.
        /// </summary>
        public event EventHandler<CheckConflictsEventArgs> CheckLoggerConflicts;

        /// <summary>
        /// Raised when a logger reports the results of a signal strength test.
        /// </summary>
        public event EventHandler<SignalStrengthResultsEventArgs> SignalStrengthResultsReceived;

        /// <summary>
        /// Raised when data has been read from a logger.
        /// </summary>
        public event EventHandler<LoggedDataReceivedEventArgs> LoggedDataRecieved;

        public DeltaProperties Properties { get; private set; }

        /// <summary>
        /// Gets the loggers attached now.
        /// </summary>
        public List<DeltaLogger> AttachedLoggers
        {
            get { lock (m_AttachedLoggers) { return m_AttachedLoggers.ToList(); } }
        }

        /// <summary>
        /// Looks for loggers on USB and attaches each one found.
        /// </summary>
        public DeltaManagerStartResult Start()
        {
            string setting = Environment.GetEnvironmentVariable(SimulatedLoggersSetting) ?? "DS000001";
            foreach (string serialNumber in setting.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()))
            {
                var device = new SimulatedLogger(serialNumber);
                Attach(new USBDevice(serialNumber, device.Execute));
            }
            return DeltaManagerStartResult.Success;
        }

        /// <summary>
        /// Closes the line to every attached logger.
        /// </summary>
        public void Stop()
        {
            foreach (DeltaLogger logger in AttachedLoggers)
            {
                logger.CommsDevice.DisconnectDevice();
            }
        }

        /// <summary>
        /// Asks the host whether a new site clashes with one it has; without an answer, it does not.
        /// </summary>
        public DeltaSaveResponseArgs CheckForLoggerConflicts(NewLoggerArguments arguments)
        {
            var check = new CheckConflictsEventArgs(arguments);
            CheckLoggerConflicts?.Invoke(this, check);
            return check.Response ?? new DeltaSaveResponseArgs(DeltaSaveResponse.Ok, string.Empty);
        }

        /// <summary>
        /// Creates the logger of a new site and keeps it with the loggers known.
        /// </summary>
        public DeltaLogger CreateNewLogger(NewLoggerArguments arguments)
        {
            var config = new DeltaConfig();
            config.SiteName = arguments.SiteName;
            config.LoggerInformation.SerialNumber.Value = arguments.SerialNumber;
            config.LoggerInformation.LoggerType.Value = arguments.LoggerType.Name;
            config.LoggerInformation.HasModem.Value = arguments.LoggerType.HasModem;
            config.HostBlock.PhoneNumber.Value = arguments.PhoneNumber;
            return CreateNewLogger(config);
        }

        /// <summary>
        /// Creates the logger of a saved configuration and keeps it with the loggers known.
        /// </summary>
        public DeltaLogger CreateNewLogger(DeltaConfig config)
        {
            var logger = new DeltaLogger();
            logger.PopulateFromExistingConfig(config);
            AddLoggerToCache(logger);
            return logger;
        }

        /// <summary>
        /// Keeps a logger with the loggers known, and passes on what it tells.
        /// </summary>
        public void AddLoggerToCache(DeltaLogger logger)
        {
            lock (m_CachedLoggers)
            {
                if (m_CachedLoggers.Contains(logger))
                {
                    return;
                }
                m_CachedLoggers.Add(logger);
            }
            logger.ErrorsOccurred += (sender, e) => LoggerErrorsOccurred?.Invoke(this, e);
            logger.RemoteQuery += (sender, e) => QueryRemoteMessaging?.Invoke(this, e);
            logger.SendRemote += (sender, e) => SendRemoteRequest?.Invoke(this, e);
            logger.ProgramCompleted += (sender, e) => LoggerProgramCompleted?.Invoke(this, e);
            logger.ReadbackCompleted += (sender, e) => LoggerReadbackCompleted?.Invoke(this, e);
            logger.TestInterruption += (sender, e) => AbortCurrentTest?.Invoke(this, e);
            logger.SaveConfigRequested += (sender, e) => SaveConfig?.Invoke(this, e);
            logger.SignalStrengthResults += (sender, results) =>
                SignalStrengthResultsReceived?.Invoke(this, new SignalStrengthResultsEventArgs(sender, results));
            logger.DataRead += (sender, e) => LoggedDataRecieved?.Invoke(this, e);
        }

        /// <summary>
        /// Finds a known logger by its serial number or its phone number (local or international), or null.
        /// </summary>
        public DeltaLogger FindCachedLogger(string serialNumber)
        {
            lock (m_CachedLoggers)
            {
                return m_CachedLoggers.FirstOrDefault(l => l.Config.SerialNumber == serialNumber)
                    ?? m_CachedLoggers.FirstOrDefault(l => NationalNumber(l.Config.PhoneNumber).Length > 0
                                                           && NationalNumber(l.Config.PhoneNumber) == NationalNumber(serialNumber));
            }
        }

        private static string NationalNumber(string phoneNumber)
        {
            phoneNumber = (phoneNumber ?? string.Empty).Trim();
            return phoneNumber.StartsWith("+44", StringComparison.Ordinal) ? phoneNumber.Substring(3) : phoneNumber.TrimStart('0');
        }

        private void Attach(USBDevice device)
        {
            var logger = FindCachedLogger(device.SerialNumber) ?? new DeltaLogger();
            logger.Config.LoggerInformation.SerialNumber.Value = device.SerialNumber;
            AddLoggerToCache(logger);
            logger.Attach(device);
            lock (m_AttachedLoggers)
            {
                m_AttachedLoggers.Add(logger);
            }
            device.Disconnected += (sender, e) =>
            {
                lock (m_AttachedLoggers)
                {
                    m_AttachedLoggers.Remove(logger);
                }
                LocalLoggerDisconnected?.Invoke(this, new ConnectionChangedEventArgs(logger));
            };
            var detected = new LoggerConnectedEventArgs(logger);
            LocalLoggerDetected?.Invoke(this, detected);
            if (detected.PopulateConfig)
            {
                logger.ReadConfig(error => FailedToPopulateLogger?.Invoke(logger, new ErrorEventArgs(logger, new List<EventReport> { error })));
            }
        }
    }
}
