/*
 * Sets up Modbus logging of pressure. The constructor's flag decides IsLoggingEnable, and
 * OnPopulate fixes the data type to calculated pressure in bar.
 */
using DalleRex.CommonData;
namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
  public class ModbusPressureViewModel : ModbusBaseViewModel
  {
    private bool m_PressureEnabled;
    
    public ModbusPressureViewModel(bool PressureEnabled)
    {
      // Kept until OnPopulate copies it to IsLoggingEnable.
      m_PressureEnabled = PressureEnabled;
      ModbusUnit = new UnitsViewModel();
    }
    
    public override void OnPopulate()
    {
      IsLoggingEnable = m_PressureEnabled;
      ModbusUnit.SelectedDataType = LoggingFunctionEnum.ChannelCalculatedValuesPressure;
      ModbusUnit.SelectedUnits = DataUnitsEnum.UnitsBar;
    }
  }
}
