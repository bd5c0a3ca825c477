// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Commands): the commands that set up and test a logger on site: clock, live values, calibration, signal and network tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.Logger.DeltaSeries.Structs;

namespace Valmebex.Logger.DeltaSeries.Commands
{
    /// <summary>
    /// The logger's clock: "#DAT=date,time".
    /// </summary>
    public class DateAndTime : DeltaCommand
    {
        public DateAndTime(string sendPrefix, string receivePrefix)
            : base("DAT", sendPrefix, receivePrefix)
        {
            LoggerDate = Add(new Field<DateTime>());
            LoggerTime = Add(new Field<DateTime>());
        }

        public Field<DateTime> LoggerDate { get; private set; }

        public Field<DateTime> LoggerTime { get; private set; }
    }

    /// <summary>
    /// Zeroes an analogue channel on its present reading: "#ACAn=1"; the logger answers with the offset it found.
    /// </summary>
    public class AutoCal : DeltaCommand
    {
        public AutoCal(int channelNumber)
            : base("ACA" + channelNumber, "#", "d")
        {
            Offset = Add(new Field<float>());
        }

        /// <summary>
        /// Gets the offset that the logger found.
        /// </summary>
        public Field<float> Offset { get; private set; }
    }

    /// <summary>
    /// Whether the logger is in commissioning mode: "#CMM=flag".
    /// </summary>
    public class CommisioningMode : DeltaCommand
    {
        public CommisioningMode(string sendPrefix, string receivePrefix)
            : base("CMM", sendPrefix, receivePrefix)
        {
            CommisioningModeFlag = Add(new Field<bool?>(false));
        }

        public Field<bool?> CommisioningModeFlag { get; private set; }
    }

    /// <summary>
    /// The live readings of the logger: "#IMV?" answered "dIMV=battery,external,signal,analogue values,digital values".
    /// </summary>
    public class ImmediateValues : DeltaCommand
    {
        public ImmediateValues(string sendPrefix, string receivePrefix)
            : this("IMV", sendPrefix, receivePrefix)
        {
        }

        protected ImmediateValues(string code, string sendPrefix, string receivePrefix)
            : base(code, sendPrefix, receivePrefix)
        {
            LoggerBatteryVolts = Add(new Field<double>());
            ExternalBatteryVolts = Add(new Field<double>());
            SignalStrength = Add(new Field<double>());
            m_AnalogueValues = Add(ChannelValues<AnalogueChannelValue>());
            m_DigitalValues = Add(ChannelValues<DigitalChannelValue>());
        }

        private readonly ListField<AnalogueChannelValue> m_AnalogueValues;
        private readonly ListField<DigitalChannelValue> m_DigitalValues;

        public Field<double> LoggerBatteryVolts { get; private set; }

        public Field<double> ExternalBatteryVolts { get; private set; }

        /// <summary>
        /// Gets the modem's signal strength, 0 to 1.
        /// </summary>
        public Field<double> SignalStrength { get; private set; }

        public IEnumerable<AnalogueChannelValue> AnalogueValues
        {
            get { return m_AnalogueValues.Value; }
        }

        public IEnumerable<DigitalChannelValue> DigitalValues
        {
            get { return m_DigitalValues.Value; }
        }

        internal static ListField<T> ChannelValues<T>() where T : ChannelValueBase, new()
        {
            return new ListField<T>(v => v.Format(), parts =>
            {
                var value = new T();
                return value.Parse(parts) ? value : null;
            });
        }
    }

    /// <summary>
    /// The values that the logger derives from its channels (flows from depths, event counts): "#DRV?".
    /// </summary>
    public class DerivedValues : ImmediateValues
    {
        public DerivedValues(string sendPrefix, string receivePrefix)
            : base("DRV", sendPrefix, receivePrefix)
        {
        }
    }

