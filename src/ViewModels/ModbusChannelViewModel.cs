/*
 * Presents one Modbus channel whose configuration is a ModbusCommand with separate enable flags
 * for velocity, flow, cumulative total, pressure and temperature. Each measurement gets a sub view
 * model seeded from its flag, and that model's LoggingEnabledChanged event is handled here to
 * write the flag back. The handlers switch the whole channel's Enabled on when any measurement
 * turns on, and off only when all five are off. ChannelDesc picks the measurement shown in the
 * alarm editor and keeps IsEnabled in line with it. OnPopulate reloads from the configuration
 * while isPopulating stops write-back, and a data interval change applies recommended intervals
 * and turns all five measurements on or off together.
 */
using System;
using DalleRex.CommonData;
using Valmebex.Logger.DeltaSeries;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.Fields;
using Valmebex.MVVM.Threading;


namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    /// <summary>
    /// Modbus Channel View model to capture fields for modbus channels.
    /// </summary>
    public class ModbusChannelViewModel : ChannelViewModel
    {
        #region Private Variables

        /// <summary>
        /// The same channel passed to the base class; every access casts its Configuration to
        /// ModbusCommand, and the constructor's cast throws InvalidCastException if it is another
        /// type.
        /// </summary>
        private ModbusChannel _modbusChannel;
        
        private ModbusCumulativeTotalViewModel m_CumulativeTotalViewModel;
        private ModbusVelocityViewModel m_VelocityViewModel;
        private ModbusFlowViewModel m_FlowViewModel;
        private ModbusPressureViewModel m_PressureViewModel;
        private ModbusTemperatureViewModel m_TemperatureViewModel;
        private bool m_IsMessagingEnabled;
        /// <summary>
        /// True only while OnPopulate runs; while set, the five logging handlers and the
        /// IsMessagingEnabled setter leave the configuration untouched, so loading values into the
        /// view models does not write them straight back.
        /// </summary>
        private bool isPopulating = false;
        /// <summary>
        /// Keeps its default value until ChannelDesc is first set, so the constructor builds the
        /// alarm title from that default.
        /// </summary>
        private ModbusChannelDescription _ChannelDesc;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the modbus channel descriptor. 
        /// </summary>
        public ModbusChannelDescription ChannelDesc
        {
            get { return _ChannelDesc; }
            set
            {
                // Stored first because the title line and SetAlarm both read it back through the
                // getter; SetAlarm then points UnitsView at this measurement and copies that
                // measurement's logging flag into IsEnabled.
                _ChannelDesc = value;
                AlarmTitle = "Alarm Configuration " + ChannelDesc.ToString();
                _modbusChannel.SetAlarmToDisplay(value);
                SetAlarm();
                base.OnPropertyChanged("ChannelDesc");
            }
        }

        /// <summary>
        /// Gets or sets the velocity view model for modbus channel velocity configuration. 
        /// </summary>
        public ModbusVelocityViewModel VelocityViewModel
        {
            get { return m_VelocityViewModel; }
            set
            {
                m_VelocityViewModel = value;
                OnPropertyChanged(() => VelocityViewModel);

            }
        }

    
        /// <summary>
        /// Gets or sets the Flow view model for modbus channel flow configuration. 
        /// </summary>
        public ModbusFlowViewModel FlowViewModel
        {
            get { return m_FlowViewModel; }
            set { m_FlowViewModel = value;
            OnPropertyChanged(() => FlowViewModel);}
        }

        /// <summary>
        /// Gets or sets the cumulative total view model for modbus channel cumulative total configuration. 
        /// </summary>
        public ModbusCumulativeTotalViewModel CumulativeTotalViewModel
        {
            get { return m_CumulativeTotalViewModel; }
            set
            {
                m_CumulativeTotalViewModel = value;
                OnPropertyChanged(() => CumulativeTotalViewModel);
            }
        }


        /// <summary>
        ///  Gets or sets the temperature view model for modbus channel temperature configuration. 
        /// </summary>
        public ModbusTemperatureViewModel TemperatureViewModel
        {
            get { return m_TemperatureViewModel; }
            set 
            { 
                m_TemperatureViewModel = value;
            OnPropertyChanged(() => TemperatureViewModel);}
        }

        /// <summary>
        /// Gets or sets the pressure view model for modbus channel pressure configuration.   
        /// </summary>
        public ModbusPressureViewModel PressureViewModel
        {
            get { return m_PressureViewModel; }
            set { 
                m_PressureViewModel = value;
                OnPropertyChanged(() => PressureViewModel);
            }
        }

        /// <summary>
        /// Each set outside population writes IsFTPEnabled on the configuration; during OnPopulate
        /// only the bound value changes.
        /// </summary>
        public bool IsMessagingEnabled
        {
            get { return m_IsMessagingEnabled; }
            set { m_IsMessagingEnabled = value;
            if (!isPopulating)
            ((ModbusCommand)_modbusChannel.Configuration).IsFTPEnabled.Value = m_IsMessagingEnabled;
            OnPropertyChanged(() => IsMessagingEnabled);
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for modbus channels
        /// </summary>
        /// <param name="context"></param>
        /// <param name="logger">Logger</param>
        public ModbusChannelViewModel(IContext context,DeltaLogger logger,ModbusChannel channel):base(context, logger, channel)
        {
            _modbusChannel = channel;
            var modbusConfig=(ModbusCommand)channel.Configuration;
            
            // Each sub view model is created before its handler is attached, so nothing it raises
            // while being constructed reaches this class.
            VelocityViewModel = new ModbusVelocityViewModel(modbusConfig.IsVelocityEnabled.Value.Value);
            VelocityViewModel.LoggingEnabledChanged+=new OnModbusLoggingEnableChanged(VelocityViewModel_LoggingEnabledChanged);
            FlowViewModel = new ModbusFlowViewModel(modbusConfig.IsFlowEnabled.Value.Value);
            FlowViewModel.LoggingEnabledChanged+=new OnModbusLoggingEnableChanged(FlowViewModel_LoggingEnabledChanged);
            CumulativeTotalViewModel = new ModbusCumulativeTotalViewModel(modbusConfig.IsCumulativeTotalEnabled.Value.Value);
            CumulativeTotalViewModel.LoggingEnabledChanged+=new OnModbusLoggingEnableChanged(CumulativeTotalViewModel_LoggingEnabledChanged);
            PressureViewModel = new ModbusPressureViewModel(modbusConfig.IsPressureEnabled.Value.Value);
            PressureViewModel.LoggingEnabledChanged += new OnModbusLoggingEnableChanged(PressureViewModel_LoggingEnabledChanged);
            TemperatureViewModel = new ModbusTemperatureViewModel(modbusConfig.IsTemperatureEnabled.Value.Value);
            TemperatureViewModel.LoggingEnabledChanged += new OnModbusLoggingEnableChanged(TemperatureViewModel_LoggingEnabledChanged);
            DisplayAlarmA = true;
            AlarmTitle = "Alarm Configuration " + _ChannelDesc.ToString(); // Initially Velocity will be set for alarm configuration.
        
        }

        #endregion

        #region Methods
     
        /// <summary>
        /// Handles a change of the temperature logging enable.
        /// </summary>
        /// <param name="sender">ModbusChannel</param>
        /// <param name="isEnabled">True or False</param>
        private void TemperatureViewModel_LoggingEnabledChanged(object sender, bool isEnabled)
        {
            //fix issue 472: Enable/Disable the channel based on enabled are not;
            if (!isPopulating)
            {
                // Turning a measurement on always switches the channel on and sets IsEnabled.
                // Turning it off clears the channel only when the other four sub view models also
                // report logging off. Example: with velocity still on, switching temperature off
                // keeps the channel enabled, and IsEnabled drops only if temperature is the
                // measurement selected in ChannelDesc.
                if (isEnabled == true)
                {
                    _modbusChannel.Configuration.Enabled.Value = true;
                    this.IsEnabled = true; //will call commandprocesing output
                    ((ModbusCommand)_modbusChannel.Configuration).IsTemperatureEnabled.Value = true;
                }
                else
                {
                    // The other four are read from their sub view models, not from the
                    // configuration flags, so values set moments earlier in the same
                    // OnDataIntervalChanged pass already count.
                    if (FlowViewModel.IsLoggingEnable == false && CumulativeTotalViewModel.IsLoggingEnable == false &&
                        VelocityViewModel.IsLoggingEnable == false && PressureViewModel.IsLoggingEnable == false
                    )
                    {
                        _modbusChannel.Configuration.Enabled.Value = false;
                    }

                    ((ModbusCommand)_modbusChannel.Configuration).IsTemperatureEnabled.Value = false;

                    // IsEnabled follows only the measurement shown in the alarm editor, so
                    // switching off any other measurement leaves it as it is.
                    if (_ChannelDesc == ModbusChannelDescription.TemperatureChannel)
                    {
                        this.IsEnabled = false; //will call commandprocesing output
                    }
                }
            }
        }

        /// <summary>
        /// Handles a change of the pressure logging enable.
        /// </summary>
        /// <param name="sender">ModbusChannel</param>
        /// <param name="isEnabled">True or False</param>
        private void PressureViewModel_LoggingEnabledChanged(object sender, bool isEnabled)
        {
            //fix issue 472:
            if (!isPopulating)
            {
                // Same on/off rule as the temperature handler, applied to pressure; here the
                // pressure flag is written before IsEnabled is set, whereas the other handlers set
                // IsEnabled first.
                if (isEnabled == true)
                {
                    _modbusChannel.Configuration.Enabled.Value = true;

                    ((ModbusCommand)_modbusChannel.Configuration).IsPressureEnabled.Value = true;

                    this.IsEnabled = true; //will call commandprocesing output
                }
                else
                {
                    if (FlowViewModel.IsLoggingEnable == false && CumulativeTotalViewModel.IsLoggingEnable == false &&
                        TemperatureViewModel.IsLoggingEnable == false && VelocityViewModel.IsLoggingEnable == false
                    )
                    {
                        _modbusChannel.Configuration.Enabled.Value = false;
                    }

                    ((ModbusCommand)_modbusChannel.Configuration).IsPressureEnabled.Value = false;

                    // Only the pressure alarm selection clears IsEnabled here.
                    if (_ChannelDesc == ModbusChannelDescription.PressureChannel)
                    {
                        this.IsEnabled = false; //will call commandprocesing output
                    }
                }
            }
        }

        /// <summary>
        /// Handles a change of the cumulative total logging enable.
        /// </summary>
        /// <param name="sender">ModbusChannel</param>
        /// <param name="isEnabled">True or False</param>
        private void CumulativeTotalViewModel_LoggingEnabledChanged(object sender, bool isEnabled)
        {
            //fix issue 472:
            if (!isPopulating)
            {
                // Same on/off rule, applied to the cumulative total flag.
                if (isEnabled == true)
                {
                    _modbusChannel.Configuration.Enabled.Value = true;
                    this.IsEnabled = true; //will call commandprocesing output
                    ((ModbusCommand)_modbusChannel.Configuration).IsCumulativeTotalEnabled.Value = true;
                }
                else
                {
                    if (FlowViewModel.IsLoggingEnable == false && PressureViewModel.IsLoggingEnable == false &&
                        TemperatureViewModel.IsLoggingEnable == false && VelocityViewModel.IsLoggingEnable == false
                    )
                    {
                        _modbusChannel.Configuration.Enabled.Value = false;
                    }

                    ((ModbusCommand)_modbusChannel.Configuration).IsCumulativeTotalEnabled.Value = false;

                    //fix issue 472
                    if (_ChannelDesc == ModbusChannelDescription.CumulativeTotalChannel)
                    {
                        this.IsEnabled = false; //will call commandprocesing output
                    }
                }
            }
        }


        /// <summary>
        /// Handles a change of the flow logging enable.
        /// </summary>
        /// <param name="sender">ModbusChannel</param>
        /// <param name="isEnabled">True or False</param>
        private void FlowViewModel_LoggingEnabledChanged(object sender, bool isEnabled)
        {
            //fix issue 472:
            if (!isPopulating)
            {
                // Same on/off rule, applied to the flow flag.
                if (isEnabled == true)
                {
                    _modbusChannel.Configuration.Enabled.Value = true;
                    this.IsEnabled = true; //will call commandprocesing output
                    ((ModbusCommand)_modbusChannel.Configuration).IsFlowEnabled.Value = true;
                }
                else
                {
                    if (VelocityViewModel.IsLoggingEnable == false && CumulativeTotalViewModel.IsLoggingEnable == false &&
                        TemperatureViewModel.IsLoggingEnable == false && PressureViewModel.IsLoggingEnable == false
                    )
                    {
                        _modbusChannel.Configuration.Enabled.Value = false;
                    }

                    ((ModbusCommand)_modbusChannel.Configuration).IsFlowEnabled.Value = false;

                    //fix issue 472
                    if (_ChannelDesc == ModbusChannelDescription.FlowChannel)
                    {
                        this.IsEnabled = false; //will call commandprocesing output
                    }
                }
            }
        }


        /// <summary>
        /// Handles a change of the velocity logging enable.
        /// </summary>
        /// <param name="sender">ModbusChannel</param>
        /// <param name="isEnabled">True or False</param>
        private void VelocityViewModel_LoggingEnabledChanged(object sender, bool isEnabled)
        {
            //fix issue 472:
            if (!isPopulating)
            {
                // Same on/off rule, applied to the velocity flag.
                if (isEnabled == true)
                {
                    _modbusChannel.Configuration.Enabled.Value = true;
                    this.IsEnabled = true; //will call commandprocesing output
                    ((ModbusCommand)_modbusChannel.Configuration).IsVelocityEnabled.Value = true;
                }
                else
                {
                    // Velocity is the first measurement switched off in OnDataIntervalChanged, so
                    // at that point any of the other four still on keeps the channel enabled.
                    if (FlowViewModel.IsLoggingEnable == false && CumulativeTotalViewModel.IsLoggingEnable == false &&
                        TemperatureViewModel.IsLoggingEnable == false && PressureViewModel.IsLoggingEnable == false
                    )
                    {
                        _modbusChannel.Configuration.Enabled.Value = false;
                    }

                    ((ModbusCommand)_modbusChannel.Configuration).IsVelocityEnabled.Value = false;

                    //fix issue 472
                    if (_ChannelDesc == ModbusChannelDescription.VelocityChannel)
                    {


                        this.IsEnabled = false; //will call commandprocesing output
                    }
                }
            }
        }

        
        /// <summary>
        /// Maps the selected description to the data type and alarm units on UnitsView and copies
        /// that measurement's logging flag into IsEnabled. A description matching none of the five
        /// cases leaves both as they were. Called from the ChannelDesc setter and from OnPopulate.
        /// </summary>
        private void SetAlarm()
        {
            switch (ChannelDesc)
            {

                case ModbusChannelDescription.CumulativeTotalChannel:
                    UnitsView.SelectedDataType = LoggingFunctionEnum.CumulativeTotal;
                    UnitsView.SelectedUnits = DataUnitsEnum.Alarm_CumulativeTotal;

                    if (this.CumulativeTotalViewModel.IsLoggingEnable)
                        IsEnabled = true;
                    else
                        IsEnabled = false;

                    break;
                case ModbusChannelDescription.FlowChannel:
                    UnitsView.SelectedDataType = LoggingFunctionEnum.Flow;
                    UnitsView.SelectedUnits = DataUnitsEnum.Alarm_Flow;

                    if (this.FlowViewModel.IsLoggingEnable)
                        IsEnabled = true;
                    else
                        IsEnabled = false;

                    break;
                case ModbusChannelDescription.TemperatureChannel:
                    UnitsView.SelectedDataType = LoggingFunctionEnum.Temperature;
                    UnitsView.SelectedUnits = DataUnitsEnum.Alarm_Temprature;

                    if (this.TemperatureViewModel.IsLoggingEnable)
                        IsEnabled = true;
                    else
                        IsEnabled = false;
                    break;
                case ModbusChannelDescription.PressureChannel:
                    UnitsView.SelectedDataType = LoggingFunctionEnum.Pressure;
                    UnitsView.SelectedUnits = DataUnitsEnum.Alarm_Pressure;

                    if (this.PressureViewModel.IsLoggingEnable)
                        IsEnabled = true;
                    else
                        IsEnabled = false;
                    break;
                case ModbusChannelDescription.VelocityChannel:
                    UnitsView.SelectedDataType = LoggingFunctionEnum.Velocity;
                    UnitsView.SelectedUnits = DataUnitsEnum.Alarm_Velocity;

                    if (this.VelocityViewModel.IsLoggingEnable)
                        IsEnabled = true;
                    else
                        IsEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// get the data interval settings for a selected logging interval
        /// </summary>
        /// <param name="loggingInterval">logging interval</param>
        /// <returns>Recommended intervals</returns>
        public override RecommendedDataIntervals GetIntervals(TimeInterval loggingInterval)
        {
            // Uses the same interval rules as digital channels, computed from this channel's
            // logger.
            return DigitalChannelViewModel.GetIntervals(this.Logger, loggingInterval);
        }




        /// <summary>
        /// Only set logging control to True,Rest of others it will maintain the same state.
        /// </summary>
        private void SetAllFlagstoTrueInit()
        {
            ((ModbusCommand)_modbusChannel.Configuration).ForwardVolume.Value = true;
            ((ModbusCommand)_modbusChannel.Configuration).ReverseVolume.Value = true;
            ((ModbusCommand)_modbusChannel.Configuration).Flags.Value = true;

        }

        /// <summary>
        /// Raises isPopulating before touching any bound value, so the change events that follow do
        /// not rewrite the configuration. SetAlarm then resyncs IsEnabled with the loaded flags.
        /// SetAllFlagstoTrueInit writes the forward volume, reverse volume and Flags fields
        /// directly, so they become true on every populate regardless of the flag.
        /// </summary>
        protected override void OnPopulate()
        {
            isPopulating = true;
            IsMessagingEnabled = ((ModbusCommand)_modbusChannel.Configuration).IsFTPEnabled.Value.Value;
            // Taken from the stored log interval of the configuration.
            SelectedDataInterval = _modbusChannel.Configuration.LogInterval.Value;
            VelocityViewModel.OnPopulate();
            FlowViewModel.OnPopulate();
            TemperatureViewModel.OnPopulate();
            CumulativeTotalViewModel.OnPopulate();
            PressureViewModel.OnPopulate();
            SetAlarm();
            SetAllFlagstoTrueInit();
            isPopulating = false;
        }

        /// <summary>
        /// No extra setup is needed; the sub view models are built in the constructor.
        /// </summary>
        protected override void OnInit()
        {
        }

        /// <summary>
        /// Configuration field changes need no reaction in this class.
        /// </summary>
        protected override void OnChannelConfigFieldChanged(FieldBase field)
        {
        }

        /// <summary>
        /// Recomputes intervals from SelectedDataInterval, writes them into the configuration, then
        /// switches all five measurements to match.
        /// </summary>
        protected override void OnDataIntervalChanged(TimeInterval oldInterval, TimeInterval newInterval)
        {
            // do auto changing of log interval and min max interval
            RecommendedDataIntervals dataIntervals = this.GetIntervals(this.SelectedDataInterval);

            _modbusChannel.Configuration.SMSDataInterval.Value = dataIntervals.SMSDataInterval;
            _modbusChannel.Configuration.LogInterval.Value = dataIntervals.LoggingInterval;
            // The min/max sample interval gets the same recommended logging interval.
            _modbusChannel.Configuration.MinMaxSampleInterval.Value = dataIntervals.LoggingInterval;

            //When Data interval is not None, all modbus channels should be turned on automatically.

            if (this.SelectedDataInterval != TimeInterval.None)
            {
                // Each set raises LoggingEnabledChanged, so outside population every handler
                // writes its flag and switches the channel on.
                this.VelocityViewModel.IsLoggingEnable = true;
                this.FlowViewModel.IsLoggingEnable = true;
                this.CumulativeTotalViewModel.IsLoggingEnable = true;
                this.TemperatureViewModel.IsLoggingEnable = true;
                this.PressureViewModel.IsLoggingEnable = true;
            }
            else
            {
                // When switched off in this order, the channel's Enabled is cleared at the latest
                // by the pressure handler, the last one called, which then finds the other four
                // off; IsEnabled drops in whichever handler matches ChannelDesc.
                this.VelocityViewModel.IsLoggingEnable = false;
                this.FlowViewModel.IsLoggingEnable = false;
                this.CumulativeTotalViewModel.IsLoggingEnable = false;
                this.TemperatureViewModel.IsLoggingEnable = false;
                this.PressureViewModel.IsLoggingEnable = false;
            }
        }
        #endregion
    }
}
