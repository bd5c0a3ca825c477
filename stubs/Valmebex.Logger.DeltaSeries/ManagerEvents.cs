// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): what the manager tells about its loggers, and what it is asked for.
using System;
using System.Collections.Generic;
using System.Net;

namespace Valmebex.Logger.DeltaSeries
{
    public delegate void EventDelegate(object sender);

    public delegate void EventReportDelegate(object sender, ErrorEventArgs e);

    public delegate void RemoteCommandQueryDelegate(object sender, RemoteQueryEventArgs e);

    public delegate void TaskCompleteDelegate(object sender, TaskCompleteEventArgs e);

    /// <summary>
    /// The errors that a logger reported.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(DeltaLogger logger, List<EventReport> errors)
        {
            Logger = logger;
            Errors = errors;
        }

        public DeltaLogger Logger { get; private set; }

        public List<EventReport> Errors { get; private set; }
    }

    /// <summary>
    /// Asks whether a number of commands may be sent to a logger by SMS; set <see cref="Cancel"/> to stop them.
    /// </summary>
    public class RemoteQueryEventArgs : EventArgs
    {
        public RemoteQueryEventArgs(DeltaLogger logger, int numberOfCommands)
        {
            Logger = logger;
            NumberOfCommands = numberOfCommands;
        }

        public DeltaLogger Logger { get; private set; }

        public int NumberOfCommands { get; private set; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Tells how a task on a logger ended.
    /// </summary>
    public class TaskCompleteEventArgs : EventArgs
    {
        public TaskCompleteEventArgs(DeltaLogger logger, bool success)
        {
            Logger = logger;
            Success = success;
        }

        public DeltaLogger Logger { get; private set; }

        public bool Success { get; private set; }
    }

    /// <summary>
    /// Tells how programming a logger ended, and whether any command had to be sent.
    /// </summary>
    public class ProgramCompletedEventArgs : TaskCompleteEventArgs
    {
        public ProgramCompletedEventArgs(DeltaLogger logger, bool success, bool sentCommands)
            : base(logger, success)
        {
            SentCommands = sentCommands;
        }

        public bool SentCommands { get; private set; }
    }

    /// <summary>
    /// Asks whether the signal test running on a logger may be stopped so that it can be used; set
    /// <see cref="Cancel"/> to stop the test.
    /// </summary>
    public class AbortSignalTestEventArgs : EventArgs
    {
        public AbortSignalTestEventArgs(DeltaLogger logger)
        {
            Logger = logger;
        }

        public DeltaLogger Logger { get; private set; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// A logger's configuration to save.
    /// </summary>
    public class ConfigEventArgs : EventArgs
    {
        public ConfigEventArgs(DeltaConfig config)
        {
            Config = config;
        }

        public DeltaConfig Config { get; private set; }
    }

    /// <summary>
    /// Commands to send to a logger that is not attached, by SMS or FTP; the host sets <see cref="Success"/>.
    /// </summary>
    public class SendCommandsRemoteEventArgs : EventArgs
    {
        public SendCommandsRemoteEventArgs(DeltaLogger logger, CommunicationMethod commsMethod, IEnumerable<string> commands)
        {
            Logger = logger;
            CommsMethod = commsMethod;
            Commands = commands;
        }

        public DeltaLogger Logger { get; private set; }

        public CommunicationMethod CommsMethod { get; private set; }

        public IEnumerable<string> Commands { get; private set; }

        public Uri FTPAddress { get; set; }

        public NetworkCredential FTPCredentials { get; set; }

        public bool Success { get; set; }
    }

    /// <summary>
    /// How to program a logger: only the changes or everything, whether to set its clock, and by which way.
    /// </summary>
    public class ProgramArgs
    {
        public ProgramArgs(bool changesOnly, bool saveOnly, bool synchroniseTime, CommunicationMethod commsMode)
        {
            ChangesOnly = changesOnly;
            SaveOnly = saveOnly;
            SynchroniseTime = synchroniseTime;
            CommsMode = commsMode;
        }

        public bool ChangesOnly { get; private set; }

        /// <summary>
        /// Gets whether the configuration is only saved, not sent.
        /// </summary>
        public bool SaveOnly { get; private set; }

        public bool SynchroniseTime { get; private set; }

        public CommunicationMethod CommsMode { get; private set; }

        public Uri FTPAddress { get; set; }

        public NetworkCredential FTPCredential { get; set; }
    }

    /// <summary>
    /// A model of logger, and whether it has a modem.
    /// </summary>
    public class LoggerType
    {
        /// <summary>
        /// The Delta models.
        /// </summary>
        public static readonly LoggerType[] AllTypes =
        {
            new LoggerType("Delta", false),
            new LoggerType("Delta GSM", true),
            new LoggerType("Delta WW", true),
            new LoggerType("FastFlow", true),
            new LoggerType("PrimeFlo3", true),
        };

        /// <summary>
        /// The XiLog models, whose messages the Delta SMS service also reads.
        /// </summary>
        public static readonly LoggerType[] XiLogTypes =
        {
            new LoggerType("XiLog", false),
            new LoggerType("XiLog+", false),
            new LoggerType("XiLog GSM", true),
            new LoggerType("XiLog+ GSM", true),
            new LoggerType("XiLog 3G", true),
            new LoggerType("XiLog+ 3G", true),
        };

        public LoggerType()
            : this(AllTypes[0].Name, false)
        {
        }

        public LoggerType(string name, bool hasModem)
        {
            Name = name;
            HasModem = hasModem;
        }

        public string Name { get; private set; }

        public bool HasModem { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// What a new site's logger is.
    /// </summary>
    public class NewLoggerArguments
    {
        public NewLoggerArguments()
            : this(string.Empty, string.Empty, string.Empty, new LoggerType())
        {
        }

        public NewLoggerArguments(string siteName, string serialNumber, string phoneNumber, LoggerType loggerType)
        {
            SiteName = siteName;
            SerialNumber = serialNumber;
            PhoneNumber = phoneNumber;
            LoggerType = loggerType;
        }

        public string SiteName { get; set; }

        public string SerialNumber { get; set; }

        public string PhoneNumber { get; set; }

        public LoggerType LoggerType { get; set; }
    }

    /// <summary>
    /// Whether a site can be saved, or what it clashes with.
    /// </summary>
    public enum DeltaSaveResponse
    {
        Ok,
        SiteNameMatch,
        SerialNumberMatch,
        PhoneNumberMatch,
        Saved = Ok,
        SiteNameInUse = SiteNameMatch,
        SerialNumberInUse = SerialNumberMatch,
        PhoneNumberInUse = PhoneNumberMatch,
    }

    /// <summary>
    /// Whether a site can be saved, and the site it clashes with.
    /// </summary>
    public class DeltaSaveResponseArgs
    {
        public DeltaSaveResponseArgs(DeltaSaveResponse status, string conflictingSiteName)
        {
            Status = status;
            ConflictingSiteName = conflictingSiteName;
        }

        public DeltaSaveResponse Status { get; private set; }

        public string ConflictingSiteName { get; private set; }
    }

    /// <summary>
    /// Asks the host whether a new site clashes with one it has; it answers in <see cref="Response"/>.
    /// </summary>
    public class CheckConflictsEventArgs : EventArgs
    {
        public CheckConflictsEventArgs(NewLoggerArguments newLoggerArguments)
        {
            NewLoggerArguments = newLoggerArguments;
        }

        public NewLoggerArguments NewLoggerArguments { get; private set; }

        public DeltaSaveResponseArgs Response { get; set; }
    }
}
