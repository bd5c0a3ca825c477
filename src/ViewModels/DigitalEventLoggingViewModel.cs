/*
 * Edits the digital event-logging and change-of-state alarm settings for one sub-channel (A or B)
 * of a digital channel. The constructor picks that sub-channel's event configuration, alarm
 * function and alarm descriptions, and fills the option lists. Populate then loads the channel's
 * stored values into the properties. After that, setters write user changes back into those
 * channel objects and the shared sensor-type command. While Populate runs, _Populating suppresses
 * the sensor-type, generic-event, alarm-mask and alarm-description write-backs. SelectedEventType
 * is the hub: it drives the sensor type, the alarm descriptions and whether extended event logging
 * is allowed. AlarmState pairs a display name with a nullable-bool mask and compares by mask
 * alone.
 */
namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Valmebex.Logger.DeltaSeries;
    using Valmebex.Logger.DeltaSeries.Commands;
    using Valmebex.MVVM;
    using Valmebex.MVVM.Threading;
    using DalleRex.CommonData;

    public class DigitalEventLoggingViewModel : ViewModelBase, IConfigModule, IDataErrorInfo, IDisposable
    {
        #region Private Vars
        /// <summary>
        /// True only between the start and end of Populate. SetSensorType, SetGenericEventType,
        /// both alarm-state setters and the SetAlarmDescriptions call in SelectedEventType check
        /// it, so values read from the channel are not rewritten into it while loading.
        /// </summary>
        private bool _Populating;
        #endregion
        #region Public Vars
        /// <summary>
        /// SetGenericEventType maps these to DIGITAL_RISING_AND_FALLING, DIGITAL_RISING and
        /// DIGITAL_FALLING. Populate maps back the other way, and any other stored sensor type
        /// reads as RisingAndFalling.
        /// </summary>
        public enum GenericEventType : int { RisingAndFalling = 0, Rising = 1, Falling = 2 }
        #endregion
        #region Private Vars
        private SubChannel _SubChannel = SubChannel.BOTH;
        private EventConfiguration _EventConfig;
        private DigitalChannel _Channel;
        private AlarmFunction _AlarmFunction;
        private decimal _EventValue = 0.0m;
        private EventDataBlockTypes _SelectedEventType = EventDataBlockTypes.Event_Meter_24_Hour;
        private bool _EventLoggingEnabled = true;

        private AlarmState _SelectedHighAlarmState;
        private AlarmState _SelectedLowAlarmState;
        private AlarmDescriptions _AlarmDescriptions;
        private ContextCollection<AlarmState> _AvailableAlarmStates;
        private bool _ChangeOfStateAlarmsEnabled;
        private bool _IsActiveOnHigh;
        private DataUnitsEnum _Units;
        private ContextCollection<EventDataBlockTypes> _AvailableEventTypes;
        private ContextCollection<GenericEventType> _AvailableGenericEventTypes;
        /// <summary>
        /// Holds the extended view model's IsEnabled value from when AllowExtendedEvent last
        /// changed to false, so it can be restored when extended events are allowed again. It stays
        /// null until the first such change.
        /// </summary>
        private bool? m_PreferExtendedEvent;

        private string m_ChannelDescription;
        private string m_HighStateDescription;
        private string m_LowStateDescription;
        private DeltaLogger m_Logger;
        private ExtendedEventLoggingViewModel m_ExtendedEventLoggingVM;
        private decimal m_FlowRate = 0.0m;
        #endregion
        #region Public Vars
        /// <summary>
        /// Example: the extended model is enabled and this goes true to false, so true is
        /// remembered and the model is disabled; going false to true later re-enables it. Setting
        /// false again while already false keeps the remembered value, because isDifferent is
        /// false.
        /// </summary>
        public bool AllowExtendedEvent
        {
            get { return m_AllowExtendedEvent; }
            set
            {
                bool isDifferent = !m_AllowExtendedEvent.Equals(value);
                m_AllowExtendedEvent = value;
                if (!m_AllowExtendedEvent)
                {
                    if (isDifferent)
                        m_PreferExtendedEvent = ExtendedEventLoggingVM.IsEnabled;
                    ExtendedEventLoggingVM.IsEnabled = false;
                }
                else
                {
                    // With nothing remembered yet, allowing extended events leaves the extended
                    // model's IsEnabled as it is.
                    if (m_PreferExtendedEvent.HasValue && isDifferent)
                    {
                        ExtendedEventLoggingVM.IsEnabled = m_PreferExtendedEvent.Value;
                    }
                }
                OnPropertyChanged<bool>(() => AllowExtendedEvent);
            }
        }

        public GenericEventType SelectedGenericEventType
        {
            get
            {
                return _SelectedGenericEventType;
            }
            set
            {
                _SelectedGenericEventType = value;
                SetGenericEventType();
                OnPropertyChanged<GenericEventType>(() => SelectedGenericEventType);
            }
        }
        /// <summary>
        /// Writes straight into the channel's shared sensor-type command. SetSensorType writes the
        /// same field, so whichever of the two runs last decides the stored type.
        /// </summary>
        private void SetGenericEventType()
        {
            if (_Populating)
                return;

            // An enum value outside the three cases leaves NONE. For SubChannel BOTH, nothing is
            // written at all.
            EventType type = EventType.NONE;
            switch (_SelectedGenericEventType)
            {
                case GenericEventType.RisingAndFalling:
                    type = EventType.DIGITAL_RISING_AND_FALLING;
                    break;
                case GenericEventType.Rising:
                    type = EventType.DIGITAL_RISING;
                    break;
                case GenericEventType.Falling:
                    type = EventType.DIGITAL_FALLING;
                    break;
            }

            if (_SubChannel == SubChannel.A)
                _Channel.DigitalCommand.SensorType.DigitalEventsA = type;
            else if (_SubChannel == SubChannel.B)
                _Channel.DigitalCommand.SensorType.DigitalEventsB = type;
        }

        public ContextCollection<GenericEventType> AvailableGenericEventTypes
        {
            get
            {
                return _AvailableGenericEventTypes;
            }
            set
            {
                _AvailableGenericEventTypes = value;
                OnPropertyChanged("AvailableGenericEventTypes");
            }
        }

        public ExtendedEventLoggingViewModel ExtendedEventLoggingVM
        {
            get { return m_ExtendedEventLoggingVM; }
            set
            {
                m_ExtendedEventLoggingVM = value;
                OnPropertyChanged<ExtendedEventLoggingViewModel>(() => ExtendedEventLoggingVM);
            }
        }
        /// <summary>
        /// The setter calls SetFlowRate even during Populate, so loading writes the same value back
        /// unchanged.
        /// </summary>
        public decimal FlowRate
        {
            get
            {
                return m_FlowRate;
            }
            set
            {
                m_FlowRate = value;
                SetFlowRate();
                OnPropertyChanged("FlowRate");
            }
        }
        public DeltaLogger Logger
        {
            get
            {
                return m_Logger;
            }
            set
            {
                m_Logger = value;
                OnPropertyChanged("Logger");
            }
        }
        /// <summary>
        /// Clears this property's validation errors before pushing the text into the shared
        /// AlarmDescriptions object, so the channel sees every edit immediately.
        /// </summary>
        public string LowStateDescription
        {
            get
            {
                return m_LowStateDescription;
            }
            set
            {
                m_LowStateDescription = value;
                var propName = "LowStateDescription";
                RemovePropertyErrors(propName);
                _AlarmDescriptions.LowStateDescription = value;
                OnPropertyChanged(propName);
            }
        }
        public string HighStateDescription
        {
            get
            {
                return m_HighStateDescription;
            }
            set
            {
                m_HighStateDescription = value;
                var propName = "HighStateDescription";
                RemovePropertyErrors(propName);
                _AlarmDescriptions.HighStateDescription = value;
                OnPropertyChanged(propName);
            }
        }
        /// <summary>
        /// Unlike the two state descriptions, this setter clears no validation errors.
        /// </summary>
        public string ChannelDescription
        {
            get
            {
                return m_ChannelDescription;
            }
            set
            {
                m_ChannelDescription = value;
                var propName = "ChannelDescription";
                _AlarmDescriptions.ChannelDescription = value;
                OnPropertyChanged(propName);
            }
        }
        public bool EventLoggingEnabled
        {
            get
            {
                return _EventLoggingEnabled;
            }
            set
            {
                _EventLoggingEnabled = value;
                OnPropertyChanged("EventLoggingEnabled");
            }
        }
        /// <summary>
        /// Outside Populate, the chosen state's mask is copied into the channel's low alarm enable
        /// mask. During Populate, the selection was itself matched from that mask, so it is not
        /// written back.
        /// </summary>
        public AlarmState SelectedLowAlarmState
        {
            get
            {
                return _SelectedLowAlarmState;
            }
            set
            {
                _SelectedLowAlarmState = value;
                if (!_Populating)
                {
                    _AlarmFunction.LowAlarmEnableMask.Value = SelectedLowAlarmState.BitMask.ToArray<bool?>();
                }
                OnPropertyChanged("SelectedLowAlarmState");
            }
        }

        public AlarmState SelectedHighAlarmState
        {
            get
            {
                return _SelectedHighAlarmState;
            }
            set
            {
                _SelectedHighAlarmState = value;
                if (!_Populating)
                {
                    _AlarmFunction.HighAlarmEnableMask.Value = SelectedHighAlarmState.BitMask.ToArray<bool?>();
                }
                OnPropertyChanged("SelectedHighAlarmState");
            }
        }
        /// <summary>
        /// Order matters. The event type is stored first, then the sensor type is recomputed from
        /// it. Next, the channel resets its alarm descriptions (only for a real event type and not
        /// while populating), and then the properties re-read them. Extended logging is allowed
        /// only for the pump and meter pulse inputs.
        /// </summary>
        public EventDataBlockTypes SelectedEventType
        {
            get
            {
                return _SelectedEventType;
            }
            set
            {
                _SelectedEventType = value;
                _EventConfig.EventType.Value = SelectedEventType;
                SetSensorType();

                if (value != EventDataBlockTypes.NoEvent && !_Populating)
                {
                    _Channel.SetAlarmDescriptions(_SubChannel);
                }

                // Runs after SetAlarmDescriptions so the properties show the descriptions that
                // call just wrote, not the old ones.
                PopulateAlarmDescriptions();

                AllowExtendedEvent = _SelectedEventType == EventDataBlockTypes.Pump_Pulse_Input || _SelectedEventType == EventDataBlockTypes.Meter_Pulse_Input;
                ExtendedEventLoggingVM.IsPump = _SelectedEventType == EventDataBlockTypes.Pump_Pulse_Input;

                OnPropertyChanged("SelectedEventType");
            }
        }

        public ContextCollection<EventDataBlockTypes> AvailableEventTypes
        {
            get
            {
                return _AvailableEventTypes;
            }
            set
            {
                _AvailableEventTypes = value;
                OnPropertyChanged("AvailableEventTypes");
            }
        }
        public DataUnitsEnum Units
        {
            get
            {
                return _Units;
            }
            set
            {
                _Units = value;
                OnPropertyChanged("Units");
            }
        }
        /// <summary>
        /// The stored value is a float, so digits beyond single precision are rounded away when the
        /// value is written and read back.
        /// </summary>
        public decimal EventValue
        {
            get
            {
                return _EventValue;
            }
            set
            {
                _EventValue = value;
                _EventConfig.EventValue.Value = Convert.ToSingle(value);
                OnPropertyChanged("EventValue");
            }
        }
        /// <summary>
        /// Written straight through to the alarm function, including during Populate, where it
        /// writes back the value just read.
        /// </summary>
        public bool ChangeOfStateAlarmsEnabled
        {
            get
            {
                return _ChangeOfStateAlarmsEnabled;
            }
            set
            {
                _ChangeOfStateAlarmsEnabled = value;
                _AlarmFunction.Enabled.Value = ChangeOfStateAlarmsEnabled;
                OnPropertyChanged("ChangeOfStateAlarmsEnabled");
            }
        }
        public ContextCollection<AlarmState> AvailableAlarmStates
        {
            get
            {
                return _AvailableAlarmStates;
            }
            set
            {
                _AvailableAlarmStates = value;
                OnPropertyChanged("AvailableAlarmStates");
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// The extended view model gets the sub-channel before anything else. Sub-channel A binds
        /// to Alarm and EventConfigSubChannelA, and B binds to SubAlarm and EventConfigSubChannelB.
        /// </summary>
        public DigitalEventLoggingViewModel(IContext context, DeltaLogger logger, DigitalChannel channel, SubChannel subChannel, ExtendedEventLoggingViewModel extendedVM)
        {
            ExtendedEventLoggingVM = extendedVM;
            ExtendedEventLoggingVM.SubChannel = subChannel;
            _AvailableAlarmStates = new ContextCollection<AlarmState>(context);
            _AvailableEventTypes = new ContextCollection<EventDataBlockTypes>(context);
            _AvailableGenericEventTypes = new ContextCollection<GenericEventType>(context);

            m_Logger = logger;
            _Channel = channel;
            _SubChannel = subChannel;
            switch (_SubChannel)
            {
                case SubChannel.A:
                    _EventConfig = _Channel.EventConfigSubChannelA;
                    _AlarmFunction = _Channel.Alarm.AlarmFunction;
                    _AlarmDescriptions = _Channel.Alarm.AlarmDescriptions;
                    break;
                case SubChannel.B:
                    _EventConfig = _Channel.EventConfigSubChannelB;
                    _AlarmFunction = _Channel.SubAlarm.AlarmFunction;
                    _AlarmDescriptions = _Channel.SubAlarm.AlarmDescriptions;
                    break;
                case SubChannel.BOTH:
                    break;
            }

            // The four masks differ only in their second and third elements, covering every
            // true/false combination; the first element is null in each. Entry 0, all false, is
            // what Populate falls back to when a stored mask matches none.
            AvailableAlarmStates.AddRange(new AlarmState[] { 
                new AlarmState(Resources.String_AlarmConfigurations_None, 
                    new bool?[] { null, false, false }),
                new AlarmState(Resources.String_Modem_SMS,
                    new bool?[] { null, true, false}),
                new AlarmState(Resources.String_Modem_FTP,
                    new bool?[] { null, false, true }),
                new AlarmState(Resources.String_Modem_SMSAndFTP,
                    new bool?[] { null, true, true })
            });

            AvailableGenericEventTypes.AddRange(new GenericEventType[] { 
                GenericEventType.RisingAndFalling,
                GenericEventType.Rising,
                GenericEventType.Falling
            });

            // Event_Meter_24_Hour must stay first: Populate selects AvailableEventTypes[0] when
            // the stored event type is not in this list.
            AvailableEventTypes.AddRange(new EventDataBlockTypes[] { 
                EventDataBlockTypes.Event_Meter_24_Hour,
                EventDataBlockTypes.Pump_Pulse_Input,
                EventDataBlockTypes.Meter_Pulse_Input
            });
            AvailableEventTypes.Add(EventDataBlockTypes.NoEvent);


            // Built only to format the tray title, with the sub-channel included and the last flag
            // false.
            var chanIndex = new ChannelIndex(channel.Index.ChannelNumber, channel.Index.ChannelType, subChannel, false);
            DisplayName = String.Format(Resources.String_TrayTitle_DigitalEventLogging, chanIndex.ToString());

            // Every construction forces active-on-high off in the event configuration, before any
            // Populate call.
            _EventConfig.IsActiveOnHigh.Value = false;
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Wraps the given mask in a nameless AlarmState and relies on AlarmState.Equals comparing
        /// masks only, so it returns the first listed state with an equal mask, or false and null.
        /// </summary>
        private bool GetMatchingAlarmState(IEnumerable<bool?> compareValue, out AlarmState matchingState)
        {
            var compareState = new AlarmState(String.Empty, compareValue);

            foreach (var state in AvailableAlarmStates)
            {
                if (state.Equals(compareState))
                { 
                    matchingState = state;
                    return true;
                }
            }

            matchingState = null;
            return false;
        }
        /// <summary>
        /// Sets the backing field without raising a property change, then recomputes the sensor
        /// type. Passing false writes NONE for this sub-channel.
        /// </summary>
        public void SetEventLoggingStatus(bool status)
        {
            _EventLoggingEnabled = status;
            SetSensorType();
        }
        /// <summary>
        /// Only channel numbers 1 and 2 have flow-rate slots, and any other number writes nothing.
        /// Any sub-channel other than A, including BOTH, uses the B slot.
        /// </summary>
        private void SetFlowRate()
        {
            if (_Channel.Index.ChannelNumber == 1)
            {
                if (_SubChannel == SubChannel.A)
                    _Channel.PumpFlowRates.D1A.Value = (float)FlowRate;
                else
                    _Channel.PumpFlowRates.D1B.Value = (float)FlowRate;
            }
            else if (_Channel.Index.ChannelNumber == 2)
            {
                if (_SubChannel == SubChannel.A)
                    _Channel.PumpFlowRates.D2A.Value = (float)FlowRate;
                else
                    _Channel.PumpFlowRates.D2B.Value = (float)FlowRate;
            }
        }
        /// <summary>
        /// Example: with logging enabled and Meter_Pulse_Input selected, sub-channel A gets
        /// DIGITAL_FALLING and the extended model's sensor type is set to Pump. NoEvent,
        /// Pump_Pulse_Input and Event_Meter_24_Hour all get DIGITAL_RISING_AND_FALLING, and
        /// disabled logging gives NONE.
        /// </summary>
        public void SetSensorType()
        {
            if (_Populating)
                return;

            EventType type = EventType.NONE;
            if (_EventLoggingEnabled)
            {
                switch (SelectedEventType)
                {
                    case EventDataBlockTypes.Meter_Pulse_Input:
                        type = EventType.DIGITAL_FALLING;
                        ExtendedEventLoggingVM.SensorType = ExtendedEventSensorType.Pump;
                        break;
                    case EventDataBlockTypes.NoEvent:
                    case EventDataBlockTypes.Pump_Pulse_Input:
                    case EventDataBlockTypes.Event_Meter_24_Hour:
                        type = EventType.DIGITAL_RISING_AND_FALLING;
                        break;
                    default:
                        type = EventType.NONE;
                        break;
                }
            }
            else
            {
                type = EventType.NONE;
            }

            // BOTH matches neither case, so the computed type is discarded.
            switch (_SubChannel)
            {
                case SubChannel.A:     
                    _Channel.DigitalCommand.SensorType.DigitalEventsA = type;
                    break;
                case SubChannel.B:
                    _Channel.DigitalCommand.SensorType.DigitalEventsB = type;
                    break;
            }
        }
        /// <summary>
        /// Assigns through the properties, so each value is also written back into
        /// _AlarmDescriptions. A generated channel description therefore becomes the stored one.
        /// </summary>
        private void PopulateAlarmDescriptions()
        {
            ChannelDescription = _AlarmDescriptions.ChannelDescription;
            if (ChannelDescription == null)
                ChannelDescription = String.Format("{0} {1}{2}", _Channel.Index.ChannelType, _Channel.Index.ChannelNumber, _SubChannel.ToString().ToLower());

            HighStateDescription = _AlarmDescriptions.HighStateDescription;
            LowStateDescription = _AlarmDescriptions.LowStateDescription;
        }
        #endregion
        #region Public Methods
        public void HookEvents()
        {
        }
        public void UnhookEvents()
        {
        }
        /// <summary>
        /// Loading order: the extended model first, then the alarm-enable flag, event value and
        /// flow rate, then the event type, then the edge type from the current sensor command, then
        /// the two alarm states, then the descriptions. The flag is cleared last so that later user
        /// edits write through again.
        /// </summary>
        public void Populate()
        {
            _Populating = true;

            ExtendedEventLoggingVM.Populate();

            // Reads the inner value of the stored enable flag, which must not be null at this
            // point.
            ChangeOfStateAlarmsEnabled = _AlarmFunction.Enabled.Value.Value;
            EventValue = Convert.ToDecimal(_EventConfig.EventValue.Value);

            if (_Channel.Index.ChannelNumber == 1)
            {
                if (_SubChannel == SubChannel.A)
                    FlowRate = (decimal)_Channel.PumpFlowRates.D1A.Value;
                else
                    FlowRate = (decimal)_Channel.PumpFlowRates.D1B.Value;
            }
            else if(_Channel.Index.ChannelNumber == 2)
            {
                if (_SubChannel == SubChannel.A)
                    FlowRate = (decimal)_Channel.PumpFlowRates.D2A.Value;
                else
                    FlowRate = (decimal)_Channel.PumpFlowRates.D2B.Value;
            }

            // An unrecognised stored type falls back to the first list entry. Because _Populating
            // is set, the setter stores it in the event configuration but does not rewrite the
            // sensor type.
            if (AvailableEventTypes.Contains(_EventConfig.EventType.Value))
            {
                SelectedEventType = _EventConfig.EventType.Value;
            }
            else
            {
                SelectedEventType = AvailableEventTypes[0];
            }

            // SetSensorType was skipped while setting the event type above, so this still reads
            // the sensor type as stored on the channel.
            EventType rateType = EventType.NONE;
            if (_SubChannel == SubChannel.A)
            {
                rateType = _Channel.DigitalCommand.SensorType.DigitalEventsA;
            }
            else if (_SubChannel == SubChannel.B)
            {
                rateType = _Channel.DigitalCommand.SensorType.DigitalEventsB;
            }
            if (rateType == EventType.DIGITAL_FALLING)
            {
                SelectedGenericEventType = GenericEventType.Falling;
            }
            else if (rateType == EventType.DIGITAL_RISING)
            {
                SelectedGenericEventType = GenericEventType.Rising;
            }
            else
            {
                SelectedGenericEventType = GenericEventType.RisingAndFalling;
            }

            // A mask matching no listed state selects entry 0 for display, and it is not written
            // back to the alarm function while populating.
            AlarmState matchingState = null;
            if (GetMatchingAlarmState(_AlarmFunction.HighAlarmEnableMask.Value, out matchingState))
            {
                SelectedHighAlarmState = matchingState;
            }
            else
            {
                SelectedHighAlarmState = AvailableAlarmStates[0];
            }

            if (GetMatchingAlarmState(_AlarmFunction.LowAlarmEnableMask.Value, out matchingState))
            {
                SelectedLowAlarmState = matchingState;
            }
            else
            {
                SelectedLowAlarmState = AvailableAlarmStates[0];
            }

            // Called again after SelectedEventType already did so; this repeats the same read with
            // the flag still set.
            PopulateAlarmDescriptions();
            _Populating = false;
        }
        #endregion

        /// <summary>
        /// Starts at RisingAndFalling, the enum's zero value, until Populate or the user sets it.
        /// </summary>
        private GenericEventType _SelectedGenericEventType;
        /// <summary>
        /// Starts false, so no preference is saved until extended events have first been allowed
        /// and then disallowed.
        /// </summary>
        private bool m_AllowExtendedEvent;
    }

    /// <summary>
    /// A selectable alarm option. Its mask is copied into a new NullableBoolList when it is
    /// constructed.
    /// </summary>
    public class AlarmState : ViewModelSlim
    {
        #region Public Vars
        public Valmebex.UILibrary.Wpf.NullableBoolList BitMask { get; protected set; }
        #endregion
        #region Constructors
        public AlarmState(string name, IEnumerable<bool?> bitMask)
        {
            DisplayName = name;
            BitMask = new Valmebex.UILibrary.Wpf.NullableBoolList();
            BitMask.AddRange(bitMask);
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Ignores DisplayName and compares masks only, which lets GetMatchingAlarmState's nameless
        /// probe find a listed state. Objects that are not AlarmState use the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is AlarmState)
                return BitMask.Equals((obj as AlarmState).BitMask);
            else
                return base.Equals(obj);
        }
        #endregion
    }
}
