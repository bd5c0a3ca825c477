// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Commands): the commands of the control outputs.
using System;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.Commands
{
    /// <summary>
    /// How a control output switches and reports: "#COSn=...".
    /// </summary>
    public class ControlOutputSetup : DeltaCommand
    {
        public ControlOutputSetup(int number, string sendPrefix, string receivePrefix)
            : base("COS" + number, sendPrefix, receivePrefix)
        {
            Enabled = Add(new Field<bool?>(false));
            OutputType = Add(new Field<bool?>(true));
            CurrentState = Add(new Field<bool?>(false));
            ReportEnableMask = Add(new FieldMultiFlag(3));
            PulseWidth = Add(new Field<ushort>());
            PulseInterval = Add(new Field<ushort>());
            PulseCount = Add(new Field<byte>());
        }

        public Field<bool?> Enabled { get; private set; }

        /// <summary>
        /// Gets whether the output changes over (true) or gives a pulse train (false).
        /// </summary>
        public Field<bool?> OutputType { get; private set; }

        public Field<bool?> CurrentState { get; private set; }

        /// <summary>
        /// Gets how the output's changes are reported: logged, by SMS, by FTP.
        /// </summary>
        public FieldMultiFlag ReportEnableMask { get; private set; }

        public Field<ushort> PulseWidth { get; private set; }

        public Field<ushort> PulseInterval { get; private set; }

        public Field<byte> PulseCount { get; private set; }
    }

    /// <summary>
    /// What a control output's regular and automatic modes share: its number, enable, event gate and window.
    /// </summary>
    public abstract class ControlOutputModeCommand : DeltaCommand
    {
        protected ControlOutputModeCommand(string code, int number, string sendPrefix, string receivePrefix)
            : base(code + number, sendPrefix, receivePrefix)
        {
            Number = number;
            Enabled = Add(new Field<bool?>(false));
            EventGate = Add(new EventGateField());
            WindowStart = Add(new Field<DateTime>());
            WindowEnd = Add(new Field<DateTime>());
        }

        public int Number { get; private set; }

        public Field<bool?> Enabled { get; private set; }

        public EventGateField EventGate { get; private set; }

        public Field<DateTime> WindowStart { get; private set; }

        public Field<DateTime> WindowEnd { get; private set; }
    }

    /// <summary>
    /// A control output switched at a regular interval: "#RCOn=...".
    /// </summary>
    public class RegularControlOutput : ControlOutputModeCommand
    {
        public RegularControlOutput(int number, string sendPrefix, string receivePrefix)
            : base("RCO", number, sendPrefix, receivePrefix)
        {
            RepeatInterval = Add(new Field<TimeInterval>(TimeInterval.Hour1));
        }

        public Field<TimeInterval> RepeatInterval { get; private set; }
    }

    /// <summary>
    /// A control output switched by the values of a channel: "#ACOn=...".
    /// </summary>
    public class AutomaticControlOutput : ControlOutputModeCommand
    {
        public AutomaticControlOutput(int number, string sendPrefix, string receivePrefix)
            : base("ACO", number, sendPrefix, receivePrefix)
        {
            TriggerChannelID = Add(new Field<int>());
            SampleInterval = Add(new Field<TimeInterval>(TimeInterval.Interval15));
            HighThreshold = Add(new Field<float>());
            LowThreshold = Add(new Field<float>());
            Deadband = Add(new Field<float>());
            ThresholdTriggerMask = Add(new FieldMultiFlag(4));
            QuanitityThresholdFlag = Add(new Field<bool?>(false));
            Quantity = Add(new Field<float>());
            DebounceDelay = Add(new Field<TimeInterval>(TimeInterval.None));
        }

        /// <summary>
        /// Gets the channel whose values switch the output, as its <see cref="ChannelIndex.ToByte"/>.
        /// </summary>
        public Field<int> TriggerChannelID { get; private set; }

        public Field<TimeInterval> SampleInterval { get; private set; }

        public Field<float> HighThreshold { get; private set; }

        public Field<float> LowThreshold { get; private set; }

        /// <summary>
        /// Gets the hysteresis around the thresholds.
        /// </summary>
        public Field<float> Deadband { get; private set; }

        /// <summary>
        /// Gets what the thresholds do: high on, high clear, low on, low clear.
        /// </summary>
        public FieldMultiFlag ThresholdTriggerMask { get; private set; }

        /// <summary>
        /// Gets whether the output is switched by a quantity (volume) passed rather than by thresholds.
        /// </summary>
        public Field<bool?> QuanitityThresholdFlag { get; private set; }

        public Field<float> Quantity { get; private set; }

        public Field<TimeInterval> DebounceDelay { get; private set; }
    }

    /// <summary>
    /// Switches a control output now: "#TCOn=1".
    /// </summary>
    public class TriggerControlOutput : DeltaCommand
    {
        public TriggerControlOutput(int number)
            : base("TCO" + number, "#", "d")
        {
            ImmediateFlag = Add(new Field<bool?>(false));
        }

        public Field<bool?> ImmediateFlag { get; private set; }
    }
}

namespace Valmebex.Logger.DeltaSeries
{
    using Valmebex.Logger.DeltaSeries.Commands;

    /// <summary>
    /// A control output of a logger: its setup and its regular and automatic modes.
    /// </summary>
    public class ControlOutputConfig
    {
        public ControlOutputConfig(int index)
        {
            Index = index;
            SetupCommand = new ControlOutputSetup(index, "#", "d");
            RegularOutput = new RegularControlOutput(index, "#", "d");
            AutomaticOutput = new AutomaticControlOutput(index, "#", "d");
        }

        public int Index { get; private set; }

        public ControlOutputSetup SetupCommand { get; private set; }

        public RegularControlOutput RegularOutput { get; private set; }

        public AutomaticControlOutput AutomaticOutput { get; private set; }

        public DeltaCommand[] Commands
        {
            get { return new DeltaCommand[] { SetupCommand, RegularOutput, AutomaticOutput }; }
        }
    }
}
