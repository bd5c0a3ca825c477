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
        }
    }

    public delegate void LoggerConnectedDelegate(object sender, LoggerConnectedEventArgs e);

    public delegate void LoggerStateChangedDelegate(object sender, ConnectionChangedEventArgs e);

    /// <summary>
    /// The settings that the manager keeps for the host.
    /// </summary>
    public class DeltaProperties
    {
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

        private void Attach(USBDevice device)
        {
            var logger = new DeltaLogger();
            logger.Config.LoggerInformation.SerialNumber.Value = device.SerialNumber;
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
            LocalLoggerDetected?.Invoke(this, new LoggerConnectedEventArgs(logger));
        }
    }
}
