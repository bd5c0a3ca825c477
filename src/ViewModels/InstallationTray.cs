/*
 * Shows a data logger's live readings, clock and commissioning flag on an installation tray, and
 * drives auto-calibration of analogue channels. Populate reads the logger's date, time, battery
 * and signal values and its commissioning flag, then starts a one-second local timer that advances
 * the shown clock. Setting IsReadingCurrentValues starts or stops the logger's immediate-values
 * stream; each update arrives in OnCurrentValuesChanged, which rebuilds the value lists of nine
 * fixed channel slots. Logger commands that the user triggers (time update, auto-cal,
 * commissioning mode) run on thread-pool threads. HookEvents and UnhookEvents must be called in
 * pairs around the tray's active life.
 */
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Linq;
using System.Text;
using System.Threading;

using Valmebex.Logger.DeltaSeries;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.Structs;
using DalleRex.CommonData;
using CommonData = DalleRex.CommonData;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class InstallationTray : LoggerConfigTrayModule
    {
        /// <summary>
        /// Remembers whether live reading was on when a signal test started, so that it can be
        /// restored when the test ends.
        /// </summary>
        private bool m_PreferReadValues;
        /// <summary>
        /// Created once by Populate, and stopped and disposed in OnDispose; while running it adds
        /// one second to LoggerTime on each tick instead of re-reading the logger.
        /// </summary>
        private Timer m_LoggerClockTimer;
        /// <summary>
        /// Shows the local clock until Populate replaces it with the time read from the logger.
        /// </summary>
        private DateTime m_LoggerTime = DateTime.Now;
        /// <summary>
        /// Nullable, so the mode can hold an unset third state besides on and off; it is passed to
        /// the logger config unchanged.
        /// </summary>
        private bool? m_CommisioningMode = false;
        private bool m_IsReadingCurrentValues;

        private double m_Voltage;
            private double m_ExternalVoltage;
        private double m_SignalStrength;

        private ContextCollection<ChannelValueViewModel> m_ChannelValues;
        private bool m_HasChannelValues;

        private RelayCommand m_AutoCalCommand;

        private SignalTestViewModel m_SignalTestViewModel;

        private bool m_UpdatingCommisioningMode;
        /// <summary>
        /// True only while Populate runs, so values loaded from the logger are not sent straight
        /// back to it.
        /// </summary>
        private bool m_IsPopulating;

        private DialogViewModel m_AutoCalDialog;
        private IDialogHost m_DialogHost;
        private DeltaLoggerViewModel m_ViewModel;

        private bool m_IsUpdatingTime;

        private RelayCommand m_UpdateTimeCommand;

        #region Public Properties
        /// <summary>
        /// Gets or sets whether the time is currently being updated
        /// </summary>
        public bool IsUpdatingTime
        {
            get { return m_IsUpdatingTime; }
            set { m_IsUpdatingTime = value; OnPropertyChanged(() => this.IsUpdatingTime); }
        }

        /// <summary>
        /// Gets or sets the <see cref="RelayCommand" /> to update the Logger Time
        /// </summary>
        public RelayCommand UpdateTimeCommand
        {
            get { return m_UpdateTimeCommand; }
            set { m_UpdateTimeCommand = value; OnPropertyChanged(() => this.UpdateTimeCommand); }
        }

        /// <summary>
        /// Raised around the commissioning-mode send in SetCommisioningMode, so the view can show
        /// that a change is in progress.
        /// </summary>
        public bool UpdatingCommisioningMode
        {
            get { return m_UpdatingCommisioningMode; }
            set
            {
                m_UpdatingCommisioningMode = value;
                OnPropertyChanged("UpdatingCommisioningMode");
            }
        }

        public bool? CommisioningMode
        {
            get { return m_CommisioningMode; }
            set
            {
                m_CommisioningMode = value;
                OnPropertyChanged("CommisioningMode");

                // During Populate the value comes from the logger's own config, so sending it
                // again is skipped; every later change is sent on a background thread.
                if (!m_IsPopulating)
                {
                    SetCommisioningModeAsync(m_CommisioningMode);
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="SignalTestViewModel" />
        /// </summary>
        public SignalTestViewModel SignalTestViewModel
        {
            get { return m_SignalTestViewModel; }
            set { m_SignalTestViewModel = value; OnPropertyChanged("SignalTestViewModel"); }
        }

        public RelayCommand AutoCalCommand
        {
            get { return m_AutoCalCommand; }
            set { m_AutoCalCommand = value; OnPropertyChanged("AutoCalCommand"); }
        }

        /// <summary>
        /// Gets or sets the Time
        /// </summary>
        public DateTime LoggerTime
        {
            get { return m_LoggerTime; }
            private set { m_LoggerTime = value; OnPropertyChanged("LoggerTime"); }
        }

        public bool HasChannelValues
        {
            get { return m_HasChannelValues; }
            set { m_HasChannelValues = value; OnPropertyChanged("HasChannelValues"); }
        }

        public ContextCollection<ChannelValueViewModel> ChannelValues
        {
            get { return m_ChannelValues; }
            set { m_ChannelValues = value; OnPropertyChanged("ChannelValues"); }
        }

        public double SignalStrength
        {
            get { return m_SignalStrength; }
            private set { m_SignalStrength = value; OnPropertyChanged("SignalStrength"); }
        }

        public double ExternalVoltage
        {
            get { return m_ExternalVoltage; }
            private set { m_ExternalVoltage = value; OnPropertyChanged("ExternalVoltage"); }
        }

        public double Voltage
        {
            get { return m_Voltage; }
            private set { m_Voltage = value; OnPropertyChanged("Voltage"); }
        }

        /// <summary>
        /// Gets or sets whether the module is reading the loggers current values
        /// </summary>
        public bool IsReadingCurrentValues
        {
            get { return m_IsReadingCurrentValues; }
            // Assigning true when the stream is already running changes nothing on the logger,
            // because the request is only made when IsImmediateValuesRunning is false.
            set
            {
                m_IsReadingCurrentValues = value;
                OnPropertyChanged("IsReadingCurrentValues");

                if (m_IsReadingCurrentValues)
                {
                    // OnCurrentValuesChanged is passed as the callback, so every immediate-values
                    // update refreshes the channel slots.
                    if (!Logger.IsImmediateValuesRunning)
                        Logger.RequestImmediateValuesAsync(OnCurrentValuesChanged);
                }
                else
                    Logger.RequestImmediateValuesStop();
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The vm is kept so auto-cal can push the new offset into the matching channel view models
        /// of its ChannelsConfigTray.
        /// </summary>
        public InstallationTray(DeltaLogger logger, DeltaLoggerViewModel vm, IContext context, IDialogHost dialogHost)
            : base(logger, context)
        {
            if (vm == null)
                throw new ArgumentNullException(GetPropertyNameFromExpression(() => vm));
            if (context == null)
                throw new ArgumentNullException(GetPropertyNameFromExpression(() => context));
            if (dialogHost == null)
                throw new ArgumentNullException(GetPropertyNameFromExpression(() => dialogHost));
            if (logger == null)
                throw new ArgumentNullException(GetPropertyNameFromExpression(() => logger));

            m_ViewModel = vm;
            DisplayName = Resources.String_CurrentValues_TrayTitle;
            m_DialogHost = dialogHost;

            this.SignalTestViewModel = new SignalTestViewModel(logger, context);

            // The time update can only run while a connected logger is idle and no earlier update
            // is in progress.
            UpdateTimeCommand = new RelayCommand((p) => { UpdateTime(); },
                (p) => { return Logger != null && Logger.IsConnected && !IsUpdatingTime && !Logger.Process.IsProcessing; });

            m_ChannelValues = new ContextCollection<ChannelValueViewModel>(context);

            m_AutoCalCommand = new RelayCommand(new Action<object>(AutoCalExecuted), new Predicate<object>(CanAutoCalExecute));

            // Nine slots are created up front and reused for every update; all of them share the
            // one auto-cal command, which receives the slot's view model as its parameter.
            for (int i = 0; i < 9; i++)
            {
                ChannelValues.Add(new ChannelValueViewModel(context) { AutoCalCommand = m_AutoCalCommand });
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Updates the Loggers time and pauses the local clock 
        /// until the new time is sent.
        /// </summary>
        private void UpdateTime()
        {
            // The work runs on a thread-pool thread so that the blocking SendCommand does not hold
            // up the caller; it relies on Populate having already created the clock timer.
            ThreadPool.QueueUserWorkItem(p =>
            {
                // Both arguments of -1 stop the timer, so a tick cannot move LoggerTime while the
                // new time is being sent.
                m_LoggerClockTimer.Change(-1, -1);
                IsUpdatingTime = true;

                DateAndTime cmd = new DateAndTime("#", "d");
                DateTime now = DateTime.Now;

                // Date and time both come from the same captured instant, so the two parts sent to
                // the logger agree.
                cmd.LoggerDate.Value = now;
                cmd.LoggerTime.Value = now;

                Logger.SendCommand(cmd);

                // The shown clock is set to the sent instant rather than read back from the
                // logger, and then the timer advances it from there.
                LoggerTime = now;

                IsUpdatingTime = false;
                // Restarts the one-second tick, with the first tick one second from now.
                m_LoggerClockTimer.Change(1000, 1000);
            });
        }

        /// <summary>
        /// Every subscription made here is reversed in UnhookEvents; the signal test view model
        /// hooks its own events as well.
        /// </summary>
        public override void HookEvents()
        {
            Logger.SignalTest.IsTestingChanged += new EventHandler(SignalTest_IsTestingChanged);
            Logger.IsImmediateValuesRunningChanged += new EventHandler(Logger_IsImmediateValuesRunningChanged);

            this.Logger.Disconnected += Logger_Disconnected;

            this.RequestingClose += new EventHandler(InstallationTray_RequestingClose);

            this.SignalTestViewModel.HookEvents();
        }

        /// <summary>
        /// A disconnect closes any open auto-cal dialog, since its commands could no longer reach
        /// the logger.
        /// </summary>
        private void Logger_Disconnected(ConnectionChangedEventArgs e)
        {
            if (m_AutoCalDialog != null)
            {
                m_AutoCalDialog.Close();
            }
        }

        /// <summary>
        /// Keeps the property in step when the logger starts or stops the stream by itself; the
        /// setter sees the current running state, so it neither restarts nor stops the stream a
        /// second time.
        /// </summary>
        private void Logger_IsImmediateValuesRunningChanged(object sender, EventArgs e)
        {
            IsReadingCurrentValues = Logger.IsImmediateValuesRunning;
        }

        /// <summary>
        /// Stops the live stream when the tray is closing, so updates no longer arrive for it.
        /// </summary>
        private void InstallationTray_RequestingClose(object sender, EventArgs e)
        {
            IsReadingCurrentValues = false;
        }

        /// <summary>
        /// New delegate instances unsubscribe the handlers added in HookEvents, because delegates
        /// with the same target and method compare equal.
        /// </summary>
        public override void UnhookEvents()
        {
            Logger.SignalTest.IsTestingChanged -= new EventHandler(SignalTest_IsTestingChanged);
            Logger.IsImmediateValuesRunningChanged -= new EventHandler(Logger_IsImmediateValuesRunningChanged);

            this.Logger.Disconnected -= Logger_Disconnected;

            RequestingClose -= new EventHandler(InstallationTray_RequestingClose);

            this.SignalTestViewModel.UnhookEvents();
        }

        /// <summary>
        /// Reads the logger's current state into the tray; it is synchronous and blocks on the
        /// date-and-time read.
        /// </summary>
        public override void Populate()
        {
            m_IsPopulating = true;

            // Read the Logger date and time         
            DateAndTime dateAndTime = new DateAndTime("#", "d");
            // CommandFormat.Read makes the command query the logger and fill LoggerDate and
            // LoggerTime with the values it returns.
            Logger.SendCommand(dateAndTime, CommandFormat.Read);

            DateTime date = dateAndTime.LoggerDate.Value;
            // Only the time-of-day ticks of LoggerTime are added, so a LoggerDate value with no
            // time part and a time of 14:30:05 give that date at 14:30:05.
            LoggerTime = date.AddTicks(dateAndTime.LoggerTime.Value.TimeOfDay.Ticks);

            // The null check keeps repeated Populate calls from creating a second timer; the first
            // tick fires after one second and then once every second.
            if (m_LoggerClockTimer == null)
                m_LoggerClockTimer = new Timer((p) =>
                {
                    LoggerTime = LoggerTime.AddSeconds(1);
                }, null, 1000, 1000);

            // These values come from the logger's last immediate-values command, and live updates
            // replace them later in OnCurrentValuesChanged.
            Voltage = Logger.ImmediateValuesCommand.LoggerBatteryVolts.Value;
                ExternalVoltage = Logger.ImmediateValuesCommand.ExternalBatteryVolts.Value;
                SignalStrength = Logger.ImmediateValuesCommand.SignalStrength.Value;
            
            // Set while m_IsPopulating is true, so the setter only updates the view and sends
            // nothing.
            CommisioningMode = this.Logger.Config.CommisioningMode.CommisioningModeFlag.Value;

            SignalTestViewModel.Populate();

            // Cleared last, after the signal test has populated, so later changes to
            // CommisioningMode are sent to the logger again.
            m_IsPopulating = false;
        }

        /// <summary>
        /// The timer is stopped before it is disposed and then set to null, so a later Populate
        /// would create a fresh one.
        /// </summary>
        protected override void OnDispose()
        {
            if (m_LoggerClockTimer != null)
            {
                // Stops further ticks before disposal.
                m_LoggerClockTimer.Change(-1, -1);
                m_LoggerClockTimer.Dispose();
                m_LoggerClockTimer = null;
            }

            this.SignalTestViewModel.Dispose();

            base.OnDispose();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Finds the configured analogue channel whose index matches the slot and reports whether
        /// its analogue type is internal.
        /// </summary>
        private bool IsChannelInternal(ChannelValueViewModel channelVM)
        {
            if (channelVM == null)
                throw new ArgumentNullException("channelVM");

            AnalogueChannel chan = Logger.Config.AnalogueChannels.First(p => IsAutoCalAvailable(p.Index) && channelVM.Index.Equals(p.Index));

            return chan != null && chan.AnalogueType.IsInternal;
        }
        /// <summary>
        /// Logger Current Value Command Line Received Event Handler for the InstallationManager.
        /// Creates the collection of channel values to display in the UI.
        /// </summary>
        private void OnCurrentValuesChanged(object o, DeltaLogger.ImmediateValuesArgs args)
        {
            // Runs for each immediate-values update and refreshes the battery and signal readings
            // first, then every channel slot.
            Voltage = args.ImmediateValuesCommand.LoggerBatteryVolts.Value;
                ExternalVoltage = args.ImmediateValuesCommand.ExternalBatteryVolts.Value;
            // Signal strength is clamped to at most 1; for example, a reading of 1.3 is shown as
            // 1, while 0.75 is shown unchanged.
            SignalStrength = args.ImmediateValuesCommand.SignalStrength.Value > 1 ? 1 : args.ImmediateValuesCommand.SignalStrength.Value;

            // Digital values come first and analogue values after them, and slot i shows entry i.
            // With 3 digital and 4 analogue values, slots 0–2 are digital, 3–6 analogue, slot 7 is
            // serial if any serial values exist, and slot 8 is cleared. Entries past the ninth are
            // not shown, and serial values only appear when fewer than nine channel values arrive.
            List<ChannelValueBase> chanValues = new List<ChannelValueBase>(args.ImmediateValuesCommand.DigitalValues.Concat<ChannelValueBase>(args.ImmediateValuesCommand.AnalogueValues));
            List<ChannelValueBase> serialValues = new List<ChannelValueBase>(args.ImmediateSerialValuesCommand.SerialValues);
                    
            // Create the view model channel values
            for (int i = 0; i < m_ChannelValues.Count; i++)
            {
                // A new list is built for each slot, so every update replaces the slot's values
                // rather than adding to them.
                List<ChannelValue> values = new List<ChannelValue>();
                ChannelValueViewModel model = m_ChannelValues[i];

                // This branch covers slots that map to a digital or analogue channel value; slots
                // past the end are either the serial slot or cleared.
                if (i < chanValues.Count)
                {
                    ChannelValueBase chanVal = chanValues[i];

                    if (chanVal is DigitalChannelValue)
                    {
                        DigitalChannelValue digitalChanVal = chanVal as DigitalChannelValue;
                        
                        // Setting the Channel Header
                        model.DisplayName = String.Format(Resources.String_DigitalChannel_ChannelHeader, chanVal.ChannelIndex);

                        // setting the channel index
                        model.Index = new ChannelIndex(chanVal.ChannelIndex, ChannelType.Digital, SubChannel.ChannelA, false);

                        // select the matching sub channel a digital event value from the derived values based on the channel index
                        DigitalChannelValue digitalEventA = args.DerivedValuesCommand.DigitalValues.FirstOrDefault(p => p.ChannelIndex == chanVal.ChannelIndex);
                        // The digital channel's config is matched by channel number; its sample
                        // interval, event settings and sensor type decide which extra rows are
                        // added below.
                        DigitalChannel digitalConfig = Logger.Config.DigitalChannels.FirstOrDefault(p=>p.Index.ChannelNumber==chanVal.ChannelIndex);
                        // The update-rate description is set only when sampling is on; the
                        // resource key is built from the interval's original value name.
                        if (digitalConfig.DigitalCommand.SampleInterval.Value != TimeInterval.Off)
                        {
                            model.Description = String.Format(Resources.String_Installation_DigiUpdateRate, EnumLocalisation.ResourceManager.GetString("String_Enum_TimeInterval_" + digitalConfig.DigitalCommand.SampleInterval.OriginalValue.ToString()));
                        }
                        ChannelValue topLevelValue = new ChannelValue();

                        // Setting the value for the top level
                        topLevelValue.Units = (CommonData.DataUnitsType)digitalChanVal.Units;
                        topLevelValue.Value = digitalChanVal.Value;

                        // With a sub channel, the top row is labelled as sub channel A and a sub
                        // channel B row follows; otherwise it gets the plain channel-value label.
                        topLevelValue.DisplayName = digitalChanVal.HasSubChannel ? Resources.String_CurrentValues_SubChannelA : Resources.String_CurrentValues_ChannelValue;

                        values.Add(topLevelValue);
                        
                        // if this is a shared digital and top level 
                        // the add the sub channels value
                        if (digitalChanVal.HasSubChannel)
                        {
                            // add the sub channel B name & value
                            ChannelValue subLevelValueB = new ChannelValue();
                            subLevelValueB.DisplayName = Resources.String_CurrentValues_SubChannelB;
                            subLevelValueB.Value = digitalChanVal.SubChannelValue;
                            subLevelValueB.Units = (CommonData.DataUnitsType)digitalChanVal.SubChannelUnits;
                            values.Add(subLevelValueB);
                        }
                        

                        // Event rows come from the derived values whose channel index matches;
                        // when the derived values have no match, no event or running-time rows are
                        // added.
                        if (digitalEventA != null)
                        {
                            // if valid value 
                            if (digitalEventA.ValueExists)
                            {
                                // if ExtentedEvent is valid
                                if (digitalConfig.ExtendedEventConfigurationA.Enabled.OriginalValue.Value)
                                {
                                    // create flag to state if this channel is for a pump
                                    bool isPump = digitalConfig.EventConfigSubChannelA.EventType.Value == EventDataBlockTypes.Pump;

                                    // add top level
                                    ChannelValue subLevelValueA = new ChannelValue();
                                    // Any event type other than Pump is labelled as a rain gauge.
                                    subLevelValueA.DisplayName = isPump ? EnumLocalisation.String_Enum_EventDataBlockTypes_Pump : EnumLocalisation.String_Enum_EventDataBlockTypes_RainGauge;
                                    subLevelValueA.Value = digitalEventA.Value;
                                    subLevelValueA.Units = (CommonData.DataUnitsType)digitalEventA.Units;

                                    values.Add(subLevelValueA);

                                    // Pump channels get an extra running-time row, labelled for
                                    // sub channel A when the event value has a sub channel.
                                    if (isPump)
                                    {
                                        // add running time
                                        ChannelValue subLevelValueRun = new ChannelValue();
                                        subLevelValueRun.DisplayName = digitalEventA.HasSubChannel ? Resources.String_DigiChanConfig_PumpRunningTimeA : Resources.String_DigiChanConfig_PumpRunningTime;
                                        subLevelValueRun.UseCustomValueString = true;
                                        // Running time is looked up by the slot's channel number
                                        // and sub channel A.
                                        TimeSpan time = args.PumpRunningTime.GetValue(model.Index.ChannelNumber, SubChannel.ChannelA);
                                        // Formatted as whole hours and two-digit minutes; a
                                        // running time of 1 day, 2 hours and 5 minutes has
                                        // TotalHours 26.08, so it shows "26:05".
                                        subLevelValueRun.CustomValueString = String.Format("{0}:{1:00}", (int)time.TotalHours, time.Minutes);
                                        values.Add(subLevelValueRun);
                                    }

                                }
                            }

                            // if there is a sub channel B
                            if (digitalEventA.HasSubChannel)
                            {
                                    // Sub channel B gets its own event row, plus a running-time
                                    // row for pumps, only when its extended event configuration is
                                    // enabled; it reads the sub-channel value and units of the
                                    // same derived event.
                                    if (digitalConfig.ExtendedEventConfigurationB.Enabled.OriginalValue.Value)
                                    {
                                    // create flag to state if this channel is for a pump
                                    bool isPump = digitalConfig.EventConfigSubChannelB.EventType.Value == EventDataBlockTypes.Pump;

                                    ChannelValue subLevelValue = new ChannelValue();
                                    subLevelValue.DisplayName = isPump ? EnumLocalisation.String_Enum_EventDataBlockTypes_Pump : EnumLocalisation.String_Enum_EventDataBlockTypes_RainGauge;
                                    subLevelValue.Value = digitalEventA.SubChannelValue;
                                    subLevelValue.Units = (CommonData.DataUnitsType)digitalEventA.SubChannelUnits;
                                    values.Add(subLevelValue);



                                    if (isPump)
                                    {
                                        // add running time
                                        ChannelValue subLevelValueRun = new ChannelValue();
                                        subLevelValueRun.DisplayName = Resources.String_DigiChanConfig_PumpRunningTimeB;
                                        subLevelValueRun.UseCustomValueString = true;
                                        // Same hours-and-minutes format as sub channel A, using
                                        // the sub channel B entry of the running times.
                                        TimeSpan time = args.PumpRunningTime.GetValue(model.Index.ChannelNumber, SubChannel.B);
                                        subLevelValueRun.CustomValueString = String.Format("{0}:{1:00}", (int)time.TotalHours, time.Minutes);
                                        values.Add(subLevelValueRun);
                                    }
                                }
                            }
                        }

                        // Totaliser rows are added only when extended events are disabled for sub
                        // channel A; the totaliser is matched by its number against the slot's
                        // channel number.
                        if (digitalConfig.ExtendedEventConfigurationA.Enabled.Value == false)
                        {
                            Totaliser total = args.Totalisers.FirstOrDefault(p => p.Number == model.Index.ChannelNumber);

                            if (total != null)
                            {
                                // A second totaliser row for B is added only when the channel has
                                // a sub channel and its sensor type is set to multiple events;
                                // otherwise one unlabelled-by-sub-channel row is shown.
                                bool useSubA = digitalChanVal.HasSubChannel && digitalConfig.DigitalCommand.SensorType.DigitalEvents == DigitalEventType.MultipleEvents;

                                ChannelValue totaliser = new ChannelValue();
                                totaliser.DisplayName = useSubA ? Resources.String_DigitalChanConfig_TotaliserCalibrationFactorA : Resources.String_DigitalChanConfig_TotaliserCalibrationFactor;

                                // The shown total is the whole part plus the fractional part; for
                                // example, 120 and 0.25 give 120.25.
                                totaliser.Value = total.CurrentValueA.Value + Convert.ToDouble(total.FractionalA.Value);
                                totaliser.Units = total.VolumeUnitsA.Value.Unit;

                                values.Add(totaliser);

                                if (useSubA)
                                {
                                    totaliser = new ChannelValue();
                                    totaliser.DisplayName = Resources.String_DigitalChanConfig_TotaliserCalibrationFactorB;
                                    totaliser.Value = total.CurrentValueB.Value + total.FractionalB.Value;
                                    totaliser.Units = total.VolumeUnitsB.Value.Unit;

                                    values.Add(totaliser);
                                }
                            }
                        }
                    }
                    else
                    {
                        ChannelValue topLevelValue = new ChannelValue();

                        // Setting the Units and Value
                        topLevelValue.Units = (CommonData.DataUnitsType)chanVal.Units;
                        // The analogue units are also kept on the slot so that the auto-cal offset
                        // can be shown in the same units.
                        model.AutoCalUnits = (CommonData.DataUnitsType)chanVal.Units;
                        topLevelValue.Value = chanVal.Value;

                        topLevelValue.DisplayName = Resources.String_CurrentValues_ChannelValue;


                        values.Add(topLevelValue);

                        // Every derived analogue value with the same channel index adds a derived
                        // flow row under the raw reading.
                        foreach (AnalogueChannelValue derivedValue in args.DerivedValuesCommand.AnalogueValues)
                        {
                            if (derivedValue.ChannelIndex == chanVal.ChannelIndex)
                            {
                                ChannelValue derivedRate = new ChannelValue();

                                derivedRate.DisplayName = "Derived Flow Value";
                                derivedRate.Value = derivedValue.Value;
                                derivedRate.Units = (CommonData.DataUnitsType)derivedValue.Units;

                                values.Add(derivedRate);
                            }
                        }

                        // Setting the channel index
                        model.Index = new ChannelIndex(chanVal.ChannelIndex, ChannelType.Analogue, SubChannel.ChannelA, false);

                        // Setting the Channel Header & Display Name
                        model.DisplayName = String.Format(Resources.String_AnalogChannel_ChannelHeader, chanVal.ChannelIndex);
                    }

                    // Auto-cal is offered only for slots whose index matches a configured analogue
                    // channel; digital slots therefore never get it.
                    model.CanAutoCal = IsAutoCalAvailable(model.Index);

                    // Each branch above adds at least the top-level row, so the slot's values are
                    // replaced on every update.
                    if (values.Count > 0)
                    {
                        model.Values = values;
                    }                
                }
                else if (i == chanValues.Count && serialValues.Count > 0)
                {
                    // The slot just after the last channel value shows all serial values together
                    // under one header.
                    model.DisplayName = "Serial";

                    List<ChannelValue> serialLog = new List<ChannelValue>();

                    for (int j = 0; j < serialValues.Count; j++)
                    {
                        ChannelValueBase serialChanBase = serialValues[j];
                        if (serialChanBase is SerialChannelValue)
                        {
                            SerialChannelValue serialChanVal = serialChanBase as SerialChannelValue;

                            string name = "";
                            
                            // Serial channel indices 1 to 4 map to fixed row labels; any other
                            // index gives a row with an empty label.
                            switch (serialChanVal.ChannelIndex)
                            {
                                case 1:
                                    name = "Velocity";
                                    break;
                                case 2:
                                    name = "Temperature";
                                    break;
                                case 3:
                                    name = "Depth";
                                    break;
                                case 4:
                                    name = "Derived Flow";
                                    break;
                                default:
                                    break;
                            }

                            ChannelValue topLevelValue = new ChannelValue();

                            // Setting the Units and Value
                            topLevelValue.Units = (CommonData.DataUnitsType)serialChanVal.Units;
                            topLevelValue.Value = serialChanVal.Value;

                            topLevelValue.DisplayName = name;


                            serialLog.Add(topLevelValue);
                        }
                    }

                    // A serial slot with no usable serial entries is cleared with an empty array
                    // rather than keeping its previous rows.
                    if (serialLog.Count > 0)
                    {
                        model.Values = serialLog;
                    }
                    else
                    {
                        model.Values = new ChannelValue[0];
                    }
                }
                else
                {
                    // Slots beyond the channel values and the serial slot are cleared, so rows
                    // left over from an earlier update with more channels disappear.
                    model.Values = new ChannelValue[0];
                }
            }

            // Lets the view hide the values panel when the update carried no channel or serial
            // data at all.
            HasChannelValues = chanValues.Count > 0 || serialValues.Count > 0;
        }

        /// <summary>
        /// Scans the whole config channel list each call, returning true on the first channel with
        /// an equal index that is analogue and false when none matches.
        /// </summary>
        private bool IsAutoCalAvailable(ChannelIndex channel)
        {
            foreach (Channel chan in Logger.Config.Channels)
            {
                if (chan.Index.Equals(channel) && chan is AnalogueChannel)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Runs as a two-step action on a thread-pool thread: the first call for a slot only
        /// reveals its auto-zero options, and a call while they are shown performs the calibration.
        /// </summary>
        private void AutoCalExecuted(object state)
        {
            // The command parameter is the slot's ChannelValueViewModel; any other parameter type
            // makes the call do nothing.
            ThreadPool.QueueUserWorkItem(s =>
                {
                    if (state is ChannelValueViewModel)
                {
                    ChannelValueViewModel chanVM = state as ChannelValueViewModel;

                    AnalogueChannel chan = Logger.Config.AnalogueChannels.First(p => IsAutoCalAvailable(p.Index) && chanVM.Index.Equals(p.Index));

                    if (chan != null)
                    {
                        // With the options already shown, they are hidden and then the calibration
                        // commands are sent to the logger in order.
                        if (chanVM.ShowAutoZeroOptions == true)
                        {
                            chanVM.ShowAutoZeroOptions = false;

                            // SEND AUTO CAL COMMAND
                            AutoCal autocal = new AutoCal(chan.Index.ChannelNumber);

                            // The auto-cal command is sent first, then the user offset is written
                            // to the channel configuration.
                            Logger.SendCommand(autocal);

                            // UPDATE USER OFFSET
                            AnalogueChannelConfiguration channelConfiguration = new AnalogueChannelConfiguration(chan.Index.ChannelNumber, "#", "d");
                            // AcceptChanges runs before the offset is assigned, so the new
                            // UserOffset is the value set after that call.
                            channelConfiguration.AcceptChanges();
                            channelConfiguration.UserOffset.Value = chanVM.AutoCalOffset;

                            // CommandFormat.Channel sends the configuration for the one channel
                            // number given to its constructor.
                            Logger.SendCommand(channelConfiguration, CommandFormat.Channel);

                            // Copies the new offset into every analogue channel view model in the
                            // channels config tray with the same index, so the config screen shows
                            // the value just sent.
                            foreach (AnalogueChannelViewModel analogChanVM in from p in m_ViewModel.ChannelsConfigTray.ChannelModules.OfType<AnalogueChannelViewModel>()
                                                                               where p.Channel.Index == chan.Index
                                                                               select p)
                            {
                                analogChanVM.CustomOffset = Convert.ToDecimal(chanVM.AutoCalOffset);
                            }
                        }
                        else // if ShowAutoZeroValues is false
                        {
                            // CAL REQUIRED
                            chanVM.ShowAutoZeroOptions = true;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Auto-cal is disabled while the logger's process is busy with another command.
        /// </summary>
        private bool CanAutoCalExecute(object state)
        {
            return !Logger.Process.IsProcessing;
        }

        /// <summary>
        /// The send runs on a thread-pool thread so the property setter returns at once.
        /// </summary>
        private void SetCommisioningModeAsync(bool? state)
        {
            ThreadPool.QueueUserWorkItem(a => SetCommisioningMode(state));
        }

        /// <summary>
        /// Writes the requested flag into the logger's config and sends the commissioning-mode
        /// command, with UpdatingCommisioningMode true for the length of the send; it returns
        /// whether the send succeeded.
        /// </summary>
        private bool SetCommisioningMode(bool? state)
        {
            UpdatingCommisioningMode = true;

            this.Logger.Config.CommisioningMode.CommisioningModeFlag.Value = state;

            bool result = this.Logger.SendCommand(this.Logger.Config.CommisioningMode);

            UpdatingCommisioningMode = false;

            return result;
        }

        /// <summary>
        /// While a signal test runs, live reading is paused and the values panel is hidden, and the
        /// earlier reading state is restored when the test ends.
        /// </summary>
        private void SignalTest_IsTestingChanged(object sender, EventArgs e)
        {
            if (Logger.SignalTest.IsTesting)
            {
                // The current state is stored before reading is turned off, so that the end of the
                // test puts back what the user had.
                m_PreferReadValues = IsReadingCurrentValues;
                IsReadingCurrentValues = false;
                HasChannelValues = false;
            }
            else
            {
                // Waits half a second on the thread raising the event before restarting live
                // reading.
                Thread.Sleep(500);
                IsReadingCurrentValues = m_PreferReadValues;
            }
        }
        #endregion
    }
}
