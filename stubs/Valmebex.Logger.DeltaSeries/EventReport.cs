// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): what a logger reports back, its errors among them.
using System;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// The errors that a logger answers with.
    /// </summary>
    public enum ErrorCode
    {
        None = 0,
        UnknownCommand = 1,
        InvalidValue = 2,
        CommandissuedtocameraWhenACTWHatchbitisclear = 3,
    }

    /// <summary>
    /// Something that a logger reported.
    /// </summary>
    public class EventReport
    {
        public EventReport(string errorCategory, string reportText)
        {
            ErrorCategory = errorCategory;
            ReportText = reportText;
            TimeStamp = DateTime.Now;
        }

        public string ErrorCategory { get; private set; }

        public string ReportText { get; private set; }

        public DateTime TimeStamp { get; private set; }
    }

    /// <summary>
    /// An error that a logger answered a command with.
    /// </summary>
    public class LoggerErrorReport : EventReport
    {
        public LoggerErrorReport(LoggerError errorCommand, string command)
            : base("Logger error", string.Format("{0}: {1}", command, errorCommand.ErrorType.Value))
        {
            ErrorCommand = errorCommand;
        }

        public LoggerError ErrorCommand { get; private set; }
    }
}

namespace Valmebex.Logger.DeltaSeries.Commands
{
    /// <summary>
    /// The logger's answer to a command it refuses: "dERR=code".
    /// </summary>
    public class LoggerError : DeltaCommand
    {
        public LoggerError(string sendPrefix, string receivePrefix)
            : base("ERR", sendPrefix, receivePrefix)
        {
            ErrorType = Add(new Field<ErrorCode>());
        }

        public Field<ErrorCode> ErrorType { get; private set; }
    }
}
