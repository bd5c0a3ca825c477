/*
 * Presents one RS485 serial channel that carries four Doppler sensor measurements: velocity, flow,
 * temperature and depth. Each measurement has its own child view model, built around the matching
 * channel command. The children's LoggingEnabledChanged events feed back into the channel's
 * Enabled configuration field and into IsEnabled, so the channel stays enabled while any
 * measurement logs. ChannelDesc picks which measurement's alarm is shown, and IsEnabled then
 * follows that measurement's logging state. OnPopulate loads the four children with the change
 * handlers muted, and OnDataIntervalChanged pushes recommended intervals into the channel
 * configuration and all four alarms.
 */
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;
using Valmebex.Logger.DeltaSeries.Fields;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class SerialChannelViewModel : ChannelViewModel
    {
        /// <summary>
        /// Measurement whose alarm is currently displayed; it holds the enum's default value until
        /// ChannelDesc is first set.
        /// </summary>
        private SerialChannelDescription _ChannelDesc;

        /// <summary>
        /// Same object passed to the base constructor, kept here with its RS485 type so the sensor
        /// commands, alarms and configuration can be reached.
        /// </summary>
        private RS485Channel _SerialChannel;

        public SerialChannelDescription ChannelDesc
        {
            get { return _ChannelDesc; }
            // Stores the field first, because the title and SetAlarm read it back through the
            // property. It then tells the channel which alarm to display and recomputes IsEnabled
            // for the new measurement.
            set
            {
                _ChannelDesc = value;

                AlarmTitle = "Alarm Configuration " + ChannelDesc.ToString();
                _SerialChannel.SetAlarmToDisplay(value);

                SetAlarm();
                OnPropertyChanged("ChannelDesc");
            }
        }

        public SerialChannelViewModel(IContext context, DeltaLogger logger, RS485Channel channel)
            : base(context, logger, channel)
        {
            _SerialChannel = channel;

            // Each child is built from its own channel command and subscribed at once, so logging
            // toggles made after construction reach the handlers below; the flow child also
            // receives the whole channel.
            VelocityViewModel = new DopplerSensorVelocityViewModel(_SerialChannel.VelocityCommand);
            VelocityViewModel.LoggingEnabledChanged += new OnLoggingEnableChanged(VelocityViewModel_LoggingEnabledChanged);
            FlowViewModel = new DopplerSensorFlowViewModel(_SerialChannel.FlowCommand, _SerialChannel);
            FlowViewModel.LoggingEnabledChanged += new OnLoggingEnableChanged(FlowViewModel_LoggingEnabledChanged);
            TemperatureViewModel = new DopplerSensorTemperatureViewModel(_SerialChannel.TemperatureCommand);
            TemperatureViewModel.LoggingEnabledChanged += new OnLoggingEnableChanged(TemperatureViewModel_LoggingEnabledChanged);
            DepthViewModel = new DopplerSensorDepthViewModel(_SerialChannel.DepthCommand);
            DepthViewModel.LoggingEnabledChanged += new OnLoggingEnableChanged(DepthViewModel_LoggingEnabledChanged);

            DisplayAlarmA = true;
            // _ChannelDesc has not been assigned yet, so the title names the enum's default value
            // until ChannelDesc is set.
            AlarmTitle = "Alarm Configuration " + _ChannelDesc.ToString();
        }

        /// <summary>
        /// Sets IsEnabled to the logging state of whichever measurement ChannelDesc selects. For
        /// example, with Flow selected and flow logging off, IsEnabled becomes false even if depth
        /// is logging. A value outside the four cases leaves IsEnabled unchanged.
        /// </summary>
        private void SetAlarm()
        {
            switch (ChannelDesc)
            {
                case SerialChannelDescription.Depth:
                    if (DepthViewModel.IsLoggingEnable)
                    {
                        IsEnabled = true;
                    }
                    else
                    {
                        IsEnabled = false;
                    }
                    break;
                case SerialChannelDescription.Flow:
                    if (FlowViewModel.IsLoggingEnable)
                    {
                        IsEnabled = true;
                    }
                    else
                    {
                        IsEnabled = false;
                    }
                    break;
                case SerialChannelDescription.Temperature:
                    if (TemperatureViewModel.IsLoggingEnable)
                    {
                        IsEnabled = true;
                    }
                    else
                    {
                        IsEnabled = false;
                    }
                    break;
                case SerialChannelDescription.Velocity:
                    if (VelocityViewModel.IsLoggingEnable)
                    {
                        IsEnabled = true;
                    }
                    else
                    {
                        IsEnabled = false;
                    }
                    break;
            }
        }


        /// <summary>
        /// Turning velocity logging on enables the channel configuration and IsEnabled, whichever
        /// alarm is shown. Turning it off disables the channel configuration only when flow, depth
        /// and temperature are also off, and clears IsEnabled only when velocity is the displayed
        /// measurement. The three handlers below follow the same pattern for their own measurement.
        /// </summary>
        private void VelocityViewModel_LoggingEnabledChanged(object sender, bool e)
        {
            // Skipped while OnPopulate loads the children, so loading stored settings does not
            // rewrite the channel's Enabled field.
            if (!isPopulating)
            {
                if (e)
                {
                    _SerialChannel.Configuration.Enabled.Value = true;
                    IsEnabled = true;
                }
                else
                {
                    if (FlowViewModel.IsLoggingEnable == false && DepthViewModel.IsLoggingEnable == false && TemperatureViewModel.IsLoggingEnable == false)
                    {
                        _SerialChannel.Configuration.Enabled.Value = false;
                    }
                    if (ChannelDesc == SerialChannelDescription.Velocity)
                    {
                        IsEnabled = false;
                    }
                }
            }
        }
        private void FlowViewModel_LoggingEnabledChanged(object sender, bool e)
        {
            if (!isPopulating)
            {
                if (e)
                {
                    _SerialChannel.Configuration.Enabled.Value = true;
                    IsEnabled = true;
                }
                else
                {
                    if (VelocityViewModel.IsLoggingEnable == false && DepthViewModel.IsLoggingEnable == false && TemperatureViewModel.IsLoggingEnable == false)
                    {
                        _SerialChannel.Configuration.Enabled.Value = false;
                    }
                    if (ChannelDesc == SerialChannelDescription.Flow)
                    {
                        IsEnabled = false;
                    }
                }
            }
        }
        private void TemperatureViewModel_LoggingEnabledChanged(object sender, bool e)
        {
            if (!isPopulating)
            {
                if (e)
                {
                    _SerialChannel.Configuration.Enabled.Value = true;
                    IsEnabled = true;
                }
                else
                {
                    if (VelocityViewModel.IsLoggingEnable == false && DepthViewModel.IsLoggingEnable == false && FlowViewModel.IsLoggingEnable == false)
                    {
                        _SerialChannel.Configuration.Enabled.Value = false;
                    }
                    if (ChannelDesc == SerialChannelDescription.Temperature)
                    {
                        IsEnabled = false;
                    }
                }
            }
        }
        private void DepthViewModel_LoggingEnabledChanged(object sender, bool e)
        {
            if (!isPopulating)
            {
                if (e)
                {
                    _SerialChannel.Configuration.Enabled.Value = true;
                    IsEnabled = true;
                }
                else
                {
                    if (VelocityViewModel.IsLoggingEnable == false && TemperatureViewModel.IsLoggingEnable == false && FlowViewModel.IsLoggingEnable == false)
                    {
                        _SerialChannel.Configuration.Enabled.Value = false;
                    }
                    if (ChannelDesc == SerialChannelDescription.Depth)
                    {
                        IsEnabled = false;
                    }
                }
            }
        }

        private DopplerSensorDepthViewModel m_DepthViewModel;
        public DopplerSensorDepthViewModel DepthViewModel
        {
            get { return m_DepthViewModel; }
            set { m_DepthViewModel = value; OnPropertyChanged(() => DepthViewModel); }
        }
        private DopplerSensorFlowViewModel m_FlowViewModel;
        public DopplerSensorFlowViewModel FlowViewModel
        {
            get { return m_FlowViewModel; }
            set { m_FlowViewModel = value; OnPropertyChanged(() => FlowViewModel); }
        }
        private DopplerSensorTemperatureViewModel m_TemperatureViewModel;

        public DopplerSensorTemperatureViewModel TemperatureViewModel
        {
            get { return m_TemperatureViewModel; }
            set { m_TemperatureViewModel = value; OnPropertyChanged(() => TemperatureViewModel); }
        }
        private DopplerSensorVelocityViewModel m_VelocityViewModel;

        public DopplerSensorVelocityViewModel VelocityViewModel
        {
            get { return m_VelocityViewModel; }
            set { m_VelocityViewModel = value; OnPropertyChanged(() => VelocityViewModel); }
        }
        /// <summary>
        /// True only during OnPopulate; read by the four LoggingEnabledChanged handlers.
        /// </summary>
        private bool isPopulating;

        protected override void OnInit()
        {
        }

        public override RecommendedDataIntervals GetIntervals(TimeInterval loggingInterval)
        {
            // Interval recommendations come from the same static routine the digital channel view
            // model exposes, with the owning logger passed in.
            return DigitalChannelViewModel.GetIntervals(Logger, loggingInterval);
        }

        protected override void OnPopulate()
        {
            // The flag must be set before the children populate, since any child's OnPopulate may
            // raise LoggingEnabledChanged.
            isPopulating = true;

            VelocityViewModel.OnPopulate();
            FlowViewModel.OnPopulate();
            TemperatureViewModel.OnPopulate();
            DepthViewModel.OnPopulate();

            isPopulating = false;
            // Called only after all four children have populated and the flag is cleared.
            _SerialChannel.ClearDepthSourceFlag();
        }

        protected override void OnChannelConfigFieldChanged(FieldBase field)
        {
        }

        protected override void OnDataIntervalChanged(TimeInterval oldInterval, TimeInterval newInterval)
        {
            // Recomputes from SelectedDataInterval rather than from newInterval; LogInterval and
            // MinMaxSampleInterval both take the recommended logging interval.
            RecommendedDataIntervals intervals = GetIntervals(SelectedDataInterval);
            _SerialChannel.Configuration.SMSDataInterval.Value = intervals.SMSDataInterval;
            _SerialChannel.Configuration.LogInterval.Value = intervals.LoggingInterval;
            _SerialChannel.Configuration.MinMaxSampleInterval.Value = intervals.LoggingInterval;
            // Each chained assignment writes the recommended sample interval to the channel
            // configuration and then to one measurement's alarm function, so all four alarms
            // sample at the channel's rate.
            _SerialChannel.DepthAlarm.AlarmFunction.SampleInterval.Value = _SerialChannel.Configuration.SampleInterval.Value = intervals.SampleInterval;
            _SerialChannel.FlowAlarm.AlarmFunction.SampleInterval.Value = _SerialChannel.Configuration.SampleInterval.Value = intervals.SampleInterval;
            _SerialChannel.TemperatureAlarm.AlarmFunction.SampleInterval.Value = _SerialChannel.Configuration.SampleInterval.Value = intervals.SampleInterval;
            _SerialChannel.VelocityAlarm.AlarmFunction.SampleInterval.Value = _SerialChannel.Configuration.SampleInterval.Value = intervals.SampleInterval;
        }
    }
}
