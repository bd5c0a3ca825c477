/*
 * Binds the velocity channel of a Doppler sensor to a DopplerVelocityCommand, with the units view
 * defaulting to RMSVelocity. OnPopulate stamps the velocity message type, metres-per-second units
 * and a CAL of 1000 onto the command, then copies its logging and messaging flags into the view.
 * The change hooks copy those flags back.
 */
using System.Linq;
using Valmebex.Logger.DeltaSeries.Commands;
using DalleRex.CommonData;
using Valmebex.MVVM;


namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class DopplerSensorVelocityViewModel : DopplerSensorBaseViewModel
    {


        /// <summary>
        /// Unlike the temperature and flow view models, this constructor attaches no
        /// FilterDataTypes handler before refreshing.
        /// </summary>
        public DopplerSensorVelocityViewModel(DopplerVelocityCommand VelocityCommand) 
        {
            m_VelocityCommand = VelocityCommand;
            UnitsView = new UnitsViewModel();
            UnitsView.SelectedDataType = LoggingFunctionEnum.RMSVelocity;
            UnitsView.RefreshDataTypes();
            UnitsView.RefreshUnits();
        }

        public override void OnPopulate()
        {
            m_VelocityCommand.SMSMessageType.Value = MessageTypeCode.VelocityCode;
            IsLoggingEnable = m_VelocityCommand.LoggingEnable.Value.Value;
            MessagingEnable = m_VelocityCommand.MessagingEnabled.Value.Value;

            UnitsView.SelectedUnits=DataUnitsEnum.MetersPerSecond_m_s;
            m_VelocityCommand.UnitsEnum.Value=DataUnitsEnum.MetersPerSecond_m_s;
            m_VelocityCommand.CAL.Value = 1000;
            // The channel description is kept only if it is an allowed type other than
            // UserDefined; otherwise the selected type replaces it.
            if (UnitsView.DataTypes.Contains(m_VelocityCommand.ChannelDescriptionEnum.Value) &&
                m_VelocityCommand.ChannelDescriptionEnum.Value != LoggingFunctionEnum.UserDefined)
            {
                UnitsView.SelectedDataType =
                    m_VelocityCommand.ChannelDescriptionEnum.Value;
            }
            else
            {
                m_VelocityCommand.ChannelDescriptionEnum.Value = m_UnitsView.SelectedDataType;
            }
        }

        public override void OnChangeLoggingEnabled()
        {
            m_VelocityCommand.LoggingEnable.Value = m_IsLoggingEnable;
        }

        public override void OnChangeMessageEnabled()
        {
            m_VelocityCommand.MessagingEnabled.Value = m_MessagingEnable;
        }


        protected override bool IsDataTypeValid(LoggingFunctionEnum dataType)
        {
            if (dataType == LoggingFunctionEnum.RMSVelocity)
            {
                return true;
            }

            return false;
        }

        private DopplerVelocityCommand m_VelocityCommand;
    }
}
