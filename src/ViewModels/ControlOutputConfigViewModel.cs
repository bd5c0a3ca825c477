using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// View model for a control output configuration.
    /// </summary>
    public class ControlOutputConfigViewModel : ViewModelBase, IConfigModule
    {
        #region Variables

        /// <summary>
        /// Field for <see cref="OutputType"/>
        /// </summary>
        private ControlOutputType m_OutputType;

        /// <summary>
        /// Field for <see cref="IsPulseTrain"/>
        /// </summary>
        private bool m_IsPulseTrain = false;

        /// <summary>
        /// Field for <see cref="OutputState"/>
        /// </summary>
        private bool m_OutputState;

        /// <summary>
        /// Field for <see cref="ReportOnFTP"/>
        /// </summary>
        private bool m_ReportOnFTP;

        /// <summary>
        /// Field for <see cref="ReportOnSMS"/>
        /// </summary>
        private bool m_ReportOnSMS;

        /// <summary>
        /// Field for <see cref="PulseWidth"/>
        /// </summary>
        private ushort m_PulseWidth;

        /// <summary>
        /// Field for <see cref="PulseInterval"/>.
        /// </summary>
        private ushort m_PulseInterval;

        /// <summary>
        /// Field for <see cref="PulseCount"/>
        /// </summary>
        private byte m_PulseCount;

        /// <summary>
        /// Field for <see cref="OutputMode"/>
        /// </summary>
        private ControlOutputMode m_OutputMode;

        /// <summary>
        /// Field for <see cref="OutputConfig"/>
        /// </summary>
        private ControlOutputConfig m_OutputConfig;

        /// <summary>
        /// Field for <see cref="RegularConfig"/>
        /// </summary>
        private RegularControlOutputConfig m_RegularConfig;

        /// <summary>
        /// Field for <see cref="AutomaticConfig"/>
        /// </summary>
        private AutomaticControlOutputConfig m_AutomaticConfig;

        /// <summary>
        /// Field for <see cref="Index"/>
        /// </summary>
        private int m_Index;

        /// <summary>
        /// Field for <see cref="IsPopulating"/>
        /// </summary>
        private bool m_IsPopulating;

        /// <summary>
        /// Field for <see cref="EventGateChannels"/>
        /// </summary>
        private ContextCollection<TriggerEventChannel> m_EventGateChannels;

        /// <summary>
        /// Field for <see cref="Logger"/>
        /// </summary>
        private DeltaLogger m_Logger;

        /// <summary>
        /// Field for <see cref="TriggerOutputCommand"/>
        /// </summary>
        private RelayCommand m_TriggerOutputCommand;

        #endregion Variables

        #region Events

        #endregion Events

        #region Properties

        /// <summary>
        /// Output type - Changover or Pulse Train
        /// </summary>
        public ControlOutputType OutputType
        {
            get
            {
                return m_OutputType;
            }
            set
            {
                m_OutputType = value;
                // While populating, the value only mirrors the command and is not written back.
                // The setters below follow the same rule.
                if (!this.IsPopulating)
                {

                    // The command holds the type as a flag: true for changeover, false for every
                    // other type.
                    this.OutputConfig.SetupCommand.OutputType.Value = (value== ControlOutputType.Changeover);
                }
                


                // IsPulseTrain follows the type even while populating, so the view updates on
                // load.
                if (value == ControlOutputType.PulseTrain)
                {
                    this.IsPulseTrain = true;

                }
                else
                {
                    this.IsPulseTrain = false;
                }

                OnPropertyChanged(() => this.OutputType);
            }
        }

        /// <summary>
        /// Indicates that this is a pulse train control output
        /// </summary>
        public bool IsPulseTrain
        {
            get
            {
                return m_IsPulseTrain;
            }
            set
            {
                m_IsPulseTrain = value;
                OnPropertyChanged(() => this.IsPulseTrain);
            }
        }

        /// <summary>
        /// Output state - Normal or Triggered.
        /// </summary>
        public bool OutputState
        {
            get
            {
                return m_OutputState;
            }
            set
            {
                m_OutputState = value;
                if (!this.IsPopulating)
                {
                    // Written to the command's CurrentState, which Populate also reads back.
                    this.OutputConfig.SetupCommand.CurrentState.Value = value;
                }
                OnPropertyChanged(() => this.OutputState);
            }
        }

        /// <summary>
        /// Indicates that triggering this output should cause a report to be sent over FTP (if enabled).
        /// </summary>
        public bool ReportOnFTP
        {
            get
            {
                return m_ReportOnFTP;
            }
            set
            {
                m_ReportOnFTP = value;

                if (!this.IsPopulating)
                {
                    // Mask flag 2 carries the FTP report setting.
                    this.OutputConfig.SetupCommand.ReportEnableMask[2].Value = value;

                }

                OnPropertyChanged(() => this.ReportOnFTP);
            }
        }

        /// <summary>
        /// Indicates that triggering this output should cause a report to be sent over SMS (if enabled).
        /// </summary>
        public bool ReportOnSMS
        {
            get
            {
                return m_ReportOnSMS;
            }
            set
            {
                m_ReportOnSMS = value;
                if (!this.IsPopulating)
                {
                    // Mask flag 1 carries the SMS report setting.
                    this.OutputConfig.SetupCommand.ReportEnableMask[1].Value = value;

                }

                OnPropertyChanged(() => this.ReportOnSMS);
            }
        }

        /// <summary>
        /// Width in seconds of each pulse.
        /// </summary>
        public ushort PulseWidth
        {
            get
            {
                return m_PulseWidth;
            }
            set
            {
                m_PulseWidth = value;
                if (!this.IsPopulating)
                {
                    this.OutputConfig.SetupCommand.PulseWidth.Value = value;

                }

                OnPropertyChanged(() => this.PulseWidth);
            }
        }

        public ushort PulseInterval
        {
            get
            {
                return m_PulseInterval;
            }
            set
            {
                m_PulseInterval = value;
                if (!this.IsPopulating)
                {
                    this.OutputConfig.SetupCommand.PulseInterval.Value = value;

                }

                OnPropertyChanged(() => this.PulseInterval);
            }
        }

        /// <summary>
        /// Number of pulses to output.
        /// </summary>
        public byte PulseCount
        {
            get
            {
                return m_PulseCount;
            }
            set
            {
                m_PulseCount = value;
                if (!this.IsPopulating)
                {
                    this.OutputConfig.SetupCommand.PulseCount.Value = value;

                }

                OnPropertyChanged(() => this.PulseCount);
            }
        }

        /// <summary>
        /// The control output mode - None, Manual, Automatic, or both.
        /// </summary>
        public ControlOutputMode OutputMode
        {
            get { return m_OutputMode; }
            set
            {
                m_OutputMode = value;

                if (!this.IsPopulating)
                {
                    // The setup command is enabled for every mode except None, including values
                    // the switch below does not list.
                    this.OutputConfig.SetupCommand.Enabled.Value = (value != ControlOutputMode.None);

                    // Each listed mode sets both sub-configs, so switching modes never leaves an
                    // enable from the previous one.
                    switch (value)
                    {
                        case ControlOutputMode.None:
                            RegularConfig.Enabled = false;
                            AutomaticConfig.Enabled = false;
                            break;
                        case ControlOutputMode.Regular:
                            RegularConfig.Enabled = true;
                            AutomaticConfig.Enabled = false;
                            break;
                        case ControlOutputMode.Automatic:
                            RegularConfig.Enabled = false;
                            AutomaticConfig.Enabled = true;
                            break;
                        case ControlOutputMode.RegularAndAutomatic:
                            RegularConfig.Enabled = true;
                            AutomaticConfig.Enabled = true;
                            break;
                    }
                }

                OnPropertyChanged(() => this.OutputMode);
            }
        }

        /// <summary>
        /// The control output configuration (reference)
        /// </summary>
        public ControlOutputConfig OutputConfig
        {
            get
            {
                return m_OutputConfig;
            }
            set
            {
                m_OutputConfig = value;
                OnPropertyChanged(() => this.OutputConfig);
            }
        }

        /// <summary>
        /// The regular control output configuration (timed activations).
        /// </summary>
        public RegularControlOutputConfig RegularConfig
        {
            get { return m_RegularConfig; }
            set
            {
                m_RegularConfig = value;
                OnPropertyChanged(() => this.RegularConfig);
            }
        }

        /// <summary>
        /// The automatic control output configuration (threshold activations).
        /// </summary>
        public AutomaticControlOutputConfig AutomaticConfig
        {
            get { return m_AutomaticConfig; }
            set
            {
                m_AutomaticConfig = value;
                OnPropertyChanged(() => this.AutomaticConfig);
            }
        }

        /// <summary>
        /// The control IO index (i.e. 5 represents IO5)
        /// </summary>
        public int Index
        {
            get { return m_Index; }
            set
            {
                m_Index = value;
                OnPropertyChanged(() => this.Index);
            }
        }

        /// <summary>
        /// Indicates just that. Used to prevent validation from running when populating.
        /// </summary>
        public bool IsPopulating
        {
            get { return m_IsPopulating; }
            set
            {
                m_IsPopulating = value;
                OnPropertyChanged(() => this.IsPopulating);
            }
        }

        /// <summary>
        /// All of the events that can act as triggers if <see cref="OutputMode"/> equals <see cref="ControlOutputMode.Automatic"/>.
        /// </summary>
        public ContextCollection<TriggerEventChannel> EventGateChannels
        {
            get { return m_EventGateChannels; }
            set
            {
                m_EventGateChannels = value;
                OnPropertyChanged(() => this.EventGateChannels);
            }
        }

        /// <summary>
        /// The control logger
        /// </summary>
        public DeltaLogger Logger
        {
            get { return m_Logger; }
            set
            {
                m_Logger = value;

                OnPropertyChanged(() => this.Logger);
            }
        }

        #region Commands

        /// <summary>
        /// Send a command to trigger this output to pulse or change.
        /// </summary>
        public RelayCommand TriggerOutputCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                return m_TriggerOutputCommand ??
                       (m_TriggerOutputCommand = new RelayCommand(
                           p => TriggerOutput()));
            }
        }

        #endregion Commands   
        #endregion Properties

        #region Constructors

        public ControlOutputConfigViewModel(DeltaLogger logger, int outputIndex, IContext context)
        {
            DisplayName = string.Format(Resources.String_ControlOutput_OutputHeader, outputIndex);
            EventGateChannels = new ContextCollection<TriggerEventChannel>(context);
            
            Logger = logger;
            Index = outputIndex;
            // FirstOrDefault gives null when the logger has no output with this index, and the
            // next line then throws. The logger config must contain this output.
            OutputConfig = logger.Config.ControlOutputs.FirstOrDefault(p => p.Index == outputIndex);
            RegularConfig = new RegularControlOutputConfig(OutputConfig.RegularOutput);
            AutomaticConfig = new AutomaticControlOutputConfig(OutputConfig.AutomaticOutput, context);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Automatic hooks before regular; UnhookEvents keeps the same order.
        /// </summary>
        public void HookEvents()
        {
            AutomaticConfig.HookEvents();
            RegularConfig.HookEvents();
        }

        public void UnhookEvents()
        {
            AutomaticConfig.UnhookEvents();
            RegularConfig.UnhookEvents();
        }

        public void Populate()
        {
            // Set first so the property setters below only load values and do not write back to
            // the command.
            IsPopulating = true;

            OutputState = OutputConfig.SetupCommand.CurrentState.Value.Value;
            OutputType = (OutputConfig.SetupCommand.OutputType.Value.Value) ? ControlOutputType.Changeover : ControlOutputType.PulseTrain;
            // Mask flag 0 is forced on in the command itself, even during populate, so loading
            // alone can change the command.
            if (!OutputConfig.SetupCommand.ReportEnableMask.Flags[0].Value.Value)
            {
                OutputConfig.SetupCommand.ReportEnableMask.Flags[0].Value = true;
            }
            PulseWidth = OutputConfig.SetupCommand.PulseWidth.Value;
            PulseInterval = OutputConfig.SetupCommand.PulseInterval.Value;
            PulseCount = OutputConfig.SetupCommand.PulseCount.Value;
            ReportOnSMS = OutputConfig.SetupCommand.ReportEnableMask[1].Value.Value;
            ReportOnFTP = OutputConfig.SetupCommand.ReportEnableMask[2].Value.Value;
            // Monitor channels are added before AutomaticConfig populates, so they are present
            // during its populate.
            AutomaticConfig.AvailableMonitorChannels.AddRange(Logger.Config.GetDataChannels());
            AutomaticConfig.Populate();
            RegularConfig.Populate();

            // The combined mode is read from the populated sub-configs; the single modes come from
            // the command flags, with automatic checked first. With neither enabled, OutputMode
            // keeps its previous value. Because IsPopulating is set, none of these assignments
            // write back.
            if (AutomaticConfig.Enabled && RegularConfig.Enabled)
            {
                OutputMode = ControlOutputMode.RegularAndAutomatic;
            }
            else if (OutputConfig.AutomaticOutput.Enabled.Value.Value)
            {
                OutputMode = ControlOutputMode.Automatic;
            }
            else if (OutputConfig.RegularOutput.Enabled.Value.Value)
            {
                OutputMode = ControlOutputMode.Regular;
            }

            // Built while IsPopulating is still true, after both sub-configs have populated.
            BuildEventGateChannelList();

            IsPopulating = false;
        }

        private void BuildEventGateChannelList()
        {
            // The first entry has no channel and represents an unset gate.
            EventGateChannels.Add(new TriggerEventChannel(null, SubChannel.Off));

            foreach (DigitalChannel digitalChannel in Logger.Config.DigitalChannels)
            {
                // Each digital channel offers two entries, Low then High.
                EventGateChannels.Add(new TriggerEventChannel(digitalChannel, SubChannel.Low));
                EventGateChannels.Add(new TriggerEventChannel(digitalChannel, SubChannel.High));
            }

            foreach (TriggerEventChannel trigger in EventGateChannels)
            {
                // Matched by index against each sub-config's stored gate. With several matches the
                // last one wins; with none, the selection is left unchanged.
                if (trigger.Index == RegularConfig.Command.EventGate.EventChannel)
                {
                    RegularConfig.SelectedEventGateChannel = trigger;
                }

                if (trigger.Index == AutomaticConfig.Command.EventGate.EventChannel)
                {
                    AutomaticConfig.SelectedEventGateChannel = trigger;
                }
            }
        }

        /// <summary>
        /// Method supporting <see cref="TriggerOutputCommand"/>
        /// </summary>
        private void TriggerOutput()
        {
            TriggerControlOutput command = new TriggerControlOutput(Index);
            // Sent with the immediate flag set; the output index chooses which output the logger
            // triggers.
            command.ImmediateFlag.Value = true;

            Logger.SendCommand(command);
        }

        #endregion Methods

    }
}
