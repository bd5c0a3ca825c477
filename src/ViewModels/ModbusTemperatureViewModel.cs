/*
 * Sets up Modbus logging of temperature. The constructor's flag decides IsLoggingEnable, and
 * OnPopulate fixes the data type to calculated temperature in degrees Celsius.
 */
using DalleRex.CommonData;
namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
  public class ModbusTemperatureViewModel : ModbusBaseViewModel
  {
    private bool m_TempEnabled;
    
    public ModbusTemperatureViewModel(bool temperatureEnabled)
    {
      // Kept until OnPopulate copies it to IsLoggingEnable.
      m_TempEnabled = temperatureEnabled;
      ModbusUnit = new UnitsViewModel();
    }
    
    public override void OnPopulate()
    {
      IsLoggingEnable = m_TempEnabled;
      ModbusUnit.SelectedDataType = LoggingFunctionEnum.ChannelCalculatedValuesTemperature;
      ModbusUnit.SelectedUnits = DataUnitsEnum.UnitsTempCentigrade;
    }
  }
}
