/*
 * Edits the configuration of one extended-event digital channel by binding UI properties to the
 * fields of a ConfigureEventChannel command and to the pump running-time settings in the logger's
 * config. Populate copies the command's values into the properties while IsPopulating is set.
 * During that time the sensor type, logging interval and pump running-time setters do not write
 * back, and the interval, combine and units events are not raised. After Populate, setters and the
 * handlers for the units views push each change into the command. The calibration factor is shown
 * in the selected units and converted before it is stored, and ReverseCalibration undoes that
 * conversion when loading.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Valmebex.Logger.DeltaSeries.Additions;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.MVVM;
using DalleRex.CommonData;
using System.Collections.Generic;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class ExtendedEventLoggingViewModel :
        ViewModelBase,
        IConfigModule,
        System.ComponentModel.IDataErrorInfo,
        IDisposable
    {
        #region Members

        /// <summary>
        /// Raised by the LoggingInterval setter only outside Populate, including when Populate ends
        /// by defaulting an unset interval to Interval15.
        /// </summary>
        public event EventHandler LoggingIntervalChanged;

        /// <summary>
        /// Raised by every IsEnabled assignment, including the one made inside Populate.
        /// </summary>
        public event EventHandler EnabledChanged;

        public event EventHandler CombineChanged;

        /// <summary>
        /// Raised from OnSelectedUnitChanged after the new logging units and calibration reach the
        /// command; never raised during Populate.
        /// </summary>
        public event EventHandler UnitsChanged;

        private DigitalChannel m_Channel;

        /// <summary>
        /// Backs most properties; it is set in the constructor and must be non-null before any
        /// setter that writes through runs.
        /// </summary>
        private ConfigureEventChannel m_EventCommand;

        private bool m_IsEnabled;

        private ExtendedEventSensorType m_SensorType;

        private bool m_SendRemoteMessages;

        private TimeInterval m_LoggingInterval;

        private decimal m_CalibrationFactor;

        private RateLoggingEnum m_RateOfLogging;

        private byte m_SensorIndex;

        private MessageTypeCode m_SMSMessageType;

        private DataUnitsEnum m_PerEventUnit;

        /// <summary>
        /// Set for the whole of Populate; setters and handlers that check it skip writing to the
        /// command or logger, so loaded values are not echoed back.
        /// </summary>
        private bool m_IsPopulating;

        private UnitsViewModel m_UnitsView;

        private UnitsViewModel m_HeightUnits;

        private CalibrationUnitsViewModel m_CalibrationUnitsView;

        private IEnumerable<TimeInterval> m_AvailableLoggingIntervals;

        /// <summary>
        /// Together with the channel number, selects which pair of pump running-time fields in the
        /// logger config this model reads and writes; set it before Populate.
        /// </summary>
        private SubChannel m_subChannel;

        private int m_PumpRunningTimeMinutes;

        private int m_PumpRunningTimeHours;

        private RelayCommand m_EditPumpFlowRatesCommand;

        private bool m_CombinePumpFlows;

        private bool m_IsPump;

        private DeltaLogger m_Logger;

        private String m_SelectedUnitsShortDesc;

        public SubChannel SubChannel
        {
            get { return m_subChannel;}
            set { m_subChannel = value;}
        }

        /// <summary>
        /// Outside Populate, each change writes hours and minutes to the logger together. Minutes
        /// are clamped to 0–255 to fit a byte and hours to zero or more, so 300 minutes with -2
        /// hours stores 0 hours and 255 minutes while this property keeps 300.
        /// </summary>
        public int PumpRunningTimeMinutes
        {
            get
            {
                return m_PumpRunningTimeMinutes;
            }
            set
            {
                m_PumpRunningTimeMinutes = value;
                if (!IsPopulating)
                {
                    SetPumpRunningTime(Convert.ToUInt32(Math.Max(PumpRunningTimeHours, 0)), Convert.ToByte(Math.Min(Math.Max(value, 0), Byte.MaxValue)));
                }
                OnPropertyChanged(() => this.PumpRunningTimeMinutes);
            }
        }   

        /// <summary>
        /// Sends the pair the same way, combining the new hours with the current minutes clamped to
        /// 0–255.
        /// </summary>
        public int PumpRunningTimeHours
        {
            get
            {
                return m_PumpRunningTimeHours;
            }
            set
            {
                m_PumpRunningTimeHours = value;
                if (!IsPopulating)
                {
                    SetPumpRunningTime(Convert.ToUInt32(Math.Max(value, 0)), Convert.ToByte(Math.Min(Math.Max(PumpRunningTimeMinutes, 0), Byte.MaxValue)));
                }
                OnPropertyChanged(() => this.PumpRunningTimeHours);
            }
        }   

        public RelayCommand EditPumpFlowRatesCommand
        {
            get {
                return m_EditPumpFlowRatesCommand;
            }
            set {
                m_EditPumpFlowRatesCommand = value;
                OnPropertyChanged(() => this.EditPumpFlowRatesCommand);
            }
        }

        /// <summary>
        /// SyncPumpOptions runs even during Populate, so the command's sensor type is re-derived
        /// from IsPump and this flag on every assignment.
        /// </summary>
        public bool CombinePumpFlows
        {
            get { return m_CombinePumpFlows;}
            set 
            {
                m_CombinePumpFlows = value;
                SyncPumpOptions();
                if ((!m_IsPopulating) && (CombineChanged != null)) { CombineChanged(this, EventArgs.Empty);}
                OnPropertyChanged(() => this.CombinePumpFlows);
            }
        }

        /// <summary>
        /// Refreshes the data types first because m_UnitsView_FilterDataTypes accepts Pump or Other
        /// depending on this flag, then re-derives the command's sensor type.
        /// </summary>
        public bool IsPump
        {
            get { return m_IsPump;}
            set
            {
                m_IsPump = value;
                m_UnitsView.RefreshDataTypes();
                SyncPumpOptions();
                OnPropertyChanged(() => this.IsPump);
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
                OnPropertyChanged(() => this.Logger);
            }
        }

        public IEnumerable<TimeInterval> AvailableLoggingIntervals
        {
            get
            {
                return m_AvailableLoggingIntervals;
            }
            private set
            {
                m_AvailableLoggingIntervals = value;
                OnPropertyChanged(() => this.AvailableLoggingIntervals);
            }
        }

        public CalibrationUnitsViewModel CalibrationUnitsView
        {
            get
            {
                return m_CalibrationUnitsView;
            }
            set
            {
                m_CalibrationUnitsView = value;
                OnPropertyChanged(() => this.CalibrationUnitsView);
            }
        }

        public String SelectedUnitsShortDesc
        {
            get
            {
                return m_SelectedUnitsShortDesc;
            }
            set
            {
                m_SelectedUnitsShortDesc = value;
                OnPropertyChanged(() => this.SelectedUnitsShortDesc);
            }
        }

        public UnitsViewModel UnitsView
        {
            get
            {
                return m_UnitsView;
            }
            set
            {
                m_UnitsView = value;
                OnPropertyChanged(() => this.UnitsView);
            }
        }

        public UnitsViewModel HeightUnits
        {
            get
            {
                return m_HeightUnits;
            }
            set
            {
                m_HeightUnits = value;
                OnPropertyChanged(() => this.HeightUnits);
            }
        }
           
        public bool IsPopulating
        {
            get
            {
                return m_IsPopulating;
            }
            private set
            {
                m_IsPopulating = value;
                OnPropertyChanged(() => IsPopulating);
            }
        }

        /// <summary>
        /// This setter, like those for SMSMessageType, SensorIndex, RateOfLogging,
        /// SendRemoteMessages and IsEnabled, writes straight into the command without checking
        /// IsPopulating.
        /// </summary>
        public DataUnitsEnum PerEventUnit
        {
            get
            {
                return m_PerEventUnit;
            }
            set
            {
                m_PerEventUnit = value;
                m_EventCommand.PerEventUnits.Value = value;
                OnPropertyChanged(() => PerEventUnit);
            }
        }

        public MessageTypeCode SMSMessageType
        {
            get
            {
                return m_SMSMessageType;
            }
            set
            {
                m_SMSMessageType = value;
                m_EventCommand.SMSMessageType.Value = value;
                OnPropertyChanged(() => SMSMessageType);
            }
        }

        public byte SensorIndex
        {
            get
            {
                return m_SensorIndex;
            }
            set
            {
                m_SensorIndex = value;
                m_EventCommand.SensorIndex.Value = value;
                OnPropertyChanged(() => SensorIndex);
            }
        }

        public RateLoggingEnum RateOfLogging
        {
            get
            {
                return m_RateOfLogging;
            }
            set
            {
                m_RateOfLogging  = value;
                m_EventCommand.RateLoggingEnumerator.RateOfLogging = value;
                OnPropertyChanged(() => this.RateOfLogging);
            }
        }

        /// <summary>
        /// Holds the factor in the units the user sees; every assignment, including the one from
        /// ReverseCalibration during Populate, pushes the converted value into the command through
        /// ApplyCalibration.
        /// </summary>
        public decimal CalibrationFactor
        {
            get
            {
                return m_CalibrationFactor;
            }
            set
            {
                m_CalibrationFactor = value;
                ApplyCalibration();
                OnPropertyChanged(() => this.CalibrationFactor);
            }
        }

        /// <summary>
        /// The field keeps the chosen interval while the command receives whatever GetIntervals
        /// returns in ApplyIntervals, so the two can differ.
        /// </summary>
        public TimeInterval LoggingInterval
        {
            get { return m_LoggingInterval; }
            set
            {
                m_LoggingInterval = value;
                if (!IsPopulating)
                {
                    ApplyIntervals(m_LoggingInterval);

                    if (LoggingIntervalChanged != null) { LoggingIntervalChanged(this, EventArgs.Empty); }
                }
                OnPropertyChanged(() => this.LoggingInterval);
             }
        }

     
        public bool SendRemoteMessages
        {
            get { return m_SendRemoteMessages; }
            set 
            {
                m_SendRemoteMessages = value;
                m_EventCommand.MessagingEnabledFlag.Value = value;
                OnPropertyChanged(() => this.SendRemoteMessages);
            }
        }

        /// <summary>
        /// Not written to the command during Populate; when IsPump is true, SyncPumpOptions stores
        /// a pump variant in the command instead of this value.
        /// </summary>
        public ExtendedEventSensorType SensorType
        {
            get
            {
                return m_SensorType;
            }
            set
            {
                m_SensorType = value;
                if (!IsPopulating)
                {
                    m_EventCommand.SensorType.Value = value;
                }
                OnPropertyChanged(() => this.SensorType);
            }
        }

        public bool IsEnabled
        {
            get { return m_IsEnabled; }
            set
            {
               m_IsEnabled = value;
               m_EventCommand.Enabled.Value = value;
               if (EnabledChanged != null) {EnabledChanged(this, EventArgs.Empty);}
               OnPropertyChanged(() => this.IsEnabled);
            }
        }

        #endregion

        #region Constructor and Destructor

        public ExtendedEventLoggingViewModel(DeltaLogger logger, DigitalChannel channel, ConfigureEventChannel eventCommand)
        {
            m_Logger = logger;
            m_Channel = channel;
            m_EventCommand = eventCommand;

            // The list comes from the logger and is assigned only here.
            AvailableLoggingIntervals = logger.DigitalLogIntervals;

            m_UnitsView = new UnitsViewModel();
            m_UnitsView.SelectedDataType = DalleRex.CommonData.LoggingFunctionEnum.Other;
            // Filters are attached before the first refresh so the initial lists already obey
            // them; the selection-change handlers come after, so the selections made during
            // construction do not reach the command.
            m_UnitsView.FilterDataTypes += new EventHandler<FilterEventArgs<LoggingFunctionEnum>>(m_UnitsView_FilterDataTypes);
            m_UnitsView.FilterUnits += new EventHandler<FilterEventArgs<DataUnitsEnum>>(m_UnitsView_FilterUnits);
            m_UnitsView.RefreshDataTypes();
            m_UnitsView.RefreshUnits();
            m_UnitsView.SelectedDataTypeChanged += new EventHandler(m_UnitsView_SelectedDataTypeChanged);
            m_UnitsView.SelectedUnitChanged += new EventHandler(m_UnitsView_SelectedUnitChanged);

            m_HeightUnits = new UnitsViewModel();
            m_HeightUnits.SelectedDataType = LoggingFunctionEnum.WaterLevel;
            m_HeightUnits.FilterUnits += new EventHandler<FilterEventArgs<DataUnitsEnum>>(m_HeightUnits_FilterUnits);
            m_HeightUnits.SelectedUnits = DataUnitsEnum.Meters;

            m_CalibrationUnitsView = new CalibrationUnitsViewModel();
            m_CalibrationUnitsView.Refresh();
            m_CalibrationUnitsView.UnitChanged += new EventHandler(m_CalibrationUnitsView_UnitChanged);
        }

        #endregion

        public void HookEvents()
        {
        }

        public void UnhookEvents()
        {
        }

        /// <summary>
        /// Order matters here. CombinePumpFlows is set before IsPump, so its SyncPumpOptions call
        /// sees the previous IsPump, and the IsPump assignment then settles the command's sensor
        /// type. If the command's logging or per-event unit is not among the offered choices, the
        /// command is overwritten with the current selection.
        /// </summary>
        public void Populate()
        {
            IsPopulating = true;

            IsEnabled = m_EventCommand.Enabled.Value.Value;
            SensorType = m_EventCommand.SensorType.Value;
            LoggingInterval = m_EventCommand.LoggingInterval.Value;
            SendRemoteMessages = m_EventCommand.MessagingEnabledFlag.Value.Value;

            if (m_EventCommand.SensorType.Value == ExtendedEventSensorType.Pump_Combined)
            {
                CombinePumpFlows = true;
            }
            else
            {
                CombinePumpFlows = false;
            }

            if (m_EventCommand.DataType.Value == LoggingFunctionEnum.Pump)
            {
                IsPump = true;
            }
            else
            {
                IsPump = false;
            }

            // Aligns the calibration choices with the data type left after the IsPump refresh,
            // before the per-event unit is looked up among them.
            m_CalibrationUnitsView.DataType = m_UnitsView.SelectedDataType;

            if (m_UnitsView.Units.Contains(m_EventCommand.LoggingUnits.Value))
            {
                m_UnitsView.SelectedUnits = m_EventCommand.LoggingUnits.Value;
            }
            else
            {
                m_EventCommand.LoggingUnits.Value = UnitsView.SelectedUnits;
            }

            // Matches on DataUnit, and First takes the earliest entry if several share it; the
            // else branch dereferences SelectedCalibrationUnit, so a selection must exist.
            if (m_CalibrationUnitsView.Selection.Select(p => p.DataUnit).Contains(m_EventCommand.PerEventUnits.Value))
            {
                m_CalibrationUnitsView.SelectedCalibrationUnit =
                    m_CalibrationUnitsView.Selection.First(p => p.DataUnit == m_EventCommand.PerEventUnits.Value);
            }
            else
            {
                m_EventCommand.PerEventUnits.Value = m_CalibrationUnitsView.SelectedCalibrationUnit.DataUnit;
            }

            // Must follow unit selection because the inverse conversion uses
            // UnitsView.SelectedUnits.
            ReverseCalibration();

            //Report Pump Running Time
            ReadPumpRunningTimeFromLogger();

            // Cleared before the default is applied, so assigning Interval15 goes through
            // ApplyIntervals, writes the command and raises LoggingIntervalChanged.
            IsPopulating = false;

            if (LoggingInterval == TimeInterval.None)
            {
                LoggingInterval = TimeInterval.Interval15;
            }
        }

        /// <summary>
        /// The min/max sample interval and the logging interval both receive the logging interval
        /// that GetIntervals picks for this logger, and the SMS data interval comes from the same
        /// result.
        /// </summary>
        private void ApplyIntervals(TimeInterval loggingInterval)
        {
            var intervals = DigitalChannelViewModel.GetIntervals(this.Logger, loggingInterval);
            m_EventCommand.MinMaxSampleInterval.Value = intervals.LoggingInterval;
            m_EventCommand.SMSDataInterval.Value = intervals.SMSDataInterval;
            m_EventCommand.LoggingInterval.Value = intervals.LoggingInterval;
        }

        /// <summary>
        /// Does nothing until a calibration unit is selected. Otherwise it converts the displayed
        /// factor using the current logging units, stores it as a float, and copies the calibration
        /// unit's rate of logging into the command without updating the RateOfLogging property.
        /// </summary>
        private void ApplyCalibration()
        {
            if (CalibrationUnitsView.SelectedCalibrationUnit != null)
            {
                m_EventCommand.CalibrationFactor.Value = Convert.ToSingle(CalibrationUnitsView.Convert(CalibrationFactor, UnitsView.SelectedUnits));
                m_EventCommand.RateLoggingEnumerator.RateOfLogging = CalibrationUnitsView.SelectedCalibrationUnit.RateOfLogging;
            }
        }

        /// <summary>
        /// Inverse of the conversion in ApplyCalibration; assigning the property runs
        /// ApplyCalibration again, so the command receives the value converted back.
        /// </summary>
        private void ReverseCalibration()
        {
            CalibrationFactor = CalibrationUnitsView.Inverse(Convert.ToDecimal(m_EventCommand.CalibrationFactor.Value), UnitsView.SelectedUnits);
        }

        /// <summary>
        /// For pumps, the sensor type follows CombinePumpFlows: true gives Pump_Combined and false
        /// gives Pump_Independent. Otherwise the SensorType property is copied in.
        /// </summary>
        private void SyncPumpOptions()
        {
            if (IsPump)
            {
                m_EventCommand.SensorType.Value = CombinePumpFlows ? ExtendedEventSensorType.Pump_Combined : ExtendedEventSensorType.Pump_Independent;
            }
            else
            {
                m_EventCommand.SensorType.Value = SensorType;
            }
        }

        #region Private Events

        private void m_UnitsView_SelectedUnitChanged(object sender, EventArgs e)
        {
            OnSelectedUnitChanged();
        }

        private void m_UnitsView_SelectedDataTypeChanged(object sender, EventArgs e)
        {
            OnSelectedDataTypeChanged();
        }

        private void m_CalibrationUnitsView_UnitChanged(object sender, EventArgs e)
        {
            OnCalibrationUnitChanged();
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Re-applies calibration because the stored factor is converted using the logging units;
        /// in this class the short description is updated only here.
        /// </summary>
        private void OnSelectedUnitChanged()
        {
            if (!IsPopulating)
            {
                m_EventCommand.LoggingUnits.Value = UnitsView.SelectedUnits;
                ApplyCalibration();
                SelectedUnitsShortDesc = DataUnitsType.GetDescription(m_UnitsView.SelectedUnits, true);
                if (UnitsChanged != null) { UnitsChanged(this, EventArgs.Empty); }
            }
        }

        /// <summary>
        /// The data type goes to the command only outside Populate, but the calibration choices
        /// always follow it.
        /// </summary>
        private void OnSelectedDataTypeChanged()
        {
            if (!IsPopulating)
            {
                m_EventCommand.DataType.Value = UnitsView.SelectedDataType;
            }
            CalibrationUnitsView.DataType = UnitsView.SelectedDataType;
        }

        /// <summary>
        /// Applies calibration first so the converted factor and rate use the newly selected unit,
        /// then records its DataUnit as the per-event unit.
        /// </summary>
        private void OnCalibrationUnitChanged()
        {
            if (!m_IsPopulating)
            {
                if (m_CalibrationUnitsView.SelectedCalibrationUnit != null)
                {
                    ApplyCalibration();

                    m_EventCommand.PerEventUnits.Value = m_CalibrationUnitsView.SelectedCalibrationUnit.DataUnit;
                }
            }
        }

        /// <summary>
        /// Maps channel 1 or 2 and sub-channel A or B to one of four field pairs; any other
        /// combination leaves the properties unchanged. Called while IsPopulating is set, so the
        /// setters do not write back.
        /// </summary>
        private void ReadPumpRunningTimeFromLogger()
        {
            if ((m_Channel.Index.ChannelNumber == 1) && (m_subChannel == SubChannel.A))
            {
                PumpRunningTimeHours   = (int) this.Logger.Config.PumpRunningTime.D1a_Hours.Value;
                PumpRunningTimeMinutes = this.Logger.Config.PumpRunningTime.D1a_Minutes.Value;
            }
            else if ((m_Channel.Index.ChannelNumber == 1) && (m_subChannel == SubChannel.B))
            {
                PumpRunningTimeHours   = (int) this.Logger.Config.PumpRunningTime.D1b_Hours.Value;
                PumpRunningTimeMinutes = this.Logger.Config.PumpRunningTime.D1b_Minutes.Value;
            }
            else if ((m_Channel.Index.ChannelNumber == 2) && (m_subChannel == SubChannel.A))
            {
                PumpRunningTimeHours   = (int) this.Logger.Config.PumpRunningTime.D2a_Hours.Value;
                PumpRunningTimeMinutes = this.Logger.Config.PumpRunningTime.D2a_Minutes.Value;
            }
            else if ((m_Channel.Index.ChannelNumber == 2) && (m_subChannel == SubChannel.B))
            {
                PumpRunningTimeHours   = (int) this.Logger.Config.PumpRunningTime.D2b_Hours.Value;
                PumpRunningTimeMinutes = this.Logger.Config.PumpRunningTime.D2b_Minutes.Value;
            }
        }

        /// <summary>
        /// Uses the same mapping as ReadPumpRunningTimeFromLogger; any other channel combination
        /// writes nothing.
        /// </summary>
        private void SetPumpRunningTime(uint hours, byte minutes)
        {

            if ((m_Channel.Index.ChannelNumber == 1) && (m_subChannel == SubChannel.A))
            {
                this.Logger.Config.PumpRunningTime.D1a_Hours.Value   = hours; 
                this.Logger.Config.PumpRunningTime.D1a_Minutes.Value = minutes; 
            }
            else if ((m_Channel.Index.ChannelNumber == 1) && (m_subChannel == SubChannel.B))
            {
                this.Logger.Config.PumpRunningTime.D1b_Hours.Value   = hours; 
                this.Logger.Config.PumpRunningTime.D1b_Minutes.Value = minutes; 
            }
            else if ((m_Channel.Index.ChannelNumber == 2) && (m_subChannel == SubChannel.A))
            {
                this.Logger.Config.PumpRunningTime.D2a_Hours.Value   = hours;  
                this.Logger.Config.PumpRunningTime.D2a_Minutes.Value = minutes; 
            }
            else if ((m_Channel.Index.ChannelNumber == 2) && (m_subChannel == SubChannel.B))
            {
                this.Logger.Config.PumpRunningTime.D2b_Hours.Value   = hours; 
                this.Logger.Config.PumpRunningTime.D2b_Minutes.Value = minutes; 
            }
        }

        private void m_UnitsView_FilterUnits(object sender, FilterEventArgs<DataUnitsEnum> e)
        {
        }

        /// <summary>
        /// Accepts exactly one data type, Pump when IsPump is set and Other otherwise.
        /// </summary>
        private void m_UnitsView_FilterDataTypes(object sender, FilterEventArgs<LoggingFunctionEnum> e)
        {
            e.Accepted = e.Item == (IsPump ? LoggingFunctionEnum.Pump : LoggingFunctionEnum.Other);
        }

        /// <summary>
        /// Offers metres only, matching the Meters selection made in the constructor.
        /// </summary>
        private void m_HeightUnits_FilterUnits(object sender, FilterEventArgs<DataUnitsEnum> e)
        {
            e.Accepted = false;

            if (e.Item == DataUnitsEnum.Meters)
            {
                e.Accepted = true;
            }
        }

        #endregion
    }
}
