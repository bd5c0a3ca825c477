/*
 * Sets up Modbus logging of the cumulative total. The flag passed to the constructor becomes
 * IsLoggingEnable, and OnPopulate fixes the data type to cumulative calculated values in cubic
 * metres.
 */
using DalleRex.CommonData;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class ModbusCumulativeTotalViewModel : ModbusBaseViewModel
    {
        private bool m_CumulativeEnabled;

        public ModbusCumulativeTotalViewModel(bool CumulativeEnabled)
        {
            // Kept until OnPopulate copies it to IsLoggingEnable.
            m_CumulativeEnabled = CumulativeEnabled;
            ModbusUnit = new UnitsViewModel();
        }

        public override void OnPopulate()
        {
            IsLoggingEnable = m_CumulativeEnabled;
            ModbusUnit.SelectedDataType = LoggingFunctionEnum.ChannelCalculatedValuesCumulative;
            ModbusUnit.SelectedUnits = DataUnitsEnum.UnitsCubicMetres;
        }
    }
}
