using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.Fields;
using CommonShared = DalleRex.CommonData;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// Wrapper class for the Prime.UI.Automatic Control Output command that is used for the DeltaSeries configurator.
    /// </summary>
    public class AutomaticControlOutputConfig : ControlOutputConfigBase
    {
        #region Private Members

        private bool m_Enabled;
        private bool m_EventGateTriggerState;
        private DateTime m_WindowStart;
        private DateTime m_WindowEnd;
        private double m_HighThreshold;
        private double m_LowThreshold;
        private Boolean m_LowThresholdEnabled;
        
        private bool m_HighThresholdOn;
        private bool m_HighThresholdClear;
        private bool m_LowThresholdOn;
        private bool m_LowThresholdClear;
        
        
        private double m_Volume;
        private double m_Deadband;
        private TimeInterval m_DebounceDelay;
        private AutomaticControlOutput m_Command;
        private bool m_IsVolumeTrigger;
        private bool m_TriggerEnabled;
        private ContextCollection<DataChannelBase> m_AvailableMonitorChannels;
        private UnitsViewModel m_UnitsView;
        private DataChannelBase m_SelectedTriggerSource;

        #endregion

        #region Public Properties

        /// <summary>
        /// The context the AutomaticControlOutputConfig was constructed with.
        /// </summary>
        public IContext Context { get; set; }

        /// <summary>
        /// Gets/sets if the control command should be enabled.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return this.m_Enabled;
            }
            set
            {
                // Every setter in this class writes to Command only outside population, because
                // during OnPopulate the values are read from Command and do not need writing back.
                this.m_Enabled = value;
                if (!IsPopulating)
                    Command.Enabled.Value = value;

                // Validate runs even while populating, because whether the trigger source is valid
                // depends on Enabled.
                Validate();
                OnPropertyChanged(() => Enabled);
            }
        }
        /// <summary>
        /// Gets/sets the state of the trigger for the event gate.
        /// </summary>
        public Boolean EventGateTriggerState
        {
            get
            {
                return this.m_EventGateTriggerState;
            }
            set
            {
                this.m_EventGateTriggerState = value;
                if (!IsPopulating)
                    Command.EventGate.TriggerState = value;

                OnPropertyChanged(() => EventGateTriggerState);
            }
        }
        /// <summary>
        /// Gets/sets the start time of the automatic control output.
        /// </summary>
        public override DateTime WindowStart
        {
            get
            {
                return this.m_WindowStart;
            }
            set
            {
                this.m_WindowStart = value;
                if (!IsPopulating)
                    Command.WindowStart.Value = value;

                OnPropertyChanged(() => WindowStart);
            }
        }
        /// <summary>
        /// Gets/sets the end time of the automatic control output.
        /// </summary>
        public override DateTime WindowEnd
        {
            get
            {
                return this.m_WindowEnd;
            }
            set
            {
                this.m_WindowEnd = value;
                if (!IsPopulating)
                    Command.WindowEnd.Value = value;

                OnPropertyChanged(() => WindowEnd);
            }
        }
        /// <summary>
        /// Gets/sets the high threshold of the automatic control output.
        /// </summary>
        public Double HighThreshold
        {
            get
            {
                return this.m_HighThreshold;
            }
            set
            {
                this.m_HighThreshold = value;
                if (!IsPopulating)
                    Command.HighThreshold.Value = Convert.ToSingle(value);

                OnPropertyChanged(() => HighThreshold);
            }
        }
        /// <summary>
        /// Gets/sets the Low threshold of the automatic control output.
        /// </summary>
        public Double LowThreshold
        {
            get
            {
                return this.m_LowThreshold;
            }
            set
            {
                this.m_LowThreshold = value;
                if (!IsPopulating)
                    Command.LowThreshold.Value = Convert.ToSingle(value);

                OnPropertyChanged(() => LowThreshold);
            }
        }

        /// <summary>
        /// Gets/sets if the Low threshold of the automatic control output is enabled.
        /// </summary>
        public Boolean LowThresholdEnabled
        {
            get
            {
                return this.m_LowThresholdEnabled;
            }
            set
            {
                // This is UI state only; it is never written to Command.
                this.m_LowThresholdEnabled = value;
                OnPropertyChanged(() => LowThresholdEnabled);
            }
        }

        /// <summary>
        /// Gets/sets if the high threshold of the automatic control output is on.
        /// </summary>
        public bool HighThresholdOn
        {
            get
            {
                return this.m_HighThresholdOn;
            }
            set
            {
                this.m_HighThresholdOn = value;
                if (!IsPopulating)
                    Command.ThresholdTriggerMask.Flags[0].Value = value;

                OnPropertyChanged(() => HighThresholdOn);
            }
        }

        /// <summary>
        /// Gets/sets if the high threshold of the automatic control output will clear.
        /// </summary>
        public bool HighThresholdClear
        {
            get
            {
                return this.m_HighThresholdClear;
            }
            set
            {
                this.m_HighThresholdClear = value;
                if (!IsPopulating)
                    Command.ThresholdTriggerMask.Flags[1].Value = value;

                OnPropertyChanged(() => HighThresholdClear);
            }
        }

        /// <summary>
        /// Gets/sets if the Low threshold of the automatic control output is on.
        /// </summary>
        public bool LowThresholdOn
        {
            get
            {
                return this.m_LowThresholdOn;
            }
            set
            {
                this.m_LowThresholdOn = value;
                if (!IsPopulating)
                    Command.ThresholdTriggerMask.Flags[2].Value = value;
                
  
                // If the Low Threshold on and the clear is false, We need to disable the Hystersis field, Otherwise to enable it.
                if (value == false && m_LowThresholdClear == false) 
                {
                    // The low threshold field is disabled only when both the low on and low clear
                    // flags are false. This also runs during population. OnPopulate sets
                    // LowThresholdClear after this setter, so the final state uses both freshly
                    // read flags.
                    LowThresholdEnabled = false;
                }
                else
                {
                    LowThresholdEnabled =true;
                }

                OnPropertyChanged(() => LowThresholdOn);
            }
        }

        /// <summary>
        /// Gets/sets if the Low threshold of the automatic control output will clear.
        /// </summary>
        public bool LowThresholdClear
        {
            get
            {
                return this.m_LowThresholdClear;
            }
            set
            {
                this.m_LowThresholdClear = value;
                if (!IsPopulating)
                    Command.ThresholdTriggerMask.Flags[3].Value = value;
 

                // If the Low Threshold on and the clear is false, We need to disable the Hystersis field, Otherwise to enable it.
                if (value == false && m_LowThresholdOn == false)
                {
                    // This mirrors the rule in LowThresholdOn, so whichever flag is set last
                    // decides the enabled state.
                    LowThresholdEnabled = false;
                }
                else
                {
                    LowThresholdEnabled = true;
                }
                
                OnPropertyChanged(() => LowThresholdClear);
            }
        }

        /// <summary>
        /// Gets/sets the volume of the automatic control output command.
        /// </summary>
        public Double Volume
        {
            get
            {
                return this.m_Volume;
            }
            set
            {
                this.m_Volume = value;
                if (!IsPopulating)
                    Command.Quantity.Value = Convert.ToSingle(value);

                OnPropertyChanged(() => Volume);
            }
        }
        /// <summary>
        /// Gets/sets the deadband of the automatic control output command.
        /// </summary>
        public Double Deadband
        {
            get
            {
                return this.m_Deadband;
            }
            set
            {
                this.m_Deadband = value;
                if (!IsPopulating)
                    Command.Deadband.Value = Convert.ToSingle(value);

                OnPropertyChanged(() => Deadband);

            }
        }
        /// <summary>
        /// Gets/Sets the debounce delay the automatic control output command.
        /// </summary>
        public TimeInterval DebounceDelay
        {
            get
            {
                return this.m_DebounceDelay;
            }
            set
            {
                this.m_DebounceDelay = value;
                if (!IsPopulating)
                    Command.DebounceDelay.Value = value;

                OnPropertyChanged(()=> DebounceDelay);
            }
        }    

        /// <summary>
        /// Gets/sets the automatic control output command the view is based of off.
        /// </summary>
        public AutomaticControlOutput Command
        {
            get
            {
                return this.m_Command;
            }
            set
            {
                this.m_Command = value;
                OnPropertyChanged(() => Command);
            }
        }
        /// <summary>
        /// Gets/sets a boolean that indicates if the volume is the trigger source.
        /// </summary>
        public Boolean IsVolumeTrigger
        {
            get
            {
                return this.m_IsVolumeTrigger;
            }
            set
            {
                this.m_IsVolumeTrigger = value;
                if(!IsPopulating)
                    Command.QuanitityThresholdFlag.Value = value;

                OnPropertyChanged(() => IsVolumeTrigger);
            }
        }

        /// <summary>
        /// Gets/sets if the trigger selection is enabled.
        /// </summary>
        public Boolean TriggerEnabled
        {
            get
            {
                return this.m_TriggerEnabled;
            }
            set
            {
                this.m_TriggerEnabled = value;
                OnPropertyChanged(() => TriggerEnabled);
            }
        }

        /// <summary>
        /// Gets/sets the list of all available monitor channels for the trigger event.
        /// </summary>
        public ContextCollection<DataChannelBase> AvailableMonitorChannels
        {
            get
            {
                return this.m_AvailableMonitorChannels;
            }
            set
            {
                this.m_AvailableMonitorChannels = value;
                OnPropertyChanged(() => AvailableMonitorChannels);
            }
        }

        /// <summary>
        /// Gets/sets the unit of the trigger source.
        /// </summary>
        public UnitsViewModel UnitsView
        {
            get
            {
                return this.m_UnitsView;
            }
            set
            {
                this.m_UnitsView = value;
                OnPropertyChanged(() => UnitsView);
            }
        }

        /// <summary>
        /// Gets/sets the channel selected for a trigger event source.
        /// </summary>
        public DataChannelBase SelectedTriggerSource
        {
            get
            {
                return this.m_SelectedTriggerSource;
            }
            set
            {
                if (m_SelectedTriggerSource != null)
                {
                    // Detach from the old channel before replacing it, so updates from a channel
                    // that is no longer selected stop reaching this view model.
                    m_SelectedTriggerSource.Updated -= m_SelectedDataSourceChannel_Updated;
                }

                m_SelectedTriggerSource = value;
                // Validation runs before the null check, so clearing the selection while Enabled
                // records an error.
                ValidateSourceChannel(m_SelectedTriggerSource);

                if (m_SelectedTriggerSource != null)
                {
                    m_SelectedTriggerSource.Updated += m_SelectedDataSourceChannel_Updated;
                    // Only a digital source lets the user choose the trigger, and it restores the
                    // choice stored in the command. Any other channel type always forces a volume
                    // trigger.
                    if (m_SelectedTriggerSource.Index.ChannelType == ChannelType.Digital)
                    {
                        TriggerEnabled = true;
                        IsVolumeTrigger = Command.QuanitityThresholdFlag.Value.Value;
                    }
                    else
                    {
                        TriggerEnabled = false;
                        IsVolumeTrigger = true;
                    }

                    // The unit list always shows volume units. A flow rate source is shown in the
                    // matching volume unit. Other data types leave SelectedUnits unchanged.
                    UnitsView.SelectedDataType = CommonShared.LoggingFunctionEnum.Volume;

                    if (m_SelectedTriggerSource.DataType == CommonShared.LoggingFunctionEnum.Volume)
                    {
                        UnitsView.SelectedUnits = m_SelectedTriggerSource.Units;
                    }
                    else if (m_SelectedTriggerSource.DataType == CommonShared.LoggingFunctionEnum.FlowRate)
                    {
                        UnitsView.SelectedUnits = ConvertFlowIntoVolumeUnitsType();
                    }

                    // During OnPopulate the channel ID comes from the command itself, so the
                    // sample interval and ID are written back only on a user selection.
                    if (!IsPopulating)
                    {
                        OnDataSourceChannelUpdated();
                        //This should be handled in the TriggerChannelID but because the source channel was nool it was not setting the channel ID.
                        Command.TriggerChannelID.Value = SelectedTriggerSource.Index.ToByte();
                    }

                }
                OnPropertyChanged(() => SelectedTriggerSource);
            }

        }

        #endregion

        #region Construction and hooking of events

        /// <summary>
        /// AvailableMonitorChannels starts empty. It must be filled before OnPopulate, or the
        /// trigger source lookup returns null.
        /// </summary>
        public AutomaticControlOutputConfig(AutomaticControlOutput regularCommand, IContext context)
        {
            Context = context;
            AvailableMonitorChannels = new ContextCollection<DataChannelBase>(context);
            DisplayName = Resources.String_ControlOutput_AutomaticOutput;
            Command = regularCommand;
            // Command must be assigned first, because Index is read from it.
            Index = Command.Number;
            // The SelectedTriggerSource setter uses UnitsView, so UnitsView must exist before any
            // trigger source is selected.
            UnitsView = new UnitsViewModel();
        }

        /// <summary>
        /// The only event subscription, the trigger channel's Updated event, is managed by the
        /// SelectedTriggerSource setter.
        /// </summary>
        public override void HookEvents()
        {
            return;
        }

        public override void UnhookEvents()
        {
            return;
        }

        /// <summary>
        /// Populate the properties of this view model with the properties from the control output command.
        /// </summary>
        protected override void OnPopulate()
        {
            // Enabled is set first because the trigger source validation below reads it.
            Enabled = Command.Enabled.Value.Value;

            EventGateTriggerState = Command.EventGate.TriggerState;

            HighThreshold = Command.HighThreshold.Value;
            LowThreshold = Command.LowThreshold.Value;
            Deadband = Command.Deadband.Value;
            DebounceDelay = Command.DebounceDelay.Value;

            // Convert.ToByte throws OverflowException if the stored ID is outside 0..255. If no
            // available channel has an equal Index, the selection becomes null.
            ChannelIndex triggerIndex = ChannelIndex.FromByte(Convert.ToByte(Command.TriggerChannelID.Value));
            SelectedTriggerSource = AvailableMonitorChannels.FirstOrDefault(p => p.Index.Equals(triggerIndex));

            HighThresholdOn = Command.ThresholdTriggerMask.Flags[0].Value.Value;
            HighThresholdClear = Command.ThresholdTriggerMask.Flags[1].Value.Value;
            LowThresholdOn = Command.ThresholdTriggerMask.Flags[2].Value.Value;
            LowThresholdClear = Command.ThresholdTriggerMask.Flags[3].Value.Value;

            Volume = Command.Quantity.Value;
        }

        protected override void OnEventGateChannelChanged()
        {
            if (IsPopulating == false)
            {
                // A null selection leaves the command's event channel as it was.
                if (SelectedEventGateChannel != null)
                {
                    Command.EventGate.EventChannel = SelectedEventGateChannel.Index;
                }
            }
        }

        #endregion

        #region Validation
        public override void Validate()
        {
            base.Validate();

            ValidateSourceChannel(SelectedTriggerSource);
        }

        /// <summary>
        /// Clears this property's previous error first, so repeated calls never stack errors. While
        /// the command is disabled, any source, including null, passes.
        /// </summary>
        private bool ValidateSourceChannel(DataChannelBase sourceChannel)
        {
            string propertyName = GetPropertyNameFromExpression(() => SelectedTriggerSource);
            RemovePropertyErrors(propertyName);
            bool success = true;

            if (Enabled)
            {
                if (sourceChannel == null)
                    success = false;
                else if (!sourceChannel.Enabled)
                    success = false;
            }

            if (!success)
            {
                AddError(propertyName, Resources.String_ControlOutput_InvalidSourceChannel);
            }

            // Raised so bindings re-read the error state of SelectedTriggerSource.
            OnPropertyChanged(() => SelectedTriggerSource);
            return success;
        }


        /// <summary>
        /// Used Convert a Flow rate unit into a volume unit.
        /// </summary>
        private CommonShared.DataUnitsEnum ConvertFlowIntoVolumeUnitsType()
        {
            // Rate units drop their time basis: Cmph, Cmpm and Cmps all map to Cm. Any unit not
            // listed here maps to Cf.
            switch (m_SelectedTriggerSource.Units)
            {
                case CommonShared.DataUnitsEnum.Cmph:
                case CommonShared.DataUnitsEnum.Cmpm:
                case CommonShared.DataUnitsEnum.Cmps:
                case CommonShared.DataUnitsEnum.Sm3ph:
                case CommonShared.DataUnitsEnum.Sm3ph_15:

                    return CommonShared.DataUnitsEnum.Cm;

                case CommonShared.DataUnitsEnum.NUS_MACF:
                case CommonShared.DataUnitsEnum.E_US_GPh:
                case CommonShared.DataUnitsEnum.E_UK_GPh:
                case CommonShared.DataUnitsEnum.E_US_BPDoil:
                    return CommonShared.DataUnitsEnum.E_US_gal;

                case CommonShared.DataUnitsEnum.LBph:
                case CommonShared.DataUnitsEnum.LBpm:
                    return CommonShared.DataUnitsEnum.LB;

                case CommonShared.DataUnitsEnum.NUK_MACF:
                case CommonShared.DataUnitsEnum.E_UK_BPDoil:
                    return CommonShared.DataUnitsEnum.Imperial_gal;

                default:
                    return CommonShared.DataUnitsEnum.Cf;
            }
        }

        /// <summary>
        /// Used to convert the Sample interval and the Unit Type back to the Config page.
        /// </summary>
        private void OnDataSourceChannelUpdated()
        {
            // Called from the channel's Updated event regardless of IsPopulating.
            // SelectedTriggerSource is never null here, because the handler is attached only to a
            // non-null channel.
            Command.SampleInterval.Value = SelectedTriggerSource.SampleInterval;
            ValidateSourceChannel(SelectedTriggerSource);

            UnitsView.SelectedDataType = CommonShared.LoggingFunctionEnum.Volume;

            if (m_SelectedTriggerSource.DataType == CommonShared.LoggingFunctionEnum.Volume)
            {
                UnitsView.SelectedUnits = m_SelectedTriggerSource.Units;
            }
            else if (m_SelectedTriggerSource.DataType == CommonShared.LoggingFunctionEnum.FlowRate)
            {
                UnitsView.SelectedUnits = ConvertFlowIntoVolumeUnitsType();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Only the currently selected trigger channel is subscribed, because the setter moves the
        /// subscription.
        /// </summary>
        void m_SelectedDataSourceChannel_Updated(object sender, EventArgs e)
        {
            OnDataSourceChannelUpdated();
        }
        #endregion
    }
}
