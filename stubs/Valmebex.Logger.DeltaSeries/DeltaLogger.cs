// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): one Delta Series logger, its
// configuration and its link.
using System;
using System.Collections.Generic;
using System.Linq;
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

        public DeltaLogger()
        {
            Config = new DeltaConfig();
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
        /// Sends a command as it is to the logger.
        /// </summary>
        public bool SendCommand(CommandBase command)
        {
            return SendCommand(command, CommandFormat.String);
        }

        /// <summary>
        /// Sends a command to the logger, or asks for it with <see cref="CommandFormat.Read"/>, and takes the answer
        /// into the command as what the logger holds; false where the logger is not connected or refuses it.
        /// </summary>
        public bool SendCommand(CommandBase command, CommandFormat format)
        {
            if (!IsConnected)
            {
                return false;
            }
            string answer = CommsDevice.Send(command.ToString(format));
            return answer != null && command.Parse(answer);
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