    /// <summary>
    /// The live readings of the serial sensor: "#ISV?" answered "dISV=values".
    /// </summary>
    public class ImmediateSerialValues : DeltaCommand
    {
        public ImmediateSerialValues(string sendPrefix, string receivePrefix)
            : base("ISV", sendPrefix, receivePrefix)
        {
            m_SerialValues = Add(ImmediateValues.ChannelValues<SerialChannelValue>());
        }

        private readonly ListField<SerialChannelValue> m_SerialValues;

        public IEnumerable<SerialChannelValue> SerialValues
        {
            get { return m_SerialValues.Value; }
        }
    }

    /// <summary>
    /// Asks the logger to send its data or setup now, by the given way: "#TXS=method".
    /// </summary>
    public class TransmitSetUp : DeltaCommand
    {
        private readonly Field<CommunicationMethod> m_TransmitType;

        public TransmitSetUp()
            : base("TXS", "#", "d")
        {
            m_TransmitType = Add(new Field<CommunicationMethod>());
        }

        public CommunicationMethod TransmitType
        {
            get { return m_TransmitType.Value; }
            set { m_TransmitType.Value = value; }
        }
    }

    /// <summary>
    /// Stops the test that the logger is running: "#ABT=".
    /// </summary>
    public class Abort : DeltaCommand
    {
        public Abort(string sendPrefix, string receivePrefix)
            : base("ABT", sendPrefix, receivePrefix)
        {
        }
    }

    /// <summary>
    /// Where a test is: finished, still testing, or refused because the modem is busy, has failed, or has no
    /// service.
    /// </summary>
    public enum SignalStatus
    {
        Finished,
        Testing,
        Busy,
        GeneralError,
        ServiceNotModified,
    }

    /// <summary>
    /// Starts a test of the mobile networks that the logger can use, after a delay in seconds: "#NWT=delay".
    /// </summary>
    public class NetworkTest : DeltaCommand
    {
        public NetworkTest(string sendPrefix, string receivePrefix)
            : base("NWT", sendPrefix, receivePrefix)
        {
            Delay = Add(new Field<short>());
        }

        public Field<short> Delay { get; private set; }
    }

    /// <summary>
    /// A network that the logger found, and its signal strength (0 to 31).
    /// </summary>
    public class NetworkResult
    {
        public string NetworkName { get; set; }

        public int SignalStrength { get; set; }
    }

    /// <summary>
    /// The state and results of the network test: "dNWR=status,start date,start time,name:strength;...".
    /// </summary>
    public class NetworkResults : DeltaCommand
    {
        private readonly ListField<NetworkResult> m_Results;

        public NetworkResults(string sendPrefix, string receivePrefix)
            : base("NWR", sendPrefix, receivePrefix)
        {
            TestStatus = Add(new Field<SignalStatus>());
            StartDate = Add(new Field<DateTime>());
            StartTime = Add(new Field<DateTime>());
            m_Results = Add(new ListField<NetworkResult>(
                r => r.NetworkName + ":" + r.SignalStrength,
                parts => parts.Length == 2 && int.TryParse(parts[1], out int strength)
                    ? new NetworkResult { NetworkName = parts[0], SignalStrength = strength } : null));
        }

        public Field<SignalStatus> TestStatus { get; private set; }

        public Field<DateTime> StartDate { get; private set; }

        public Field<DateTime> StartTime { get; private set; }

        public IEnumerable<NetworkResult> Results
        {
            get { return m_Results.Value; }
        }
    }

    /// <summary>
    /// Starts a test of the modem's signal: "#SST=sample interval (s),sample count,delay (s)".
    /// </summary>
    public class SignalTestSetup : DeltaCommand
    {
        public SignalTestSetup(string sendPrefix, string receivePrefix)
            : base("SST", sendPrefix, receivePrefix)
        {
            SampleInterval = Add(new Field<int>(10));
            SampleCount = Add(new Field<int>(6));
            DelayBeforeStart = Add(new Field<ushort>());
        }

        public Field<int> SampleInterval { get; private set; }

        public Field<int> SampleCount { get; private set; }

