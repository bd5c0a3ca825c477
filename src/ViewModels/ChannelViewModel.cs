using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Valmebex.Logger.DeltaSeries;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;
using DalleRex.CommonData;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// The lifecycle is construct, then Init, then Populate. After Populate, edits are written to
    /// Channel.Configuration.
    /// </summary>
    public abstract class ChannelViewModel : ViewModelBase, IConfigModule, IDataErrorInfo
    {
        protected bool HasPopulated = false;

        /// <summary>
        /// Starts true, so model writes guarded by IsPopulating stay off until the first Populate
        /// completes.
        /// </summary>
        private bool _IsPopulating = true;
        private ChannelViewModel _SecondaryLoggingChannel;

        public ChannelViewModel SecondaryLoggingChannel
        {
            get { return _SecondaryLoggingChannel; }
            set
            {
                _SecondaryLoggingChannel = value;
                OnPropertyChanged("SecondaryLoggingChannel");
            }
        }

        private string m_CustomName = string.Empty;

        private Channel _Channel;
        private bool _IsEnabled;
        private TimeInterval _SelectedDataInterval;
        protected bool _SendDataReports;
        private string _AlarmTitle = Resources.String_AlarmConfiguration_Title;
        private ContextCollection<TimeInterval> _AvailableTimeIntervals;
        private bool _DisplayAlarmA;
        private bool _DisplayAlarmB;
        private DeltaLogger _Logger;

        private bool m_IsInitialising = true;

        private bool _PreferredSecondaryLoggingStatus;
        private IContext _Context;

        public bool IsInitialising
        {
            get { return m_IsInitialising; }
            set
            {
                m_IsInitialising = value;
                OnPropertyChanged(() => this.IsInitialising);
            }
        }

        public string AlarmTitle
        {
            get { return _AlarmTitle; }
            set { _AlarmTitle = value; OnPropertyChanged("AlarmTitle"); }
        }
        
        /// <summary>
        /// Determines if the CustomName Textbox should be displayed for the current channel. Extending classes can set this to true when needed.
        /// </summary>
        public bool DisplayCustomName
        {
            get { return m_DisplayCustomName; }
            set
            {
                m_DisplayCustomName = value;
                OnPropertyChanged(() => this.DisplayCustomName);
            }
        }
        private bool m_DisplayCustomName;

        /// <summary>
        /// Represents the custom name of the channel.
        /// </summary>
        public string CustomName
        {
            get { return m_CustomName; }
            set
            {
                m_CustomName = value;

                // When we are populating, we shouldn't update the model.
                if (!this._IsPopulating)
                {
                    // CustomName goes to the model only outside population.
                    this._Channel.CustomName = this.m_CustomName;
                }

                OnPropertyChanged("CustomName");
            }
        }

        /// <summary>
        /// Gets or sets the view model for the data type and units selection.
        /// </summary>
        public UnitsViewModel UnitsView
        {
            get { return m_UnitsView; }
            set
            {
                m_UnitsView = value;
                OnPropertyChanged(() => this.UnitsView);
            }
        }

        private UnitsViewModel m_UnitsView;

        /// <summary>
        /// Gets the context associated with this view model.
        /// </summary>
        public IContext Context
        {
            get { return _Context; }
        }

        /// <summary>
        /// Gets or sets a flag indicating if the model is being populated.
        /// </summary>
        public bool IsPopulating
        {
            get { return _IsPopulating; }
            private set
            {
                _IsPopulating = value;
                OnPropertyChanged("IsPopulating");
            }
        }

        /// <summary>
        /// Gets or sets the delta logger.
        /// </summary>
        public DeltaLogger Logger
        {
            get { return _Logger; }
            set
            {
                _Logger = value;
                OnPropertyChanged("Logger");
            }
        }

        /// <summary>
        /// Gets or sets if the Alarm B UI should be displayed.
        /// </summary>
        public bool DisplayAlarmB
        {
            get { return _DisplayAlarmB; }
            set
            {
                _DisplayAlarmB = value;
                OnPropertyChanged("DisplayAlarmB");
            }
        }

        /// <summary>
        /// Gets or sets if the Alarm A UI should be displayed.
        /// </summary>
        public bool DisplayAlarmA
        {
            get { return _DisplayAlarmA; }
            set
            {
                _DisplayAlarmA = value;
                OnPropertyChanged("DisplayAlarmA");
            }
        }

        /// <summary>
        /// Gets or sets the model that is associated with the current viewmodel.
        /// </summary>
        public Channel Channel
        {
            get { return _Channel; }
            set { _Channel = value; }
        }

        /// <summary>
        /// Gets a list of available time intervals.
        /// </summary>
        public ContextCollection<TimeInterval> AvailableTimeIntervals
        {
            get { return _AvailableTimeIntervals; }
        }
        private object m_SelectionMisc;

        /// <summary>
        /// Gets or sets some miscellaniouse data to be used when making a selection.
        /// </summary>
        public object SelectionMisc
        {
            get { return m_SelectionMisc; }
            set
            {
                m_SelectionMisc = value;
                OnPropertyChanged("SelectionMisc");
            }
        }

        /// <summary>
        /// Gets or sets the selected data interval.
        /// </summary>
        public TimeInterval SelectedDataInterval
        {
            get { return _SelectedDataInterval; }
            set
            {
                TimeInterval oldInterval = _SelectedDataInterval;
                _SelectedDataInterval = value;
                OnPropertyChanged("SelectedDataInterval");

                OnDataIntervalChanged(oldInterval, value);
            }
        }

        // Configuration
        public bool SendDataReports
        {
            get { return _SendDataReports; }
            set
            {
                // XOR detects a real change. The model is written on every set, including during
                // Populate, but the change hook runs only on a change.
                bool Changed = _SendDataReports ^ value;
                _SendDataReports = value;
                _Channel.Configuration.MessagingEnabled.Value = value;
                OnPropertyChanged("SendDataReports");

                if (Changed)
                    OnSendDataReportsChanged();
            }
        }

        // Configuration
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                bool Changed = _IsEnabled ^ value;
                _IsEnabled = value;
                _Channel.Configuration.Enabled.Value = value;

                // The secondary channel follows this one. On disable, its state is remembered and
                // it is switched off. On enable, the remembered state is restored. The remembered
                // state starts false, so enabling before any disable, including in the first
                // Populate, switches the secondary off.
                if (SecondaryLoggingChannel != null)
                {
                    if (value)
                        SecondaryLoggingChannel.IsEnabled = _PreferredSecondaryLoggingStatus;
                    else
                    {
                        _PreferredSecondaryLoggingStatus = SecondaryLoggingChannel.IsEnabled;
                        SecondaryLoggingChannel.IsEnabled = false;
                    }
                }

                // Listeners are notified before OnIsEnabledChanged runs.
                OnPropertyChanged("IsEnabled");

                // Fire the event...
                if (Changed)
                    OnIsEnabledChanged(value);
            }
        }

        /// <summary>
        /// Initializes a new instance of ChannelViewModel class.
        /// </summary>
        public ChannelViewModel(IContext context, DeltaLogger logger, Channel channel)
        {
            this._Context = context;
            this._Channel = channel;
            this._Logger = logger;
            this._AvailableTimeIntervals = new ContextCollection<TimeInterval>(context);
            this.UnitsView = new UnitsViewModel();
            // Filters are attached before the refreshes, so the first lists already pass
            // IsDataTypeValid and IsUnitValid. Those virtual calls reach overrides before the
            // derived constructor body has run.
            this.UnitsView.FilterDataTypes += new EventHandler<FilterEventArgs<DalleRex.CommonData.LoggingFunctionEnum>>(UnitsView_FilterDataTypes);
            this.UnitsView.FilterUnits += new EventHandler<FilterEventArgs<DalleRex.CommonData.DataUnitsEnum>>(UnitsView_FilterUnits);

            this.UnitsView.RefreshDataTypes();
            this.UnitsView.RefreshUnits();

            // The change handlers are attached after the refreshes, so the initial selections do
            // not reach OnSelectedUnitChanged or OnSelectedDataTypeChanged.
            this.UnitsView.SelectedUnitChanged += new EventHandler(UnitsView_SelectedUnitChanged);
            this.UnitsView.SelectedDataTypeChanged += new EventHandler(UnitsView_SelectedDataTypeChanged);
        }

        void UnitsView_SelectedDataTypeChanged(object sender, EventArgs e)
        {
            OnSelectedDataTypeChanged();
        }

        void UnitsView_SelectedUnitChanged(object sender, EventArgs e)
        {
            OnSelectedUnitChanged();
        }
        
        void UnitsView_FilterUnits(object sender, FilterEventArgs<DataUnitsEnum> e)
        {
            // A filter only narrows the list: an item already rejected stays rejected.
            if (e.Accepted)
                e.Accepted = this.IsUnitValid(e.Item);
        }

        void UnitsView_FilterDataTypes(object sender, FilterEventArgs<LoggingFunctionEnum> e)
        {
            if (e.Accepted)
                e.Accepted = this.IsDataTypeValid(e.Item);
        }

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        protected abstract void OnInit();

        /// <summary>
        /// Gets the recommended intervals for the given logging interval.
        /// </summary>
        /// <param name="loggingInterval">The desired logging interval.</param>
        /// <returns>Recommended intervals.</returns>
        public abstract RecommendedDataIntervals GetIntervals(TimeInterval loggingInterval);

        public virtual bool IsValid()
        {
            return Errors.Count == 0;
        }

        public virtual IEnumerable<ValidationErrorViewModel> GetValidationErrors()
        {
            return TrayModuleViewModelBase.GetValidationErrors(this);
        }

        public void UpdateTimeIntervals(IEnumerable<TimeInterval> availableTimeIntervals)
        {
            // The collection is refilled item by item, so it is briefly empty and raises one
            // change per item.
            AvailableTimeIntervals.Clear();
            foreach (TimeInterval interval in availableTimeIntervals)
                AvailableTimeIntervals.Add(interval);
        }

        public void Populate()
        {
            // Re-runs itself on the context's thread and returns.
            if (!Context.IsSynchronized)
            {
                Context.Invoke(new Action(Populate));
                return;
            }

            IsPopulating = true;

            CustomName = _Channel.CustomName;
            IsEnabled = _Channel.Configuration.Enabled.Value.Value;
            SelectedDataInterval = GetDataInterval(_Channel.Configuration.LogInterval.Value, _Channel.Configuration.SMSDataInterval.Value);
            SendDataReports = _Channel.Configuration.MessagingEnabled.Value.Value;
            
            // The stored data type is selected if it is offered. Otherwise the current selection
            // is written back, so the model always ends up with an offered value. Units follow the
            // same rule.
            if (this.m_UnitsView.DataTypes.Contains(this.Channel.Configuration.ChannelDescriptionEnum.Value))
                this.m_UnitsView.SelectedDataType = this.Channel.Configuration.ChannelDescriptionEnum.Value;
            else
                this.Channel.Configuration.ChannelDescriptionEnum.Value = this.m_UnitsView.SelectedDataType;
            
            if (this.m_UnitsView.Units.Contains(this.Channel.Configuration.UnitsEnum.Value))
                this.m_UnitsView.SelectedUnits = this.Channel.Configuration.UnitsEnum.Value;
            else
                this.Channel.Configuration.UnitsEnum.Value = UnitsView.SelectedUnits;

            // OnPopulate runs while IsPopulating is true, so the derived setters it calls skip
            // their model writes.
            OnPopulate();

            IsPopulating = false;
            // HasPopulated stays true from here on. Data type changes are not written to the model
            // before this point.
            HasPopulated = true;
        }

        private DataUnitsEnum GetDefaultUnit(LoggingFunctionEnum dataType)
        {
            DataUnitsEnum result = default(DataUnitsEnum);

            switch (dataType)
            {
                case LoggingFunctionEnum.Humidity:
                    result = DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.Humidity, DataUnitsEnum.PercentageRelativeHumidity);
                    break;
                case LoggingFunctionEnum.Temperature:
                    result = DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.Temperature, DataUnitsEnum.DegreesCelsius);
                    break;
                case LoggingFunctionEnum.VBatt:
                    result = DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.VBatt, DataUnitsEnum.Volts);
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Initializes the View.
        /// </summary>
        public void Init()
        {
            // IsInitialising blocks data type writes while OnInit runs. It also starts true,
            // before Init is ever called.
            this.IsInitialising = true;
            DisplayName = _Channel.ToString();
            // Each Init call adds another field-change subscription.
            this.HookEvents();
            OnInit();
            this.IsInitialising = false;
        }

        /// <summary>
        /// Gets the intervals that are comply with the max alarm sample interval rule.
        /// </summary>
        /// <param name="logger">The logger whose modem availability is checked.</param>
        /// <param name="loggingInterval">The desired logging interval.</param>
        /// <returns>Recommended intervals.</returns>
        public static RecommendedDataIntervals GetIntervals(DeltaLogger logger, TimeInterval loggingInterval)
        {
            RecommendedDataIntervals result = new RecommendedDataIntervals();

            // The SMS interval is clamped to the range Min20..Hour1. For example, 5 minutes gives
            // Min20, 2 hours gives Hour1, and 30 minutes stays 30 minutes.
            if (loggingInterval.ToTimeSpan() < TimeInterval.Min20.ToTimeSpan())
                result.SMSDataInterval = TimeInterval.Min20;
            else if (loggingInterval.ToTimeSpan() > TimeInterval.Hour1.ToTimeSpan())
                result.SMSDataInterval = TimeInterval.Hour1;
            else
                result.SMSDataInterval = loggingInterval;

            // The sample, min/max and logging intervals all equal the requested logging interval.
            result.SampleInterval = result.MinMaxInterval = result.LoggingInterval = loggingInterval;

            // Without a modem, ThierySeconds is used whatever the logging interval.
            if (!logger.Config.LoggerInformation.HasModem.Value.Value)
                result.SMSDataInterval = TimeInterval.ThierySeconds;

            return result;
        }

        protected virtual bool IsDataTypeValid(LoggingFunctionEnum dataType)
        {
            return true;
        }

        protected virtual bool IsUnitValid(DataUnitsEnum unit)
        {
            return true;
        }

        protected virtual void OnSelectedUnitChanged()
        {
            if (!IsPopulating)
            {
                _Channel.Configuration.UnitsEnum.Value = UnitsView.SelectedUnits;
            }
        }

        protected virtual void ChannelSelectedDataTypeChanged()
        {
        }
        
        protected virtual void OnSelectedDataTypeChanged()
        {
            if (!IsPopulating && !IsInitialising && HasPopulated)
            {
                _Channel.Configuration.ChannelDescriptionEnum.Value = UnitsView.SelectedDataType;
                ChannelSelectedDataTypeChanged();
            }
        }

        protected virtual void OnIsEnabledChanged(bool newValue)
        {
        }

        protected virtual void OnSendDataReportsChanged()
        {
        }

        protected virtual TimeInterval GetDataInterval(TimeInterval LoggingInterval, TimeInterval SMSDataInterval)
        {
            return LoggingInterval;
        }

        /// <summary>
        /// Initializes the view model after populate. Classes extending this class can override this method.
        /// </summary>
        protected abstract void OnPopulate();

        /// <summary>
        /// Called when the log interval changes.
        /// </summary>
        /// <param name="oldInterval">The old interval.</param>
        /// <param name="newInterval">The new interval.</param>
        protected virtual void OnDataIntervalChanged(TimeInterval oldInterval, TimeInterval newInterval)
        {
            // SelectedDataInterval already holds newInterval, because the setter assigns it before
            // calling this.
            RecommendedDataIntervals recommended = this.GetIntervals(SelectedDataInterval);

            _Channel.Configuration.SMSDataInterval.Value = recommended.SMSDataInterval;
            _Channel.Configuration.LogInterval.Value = recommended.LoggingInterval;
            _Channel.Configuration.MinMaxSampleInterval.Value = recommended.MinMaxInterval;

            // A single chained assignment gives the alarm function and the configuration the same
            // sample interval.
            _Channel.Alarm.AlarmFunction.SampleInterval.Value =
            _Channel.Configuration.SampleInterval.Value = recommended.SampleInterval;
        }

        /// <summary>
        /// Hooks the channel's events.
        /// </summary>
        public void HookEvents()
        {
            _Channel.Configuration.Fields.FieldValueChanged += new EventHandler<DeltaSeries.Fields.FieldValueChangedEventArgs>(Fields_FieldValueChanged);
        }

        /// <summary>
        /// Unhooks the channel's events.
        /// </summary>
        public void UnhookEvents()
        {
            // Removing a new delegate works because delegates compare equal by target and method.
            _Channel.Configuration.Fields.FieldValueChanged -= new EventHandler<DeltaSeries.Fields.FieldValueChangedEventArgs>(Fields_FieldValueChanged);
        }

        protected abstract void OnChannelConfigFieldChanged(DeltaSeries.Fields.FieldBase field);

        /// <summary>
        /// Event handler to listen to changes in the channel configuration data.
        /// </summary>
        private void Fields_FieldValueChanged(object sender, DeltaSeries.Fields.FieldValueChangedEventArgs e)
        {
            OnChannelConfigFieldChanged(e.ChangedField);
        }

        protected override void OnDispose()
        {
            // Unhooked first, so no field change reaches a view model that is being disposed.
            this.UnhookEvents();
            base.OnDispose();
        }

        /// <summary>
        /// Returns the string representation of the DisplayName.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // DisplayName is set by Init, so this returns null before Init runs.
            return DisplayName;
        }
    }

    /// <summary>
    /// Contains a data class for recommended logging intervals.
    /// </summary>
    public class RecommendedDataIntervals
    {
        /// <summary>
        /// Gets or sets the recommended logging interval.
        /// </summary>
        public TimeInterval LoggingInterval { get; set; }
        /// <summary>
        /// Gets or sets the recommended data interval for the sms.
        /// </summary>
        public TimeInterval SMSDataInterval { get; set; }
        /// <summary>
        /// Gets or sets the recommended sample interval for the channel.
        /// </summary>
        public TimeInterval SampleInterval { get; set; }
        /// <summary>
        /// Gets or sets the recommended sample interval for the min/max data.
        /// </summary>
        public TimeInterval MinMaxInterval { get; set; }
    }
}
