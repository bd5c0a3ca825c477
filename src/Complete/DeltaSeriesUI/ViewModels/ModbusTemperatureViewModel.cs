using DalleRex.CommonData;
namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
  public class ModbusTemperatureiewModel : ModbusBaseViewModel
  {
    private bool m_TempEnabled;
    
    public ModbusTemperatureiewModel(bool temperatureEnabled)
    {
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
