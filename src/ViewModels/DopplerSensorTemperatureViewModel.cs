/*
 * Binds the temperature channel of a Doppler sensor to a DopplerTemperatureCommand. The
 * constructor sets up a units view that is filtered to Temperature. OnPopulate stamps the
 * temperature message type and Celsius units onto the command, then copies its logging and
 * messaging flags into the view. The two change hooks copy those flags back into the command.
 */
using System.Linq;
using Valmebex.Logger.DeltaSeries.Commands;
using DalleRex.CommonData;
using Valmebex.MVVM;


namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class DopplerSensorTemperatureViewModel : DopplerSensorBaseViewModel
    {
        public DopplerSensorTemperatureViewModel(DopplerTemperatureCommand TemperatureCommand) 
        {
            m_TemperatureCommand = TemperatureCommand;
            UnitsView = new UnitsViewModel();
            UnitsView.FilterDataTypes += UnitsView_FilterDataTypes;
            UnitsView.SelectedDataType = LoggingFunctionEnum.Temperature;
            UnitsView.RefreshDataTypes();
            UnitsView.RefreshUnits();
        }

        /// <summary>
        /// Unlike the flow and velocity view models, this sets no CAL value. The channel
        /// description is kept only if it is an allowed type other than UserDefined; otherwise the
        /// selected type replaces it.
        /// </summary>
        public override void OnPopulate()
        {
            m_TemperatureCommand.SMSMessageType.Value = MessageTypeCode.TemperatureCode;
            IsLoggingEnable = m_TemperatureCommand.LoggingEnable.Value.Value;
            MessagingEnable = m_TemperatureCommand.MessagingEnabled.Value.Value;
            UnitsView.SelectedUnits=DataUnitsEnum.Celsius;
            m_TemperatureCommand.UnitsEnum.Value=DataUnitsEnum.Celsius;

            if (m_UnitsView.DataTypes.Contains(m_TemperatureCommand.ChannelDescriptionEnum.Value) && 
                m_TemperatureCommand.ChannelDescriptionEnum.Value != LoggingFunctionEnum.UserDefined)
            {
               
                m_UnitsView.SelectedDataType =
                    m_TemperatureCommand.ChannelDescriptionEnum.Value;
            }
            else
            {
                m_TemperatureCommand.ChannelDescriptionEnum.Value = m_UnitsView.SelectedDataType;
            }
        }

        /// <summary>
        /// Rejects every data type except Temperature and never re-accepts an item that was already
        /// rejected.
        /// </summary>
        void UnitsView_FilterDataTypes(object sender, FilterEventArgs<LoggingFunctionEnum> e)
        {
            if (e.Accepted)
            {
                e.Accepted = IsDataTypeValid(e.Item);
            }
        }

        public override void OnChangeLoggingEnabled()
        {
            m_TemperatureCommand.LoggingEnable.Value = m_IsLoggingEnable;
        }

        public override void OnChangeMessageEnabled()
        {
            m_TemperatureCommand.MessagingEnabled.Value = m_MessagingEnable;
        }


        protected override bool IsDataTypeValid(LoggingFunctionEnum dataType)
        {
            if (dataType == LoggingFunctionEnum.Temperature)
            {
                return true;
            }

            return false;
        }

        private DopplerTemperatureCommand m_TemperatureCommand;
    }
}