        public Field<ushort> DelayBeforeStart { get; private set; }
    }

    /// <summary>
    /// The results of the last signal test: "dSSR=status,sample time,network,strength;strength;...".
    /// </summary>
    public class SignalTestResults : DeltaCommand
    {
        private readonly ListField<int> m_Samples;

        public SignalTestResults(string sendPrefix, string receivePrefix)
            : base("SSR", sendPrefix, receivePrefix)
        {
            TestStatus = Add(new Field<SignalStatus>());
            m_SampleDateTime = Add(new Field<DateTime>());
            NetworkName = Add(new Field<string>(string.Empty));
            m_Samples = Add(new ListField<int>(s => s.ToString(CultureInfo.InvariantCulture),
                parts => int.TryParse(parts[0], out int strength) ? strength : -1));
        }

        public Field<SignalStatus> TestStatus { get; private set; }

        private readonly Field<DateTime> m_SampleDateTime;

        /// <summary>
        /// Gets when the test started sampling.
        /// </summary>
        public DateTime SampleDateTime
        {
            get { return m_SampleDateTime.Value; }
        }

        public Field<string> NetworkName { get; private set; }

        /// <summary>
        /// Gets the signal strengths sampled, 0 to 31.
        /// </summary>
        public IList<int> Samples
        {
            get { return m_Samples.Value; }
        }

        public double AverageSignalStrength
        {
            get { return m_Samples.Value.Count == 0 ? 0 : m_Samples.Value.Average(); }
        }
    }
}

namespace Valmebex.Logger.DeltaSeries.Commands
{
    using Valmebex.Logger.DeltaSeries.Fields;

    /// <summary>
    /// Deletes a directory of the logger's card: "#RMD=name,recursive".
    /// </summary>
    public class RemoveDirectory : DeltaCommand
    {
        public RemoveDirectory(string sendPrefix, string receivePrefix, string directory, bool recursive)
            : base("RMD", sendPrefix, receivePrefix)
        {
            Directory = Add(new Field<string>(directory));
            Recursive = Add(new Field<bool?>(recursive));
        }

        public Field<string> Directory { get; private set; }

        public Field<bool?> Recursive { get; private set; }
    }
}

namespace Valmebex.Logger.DeltaSeries.Commands
{
    using System;
    using Valmebex.Logger.DeltaSeries.Fields;

    /// <summary>
    /// Asks a logger to send again by SMS the data of a channel from a day: "#RSD<channel>=date,time".
    /// </summary>
    public class RetrieveSMSData : DeltaCommand
    {
        public RetrieveSMSData(ChannelIndex channel, string sendPrefix, string receivePrefix)
            : base("RSD" + channel, sendPrefix, receivePrefix)
        {
            Date = Add(new Field<DateTime>());
            Time = Add(new Field<DateTime>());
        }

        public Field<DateTime> Date { get; private set; }

        public Field<DateTime> Time { get; private set; }
    }

    /// <summary>
    /// The results of a remote signal strength test: "dSGR=date,time,strength (0 to 31)".
    /// </summary>
    public class SignalStrengthResults : DeltaCommand
    {
        public SignalStrengthResults(string sendPrefix, string receivePrefix)
            : base("SGR", sendPrefix, receivePrefix)
        {
            StartDate = Add(new Field<DateTime>());
            StartTime = Add(new Field<DateTime>());
            SignalStrength = Add(new Field<int>());
        }

        public Field<DateTime> StartDate { get; private set; }

        public Field<DateTime> StartTime { get; private set; }

        public Field<int> SignalStrength { get; private set; }

        public int Percentage
        {
            get { return SignalStrength.Value * 100 / 31; }
        }

        /// <summary>
        /// Gets how good the signal is.
        /// </summary>
        public string GetSignalStrengthMessage()
        {
            return SignalStrength.Value > 25 ? "Suitable" : SignalStrength.Value > 20 ? "Borderline" : "Fail";
        }
    }
}
