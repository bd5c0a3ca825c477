/*
 * Sets up Modbus logging of flow. The constructor's flag decides IsLoggingEnable, and OnPopulate
 * fixes the data type to calculated flow in cubic metres per hour.
 */
using DalleRex.CommonData;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class ModbusFlowViewModel : ModbusBaseViewModel
    {
        private bool m_FlowEnabled;

        public ModbusFlowViewModel(bool flowEnabled)
        {
            // Kept until OnPopulate copies it to IsLoggingEnable.
            m_FlowEnabled = flowEnabled;
            ModbusUnit = new UnitsViewModel();
        }

        public override void OnPopulate()
        {
            IsLoggingEnable = m_FlowEnabled;
            ModbusUnit.SelectedDataType = LoggingFunctionEnum.ChannelCalculatedValuesFlow;
            ModbusUnit.SelectedUnits = DataUnitsEnum.UnitsCubicMetresPerHour;
        }
    }
}
