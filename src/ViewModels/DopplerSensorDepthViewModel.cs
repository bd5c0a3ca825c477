namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    using System.Linq;
    using Valmebex.Logger.DeltaSeries.Commands;
    using DalleRex.CommonData;
    /// <summary>
    /// View model for Doppler sensors capable of depth measurement
    /// </summary>
    public class DopplerSensorDepthViewModel : DopplerSensorBaseViewModel
    {
        private DopplerDepthCommand m_DepthCommand;

        /// <summary>
        /// Sets up the units view
        /// </summary>
        /// <param name="DepthCommand"></param>
        public DopplerSensorDepthViewModel(DopplerDepthCommand DepthCommand)
        {
            this.m_DepthCommand = DepthCommand;
            this.UnitsView = new UnitsViewModel();
            // The filter is attached before RefreshDataTypes so that the list is built through
            // IsDataTypeValid, which leaves only Depth.
            this.UnitsView.FilterDataTypes += UnitsView_FilterDataTypes;
            this.UnitsView.SelectedDataType = DalleRex.CommonData.LoggingFunctionEnum.Depth;
            this.UnitsView.RefreshDataTypes();
        }

        /// <summary>
        /// Called to populate this view
        /// </summary>
        public override void OnPopulate()
        {
            m_DepthCommand.SMSMessageType.Value = MessageTypeCode.DepthWaterLevel;
            // These setters run OnChangeLoggingEnabled and OnChangeMessageEnabled, which write the
            // values just read straight back into the command.
            this.IsLoggingEnable = m_DepthCommand.LoggingEnable.Value.Value;
            this.MessagingEnable = m_DepthCommand.MessagingEnabled.Value.Value;
            // Units and CAL are reset to metres and 1000 on every populate, whatever the command
            // held before.
            this.UnitsView.SelectedUnits = DataUnitsEnum.Meters_m;
            m_DepthCommand.UnitsEnum.Value = DataUnitsEnum.Meters_m;
            m_DepthCommand.CAL.Value = 1000.0f;

            // The stored description is kept only if the filtered list offers it and it is not
            // IntensityDoppler. Otherwise the current selection is written back into the command.
            if (m_UnitsView.DataTypes.Contains(m_DepthCommand.ChannelDescriptionEnum.Value) && m_DepthCommand.ChannelDescriptionEnum.Value != DalleRex.CommonData.LoggingFunctionEnum.IntensityDoppler)
                this.UnitsView.SelectedDataType = m_DepthCommand.ChannelDescriptionEnum.Value;
            else
                m_DepthCommand.ChannelDescriptionEnum.Value = UnitsView.SelectedDataType;

        }

        /// <summary>
        /// Sets the LoggingEnable property in the Doppler command to the value selected on the Channel view
        /// </summary>
        public override void OnChangeLoggingEnabled()
        {
            m_DepthCommand.LoggingEnable.Value = m_IsLoggingEnable;
        }

        /// <summary>
        /// sets the MessagingEnable property in the model to the vlaue in the users selection.
        /// </summary>
        public override void OnChangeMessageEnabled()
        {
            m_DepthCommand.MessagingEnabled.Value = m_MessagingEnable;
        }

        protected override bool IsDataTypeValid(LoggingFunctionEnum dataType)
        {
            if (dataType == DalleRex.CommonData.LoggingFunctionEnum.Depth)
                return true;

            return false;
        }

        private void UnitsView_FilterDataTypes(object sender, FilterEventArgs<LoggingFunctionEnum> e)
        {
            // This can only narrow the list: an item already rejected stays rejected.
            if (e.Accepted)
                e.Accepted = this.IsDataTypeValid(e.Item);
        }
    }
}
